/*
 * Request and response shapes for articles. The list response wraps items under "articles", and
 * each item refers to its related configuration template, user credentials, certificate, address
 * template and blueprint by id only. The details response wraps one article under "article" with
 * those related objects embedded. Both article shapes share the common fields of ArticleDtoBase
 * and the id from CommonIdentifiableObjectDto.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
 

namespace Velsavo.Online.Dtos
{
    public class ArticlesListResponseDto
    {
        [JsonProperty("articles")]
        public List<ArticleListItemDto> Articles { get; set; }
    }

    public class ArticleDetailsResponseDto
    {
        [JsonProperty("article")]
        public ArticleDto Article { get; set; }
    }


    public class ArticleDtoBase : CommonIdentifiableObjectDto
    {
        [JsonProperty("articleNumber")]
        public string ArticleNumber { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("manufacturerCode")]
        public string ManufacturerCode { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("deviceType")]
        public int DeviceType { get; set; }

        /// <summary>
        /// These are plain ints, so missing version numbers deserialize to 0.
        /// </summary>
        [JsonProperty("fromMbusVersion")]
        public int FromMbusVersion { get; set; }

        [JsonProperty("toMbusVersion")]
        public int ToMbusVersion { get; set; }

        [JsonProperty("dualAntennaSupport")]
        public bool DualAntennaSupport { get; set; }

        [JsonProperty("timeSynchronization")]
        public bool TimeSynchronization { get; set; }

    }

    /// <summary>
    /// Each id is nullable, so an article without that related record deserializes to null instead
    /// of 0.
    /// </summary>
    public class ArticleListItemDto : ArticleDtoBase
    {
        [JsonProperty("configurationTemplateId")]
        public int? ConfigurationTemplateId { get; set; }

        [JsonProperty("userCredentialsId")]
        public int? UserCredentialsId { get; set; }

        [JsonProperty("articleCertificateId")]
        public int? ArticleCertificateId { get; set; }

        [JsonProperty("addressTemplateId")]
        public int? AddressTemplateId { get; set; }

        [JsonProperty("miotyBlueprintId")]
        public int? MiotyBlueprintId { get; set; }

    }


    /// <summary>
    /// Embedded counterparts of the list item's ids; each object is null when the JSON value is
    /// null or absent.
    /// </summary>
    public class ArticleDto : ArticleDtoBase
    {
        [JsonProperty("configurationTemplate")]
        public ConfigurationTemplateDto ConfigurationTemplate { get; set; }

        [JsonProperty("userCredentials")]
        public UserCredentialDto UserCredentials { get; set; }

        [JsonProperty("articleCertificate")]
        public ArticleCertificateDto ArticleCertificate { get; set; }

        [JsonProperty("addressTemplate")]
        public AddressTemplateDto AddressTemplate { get; set; }

        [JsonProperty("miotyBlueprint")]
        public MiotyBlueprintDto MiotyBlueprint { get; set; }

    }

}
