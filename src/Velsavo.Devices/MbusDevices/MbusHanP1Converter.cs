/*
 * Models a HAN P1 converter and passes it when the caller reports at least one OBIS data record.
 * The software version is recorded but not checked.
 */
using Velsavo.Mbus.Models;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusHanP1Converter : MbusDeviceBase
    {
        public ushort SoftwareVersion
        {
            get;
            set;
        }
        public int NbrOfObisDatarecords
        {
            get;
            set;
        }

        public MbusHanP1Converter(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        public override bool Validate()
        {
            AddTestResult("Software version", SoftwareVersion);
            AddTestResult("Nbr of OBIS data records", NbrOfObisDatarecords);

            // Because the count is a signed int, zero and any negative number both fail.
            if (NbrOfObisDatarecords < 1)
            {
                AddLog("No OBIS data records found. Expected at least one.");
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
