using System;

namespace DocumentGeometryModel
{
    /// <summary>
    /// Helpers for the fixed arrays the geometry proxies keep their points and weights in.
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// A new array without element i; e.g. {a, b, c} with i = 1 gives {a, c}.
        /// </summary>
        public static T[] RemoveAt<T>(this T[] source, int i)
        {
            T[] result = new T[source.Length - 1];
            Array.Copy(source, 0, result, 0, i);
            Array.Copy(source, i + 1, result, i, source.Length - i - 1);
            return result;
        }
    }
}
