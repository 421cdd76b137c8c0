/*
 * Holds two byte settings, a minimum interval and a maximum value.
 */
namespace Velsavo.Enapi.Models
{
    public class EnapiListenTimerSettings
    {
        public byte MinInterval { get; set; }

        public byte MaxValue { get; set; }
    }
}
