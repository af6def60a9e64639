/*
 * Toggles the detail rows of the enclosing grid row by calling the browser function
 * toggleDataGridDetailRows through in-process JS interop, then flips its own open state. It must
 * sit inside a cascading DataGridRow. The open state starts from the cascading options'
 * DetailDefaultVisible, or true without options, and is read only on the first parameter pass. It
 * renders either the child content or an arrow icon whose classes reflect the open state and
 * whether it was clicked, followed by an optional label.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;

namespace Privivan.Blazor.Components
{
    public class DataGridDetailRowToggleButton<T> : ComponentBase where T : class
    {
        private const string DefaultCssClass = "detail-row-toggle-btn";

        private static readonly MarkupString KeyboardArrowDown = new MarkupString("<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" ><path d=\"M0 0h24v24H0V0z\" class=\"transparent\"/><path class=\"color\" d=\"M7.41 8.59L12 13.17l4.59-4.58L18 10l-6 6-6-6 1.41-1.41z\"/></svg>");
        private static readonly MarkupString KeyboardArrowUp = new MarkupString("<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" ><path d=\"M0 0h24v24H0z\" class=\"transparent\"/><path class=\"color\" d=\"M7.41 15.41L12 10.83l4.59 4.58L18 14l-6-6-6 6z\"/></svg>");

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [CascadingParameter]
        private DataGridRow<T> Row { get; set; }

        [CascadingParameter]
        private DataGridOptions Options { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public RenderFragment LabelButton { get; set; }

        [Parameter]
        public string AdditionnalCellClass { get; set; } = string.Empty;

        [Parameter(CaptureUnmatchedValues = true)]
        public IReadOnlyDictionary<string, object> AdditionalAttributes { get; set; }

        /// <summary>
        /// The caller's class is appended after the default, so class="big" gives
        /// "detail-row-toggle-btn big".
        /// </summary>
        private string CssClass => AdditionalAttributes != null
            && AdditionalAttributes.TryGetValue("class", out object @class)
            && @class is string cssClass
                ? $"{DefaultCssClass} {cssClass}"
                : DefaultCssClass;

        private bool IsOpen { get; set; } = true;
        private bool Clicked { get; set; } = false;
        private bool ParameterDefined { get; set; } = false;

        private string ArrowDirectionClass => IsOpen == false ? "arrow-down" : "arrow-up";
        private string ClickedClass => Clicked is false ? "" : "clicked";

        /// <summary>
        /// Parameters are assigned here by hand so the one-time checks can run before the base
        /// lifecycle.
        /// </summary>
        public override System.Threading.Tasks.Task SetParametersAsync(ParameterView parameters)
        {
            parameters.SetParameterProperties(this);

            if (ParameterDefined is false)
            {
                // The row check and the default open state run only on the first call, so later
                // parameter updates never reset IsOpen.
                if (Row == null) throw new InvalidOperationException($"Le composant '{nameof(DataGridDetailRowToggleButton<T>)}' doit être un enfant de '{nameof(DataGridRow<T>)}'.");

                if (Options != null)
                {
                    IsOpen = Options.DetailDefaultVisible;
                }

                ParameterDefined = true;
            }

            // The properties are already assigned, so the base receives an empty set and only
            // continues the lifecycle and render.
            return base.SetParametersAsync(ParameterView.Empty);
        }

        /// <summary>
        /// The synchronous call needs an in-process JS runtime. The row data's hash code identifies
        /// the row, and the state sent is the one before the flip.
        /// </summary>
        private void OnClick()
        {
            (JSRuntime as IJSInProcessRuntime).InvokeVoid(identifier: "toggleDataGridDetailRows",
                Row.RowData.GetHashCode(),
                IsOpen);

            IsOpen = !IsOpen;
            // Clicked stays true from the first click on, so the icon keeps the clicked class.
            Clicked = true;
        }

        /// <summary>
        /// Construit le rendu du bouton d'ouverture de la ligne de détail.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "detail-row-toggle-cell " + AdditionnalCellClass);
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => OnClick()));
            // Stopping propagation keeps the click from reaching enclosing elements.
            builder.AddEventStopPropagationAttribute(3, "onclick", true);

            builder.OpenElement(4, "div");
            builder.AddMultipleAttributes(5, AdditionalAttributes);
            // This class comes after the splatted attributes and wins, and CssClass already
            // carries the caller's class.
            builder.AddAttribute(6, "class", CssClass + " no-ellipsis");
            if (ChildContent != null)
            {
                builder.AddContent(7, ChildContent);
            }
            else
            {
                builder.OpenElement(8, "div");
                // The same icon is used for both states; arrow-up or arrow-down in the class
                // conveys the direction.
                builder.AddAttribute(9, "class", ArrowDirectionClass + " " + ClickedClass);
                builder.AddContent(10, KeyboardArrowDown);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(11, "\r\n    ");
            builder.AddContent(12, LabelButton);
            builder.CloseElement();
        }
    }
}
