/*
 * Numbered states for waiting on a packet response, from IDLE 0 to TIMEOUT 4.
 */
namespace Velsavo.Enapi
{
	public enum EnapiPacketizerWaitForResponseState
	{
		IDLE = 0,
		PENDING = 1,
		SUCCESS = 2,
		FAILED = 3,
		TIMEOUT = 4
	}
}
