using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using System;

namespace Velsavo.Enapi.QueryObjects
{
    internal class GetEnapiInternetSecurity : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_INTERNET_SECURITY));

            return request.ToArray();
        }

        // The data part of the response holds Tls, optionally followed by Authmode and Sni.
        //  eg:
        //      When the data part of the response is 1 byte long, just Tls exists;
        //      when it is 2 bytes long, Tls and Authmode exist;
        //      when it is 3 bytes long, Tls and Authmode and Sni all exist.
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            uint dataTotalLength;
            // This overload also returns the payload length. The optional Authmode and Sni fields
            // are detected from that length.
            var responseLength = ValidateResponseData(dataBytes, dataBytesOffset,
                                                           EnapiCommand.Create(EnapiBaseCommand.ENAPI_INTERNET_SECURITY),
                                                           out dataIndex, out dataTotalLength, 1);

            // Tls is the one mandatory byte and is checked for membership before the cast.
            var value = dataBytes[dataIndex];
            if (!EnumHelper.IsValidMember<EnapiTls>(value))
            {
                throw new Exception(String.Format("Invalid TLS value {0}!", value));
            }
            Tls = (EnapiTls)value;

            // Manage Authmode.
            Authmode = null;
            // Authmode stays null for a one-byte payload. When present, it is validated just like
            // Tls.
            if (dataTotalLength > 1)
            {
                var dataAuthmode = dataBytes[dataIndex + 1];
                if (!EnumHelper.IsValidMember<EnapiAuthmode>(dataAuthmode))
                {
                    throw new Exception(String.Format("Invalid Authmode value {0}!", dataAuthmode));
                }

                Authmode = (EnapiAuthmode)dataAuthmode;
            }

            // Manage Sni.
            SNI = null;
            // Sni stays null unless the payload has at least three bytes.
            if (dataTotalLength > 2)
            {
                var dataSni = dataBytes[dataIndex + 2];

                // Only exactly 1 counts as true. Any other byte, 2 included, gives false.
                SNI = (dataSni == 1);
            }

            return responseLength;
        }

        public EnapiTls Tls { get; protected set; }

        public Nullable<EnapiAuthmode> Authmode { get; protected set; }

        public Nullable<bool> SNI { get; protected set; }
    }
}
