namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents listen and pause timers.
    /// </summary>
    public class EnapiListenPauseTimer
    {
        /// <summary>
        /// Gets or sets the listen timer (maximum length of a full message).
        /// </summary>
        public ushort ListenTimer { get; set; }

        /// <summary>
        /// Gets or sets the pause timer (minimum delay between two different messages/collections).
        /// </summary>
        public ushort PauseTimer { get; set; }
    }
}
