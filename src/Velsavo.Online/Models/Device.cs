/*
 * Gives devices a way to be copied: the copy constructor and Clone both delegate to Set, which
 * copies every listed property from another device. Scalars and strings are assigned directly. The
 * byte arrays are shared by reference. Test results, config settings and allocated addresses are
 * cloned element by element into new arrays.
 */
using System;
using System.Linq;

namespace Velsavo.Online.Models
{
    public class Device : DeviceBase, ICloneable
    {
        public Device()
        {
        }

        public Device(Device basedOnDevice)
        {
            // A null source leaves every property at its default.
            if (basedOnDevice != null)
                Set(basedOnDevice);
        }

        public object Clone()
        {
            Device copy = new Device();
            copy.Set(this);
            return copy;
        }

        /// <summary>
        /// Id is not among the copied members, so a Clone result keeps Id 0.
        /// </summary>
        public virtual void Set(Device device)
        {
            Status = device.Status;
            OperatorName = device.OperatorName;
            SerialNumber = device.SerialNumber;
            ManufacturerCode = device.ManufacturerCode;
            DeviceType = device.DeviceType;
            Version = device.Version;
            ManufacturingDate = device.ManufacturingDate;
            ArticleId = device.ArticleId;
            FirmwareId = device.FirmwareId;
            PurchaseOrderId = device.PurchaseOrderId;
            PurchaseOrderLineId = device.PurchaseOrderLineId;
            SupplierId = device.SupplierId;
            ArticleNumber = device.ArticleNumber;
            // Arrays are reference types, so the copy and the source share the same PacketBytes
            // and EncryptionKey instances.
            PacketBytes = device.PacketBytes;
            EncryptionKey = device.EncryptionKey;
            TestResults = device.TestResults?.Select(x => x.Clone() as DeviceTestResult).ToArray();
            ConfigSettings = device.ConfigSettings?.Select(x => x.Clone() as ConfigurationTemplateSetting).ToArray();
            // A source with null addresses yields null here, and the AllocatedAddresses setter
            // turns that into an empty list, not null.
            AllocatedAddresses = device.AllocatedAddresses?.Select(x => x.Clone() as AllocatedAddress).ToArray();
        }
    }
}
