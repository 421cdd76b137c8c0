/*
 * Models a leakage sensor with two bit masks. Validate records both masks in hex and passes only
 * when both are zero.
 */
using Velsavo.Mbus.Models;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusLeakageSensor : MbusDeviceBase
    {
        public ushort DigitalInputMask
        {
            get;
            set;
        }
        public ushort ErrorMessageMask
        {
            get;
            set;
        }

        public MbusLeakageSensor(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        public bool HasDigitlInputErrors()
        {
            return (this.DigitalInputMask != 0);
        }

        public bool HasErrorMessage()
        {
            return (this.ErrorMessageMask != 0);
        }

        /// <summary>
        /// Any set bit in either mask fails the device. The digital input mask is tested first, so
        /// when both masks are nonzero only its message is logged.
        /// </summary>
        public override bool Validate()
        {
            AddHexTestResult("Digital input error", DigitalInputMask);
            AddHexTestResult("Error message", ErrorMessageMask);

            bool overallSuccess = false;

            if (HasDigitlInputErrors())
            {
                AddLog(string.Format("Digital input error detected. Digital input mask: 0x{0:X4}, expected: 0x0000", DigitalInputMask));
            }
            else if (HasErrorMessage())
            {
                AddLog(string.Format("Error message detected. Error message mask: 0x{0:X4}, expected: 0x0000", ErrorMessageMask));
            }
            else
            {
                overallSuccess = true;
            }

            return overallSuccess;
        }
    }
}
