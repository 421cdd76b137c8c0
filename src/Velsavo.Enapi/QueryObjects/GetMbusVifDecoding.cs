/*
 * Splits a 16-bit VIF value into its MbusVifType and value bits: the first type found whose code
 * exactly matches the bits outside that type's value mask wins.
 */
using System;
using Velsavo.Mbus.Models;

namespace Velsavo.Enapi.QueryObjects
{
  internal partial class GetMbusVif
  {
    /***********************************************************************************************************************************************************************
     * MBUS VIF DECODING
     ***********************************************************************************************************************************************************************/
    protected void DecodeTypeAndValue(ushort shortValue, out MbusVifType vifType, out byte vifValue)
    {
      // Enum.GetValues yields the types in ascending order of their codes, so where two types
      // could match, the one with the lower code is taken.
      foreach (MbusVifType type in Enum.GetValues(typeof(MbusVifType)))
      {
        ushort valueMask = MbusVif.GetValueMask(type);
        if ((shortValue & ~valueMask) == (ushort)type)
        {
          vifType = type;
          vifValue = (byte)(shortValue & valueMask);
          return;
        }
      }
      // A value that matches no type throws instead of falling back to a default type.
      throw new Exception(Resources.Enapi.InvalidVifValueForType);
    }
  }
}
