/*
 * Shared base for the M-Bus device models. It copies identity data from the link header and the
 * transport status from the transport header, so each subclass only passes the headers through its
 * own constructor.
 */
using Velsavo.Mbus.Models;
using System;

namespace Velsavo.Devices.MbusDevices
{
    public abstract class MbusDeviceBase : ValidatableDeviceBase
    {
        public byte? Antenna
        {
            get;
            set;
        }

        public MbusTransportStatus TransportStatus
        {
            get;
            private set;
        }

        public Velsavo.Mbus.Models.Datarecords.MbusDatarecordCollection AllDataRecords
        {
            get;
            internal set;
        }

        public MbusDeviceBase(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
        {
            this.ManufacturerCode = linkHeader.ManufacturerCode;
            this.MbusId = linkHeader.IdentificationNumber;
            this.Version = linkHeader.Version;
            // Convert.ToByte throws if the header's device type does not fit in a byte, so
            // construction fails instead of truncating the value.
            this.DeviceType = Convert.ToByte(linkHeader.DeviceType);
            this.TransportStatus = transportHeader.Status;
        }
    }
}
