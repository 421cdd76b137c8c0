/*
 * Models one access rule inside CedaloClientRoleDto.Acls; Priority and Allow are value types, so
 * missing keys deserialize as 0 and false.
 */
namespace Velsavo.Online.Dtos
{
    using Newtonsoft.Json;

    public class CedaloClientRoleAclDto
    {
        [JsonProperty("acltype")]
        public string AclType { get; set; }

        [JsonProperty("topic")]
        public string Topic { get; set; }

        [JsonProperty("priority")]
        public int Priority { get; set; }

        [JsonProperty("allow")]
        public bool Allow { get; set; }
    }
}
