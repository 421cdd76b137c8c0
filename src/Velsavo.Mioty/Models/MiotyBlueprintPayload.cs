/*
 * Ordered field list for one uplink. FindByName returns the first field whose name matches,
 * ignoring case, or null if none does.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velsavo.Mioty.Models {
    public class MiotyBlueprintPayload : List<MiotyBlueprintPayloadField> {
        public int UplinkId { get; set; }

        public MiotyBlueprintPayloadField FindByName(string name) {
            return this.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
