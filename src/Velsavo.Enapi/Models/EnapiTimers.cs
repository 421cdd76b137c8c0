/*
 * Groups listen, pause and startup reed timers as 16-bit values with the global suppression timer
 * byte wrapper.
 */
namespace Velsavo.Enapi.Models
{
	public class EnapiTimers
	{
		public ushort ListenTimer { get; set; }
		public ushort PauseTimer { get; set; }
		public ushort StartupReedTimer { get; set; }
		public EnapiGlobalSuppressionTimer SuppressionTimer { get; set; }
	}
}
