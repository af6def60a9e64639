/*
 * Keeps the master/detail groups whose master or details contain any search word in any public
 * property. Each word and each property value, read through reflection and ToString, is stripped
 * of diacritics and compared case-insensitively. The shared SelectMatch rule then picks which
 * details a group keeps and drops groups with no match.
 */
using Privivan.Blazor.Components.Extensions;
using System.Reflection;

namespace Privivan.Blazor.Components.Filters
{
    public class SearchFilter<T> : IFilter<T>
    {
        public ILookup<T, IEnumerable<T>> Filter(
            ILookup<T, IEnumerable<T>> collection,
            params object[] args)
        {
            if (args == null ||
                args.Length == 0 ||
                collection == null) return collection;

            if (args[0] is not string searchSequence || string.IsNullOrEmpty(searchSequence))
                return collection;

            // Splitting on spaces treats each word as its own term. A row matches if any property
            // contains any one term. The terms lose their accents here, once, as the values do.
            var searchTerms = searchSequence
                .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(term => term.RemoveDiacritics())
                .ToArray();

            // A search made only of spaces, such as "   ", splits into no terms and leaves the
            // collection unchanged.
            if (searchTerms == null || searchTerms.Length == 0) return collection;

            var propertiesInfo = typeof(T).GetProperties();
            return collection
                .Select(group =>
                {
                    bool masterMatch = false;
                    // Stops at the first property that holds a term, so the master's remaining
                    // properties are not read.
                    foreach (var propertyInfo in propertiesInfo)
                    {
                        masterMatch = IsPropertyContainsSearchTerms(searchTerms, propertyInfo, group.Key);
                        if (masterMatch)
                            break;
                    }
                    var matchDetails = GetDetailMatch(
                        propertiesInfo,
                        group.SelectMany(sm => sm),
                        searchTerms
                    );

                    return ((IFilter<T>)this).SelectMatch(group, masterMatch, matchDetails);
                }).Where(w => w != null).ToLookup(
                    k => k.Master,
                    v => v.Details
                );
        }

        /// <summary>
        /// Lazily yields each detail at most once, leaving the property loop at its first matching
        /// property; with the words "ann" and "lyon", a detail whose Name is "Anne" is yielded
        /// through its Name alone.
        /// </summary>
        private static IEnumerable<T> GetDetailMatch(
                IEnumerable<PropertyInfo> propertyInfos,
                IEnumerable<T> details,
                IEnumerable<string> searchTerms
                )
        {
            foreach (var detail in details)
            {
                foreach (var property in propertyInfos)
                {
                    if (IsPropertyContainsSearchTerms(searchTerms, property, detail))
                    {
                        yield return detail;
                        break;
                    }
                }
            }
        }

        private static bool IsPropertyContainsSearchTerms(
                IEnumerable<string> searchTerms,
                PropertyInfo propertyInfo,
                T instance)
        {
            return searchTerms.Any(term =>
            {
                var value = propertyInfo.GetValue(instance);
                // Null property values never match any term.
                if (value is null) return false;
                // Diacritics are removed from the property value, as from the terms, so "zoé" and
                // "zoe" both match "Zoé".
                return value.ToString()
                            .RemoveDiacritics()
                            .Contains(term, StringComparison.InvariantCultureIgnoreCase);
            });
        }
    }
}
