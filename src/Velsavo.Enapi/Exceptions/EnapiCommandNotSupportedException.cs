/*
 * Raised for an unsupported command; the command is filled into a resource format string to make
 * the message.
 */
namespace Velsavo.Enapi.Exceptions
{
	public class EnapiCommandNotSupportedException : AbstractEnapiCommandException
	{
		public EnapiCommandNotSupportedException(Models.EnapiCommand command) : base(command,
			string.Format(Resources.Enapi.CommandNotSupportedException, command))
		{
		}
	}
}
