using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privivan.Blazor.Components
{
    /// <summary>
    /// Le composant qui permet de filtre le tableau de données.
    /// </summary>
    public class DataGridFilterRule<T> : ComponentBase where T : class
    {
        /// <summary>
        /// The modal is refreshed after every value edit, so this rule must be rendered inside a
        /// DataGridModal.
        /// </summary>
        [CascadingParameter]
        private DataGridModal<T> Modal { get; set; }

        /// <summary>
        /// Colonnes pouvant être choisies pour le filtre.
        /// </summary>
        [Parameter]
        public IEnumerable<DataGridColumn<T>> Columns { get; set; }

        /// <summary>
        /// Filtre sur les données visible.
        /// </summary>
        [Parameter]
        public FilterRule<T> FilterRule { get; set; }

        /// <summary>
        /// Modifier l'opérateur du filtre change.
        /// </summary>
        /// <param name="condition">La condition du pipeline de filtre.</param>
        private void HandleOperatorSelect(Condition? condition)
        {
            FilterRule.Condition = condition;
        }

        /// <summary>
        /// Changer des colonnes non masquées pour permettre l'utilisation du filtre.
        /// </summary>
        /// <param name="args">Changement sur la colonne.</param>
        private void HandleColumnChanged(ChangeEventArgs args)
        {
            // Option values are column Ids rendered as strings, so the comparison is made on the
            // Guid's string form.
            FilterRule.Column = Columns.FirstOrDefault(c => c.Id.ToString() == (string)args.Value);

            // No column with the selected Id means the blank option was picked: the column and
            // its type are cleared. Setting the data type is what makes the operator picker
            // appear on the next render. A new type clears the condition and the value, which
            // may not fit it.
            var dataType = FilterRule.Column?.PropertyExpression.GetTypeFromExpression<T>();
            if (dataType != FilterRule.DataType)
            {
                FilterRule.Condition = null;
                FilterRule.Value = null;
            }
            FilterRule.DataType = dataType;

        }

        /// <summary>
        /// Changer des valeurs.
        /// </summary>
        /// <param name="args">Valeur du champ d'input.</param>
        private void HandleValueChanged(ChangeEventArgs args)
        {
            // The typed text is parsed to the column's type, as the inline filters do.
            FilterRule.Value = Utilities.GetValueChangedFromString(FilterRule.DataType, args.Value as string, FilterRule.Formats);

            // Bound to oninput, so this refreshes the modal on every keystroke.
            Modal.Refresh();
        }

        /// <summary>
        /// Construit le rendu de la règle de filtre.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "filter-rule");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "input-group");
            builder.OpenElement(4, "select");
            builder.AddAttribute(5, "id", "column-" + FilterRule.Id);
            builder.AddAttribute(6, "class", "border-bottom-dark");
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleColumnChanged));
            builder.AddAttribute(8, "required");
            builder.OpenElement(9, "option");
            builder.CloseElement();
            // A column with only a template has no property, so no type to filter on.
            foreach (var column in Columns.Where(c => c.PropertyExpression != null))
            {
                builder.OpenElement(10, "option");
                builder.AddAttribute(11, "value", column.Id);
                builder.AddAttribute(12, "selected", column.Id == FilterRule.Column?.Id);
                builder.AddContent(13, column.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n        ");
            builder.OpenElement(15, "label");
            builder.AddAttribute(16, "for", "column-" + FilterRule.Id);
            builder.AddContent(17, "Colonne");
            builder.CloseElement();
            builder.CloseElement();

            // Steps appear progressively: column first, then operator once a type is known, then
            // value once a condition exists.
            if (FilterRule.DataType != null)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "input-group");
                builder.OpenComponent<DataGridFilterOperator<T>>(20);
                builder.AddAttribute(21, "Rule", FilterRule);
                builder.AddAttribute(22, "OperationChanged", EventCallback.Factory.Create<Condition?>(this, HandleOperatorSelect));
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (FilterRule.Condition.HasValue)
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "input-group");
                // The same five numeric types as the operator list get a number input; everything
                // else gets a text input.
                if (FilterRule.DataType == typeof(byte)
                    || FilterRule.DataType == typeof(int)
                    || FilterRule.DataType == typeof(float)
                    || FilterRule.DataType == typeof(double)
                    || FilterRule.DataType == typeof(decimal))
                {
                    builder.OpenElement(25, "input");
                    builder.AddAttribute(26, "id", "value-" + FilterRule.Id);
                    builder.AddAttribute(27, "value", FilterRule.Value?.ToString());
                    builder.AddAttribute(28, "type", "number");
                    builder.AddAttribute(29, "class", "border-bottom-dark");
                    builder.AddAttribute(30, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleValueChanged));
                    builder.AddAttribute(31, "required");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(32, "input");
                    builder.AddAttribute(33, "id", "value-" + FilterRule.Id);
                    builder.AddAttribute(34, "value", FilterRule.Value?.ToString());
                    builder.AddAttribute(35, "type", "text");
                    builder.AddAttribute(36, "class", "border-bottom-dark");
                    builder.AddAttribute(37, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleValueChanged));
                    builder.AddAttribute(38, "required");
                    builder.CloseElement();
                }
                builder.OpenElement(39, "label");
                builder.AddAttribute(40, "for", "value-" + FilterRule.Id);
                builder.AddContent(41, "Valeur");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.AddMarkupContent(42, "<div class=\"input-group trash\"><svg xmlns=\"http: //www.w3.org/2000/svg\" viewBox=\"0 0 448 512\"><path d=\"M296 432h16a8 8 0 0 0 8-8V152a8 8 0 0 0-8-8h-16a8 8 0 0 0-8 8v272a8 8 0 0 0 8 8zm-160 0h16a8 8 0 0 0 8-8V152a8 8 0 0 0-8-8h-16a8 8 0 0 0-8 8v272a8 8 0 0 0 8 8zM440 64H336l-33.6-44.8A48 48 0 0 0 264 0h-80a48 48 0 0 0-38.4 19.2L112 64H8a8 8 0 0 0-8 8v16a8 8 0 0 0 8 8h24v368a48 48 0 0 0 48 48h288a48 48 0 0 0 48-48V96h24a8 8 0 0 0 8-8V72a8 8 0 0 0-8-8zM171.2 38.4A16.1 16.1 0 0 1 184 32h80a16.1 16.1 0 0 1 12.8 6.4L296 64H152zM384 464a16 16 0 0 1-16 16H80a16 16 0 0 1-16-16V96h320zm-168-32h16a8 8 0 0 0 8-8V152a8 8 0 0 0-8-8h-16a8 8 0 0 0-8 8v272a8 8 0 0 0 8 8z\"></path></svg></div>");
            builder.CloseElement();
        }
    }
}
