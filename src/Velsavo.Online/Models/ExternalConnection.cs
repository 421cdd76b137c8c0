/*
 * Pairs an external connection type with a list of named string settings. Lookups scan the
 * settings in order and match names ignoring case. The static ConvertType pair maps between the
 * nullable type and an int that uses -1 for null.
 */
using Velsavo.Helpers;
using System;

namespace Velsavo.Online.Models
{
    public class ExternalConnection
    {
        public ExternalConnectionType? Type { get; set; }
        public ExternalConnectionSetting[] Settings { get; set; }

        /// <summary>
        /// Returns the first matching setting's value, which can itself be null, or defaultValue
        /// when no name matches.
        /// </summary>
        public string TryFindSettingValue(string name, string defaultValue)
        {
            foreach ( ExternalConnectionSetting setting in Settings )
            {
                if (name.Equals(setting.Name, StringComparison.OrdinalIgnoreCase))
                    return setting.Value;
            }

            return defaultValue;
        }

        public string FindSettingValue(string name)
        {
            foreach (ExternalConnectionSetting setting in Settings)
            {
                if (name.Equals(setting.Name, StringComparison.OrdinalIgnoreCase))
                    return setting.Value;
            }

            // Unlike TryFindSettingValue, a missing name is an error here rather than a default.
            throw new Exception("External connection settings value '" + name + "' not found!");
        }

        public override string ToString()
        {
            // A null Type gives an empty string, because an empty Nullable returns "" from
            // ToString.
            return Type.ToString();
        }

        public static ExternalConnectionType? ConvertType(int value)
        {
            // Returns null for any int that EnumHelper does not accept as an
            // ExternalConnectionType member.
            if (EnumHelper.IsValidMember<ExternalConnectionType>(value))
                return (ExternalConnectionType)value;
            return null;
        }

        public static int ConvertType(ExternalConnectionType? value)
        {
            if (value.HasValue)
                return (int)value.Value;
            return -1;
        }
    }

    public class ExternalConnectionSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return Name + " = " + Value;
        }
    }
}
