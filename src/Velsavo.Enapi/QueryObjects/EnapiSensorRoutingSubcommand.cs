/*
 * Sensor routing subcommand bytes, internal to the assembly: ADD 1, DELETE 2, DELETE_ALL 3 and GET
 * 5.
 */
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
	internal enum EnapiSensorRoutingSubcommand : byte
	{
		ADD = 1,
		DELETE,
		DELETE_ALL,
		GET = 5
    }
}
