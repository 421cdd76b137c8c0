/*
 * Lists three transport header generation modes: Long, LongIfEncrypted and Short.
 */
namespace Velsavo.Mbus
{
    public enum WmbusPacketizerTransportHeaderGeneration
    {
        Long,
        LongIfEncrypted,
        Short
    }
}
