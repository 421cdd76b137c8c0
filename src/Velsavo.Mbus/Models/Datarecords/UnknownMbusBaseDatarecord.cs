/*
 * Holds raw record bytes passed to its internal constructor and prints them as hex text tagged
 * (Unsupported).
 */
using log4net;
using Velsavo.Helpers;

namespace Velsavo.Mbus.Models.Datarecords
{
    public class UnknownMbusBaseDatarecord : AbstractMbusBaseDatarecord
    {
        private readonly static ILog Logger = LogManager.GetLogger(typeof(UnknownMbusBaseDatarecord));

        public byte[] UnknownData { get; private set; }
        
        /// <summary>
        /// Being internal, it can only be created by code in this assembly; the array reference is
        /// stored as given.
        /// </summary>
        internal UnknownMbusBaseDatarecord(byte[] unknownData)
        {
            this.UnknownData = unknownData;
        }
        
        public override string ToString()
        {
            return ByteHelper.BytesToHexString(this.UnknownData, 0, "", "") + " (Unsupported)";
        }
    }
}
