/*
 * Plain settable settings for a data grid, passed down as a cascading value. DataGridHeader
 * receives it, and DataGridPageEntries falls back to its ItemsPerPage and ShowAllPagesSwitch when
 * its own parameters are null.
 */
namespace  Privivan.Blazor.Components
{
    using System.Collections.Generic;

    public class DataGridOptions
    {
        #region Properties

        public bool ShowSelectBoxes { get; set; }
        public bool ShowDetailSelectBoxes { get; set; }
        public bool DetailDefaultVisible { get; set; }
        public bool ShowAllPagesSwitch { get; set; }
        public bool IsExtended { get; set; }
        public bool ExtendedRows { get; set; }
        public string CheckBoxCellWidth { get; set; }
        public bool ShowSearchBar { get; set; }
        public bool HidePagination { get; set; }
        public bool HidePageEntries { get; set; }
        /// <summary>
        /// ShowLoader and ShowHeader default to true, and every other bool here stays false until
        /// set.
        /// </summary>
        public bool ShowLoader { get; set; } = true;
        public bool ShowHeader { get; set; } = true;
        public bool InlineFilters { get; set; }
        public bool ShowPlusButton { get; set; }
        public bool IsOrderable { get; set; }
        /// <summary>
        /// Page-size choices, shared by reference unless replaced. DataGridPageEntries uses this
        /// array when its own parameter is null and starts on the first entry, 25.
        /// </summary>
        public int[] ItemsPerPage { get; set; } = new int[] { 25, 50, 100 };
        public string PreviousPageLabel { get; set; } = "<";
        public string NextPageLabel { get; set; } = ">";
        /// <summary>
        /// These attribute dictionaries have no initializer, so they are null until assigned.
        /// </summary>
        public Dictionary<string, object> HeaderAdditionalAttibutes { get; set; }
        public Dictionary<string, object> BodyAdditionalAttibutes { get; set; }
        public bool RemoteFiltering { get; set; }
        public int RemoteFilteringMillisecondTimeout { get; set; } = 300;
        /// <summary>
        /// Getter only, so each options instance creates one handle that cannot be swapped by
        /// assignment.
        /// </summary>
        public DataGridPaginationHandle PaginationHandle { get; } = new DataGridPaginationHandle();
        public bool ShowLoaderOnRemoteLoading { get; set; }
        public int RefreshElapsedTime { get; set; } = 20;
        public int MaxPaginationElement { get; set; }
        public bool DisableRowSelection { get; set; }
        public bool AllowAutoRefresh { get; set; }
        #endregion
    }
}
