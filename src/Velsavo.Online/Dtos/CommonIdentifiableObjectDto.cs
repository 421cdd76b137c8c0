/*
 * Base for DTOs whose JSON carries an integer "id".
 */
using Newtonsoft.Json;

namespace Velsavo.Online.Dtos
{
    public class CommonIdentifiableObjectDto
    {
        [JsonProperty("id")]
        public int Id { get; set; }
    }
}
