/*
 * Page-size selector whose own parameters take priority and whose null ones are filled from the
 * cascaded DataGridOptions. It throws if neither source exists. The chosen size lives in a private
 * field and reaches the parent through ItemsPerPageChanged when Select runs.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace Privivan.Blazor.Components
{
    public partial class DataGridPageEntries : ComponentBase
    {
        /// <summary>
        /// Zero means nothing chosen yet.
        /// </summary>
        private int itemsPerPage;
        [CascadingParameter] private DataGridOptions Options { get; set; }

        [Parameter] public int ItemsCount { get; set; }
        [Parameter] public int[] ItemsPerPage { get; set; }
        [Parameter] public bool? ShowAllPagesSwitch { get; set; }
        [Parameter] public EventCallback<int> ItemsPerPageChanged { get; set; }
        [Parameter] public string Label { get; set; }

        protected override void OnParametersSet()
        {
            if (ItemsPerPage is null)
            {
                if (Options is null)
                {
                    // Thrown only when both the parameter and the cascaded options are missing.
                    throw new ArgumentException("ItemperPage ne peut être null ou vide");
                }

                ItemsPerPage = Options.ItemsPerPage;
            }
            if (ShowAllPagesSwitch is null)
            {
                if (Options is null)
                {
                    throw new ArgumentException($"{nameof(ShowAllPagesSwitch)} ne peut être null ou vide");
                }

                ShowAllPagesSwitch = Options.ShowAllPagesSwitch;
            }

            // Checked on every parameter set but filled only once, for example 25 with default
            // options. An empty ItemsPerPage array throws IndexOutOfRangeException here.
            if (itemsPerPage == 0)
            {
                itemsPerPage = ItemsPerPage[0];
            }
        }

        private async Task Select(int count)
        {
            // Stored before the callback so the choice holds even when no parent listens.
            itemsPerPage = count;
            if (ItemsPerPageChanged.HasDelegate)
            {
                await ItemsPerPageChanged.InvokeAsync(count);
            }
        }
    }
}
