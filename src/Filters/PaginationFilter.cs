/*
 * Keeps one page of master groups, counting pages from 1, with each page holding itemsPerPage
 * groups whatever number of details each carries. args must hold boxed ints in the order
 * itemsPerPage, itemsCount, pageNumber.
 */
namespace Privivan.Blazor.Components.Filters
{
    public class PaginationFilter<T> : IFilter<T>
    {
        public ILookup<T, IEnumerable<T>> Filter(
            ILookup<T, IEnumerable<T>> collection,
            params object[] args)
        {
            if (collection == null) return collection;
            if (args == null ||
                args.Length < 3) throw new ArgumentException("3 arguments sont nécessaires");

            int? itemsPerPage = args[0] as int?;
            if (!itemsPerPage.HasValue) throw new ArgumentException("args[0] invalide");

            if ((args[1] as int?) is null) throw new ArgumentException("args[1] invalide");

            int? pageNumber = args[2] as int?;
            if (!pageNumber.HasValue) throw new ArgumentException("args[2] invalide");

            // Page 3 at 10 per page skips 20 groups and takes the next 10; each kept group's
            // detail lists are flattened into one.
            return collection
                .Skip((pageNumber.Value - 1) * itemsPerPage.Value)
                .Take(itemsPerPage.Value)
                .ToLookup(k => k.Key, v => v.SelectMany(sm => sm));
        }
    }
}
