/*
 * Reads the device's identity with a payload-free request and decodes the eight-byte reply into an
 * EnapiDeviceId using the Mbus helpers.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using Velsavo.Mbus;
using Velsavo.Mbus.Models;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Returns the Enapi device's own identity.
    /// </summary>
    internal class GetEnapiDeviceId : AbstractEnapiQueryObject
    {
        /// <summary>
        /// The unique identification of the Enapi device.
        /// </summary>
        public EnapiDeviceId DeviceId { get; protected set; }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            return GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiBaseCommand.ENAPI_DEVICE_ID
                )).ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            // The payload holds the manufacturer code in bytes 0–1, the identification number in
            // bytes 2–5, the version in byte 6 and the device type in byte 7.
            var headerResponseDataLength = ValidateResponseData(
                dataBytes, dataBytesOffset, EnapiCommand.Create(
                    EnapiBaseCommand.ENAPI_DEVICE_ID, 0
                    ), out uint headerIndexOfPayload, 8
                );

            var deviceId = new EnapiDeviceId();

            deviceId.ManufacturerCode = MbusHelper.BytesToManufacturerCode(dataBytes, headerIndexOfPayload);
            deviceId.IdentificationNumber = MbusHelper.BytesToIdentificationNumber(dataBytes, headerIndexOfPayload + 2, 4);
            deviceId.Version = dataBytes[headerIndexOfPayload + 6];
            // The cast does not check the byte against MbusDeviceType's members, so an undefined
            // value is kept as a plain number.
            deviceId.DeviceType = (MbusDeviceType)dataBytes[headerIndexOfPayload + 7];

            // DeviceId is assigned only after every field has been decoded, so an exception from a
            // helper leaves the previous value in place.
            DeviceId = deviceId;

            return headerResponseDataLength;
        }
    }
}
