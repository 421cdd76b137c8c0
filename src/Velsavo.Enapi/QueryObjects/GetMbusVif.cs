/*
 * Reads and sets the M-Bus VIF the device uses, held as a type plus a one-byte value. Reading
 * sends an empty request and takes two reply bytes. When the second byte is zero, the first is a
 * one-byte VIF; otherwise both form a 16-bit value that DecodeTypeAndValue splits into type and
 * value. SetMbusVif combines type and value with EncodeTypeAndValue and writes two bytes, and both
 * paths write each step to the console.
 */
using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using Velsavo.Mbus.Models;

namespace Velsavo.Enapi.QueryObjects
{
  /***********************************************************************************************************************************************************************
   * QUERY: READ CONFIGURATION: MBUS VIF
   ***********************************************************************************************************************************************************************/
  internal partial class GetMbusVif : AbstractEnapiQueryObject
  {
    public MbusVif Vif { get; protected set; }

    /***********************************************************************************************************************************************************************
     * MBUS VIF ENCODING
     ***********************************************************************************************************************************************************************/
    protected void EncodeTypeAndValue(MbusVifType vifType, byte vifValue,
      out ushort shortValue)
    {
      Console.Out.WriteLine("EncodeTypeAndValue TYPE " + vifType.ToString() + " and value: " + vifValue.ToString());
      ushort valueMask;
      // The enum value of the type is the starting bit pattern, and the value byte is later ORed
      // into it.
      shortValue = (ushort)vifType;

      valueMask = MbusVif.GetValueMask(vifType);

      // Any bit of the value outside the type's mask is rejected; for example, with a mask of 0x7F
      // a value of 0x80 fails, while 0x05 passes.
      if ((vifValue & ~valueMask) != 0)
      {
        throw new Exception(Resources.Enapi.InvalidVifValueForType);
      }
      shortValue = (ushort)(shortValue | vifValue );
    }

    /***********************************************************************************************************************************************************************
     * GENERATE REQUEST
     ***********************************************************************************************************************************************************************/
    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_VIF, 0)).ToArray();
    }

    /***********************************************************************************************************************************************************************
     * PROCESS RESPONSE
     ***********************************************************************************************************************************************************************/
    internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
    {

      var expectedResponseCommand = EnapiCommand.Create(EnapiBaseCommand.ENAPI_VIF, 0);
      uint commandBytesIndex;
      // 2 is passed as the length argument for the two VIF bytes.
      var responseLength = ValidateResponseData(dataBytes, dataBytesOffset, expectedResponseCommand, out commandBytesIndex, 2);

      // Parse response

      MbusVifType responsevifType;
      ushort responseVifShortValue;
      byte responseVifExtenstionType = dataBytes[commandBytesIndex + 1];
      // A zero second byte marks a one-byte VIF, so only the first byte is used.
      if (responseVifExtenstionType == 0)
      {
        Console.Out.WriteLine("No extension table");
        // Just a single byte VIF
        responseVifShortValue = dataBytes[commandBytesIndex];
      }
      else
      {
        // Otherwise both bytes are read as a ushort with ByteHelper's false flag, the same flag
        // SetMbusVif uses when it writes two bytes.
        Console.Out.WriteLine("Extension table identified: " + responseVifExtenstionType.ToString("X2"));
        // A two byte VIF
        responseVifShortValue = ByteHelper.BytesToUnsignedShort(dataBytes, commandBytesIndex, false);
      }


      // Decode it
      byte responsevifByte;
      // Splits the 16-bit pattern back into a type and a value byte, the reverse of
      // EncodeTypeAndValue.
      DecodeTypeAndValue(responseVifShortValue, out responsevifType, out responsevifByte);
      Console.Out.WriteLine("Found VIF type: " + responsevifType.ToString() + ", value: " + responsevifByte.ToString("X2"));
      Vif = new MbusVif() { Type = responsevifType, Value = responsevifByte };


      return responseLength;
    }
  }

  internal class SetMbusVif : GetMbusVif
  {
    /// <summary>
    /// The VIF given here is what GenerateRequest encodes; the inherited ProcessResponse then
    /// replaces it with the decoded reply.
    /// </summary>
    internal SetMbusVif(MbusVif vif)
    {
      Vif = vif;
    }

    internal override byte[] GenerateRequest(EnapiVersion version)
    {

      var memoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_VIF, 2));
      ushort shortToSend;
      EncodeTypeAndValue(Vif.Type, Vif.Value, out shortToSend);
      // Values above 0xFF need both bytes, written with the same false flag the reader uses.
      // Smaller values are sent as the byte followed by a zero, which the reader treats as a
      // one-byte VIF; for example, 0x13 goes out as 13 00.
      if(shortToSend > 0xff)
      {
        memoryStream.Write(ByteHelper.UnsignedShortToBytes(shortToSend, false), 0, 2);
      }
      else
      {
        memoryStream.WriteByte((byte)(shortToSend & 0xFF));
        memoryStream.WriteByte(0);
      }
      
      return memoryStream.ToArray();
    }
  }
}
