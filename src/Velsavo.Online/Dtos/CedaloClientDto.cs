/*
 * Models a client account as JSON, with credentials and display text at the top and nested lists
 * of CedaloClientRoleDto, CedaloClientGroupDto and CedaloClientConnectionDto entries. Keys are
 * all-lowercase, so "textname" maps to TextName.
 */
namespace Velsavo.Online.Dtos
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class CedaloClientDto
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("textname")]
        public string TextName { get; set; }

        [JsonProperty("textdescription")]
        public string TextDescription { get; set; }

        /// <summary>
        /// A list whose key is absent from the JSON stays null rather than empty.
        /// </summary>
        [JsonProperty("roles")]
        public List<CedaloClientRoleDto> Roles { get; set; }

        [JsonProperty("groups")]
        public List<CedaloClientGroupDto> Groups { get; set; }

        [JsonProperty("connections")]
        public List<CedaloClientConnectionDto> Connections { get; set; }
    }
}
