/*
 * Defines plain data shapes for provisioning input. A manual provision adds proposed addresses,
 * each pairing an AddressType with a string value, the same pairing that devices store as
 * allocated addresses.
 */
namespace Velsavo.Online.Models
{
    public class DeviceProvision
    {
        public string OperatorName { get; set;}
        public int? ArticleId { get; set; }
        public int? PurchaseOrderId { get; set; }
        public int? PurchaseOrderLineId { get; set; }
        public int? SupplierId { get; set; }
    }

    public class DeviceProposedAddress
    {
        public AddressType AddressType { get; set; }
        public string Value { get; set; }
    }

    public class DeviceManualProvision : DeviceProvision
    {
        public DeviceProposedAddress[] ProposedAddresses { get; set; }
    }
}
