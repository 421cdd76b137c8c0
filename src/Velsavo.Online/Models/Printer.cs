/*
 * A named printer with an Id, displayed as "Name (Description)".
 */
namespace Velsavo.Online.Models
{
    public class Printer : IdentifiableObject<Printer>
    {
        public string Name { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return Name + " (" + Description + ")";
        }
    }
}
