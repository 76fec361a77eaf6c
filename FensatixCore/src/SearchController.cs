/*
 * Ranks saleable items against a query and returns the top five, ignoring case. Each item takes
 * the first rule it meets: exact name 100, whole word 90, a word starting or ending with the query
 * 85, either string containing the other 80. Failing all of these, an item earns 70 divided by the
 * query length for each query character found in its name.
 */
namespace Fensatix.Core;
public static class SearchController
{
    public static IEnumerable<ResultItem> Matches(this string query, IEnumerable<ISaleable> list)
    {
        List<ResultItem>? result = [];
        foreach (ISaleable? item in list)
        {
            if (item.Name.ToLower() == query.ToLower()) // testing full match
            {
                result.Add(new(item, 100));
                continue;
            }

            string[]? splitName = item.Name.Split([]);
            if (splitName.Any(x => x.ToLower() == query.ToLower())) // testing word match
            {
                result.Add(new(item, 90));
                continue;
            }

            if (splitName.Any(x =>
                x.StartsWith(query, StringComparison.OrdinalIgnoreCase) ||
                x.EndsWith(query, StringComparison.OrdinalIgnoreCase))) // Match start or end of a word
            {
                result.Add(new(item, 85));
                continue;
            }

            if (
                item.Name.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                query.Contains(item.Name, StringComparison.OrdinalIgnoreCase))// partial match
            {
                result.Add(new(item, 80));
                continue;
            }

            char[]? matchables = query.ToCharArray();
            // Example: "ax" against "Bread" meets no rule above; 'a' is found and 'x' is not, so
            // the item scores 35. An empty query never reaches here, since every word starts with
            // it.
            double individualScore = (1d / matchables.Length) * 70;

            ResultItem matchItem = new(item, 0);
            for (int index = 0; index < matchables.Length; index++)
            {
                if (item.Name.Contains(matchables[index], StringComparison.OrdinalIgnoreCase))
                {
                    matchItem.Item = item;
                    matchItem.Score += individualScore;
                    matchables.SetValue(null, index);
                }
            }
            if (matchItem.Score > 0) result.Add(matchItem);
        }

        // The sort is stable, so items with equal scores keep their input order.
        return [.. result.OrderByDescending(x => x.Score).Take(5)];
    }
}
