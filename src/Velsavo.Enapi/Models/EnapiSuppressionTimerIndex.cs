/*
 * Pairs an index with a suppression timer length in minutes, both unsigned 32-bit.
 */
namespace Velsavo.Enapi.Models
{
	public class EnapiSuppressionTimerIndex
	{
		public uint Index { get; set; }
		public uint SuppressionTimerMinutes { get; set; }
	}
}
