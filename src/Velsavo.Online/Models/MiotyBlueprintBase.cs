/*
 * Holds blueprint metadata as strings and displays it by Name. The two empty subclasses compare as
 * equal when their Ids match.
 */
namespace Velsavo.Online.Models
{
    public class MiotyBlueprintBase : IdentifiableObject<MiotyBlueprintBase>
    {
        public string Eui { get; set; }
        public string Name { get; set; }
        public string ArticleNumber { get; set; }
        public string Vendor { get; set; }
        public string Version { get; set; }
        public string FirmwareVersion { get; set; }
        public string HardwareVersion { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class MiotyBlueprintListItem : MiotyBlueprintBase
    {
    }

    public class MiotyBlueprint : MiotyBlueprintBase
    {
    }
}
