/*
 * Models a role as JSON: its name, display text, a wildcard-subscription flag and a nested list of
 * CedaloClientRoleAclDto rules. A missing "allowwildcardsubs" key yields false.
 */
namespace Velsavo.Online.Dtos
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public  class CedaloClientRoleDto
    {
        [JsonProperty("rolename")]
        public string Rolename { get; set; }

        [JsonProperty("textname")]
        public string TextName { get; set; }

        [JsonProperty("textdescription")]
        public string TextDescription { get; set; }

        [JsonProperty("allowwildcardsubs")]
        public bool AllowWildcardSubs { get; set; }

        [JsonProperty("acls")]
        public List<CedaloClientRoleAclDto> Acls { get; set; }
    }
}
