/*
 * Holds a start day of month with start and listen times.
 */
namespace Velsavo.Enapi.Models
{
    public class EnapiMonthlyReading
    {
        public byte StartDayOfMonth { get; set; }

        public ushort StartTime { get; set; }

        public ushort ListenTime { get; set; }
    }
}
