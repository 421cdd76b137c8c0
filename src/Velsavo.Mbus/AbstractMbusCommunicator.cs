/*
 * Base for M-Bus links: subclasses send bytes through TransferPacketAsync and pass received bytes
 * to ReceivedData. One packetizer per instance builds requests and buffers incoming data.
 */
using log4net;
using System;
using System.Threading.Tasks;

namespace Velsavo.Mbus
{
    public abstract class AbstractMbusCommunicator
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AbstractMbusCommunicator));

        public MbusPacketizer Packetizer
        {
            get;
            private set;
        }

        public AbstractMbusCommunicator()
        {
            Packetizer = new MbusPacketizer();
        }

        /// <summary>
        /// RequestClass2Data awaits this, so its completion ends the request.
        /// </summary>
        protected abstract Task TransferPacketAsync(byte[] mbusPacketBytes);

        public async Task RequestClass2Data(byte address)
        {
            await TransferPacketAsync(Packetizer.GenerateRequestClass2DataPacket(address).ToBytes());
        }

        protected virtual void ReceivedData(byte[] mbusDataBytes)
        {
            Packetizer.AppendReceivedData(mbusDataBytes);

            MbusPacket mbusPacket;

            // Loops until the packetizer reports failure, so several packets arriving in one chunk
            // are each processed.
            while (Packetizer.TryProcessReceivedData(out mbusPacket))
            {
            }
        }
    }
}
