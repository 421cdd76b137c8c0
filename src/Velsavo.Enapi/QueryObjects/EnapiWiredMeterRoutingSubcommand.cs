/*
 * Wired meter routing subcommand bytes: DELETE 2, DELETE_ALL 3 and GET 5, with no ADD code.
 */
namespace Velsavo.Enapi.QueryObjects
{
	internal enum EnapiWiredMeterRoutingSubcommand : byte
	{
		DELETE = 2,
		DELETE_ALL,
		GET = 5
	}
}
