/*
 * Models the error body as {"error": {...}}, with code, message and details as strings plus nested
 * data and a list of validation errors, each naming the members it concerns.
 */
namespace  Velsavo.Online.Dtos
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    // ERROR RESPONSE

    public class ErrorResponseDto
    {
        [JsonProperty("error")]
        public ErrorDto Error { get; set; }
    }

    public class ErrorDto
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("details")]
        public string Details { get; set; }

        /// <summary>
        /// Holds three fixed keys, additionalProp1 to additionalProp3; under Newtonsoft's default
        /// settings, any other key inside "data" is ignored on deserialization.
        /// </summary>
        [JsonProperty("data")]
        public ErrorDataDto Data { get; set; }

        [JsonProperty("validationErrors")]
        public List<ErrorValidationErrorDto> ValidationErrors { get; set; }
    }

    // ERROR DTOs

    public class ErrorDataDto
    {
        [JsonProperty("additionalProp1")]
        public string AdditionalProp1 { get; set; }

        [JsonProperty("additionalProp2")]
        public string AdditionalProp2 { get; set; }

        [JsonProperty("additionalProp3")]
        public string AdditionalProp3 { get; set; }
    }

    public class ErrorValidationErrorDto
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Names of the fields the message applies to; null when the key is absent.
        /// </summary>
        [JsonProperty("members")]
        public List<string> Members { get; set; }
    }
}
