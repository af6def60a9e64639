/*
 * Orders the groups by their master keys with a Dynamic LINQ ordering string such as "Name desc".
 * It then rebuilds the lookup by finding, for each sorted key, the first original group whose key
 * equals it and flattening that group's details. A null key finds no group and gets an empty
 * detail list.
 */
using System.Linq.Dynamic.Core;

namespace Privivan.Blazor.Components.Filters
{
    public class SortFilter<T> : IFilter<T>
    {
        public ILookup<T, IEnumerable<T>> Filter(
            ILookup<T, IEnumerable<T>> collection,
            params object[] args)
        {
            if (collection == null) return collection;
            if (args == null || args.Length == 0) throw new ArgumentException("argument invalides");

            var sortSequence = args[0] as string;
            if (string.IsNullOrEmpty(sortSequence))
                throw new ArgumentException("argument invalides");

            return collection.Select(s => s.Key)
                .AsQueryable()
                .OrderBy(sortSequence)
                .ToLookup(
                    k => k,
                    v => collection
                            .FirstOrDefault(w => w.Key?.Equals(v) == true)
                            ?.SelectMany(sm => sm)
                            ?? Enumerable.Empty<T>()
                );
        }
    }
}
