/*
 * Maps a VIF type to its scale steps and unit text. GetValueMask gives the bits of Value that pick
 * a step, and GetTypeValues returns the list of steps that index selects plus the unit. For
 * ENERGY_WH, Value 0x03 masked by 0x07 gives index 3, which is "1", with unit Wh.
 */
using System;
using System.Collections;

namespace Velsavo.Mbus.Models
{
    public class MbusVif
    {
        public MbusVifType Type { get; set; }

        /// <summary>
        /// VIF Value - note that exact value (e.g. '0x03') is valid only for first 1.000.000 values (e.g. '0.001').
        /// Use <see cref="MbusVif.GetValueMask"/> to filter out big bits representing significance
        /// Use <see cref="MbusVif.GetTypeValues"/> to get full list of values - where 'Value' is index into <see cref="ArrayList"/>
        /// </summary>
        public byte Value { get; set; }

        public static UInt16 GetValueMask(MbusVifType type)
        {
            // Types not listed below keep mask 0, so every Value maps to index 0, and
            // GetTypeValues returns null values for many of them.
            UInt16 mask = 0;

            switch (type)
            {
                case MbusVifType.ENERGY_WH:
                case MbusVifType.ENERGY_J:
                case MbusVifType.VOLUME:
                case MbusVifType.MASS:
                case MbusVifType.POWER_W:
                case MbusVifType.POWER_JH:
                case MbusVifType.VOLUME_FLOW_H:
                case MbusVifType.VOLUME_FLOW_M:
                case MbusVifType.VOLUME_FLOW_S:
                case MbusVifType.MASS_FLOW:
                    // Eight-step types use three bits, matching their eight-entry lists. For
                    // VOLUME, Value 0x16 & 0x07 = 6, the entry "1" m3.
                    mask = 0x07;
                    break;

                case MbusVifType.ON_TIME:
                case MbusVifType.OPERATING_TIME:
                case MbusVifType.FLOW_TEMPERATURE:
                case MbusVifType.RETURN_TEMPERATURE:
                case MbusVifType.TEMPERATURE_DIFF:
                case MbusVifType.EXTERNAL_TEMPERATURE:
                case MbusVifType.PRESSURE:
                    // Four-step types use two bits, matching their four-entry lists.
                    mask = 0x03;
                    break;
                default:
                    break;
            }

            return mask;
        }

        public static void GetTypeValues(MbusVifType type, out ArrayList values, out string unit)
        {
            switch (type)
            {
                case MbusVifType.ENERGY_WH:
                case MbusVifType.MASS:
                case MbusVifType.POWER_W:
                case MbusVifType.MASS_FLOW:
                    // Each list is indexed by the masked Value and ordered from the smallest step,
                    // one decade per index.
                    values = new ArrayList {"0.001", "0.01", "0.1", "1", "10", "100", "1000", "10000"};
                    break;
                case MbusVifType.VOLUME:
                case MbusVifType.VOLUME_FLOW_H:
                    values = new ArrayList {"0.000001", "0.00001", "0.0001", "0.001", "0.01", "0.1", "1", "10"};
                    break;
                case MbusVifType.VOLUME_FLOW_M:
                    values = new ArrayList {"0.0000001", "0.000001", "0.00001", "0.0001", "0.001", "0.01", "0.1", "1"};
                    break;
                case MbusVifType.VOLUME_FLOW_S:
                    values = new ArrayList {"0.000000001", "0.00000001", "0.0000001", "0.000001", "0.00001", "0.0001", "0.001", "0.01"};
                    break;
                case MbusVifType.ENERGY_J:
                case MbusVifType.POWER_JH:
                    values = new ArrayList {"1", "10", "100", "1000", "10000", "100000", "1000000", "10000000"};
                    break;
                case MbusVifType.ON_TIME:
                case MbusVifType.OPERATING_TIME:
                    // For ON_TIME and OPERATING_TIME the entries are time units, not factors, and
                    // the unit switch below gives them null.
                    values = new ArrayList {"seconds", "minutes", "hours", "days"};
                    break;
                case MbusVifType.FLOW_TEMPERATURE:
                case MbusVifType.RETURN_TEMPERATURE:
                case MbusVifType.EXTERNAL_TEMPERATURE:
                    values = new ArrayList {"0.001", "0.01", "0.1", "1"};
                    break;
                case MbusVifType.TEMPERATURE_DIFF:
                case MbusVifType.PRESSURE:
                    values = new ArrayList {"0.001", "0.01", "0.1", "1"};
                    break;
                default:
                    // Unlisted types return null here, and also get a null unit, so callers must
                    // check both out values.
                    values = null;
                    break;
            }

            // The unit switch runs separately from the list switch, so a type can have a list but
            // no unit, as ON_TIME does.
            switch (type)
            {
                case MbusVifType.ENERGY_WH:
                    unit = "Wh";
                    break;
                case MbusVifType.ENERGY_J:
                    unit = "J";
                    break;
                case MbusVifType.VOLUME:
                    unit = "m3";
                    break;
                case MbusVifType.MASS:
                    unit = "kg";
                    break;
                case MbusVifType.POWER_W:
                    unit = "W";
                    break;
                case MbusVifType.POWER_JH:
                    unit = "J/h";
                    break;
                case MbusVifType.VOLUME_FLOW_H:
                    unit = "m3/h";
                    break;
                case MbusVifType.VOLUME_FLOW_M:
                    unit = "m3/m";
                    break;
                case MbusVifType.VOLUME_FLOW_S:
                    unit = "m3/s";
                    break;
                case MbusVifType.MASS_FLOW:
                    unit = "kg/h";
                    break;
                case MbusVifType.FLOW_TEMPERATURE:
                case MbusVifType.RETURN_TEMPERATURE:
                case MbusVifType.EXTERNAL_TEMPERATURE:
                    unit = "°C";
                    break;
                case MbusVifType.TEMPERATURE_DIFF:
                    // The temperature-difference unit text is °K, unlike the °C of the other
                    // temperature types.
                    unit = "°K";
                    break;
                case MbusVifType.PRESSURE:
                    unit = "bar";
                    break;
                default:
                    unit = null;
                    break;
            }
        }
    }
}
