/*
 * Raised when a command fails validation; the command and an optional message, null by default, go
 * to the base.
 */
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.Exceptions
{
	public class EnapiCommandValidationFailedException : AbstractEnapiCommandException
	{
		public EnapiCommandValidationFailedException(EnapiCommand command, string message = null) : base(command, message)
		{
		}
	}
}
