/*
 * Names the one-byte device type codes, each with short display text in a Description attribute.
 * Codes run from 0x00 to 0x37 with gaps, plus 0xFF. Casting a byte that has no member, such as
 * 0x10, still gives an MbusDeviceType value, but one with no name and no description.
 */
using System.ComponentModel;

namespace Velsavo.Mbus.Models
{
    /// <summary>
    /// Byte as the underlying type lets a raw header byte be cast straight to this enum and back
    /// without loss.
    /// </summary>
    public enum MbusDeviceType : byte
    {
        [Description("Other")]
        OTHER = 0x00,

        [Description("Oil")]
        OIL = 0x01,

        [Description("Electricity")]
        ELECTRICITY = 0x02,

        [Description("Gas")]
        GAS = 0x03,

        [Description("Heat outlet")]
        HEAT_OUTLET = 0x04,

        [Description("Steam")]
        STEAM = 0x05,

        [Description("Warm water")]
        WARM_WATER = 0x06,

        [Description("Water")]
        WATER = 0x07,

        [Description("Heat Cost Al.")]
        HCA = 0x08,

        [Description("Compressed air")]
        COMPRESSED_AIR = 0x09,

        [Description("Cooling outlet")]
        COOLING_OUTLET = 0x0A,

        [Description("Cooling inlet")]
        COOLING_INLET = 0x0B,

        [Description("Heat inlet")]
        HEAT_INLET = 0x0C,

        [Description("Co-heat cooling")]
        CO_HEAT_COOLING = 0x0D,

        [Description("System comp")]
        SYSTEM_COMPONENT = 0x0E,

        [Description("Unknown medium")]
        UNKNOWN_MEDIUM = 0x0F,

        /// <summary>
        /// 0x10 to 0x13 have no member; the list resumes here at 0x14.
        /// </summary>
        [Description("Calorific")]
        CALORIFIC = 0x14,

        [Description("Hot water")]
        HOT_WATER = 0x15,

        [Description("Cold water")]
        COLD_WATER = 0x16,

        [Description("Dual water")]
        DUAL_WATER = 0x17,

        /// <summary>
        /// The member is spelled PREASSURE, and code must use that spelling, while its description
        /// reads Pressure.
        /// </summary>
        [Description("Pressure")]
        PREASSURE = 0x18,

        [Description("AD converter")]
        AD_CONVERTER = 0x19,

        [Description("Smoke detector")]
        SMOKE_DETECTOR = 0x1A,

        [Description("Room sensor")]
        ROOM_SENSOR = 0x1B,

        [Description("Gas detector")]
        GAS_DETECTOR = 0x1C,

        [Description("Door/window")]
        DOOR_WINDOW = 0x1D,

        [Description("Leakage detector")]
        LEAKAGE_DETECTOR = 0x1E,

        [Description("Occupancy")]
        OCCUPANCY = 0x1F,

        [Description("Breaker electricity")]
        BREAKER = 0x20,

        [Description("Valve gas/water")]
        VALVE = 0x21,

        /// <summary>
        /// 0x22 to 0x24 are skipped before this member, and 0x26 and 0x27 after it.
        /// </summary>
        [Description("Customer display")]
        CUSTOMER_UNIT = 0x25,

        [Description("Waste water")]
        WASTE_WATER = 0x28,

        [Description("Waste")]
        WASTE = 0x29,

        [Description("Carbon dioxide")]
        CARBON_DIOXIDE = 0x2A,

        [Description("VOC sensor")]
        VOC_SENSOR = 0x2B,

        [Description("Environmental sensor")]
        ENVIRONMENTAL_SENSOR = 0x2C,

        [Description("Com controller")]
        COM_CONTROLLER = 0x31,

        [Description("Unidirect repeater")]
        U_REPEATER = 0x32,

        [Description("Bidirect repeater")]
        BI_REPEATER = 0x33,

        [Description("Radio conv (system)")]
        RADIO_CONVERTER_SYSTEM = 0x36,

        [Description("Radio conv (meter)")]
        RADIO_CONVERTER_METER = 0x37,

        /// <summary>
        /// 0xFF, the highest byte value, is the only member above 0x37.
        /// </summary>
        [Description("Wildcard")]
        WILDCARD = 0xff,
    }
}
