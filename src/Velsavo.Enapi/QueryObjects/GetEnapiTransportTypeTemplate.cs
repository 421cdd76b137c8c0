/*
 * Reads and writes the three transport-type template settings, MQTT, FTP and HTTP, at one byte
 * each. The get query sends an empty request and maps the three reply bytes in that fixed order.
 * The set query derives from it, sends the held values in the same order under the set command,
 * and inherits the get query's response parsing.
 */
using System.IO;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
  /***********************************************************************************************************************************************************************
   * QUERY: READ CONFIGURATION: TRANSPORTTYPE TEMPLATES
   ***********************************************************************************************************************************************************************/
  internal class GetEnapiTransportTypeTemplate : AbstractEnapiQueryObject
  {
    /// <summary>
    /// Filled by ProcessResponse on a get, or supplied to the set constructor before sending.
    /// </summary>
    public EnapiTransportTypeTemplates TransportTypeTemplates { get; protected set; }

    /***********************************************************************************************************************************************************************
     * GENERATE REQUEST
     ***********************************************************************************************************************************************************************/
    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_TRANSPORT_TYPE_TEMPLATE, 0)).ToArray();
    }

    /***********************************************************************************************************************************************************************
     * PROCESS RESPONSE
     ***********************************************************************************************************************************************************************/
    internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
    {
      var expectedResponseCommand = EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_TRANSPORT_TYPE_TEMPLATE, 0);
      uint commandBytesIndex;
      // 3 is passed as the length argument for the three template bytes read below.
      var responseLength = ValidateResponseData(dataBytes, dataBytesOffset, expectedResponseCommand, out commandBytesIndex, 3);

      // The byte order is MQTT, FTP, HTTP; each byte is cast to its enum as-is, so unknown values
      // are kept as numbers.
      TransportTypeTemplates = new EnapiTransportTypeTemplates
      {
        MqttTransportTypeTemplate = (EnapiMqttTransportTypeTemplate)dataBytes[commandBytesIndex],
        FtpTransportTypeTemplate = (EnapiFtpTransportTypeTemplate)dataBytes[commandBytesIndex + 1],
        HttpTransportTypeTemplate = (EnapiHttpTransportTypeTemplate)dataBytes[commandBytesIndex + 2]
      };

      return responseLength;
    }
  }

  /***********************************************************************************************************************************************************************
   * QUERY: CONFIGURE TRANMSPORTTYPE TEMPLATES
   ***********************************************************************************************************************************************************************/
  internal class SetEnapiTransportTypeTemplate : GetEnapiTransportTypeTemplate
  {
    /// <summary>
    /// The templates object must not be null, since GenerateRequest reads all three fields from it.
    /// </summary>
    internal SetEnapiTransportTypeTemplate(EnapiTransportTypeTemplates transportTypeTemplates)
    {
      // After sending, the inherited ProcessResponse validates the reply against the get command
      // and overwrites these values with the ones the device reports.
      TransportTypeTemplates = transportTypeTemplates;
    }

    /***********************************************************************************************************************************************************************
     * GENERATE REQUEST
     ***********************************************************************************************************************************************************************/
    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      // Three data bytes follow the header, in the same MQTT, FTP, HTTP order that the get reply
      // uses.
      var memoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_TRANSPORT_TYPE_TEMPLATE, 3));
      memoryStream.WriteByte((byte)TransportTypeTemplates.MqttTransportTypeTemplate);
      memoryStream.WriteByte((byte)TransportTypeTemplates.FtpTransportTypeTemplate);
      memoryStream.WriteByte((byte)TransportTypeTemplates.HttpTransportTypeTemplate);
      return memoryStream.ToArray();
    }
  }
}
