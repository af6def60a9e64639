/*
 * Shape of an asynchronous page fetch: a skip/take window, string-keyed filters, an optional sort
 * column and direction, and a cancellation token.
 */
#nullable enable
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Privivan.Blazor.Components
{
    public delegate Task<DataGridRemotePageResult<T>> DataGridRemoteDataProvider<T>(
        int skip, int take,
       IReadOnlyDictionary<string, DataGridRemoteFilter> filters,
       string? sortColumn,
       SortDirection? sortDirection,
       CancellationToken cancellationToken);
}
