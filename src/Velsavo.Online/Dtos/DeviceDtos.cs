/*
 * Defines the JSON payloads for device endpoints: thin response wrappers that hold one device or a
 * list of devices under a single key, the shared DeviceDtoBase record they carry, and request
 * bodies for provisioning and test results. PurchaseOrderLineDeviceDto also derives from
 * DeviceDtoBase, so a field added there changes both device and purchase-order payloads. Nullable
 * ints keep an absent or null key distinct from 0; plain ints do not.
 */
using System;
using System.Collections.Generic;

namespace Velsavo.Online.Dtos
{
    using Newtonsoft.Json;

    // DEVICES LIST

    public class DevicesListResponseDto
    {
        /// <summary>
        /// Expects a body of the form {"devices": [...]}; a missing key leaves the list null.
        /// </summary>
        [JsonProperty("devices")]
        public List<DeviceDto> Devices { get; set; }
    }

    // DEVICES DETAILS

    public class DeviceDetailsResponseDto
    {
        /// <summary>
        /// The details, provision and submit responses share this {"device": {...}} shape but
        /// remain separate types.
        /// </summary>
        [JsonProperty("device")]
        public DeviceDto Device { get; set; }
    }

    // DEVICES PROVISION

    public class DevicesProvisionResponseDto
    {
        [JsonProperty("device")]
        public DeviceDto Device { get; set; }
    }

    // SUBMIT DEVICE TEST RESULT

    public class DevicesSubmitResponseDto
    {
        [JsonProperty("device")]
        public DeviceDto Device { get; set; }
    }

    // DEVICES HISTORY

    public class DevicesHistoryResponseDto
    {
        [JsonProperty("devices")]
        public List<DeviceDto> Devices { get; set; }
    }

    // DEVICE DTOs

    public class DeviceDtoBase : CommonIdentifiableObjectDto
    {
        /// <summary>
        /// Plain int, so an absent "status" reads as 0.
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("creationDate")]
        public string CreationDate { get; set; }

        [JsonProperty("articleNumber")]
        public string ArticleNumber { get; set; }

        [JsonProperty("supplierCompanyName")]
        public string SupplierCompanyName { get; set; }

        [JsonProperty("purchaseOrderVelsavoOrderNumber")]
        public string PurchaseOrderVelsavoOrderNumber { get; set; }

        /// <summary>
        /// Note the all-lowercase key "encryptionkey", unlike the camelCase keys around it.
        /// </summary>
        [JsonProperty("encryptionkey")]
        public string EncryptionKey { get; set; }

        [JsonProperty("operatorName")]
        public string OperatorName { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("manufacturingDate")]
        public string ManufacturingDate { get; set; }

        [JsonProperty("manufacturerCode")]
        public string ManufacturerCode { get; set; }

        [JsonProperty("testStatus")]
        public string TestStatus { get; set; }

        [JsonProperty("configuration")]
        public string Configuration { get; set; }

        [JsonProperty("packet")]
        public string Packet { get; set; }

        /// <summary>
        /// Nullable, so a null or missing key stays null instead of becoming 0; the same holds for
        /// the id fields below.
        /// </summary>
        [JsonProperty("deviceType")]
        public int? DeviceType { get; set; }

        [JsonProperty("version")]
        public int? Version { get; set; }

        [JsonProperty("articleId")]
        public int? ArticleId { get; set; }

        [JsonProperty("firmwareId")]
        public int? FirmwareId { get; set; }

        [JsonProperty("supplierId")]
        public int? SupplierId { get; set; }

        [JsonProperty("purchaseOrderId")]
        public int? PurchaseOrderId { get; set; }

        [JsonProperty("purchaseOrderLineId")]
        public int? PurchaseOrderLineId { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// An array rather than a List; it stays null when the key is absent.
        /// </summary>
        [JsonProperty("allocatedAddresses")]
        public AllocatedAddressDto[] AllocatedAddresses { get; set; }
    }

    /// <summary>
    /// Adds nothing to DeviceDtoBase; the device response wrappers above carry this type.
    /// </summary>
    public class DeviceDto : DeviceDtoBase
    {
    }

    /// <summary>
    /// Request body for provisioning: article, purchase order, order line and supplier ids plus an
    /// operator name. Under Newtonsoft's default null handling, unset ids serialize as JSON null.
    /// </summary>
    public class DeviceProvisionDto
    {

        #region Properties

        [JsonProperty("articleId")]
        public int? ArticleId { get; set; }

        [JsonProperty("purchaseOrderId")]
        public int? PurchaseOrderId { get; set; }

        [JsonProperty("purchaseOrderLineId")]
        public int? PurchaseOrderLineId { get; set; }

        [JsonProperty("supplierId")]
        public int? SupplierId { get; set; }

        [JsonProperty("operatorName")]
        public string OperatorName { get; set; }

        #endregion

    }

    /// <summary>
    /// Extends the provisioning body with proposed addresses, so it serializes every
    /// DeviceProvisionDto key plus "proposedAddresses".
    /// </summary>
    public class DeviceManualProvisionDto : DeviceProvisionDto
    {
        #region Properties

        [JsonProperty("proposedAddresses")]
        public DeviceProposedAddressDto[] ProposedAddresses { get; set; }

        #endregion
    }

    public class DeviceProposedAddressDto
    {
        #region Properties

        [JsonProperty("addressType")]
        public int AddressType { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        #endregion
    }

    /// <summary>
    /// Body for submitting a test result; all three fields are strings, so a numeric reading
    /// travels as text with its unit kept separately.
    /// </summary>
    public class DeviceTestResultDto
    {
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }
    }
}
