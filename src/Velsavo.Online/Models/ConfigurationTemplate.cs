/*
 * Models a configuration template: a list of settings plus command lines, fuses, lockbits and an
 * EEPROM size. Each setting is a typed value at a byte offset and length. Settings are grouped
 * through their Parent reference, and GetAllSettings returns one group at a time. Each setting
 * derives display text lazily, ValueString first and Subtitle from it, caching both on first read.
 * Static converters map setting types and endianness to and from ints and names, and Clone copies
 * a template together with all its settings and their parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velsavo.Helpers;

namespace Velsavo.Online.Models
{
    public class ConfigurationTemplate : IdentifiableObject<ConfigurationTemplate>, ICloneable
    {
        public string Name { get; set; }
        public string PreprogramCommandline { get; set; }
        public string ProgramCommandline { get; set; }
        public string Fuses { get; set; }
        public string Lockbits { get; set; }

        public int EepromSizeInBytes { get; set; }

        public ConfigurationTemplateSetting[] Settings { get; set; }

        // Helper methods for sorting, finding etc

        public ConfigurationTemplateSetting[] GetAllSettings(int? parentId = null)
        {
            // With no id it returns the top level, meaning settings whose Parent is null. With an
            // id it returns those whose Parent.Id equals it, skipping settings with no parent. The
            // order follows Settings.
            if (!parentId.HasValue)
            {
                return this.Settings.Where(s => s.Parent == null).ToArray();
            }
            else
            {
                return this.Settings.Where(s => s.Parent?.Id == parentId).ToArray();
            }
        }

        /// <summary>
        /// Returns the first setting with that Id, or null when none matches.
        /// </summary>
        public ConfigurationTemplateSetting FindSettingBySettingId(int settingId)
        {
            foreach (var s in this.Settings)
            {
                if (s.Id == settingId) return s;
            }
            return null;
        }

        /// <summary>
        /// Matches ignoring case, so "Offset" and "OFFSET" find the same setting; the first match
        /// wins.
        /// </summary>
        public ConfigurationTemplateSetting FindSettingByName(string name)
        {
            foreach (var s in this.Settings)
            {
                if (name.Equals(s.Name, StringComparison.OrdinalIgnoreCase)) return s;
            }
            return null;
        }

        /// <summary>
        /// Returns the first setting of that type; a setting whose Type is null never matches.
        /// </summary>
        public ConfigurationTemplateSetting FindSettingByType(ConfigurationTemplateSettingType type)
        {
            foreach (var s in this.Settings)
            {
                if (s.Type == type) return s;
            }
            return null;
        }

        // Clone functionality

        public object Clone()
        {
            // Each setting is cloned through its own Clone, so the copy has its own settings and
            // parents, and editing it leaves this template unchanged.
            var settingsList = new List<ConfigurationTemplateSetting>();
            foreach (var s in this.Settings) settingsList.Add(s.Clone() as ConfigurationTemplateSetting);

            return new ConfigurationTemplate()
            {
                Id = this.Id,
                Name = this.Name,
                PreprogramCommandline = this.PreprogramCommandline,
                ProgramCommandline = this.ProgramCommandline,
                Fuses = this.Fuses,
                Lockbits = this.Lockbits,
                EepromSizeInBytes = this.EepromSizeInBytes,
                // Settings
                Settings = settingsList.ToArray()
            };
        }
    }

    /// <summary>
    /// One setting: Length bytes at Offset, with its Type and Endianness, its Value as text and an
    /// optional Parent.
    /// </summary>
    public class ConfigurationTemplateSetting : IdentifiableObject<ConfigurationTemplateSetting>, ICloneable
    {
        /// <summary>
        /// Cache for Subtitle; null means not yet built.
        /// </summary>
        private string _subtitle = null;

        public string Name { get; set; }
        public string Description { get; set; }
        public ConfigurationTemplateSettingType? Type { get; set; }
        public ConfigurationTemplateSettingEndianness? Endianness { get; set; }

        public int Offset { get; set; }
        public int Length { get; set; }

        public string Value { get; set; }
        /// <summary>
        /// Cache for ValueString; null means not yet built.
        /// </summary>
        private string _valueString = null;
        public string ValueString
        {
            get
            {
                // Built on the first read and then kept, so later reads return that text even if
                // Value has been set since.
                if (this._valueString == null)
                {
                    // A null or empty Value gives an empty string, which Subtitle treats as no
                    // value.
                    if (string.IsNullOrEmpty(this.Value))
                    {
                        this._valueString = string.Empty;
                    }
                    else
                    {
                        switch (this.Type)
                        {
                            // Numeric types go through Parse, so the text is normalised, with
                            // "007" becoming "7". Text that is not a number of the parsed type
                            // throws here.
                            case ConfigurationTemplateSettingType.Uint8:
                                this._valueString = string.Format("{0}", ushort.Parse(this.Value));
                                break;
                            case ConfigurationTemplateSettingType.Uint16:
                                this._valueString = string.Format("{0}", ushort.Parse(this.Value));
                                break;
                            case ConfigurationTemplateSettingType.Uint32:
                                this._valueString = string.Format("{0}", uint.Parse(this.Value));
                                break;
                            case ConfigurationTemplateSettingType.Uint64:
                                this._valueString = string.Format("{0}", ulong.Parse(this.Value));
                                break;
                            case ConfigurationTemplateSettingType.Boolean:
                            case ConfigurationTemplateSettingType.GenerateEncryptionKey:
                                // Accepts "true" or "false" in any case, or else a number: "1"
                                // gives True, "0" or "2" give False, and anything else shows
                                // "Unparseable".
                                if (bool.TryParse(this.Value, out bool boolValue))
                                {
                                    this._valueString = boolValue ? bool.TrueString : bool.FalseString;
                                }
                                else
                                {
                                    if (ushort.TryParse(this.Value, out ushort numericValue))
                                    {
                                        this._valueString = numericValue == 1 ? bool.TrueString : bool.FalseString;
                                    }
                                    else
                                    {
                                        this._valueString = "Unparseable";
                                    }
                                }
                                break;
                            // All other types, including a null Type, show Value unchanged.
                            default:
                                this._valueString = this.Value;
                                break;
                        }
                    }
                }
                return this._valueString;
            }
        }

        public string Title => this.Name;
        public string Subtitle
        {
            get
            {
                // Built once and cached. For example, Description " Start delay ", Offset 16,
                // Length 2 and ValueString "5" join to "Start delay, offset 16, length 2, value 5"
                // before StringHelper.CapitalizeFirstLetter is applied. An empty Description or
                // ValueString drops its part.
                if (this._subtitle == null)
                {
                    string subtitle = string.Empty;
                    if (!string.IsNullOrEmpty(this.Description))
                        subtitle = subtitle + this.Description.Trim() + ", ";
                    subtitle = subtitle + string.Format("offset {0}, length {1}", this.Offset, this.Length);
                    if (!string.IsNullOrEmpty(this.ValueString))
                        subtitle = subtitle + ", value " + this.ValueString;
                    subtitle = StringHelper.CapitalizeFirstLetter(subtitle);
                    this._subtitle = subtitle;
                }
                return this._subtitle;
            }
        }

        public bool IsLittleEndian
        {
            get
            {
                // Reads false both for Big and for a null Endianness. Setting it always stores a
                // value, so assigning false turns null into Big.
                return this.Endianness == ConfigurationTemplateSettingEndianness.Little;
            }
            set
            {
                this.Endianness = value ? ConfigurationTemplateSettingEndianness.Little : ConfigurationTemplateSettingEndianness.Big;
            }
        }

        public ConfigurationTemplateSettingParent Parent { get; set; } = null;



        /// <summary>
        /// Casts only values that EnumHelper.IsValidMember accepts and returns null otherwise.
        /// </summary>
        public static ConfigurationTemplateSettingType? ConvertSettingType(int value)
        {
            if (EnumHelper.IsValidMember<ConfigurationTemplateSettingType>(value))
                return (ConfigurationTemplateSettingType)value;
            else
                return null;
        }

        public static ConfigurationTemplateSettingType? ConvertSettingType(string value)
        {
            // Matches names in any case after ToLower. "identificationnumber" maps to MBusId and
            // "generateaeskey" to GenerateEncryptionKey, while a null or unknown name gives null.
            switch (value?.ToLower())
            {
                case "uint8":
                    return ConfigurationTemplateSettingType.Uint8;
                case "uint16":
                    return ConfigurationTemplateSettingType.Uint16;
                case "uint32":
                    return ConfigurationTemplateSettingType.Uint32;
                case "uint64":
                    return ConfigurationTemplateSettingType.Uint64;
                case "asciistring":
                    return ConfigurationTemplateSettingType.AsciiString;
                case "hexstring":
                    return ConfigurationTemplateSettingType.HexString;
                case "identificationnumber":
                    return ConfigurationTemplateSettingType.MBusId;
                case "encryptionkey":
                    return ConfigurationTemplateSettingType.EncryptionKey;
                case "generateaeskey":
                    return ConfigurationTemplateSettingType.GenerateEncryptionKey;
                case "manufacturercode":
                    return ConfigurationTemplateSettingType.ManufacturerCode;
                case "username":
                    return ConfigurationTemplateSettingType.Username;
                case "password":
                    return ConfigurationTemplateSettingType.Password;
                case "macaddress":
                    return ConfigurationTemplateSettingType.MacAddress;
                case "accesspassword1":
                    return ConfigurationTemplateSettingType.AccessPassword1;
                case "accesspassword2":
                    return ConfigurationTemplateSettingType.AccessPassword2;
                case "accesspassword3":
                    return ConfigurationTemplateSettingType.AccessPassword3;
                case "accesspasswordreset":
                    return ConfigurationTemplateSettingType.AccessPasswordReset;
                case "parentobject":
                    return ConfigurationTemplateSettingType.ParentObject;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Inverse of the int overload, with -1 for a null type.
        /// </summary>
        public static int ConvertSettingType(ConfigurationTemplateSettingType? value)
        {
            if (value.HasValue) return (int)value.Value;
            else return -1;
        }


        public static ConfigurationTemplateSettingEndianness? ConvertEndianness(int value)
        {
            if (EnumHelper.IsValidMember<ConfigurationTemplateSettingEndianness>(value))
                return (ConfigurationTemplateSettingEndianness)value;
            else
                return null;
        }

        public static ConfigurationTemplateSettingEndianness? ConvertEndianness(string value)
        {
            // Only "little" and "big", in any case, are known; anything else, null included, gives
            // null.
            switch (value?.ToLower())
            {
                case "little":
                    return ConfigurationTemplateSettingEndianness.Little;
                case "big":
                    return ConfigurationTemplateSettingEndianness.Big;

                default:
                    return null;
            }
        }

        public static int ConvertEndianness(ConfigurationTemplateSettingEndianness? value)
        {
            if (value.HasValue) return (int)value.Value;
            else return -1;
        }

        public override string ToString()
        {
            // Offset shows as four hex digits, so Offset 16 and Length 2 give "Name @ 0010h, with
            // 2 bytes".
            return $"{this.Name} @ {this.Offset:X4}h, with {this.Length} bytes";
        }

        public object Clone()
        {
            // The cached ValueString and Subtitle are not copied, so the copy builds its own on
            // first read. Parent is cloned rather than shared.
            return new ConfigurationTemplateSetting()
            {
                // IdentifiableObject
                Id = this.Id,
                // ConfigurationTemplateSetting
                Name = this.Name,
                Description = this.Description,
                Type = this.Type,
                Endianness = this.Endianness,
                Offset = this.Offset,
                Length = this.Length,
                Value = this.Value,
                Parent = this.Parent?.Clone() as ConfigurationTemplateSettingParent
            };
        }
    }

    /// <summary>
    /// Reference from a setting to its parent by Id, with an Index beside it.
    /// </summary>
    public class ConfigurationTemplateSettingParent : IdentifiableObject<ConfigurationTemplateSettingParent>, ICloneable
    {
        public int Index { get; set; }

        public override string ToString()
        {
            return string.Format("Id:{0} @ index {1}", this.Id, this.Index);
        }

        public object Clone()
        {
            return new ConfigurationTemplateSettingParent()
            {
                // IdentifiableObject
                Id = this.Id,
                // ConfigurationTemplateSettingParent
                Index = this.Index
            };
        }
    }


}
