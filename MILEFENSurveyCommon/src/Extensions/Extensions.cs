/*
 * Generic argument guards that return their input so calls can be chained, plus a deep copy built
 * on a JSON round trip through Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System;

namespace MILEFEN.Survey.Common.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// For a non-nullable value type the comparison with null is never true, so the value is
        /// returned unchanged. A Nullable&lt;T&gt; with no value does throw. The exception's
        /// parameter name is always "obj", not the caller's argument name.
        /// </summary>
        public static T NullGuard<T>(this T obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            return obj;
        }

        /// <summary>
        /// IsNullOrWhiteSpace makes "   " throw as well, and the exception is ArgumentNullException
        /// even when the string is not null.
        /// </summary>
        public static string NullOrEmptyGuard(this string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                throw new ArgumentNullException(nameof(str));
            return str;
        }

        /// <summary>
        /// Serializes with Newtonsoft defaults and deserializes as T, so only members the
        /// serializer writes are copied. Because the result is built as the static type T, a
        /// derived runtime type comes back as plain T. For example, cloning an Asset produces a new
        /// Properties list with new Property objects.
        /// </summary>
        public static T Clone<T>(this T source)
        {
            if (source == null)
                return default(T);

            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}
