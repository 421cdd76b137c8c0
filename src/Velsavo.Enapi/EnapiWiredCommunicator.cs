/*
 * Runs object queries over the wired serial link, retrying once when the device reports a command
 * as not supported. QueryDataObjects wraps the base query in a loop that repeats only on
 * EnapiCommandNotSupportedException; any other exception ends it at once. ToString describes the
 * link using the serial configuration when one is set.
 */
using Velsavo.Dongle;
using Velsavo.Enapi.Exceptions;
using Velsavo.Enapi.QueryObjects;
using Velsavo.Serial;
using log4net;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Velsavo.Enapi
{
    /// <summary>
    /// Communicator implementation for communication with a device using a wired Enapi serial protocol.
    /// </summary>
    public class EnapiWiredCommunicator : AbstractEnapiSerialCommunicator
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(EnapiWiredCommunicator));

        public const int MAX_NBR_OF_COMMAND_NOT_SUPPORTED_RETRIES = 1;

        public EnapiWiredCommunicator(AbstractSerialTransport transport) : base(transport)
        {
            NbrOfRetries = 0;
        }

        /// <summary>
        /// Query objects on a connected remote device.
        /// </summary>
        /// <param name="queryObjects">List of query objects to execute.</param>
        /// <param name="timeoutMillis">Timeout in milliseconds -- or use..Default or ..NoTimeout.</param>
        protected override async Task QueryDataObjects(AbstractEnapiQueryObject[] queryObjects, int? timeoutMillis = default)
        {
            var successful = false;

            // With a limit of 1 the base query runs at most twice: the first failure leaves 0 and
            // retries, the second leaves -1 and rethrows.
            var nbrOfRetriesLeft = MAX_NBR_OF_COMMAND_NOT_SUPPORTED_RETRIES;
            do
            {
                try
                {
                    await base.QueryDataObjects(queryObjects, timeoutMillis);

                    successful = true;
                }
                catch (EnapiCommandNotSupportedException e)
                {
                    nbrOfRetriesLeft--;
                    Logger.Warn(string.Format("NOT_SUPPORTED received with {0} retries left...", nbrOfRetriesLeft), e);
                    if (nbrOfRetriesLeft < 0)
                    {
                        Logger.Info("No more attempts left -- we failed");
                        throw e;
                    }
                }
            }
            while (!successful);
        }

        public override string ToString()
        {
            // Gives the wired label, a space, then the serial configuration text or the
            // not-available text.
            var infoText = Resources.Enapi.WiredWithConfig + " ";
            if (SerialConfig != null)
            {
                infoText += SerialConfig.ToString();
            }
            else
            {
                infoText += Resources.Enapi.NotAvailable;
            }

            return infoText;
        }
    }
}
