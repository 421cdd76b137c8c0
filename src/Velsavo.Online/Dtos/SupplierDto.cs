/*
 * Models a supplier's company and contact details as strings on top of the inherited identifiable
 * members; the type is reused inside user login info and purchase order details.
 */
namespace Velsavo.Online.Dtos
{
    using Newtonsoft.Json;

    public class SupplierDto : CommonIdentifiableObjectDto
    {
        [JsonProperty("companyName")]
        public string CompanyName { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("zipCode")]
        public string ZipCode { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }
    }
}
