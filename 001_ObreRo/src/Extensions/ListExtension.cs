/*
 * Splits a list into consecutive chunks by grouping each index by index / chunkSize: seven items
 * with size 3 give chunks of 3, 3 and 1.
 */
using System.Collections.Generic;
using System.Linq;
using ObreRo.Model.Ralmenia.response;
using Xamarin.Forms.Maps;

namespace ObreRo.Extensions
{
    public static class ListExtension
    {
        public static List<List<T>> ChunkBy<T>(this List<T> source, int chunkSize)
        {
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }
    }
}
