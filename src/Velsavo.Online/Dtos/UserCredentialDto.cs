/*
 * Models a stored credential: a name, username, integer password type and password, plus a mapping
 * object of four string keys and an external connection made of an integer type and a list of
 * name/value settings.
 */
using System;
using System.Collections.Generic;

namespace Velsavo.Online.Dtos
{
    using Newtonsoft.Json;

    public class UserCredentialDto : CommonIdentifiableObjectDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        /// <summary>
        /// Plain int code; a missing key reads as 0.
        /// </summary>
        [JsonProperty("passwordType")]
        public int PasswordType { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("mappings")]
        public UserCredentialsMappingsDto Mappings { get; set; }

        [JsonProperty("externalConnection")]
        public ExternalConnectionDto ExternalConnection { get; set; }
    }

    public class UserCredentialsMappingsDto
    {
        [JsonProperty("manufacturerCode")]
        public string ManufacturerCode { get; set; }

        [JsonProperty("identificationNumber")]
        public string IdentificationNumber { get; set; }

        /// <summary>
        /// DeviceType and Version are strings here, unlike the nullable ints on DeviceDtoBase.
        /// </summary>
        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
    }

    public class ExternalConnectionDto
    {
        [JsonProperty("type")]
        public int Type { get; set; }

        /// <summary>
        /// Settings are generic name/value string pairs, so adding a setting needs no new property.
        /// </summary>
        [JsonProperty("settings")]
        public List<ExternalConnectionSettingDto> Settings { get; set; }
    }

    public class ExternalConnectionSettingDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
