/*
 * Extension that treats a null sequence the same as one with no elements.
 */
using System.Collections.Generic;
using System.Linq;

namespace VetWebApi.Attributes {
    public static class IEnumerableExtention {
        public static bool IEnumerableIsNullOrEmpty<T>(this IEnumerable<T> enumerable) {
            return enumerable == null || !enumerable.Any();
        }
    }
}
