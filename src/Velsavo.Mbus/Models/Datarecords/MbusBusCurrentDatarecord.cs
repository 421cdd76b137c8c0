/*
 * Reads a two-byte bus current record. After the base copies the bytes, the same two bytes are
 * read again as a signed value and scaled by 0.01, so a raw -250 becomes -2.5. ToString appends mA
 * to that number.
 */
using System;
using Velsavo.Helpers;

namespace Velsavo.Mbus.Models.Datarecords
{
	public class MbusBusCurrentDatarecord : AbstractMbus16BitIntegerDatarecord
	{
		public static Dib.DataCodingType DIB_DATA_CODING = Dib.DataCodingType.Integer16bit;

		public static byte[] VIB_BYTES = { (byte)MbusVifType.EXT_FD, (byte)VifExtendedFdTypeEnum.CURRENT };

		public Double Current { get; private set; }

		internal override int ProcessData(byte[] dataBytes, int offset)
		{
			int length = base.ProcessData(dataBytes, offset);

			// The base always fills two bytes, so this check only guards the conversion below.
			if (Bytes == null || Bytes.Length != 2)
			{
				throw new Exception("Cannot convert MBUS-datarecord into current; missing data");
			}
			// calculate current  

			Current = ByteHelper.BytesToSignedShort(Bytes, 0) * 0.01;

			return length;
		}

		public override String ToString()
		{
			return $"{Current}mA";
		}
	}
}
