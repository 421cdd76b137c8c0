/*
 * Describes how one payload field is decoded: bit size, value type, byte order, unit and optional
 * formula. ConvertType maps the JSON type string onto the enum.
 */
using System;

namespace Velsavo.Mioty.Models {
    public enum MiotyBlueprintPayloadFieldType {
        Bool = 0,
        Uint = 1,
        Ulong = 2
    }

    public class MiotyBlueprintPayloadField {
        public string Name { get; set; }
        public string ComponentName { get; set; }
        public int SizeBits { get; set; }
        public MiotyBlueprintPayloadFieldType Type { get; set; }
        public string Unit { get; set; }
        public string Function { get; set; }
        public bool LittleEndian { get; set; }

        /// <summary>
        /// Matching ignores case, so "UInt" and "uint" both give Uint. Any other text throws, and a
        /// null value throws before the switch is reached.
        /// </summary>
        public static MiotyBlueprintPayloadFieldType ConvertType(string value) {
            switch (value.ToLower()) {
                case "bool":
                    return MiotyBlueprintPayloadFieldType.Bool;

                case "uint":
                    return MiotyBlueprintPayloadFieldType.Uint;

                case "ulong":
                    return MiotyBlueprintPayloadFieldType.Ulong;

                default:
                    throw new Exception($"Failed to convert field type '{value}'!");
            }
        }
    }
}
