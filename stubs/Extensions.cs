// Stand-in for the maker's extension methods on collections, delegates and types.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Extensions
{
    public static class CollectionExtensions
    {
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) =>
            dictionary.TryGetValue(key, out var value) ? value : default;

        /// <summary>
        /// Brings the source in line with the origin: entries only in the origin are added, entries
        /// in both whose JSON differs are changed (origin first, then source), entries only in the
        /// source are deleted.
        /// </summary>
        public static (int sourceCount, int originCount, int changedCount, int deletedCount) Synchronize<T>(this IEnumerable<T> source,
            IEnumerable<T> origin, Func<T, string> getId, Action<T> onAdd, Action<T, T> onChange, Action<T> onDelete)
        {
            var sourceById = source.ToDictionary(getId);
            var originById = origin.ToDictionary(getId);
            int changed = 0;
            foreach (var (id, item) in originById)
            {
                if (!sourceById.TryGetValue(id, out var current)) onAdd(item);
                else if (JsonConvert.SerializeObject(item) != JsonConvert.SerializeObject(current))
                {
                    onChange(item, current);
                    changed++;
                }
            }

            var deleted = sourceById.Where(e => !originById.ContainsKey(e.Key)).ToList();
            deleted.ForEach(e => onDelete(e.Value));
            return (sourceById.Count, originById.Count, changed, deleted.Count);
        }
    }

    public static class DelegateExtensions
    {
        public static void Invoke(this Action action, out Stopwatch stopwatch)
        {
            stopwatch = Stopwatch.StartNew();
            action();
            stopwatch.Stop();
        }

        public static T Invoke<T>(this Func<T> func, out Stopwatch stopwatch)
        {
            stopwatch = Stopwatch.StartNew();
            var result = func();
            stopwatch.Stop();
            return result;
        }
    }

    public static class TypeExtensions
    {
        /// <summary>
        /// Primitives, enums and the types of the System namespace (string, decimal, DateTime...).
        /// </summary>
        public static bool IsSystem(this Type type) => type.IsPrimitive || type.IsEnum || type.Namespace == nameof(System);

        public static Type GetTypeOrUnderlyingType(this Type type) => Nullable.GetUnderlyingType(type) ?? type;
    }
}
