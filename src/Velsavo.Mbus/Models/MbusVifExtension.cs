namespace Velsavo.Mbus.Models
{
    /// <summary>
    /// VIF values announcing an extension table (EN 13757-3)
    /// </summary>
    public enum VifExtensionIndicatorEnum : byte
    {
        /// <summary>
        /// Compared against the whole first VIB byte (Vib.Vif), extension bit included.
        /// </summary>
        FirstIS = 0xFD,  // Main VIFE-code extension table
        SecondIS = 0xFB, // Alternate VIFE-code extension table
    }

    /// <summary>
    /// VIFE codes following VIF 0xFD (EN 13757-3)
    /// </summary>
    public enum VifExtendedFdTypeEnum : byte
    {
        DATA_CONTAINER_VIBF = 0x77, // 0x3B (wM-Bus container) and 0x76 (manufacturer protocol) have their own records
        CURRENT = 0x57,             // Ampere, 10^-5 A
        CUMULATIVE = 0x61,          // Cumulation counter
    }

    /// <summary>
    /// VIF codes read as (VIF & 0x7F)
    /// </summary>
    public enum VifFbTypeEnum : byte
    {
        /// <summary>
        /// Matched after masking off the extension bit, so both 0x7C and 0xFC hit this code.
        /// </summary>
        ASCII = 0x7C, // VIF in following string (length in first byte)
    }
}
