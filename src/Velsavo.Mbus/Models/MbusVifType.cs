/*
 * Names VIF codes with display text in Description attributes; ushort storage lets one two-byte
 * extended code sit beside the one-byte codes.
 */
using System.ComponentModel;

namespace Velsavo.Mbus.Models
{
    public enum MbusVifType : ushort
    {
        [Description("Energy (Wh)")]
        ENERGY_WH = 0x0,

        [Description("Energy (J)")]
        ENERGY_J = 0x8,

        [Description("Volume")]
        VOLUME = 0x10,

        [Description("Mass")]
        MASS = 0x18,

        [Description("On time")]
        ON_TIME = 0x20,

        [Description("Operating time")]
        OPERATING_TIME = 0x24,

        [Description("Power (W)")]
        POWER_W = 0x28,

        [Description("Power (J/h)")]
        POWER_JH = 0x30,

        [Description("Volume flow (per hour)")]
        VOLUME_FLOW_H = 0x38,

        [Description("Volume flow (per min)")]
        VOLUME_FLOW_M = 0x40,

        [Description("Volume flow (per sec)")]
        VOLUME_FLOW_S = 0x48,

        [Description("Mass flow")]
        MASS_FLOW = 0x50,

        [Description("Flow temperature")]
        FLOW_TEMPERATURE = 0x58,

        [Description("Return temperature")]
        RETURN_TEMPERATURE = 0x5C,

        [Description("Temperature difference")]
        TEMPERATURE_DIFF = 0x60,

        [Description("External temperature")]
        EXTERNAL_TEMPERATURE = 0x64,

        [Description("Pressure")]
        PRESSURE = 0x68,

        /// <summary>
        /// 0x6D is the only member below 0xFD that is not a multiple of four.
        /// </summary>
        [Description("Time point (date and time)")]
        TIME_POINT = 0x6D,

        /// <summary>
        /// Equals the first byte of the two-byte VIBs used by many datarecords, such as FD 3A.
        /// </summary>
        [Description("Extension (table FD)")]
        EXT_FD = 0xFD,

        /// <summary>
        /// The only member above 0xFF: it holds FD in the high byte and 3A in the low byte,
        /// matching the dimensionless records' VIB_BYTES, so it cannot be narrowed to one byte the
        /// way PRESSURE is.
        /// </summary>
        [Description("Dimensionless")]
        DIMENSIONLESS = 0xFD3A,
    }
}
