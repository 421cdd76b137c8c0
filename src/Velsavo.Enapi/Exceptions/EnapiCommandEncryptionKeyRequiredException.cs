/*
 * Command exception whose message formats the encryption-key resource text with the command as
 * second argument and empty strings around it.
 */
using Velsavo.Enapi.Models;
using Res = Velsavo.Enapi.Resources.Enapi;

namespace Velsavo.Enapi.Exceptions
{
	public class EnapiCommandEncryptionKeyRequiredException : AbstractEnapiCommandException
	{
		public EnapiCommandEncryptionKeyRequiredException(EnapiCommand command) : base(command, string.Format(Res.EncryptionKeyRequiredException, "", command, ""))
		{
		}
	}
}
