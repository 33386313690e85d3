using System;
using System.Collections.Generic;

namespace MIMICShared
{
    /// <summary>
    /// Extension methods used across MIMICShared.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Index of the first item that matches, or -1 (as List.FindIndex).
        /// </summary>
        public static int FindIndex<T>(this IList<T> collection, Predicate<T> match)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                if (match(collection[i]))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
