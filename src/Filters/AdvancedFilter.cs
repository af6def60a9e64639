/*
 * Filters a master/detail lookup with a predicate built from an expression tree. The predicate is
 * compiled once and applied to each group's key and to its flattened details. The default
 * SelectMatch method of IFilter then decides what each group keeps; groups that keep nothing come
 * back null and are dropped, and the rest are rebuilt into a lookup keyed by master.
 */
using System.Linq.Expressions;

namespace Privivan.Blazor.Components.Filters
{
    public class AdvancedFilter<T> : IFilter<T>
    {
        public ILookup<T, IEnumerable<T>> Filter(ILookup<T, IEnumerable<T>> collection, params object[] args)
        {
            if (args == null ||
                args.Length == 0 ||
                args[0] == null ||
                collection == null) return collection;

            // args[0] must be a boxed (Expression, ParameterExpression) tuple, the predicate body
            // and its parameter; any other type makes this cast throw.
            var filterExpression = (ValueTuple<Expression, ParameterExpression>)args[0];
            if (filterExpression.Item1 == null && filterExpression.Item2 == null)
                return collection;

            var lambda = Expression.Lambda<Func<T, bool>>(
                        filterExpression.Item1,
                        filterExpression.Item2
                    );

            var func = lambda.Compile();
            return collection.Select(group =>
            {
                var masterMatch = func(group.Key);
                var matchDetails = group
                    .SelectMany(sm => sm).Where(func);

                return ((IFilter<T>)this).SelectMatch(group, masterMatch, matchDetails);
            }).Where(w => w != null).ToLookup(
                k => k.Master,
                v => v.Details
            );
        }
    }

    public interface IFilter<T>
    {
        ILookup<T, IEnumerable<T>> Filter(ILookup<T, IEnumerable<T>> collection, params object[] args);

        /// <summary>
        /// A matching master keeps its matching details, or all details when none match; a
        /// non-matching master survives only through matching details, otherwise null. With details
        /// d1 and d2 where only d2 matches, d2 is kept either way.
        /// </summary>
        public SelectInfo<T> SelectMatch(IGrouping<T, IEnumerable<T>> group,
                                  bool masterMatch,
                                  IEnumerable<T> matchDetails)
        {
            if (masterMatch)
            {
                return new SelectInfo<T>
                {
                    Master = group.Key,
                    Details = (!matchDetails.Any()) ? group.SelectMany(sm => sm) : matchDetails
                };
            }
            else if (matchDetails.Any())
                return new SelectInfo<T>
                {
                    Master = group.Key,
                    Details = matchDetails
                };

            return null;
        }
    }

    public class SelectInfo<T>
    {
        public T Master { get; set; }
        public IEnumerable<T> Details { get; set; }
    }
}
