/*
 * Raised when an operation for a command fails, with an optional message.
 */
namespace Velsavo.Enapi.Exceptions
{
	public class EnapiOperationFailedException : AbstractEnapiCommandException
	{
		public EnapiOperationFailedException(Models.EnapiCommand command, string message = null) : base(command, message)
		{
		}
	}
}
