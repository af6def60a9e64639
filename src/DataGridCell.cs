/*
 * Renders one grid cell for a row and a column as a div carrying the generated id, the cell class,
 * a right-align style when the column asks for it, and any unmatched attributes from the caller.
 * The content comes from the column: its detail template in detail rows, otherwise its template,
 * otherwise its property value. Unless the column disables the default tooltip, that content is
 * wrapped in a Tooltip component. The Tooltip's anchor shows the content truncated, and its popup
 * shows the tooltip text, the template or the property value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;

namespace Privivan.Blazor.Components
{
    public class DataGridCell<T> : ComponentBase where T : class
    {
        /// <summary>
        /// Paramètres addidtionels.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public IReadOnlyDictionary<string, object> AdditionalAttributes { get; set; }

        /// <summary>
        /// Identifiant de la div de la cellule.
        /// </summary>
        public Guid idDiv = Guid.NewGuid();

        /// <summary>
        /// Elément de la ligne.
        /// </summary>
        [Parameter]
        public T RowData { get; set; }

        /// <summary>
        /// Colonne.
        /// </summary>
        [Parameter]
        public DataGridColumn<T> Column { get; set; }

        /// <summary>
        /// Sous-ligne.
        /// </summary>
        [Parameter]
        public bool IsDetail { get; set; } = false;

        /// <summary>
        /// Applique un style aux colonnes.
        /// </summary>
        private static string ColumnStyle(DataGridColumn<T> column) => column?.TextAlignment switch
        {
            Alignment.Right => "text-align: right;",
            _ => string.Empty
        };

        /// <summary>
        /// Construit le rendu de la cellule.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // idDiv is set once per component instance, so the id stays the same across re-renders
            // of this cell.
            builder.AddAttribute(1, "id", idDiv);
            builder.AddAttribute(2, "class", "datagrid-cell");
            // Only Alignment.Right yields a style; any other alignment, or a null column, gives an
            // empty style attribute.
            builder.AddAttribute(3, "style", ColumnStyle(Column));
            // Blazor lets the last attribute of a given name win, so a class or style passed by
            // the caller replaces the fixed ones above.
            builder.AddMultipleAttributes(23, AdditionalAttributes);

            if (Column.DisabledDefaultTooltip)
            {
                // DetailTemplate is used only in detail rows; when no template and no property are
                // set, the cell is left empty.
                if (IsDetail && Column.DetailTemplate != null)
                    builder.AddContent(4, Column.DetailTemplate(RowData));
                else if (Column.Template != null)
                    builder.AddContent(5, Column.Template(RowData));
                else if (Column.Property != null)
                    builder.AddContent(6, Column.Property(RowData));
            }
            else
            {
                builder.OpenComponent<Tooltip>(7);
                builder.AddAttribute(8, "ContentCssClass", "datagrid-tooltip-content");
                // The tooltip is placed relative to the grid's container, so Column.DataGrid must
                // be set; the column's initialization throws without it.
                builder.AddAttribute(9, "ContainerId", Column.DataGrid.IdDatagrid);
                builder.AddAttribute(10, "TooltipAnchor", (RenderFragment<bool>)(context => anchorBuilder =>
                {
                    anchorBuilder.OpenElement(11, "div");
                    // The ellipsis class truncates long content; the full value is meant to be
                    // read in the tooltip.
                    anchorBuilder.AddAttribute(12, "class", "ellipsis width-datagrid-cell");
                    if (IsDetail && Column.DetailTemplate != null)
                        anchorBuilder.AddContent(13, Column.DetailTemplate(RowData));
                    else if (Column.Template != null)
                        anchorBuilder.AddContent(14, Column.Template(RowData));
                    else if (Column.Property != null)
                        anchorBuilder.AddContent(15, Column.Property(RowData));
                    anchorBuilder.CloseElement();
                }));
                builder.AddAttribute(16, "TooltipContent", (RenderFragment)(contentBuilder =>
                {
                    // The popup takes TooltipTextContent first, then Template, then Property;
                    // DetailTemplate is not consulted here, even in detail rows.
                    if (Column.TooltipTextContent != null)
                    {
                        contentBuilder.OpenElement(17, "span");
                        contentBuilder.AddContent(18, Column.TooltipTextContent(RowData));
                        contentBuilder.CloseElement();
                    }
                    else if (Column.Template != null)
                    {
                        contentBuilder.OpenElement(19, "span");
                        contentBuilder.AddContent(20, Column.Template(RowData));
                        contentBuilder.CloseElement();
                    }
                    else if (Column.Property != null)
                    {
                        contentBuilder.OpenElement(21, "span");
                        contentBuilder.AddContent(22, Column.Property(RowData));
                        contentBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}
