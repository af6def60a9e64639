/*
 * Renders a Blazor grid of T items with optional detail rows under each item, plus paging,
 * sorting, a search box, filter rules, row selection and keyboard handling. It works in one of two
 * modes. In local mode the whole Data list is searched, filtered by expression trees built from
 * FilterRules, sorted and then paged when rendering. In remote mode RemoteDataProvider receives
 * the skip, page size, column filters and sort, and returns one page and a total. Every filter run
 * writes its result to sortedData, and a shared CancellationTokenSource cancels any run that a
 * newer request replaces. Child components get the grid, options and columns through cascading
 * values, and row components register themselves so that selection can check whether a row is
 * disabled.
 */
using Privivan.Blazor.Components.Extensions;
using Privivan.Blazor.Components.Filters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Privivan.Blazor.Components
{
    /// <summary>
    /// T is limited to reference types, so wherever the code compares rows with ==, such as the
    /// shift-range walk and the row lookup, it compares references. SelectedRows and the lookup
    /// keys use Equals and GetHashCode instead. The static TypeDefaultValues cache is separate for
    /// each closed type DataGrid&lt;T&gt;.
    /// </summary>
    public class DataGrid<T> : ComponentBase, IDisposable where T : class
    {

        #region static field
        /// <summary>
        /// Filters passed to RemoteDataProvider, at most one per column and keyed by property name.
        /// Only UpdateFilterAsync in remote mode changes this dictionary, so it stays in force
        /// across later page and sort requests.
        /// </summary>
        private readonly Dictionary<string, DataGridRemoteFilter> _remoteFilters = new Dictionary<string, DataGridRemoteFilter>();
        /// <summary>
        /// Slot indexes in each TypeDefaultValues entry: 0 is the minimum, 1 the default, 2 the
        /// maximum. A null slot counts as not yet computed, so a null result is looked up again on
        /// every call.
        /// </summary>
        private const int MinDefaultIndex = 0;
        private const int DefaultIndex = 1;
        private const int MaxDefaultIndex = 2;
        // DefaultValues => MinValue, Default, MaxValue
        private static readonly Dictionary<Type, object[]> TypeDefaultValues = new();
        #endregion

        /// <summary>
        /// Starts true so the loader and the row placeholder show until data is ready. Local mode
        /// clears it in OnParametersSetAsync, and remote mode clears it after the first provider
        /// call.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// DataGridRow components added through RegisterRow. A row can be selected only if its data
        /// has a registered component and that component is not disabled.
        /// </summary>
        private readonly HashSet<DataGridRow<T>> _registeredRows = new HashSet<DataGridRow<T>>();
        /// <summary>
        /// One-based current page. Local mode uses it to page sortedData when rendering, and remote
        /// mode uses it to compute the provider's skip.
        /// </summary>
        private int pageNumber = 1;
        /// <summary>
        /// Backing set of SelectedRows. Assigning through the property raises SelectionChanged,
        /// while the selection helpers below change this set in place.
        /// </summary>
        private HashSet<T> selectedRows = new HashSet<T>();
        /// <summary>
        /// Search term of the previous Search call. A filter run is cancelled only when the new
        /// term differs from it.
        /// </summary>
        private string previousSearch;
        private string currentSearch;
        /// <summary>
        /// lastSelected and currentSelected are the two ends of a shift range and the position used
        /// by arrow keys. They move on every click and arrow step.
        /// </summary>
        private T lastSelected;
        private T currentSelected;
        /// <summary>
        /// Each new filter request cancels this source and creates a fresh one. An older run that
        /// is still going then stops at its next token check and does not overwrite newer results.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// Result of search, filter rules and sort, with each top-level row mapped to its detail
        /// sequences. In local mode it holds every matching row and is paged when rendering. In
        /// remote mode it holds only the page the provider returned.
        /// </summary>
        private ILookup<T, IEnumerable<T>> sortedData;
        /// <summary>
        /// Arrow key of the previous key press. HandleArrowUpAndDownKeyDown compares against it to
        /// tell a repeated shift move from a change of direction.
        /// </summary>
        private string previousKey;
        /// <summary>
        /// Data count at the last check, or -1 until OnInitializedAsync sets it. OnAfterRenderAsync
        /// compares it with Data.Count() to notice added or removed items.
        /// </summary>
        private int _previousItemCount = -1;
        /// <summary>
        /// Combined local filter-rule body and its lambda parameter. The default value means no
        /// rule applies, and FilterAsync also uses that to decide how ItemsCount is counted.
        /// </summary>
        private (Expression, ParameterExpression) filterExpression;
        /// <summary>
        /// The overlay starts hidden. OverlayHiddenClass turns this flag into the CSS class.
        /// </summary>
        private bool _overlayHidden = true;
        /// <summary>
        /// While set, UpdateFilterAsync and FilterAsync return at once. Requests made in that time
        /// are dropped, not queued, and UnlockRefresh does not replay them.
        /// </summary>
        private bool _lockRefresh;
        /// <summary>
        /// Created in OnInitializedAsync and released in Dispose.
        /// </summary>
        private DotNetObjectReference<DataGrid<T>> interopReference;

        #region Timer
        /// <summary>
        /// One-shot timer: it fires once, RefreshElapsedTime seconds after it is created.
        /// OnAfterRenderAsync creates it again after each render, so refreshes repeat only while
        /// renders keep coming and AutoRefreshPredicate returns true.
        /// </summary>
        private Timer _refreshTimer;
        /// <summary>
        /// Cancelled by StopRefreshTimer when the timer is torn down.
        /// </summary>
        private CancellationTokenSource _refreshTimerCanceller;
        /// <summary>
        /// Lock for creating and disposing _refreshTimer. StartRefreshTimer and StopRefreshTimer
        /// each check the timer again once they hold it.
        /// </summary>
        private readonly object _syncRoot = new object();
        #endregion

        /// <summary>
        /// OnInitializedAsync casts this runtime to IJSInProcessRuntime to make a synchronous call.
        /// </summary>
        [Inject]
        private IJSRuntime JS { get; set; }


        //Host element attributes
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }

        #region Templates

        /// <summary>
        /// Each template, when set, replaces the default element or component that BuildGridContent
        /// renders in that place; null keeps the default.
        /// </summary>
        [Parameter]
        public RenderFragment HeaderTemplate { get; set; }
        [Parameter]
        public RenderFragment ColumnsTemplate { get; set; }
        [Parameter]
        public RenderFragment PageEntriesTemplate { get; set; }
        [Parameter]
        public RenderFragment SearchBarTemplate { get; set; }
        [Parameter]
        public RenderFragment PaginationTemplate { get; set; }
        [Parameter]
        public RenderFragment LoaderTemplate { get; set; }
        [Parameter]
        public RenderFragment EmptyListTemplate { get; set; }
        [Parameter]
        public RenderFragment OverlayTemplate { get; set; }
        [Parameter]
        public RenderFragment FilterButtonTemplate { get; set; }
        [Parameter]
        public RenderFragment PlusButtonTemplate { get; set; }
        #endregion

        /// <summary>
        /// The full item list in local mode, and required there. In remote mode UpdateRemoteValues
        /// overwrites it with each page from RemoteDataProvider.
        /// </summary>
        [Parameter]
        public IEnumerable<T> Data { get; set; }
        /// <summary>
        /// Gives the detail rows shown under each item. If this delegate is null or returns null,
        /// the item has no details.
        /// </summary>
        [Parameter]
        public Func<T, IEnumerable<T>> DataDetail { get; set; }
        /// <summary>
        /// Read on almost every path, including the mode switch, page sizes, loader behaviour,
        /// toolbox buttons and timer interval.
        /// </summary>
        [Parameter]
        public DataGridOptions Options { get; set; } = new DataGridOptions();
        /// <summary>
        /// A disabled row cannot be selected. A detail row is disabled when either it or its parent
        /// matches.
        /// </summary>
        [Parameter]
        public Func<T, bool> DisableRowPredicate { get; set; }

        /// <summary>
        /// Checked after every render. While it returns true and AllowAutoRefresh is on, the
        /// refresh timer starts again.
        /// </summary>
        [Parameter]
        public Func<bool> AutoRefreshPredicate { get; set; }
        #region EventCallBack
        /// <summary>
        /// Receives SelectedRows when Delete is pressed. The grid removes nothing itself, and the
        /// callback is not awaited.
        /// </summary>
        [Parameter]
        public EventCallback<IEnumerable<T>> OnDeleteKeyDown { get; set; }
        /// <summary>
        /// Receives SelectedRows after the selection changes. It is started but not awaited.
        /// </summary>
        [Parameter]
        public EventCallback<IEnumerable<T>> SelectionChanged { get; set; }

        /// <summary>
        /// Receives the new page number after PageChanged has refiltered.
        /// </summary>
        [Parameter]
        public EventCallback<int> OnPageChanged { get; set; }
        [Parameter]
        public EventCallback<T> OnRowDblClick { get; set; }
        [Parameter]
        public EventCallback<T> OnPlusClick { get; set; }
        #endregion
        /// <summary>
        /// Called with the skip, page size, current remote filters, sort column, direction and
        /// token. The result gives the page rows and TotalItems. Required when RemoteFiltering is
        /// on.
        /// </summary>
        [Parameter]
        public DataGridRemoteDataProvider<T> RemoteDataProvider { get; set; }
        [Parameter]
        public string IdDatagrid { get; set; }
        /// <summary>
        /// Set by the component reference capture in BuildGridContent, so it is null until the
        /// first render.
        /// </summary>
        public DataGridModal<T> Modal { get; set; }

        /// <summary>
        /// In local mode this is the number of Data items, or the number of filtered top-level rows
        /// while a search or rule is active. In remote mode it is the provider's TotalItems.
        /// </summary>
        public int ItemsCount { get; private set; }
        /// <summary>
        /// Page size. OnInitializedAsync sets it to the first entry of Options.ItemsPerPage; if
        /// that array is empty it stays 0, and PageCount then returns 1.
        /// </summary>
        public int ItemsPerPage { get; set; }

        /// <summary>
        /// Number of pages over top-level rows only, because sortedData is grouped by parent and
        /// detail rows are not counted; in remote mode sortedData holds one page, so the
        /// provider's total is counted. This is a ceiling division: 25 rows at 10 per page gives 2
        /// remainder 5, so 3 pages. It returns 1 when no page size is set yet or nothing has been
        /// filtered.
        /// </summary>
        public int PageCount
        {
            get
            {
                if (ItemsPerPage == 0 || sortedData == null) return 1;

                int totalItemCount = Options.RemoteFiltering ? ItemsCount : sortedData.Count;
                int result = totalItemCount / ItemsPerPage;
                if (totalItemCount % ItemsPerPage != 0) result++;

                return result;
            }
        }

        /// <summary>
        /// Columns in the order AddColumn received them. BuildRenderTree cascades this list to
        /// child components.
        /// </summary>
        public List<DataGridColumn<T>> Columns { get; } = new List<DataGridColumn<T>>();
        /// <summary>
        /// Read by UpdateFilterAsync, so a change to this list has no effect until that method runs
        /// again.
        /// </summary>
        public List<FilterRule<T>> FilterRules { get; } = new List<FilterRule<T>>();
        public HashSet<T> SelectedRows
        {
            get { return selectedRows; }
            set
            {
                // A null assignment is ignored, so SelectedRows never becomes null.
                if (value == null) return;

                selectedRows = value;

                // The callback is started but not awaited, so the setter returns before handlers
                // finish.
                if (SelectionChanged.HasDelegate)
                {
                    SelectionChanged.InvokeAsync(selectedRows);
                }
            }
        }

        /// <summary>
        /// SortColumnId identifies the sorted column, SortColumn holds its property name for
        /// SortFilter and the remote provider, and SortDirection is toggled by Sort.
        /// </summary>
        public Guid SortColumnId { get; set; }
        public SortDirection SortDirection { get; set; }
        public string SortColumn { get; set; }

        /// <summary>
        /// Returns an empty string when the overlay is shown and "hidden" otherwise. It is used
        /// only when OverlayTemplate is set.
        /// </summary>
        private string OverlayHiddenClass
        {
            get
            {
                if (!_overlayHidden)
                    return string.Empty;

                return "hidden";
            }
        }

        public override Task SetParametersAsync(ParameterView parameters)
        {
            // Parameters are applied here first so the mode checks below see the new values. The
            // base call then gets an empty view, which runs the usual lifecycle and render without
            // assigning anything again.
            parameters.SetParameterProperties(this);
            // Each mode needs its own source, RemoteDataProvider for remote and Data for local. If
            // it is missing, this throws before anything renders.
            if (Options.RemoteFiltering && RemoteDataProvider == null)
                throw new InvalidOperationException("Vous devez fournir une source de donnée à délégué 'RemoteDataProvider' lorsque l'option 'RemoteFiltering' est activée.");
            if (!Options.RemoteFiltering && Data == null)
                throw new InvalidOperationException("Vous devez fournir une valeur au paramètres Data lorsque l'option 'RemoteFiltering' est desactivée.");

            return base.SetParametersAsync(ParameterView.Empty);
        }


        protected async override Task OnInitializedAsync()
        {
            // The reference lets script call methods marked JSInvokable, such as HandleKeyDown.
            // InvokeVoid runs synchronously, which needs an in-process runtime.
            interopReference = DotNetObjectReference.Create(this);
            (JS as IJSInProcessRuntime)!.InvokeVoid("SetDataGridDotNetReference", interopReference);

            // Only a non-empty array sets the page size.
            if (Options.ItemsPerPage is { Length: > 0 })
                ItemsPerPage = Options.ItemsPerPage[0];

            cts = new CancellationTokenSource();
            // Local mode records the Data count for the change check in OnAfterRenderAsync before
            // the first filter run. Remote mode clears isLoading itself once the provider has
            // answered.
            if (!Options.RemoteFiltering)
            {
                _previousItemCount = Data.Count();
                ItemsCount = _previousItemCount;
                await FilterAsync(cts.Token);
            }
            else
            {
                await FilterAsync(cts.Token);
                isLoading = false;
            }
        }

        protected override Task OnParametersSetAsync()
        {
            // In local mode the data is already in memory, so the loader is cleared after every
            // parameter update. In remote mode UpdateRemoteValues controls the loader.
            if (!Options.RemoteFiltering)
            {
                isLoading = false;
            }
            return Task.CompletedTask;
        }

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            // Only a change in count is detected here; an edit that keeps the count is not. Before
            // refiltering, selected items that are no longer in Data are dropped from the
            // selection.
            if (!Options.RemoteFiltering && _previousItemCount != Data.Count())
            {
                _previousItemCount = Data.Count();
                RefreshSelection();

                // A token from a CancellationTokenSource can always be cancelled, so this check
                // always passes and the previous run is cancelled.
                if (cts.Token.CanBeCanceled)
                    cts.Cancel();

                cts = new CancellationTokenSource();
                await FilterAsync(cts.Token);
            }

            // Calling StartRefreshTimer stops any running timer first, so each render restarts the
            // full countdown.
            if (Options.AllowAutoRefresh && AutoRefreshPredicate is { } && AutoRefreshPredicate())
            {
                StartRefreshTimer();
            }
        }

        /// <summary>
        /// A removed grid stops its refresh timer and releases its interop reference.
        /// </summary>
        public void Dispose()
        {
            StopRefreshTimer();
            interopReference?.Dispose();
        }

        #region public methods

        public void Refresh()
        {
            // Renders again from the current sortedData without refiltering.
            StateHasChanged();
        }

        public ILookup<T, IEnumerable<T>> DataWithDetail()
        {
            // Returns null when Data is null. Items that are equal under Equals share one group,
            // and EnumerableSortedData flattens that group's detail sequences together.
            return Data?.ToLookup(item => item, item => DataDetail?.Invoke(item) ?? Enumerable.Empty<T>());
        }

        public void AddColumn(DataGridColumn<T> column)
        {
            // Registration order decides the order of Columns. A column marked as the default sort
            // also sets the grid's sort fields.
            Columns.Add(column);
            if (column.IsDefaultSort)
            {
                SortColumnId = column.Id;
                SortDirection = column.DefaultSortDirection;
                SortColumn = Utilities.GetPropertyName(column.PropertyExpression);
                // The columns register after the first filter, so the data is filtered again to
                // show it in the default order, locally or through the remote provider.
                _ = FilterAsync(cts.Token);
            }
        }

        public Task AddItem(T item)
        {
            // Append yields a new sequence over the old Data, so the caller's collection is left
            // as it was. _previousItemCount is not updated here, so the next OnAfterRenderAsync
            // sees the new count and refilters once more.
            Data = Data.Append(item);
            if (cts.Token.CanBeCanceled)
                cts.Cancel();
            cts = new CancellationTokenSource();
            return FilterAsync(cts.Token);
        }

        #region overlay

        public void ShowOverlay()
        {
            // Only changes the overlay's CSS class, and only matters when OverlayTemplate is set.
            _overlayHidden = false;
            StateHasChanged();
        }

        public void HideOverlay()
        {
            _overlayHidden = true;
            StateHasChanged();
        }

        #endregion

        public void LockRefresh()
        {
            // Pairs with UnlockRefresh. Filtering calls made while locked do nothing at all.
            _lockRefresh = true;
        }

        public void UnlockRefresh()
        {
            _lockRefresh = false;
        }

        public async Task Sort(DataGridColumn<T> column)
        {
            // Sorting the same column again flips its direction, while choosing another column
            // starts at ascending. The column's own SortDirection is written as well so the column
            // can show it.
            if (SortColumnId == column.Id)
            {
                SortDirection = SortDirection switch
                {
                    SortDirection.Ascending => column.SortDirection = SortDirection.Descending,
                    _ => column.SortDirection = SortDirection.Ascending,
                };
            }
            else
            {
                SortColumnId = column.Id;
                SortColumn = Utilities.GetPropertyName(column.PropertyExpression);
                SortDirection = column.SortDirection = SortDirection.Ascending;
            }

            if (!Options.RemoteFiltering)
            {
                // Local mode sorts the existing sortedData again without re-running search or
                // rules. The sort text has the form "Name ascending".
                sortedData = new SortFilter<T>().Filter(sortedData, $"{SortColumn} {SortDirection.ToString().ToLowerInvariant()}");
                StateHasChanged();
                return;
            }

            // Remote mode cancels any pending request and fetches the same page with the new sort.
            if(cts.Token.CanBeCanceled)
                cts.Cancel();

            cts = new CancellationTokenSource();
            await UpdateRemoteValues(cts.Token);
        }

        public async Task UpdateFilterAsync()
        {
            // While locked, the request is dropped before any token is replaced.
            if (_lockRefresh)
                return;

            if (cts.Token.CanBeCanceled)
                cts.Cancel();
            cts = new CancellationTokenSource();
            if (!Options.RemoteFiltering)
            {
                Expression? expression = null;
                var expressions = FilterRuleExpressions(out ParameterExpression? parameterExpression);
                // With no usable rule, filterExpression is cleared, so FilterAsync counts all of
                // Data again.
                if (expressions.Count == 0)
                {
                    filterExpression = default;
                    await FilterAsync(cts.Token);
                    return;
                }
                // ConcatExpression joins the rules with AndAlso, so a row must satisfy every rule.
                // Rules A, B, C become AndAlso(C, AndAlso(B, A)).
                foreach (var item in expressions)
                {
                    expression = ConcatExpression(item, expression);
                }

                filterExpression = (expression, parameterExpression);
            }
            else // RemoteFiltering
            {
                foreach (var item in FilterRules)
                {
                    // In remote mode each column holds at most one filter, keyed by property name.
                    // A rule that has become invalid or has no value removes that column's entry
                    // instead of leaving a stale one. A rule with no column has no entry.
                    if (!item.IsValid)
                    {
                        if (item.Column != null)
                            _remoteFilters.Remove(item.Column.PropertyName);
                        continue;
                    }
                    var values = GetValue(item);
                    if (values == null)
                    {
                        _remoteFilters.Remove(item.Column.PropertyName);
                        continue;
                    }

                    // A Between rule is stored only when both bounds are set. Other conditions are
                    // stored only when the first value is set.
                    if (item.Condition == Condition.Between)
                    {
                        if (values[0] != null && values[1] != null)
                        {
                            _remoteFilters[item.Column.PropertyName] = new DataGridRemoteFilter(item.Condition.Value, values);
                        }
                    }
                    else if (values[0] != null)
                    {
                        _remoteFilters[item.Column.PropertyName] = new DataGridRemoteFilter(item.Condition.Value, values[0]);
                    }
                }
            }
            // Both modes end here with the fresh token. Local mode reads the new filterExpression,
            // and remote mode reads the updated _remoteFilters.
            await FilterAsync(cts.Token);
        }

        #endregion

        /// <summary>
        /// UpdateFilterAsync for the timers, whose callbacks come on another thread: it runs on the
        /// renderer's dispatcher, and an error goes to the renderer rather than out of the timer.
        /// </summary>
        internal async Task UpdateFilterFromTimerAsync()
        {
            try
            {
                await InvokeAsync(UpdateFilterAsync);
            }
            catch (Exception exception)
            {
                await DispatchExceptionAsync(exception);
            }
        }

        /// <summary>
        /// Builds one expression per valid rule over a parameter named "p". A rule is skipped when
        /// its values cannot be read or its condition is not listed. The caller must build the
        /// lambda with this same ParameterExpression instance, because a new parameter of the same
        /// name would not bind.
        /// </summary>
        private List<Expression> FilterRuleExpressions(out ParameterExpression parameterExpression)
        {
            List<Expression> expressions = new List<Expression>();
            parameterExpression = Expression.Parameter(typeof(T), "p");
            foreach (var item in FilterRules)
            {
                if (!item.IsValid)
                    continue;

                var columnMemberExpression = GetMemberExpression(item.Column, parameterExpression);
                var valueExpressions = GetValueExpression(item);
                if (valueExpressions == null)
                    continue;

                // Each condition compares the property with the first value, except Between, which
                // uses both values.
                Expression? ruleExpression = item.Condition switch
                {
                    Condition.Equal => Expression.Equal(columnMemberExpression, valueExpressions[0]),
                    Condition.LessThan => Expression.LessThan(columnMemberExpression, valueExpressions[0]),
                    Condition.GreaterThan => Expression.GreaterThan(columnMemberExpression, valueExpressions[0]),
                    Condition.LessThanOrEqual => Expression.LessThanOrEqual(columnMemberExpression, valueExpressions[0]),
                    Condition.GreaterThanOrEqual => Expression.GreaterThanOrEqual(columnMemberExpression, valueExpressions[0]),
                    Condition.Contains => ContainsExpression(columnMemberExpression, valueExpressions[0]),
                    Condition.NotContains => NotContainsExpression(columnMemberExpression, valueExpressions[0]),
                    Condition.Between => BetweenExpression(columnMemberExpression, valueExpressions),
                    Condition.StartsWith => StartsWithExpression(columnMemberExpression, valueExpressions[0]),
                    Condition.EndsWith => EndsWithExpression(columnMemberExpression, valueExpressions[0]),
                    _ => null,
                };
                if (ruleExpression != null)
                    expressions.Add(ruleExpression);
            }
            return expressions;
        }

        private static Expression StartsWithExpression(MemberExpression propertyExpression, ConstantExpression valueExpression)
        {
            // Ordinal comparison that ignores case, so "Abc" starts with "ab". The Contains and
            // EndsWith builders below work the same way.
            var startsWithMethod = typeof(string).GetMethod("StartsWith", new[] { typeof(string), typeof(StringComparison) });
            var comparisonTypeValue = Expression.Constant(StringComparison.OrdinalIgnoreCase);
            return Expression.Call(propertyExpression, startsWithMethod!, valueExpression, comparisonTypeValue);
        }
        private static Expression EndsWithExpression(MemberExpression propertyExpression, ConstantExpression valueExpression)
        {
            var endsWithMethod = typeof(string).GetMethod("EndsWith", new[] { typeof(string), typeof(StringComparison) });
            var comparisonTypeValue = Expression.Constant(StringComparison.OrdinalIgnoreCase);
            return Expression.Call(propertyExpression, endsWithMethod!, valueExpression, comparisonTypeValue);
        }
        private static Expression ContainsExpression(MemberExpression propertyExpression, ConstantExpression valueExpression)
        {
            var containsMethod = typeof(string).GetMethod("Contains", new[] { typeof(string), typeof(StringComparison) });
            var comparisonTypeValue = Expression.Constant(StringComparison.OrdinalIgnoreCase);
            return Expression.Call(propertyExpression, containsMethod!, valueExpression, comparisonTypeValue);
        }
        private static Expression NotContainsExpression(MemberExpression propertyExpression, ConstantExpression valueExpression)
        {
            // Wraps the case-insensitive Contains test in a logical not.
            var containsExpression = ContainsExpression(propertyExpression, valueExpression);
            return Expression.Not(containsExpression);
        }

        private static Expression BetweenExpression(MemberExpression propertyExpression, ConstantExpression[] valueExpression)
        {
            // Both bounds are inclusive: a value of 5 matches the range 1 to 5 and the range 5 to
            // 9.
            var greaterThanOrEqual = Expression.GreaterThanOrEqual(propertyExpression, valueExpression[0]);
            var lessThanOrEqual = Expression.LessThanOrEqual(propertyExpression, valueExpression[1]);
            return Expression.AndAlso(greaterThanOrEqual, lessThanOrEqual);
        }

        private static object?[]? GetValue(FilterRule<T> item)
        {
            // A rule without a condition gives no values, and its remote entry is removed.
            if (item.Condition == null)
                return null;


            return GetValue(item, item.Value, item.Condition.Value);
        }
        private static object?[]? GetValue(FilterRule<T> item, object value, Condition condition)
        {
            // Between takes its bounds from a two-element array or from a sequence of the column's
            // data type with exactly two elements. Any other shape returns null, and the rule is
            // skipped. Other conditions wrap the single value.
            if (condition == Condition.Between)
            {
                object minValue, maxValue;
                if (value is Array { Length: 2 } values)
                {
                    minValue = values.GetValue(0);
                    maxValue = values.GetValue(1);
                }
                else if (typeof(IEnumerable<>).MakeGenericType(item.DataType).IsAssignableFrom(value?.GetType()))
                {
                    var sequence = ((System.Collections.IEnumerable)value).Cast<object>();
                    if (sequence.Count() != 2)
                        return null;

                    minValue = sequence.ElementAt(0);
                    maxValue = sequence.ElementAt(1);
                }
                else
                {
                    return null;
                }

                // For DateTime, a bound left at its default becomes DateTime.MinValue or
                // DateTime.MaxValue. A range with only a start date therefore has no upper limit.
                if (item.DataType == typeof(DateTime))
                {
                    if (minValue.Equals(GetTypeDefaultValue(item.DataType)))
                        minValue = GetTypeMinValue(item.DataType);

                    if (maxValue.Equals(GetTypeDefaultValue(item.DataType)))
                        maxValue = GetTypeMaxValue(item.DataType);
                }

                return new[] { minValue, maxValue };
            }
            return new[] { value };
        }

        private static ConstantExpression[]? GetValueExpression(FilterRule<T> item)
        {
            if (item.Condition == null)
                return null;

            return GetValueExpression(item, item.Value, item.Condition.Value);
        }
        private static ConstantExpression[]? GetValueExpression(FilterRule<T> item, object value, Condition condition)
        {
            var values = GetValue(item, value, condition);
            if (values == null)
                return null;

            // Each constant takes the runtime type of its value.
            return values.Select(s => Expression.Constant(s)).ToArray();
        }

        private static object? GetTypeDefaultValue(Type dataType)
        {
            if (TypeDefaultValues.TryGetValue(dataType, out var objects))
                if (objects[DefaultIndex] != null)
                    return objects[DefaultIndex];

            // Value types get a new default instance and reference types get null; either result
            // is stored in slot 1.
            var defaultValue = dataType.IsValueType ? Activator.CreateInstance(dataType) : null;
            SetupDataTypeDefaultCache(dataType);
            TypeDefaultValues[dataType][DefaultIndex] = defaultValue;
            return defaultValue;
        }
        private static object GetTypeMinValue(Type dataType)
        {
            return GetTypeMinMaxValue(dataType, MinDefaultIndex);
        }
        private static object GetTypeMaxValue(Type dataType)
        {
            return GetTypeMinMaxValue(dataType, MaxDefaultIndex);
        }

        private static object GetTypeMinMaxValue(Type dataType, int index)
        {
            if (TypeDefaultValues.TryGetValue(dataType, out var cache))
                if (cache[index] != null)
                    return cache[index];

            // For enums, the first or last entry returned by Enum.GetValues is used. Other value
            // types read their public static MinValue or MaxValue field. Reference types give
            // null, which is not cached.
            if (dataType.IsEnum)
            {
                object minMaxValue;
                var enumValues = Enum.GetValues(dataType);
                minMaxValue = enumValues.GetValue(index == MinDefaultIndex ? 0 : enumValues.Length - 1);
                SetupDataTypeDefaultCache(dataType);
                TypeDefaultValues[dataType][index] = minMaxValue;
                return minMaxValue;

            }
            else
            {
                if (dataType.IsValueType)
                {
                    var minMaxValue = GetValueTypeMinMaxValue(dataType, index == MinDefaultIndex ? "MinValue" : "MaxValue");
                    SetupDataTypeDefaultCache(dataType);
                    TypeDefaultValues[dataType][index] = minMaxValue;
                    return minMaxValue;
                }
            }

            return null;
        }

        private static object GetValueTypeMinMaxValue(Type dataType, string fieldName)
        {
            return dataType.GetField(fieldName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).GetValue(null);

        }
        private static void SetupDataTypeDefaultCache(Type dataType)
        {
            // Creates the three-slot entry on first use so callers can then write a single slot.
            if (!TypeDefaultValues.ContainsKey(dataType))
                TypeDefaultValues[dataType] = new object[3];
        }

        private static MemberExpression GetMemberExpression(DataGridColumn<T> column, ParameterExpression parameterExpression)
        {
            // Expression.Property throws when T has no property with this name.
            return Expression.Property(parameterExpression, column.PropertyName);
        }

        private static Expression ConcatExpression(Expression item, Expression concat)
        {
            // The first rule is returned as it is; later rules are wrapped around it.
            if (concat is null)
            {
                return item;
            }

            return Expression.AndAlso(item, concat);
        }

        private async Task FilterAsync(CancellationToken token)
        {
            // The order is search, then rules, then count, then sort, then render. The token is
            // checked between steps, so a superseded run stops before it writes sortedData.
            if (_lockRefresh || token.IsCancellationRequested)
                return;

            if (!Options.RemoteFiltering)
            {
                // The search runs over every item and its details, not over one page.
                var searchedData = new SearchFilter<T>().Filter(DataWithDetail(), currentSearch);
                if (token.IsCancellationRequested)
                    return;

                var advancedFilteredData = new AdvancedFilter<T>().Filter(searchedData, filterExpression);
                if (token.IsCancellationRequested)
                    return;

                // With no search and no rule, every Data item counts. Otherwise the filtered
                // top-level groups count.
                if (string.IsNullOrEmpty(currentSearch) && filterExpression == default)
                {
                    ItemsCount = Data.Count();
                }
                else
                {
                    ItemsCount = advancedFilteredData?.Count ?? 0;
                }

                if (token.IsCancellationRequested)
                    return;

                // The sort text has the form "Name ascending". When no column has been chosen,
                // SortColumn is null.
                sortedData = new SortFilter<T>().Filter(advancedFilteredData, $"{SortColumn} {SortDirection.ToString().ToLowerInvariant()}");

                StateHasChanged();
            }
            else
            {
                await UpdateRemoteValues(token);
            }

        }

        private async Task UpdateRemoteValues(CancellationToken token)
        {
            // The loader is shown only if the options ask for it, and the render happens before
            // the request is sent.
            if (Options.ShowLoaderOnRemoteLoading)
            {
                isLoading = true;
                StateHasChanged();
            }

            try
            {
                // Skip is (page - 1) * size, so page 3 at 10 per page skips 20 and asks for 10.
                var pageResult = await RemoteDataProvider.Invoke((pageNumber - 1) * ItemsPerPage, ItemsPerPage, _remoteFilters, SortColumn, SortDirection, token);
                Data = pageResult.ToList();
                ItemsCount = pageResult.TotalItems;
                sortedData = DataWithDetail();
            }
            finally
            {
                if (Options.ShowLoaderOnRemoteLoading)
                {
                    isLoading = false;
                }
                StateHasChanged();
            }
        }

        public async Task ItemsPerPageChanged(int itemcount)
        {
            if (itemcount == ItemsPerPage)
                return;

            // The new page is the one that holds the first item of the current page. At 10 per
            // page on page 3 that is item 21, and at 20 per page that gives floor(21 / 20) + 1 =
            // 2.
            var currentPageFirstItem = ItemsPerPage * (pageNumber - 1) + 1;
            pageNumber = (int)Math.Floor((double)currentPageFirstItem / itemcount) + 1;

            ItemsPerPage = itemcount;

            // Uses the current token without replacing it, so a run already in progress is not
            // cancelled.
            await FilterAsync(cts.Token);
        }

        public async Task PageChanged(int number)
        {
            // Choosing the current page again does nothing and raises no event.
            if (pageNumber == number)
                return;

            pageNumber = number;

            await FilterAsync(cts.Token);

            if (OnPageChanged.HasDelegate)
            {
                // Started but not awaited, once the new page has been filtered.
                OnPageChanged.InvokeAsync(pageNumber);
            }
        }

        public async Task GoToPage(int number)
        {
            // Out-of-range page numbers and the current page are ignored. The pagination component
            // is told about the new page before rendering. Its PageChanged finds the page already
            // set, so in remote mode the page is asked of the provider here.
            if (number < 1 || number > PageCount || number == pageNumber) return;
            pageNumber = number;
            if (Options != null) await Options.PaginationHandle.GoToPage(pageNumber);
            if (Options.RemoteFiltering) await FilterAsync(cts.Token);
            StateHasChanged();
        }

        public int FindItemPageNumber(T item)
        {
            if (!Options.RemoteFiltering)
            {
                // The position counts only top-level rows in sorted order across all pages, not
                // just the current one. A result of -1 from IndexOf is returned unchanged.
                int itemIndex = EnumerableSortedDataWithoutDetail()
                        .IndexOf(item);

                if (itemIndex == -1)
                    return -1;

                itemIndex++;
                // Ceiling division of the one-based position: index 24 becomes 25, and at 10 per
                // page that is 2 remainder 5, so page 3.
                int numPage = itemIndex / ItemsPerPage;

                if (itemIndex % ItemsPerPage != 0)
                    numPage++;

                return numPage;
            }

            // Remote mode holds only one page, so it cannot locate an item and throws.
            throw new NotSupportedException("Demander une evol si nécessaire.");
        }

        public Task Search(string searchTerm)
        {

            // Local mode only; remote mode throws.
            if (!Options.RemoteFiltering)
            {
                currentSearch = searchTerm;
                isLoading = true;

                // The previous run is cancelled only when the term changed. The delegate below
                // reads cts when it runs, so it uses whichever source is current then.
                if (previousSearch != currentSearch)
                {
                    cts.Cancel();
                    cts = new CancellationTokenSource();
                }

                previousSearch = currentSearch;

                // The filter starts after this handler has returned, so the loader shows first. It
                // runs on the renderer's dispatcher, and the returned task ends with it.
                return Task.Factory.StartNew(() => InvokeAsync(async () =>
                {
                    await FilterAsync(cts.Token);

                    isLoading = false;
                    StateHasChanged();
                    return;

                }), cts.Token).Unwrap();
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public string GlobalCheckBoxClass()
        {
            // Returns an empty string when there is no data.
            if (sortedData == null || !sortedData.Any())
                return string.Empty;

            // Walks every row, detail rows included and across all pages. At the first unselected
            // row it returns "partial-checked" if anything is selected, or an empty string if
            // nothing is; if every row is selected it returns "checked".
            foreach (var item in EnumerableSortedData())
            {
                if (SelectedRows.Contains(item))
                    continue;

                return SelectedRows.Count > 0 ? "partial-checked" : string.Empty;
            }

            return "checked";
        }

        internal void SelectAllRow(MouseEventArgs evt, string css)
        {
            // An empty class means nothing is selected, so every row is added. A partial or full
            // check instead removes every row.
            if (css == string.Empty)
            {
                AddSelectedRows(EnumerableSortedData());
            }
            else
            {
                RemoveSelectedRows(EnumerableSortedData());
            }

            StateHasChanged();
        }

        internal void SelectRow(MouseEventArgs evt, T row, bool checkbox = false)
        {
            bool onRange = false;

            // The previous current row becomes the other end of a possible shift range.
            lastSelected = currentSelected;
            currentSelected = row;

            // A checkbox click toggles only this row and ignores modifier keys.
            if (checkbox)
            {
                if (SelectedRows.Contains(row))
                    RemoveSelectedRow(row);
                else
                    AddSelectedRow(row);


                StateHasChanged();
                return;
            }

            if (evt.ShiftKey)
            {
                // If there is no earlier row, a shift-click selects just this row.
                if (lastSelected == null || currentSelected == null)
                {
                    AddSelectedRow(row);
                    return;
                }

                bool hasChanged = false;

                // The walk follows display order and flips onRange at each end row, so the range
                // is inclusive whichever end comes first; when both ends are the same row, the
                // range is that row. Rows are added without notifying, and a single change event
                // is raised after the loop.
                foreach (var item in EnumerableSortedData())
                {
                    if (item == lastSelected || item == currentSelected)
                    {
                        AddSelectedRow(item, false);
                        onRange = !onRange && lastSelected != currentSelected;
                        hasChanged = true;
                    }
                    else if (onRange)
                    {
                        AddSelectedRow(item, false);
                        hasChanged = true;
                    }
                }
                if (hasChanged)
                {
                    NotifySelectionChanged();
                }
                StateHasChanged();
                return;
            }


            if (SelectedRows.Contains(row))
            {
                // A plain click on one row of a multi-selection keeps only that row. A ctrl-click
                // removes it, and so does a click on the only selected row; both also clear
                // currentSelected.
                if (SelectedRows.Count > 1)
                {
                    if (!evt.CtrlKey)
                    {
                        SelectedRows.Clear();
                        AddSelectedRow(row);
                    }
                    else
                    {
                        currentSelected = default;
                        RemoveSelectedRow(row);
                    }
                }
                else
                {
                    currentSelected = default;
                    RemoveSelectedRow(row);
                }
            }
            else
            {
                // Without ctrl, a click on an unselected row replaces the selection; with ctrl it
                // adds to it.
                if (!evt.CtrlKey)
                {
                    SelectedRows.Clear();
                }

                AddSelectedRow(row);
            }

            StateHasChanged();
        }

        private ILookup<T, IEnumerable<T>> GetSortedData()
        {
            // Remote mode already holds one page. Local mode pages the full sorted lookup with
            // Paginate.
            if (Options.RemoteFiltering)
                return sortedData;

            return sortedData.Paginate(ItemsPerPage, ItemsCount, pageNumber);
        }

        private void RefreshSelection()
        {
            // ToArray takes a snapshot, because removing from SelectedRows while enumerating a
            // Where over that same set would throw.
            RemoveSelectedRows(SelectedRows.Where(w => !Data.Contains(w)).ToArray());
            StateHasChanged();
        }

        private void AddSelectedRow(T row, bool notify = true)
        {
            // Null rows, rows with no registered component and disabled rows are ignored.
            // SelectionChanged is raised only when the row is newly added.
            if (row == null || !TryGetSelectedRowComponent(row, out DataGridRow<T>? dataGridRow) || dataGridRow.Disabled)
                return;

            if (SelectedRows.Add(row) && notify)
                NotifySelectionChanged();
        }

        private void AddSelectedRows(IEnumerable<T>? rows, bool notify = true)
        {
            if (rows == null || !rows.Any())
                return;

            bool notifyNecessary = false;

            foreach (var row in rows)
            {
                // Rows without a registered, enabled component are skipped, so in local mode only
                // rows that are rendered at the moment are added.
                if (TryGetSelectedRowComponent(row, out DataGridRow<T>? rowComponent) && !rowComponent.Disabled)
                {
                    notifyNecessary = true;
                    SelectedRows.Add(row);
                }
            }

            if (notifyNecessary && notify)
                NotifySelectionChanged();
        }

        internal void RemoveSelectedRow(T row, bool notify = true)
        {
            // Returns quietly for null, and notifies only when the row was actually in the set.
            if (row == null)
                return;

            if (SelectedRows.Remove(row) && notify)
                NotifySelectionChanged();
        }

        private void RemoveSelectedRows(IEnumerable<T>? rows, bool notify = true)
        {
            if (rows == null || !rows.Any())
                return;

            bool notifyNecessary = false;

            foreach (var row in rows)
            {
                // Remove is placed first so it runs for every row; the reverse order would
                // short-circuit once notifyNecessary is true.
                notifyNecessary = SelectedRows.Remove(row) || notifyNecessary;
            }

            if (notifyNecessary && notify)
                NotifySelectionChanged();
        }

        private void NotifySelectionChanged()
        {
            // Started but not awaited.
            if (SelectionChanged.HasDelegate)
            {
                SelectionChanged.InvokeAsync(SelectedRows);
            }
        }

        private bool TryGetSelectedRowComponent(T rowData, [MaybeNullWhen(false)] out DataGridRow<T> dataGridRow)
        {
            // A linear scan that matches rows by reference.
            dataGridRow = _registeredRows.FirstOrDefault(f => f.RowData == rowData);
            if (dataGridRow == null)
                return false;

            return true;
        }

        private IEnumerable<T> EnumerableSortedData()
        {
            // Yields in display order: each top-level row, then its details, across every page.
            if (sortedData == null)
                yield break;

            foreach (var item in sortedData)
            {
                yield return item.Key;

                foreach (var detailItem in item.SelectMany(sm => sm))
                {
                    yield return detailItem;
                }
            }
        }

        private IEnumerable<T> EnumerableSortedDataWithoutDetail()
        {
            // Only the top-level rows, in sorted order.
            if (sortedData == null)
                return Enumerable.Empty<T>();


            return sortedData.Select(s => s.Key);
        }

        internal void RegisterRow(DataGridRow<T> row)
        {
            // Selection consults this set to find a row's component and its Disabled state.
            _registeredRows.Add(row);
        }

        internal void UnregisterRow(DataGridRow<T> row)
        {
            _registeredRows.Remove(row);
        }

        #region Keyboard events

        [JSInvokable]
        public async Task HandleKeyDown(KeyboardEventArgs e)
        {
            // Dispatches on the physical key code. Only the up and down arrows and Delete are
            // handled; every other key is ignored.
            switch (e.Code)
            {
                case "ArrowUp" or "ArrowDown":
                    await HandleArrowUpAndDownKeyDown(e);
                    break;
                case "Delete":
                    HandleDeleteKeyDown(e);
                    break;
                default:
                    break;
            }
        }

        private void HandleFilterClickEvent()
        {
            // Modal is null before the first render, and then the click does nothing.
            Modal?.Show();
        }

        private async Task HandlePlusClickEvent()
        {
            if (OnPlusClick.HasDelegate)
            {
                await OnPlusClick.InvokeAsync();
            }
        }

        private async Task HandleArrowUpAndDownKeyDown(KeyboardEventArgs e)
        {
            // Ctrl with an arrow moves rows instead of the selection.
            if (e.CtrlKey)
            {
                await MoveItems(e);
                return;
            }

            // Without shift, the previous key is forgotten, so the next shift move starts fresh.
            if (!e.ShiftKey)
                previousKey = string.Empty;

            // With no current row, the first row in display order becomes the only selection.
            if (currentSelected == null)
            {
                currentSelected = EnumerableSortedData().FirstOrDefault();

                SelectedRows.Clear();
                AddSelectedRow(currentSelected);
            }
            else
            {
                lastSelected = currentSelected;

                // When the direction changes during a shift selection of several rows, the current
                // end is toggled, which shrinks the range from that end.
                if (e.Key != previousKey && e.ShiftKey && SelectedRows.Count > 1)
                {
                    KeyboardSelect(e, currentSelected);
                }
                else if (e.Key == "ArrowUp")
                {
                    var item = EnumerableSortedData().FindPreviousOrDefault(i => i == currentSelected);

                    // When shift repeats the same arrow over a single selected row, the move goes
                    // two rows, and the row in between becomes lastSelected.
                    if (SelectedRows.Count == 1 && e.ShiftKey && e.Key == previousKey)
                    {
                        lastSelected = item;
                        item = EnumerableSortedData().FindPreviousOrDefault(i => i == item);
                    }

                    KeyboardSelect(e, item);
                }
                else if (e.Key == "ArrowDown")
                {
                    var item = EnumerableSortedData().FindNextOrDefault(i => i == currentSelected);

                    if (SelectedRows.Count == 1 && e.ShiftKey && e.Key == previousKey)
                    {
                        lastSelected = item;
                        item = EnumerableSortedData().FindNextOrDefault(i => i == item);
                    }

                    KeyboardSelect(e, item);
                }
            }

            previousKey = e.Key;
            StateHasChanged();
        }

        private void KeyboardSelect(KeyboardEventArgs e, T item)
        {
            // A null target, past the first or last row, changes nothing. Without shift the target
            // becomes the only selection; with shift it is toggled.
            if (item != null)
            {
                currentSelected = item;

                if (!e.ShiftKey)
                {
                    SelectedRows.Clear();
                    AddSelectedRow(currentSelected);
                }
                else
                {
                    if (SelectedRows.Contains(item))
                        RemoveSelectedRow(item);
                    else
                        AddSelectedRow(item);
                }
            }
        }

        private void HandleDeleteKeyDown(KeyboardEventArgs e)
        {
            // Removing rows is left to the handler, which gets the current selection.
            if (OnDeleteKeyDown.HasDelegate)
                OnDeleteKeyDown.InvokeAsync(SelectedRows);
        }

        private async Task MoveItems(KeyboardEventArgs e)
        {
            // Each selected row is moved up in Data, which is replaced by a new list every time.
            // Running the filters again then rebuilds sortedData from the changed Data.
            foreach (var row in selectedRows)
            {
                if (e.Key == "ArrowUp")
                    Data = Data.MoveUp(row).ToList();
            }

            await UpdateFilterAsync();
        }

        #endregion

        #region Refresh Timer


        /// <summary>
        /// Refresh DataGrid 
        /// </summary>
        private void StartRefreshTimer()
        {
            // Any running timer is stopped first, so every call starts a new full interval.
            StopRefreshTimer();

            if (!IsRefreshTimerRunning())
            {
                lock (_syncRoot)
                {
                    if (!IsRefreshTimerRunning())
                    {
                        _refreshTimerCanceller = new CancellationTokenSource();
                        // A due time of RefreshElapsedTime seconds with an infinite period makes
                        // the timer fire only once.
                        _refreshTimer = new Timer(RefreshDataGrid, null, Options.RefreshElapsedTime * 1000, Timeout.Infinite);
                    }
                }
            }
        }

        /// <summary>
        /// The timer callback runs on a thread pool thread. It refreshes through UpdateFilterAsync,
        /// on the renderer's dispatcher, which does nothing while LockRefresh is in effect.
        /// </summary>
        private async void RefreshDataGrid(object? state)
        {
            await UpdateFilterFromTimerAsync();
        }

        /// <summary>
        /// Stop Refresh DataGrid 
        /// </summary>
        private void StopRefreshTimer()
        {
            if (IsRefreshTimerRunning())
            {
                lock (_syncRoot)
                {
                    if (IsRefreshTimerRunning())
                    {
                        _refreshTimerCanceller!.Cancel();
                        // Changing the due time to Infinite stops any pending callback before the
                        // timer is disposed; setting the field to null marks it as stopped.
                        _refreshTimer!.Change(Timeout.Infinite, Timeout.Infinite);
                        _refreshTimer.Dispose();
                        _refreshTimer = null;
                    }

                }
            }
        }

        private bool IsRefreshTimerRunning()
        {
            return _refreshTimer != null;
        }

        #endregion

        #region Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Three nested cascading values give descendants the grid, its options and its column
            // list.
            builder.OpenComponent<CascadingValue<DataGrid<T>>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                optionsBuilder.OpenComponent<CascadingValue<DataGridOptions>>(3);
                optionsBuilder.AddAttribute(4, "Value", Options);
                optionsBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(columnsBuilder =>
                {
                    columnsBuilder.OpenComponent<CascadingValue<List<DataGridColumn<T>>>>(6);
                    columnsBuilder.AddAttribute(7, "Value", Columns);
                    columnsBuilder.AddAttribute(8, "ChildContent", (RenderFragment)BuildGridContent);
                    columnsBuilder.CloseComponent();
                }));
                optionsBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildGridContent(RenderTreeBuilder builder)
        {
            // ColumnsTemplate renders before the container div and outside it.
            if (ColumnsTemplate != null)
                builder.AddContent(9, ColumnsTemplate);

            builder.OpenElement(10, "div");
            builder.AddMultipleAttributes(11, AdditionalAttributes);
            var containerClass = Options.IsExtended ? "datagrid-container-extended" : "datagrid-container";
            // Because this class attribute comes after the captured attributes, it replaces the
            // caller's class. The caller's class text is therefore appended to the container class
            // here.
            builder.AddAttribute(12, "class", containerClass + " " + AdditionalAttributes?.GetValueOrDefault("class")?.ToString());

            builder.OpenComponent<DataGridModal<T>>(13);
            // Filter changes from the modal rerun UpdateFilterAsync, and the captured reference
            // lets the filter button open the modal.
            builder.AddAttribute(14, "OnFilterChanged", EventCallback.Factory.Create(this, UpdateFilterAsync));
            builder.AddComponentReferenceCapture(15, value => Modal = (DataGridModal<T>)value);
            builder.CloseComponent();

            if (isLoading)
            {
                if (LoaderTemplate != null)
                {
                    builder.AddContent(16, LoaderTemplate);
                }
                else
                {
                    builder.OpenComponent<DataGridLoader>(17);
                    builder.CloseComponent();
                }
            }

            if (!Options.HidePageEntries)
            {
                if (PageEntriesTemplate != null)
                {
                    builder.AddContent(18, PageEntriesTemplate);
                }
                else
                {
                    builder.OpenComponent<DataGridPageEntries>(19);
                    builder.AddAttribute(20, "ItemsPerPageChanged", EventCallback.Factory.Create<int>(this, ItemsPerPageChanged));
                    builder.AddAttribute(21, "ItemsCount", ItemsCount);
                    builder.CloseComponent();
                }
            }

            // The toolbox is rendered only when at least one of the plus button, the filter button
            // or the search bar is needed; the filter button shows when filters are not inline.
            if (Options.ShowSearchBar || Options.ShowPlusButton || !Options.InlineFilters)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "toolbox");

                if (Options.ShowPlusButton)
                {
                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandlePlusClickEvent));
                    if (PlusButtonTemplate != null)
                        builder.AddContent(26, PlusButtonTemplate);
                    else
                        builder.AddMarkupContent(27, "<div class=\"btn btn-square btn-ok btn-plus\"><svg xmlns=\"http: //www.w3.org/2000/svg\" viewBox=\"0 0 448 512\"><path d=\"M416 208H272V64c0-17.67-14.33-32-32-32h-32c-17.67 0-32 14.33-32 32v144H32c-17.67 0-32 14.33-32 32v32c0 17.67 14.33 32 32 32h144v144c0 17.67 14.33 32 32 32h32c17.67 0 32-14.33 32-32V304h144c17.67 0 32-14.33 32-32v-32c0-17.67-14.33-32-32-32z\"></path></svg></div>");
                    builder.CloseElement();
                }

                if (!Options.InlineFilters)
                {
                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleFilterClickEvent));
                    if (FilterButtonTemplate != null)
                        builder.AddContent(30, FilterButtonTemplate);
                    else
                        builder.AddMarkupContent(31, "<div class=\"btn btn-square btn-ok btn-filter\"><svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 512 512\"><path d=\"M505 41L320 225.93V488c0 19.51-22 30.71-37.76 19.66l-80-56A24 24 0 0 1 192 432V226L7 41C-8 25.87 2.69 0 24 0h464c21.33 0 32 25.9 17 41z\"></path></svg></div>");
                    builder.CloseElement();
                }

                if (Options.ShowSearchBar)
                {
                    if (SearchBarTemplate != null)
                    {
                        builder.AddContent(32, SearchBarTemplate);
                    }
                    else
                    {
                        builder.OpenComponent<DataGridSearch>(33);
                        builder.AddAttribute(34, "InputChanged", EventCallback.Factory.Create<string>(this, Search));
                        builder.CloseComponent();
                    }
                }

                builder.CloseElement();
            }

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", Options.IsExtended && Options.ExtendedRows ? "datagrid-extended" : "datagrid");

            if (Options.ShowHeader)
            {
                if (HeaderTemplate == null)
                {
                    builder.OpenComponent<DataGridHeader<T>>(37);
                    builder.CloseComponent();
                }
                else
                {
                    builder.AddContent(38, HeaderTemplate);
                }
            }

            builder.OpenElement(39, "div");
            builder.AddMultipleAttributes(40, Options.BodyAdditionalAttibutes);
            builder.AddAttribute(41, "class", "datagrid-body");

            // While loading, a placeholder takes the place of the rows.
            if (isLoading)
            {
                builder.OpenComponent<DataGridRowPlaceHolder<T>>(42);
                builder.CloseComponent();
            }
            else
            {
                foreach (var group in GetSortedData())
                {
                    bool parentDisabled = DisableRowPredicate?.Invoke(group.Key) ?? false;

                    builder.OpenComponent<DataGridRow<T>>(43);
                    builder.AddAttribute(44, "RowData", group.Key);
                    builder.AddAttribute(45, "IsDetail", false);
                    builder.AddAttribute(46, "Disabled", parentDisabled);
                    // The key comes from the item's hash code, so Blazor keeps each row component
                    // with its item when rows are re-sorted.
                    builder.SetKey($"DataGridRow_{group.Key.GetHashCode()}".GetHashCode());
                    builder.CloseComponent();

                    foreach (var detail in group.SelectMany(s => s))
                    {
                        builder.OpenComponent<DataGridRow<T>>(47);
                        builder.AddAttribute(48, "RowData", detail);
                        builder.AddAttribute(49, "ParentHashCode", group.Key.GetHashCode());
                        builder.AddAttribute(50, "IsDetail", true);
                        // A detail row is disabled if either its parent or the detail itself
                        // matches DisableRowPredicate.
                        builder.AddAttribute(51, "Disabled", (DisableRowPredicate?.Invoke(group.Key) ?? false) || (DisableRowPredicate?.Invoke(detail) ?? false));
                        builder.SetKey($"DataGridRowDetail_{detail.GetHashCode()}".GetHashCode());
                        builder.CloseComponent();
                    }
                }
            }

            builder.CloseElement();
            builder.CloseElement();

            if (OverlayTemplate != null)
            {
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "datagrid-overlay " + OverlayHiddenClass);
                builder.AddContent(54, OverlayTemplate);
                builder.CloseElement();
            }

            // With no result yet, the template shows only once loading has finished. With a
            // result, it shows when the whole filtered set is empty, not merely the current page.
            bool showEmptyList = sortedData == null
                ? EmptyListTemplate != null && !isLoading
                : !sortedData.Any();
            if (showEmptyList)
                builder.AddContent(55, EmptyListTemplate);

            if (!Options.HidePagination)
            {
                if (PaginationTemplate != null)
                {
                    builder.AddContent(56, PaginationTemplate);
                }
                else
                {
                    // The default pager receives the count, page size and current page, and its
                    // page changes go to PageChanged.
                    builder.OpenComponent<DataGridPagination>(57);
                    builder.AddAttribute(58, "ItemsCount", ItemsCount);
                    builder.AddAttribute(59, "ItemsPerPage", ItemsPerPage);
                    builder.AddAttribute(60, "PageNumber", pageNumber);
                    builder.AddAttribute(61, "PageChanged", EventCallback.Factory.Create<int>(this, PageChanged));
                    builder.CloseComponent();
                }
            }

            builder.CloseElement();
        }

        #endregion
    }
}
