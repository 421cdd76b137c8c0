/*
 * Holds the order header fields, displayed as the order number plus delivery date. The static
 * ConvertStatus pair maps between the nullable PurchaseOrderStatus and an int that uses -1 for
 * null.
 */
using Velsavo.Helpers;
using System;

namespace Velsavo.Online.Models
{
    public class PurchaseOrderBase : IdentifiableObject<PurchaseOrderBase>
    {
        public PurchaseOrderStatus? Status { get; set; }
        public string OrderNumber { get; set; }
        public string SupplierCompanyName { get; set; }
        public string CustomerName { get; set; }
        public DateTime DeliveryDate { get; set; }
        public string Comment { get; set; }

        public override string ToString()
        {
            // DeliveryDate.ToString() uses the current culture, so the text differs between
            // machines.
            return OrderNumber + " (" + DeliveryDate.ToString() + ")";
        }

        public static PurchaseOrderStatus? ConvertStatus(int value)
        {
            // Returns null for any int that EnumHelper does not accept as a PurchaseOrderStatus
            // member.
            if (EnumHelper.IsValidMember<PurchaseOrderStatus>(value))
                return (PurchaseOrderStatus)value;
            return null;
        }

        public static int ConvertStatus(PurchaseOrderStatus? value)
        {
            if (value.HasValue)
                return (int)value.Value;
            return -1;
        }
    }

    public class PurchaseOrderListItem : PurchaseOrderBase
    {
        public int? SupplierId { get; set; }
        public Guid? CustomerId { get; set; }
    }
}
