/*
 * Raised when a command needs a password for an access group; the optional group is kept in
 * RequiredAccessGroup and formatted into the message, where a null group fills the slot with an
 * empty string.
 */
namespace Velsavo.Enapi.Exceptions
{
	public class EnapiPasswordRequiredForAccessGroupException : AbstractEnapiCommandException
	{
		public byte? RequiredAccessGroup { get; private set; }

		public EnapiPasswordRequiredForAccessGroupException(Models.EnapiCommand command, byte? requiredAccessGroup = null) : base(command,
			string.Format(Resources.Enapi.PasswordRequiredForAccessGroupException, requiredAccessGroup))
		{ 
			RequiredAccessGroup = requiredAccessGroup;
		}
	}
}
