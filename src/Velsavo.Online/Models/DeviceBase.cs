/*
 * Holds the shared device fields and manages the device's allocated addresses in a private list.
 * MbusId, MiotyId and MacAddress are typed shortcuts over GetAddress and SetAddress, which key
 * entries by AddressType. The list stays null until something is assigned or set. ToString falls
 * back from the serial number to the addresses. The static ConvertStatus pair maps between the
 * nullable DeviceStatus and an int that uses -1 for null.
 */
using Velsavo.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velsavo.Online.Models
{
    public abstract class DeviceBase : IdentifiableObject<DeviceBase>
    {
        public DeviceStatus? Status { get; set; }
        public string OperatorName { get; set; }
        public string SerialNumber { get; set; }
        public string ArticleNumber { get; set; }
        public string ManufacturerCode { get; set; }
        public byte? DeviceType { get; set; }
        public byte? Version { get; set; }
        public DateTime? ManufacturingDate { get; set; }
        public int? ArticleId { get; set; }
        public int? SupplierId { get; set; }
        public int? FirmwareId { get; set; }
        public int? PurchaseOrderId { get; set; }
        public int? PurchaseOrderLineId { get; set; }
        public byte[] PacketBytes { get; set; }
        public byte[] EncryptionKey { get; set; }
        public DeviceTestResult[] TestResults { get; set; }
        public ConfigurationTemplateSetting[] ConfigSettings { get; set; }

        /// <summary>
        /// Null means nothing has been assigned yet; after the setter runs, this is never null.
        /// </summary>
        private List<AllocatedAddress> _allocatedAddresses = null;

        public AllocatedAddress[] AllocatedAddresses
        {
            get 
            {
                // Returns a fresh array, so changing the returned array does not change the
                // device; it yields null until the list exists.
                return _allocatedAddresses?.ToArray();
            }
            set
            {
                // Null and empty input both give an empty list, so the getter afterwards returns
                // an empty array rather than null.
                if (value?.Count() > 0)
                    _allocatedAddresses = new List<AllocatedAddress>(value);
                else
                    _allocatedAddresses = new List<AllocatedAddress>();
            }
        }

        public string MbusId
        {
            get { return GetAddress(AddressType.MbusId); }
            set { SetAddress(AddressType.MbusId, value); }
        }

        public string MiotyId
        {
            get { return GetAddress(AddressType.MiotyId); }
            set { SetAddress(AddressType.MiotyId, value); }
        }

        public string MacAddress
        {
            get { return GetAddress(AddressType.MacAddress); }
            set { SetAddress(AddressType.MacAddress, value); }
        }

        public string GetAddress(AddressType type)
        {
            // Returns the Value of the first entry of that type, or null when there is no list or
            // no entry of that type.
            return _allocatedAddresses?.FirstOrDefault(a => a.AddressType == type)?.Value;
        }

        public void SetAddress(AddressType type, string value)
        {
            // Any previous entries of this type are removed first, so setting a value replaces it
            // rather than adding a second one.
            _allocatedAddresses?.RemoveAll(a => a.AddressType == type);

            // A null or whitespace value therefore only clears the type.
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (_allocatedAddresses == null)
                    _allocatedAddresses = new List<AllocatedAddress>();

                _allocatedAddresses.Add(new AllocatedAddress() { AddressType = type, Value = value });
            }
        }

        public bool HasAddress(AddressType type)
        {
            return _allocatedAddresses?.FirstOrDefault(a => a.AddressType == type) != null;
        }

        public override string ToString()
        {
            // Example: with no serial number and two addresses "A" and "B", the result is "A, B";
            // with no addresses it is an empty string.
            if (!string.IsNullOrEmpty(SerialNumber))
                return SerialNumber;

            string s = string.Empty;

            foreach (AllocatedAddress addr in _allocatedAddresses ?? new List<AllocatedAddress>())
            {
                if (s.Length > 0)
                    s += ", ";
                s += addr.ToString();
            }

            return s;
        }

        public static DeviceStatus? ConvertStatus(int value)
        {
            // Returns null for any int that EnumHelper does not accept as a DeviceStatus member.
            if (EnumHelper.IsValidMember<DeviceStatus>(value))
                return (DeviceStatus)value;
            return null;
        }

        public static int ConvertStatus(DeviceStatus? value)
        {
            if (value.HasValue)
                return (int)value.Value;
            // -1 stands for a missing status, the counterpart of the null returned above.
            return -1;
        }
    }
}
