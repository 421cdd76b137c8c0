namespace Velsavo.Mbus.Models
{
    /// <summary>
    /// CI-field (network layer) values for the transport header, EN 13757-3 / EN 13757-4.
    /// </summary>
    public enum MbusNWK : byte
    {
        /// <summary>
        /// Values are CI bytes. Headers keep NWK as a plain byte, so any CI byte can be held, not
        /// only these.
        /// </summary>
        SndNK = 0x5B,                       // Command to device, long header (written by WmbusPacketizer)
        FixedLongFormat = 0x72,             // Response from device, long header (12 bytes)
        VariableLongFormat = 0x7A,          // Response from device, short header (4 bytes)
        CompactLongFormat = 0x8C,           // Extended link layer I (CC, ACC)
        CompactLongFormatEncrypted = 0x8D,  // Extended link layer II (CC, ACC, SN, CRC)
        ExtendedLongFormat = 0x8E,          // Extended link layer III (CC, ACC, M2, A2)
        ExtendedLongFormatEncrypted = 0x8F, // Extended link layer IV (CC, ACC, M2, A2, SN, CRC)
    }
}
