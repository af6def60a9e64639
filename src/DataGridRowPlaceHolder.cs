/*
 * Renders an empty row laid out like a data row. It has an empty leading cell when select boxes
 * are shown, then one empty cell per visible column carrying that column's width.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Privivan.Blazor.Components;

public class DataGridRowPlaceHolder<T> : ComponentBase
where T : class
{
    [CascadingParameter]
    private IEnumerable<DataGridColumn<T>> Columns { get; set; }

    [CascadingParameter]
    private DataGridOptions Options { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "datagrid-row placeholder");

        // Only ShowSelectBoxes adds the leading cell; ShowDetailSelectBoxes is not consulted here.
        if (Options.ShowSelectBoxes)
        {
            __builder.AddMarkupContent(2, "<div class=\"datagrid-cell\"></div>");
        }

        foreach (var column in Columns)
        {
            if (column.IsVisible)
            {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "datagrid-cell");
                // A Width of 120px gives width:120px; a null or empty width gives an empty style.
                __builder.AddAttribute(5, "style", string.IsNullOrEmpty(column.Width) ? string.Empty : "width:" + column.Width);
                __builder.CloseElement();
            }
        }

        __builder.CloseElement();
    }
}
