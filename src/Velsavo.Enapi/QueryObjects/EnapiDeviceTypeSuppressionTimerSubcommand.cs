/*
 * Subcommand bytes for device-type suppression timer requests: 1 to 3, then GET at 5, with 4
 * unused.
 */
namespace Velsavo.Enapi.QueryObjects
{
	internal enum EnapiDeviceTypeSuppressionTimerSubcommand : byte
	{
		ADD = 1,
		DELETE,
		DELETE_ALL,
		GET = 5
	}
}
