/*
 * Models one broker record as read from or written to JSON, mapping each snake_case key such as
 * "project_id" or "target_state" to a PascalCase property through Newtonsoft.Json attributes.
 * Every timestamp and identifier stays a plain string, so no parsing or validation happens during
 * serialization or deserialization.
 */
namespace Velsavo.Online.Dtos
{
    using System;
    using Newtonsoft.Json;

    public class CedaloBrokerDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("project_id")]
        public string ProjectId { get; set; }

        /// <summary>
        /// Plain bool, so a missing "ha" key deserializes as false and cannot be told apart from an
        /// explicit false.
        /// </summary>
        [JsonProperty("ha")]
        public bool Ha { get; set; }

        /// <summary>
        /// Timestamps in this and the other *_at and period_* fields are kept as raw strings;
        /// callers must parse them themselves.
        /// </summary>
        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("issued_to")]
        public string IssuedTo { get; set; }

        [JsonProperty("canceled_at")]
        public string CanceledAt { get; set; }

        [JsonProperty("product_id")]
        public string ProductId { get; set; }

        [JsonProperty("period_end")]
        public string PeriodEnd { get; set; }

        [JsonProperty("period_start")]
        public string PeriodStart { get; set; }

        [JsonProperty("deployed_at")]
        public string DeployedAt { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("target_state")]
        public string TargetState { get; set; }

        [JsonProperty("subdomain")]
        public string Subdomain { get; set; }

        [JsonProperty("zone_name")]
        public string ZoneName { get; set; }
    }
}
