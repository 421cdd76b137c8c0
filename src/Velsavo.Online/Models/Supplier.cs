/*
 * Supplier contact data keyed by an int Id, with equality by Id.
 */
namespace Velsavo.Online.Models
{
    public class Supplier : IdentifiableObject<Supplier>
    {
        public string CompanyName { get; set; }
        public string Address { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string PhoneNumber { get; set; }
        public string EmailAddress { get; set; }
    }
}
