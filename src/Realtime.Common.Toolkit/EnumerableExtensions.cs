/*
 * Calls the action on each item of the sequence in turn, like a foreach loop.
 */
using System;
using System.Collections.Generic;

namespace Realtime.Common.Toolkit
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
                action(item);
        }
    }
}
