/*
 * Page header logic for a data grid that reads the grid, options and columns from cascading
 * values. Sort clicks await DataGrid.Sort for the column, and filter clicks show the grid's modal,
 * so sort and filter state live in the grid.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Privivan.Blazor.Components
{
    public partial class DataGridHeader<T> where T : class
    {
        [CascadingParameter] private DataGridOptions Options { get; set; }
        /// <summary>
        /// Null when no DataGrid&lt;T&gt; cascades down, in which case both click handlers throw
        /// NullReferenceException.
        /// </summary>
        [CascadingParameter] private DataGrid<T> DataGrid { get; set; }
        [CascadingParameter] private IEnumerable<DataGridColumn<T>> Columns { get; set; }
        
        [Parameter]
        public RenderFragment SortNone { get; set; }
        [Parameter]
        public RenderFragment SortAscending { get; set; }
        [Parameter]
        public RenderFragment SortDescending { get; set; }

        private async Task HandleSortClickEvent(DataGridColumn<T> column)
        {
            await DataGrid.Sort(column);
        }
        private void HandleFilterClickEvent()
        {
            DataGrid.Modal.Show();
        }
    }
}
