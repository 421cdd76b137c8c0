/*
 * Wraps the raw VIB bytes: the VIF first, then any extension bytes. It exposes the VIF, tests it
 * against the two extension markers, and can pull a length-prefixed text out of the bytes.
 */
using System;
using System.Text;
using Velsavo.Helpers;
using log4net;

namespace Velsavo.Mbus.Models.Datarecords
{
	public class Vib
	{
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Vib));

        public Vib(Byte[] bytes)
		{
			Bytes = bytes;
		}

		internal Byte[] Bytes { get; private set; }

		public override String ToString()
		{
			return ByteHelper.BytesToHexString(Bytes); 
		}

		internal Byte Vif
		{
			get
			{
				// A null or empty VIB reads as VIF 0.
				if (Bytes != null && Bytes.Length > 0)
				{
					return Bytes[0];
				}

				return 0;
			}
		}

		internal Boolean IsFirstExtension
		{
			get { return Vif == (byte)VifExtensionIndicatorEnum.FirstIS; }
		}

		internal Boolean IsSecondExtension
		{
			get { return Vif == (byte)VifExtensionIndicatorEnum.SecondIS; }
		}

		internal String GetAsciiString()
		{
			for (int i = 0; i < Bytes.Length; i++)
			{
				// Bit 7 is masked off before comparing, so the marker matches with or without its
				// extension bit.
				if (Convert.ToByte(Bytes[i] & 0x7F) == (byte) VifFbTypeEnum.ASCII)
				{
					try
					{
						// The byte after the marker is the text length, and the text follows it
						// stored last character first, so it is reversed and then decoded as
						// UTF-8.
						int lvar = Bytes[i + 1];
						byte[] asciiBytes = new byte[lvar];

						Array.Copy(Bytes, i+2, asciiBytes, 0, lvar);
						Array.Reverse(asciiBytes);

						return Encoding.UTF8.GetString(asciiBytes);
					}
					catch (Exception ex)
					{
						// A length running past the end throws inside the try, and the scan goes
						// on with the next byte.
						Logger.Warn("Failed getting/extracting ASCII string from VIB at index " + i, ex);
					}
				}
			}

			// Null means no marker led to a readable text.
			return null;
		}
	}
}
