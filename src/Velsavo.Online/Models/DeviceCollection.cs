/*
 * Extends a plain list of devices with lookups by status and by address. The filters build new
 * collections from the matching devices and return null instead of an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velsavo.Online.Models
{
    public class DeviceCollection : List<Device>
    {
        public DeviceCollection() : base()
        {
        }

        public DeviceCollection(List<Device> collection) : base(collection)
        {
        }

        public bool HasDeviceStatus(DeviceStatus status)
        {
            return this.Any(d => d.Status == status);
        }

        public Device FirstOrDefault(DeviceStatus status)
        {
            // The lambda cannot convert to DeviceStatus, so this call resolves to the LINQ
            // FirstOrDefault and does not call itself.
            return this.FirstOrDefault(d => d.Status == status);
        }

        public Device FirstOrDefault(AddressType addressType, string address)
        {
            // Addresses are compared ignoring case. Devices without an address of that type give
            // null, which never equals a value.
            return this.FirstOrDefault(d => address.Equals(d.GetAddress(addressType), StringComparison.OrdinalIgnoreCase));
        }

        public DeviceCollection FilterByDeviceStatus(DeviceStatus status)
        {
            var devices = this.Where(d => d.Status == status).ToList();
            if (devices.Count > 0)
                return new DeviceCollection(devices);
            // No match gives null, not an empty collection, so callers must check for null.
            return null;
        }

        public DeviceCollection FilterByAnyDeviceStatus(DeviceStatus[] statuses)
        {
            // A device with a null Status matches no entry of the array.
            var devices = this.Where(d => statuses.Any(s => s == d.Status)).ToList();
            if (devices.Count > 0)
                return new DeviceCollection(devices);
            return null;
        }
    }
}
