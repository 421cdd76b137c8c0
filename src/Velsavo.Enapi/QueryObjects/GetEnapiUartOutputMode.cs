/*
 * Reads and sets the UART output mode as one enum byte. The get query sends an empty request and
 * casts the single reply byte to EnapiUartOutputMode. The set query derives from it, sends the
 * held mode under the set command, and reuses the inherited parsing, which expects the plain UART
 * output mode command.
 */
using System.IO;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
  /***********************************************************************************************************************************************************************
   * QUERY: READ CONFIGURATION: UART OUTPUT MODE
   ***********************************************************************************************************************************************************************/
  internal class GetEnapiUartOutputMode : AbstractEnapiQueryObject
  {
    /// <summary>
    /// The protected setter lets the set query preset the mode it sends; after a response, the
    /// property holds the device's mode.
    /// </summary>
    public EnapiUartOutputMode UartOutputMode { get; protected set; }

    /***********************************************************************************************************************************************************************
     * GENERATE REQUEST
     ***********************************************************************************************************************************************************************/
    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_UART_OUTPUT_MODE, 0)).ToArray();
    }

    /***********************************************************************************************************************************************************************
     * PROCESS RESPONSE
     ***********************************************************************************************************************************************************************/
    internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
    {
      var expectedResponseCommand = EnapiCommand.Create(EnapiBaseCommand.ENAPI_UART_OUTPUT_MODE, 0);
      uint commandBytesIndex;
      // 1 is passed as the length argument for the single mode byte.
      var responseLength = ValidateResponseData(dataBytes, dataBytesOffset, expectedResponseCommand, out commandBytesIndex, 1);
      // The cast accepts any byte, so a mode with no named member is kept as its raw number.
      UartOutputMode = (EnapiUartOutputMode)dataBytes[commandBytesIndex];
      return responseLength;
    }
  }

  internal class SetEnapiUartOutputMode : GetEnapiUartOutputMode
  {
    /// <summary>
    /// The mode given here is what GenerateRequest sends; the inherited ProcessResponse then
    /// replaces it with the mode in the reply.
    /// </summary>
    internal SetEnapiUartOutputMode(EnapiUartOutputMode uartOutputMode)
    {
      UartOutputMode = uartOutputMode;
    }

    /***********************************************************************************************************************************************************************
     * GENERATE REQUEST
     ***********************************************************************************************************************************************************************/
    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      var memoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_UART_OUTPUT_MODE, 1));
      // The cast keeps only the low byte of the enum's value.
      memoryStream.WriteByte((byte)UartOutputMode);
      return memoryStream.ToArray();
    }
  }
}
