/*
 * Provides sequence helpers: the neighbour before or after the first element a predicate accepts,
 * an element's position, moving an element one place earlier, and paging a master/detail lookup.
 * The two neighbour searches are lazy iterators that yield exactly one value in every branch, so
 * the public wrappers read it with FirstOrDefault and get default(T) when there is no neighbour or
 * the input or predicate is null. Paginate passes its three numbers, in order, to
 * PaginationFilter.
 */
using Privivan.Blazor.Components.Filters;

namespace Privivan.Blazor.Components.Extensions
{
    public static class LinqExtensions
    {
        public static T FindPreviousOrDefault<T>(this IEnumerable<T> items, Predicate<T> predicate)
        {
            return items.FindPrevious(predicate).FirstOrDefault();
        }

        public static T FindNextOrDefault<T>(this IEnumerable<T> items, Predicate<T> predicate)
        {
            return items.FindNext(predicate).FirstOrDefault();
        }

        /// <summary>
        /// Keeps the last element seen in prev and yields it at the first match, which gives
        /// default(T) when the very first element matches; for [a, b, c] with b matching the result
        /// is a.
        /// </summary>
        private static IEnumerable<T> FindPrevious<T>(this IEnumerable<T> items, Predicate<T> predicate)
        {
            T prev = default(T);
            if (items is null)
                yield return default(T);
            else if (predicate is null)
                yield return default(T);
            else
            {
                foreach (T item in items)
                {
                    if (predicate(item))
                    {
                        yield return prev;
                        yield break;
                    }

                    prev = item;
                }
                yield return default(T);
            }
        }

        /// <summary>
        /// Advances the same enumerator once past the first match to read the element after it; for
        /// [a, b, c] matching b yields c, while matching c yields default(T) because nothing
        /// follows.
        /// </summary>
        private static IEnumerable<T> FindNext<T>(this IEnumerable<T> items, Predicate<T> predicate)
        {
            if (items is null)
                yield return default(T);
            else if (predicate is null)
                yield return default(T);
            else
            {
                using (var enumerator = items.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        if (predicate(enumerator.Current))
                        {
                            if (enumerator.MoveNext())
                                yield return enumerator.Current;
                            else
                                yield return default(T);
                            yield break;
                        }
                    }
                }
                yield return default(T);
            }
        }

        public static ILookup<T, IEnumerable<T>> Paginate<T>(this ILookup<T, IEnumerable<T>> data,
                                                      int itemsPerPage,
                                                      int itemsCount,
                                                      int pageNumber)
        {
            return new PaginationFilter<T>().Filter(data, itemsPerPage, itemsCount, pageNumber);
        }

        /// <summary>
        /// Returns the zero-based position of the first element equal to item, or -1 for a null
        /// sequence or an absent item; for [x, y, z] and y the result is 1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> data, T item)
        {
            if (data == null || !data.Contains(item))
                return -1;

            var position = 0;   
            foreach (var e in data)
            {
                if (Equals(e, item))
                    return position;
                else
                    position++;
            }

            return -1;
        }

        /// <summary>
        /// Yields the same elements with item swapped with the one before it. The sequence is
        /// unchanged when item is first or absent.
        /// </summary>
        public static IEnumerable<T> MoveUp<T>(this IEnumerable<T> enumerable, T item)
        {
            using var enumerator = enumerable.GetEnumerator();
            if (!enumerator.MoveNext())
                yield break;

            // The previous element is held back one step, so that item can be yielded before it.
            var previous = enumerator.Current;
            while (enumerator.MoveNext())
            {
                // When the current element is item it is yielded at once while previous is held
                // back, so previous comes out right after it: [a, b, c] with b gives b, a, c.
                if (Equals(enumerator.Current, item))
                {
                    yield return enumerator.Current;
                    continue;
                }
                yield return previous;
                previous = enumerator.Current;
            }
            yield return previous;
        }
    }
}
