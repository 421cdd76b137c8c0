using System;

namespace Velsavo.Online.Models
{
    /// <summary>
    /// A user keyed by a Guid rather than IdentifiableObject's int, so no Id-based Equals is
    /// provided.
    /// </summary>
    public class User
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string EmailAddress { get; set; }
        public Supplier Supplier { get; set; }

        public override string ToString()
        {
            return Name + " " + Surname;
        }
    }
}
