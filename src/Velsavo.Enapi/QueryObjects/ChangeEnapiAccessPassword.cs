/*
 * Changes one of the device's numbered access passwords and checks the reply. GenerateRequest
 * converts both password strings to BCD bytes, requires four bytes for each, and sends the
 * password number followed by the old and new passwords. ProcessResponse requires a success byte,
 * the same password number, and an echoed password equal to NewPassword. ChangedPassword is filled
 * in before that last comparison, so it holds the echoed value even when the comparison throws.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using System;
using System.IO;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Request-Response object for Changing the Enapi Access Password.
    /// </summary>
    internal class ChangeEnapiAccessPassword : AbstractEnapiQueryObject
    {
        public string OldPassword { get; protected set; }
        public string NewPassword { get; protected set; }
        public byte PasswordNumber { get; protected set; }
        public string ChangedPassword { get; protected set; }

        public ChangeEnapiAccessPassword(string oldPassword, string newPassword, byte passwordNumber)
        {
            OldPassword = oldPassword;
            NewPassword = newPassword;
            PasswordNumber = passwordNumber;
            ChangedPassword = null;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            byte[] bcdOldPassword = null;
            byte[] bcdNewPassword = null;

            // Any conversion exception is dropped so that a failed conversion leaves its array
            // null and is reported below as a format error. If only the new password fails, the
            // old one is already converted and only the second check fires.
            try
            {
                bcdOldPassword = ByteHelper.BcdStringToBytes(OldPassword);
                bcdNewPassword = ByteHelper.BcdStringToBytes(NewPassword);
            }
            catch (Exception)
            {
            }

            if (bcdOldPassword == null)
            {
                throw new Exception(Resources.Enapi.InvalidPasswordFormat);
            }

            if (bcdNewPassword == null)
            {
                throw new Exception(Resources.Enapi.InvalidPasswordFormat);
            }

            // A string that converts but does not give exactly four bytes (eight BCD digits) is
            // reported as a length error, not a format error.
            if (bcdOldPassword.Length != 4)
            {
                throw new Exception(Resources.Enapi.InvalidPasswordLength);
            }

            if (bcdNewPassword.Length != 4)
            {
                throw new Exception(Resources.Enapi.InvalidPasswordLength);
            }

            // The payload is the number byte, then the old password, then the new password: nine
            // bytes once the checks above pass. That length goes into the header before the
            // payload is appended.
            var payloadMemoryStream = new MemoryStream();

            payloadMemoryStream.WriteByte(PasswordNumber);
            payloadMemoryStream.Write(bcdOldPassword, 0, bcdOldPassword.Length);
            payloadMemoryStream.Write(bcdNewPassword, 0, bcdNewPassword.Length);

            var payloadBytes = payloadMemoryStream.ToArray();
            int payloadBytesLength = payloadBytes.Length;

            var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiBaseCommand.ENAPI_SET_CHANGE_PASSWORD, Convert.ToUInt32(payloadBytesLength)
                ));

            requestMemoryStream.Write(payloadBytes, 0, payloadBytesLength);

            return requestMemoryStream.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            var headerResponseDataLength = ValidateResponseData(
                    dataBytes, dataBytesOffset,
                    EnapiCommand.Create(EnapiBaseCommand.ENAPI_CHANGE_PASSWORD), out uint headerIndexOfPayload, 6);

            // Any first payload byte other than 1 is reported as the old password having been
            // rejected.
            if (!(dataBytes[headerIndexOfPayload] == 1))
            {
                throw new Exception(string.Format(Resources.Enapi.IncorrectAccessPassword));

            }

            var passwordNumber = dataBytes[headerIndexOfPayload + 1];

            if (passwordNumber != PasswordNumber)
            {
                throw new Exception(string.Format(Resources.Enapi.ChangedAccessPasswordNumberMismatch, passwordNumber, PasswordNumber));
            }

            // The last four bytes of the six-byte payload, after the status and number bytes, hold
            // the password the device now stores.
            ChangedPassword = ByteHelper.BytesToBcdString(dataBytes, 4, headerIndexOfPayload + 2);

            if (!(NewPassword.Equals(ChangedPassword, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new Exception(string.Format(Resources.Enapi.ChangedAccessPasswordMismatch, ChangedPassword, NewPassword));
            }

            return headerResponseDataLength;
        }
    }
}
