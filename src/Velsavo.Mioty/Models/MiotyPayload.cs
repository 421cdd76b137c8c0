/*
 * Decoded values of one uplink in blueprint field order, looked up by name ignoring case, with the
 * first match winning when names repeat.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velsavo.Mioty.Models {
    public class MiotyPayload : List<MiotyPayloadField> {
        public int UplinkId { get; set; }

        /// <summary>
        /// Throws when the name is absent, whereas TryGetField returns null and TryGetValue returns
        /// false.
        /// </summary>
        public MiotyPayloadField GetField(string name) {
            var field = FindByName(name);

            if (field == null) {
                throw new Exception($"Field with name '{name}' not found.");
            }

            return field;
        }

        public MiotyPayloadField TryGetField(string name) {
            return FindByName(name);
        }

        /// <summary>
        /// Returns false both when the field is absent and when its value cannot be converted to T,
        /// and value is left at its default in either case.
        /// </summary>
        public bool TryGetValue<T>(string name, out T value) {
            value = default(T);

            var field = FindByName(name);
            if (field == null) {
                return false;
            }

            return field.TryGetValue(out value);
        }

        private MiotyPayloadField FindByName(string name) {
            return this.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
