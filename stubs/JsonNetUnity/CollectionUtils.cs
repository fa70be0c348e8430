// Replacement for the public AddDistinct and AddRangeDistinct of Json.NET's Unity build; the
// NuGet package keeps them internal.
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
    public static class CollectionUtils
    {
        /// <summary>Adds the value unless the list holds it already; true when added.</summary>
        public static bool AddDistinct<T>(this IList<T> list, T value)
        {
            if (list.Contains(value))
            {
                return false;
            }
            list.Add(value);
            return true;
        }

        /// <summary>Adds each value the list does not hold yet; true when all were added.</summary>
        public static bool AddRangeDistinct<T>(this IList<T> list, IEnumerable<T> values)
        {
            bool allAdded = true;
            foreach (T value in values)
            {
                allAdded &= list.AddDistinct(value);
            }
            return allAdded;
        }
    }
}
