/*
 * Command exception whose message is the factory-reset resource text formatted with the command.
 */
using Velsavo.Enapi.Models;
using Res = Velsavo.Enapi.Resources.Enapi;

namespace Velsavo.Enapi.Exceptions
{
	public class EnapiCommandDoFactoryResetException : AbstractEnapiCommandException
	{
		public EnapiCommandDoFactoryResetException(EnapiCommand command) : base(command, string.Format(Res.DoFactoryResetException, command))
		{
		}
	}
}
