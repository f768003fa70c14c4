using System;
using System.Collections.Generic;
using System.Linq;

namespace DalnoTro.Utils
{
    public static class EnumerableExtensions
    {
        public static void Apply<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        /// <summary>
        /// Gives the items back after the action has changed each of them.
        /// </summary>
        public static IEnumerable<T> Modify<T>(this IEnumerable<T> source, Action<T> action) =>
            source.Select(item =>
            {
                action(item);
                return item;
            });
    }
}
