using System;
using System.IO;
using System.Text;
namespace Velsavo.Enapi.QueryObjects
{
    using Velsavo.Enapi.Models;
    using Velsavo.Enapi.Resources;

    #region GetEnapiModemCommParam class
    /// <summary>
    /// Read ModemCommParam command query object.
    /// </summary>
    internal class GetEnapiModemCommParam : AbstractEnapiQueryObject
    {
        #region PUBLIC METHODS & FIELDS
        /// <summary>
        /// Param result.
        /// </summary>
        public String Param { get; protected set; } = null;
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            return base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODEM_COMM_PARAM, 0)).ToArray();
        }
        /// <summary>
        /// Process command response from supplied data.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <param name="dataBytes">Data byte array which contains command response.</param>
        /// <param name="dataBytesOffset">Byte offset to start reading command response from.</param>
        /// <returns>Length in bytes of processed command response data.</returns>
        internal override UInt32 ProcessResponse(EnapiVersion version, byte[] dataBytes, UInt32 dataBytesOffset)
        {
            UInt32 payloadOffset;
            UInt32 result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODEM_COMM_PARAM, 0), out payloadOffset);

            // The text runs from payloadOffset to the end of the validated response
            // (dataBytesOffset + result) and is split at the first NUL only. Example: "abc\0"
            // gives ["abc", ""], so Param is "abc". Bytes after the first NUL are ignored.
            String[] stringElements = Encoding.UTF8.GetString(dataBytes, Convert.ToInt32(payloadOffset), Convert.ToInt32((dataBytesOffset + result) - payloadOffset)).Split(new char[] { '\0' }, 2);
            // A payload without any NUL yields a single element and is rejected as missing or
            // invalid data.
            if ((stringElements != null) && (stringElements.Length == 2))
            {
                this.Param = stringElements[0];
            }
            else
            {
                throw new Exception(Enapi.MissingOrInvalidResponseData);
            }

            return result;
        }
        #endregion
    }
    #endregion
    #region SetEnapiModemCommParam class
    /// <summary>
    /// Write ModemCommParam command query object.
    /// </summary>
    internal class SetEnapiModemCommParam : GetEnapiModemCommParam
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="param">Param</param>
        internal SetEnapiModemCommParam(String param)
        {
            this.Param = param;
        }
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The value is trimmed and NUL-terminated so the reader's split finds the terminator.
            // A null Param throws here.
            String trimmedParam = this.Param.Trim() + "\0";

            byte[] paramBytes = Encoding.UTF8.GetBytes(trimmedParam);

            // The payload length is the UTF-8 byte count including the terminator, which can
            // exceed the character count. Example: "é" plus NUL is 3 bytes.
            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MODEM_COMM_PARAM, Convert.ToUInt32(paramBytes.Length)));
            request.Write(paramBytes, 0, paramBytes.Length);

            return request.ToArray();
        }
        #endregion
    }
    #endregion

    #region GetEnapiModemCommSettings class
    /// <summary>
    /// Read ModemCommSettings command query object.
    /// </summary>
    internal class GetEnapiModemCommSettings : AbstractEnapiQueryObject
    {
        #region PUBLIC METHODS & FIELDS
        /// <summary>
        /// Host result.
        /// </summary>
        public String Host { get; protected set; } = null;
        /// <summary>
        /// Port result.
        /// </summary>
        public String Port { get; protected set; } = null;
        /// <summary>
        /// User result.
        /// </summary>
        public String User { get; protected set; } = null;
        /// <summary>
        /// Password result.
        /// </summary>
        public String Password { get; protected set; } = null;
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            return base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODEM_COMM_SETTINGS, 0)).ToArray();
        }
        /// <summary>
        /// Process command response from supplied data.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <param name="dataBytes">Data byte array which contains command response.</param>
        /// <param name="dataBytesOffset">Byte offset to start reading command response from.</param>
        /// <returns>Length in bytes of processed command response data.</returns>
        internal override UInt32 ProcessResponse(EnapiVersion version, byte[] dataBytes, UInt32 dataBytesOffset)
        {
            UInt32 payloadOffset;
            UInt32 result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODEM_COMM_SETTINGS, 0), out payloadOffset);

            // Four NUL-terminated fields are expected, in the order host, port, user, password.
            // With a limit of five, the fifth element takes whatever follows the fourth NUL (empty
            // when well formed), so fewer than four terminators fails the length check. Example:
            // "h\0p\0u\0w\0" gives ["h", "p", "u", "w", ""].
            String[] stringElements = Encoding.UTF8.GetString(dataBytes, Convert.ToInt32(payloadOffset), Convert.ToInt32((dataBytesOffset + result) - payloadOffset)).Split(new char[] { '\0' }, 5);
            if ((stringElements != null) && (stringElements.Length == 5))
            {
                this.Host = stringElements[0];
                this.Port = stringElements[1];
                this.User = stringElements[2];
                this.Password = stringElements[3];
            }
            else
            {
                throw new Exception(Enapi.MissingOrInvalidModemCommSettingsResponseData);
            }

            return result;
        }
        #endregion
    }
    #endregion
    #region SetEnapiModemCommSettings class
    /// <summary>
    /// Write ModemCommSettings command query object.
    /// </summary>
    internal class SetEnapiModemCommSettings : GetEnapiModemCommSettings
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        internal SetEnapiModemCommSettings(String host, String port, String user, String password)
        {
            this.Host = host;
            this.Port = port;
            this.User = user;
            this.Password = password;
        }
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            if (String.IsNullOrWhiteSpace(this.Host) == false)
            {
                String separator = "://";
                Int32 separatorIndex = this.Host.IndexOf(separator);
                if (separatorIndex != -1)
                {
                    this.Host = this.Host.Substring(separatorIndex + (separator.Length));
                }
                this.Host = this.Host.TrimEnd(new char[] { '/' });
            }
            // Null or whitespace-only fields become empty strings. Each still produces an empty
            // NUL-terminated field, which keeps the four-field layout.
            if (String.IsNullOrWhiteSpace(this.Host)) { this.Host = String.Empty; };
            if (String.IsNullOrWhiteSpace(this.Port)) { this.Port = String.Empty; };
            if (String.IsNullOrWhiteSpace(this.User)) { this.User = String.Empty; };
            if (String.IsNullOrWhiteSpace(this.Password)) { this.Password = String.Empty; };

            // With a null version, svn is null and the lifted comparison is false. The
            // 32-character limit therefore applies only to a known Svn below 123, and Length
            // counts characters of the untrimmed password.
            Int32? svn = version?.Svn;
            if (svn < 123 && this.Password.Length > 32)
            {
                throw new Exception("Password exceed 32 byte limit!");
            }

            // Each field is trimmed and NUL-terminated, matching the four-field split in the
            // reader.
            String combinedSettings = this.Host.Trim() + '\0' + this.Port.Trim() + '\0' + this.User.Trim() + '\0' + this.Password.Trim() + '\0';
            // The 99-byte limit applies to the UTF-8 byte count, including the four terminators.
            // Example: 95 bytes of field content plus 4 NULs is exactly 99 and is accepted.
            if (Encoding.UTF8.GetByteCount(combinedSettings) > 99)
            {
                throw new Exception("Combined settings exceed 99 bytes!");
            }

            byte[] settingsBytes = Encoding.UTF8.GetBytes(combinedSettings);

            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MODEM_COMM_SETTINGS, Convert.ToUInt32(settingsBytes.Length)));
            request.Write(settingsBytes, 0, settingsBytes.Length);

            return request.ToArray();
        }
        #endregion
    }
    #endregion
}
