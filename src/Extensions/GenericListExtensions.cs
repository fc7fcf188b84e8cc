using System;
using System.Collections.Generic;
using System.Text;

namespace Alvotor.Utilities.Extensions
{
    public static class GenericListExtensions
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// Will randomly shuffle the elements in a List
        /// </summary>
        /// <typeparam name="T">List type</typeparam>
        /// <param name="source">List to shuffle</param>
        public static void Shuffle<T>(this IList<T> source)
        {
            if (source == null) throw new ArgumentNullException("source");

            // Fisher-Yates shuffle. It shares one Random instance, and Random is not thread-safe.
            int n = source.Count;
            while (n > 1)
            {
                n--;
                int k = random.Next(n + 1);
                T value = source[k];
                source[k] = source[n];
                source[n] = value;
            }
        }

        public static string ToString_SeparatedBy<T>(this IList<T> source, string separator, int limit = 0, bool includeElipsis = true)
        {
            if (source == null) throw new ArgumentNullException("source");
            
            var list = new StringBuilder();
            int count = 0;
            foreach (var item in source)
            {
                // With a limit, an item past the limit becomes "..." after the separator, so 3
                // items with limit 2 give "a, b, ...". With no ellipsis, the list ends at "a, b".
                if (limit > 0 && count >= limit && !includeElipsis) break;
                if (list.Length > 0) list.Append(separator);
                count++;
                if (limit > 0 && count > limit)
                {
                    list.Append("...");
                    break;
                }

                list.Append(item.ToString());
            }
            return list.ToString();
        }
    }
}
