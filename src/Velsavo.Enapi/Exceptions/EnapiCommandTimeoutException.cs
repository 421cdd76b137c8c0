/*
 * Raised when a command's response is not received in time; the message fills the command into a
 * resource format string.
 */
namespace Velsavo.Enapi.Exceptions
{
	public class EnapiCommandTimeoutException : AbstractEnapiCommandException
	{
		public EnapiCommandTimeoutException(Models.EnapiCommand command) : base(command, string.Format(Resources.Enapi.TimeoutWaitingForQueryResponse, command))
		{
		}
	}
}
