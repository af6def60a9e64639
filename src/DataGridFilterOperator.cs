using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Privivan.Blazor.Components
{
    /// <summary>
    /// Opérateur du composant <see cref="DataGridFilterRule{T}"/>.
    /// </summary>
    public class DataGridFilterOperator<T> : ComponentBase where T : class
    {
        /// <summary>
        /// Règle de filtre.
        /// </summary>
        [Parameter]
        public FilterRule<T> Rule { get; set; }

        /// <summary>
        /// Evénement déclenché lorsque la valeur "condition" change.
        /// </summary>
        [Parameter]
        public EventCallback<Condition?> OperationChanged { get; set; }

        /// <summary>
        /// Dictionnaire regroupant les valeurs du SelectBox.
        /// </summary>
        private Dictionary<string, Condition> numberOperators = new()
        {
            { "=", Condition.Equal },
            { "<", Condition.LessThan },
            { ">", Condition.GreaterThan },
            { "<=", Condition.LessThanOrEqual },
            { ">=", Condition.GreaterThanOrEqual },
        };

        /// <summary>
        /// Dictionnaire regroupant les valeurs du SelectBox.
        /// </summary>
        private Dictionary<string, Condition> stringOperators = new()
        {
            { "Contient", Condition.Contains },
            { "Ne Contient pas", Condition.NotContains },
            { "Commence par", Condition.StartsWith },
            { "Fini par", Condition.EndsWith },
        };

        /// <summary>
        /// Met à jour la condition de filtre de la ligne.
        /// </summary>
        /// <param name="args">Evenement.</param>
        private async Task HandleSelectChanged(ChangeEventArgs args)
        {
            if (OperationChanged.HasDelegate)
            {
                // The select's value is the condition's integer, converted back to the enum here.
                // This must stay in sync with the integer values written on each option. The blank
                // option sends an empty value, which clears the condition.
                await OperationChanged.InvokeAsync(int.TryParse(args.Value as string, out var value) ? (Condition)value : null);
            }
        }

        /// <summary>
        /// Construit le rendu de la liste des opérateurs.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Renders the condition picker for a rule; the choices shown depend on the rule's data
            // type.
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "id", "operator-" + Rule.Id);
            builder.AddAttribute(2, "class", "border-bottom-dark");
            builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleSelectChanged));
            builder.AddAttribute(4, "required");
            // The blank first option, together with "required", makes the user pick a condition
            // explicitly.
            builder.OpenElement(5, "option");
            builder.CloseElement();

            // Only these five numeric types get comparison operators. Other types, such as long,
            // short or DateTime, see only the blank option.
            if (Rule.DataType == typeof(byte)
                || Rule.DataType == typeof(int)
                || Rule.DataType == typeof(float)
                || Rule.DataType == typeof(double)
                || Rule.DataType == typeof(decimal))
            {
                foreach (var numberOperator in numberOperators)
                {
                    builder.OpenElement(6, "option");
                    // The enum's integer is written as the option value, for example LessThan is
                    // sent as (int)Condition.LessThan and parsed back in HandleSelectChanged.
                    builder.AddAttribute(7, "value", (int)numberOperator.Value);
                    builder.AddAttribute(8, "selected", numberOperator.Value == Rule?.Condition);
                    builder.AddContent(9, numberOperator.Key);
                    builder.CloseElement();
                }
            }

            // Strings get only text-matching operators, which matches the conditions
            // CheckConditionForType allows for strings.
            if (Rule.DataType == typeof(string))
            {
                foreach (var stringOperator in stringOperators)
                {
                    builder.OpenElement(10, "option");
                    builder.AddAttribute(11, "value", (int)stringOperator.Value);
                    builder.AddAttribute(12, "selected", stringOperator.Value == Rule?.Condition);
                    builder.AddContent(13, stringOperator.Key);
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n");
            builder.OpenElement(15, "label");
            builder.AddAttribute(16, "for", "operator-" + Rule.Id);
            builder.AddContent(17, "Condition");
            builder.CloseElement();
        }
    }
}
