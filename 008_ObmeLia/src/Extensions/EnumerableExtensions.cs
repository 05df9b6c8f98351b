/*
 * Splits a sequence lazily into consecutive lists of chunkSize elements, with a shorter final
 * list; e.g. five items with size 2 give [a,b], [c,d], [e].
 */
using System.Collections.Generic;
using System.Linq;

namespace ObmeLia.Extensions;

public static class EnumerableExtensions
{
    public static IEnumerable<List<T>> Chunk<T>(this IEnumerable<T> source, int chunkSize)
    {
        var chunk = new List<T>();

        foreach (var element in source)
        {
            if (chunk.Count == chunkSize)
            {
                yield return chunk;
                // A fresh list is needed here because the list just yielded belongs to the caller
                // and must not be changed afterwards.
                chunk = new List<T>();
            }

            chunk.Add(element);
        }

        // Keeps an empty source from yielding one empty list.
        if (chunk.Any())
        {
            yield return chunk;
        }
    }
}
