/*
 * Extends the order header with its lines and supplier.
 */
using System.Collections.Generic;

namespace Velsavo.Online.Models
{
    public class PurchaseOrder : PurchaseOrderBase
    {
        public List<PurchaseOrderLine> Lines { get; set; }
        public Supplier Supplier { get; set; }
    }
}
