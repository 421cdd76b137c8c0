/*
 * Command exception that keeps the unsupported certificate type byte and uses the base default
 * message built from the command.
 */
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.Exceptions
{
	public class EnapiCertificateTypeNotSupportedException : AbstractEnapiCommandException
	{
		public byte CertificateType { get; private set; }

		public EnapiCertificateTypeNotSupportedException(EnapiCommand command, byte certificateType) : base(command)
		{
			CertificateType = certificateType;
		}
	}
}
