using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components;

namespace Privivan.Blazor.Components;

public static class Utilities
{
    private static Timer _refreshFilterTimer;
    internal static readonly string[] DefaultDateTimeFormats = { "dd", "dd/MM", "dd/MM/yyyy" };

    /// <summary>
    /// Retrieves the Type from an Expression
    /// </summary>
    /// <returns>The Type from an Expression</returns>
    public static Type GetTypeFromExpression<T>(this Expression<Func<T, object>> expression)
    {
        // Value-type properties get boxed to object, so the member sits inside a Convert node;
        // reference-type properties reach the member directly.
        if (expression.Body.NodeType == ExpressionType.Convert)
        {
            return
                (((MemberExpression)((UnaryExpression)expression.Body).Operand).Member as PropertyInfo).PropertyType;
        }
        else if (expression.Body.NodeType == ExpressionType.MemberAccess)
        {
            return ((expression.Body as MemberExpression).Member as PropertyInfo).PropertyType;
        }
        else
        {
            throw new Exception("Column Expression invalide");
        }
    }

    public static TypeCode GetTypeCodeFromExpression<T>(Expression<Func<T, object>> expression)
    {
        return Type.GetTypeCode(GetTypeFromExpression<T>(expression));
    }

    public static string GetPropertyName<T>(this Expression<Func<T, object>> expression)
    {
        if (expression.Body.NodeType == ExpressionType.Convert)
        {
            return
                (((MemberExpression)((UnaryExpression)expression.Body).Operand).Member).Name;
        }
        else if (expression.Body.NodeType == ExpressionType.MemberAccess)
        {
            return (expression.Body as MemberExpression).Member.Name;
        }
        else
        {
            throw new Exception("GetPropertyName Expression invalide");
        }
    }

    public static async Task HandleFilterRuleValueChangedAsync<T>(DataGrid<T> dataGrid, DataGridColumn<T> column, ChangeEventArgs args)
        where T : class
    {
        var filterRule = dataGrid.FilterRules.First(c => c.Column == column);

        var valueType = args.Value?.GetType();

        // Input arriving as text for a non-string column is parsed into the column type; parsing
        // that fails leaves the value null.
        if (valueType != filterRule.DataType && valueType == typeof(string))
        {
            filterRule.Value = GetValueChangedFromString(filterRule.DataType, args.Value as string, filterRule.Formats);
        }
        else
        {
            filterRule.Value = args.Value;
        }

        column.OnFilterStart();

        if (!dataGrid.Options.RemoteFiltering)
        {
            await dataGrid.UpdateFilterAsync();
            column.OnFilterEnd();

        }
        else
        {
            // Remote filtering is debounced: every change restarts one shared timer, so the changes
            // made within the timeout reach the server together.
            StartRefreshFilterTimer(dataGrid.UpdateFilterFromTimerAsync, column, dataGrid.Options.RemoteFilteringMillisecondTimeout);
        }
    }

    internal static object GetValueChangedFromString(Type dataType, string value, string[] formats)
    {
        if (value == null)
        {
            return null;
        }

        if (dataType.IsEnum)
        {
            if (Enum.TryParse(dataType, value, out var parsedValue))
            {
                return parsedValue;
            }

            return null;
        }

        var typeCode = Type.GetTypeCode(dataType);

        switch (typeCode)
        {
            case TypeCode.Boolean:
                {
                    if (bool.TryParse(value, out var parsedValue))
                    {
                        return parsedValue;
                    }
                    break;
                }
            case TypeCode.Char:
                {
                    if (value.Length == 1)
                    {
                        return value[0];
                    }
                    break;
                }
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int64:
                {
                    // Parsed as long and then narrowed; a value outside the target range gives null,
                    // as text that does not parse does.
                    if (long.TryParse(value, out var longValue))
                    {
                        try
                        {
                            return Convert.ChangeType(longValue, dataType);
                        }
                        catch (OverflowException)
                        {
                        }
                    }
                    break;
                }
            case TypeCode.UInt64:
                {
                    if (ulong.TryParse(value, out var ulongValue))
                    {
                        return ulongValue;
                    }
                    break;
                }
            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.Decimal:
                {
                    // NOTE: SPECIAL CASE FOR DEALING WITH CONVERTING STRING WITH COMMA AS DECIMAL SEPARATOR
                    // INTO A DECIMAL VALUE. IN THAT CASE THE COMMA IS NEEDED BECAUSE IT IS USER INPUT.
                    if (decimal.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var decimalValue))
                    {
                        return Convert.ChangeType(decimalValue, dataType);
                    }
                    break;
                }
            case TypeCode.DateTime:
                {
                    // Without column formats, day, day/month and day/month/year are accepted using
                    // the invariant culture.
                    if (DateTime.TryParseExact(value, formats ?? DefaultDateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTimeValue))
                    {
                        return dateTimeValue;
                    }
                    break;
                }
            // Strings and other types are passed on unparsed.
            default:
                {
                    return value;
                }
        }

        return null;
    }

    private static readonly object _syncRoot = new object();
    /// <summary>
    /// The changes that wait for the timer: the update of their grid and the column to tell when
    /// it ends.
    /// </summary>
    private static readonly List<(Func<Task> Callback, IDataGridColumn Column)> _pendingFilters = new();

    /// <summary>
    /// The timer is static, so every grid shares it; each call is kept until the timer fires.
    /// </summary>
    private static void StartRefreshFilterTimer(Func<Task> callback, IDataGridColumn column, int millisecondTimeout)
    {
        lock (_syncRoot)
        {
            _pendingFilters.Add((callback, column));
            if (IsTimerRunning())
            {
                _refreshFilterTimer.Change(millisecondTimeout, Timeout.Infinite);
            }
            else
            {
                _refreshFilterTimer = new Timer(RefreshFilterTimerCallbackAsync, null, millisecondTimeout, Timeout.Infinite);
            }
        }
    }

    private static void StopRefreshFilterTimer()
    {
        if (IsTimerRunning())
        {
            lock (_syncRoot)
            {
                if (IsTimerRunning())
                {
                    _refreshFilterTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _refreshFilterTimer.Dispose();
                    _refreshFilterTimer = null;
                }
            }
        }
    }

    /// <summary>
    /// async void because Timer needs a void callback; the grid's update hands its own errors to
    /// the renderer.
    /// </summary>
    private static async void RefreshFilterTimerCallbackAsync(object state)
    {
        // Stops the timer first so a change during the callback starts a new wait rather than
        // altering this one.
        StopRefreshFilterTimer();

        (Func<Task> Callback, IDataGridColumn Column)[] pending;
        lock (_syncRoot)
        {
            pending = _pendingFilters.ToArray();
            _pendingFilters.Clear();
        }

        // Each grid is updated once, with all its changes, then each changed column is told.
        foreach (var callback in pending.Select(p => p.Callback).Distinct())
            await callback();

        foreach (var column in pending.Select(p => p.Column).Distinct())
            column.OnFilterEnd();
    }

    private static bool IsTimerRunning() => _refreshFilterTimer != null;
}
