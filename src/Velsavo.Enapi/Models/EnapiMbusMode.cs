namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents M-Bus mode.
    /// </summary>
    public class EnapiMbusMode
    {
        /// <summary>
        /// Gets or sets the M-Bus input type.
        /// </summary>
        public EnapiMbusModeInputType InputMode { get; set; }

        /// <summary>
        /// Gets or sets the M-Bus output type.
        /// </summary>
        public EnapiMbusModeOutputType OutputMode { get; set; }

        /// <summary>
        /// Gets or sets the M-Bus output mode format.
        /// </summary>
        public EnapiMbusFrameOutputFormat OutputModeFormat { get; set; }
    }
}
