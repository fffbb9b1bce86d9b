/*
 * Folds a sequence of results into one result holding either all the success values, in order, or
 * the first error.
 */
namespace CorePlugins.ErrorHandling
{
    public static class EnumerableResultExtension
    {
        public static Result<IEnumerable<TR>> Collapse<TR>(this IEnumerable<Result<TR>> results)
        {
            List<TR> successes = new();
            List<Error> failures = new();
            results.ToList().ForEach(
                result => result.Do(
                    success => successes.Add(success), 
                    failure => failures.Add(failure)));

            // Example: ok 1, error A, error B yields A; an empty input yields success with an
            // empty list.
            return failures.Count > 0 ? 
                failures.First() :
                successes;
        }
    }
}
