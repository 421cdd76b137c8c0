/*
 * Command exception carrying only the command, with the base default message.
 */
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.Exceptions
{
	public class EnapiCommandAutolockDetectedException : AbstractEnapiCommandException
	{
		public EnapiCommandAutolockDetectedException(EnapiCommand command) : base(command)
		{
		}
	}
}
