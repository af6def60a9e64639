// Browser side of Privivan.Blazor.Components.DataGrid: the global functions that DataGrid<T> and
// DataGridDetailRowToggleButton<T> call through the in-process JS runtime.
(function () {
    let dataGridDotNetReference = null;

    // Keeps the grid's reference; the document's keydown events go to its HandleKeyDown, except
    // keys typed into a field, so that typing in the search bar or a filter leaves the rows alone.
    window.SetDataGridDotNetReference = function (dotNetRef) {
        dataGridDotNetReference = dotNetRef;
    };

    document.addEventListener("keydown", function (e) {
        if (dataGridDotNetReference === null || e.target.closest("input, select, textarea")) {
            return;
        }

        dataGridDotNetReference.invokeMethodAsync("HandleKeyDown", {
            key: e.key,
            code: e.code,
            ctrlKey: e.ctrlKey,
            shiftKey: e.shiftKey
        });
    });

    // isOpen is the state before the click: open detail rows are hidden, hidden ones shown.
    window.toggleDataGridDetailRows = function (parentHashCode, isOpen) {
        document.querySelectorAll('[data-datagriddetailrow="' + parentHashCode + '"]').forEach(function (row) {
            row.classList.toggle("collapsed", isOpen);
        });
    };
})();
