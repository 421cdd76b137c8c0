/*
 * Models purchase order payloads: a list response under "purchaseOrders" with summary items and a
 * details response under "purchaseOrder" with order lines and the supplier. Both item types share
 * PurchaseOrderDtoBase. List items add only supplier and customer ids, while details nest
 * PurchaseOrderLineDto entries, each carrying its devices as full DeviceDtoBase records.
 */
using System.Collections.Generic;

namespace Velsavo.Online.Dtos
{
    using Newtonsoft.Json;

    // LIST ALL PURCHASE ORDERS

    public class PurchaseOrdersListResponseDto
    {
        [JsonProperty("purchaseOrders")]
        public List<PurchaseOrderListItemDto> PurchaseOrders { get; set; }
    }

    // GET PURCHASE ORDER

    public class PurchaseOrderDetailsResponseDto
    {
        [JsonProperty("purchaseOrder")]
        public PurchaseOrderDetailsDto PurchaseOrder { get; set; }
    }

    // PURCHASE ORDER DTOS

    public class PurchaseOrderDtoBase : CommonIdentifiableObjectDto
    {
        [JsonProperty("status")]
        public int Status { get; set; }

        /// <summary>
        /// The JSON key is "velsavoOrderNumber" while the property is OrderNumber.
        /// </summary>
        [JsonProperty("velsavoOrderNumber")]
        public string OrderNumber { get; set; }

        [JsonProperty("supplierCompanyName")]
        public string SupplierCompanyName { get; set; }

        [JsonProperty("customerName")]
        public string CustomerName { get; set; }

        /// <summary>
        /// Dates are raw strings and are not parsed here.
        /// </summary>
        [JsonProperty("deliveryDate")]
        public string DeliveryDate { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }
    }

    public class PurchaseOrderListItemDto : PurchaseOrderDtoBase
    {
        /// <summary>
        /// SupplierId is a nullable int while CustomerId is a string, so the two ids use different
        /// JSON types.
        /// </summary>
        [JsonProperty("supplierId")]
        public int? SupplierId { get; set; }

        [JsonProperty("customerId")]
        public string CustomerId { get; set; }
    }

    public class PurchaseOrderDetailsDto : PurchaseOrderDtoBase
    {
        [JsonProperty("orderLines")]
        public List<PurchaseOrderLineDto> OrderLines { get; set; }

        [JsonProperty("supplier")]
        public SupplierDto Supplier { get; set; }
    }

    public class PurchaseOrderLineDto : CommonIdentifiableObjectDto
    {
        /// <summary>
        /// Plain int, so a missing "quantity" reads as 0.
        /// </summary>
        [JsonProperty("quantity")]
        public int Quantity { get; set; }

        [JsonProperty("deliveryDate")]
        public string DeliveryDate { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        [JsonProperty("articleId")]
        public int? ArticleId { get; set; }

        [JsonProperty("hardwareId")]
        public int? HardwareId { get; set; }

        [JsonProperty("firmwareId")]
        public int? FirmwareId { get; set; }

        [JsonProperty("articleNumber")]
        public string ArticleNumber { get; set; }

        /// <summary>
        /// Devices reuse every DeviceDtoBase field, so changing that base also changes the shape of
        /// this nested list.
        /// </summary>
        [JsonProperty("devices")]
        public List<PurchaseOrderLineDeviceDto> Devices { get; set; }
    }

    public class PurchaseOrderLineDeviceDto : DeviceDtoBase
    {
    }
}
