/*
 * One order line with its article, firmware and hardware Ids and the devices produced for it.
 */
using System;

namespace Velsavo.Online.Models
{
    public class PurchaseOrderLine : IdentifiableObject<PurchaseOrderLine>
    {
        public DateTime DeliveryDate { get; set; }
        public string SerialNumber { get; set; }
        public string ArticleNumber { get; set; }
        public int Quantity { get; set; }
        public string Comment { get; set; }
        public int? ArticleId { get; set; }
        public int? FirmwareId { get; set; }
        public int? HardwareId { get; set; }
        public DeviceCollection Devices { get; set; }

        public override string ToString()
        {
            // Example: ArticleNumber "A1" and Quantity 5 give "A1 (5pcs)".
            return ArticleNumber + " (" + Quantity.ToString() + "pcs)";
        }
    }
}
