/*
 * Models a communication controller and checks its reported status. Routing slot use, battery
 * voltage and SVN version are always recorded but never fail validation. The MQTT packet count,
 * IMEI and ICCID are checked only when the caller has supplied all three of them.
 */
using Velsavo.Mbus.Models;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusComController : MbusDeviceBase
    {
        public ushort SvnVersion
        {
            get;
            set;
        }
        public ushort NbrOfUsedRoutingSlots
        {
            get;
            set;
        }
        public ushort CurrentBatteryVoltage
        {
            get;
            set;
        }
        public uint? TotalNbrOfPacketsTransmittedOverMqtt
        {
            get;
            set;
        }
        public string Imei
        {
            get;
            set;
        }
        public string Iccid
        {
            get;
            set;
        }

        public MbusComController(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        public override bool Validate()
        {
            AddQuantityTestResult("Nbr of used routing slots", NbrOfUsedRoutingSlots);
            AddVoltageTestResult("Current battery voltage", CurrentBatteryVoltage);
            AddSvnVersionTestResult(SvnVersion);

            // If any of the three is null, this whole block is skipped and the device passes. An
            // empty IMEI or ICCID is not null, so it enters the block and then fails the
            // whitespace checks below.
            if (TotalNbrOfPacketsTransmittedOverMqtt.HasValue && Imei != null && Iccid != null)
            {
                AddQuantityTestResult("Packets transmitted over MQTT", TotalNbrOfPacketsTransmittedOverMqtt.Value);
                AddImeiTestResult(Imei);
                AddIccidTestResult(Iccid);
                
                // Each failure returns at once, so only the first problem is logged. The order is
                // IMEI, then ICCID, then a packet count of zero.
                if (string.IsNullOrWhiteSpace(Imei))
                {
                    AddLog("Missing IMEI. Modem error?");
                    return false;
                }
                if (string.IsNullOrWhiteSpace(Iccid))
                {
                    AddLog("Missing ICCID. SIM error?");
                    return false;
                }
                if (TotalNbrOfPacketsTransmittedOverMqtt.Value == 0)
                {
                    AddLog(string.Format("No packets transmitted via MQTT. Measured: {0}, expected: > 0", TotalNbrOfPacketsTransmittedOverMqtt.Value));
                    return false;
                }
            }

            return true;
        }
    }
}
