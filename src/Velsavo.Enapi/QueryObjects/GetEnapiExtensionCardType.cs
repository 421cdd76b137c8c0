/*
 * Reads which extension card the device reports and rejects any byte that is not a defined
 * EnapiExtensionCardType member, so no unknown value is stored.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using System;

namespace Velsavo.Enapi.QueryObjects
{
    internal class GetEnapiExtensionCardType : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_GET_EXTENSIONCARD_TYPE));

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            // One data byte is expected at dataIndex.
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_GET_EXTENSIONCARD_TYPE), out dataIndex, 1);

            var value = dataBytes[dataIndex];

            // Without this check the cast below would accept any byte, including values with no
            // named member. Here such values raise an exception that shows the value in decimal.
            if (!EnumHelper.IsValidMember<EnapiExtensionCardType>(value))
            {
                throw new Exception(String.Format("Invalid extension card value {0}!", value));
            }

            ExtensionCardType = (EnapiExtensionCardType)value;

            return dataTotalLength;
        }

        public EnapiExtensionCardType ExtensionCardType { get; protected set; }
    }
}
