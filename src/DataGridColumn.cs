using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Privivan.Blazor.Components
{
    /// <summary>
    /// Declares a grid column. It registers itself with the cascading DataGrid and, when inline
    /// filters are on, adds a filter rule typed from its property expression.
    /// </summary>
    public class DataGridColumn<T> : ComponentBase, IDataGridColumn where T : class
    {
        /// <summary>
        /// Compiled once from PropertyExpression during initialization. It stays null when no
        /// expression is given, and the cells then fall back to templates.
        /// </summary>
        private Func<T, object> _property;

        /// <summary>
        /// <see cref="DataGrid{T}"/> conteneur.
        /// </summary>
        [CascadingParameter]
        public DataGrid<T> DataGrid { get; set; }

        /// <summary>
        /// Options de <see cref="DataGrid{T}"/> conteneur.
        /// </summary>
        [CascadingParameter]
        private DataGridOptions Options { get; set; }

        /// <summary>
        /// Nom affichée de la colonne.
        /// </summary>
        [Parameter]
        public string Name { get; set; }

        /// <summary>
        /// Expression permettant de récupérer la valeur de la colonne selon la ligne.
        /// </summary>
        [Parameter]
        public Expression<Func<T, object>> PropertyExpression { get; set; }

        /// <summary>
        /// Longueur de la colonne.
        /// </summary>
        [Parameter]
        public string Width { get; set; }

        /// <summary>
        /// Alignement des valeurs dans la colonne.
        /// </summary>
        [Parameter]
        public Alignment TextAlignment { get; set; }

        /// <summary>
        /// Définit si la colonne peut être triée ou non.
        /// </summary>
        [Parameter]
        public bool IsOrderable { get; set; } = false;

        /// <summary>
        /// Définit si la colonne est visible ou non.
        /// </summary>
        [Parameter]
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Définit la colonne utilisée pour le tri par défaut au niveau du DataGrid.
        /// </summary>
        [Parameter]
        public bool IsDefaultSort { get; set; }

        /// <summary>
        /// Définit si la colonne peut être filtrée ou non.
        /// </summary>
        [Parameter]
        public bool IsFilterable { get; set; }

        /// <summary>
        /// Direction du tri au niveau de la colonne.
        /// </summary>
        [Parameter]
        public SortDirection SortDirection { get; set; }

        /// <summary>
        /// Direction du tri par défaut au niveau de la colonne.
        /// </summary>
        [Parameter]
        public SortDirection DefaultSortDirection { get; set; } = SortDirection.Ascending;

        /// <summary>
        /// Cellule du/des composant/s contenu dans la colonne.
        /// </summary>
        [Parameter]
        public RenderFragment<T> Template { get; set; }

        /// <summary>
        /// Cellule du/des composant/s contenant des éléments permettant de filtrer le tableau de données.
        /// </summary>
        [Parameter]
        public RenderFragment<DataGridColumn<T>> Filter { get; set; }

        /// <summary>
        /// Cellule du/des composant/s permettant de contenu dans la ligne imbriquée.
        /// </summary>
        [Parameter]
        public RenderFragment<T> DetailTemplate { get; set; }

        /// <summary>
        /// Cellule contenant les textes des tooltip s'activant au survol du pointeur sur la cellules du datagrid.
        /// </summary>
        [Parameter]
        public RenderFragment<T> TooltipTextContent { get; set; }

        /// <summary>
        /// La condition utilisateur permettant de filtrer le tableau de données.
        /// </summary>
        [Parameter]
        public Condition? FilterCondition { get; set; }

        /// <summary>
        /// Les formats autorisés pour un champ date.
        /// </summary>
        [Parameter]
        public IEnumerable<string> FilterFormats { get; set; }

        /// <summary>
        /// Activation du filtre de début/fin plutôt que du filtre conditionnel "=".
        /// </summary>
        [Parameter]
        public EventCallback FilterStart { get; set; }

        /// <summary>
        /// Activation du filtre de fin plutôt que du filtre conditionnel "=".
        /// </summary>
        [Parameter]
        public EventCallback FilterEnd { get; set; }

        /// <summary>
        /// Désactive le tooltip par défaut des cellules du DataGrid contenant des informations du datagrid.
        /// </summary>
        [Parameter]
        public bool DisabledDefaultTooltip { get; set; } = false;

        /// <summary>
        /// Fonction récupérant la valeur de la colonne selon la ligne.
        /// </summary>
        public Func<T, object> Property => _property;
        /// <summary>
        /// Set only when PropertyExpression is provided. It also serves as the default display
        /// name.
        /// </summary>
        internal string PropertyName { get; set; }

        /// <summary>
        /// Permet de générer des Identifiants.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        protected override Task OnInitializedAsync()
        {
            // Columns only work inside a DataGrid. Without the cascading grid there is nowhere to
            // register, so initialization fails immediately.
            if (DataGrid == null) throw new ArgumentNullException("A 'Column' must be a child of a 'DataGrid' component");

            // Registration happens before the property is compiled, so the grid holds the column
            // while Property and Name are still unset.
            DataGrid.AddColumn(this);

            if (PropertyExpression != null)
            {
                // Compiling is costly, which is why it is done once here rather than on each cell
                // render.
                _property = PropertyExpression.Compile();
                PropertyName = PropertyExpression.GetPropertyName();
                // An explicit Name always wins; only a null Name is replaced. An empty string is
                // kept as given.
                if (Name == null) { Name = PropertyName; }
            }

            // Only the default-sort column receives an initial direction. Other columns keep
            // whatever SortDirection was passed in.
            if (IsDefaultSort)
                SortDirection = DefaultSortDirection;

            // This reads Options without a null check, so inline filters require the cascading
            // DataGridOptions. The filter's data type comes from PropertyExpression, so a column
            // with only a template gets no rule.
            if (Options.InlineFilters && PropertyExpression != null)
            {
                FilterRule<T> filter = new FilterRule<T>
                {
                    Column = this,
                    DataType = PropertyExpression.GetTypeFromExpression<T>(),
                    Formats = FilterFormats?.ToArray(),
                };

                // A user-supplied condition is validated against the column type before it is
                // stored. An invalid pairing throws here, at initialization, rather than while
                // filtering.
                if (FilterCondition.HasValue)
                {
                    CheckConditionForType(filter.DataType, FilterCondition.Value);

                    filter.Condition = FilterCondition.Value;
                }
                else
                    ApplyDefaultFilter(filter);

                // Every column with a PropertyExpression gets one rule when inline filters are on,
                // whether or not IsFilterable is set.
                DataGrid.FilterRules.Add(filter);

            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Activation du filtre de début/fin plutôt que du filtre conditionnel "=".
        /// </summary>
        public void OnFilterStart()
        {
            if (FilterStart.HasDelegate)
            {
                // Fire-and-forget: the returned task is discarded, so the caller does not wait for
                // the callback, and a failure in it is not seen here.
                _ = FilterStart.InvokeAsync();
            }
        }

        /// <summary>
        /// Activation du filtre de fin plutôt que du filtre conditionnel "=".
        /// </summary>
        public void OnFilterEnd()
        {
            if (FilterEnd.HasDelegate)
            {
                // The remote filter's timer calls this from another thread, so the callback is
                // run on the renderer's dispatcher.
                _ = InvokeAsync(FilterEnd.InvokeAsync);
            }
        }

        /// <summary>
        /// Filtrer la règle du datagrid par défaut.
        /// </summary>
        /// <param name="rule"><see cref="FilterRule{T}"/></param>
        /// <exception cref="Exception">Lève une erreur si le type est non supporté.</exception>
        private static void ApplyDefaultFilter(FilterRule<T> rule)
        {
            // Picks a default condition from the TypeCode. The range Boolean..DateTime covers
            // bool, char, every integer width, float, double, decimal and DateTime; these all get
            // Equal.
            var type = Type.GetTypeCode(rule.DataType);

            if (type is >= TypeCode.Boolean and <= TypeCode.DateTime || rule.DataType.IsEnum)
            {
                rule.Condition = Condition.Equal;
            }
            else if (type is TypeCode.String)
            {
                // Strings default to Contains, so typing part of a value matches.
                rule.Condition = Condition.Contains;
            }
            else
            {
                // Types whose TypeCode is Object, such as Guid or a custom class, have no default
                // and stop initialization.
                throw new Exception($"Type : {rule.DataType} non supporté");
            }
        }

        /// <summary>
        /// Permet de rajouter des conditions en fonction du type.
        /// </summary>
        /// <param name="columnDataType">Type de la colonne du datagrid.</param>
        /// <param name="condition">La condition utilisateur.</param>
        /// <exception cref="InvalidOperationException">Erreur si ce n'est pas la condition booléenne.</exception>
        /// <exception cref="Exception">Lève une erreur si le type est non supporté.</exception>
        private static void CheckConditionForType(Type columnDataType, Condition condition)
        {
            // Checks that a user condition makes sense for the column type, with the same TypeCode
            // grouping as the default filter.
            var type = Type.GetTypeCode(columnDataType);

            if (type is TypeCode.Boolean)
            {
                // Booleans accept exactly Equal. Any combination of flags, even one including
                // Equal, is rejected.
                if (!IsOnlyUnaryCondition(Condition.Equal, condition)) throw new InvalidOperationException($"Le type Boolean ne supportent que la condition d'équivalence.");
            }
            else if (type is >= TypeCode.Char and <= TypeCode.DateTime || columnDataType.IsEnum)
            {
                // For char, numeric, DateTime and enum columns, any condition sharing a bit with a
                // string-only condition is rejected. Comparisons such as LessThan pass.
                if (IsUnaryCondition(Condition.Contains, condition)
                    || IsUnaryCondition(Condition.NotContains, condition)
                    || IsUnaryCondition(Condition.StartsWith, condition)
                    || IsUnaryCondition(Condition.EndsWith, condition)) throw new InvalidOperationException($"Les types numériques et DateTime ne supportent pas les conditions d'infériorité et de supériorité.");
            }
            else if (type is TypeCode.String)
            {
            }
            else
            {
                // String columns accept every condition, so only non-string, non-primitive types
                // reach this throw.
                throw new Exception($"Type : {columnDataType} non supporté");
            }
        }

        /// <summary>
        /// Vérifier si la condition est une condition unaire ou non.
        /// </summary>
        /// <param name="condition">Enum des conditions.</param>
        /// <param name="flags">Flags de la condition.</param>
        private static bool IsUnaryCondition(Condition condition, Condition flags) =>
            ((flags & condition) != 0 && condition <= Enum.GetValues<Condition>().Last());

        /// <summary>
        /// Vérifier si nous sommes bien dans la condition booléenne.
        /// </summary>
        /// <param name="condition">Enum des conditions.</param>
        /// <param name="flags">Flags de la condition.</param>
        private static bool IsOnlyUnaryCondition(Condition condition, Condition flags) => flags == condition;

        /// <summary>
        /// Modifer le SortDirection de la colonne.
        /// </summary>
        /// <param name="direction"><see cref="SortDirection"/></param>
        public SortDirection SetSortDirection(SortDirection direction) => SortDirection = direction;
    }
}
