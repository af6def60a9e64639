/*
 * Holds a filter condition with its value, and one page of items together with the item total
 * across all pages.
 */
using System.Collections;

namespace Privivan.Blazor.Components;

public class DataGridRemoteFilter
{
    public DataGridRemoteFilter(Condition condition, object value)
    {
        Condition = condition;
        Value = value;
    }

    /// <summary>
    /// Filter condition as set by the user
    /// </summary>
    public Condition Condition { get; }

    /// <summary>
    /// Filter value as set by the user
    /// </summary>
    public object Value { get; }
}

public class DataGridRemotePageResult<T> : IEnumerable<T>
{
    readonly List<T> _pageItems = new List<T>();

    /// <summary>
    /// The items are copied into the result's own list; a null sequence throws, and totalItems is
    /// not checked.
    /// </summary>
    public DataGridRemotePageResult(int totalItems, IEnumerable<T> pageItems)
    {
        if (pageItems is null)
        {
            throw new ArgumentNullException(nameof(pageItems));
        }

        _pageItems.AddRange(pageItems);
        TotalItems = totalItems;
    }

    /// <summary>
    /// Independent of how many items this page holds, e.g. 10 page items out of 245.
    /// </summary>
    public int TotalItems { get; set; }

    public IEnumerator<T> GetEnumerator()
    {
        return _pageItems.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
