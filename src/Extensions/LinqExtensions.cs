/*
 * Membership tests over sequences. ContainsAny and ContainsAll scan the source once per element of
 * items, using the comparer when one is given and default equality otherwise. They stop at the
 * first deciding element, and items must not be null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvotor.Utilities.Extensions
{
    public static class LinqExtensions
    {
        public static bool ContainsAny<T>(this IEnumerable<T> source, IEnumerable<T> items, IEqualityComparer<T> comparer = null)
        {
            if (source == null) throw new ArgumentNullException("source");
            foreach (var item in items)
            {
                if (comparer == null)
                {
                    if (source.Contains(item)) return true;
                }
                else
                {
                    if (source.Contains(item, comparer)) return true;
                }
            }

            // An empty items sequence gives false here.
            return false;
        }

        public static bool ContainsAll<T>(this IEnumerable<T> source, IEnumerable<T> items, IEqualityComparer<T> comparer = null)
        {
            if (source == null) throw new ArgumentNullException("source");
            foreach (var item in items)
            {
                if (comparer == null)
                {
                    if (!source.Contains(item)) return false;
                }
                else
                {
                    if (!source.Contains(item, comparer)) return false;
                }
            }

            // An empty items sequence gives true here, since no element is missing.
            return true;
        }

        public static bool ContainsString(this IEnumerable<string> source, string item, StringComparison comparison)
        {
            if (source == null) throw new ArgumentNullException("source");
            foreach (var itemToCompare in source)
            {
                // Each element is compared with the given StringComparison, e.g. OrdinalIgnoreCase
                // makes "ABC" match "abc".
                if (itemToCompare.Equals(item, comparison)) return true;
            }

            return false;
        }

        public static bool EqualsAny<T>(this T source, IEnumerable<T> items)
        {
            if (source == null) throw new ArgumentNullException("source");

            foreach (var item in items)
            {
                // Uses the source's own Equals override, so for reference types without one this
                // is reference identity.
                if (source.Equals(item)) return true;
            }

            return false;
        }
    }
}
