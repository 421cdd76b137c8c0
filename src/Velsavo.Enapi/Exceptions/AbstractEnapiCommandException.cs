/*
 * Base for command exceptions that keeps the failing EnapiCommand; with no message given, the
 * resource text is formatted with the command and two empty strings.
 */
using System;

using Velsavo.Enapi.Models;
using Res = Velsavo.Enapi.Resources.Enapi;

namespace Velsavo.Enapi.Exceptions
{
	public abstract class AbstractEnapiCommandException : Exception
	{
		public EnapiCommand Command { get; private set; }

		public AbstractEnapiCommandException(EnapiCommand command, string message = null) : base(message ?? string.Format(Res.EnapiCommandException, command, "", ""))
		{
			Command = command;
		}
	}
}
