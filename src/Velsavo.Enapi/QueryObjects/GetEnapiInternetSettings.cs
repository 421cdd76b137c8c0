/*
 * Reads the APN and NTP strings, which the device sends as UTF-8 text with a NUL byte between the
 * two. SetEnapiInternetSettings builds the same layout and reuses this parser.
 */
using Velsavo.Enapi.Models;
using System;
using System.Text;

namespace Velsavo.Enapi.QueryObjects
{
    internal class GetEnapiInternetSettings : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_INTERNET_SETTINGS));

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_INTERNET_SETTINGS), out dataIndex);

            // The length covers everything from dataIndex to the end of the response: offset 0,
            // total 20 and dataIndex 5 give 15 bytes. The split stops at the first NUL, so any
            // later NUL, such as one ending NTP, stays inside NTP.
            var splits = Encoding.UTF8.GetString(dataBytes, Convert.ToInt32(dataIndex), Convert.ToInt32(dataBytesOffset + dataTotalLength - dataIndex)).Split(new char[] { (char)0 }, 2);
            if (splits != null && splits.Length == 2)
            {
                APN = splits[0];
                NTP = splits[1];
            }
            else
            {
                // Text with no NUL yields only one piece and ends up here.
                throw new Exception(Resources.Enapi.MissingOrInvalidInternetSettingsResponseData);
            }

            return dataTotalLength;
        }

        public string APN { get; protected set; }

        public string NTP { get; protected set; }
    }
}
