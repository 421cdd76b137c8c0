/*
 * Sends Tls, then Authmode and SNI only when they are given, so the data is one to three bytes
 * long. That length goes into the command header.
 */
using Velsavo.Enapi.Models;
using System;
using System.IO;

namespace Velsavo.Enapi.QueryObjects
{
    internal class SetEnapiInternetSecurity : GetEnapiInternetSecurity
    {
        internal SetEnapiInternetSecurity(EnapiTls tls, Nullable<EnapiAuthmode> authmode = null, Nullable<bool> sni = null)
        {
            Tls = tls;
            Authmode = authmode;
            SNI = sni;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var data = new MemoryStream();
            data.WriteByte((byte)Tls);

            if (Authmode != null)
            {
                data.WriteByte((byte)Authmode);
            }

            // The parent's parser reads a second byte as Authmode, so an SNI given without
            // Authmode sits where Authmode is read back.
            if (SNI != null)
            {
                // true is sent as 1 and false as 0.
                data.WriteByte((byte)((bool)SNI ? 1 : 0));
            }

            var dataBytes = data.ToArray();
            int totalDataLength = dataBytes.Length;

            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_INTERNET_SECURITY, Convert.ToUInt32(totalDataLength)));
            request.Write(dataBytes, 0, totalDataLength);

            return request.ToArray();
        }
    }
}
