/*
 * Raised when a response holds a byte the code does not handle; the byte is kept, and the base
 * gets a null message.
 */
using System.ComponentModel.Design;

namespace Velsavo.Enapi.Exceptions
{
	public class EnapiResponseByteNotSupportedException : AbstractEnapiCommandException
	{
		public byte UnsupportedByte { get; private set; }

		public EnapiResponseByteNotSupportedException(Models.EnapiCommand command, byte unsupportedByte) : base(command, null)
		{
			UnsupportedByte = unsupportedByte;
		}
	}
}
