namespace BriteLio.Common.Extensions;

public static class EnumerableExtensions
{
    /// <summary>The first element of each key, in order.</summary>
    public static IEnumerable<T> Unique<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
    {
        return source.DistinctBy(keySelector);
    }

    /// <summary>The elements as an array; an array is returned as it is.</summary>
    public static T[] ToArrayOptimized<T>(this IEnumerable<T> source)
    {
        return source as T[] ?? source.ToArray();
    }

    /// <summary>Each selected value once, in order of first appearance.</summary>
    public static IEnumerable<TKey> SelectUnique<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector)
    {
        return source.Select(selector).Distinct();
    }
}
