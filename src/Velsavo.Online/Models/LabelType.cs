/*
 * A named label type, displayed as "Name (Description)".
 */
namespace Velsavo.Online.Models
{
    public class LabelType : IdentifiableObject<LabelType>
    {
        public string Name { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return Name + " (" + Description + ")";
        }
    }
}
