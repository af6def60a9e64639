/*
 * Two sort directions numbered from 1, so the default value zero is neither of them.
 */
#nullable enable

namespace Privivan.Blazor.Components
{
    public enum SortDirection
    {
        Ascending = 1,
        Descending = 2
    }
}
