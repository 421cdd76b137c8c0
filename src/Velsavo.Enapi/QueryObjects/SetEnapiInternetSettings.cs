/*
 * Sends APN and NTP as trimmed UTF-8 strings, each ended by a NUL, which is the layout
 * GetEnapiInternetSettings splits.
 */
using Velsavo.Enapi.Models;
using System;
using System.IO;
using System.Text;

namespace Velsavo.Enapi.QueryObjects
{
    internal class SetEnapiInternetSettings : GetEnapiInternetSettings
    {
        internal SetEnapiInternetSettings(string apn, string ntp)
        {
            APN = apn;
            NTP = ntp;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // For example, " ab " and "c" become "ab\0c\0", which is five bytes.
            var data = APN.Trim() + '\0' + NTP.Trim() + '\0';
            var dataBytes = Encoding.UTF8.GetBytes(data);

            // The length counts encoded bytes, so a non-ASCII character adds more than one.
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_INTERNET_SETTINGS, Convert.ToUInt32(dataBytes.Length)));
            request.Write(dataBytes, 0, dataBytes.Length);

            return request.ToArray();
        }
    }
}
