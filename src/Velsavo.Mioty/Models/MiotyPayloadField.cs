/*
 * One decoded field holding the raw value read from the bits and the value after the formula. The
 * typed getters read only Value.
 */
using System;

namespace Velsavo.Mioty.Models {
    public class MiotyPayloadField {
        public string Name { get; set; }
        public string Unit { get; set; }
        public object RawValue { get; set; }
        public object Value { get; set; }

        /// <summary>
        /// A Value already of type T is returned as is. Otherwise it is converted to T, or to the
        /// underlying type for a nullable T, so a uint 7 read as int? yields 7.
        /// </summary>
        public T GetValue<T>() {
            if (Value is T t) {
                return t;
            }

            // Fallback to normal Convert if direct cast fails. Can throw
            return (T)Convert.ChangeType(Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }

        /// <summary>
        /// Uses the same conversion as GetValue, but any conversion error returns false and leaves
        /// value at its default.
        /// </summary>
        public bool TryGetValue<T>(out T value) {
            value = default(T);

            if (Value is T t) {
                value = t;
                return true;
            }

            try {
                value = (T)Convert.ChangeType(Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                return true;
            } catch {
                return false;
            }
        }
    }
}
