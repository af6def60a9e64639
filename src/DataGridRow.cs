/*
 * Renders one master or detail row of a DataGrid and cascades itself to the cells inside it. Each
 * parameter set registers the row with the parent grid, and disposal unregisters it. The row's
 * selected state is read from the grid's SelectedRows, and clicks are handed back to the grid's
 * SelectRow. Both disabling the row and disposing it remove its data from the selection. The
 * markup has an optional checkbox cell, one DataGridCell per visible column and an optional
 * trailing filler cell.
 */
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Privivan.Blazor.Components;
public class DataGridRow<T> : ComponentBase, IDisposable where T : class
{
    [CascadingParameter]
    private DataGrid<T> DataGrid { get; set; }

    [CascadingParameter]
    private DataGridOptions Options { get; set; }

    [CascadingParameter]
    private IEnumerable<DataGridColumn<T>> Columns { get; set; }

    [Parameter]
    public T RowData { get; set; }

    [Parameter]
    public bool IsDetail { get; set; }

    [Parameter]
    public int ParentHashCode { get; set; }

    bool _disabled;

    [Parameter]
    public bool Disabled
    {
        get { return _disabled; }

        // The early return makes the selection removal happen only when the value changes to true;
        // with no grid set, nothing is removed.
        set
        {
            if (value == _disabled)
            {
                return;
            }

            _disabled = value;

            if (_disabled)
            {
                DataGrid?.RemoveSelectedRow(RowData, true);
            }
        }
    }

    /// <summary>
    /// Each part starts with a space because it is appended to datagrid-row: a selected master row
    /// gives datagrid-row master selected.
    /// </summary>
    private string CssClass
    {
        get
        {
            var sb = new StringBuilder();

            if (IsDetail)
            {
                sb.Append(" detail");

                // Detail rows start collapsed unless the options make details visible by default.
                if (!Options.DetailDefaultVisible)
                {
                    sb.Append(" collapsed");
                }
            }
            else
            {
                sb.Append(" master");
            }

            if (Disabled)
            {
                sb.Append(" disabled");
            }

            if (Selected)
            {
                sb.Append(" selected");
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// A detail row carries ParentHashCode, which matches its master's data-datagridmasterrow value
    /// when the parent passes the master row data's hash code.
    /// </summary>
    private IReadOnlyDictionary<string, object> AdditionalAttributes
    {
        get
        {
            if (IsDetail)
            {
                return new Dictionary<string, object>
                {
                    { "data-datagriddetailrow", ParentHashCode }
                };
            }
            else
            {
                return new Dictionary<string, object>
                {
                    { "data-datagridmasterrow", RowData.GetHashCode() }
                };
            }
        }
    }

    /// <summary>
    /// Only right alignment yields a style; any other alignment leaves it empty.
    /// </summary>
    private static string ColumnStyle(DataGridColumn<T> column)
        => column.TextAlignment == Alignment.Right ? "text-align: right;" : string.Empty;
    /// <summary>
    /// Uses the grid's collection membership, so it depends on how RowData compares for equality.
    /// </summary>
    private bool Selected => DataGrid.SelectedRows.Contains(RowData);

    /// <summary>
    /// Assigns parameters directly so the missing-grid check and registration happen on every
    /// parameter set. Passing ParameterView.Empty to the base keeps those values while still
    /// running the normal lifecycle and render.
    /// </summary>
    public override Task SetParametersAsync(ParameterView parameters)
    {
        parameters.SetParameterProperties(this);

        if (DataGrid == null)
        {
            throw new InvalidOperationException($"A '{nameof(DataGridRow<T>)}' must be a child of a '{nameof(DataGrid<T>)}' component");
        }

        DataGrid?.RegisterRow(this);

        return base.SetParametersAsync(ParameterView.Empty);
    }

    /// <summary>
    /// When select boxes are shown, a click on the row body does nothing; only the checkbox path,
    /// with checkbox true, selects.
    /// </summary>
    void SelectRow(MouseEventArgs evt, bool checkbox = false)
    {
        if (Disabled || Options.DisableRowSelection)
            return;

        if (Options.ShowSelectBoxes && !checkbox)
            return;

        DataGrid.SelectRow(evt, RowData, checkbox);
    }

    public async Task HandleDblClick(MouseEventArgs args)
    {
        if (DataGrid.OnRowDblClick.HasDelegate)
        {
            await DataGrid.OnRowDblClick.InvokeAsync(RowData);
        }
    }

    private bool _disposedValue;
    /// <summary>
    /// The flag makes removal from the selection and unregistering happen once, even if Dispose
    /// runs twice.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                DataGrid?.RemoveSelectedRow(RowData, true);
                DataGrid?.UnregisterRow(this);
            }

            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<CascadingValue<DataGridRow<T>>>(0);
        __builder.AddAttribute(1, "Value", this);
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(rowBuilder =>
        {
            rowBuilder.OpenElement(3, "div");
            rowBuilder.AddAttribute(4, "class", "datagrid-row" + CssClass);
            rowBuilder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs evt) => SelectRow(evt)));
            rowBuilder.AddAttribute(6, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDblClick));
            rowBuilder.AddMultipleAttributes(7, AdditionalAttributes);

            // The checkbox cell is emitted whenever either kind of box is on, so master and detail
            // rows keep the same cell count; the input appears only for the matching row kind.
            if (Options.ShowSelectBoxes || Options.ShowDetailSelectBoxes)
            {
                if (!Options.DisableRowSelection)
                {
                    rowBuilder.OpenElement(8, "div");
                    rowBuilder.AddAttribute(9, "class", "datagrid-cell checkbox-cell");

                    if ((!IsDetail && Options.ShowSelectBoxes) || (IsDetail && Options.ShowDetailSelectBoxes))
                    {
                        rowBuilder.OpenElement(10, "input");
                        rowBuilder.AddAttribute(11, "type", "checkbox");
                        rowBuilder.AddAttribute(12, "class", "custom-checkbox");
                        rowBuilder.AddAttribute(13, "id", RowData.GetHashCode());
                        rowBuilder.AddAttribute(14, "checked", Selected);
                        rowBuilder.AddAttribute(15, "disabled", Disabled);
                        rowBuilder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs evt) => SelectRow(evt, true)));
                        // Stops the same click from reaching the row's own onclick, so one click
                        // calls SelectRow once.
                        rowBuilder.AddEventStopPropagationAttribute(17, "onclick", true);
                        rowBuilder.CloseElement();
                        rowBuilder.AddMarkupContent(18, "\r\n                    ");
                        rowBuilder.OpenElement(19, "label");
                        rowBuilder.AddAttribute(20, "for", RowData.GetHashCode());
                        rowBuilder.CloseElement();
                    }

                    rowBuilder.CloseElement();
                }
            }

            // Null and hidden columns are skipped.
            foreach (var column in Columns.Where(x => x != null && x.IsVisible))
            {
                rowBuilder.OpenComponent<DataGridCell<T>>(21);
                rowBuilder.AddAttribute(22, "RowData", RowData);
                rowBuilder.AddAttribute(23, "Column", column);
                rowBuilder.AddAttribute(24, "IsDetail", IsDetail);
                rowBuilder.CloseComponent();
            }

            // Adds one empty trailing cell when the options mark the grid as extended.
            if (Options.IsExtended)
            {
                rowBuilder.AddMarkupContent(25, "<div class=\"datagrid-cell\"></div>");
            }

            rowBuilder.CloseElement();
        }));
        __builder.CloseComponent();
    }
}
