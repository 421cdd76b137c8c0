/*
 * Holds firmware metadata. The two empty subclasses add no members, and Description serves as the
 * display text.
 */
namespace Velsavo.Online.Models
{
    public class FirmwareBase : IdentifiableObject<FirmwareBase>
    {
        public string Description { get; set; }
        public string Url { get; set; }
        public bool Active { get; set; }
        public string ReleaseVersion { get; set; }
        public int BuildVersion { get; set; }
        public byte MbusVersion { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }

    /// <summary>
    /// Equality comes from IdentifiableObject&lt;FirmwareBase&gt;, so a list item and a full
    /// firmware with the same Id compare equal.
    /// </summary>
    public class FirmwareListItem : FirmwareBase
    {
    }

    public class Firmware : FirmwareBase
    {
    }
}
