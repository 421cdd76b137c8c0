/*
 * Wraps each device command in a query object, has a subclass build and send a packet for it, then
 * blocks until the EnapiPacketizer reports a response or the timeout runs out. Each public command
 * method creates its query object, runs it through QueryDataObject or QueryDataObjects, and reads
 * the answer back from that same object's properties. The response handler and the waiting query
 * share two things: a single AutoResetEvent and a single response field. Retries resend the same
 * packet bytes. Batch methods put several query objects into one packet, so one timeout covers all
 * of them. The class also holds the identification number and encryption key. CustomQuery swaps
 * these in for one exchange and then restores them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Velsavo.Enapi.Exceptions;
using Velsavo.Enapi.Models;
using Velsavo.Enapi.QueryObjects;
using Velsavo.Helpers;
using Velsavo.Mbus.Models;

namespace Velsavo.Enapi
{
    using Velsavo.Modbus.Models;

    /// <summary>
    /// Every query shares one response slot and one wait handle. This design supports one
    /// outstanding query at a time. A response that arrives is taken by whichever call is currently
    /// waiting.
    /// </summary>
    public abstract class AbstractEnapiCommunicator : IDisposable
    {
        /// <summary>
        /// Starts unsignaled and is set by the packetizer's response handler. Because it is an
        /// AutoResetEvent, a successful WaitOne consumes the signal. A Set that happens while
        /// nobody waits stays pending until the next wait.
        /// </summary>
        private readonly AutoResetEvent QueryDataObjectsResponseReceived = new AutoResetEvent(false);
        /// <summary>
        /// Holds the event args of the most recent response packet. The handler writes it just
        /// before signalling, and QueryDataObjects reads it after its wait succeeds.
        /// </summary>
        private EnapiPacketizerReceivedResponsePacketEventArgs QueryDataObjectsResponse;
        /// <summary>
        /// Backing field for Connected. The setter compares against it so that OnConnectChanged
        /// fires only on real transitions.
        /// </summary>
        private bool connected = false;

        /// <summary>
        /// Wait time for every attempt except the last one. It applies only when NbrOfRetries is
        /// above zero.
        /// </summary>
        public int DefaultRetryTimeoutMillis { get; set; } = 1000;
        /// <summary>
        /// Wait time for the last attempt when the caller passes no explicit timeout. With the
        /// default of zero retries, this is the only wait a query gets.
        /// </summary>
        public int DefaultFinalTimeoutMillis { get; set; } = 20000;
        /// <summary>
        /// Extra attempts after the first one. For example, with 2 retries and no explicit timeout,
        /// the waits are 1000, 1000 and 20000 ms, so a query can take about 22 s before it fails.
        /// </summary>
        public int NbrOfRetries { get; set; } = 0;

        /// <summary>
        /// Created by the constructor and replaced with null by Dispose. The setter is private, so
        /// subclasses and callers cannot swap it.
        /// </summary>
        public EnapiPacketizer EnapiPacketizer { get; private set; }

        public event EventHandler<EnapiCommunicatorReceivedDataEventArgs> OnReceivedData = null;
        public event EventHandler OnConnectChanged = null;

        /// <summary>
        /// Subscribes to the packetizer at construction, so every response packet it reports ends
        /// up in EnapiPacketizer_OnReceivedResponsePacketEvent and wakes a waiting query.
        /// </summary>
        public AbstractEnapiCommunicator() : base()
        {
            EnapiPacketizer = new EnapiPacketizer();
            EnapiPacketizer.OnReceivedResponsePacketEvent += EnapiPacketizer_OnReceivedResponsePacketEvent;
        }

        #region IDisposable Support
        /// <summary>
        /// Disposes the packetizer and drops all subscribers to OnReceivedData and
        /// OnConnectChanged. EnapiPacketizer is null afterwards, so Dispose is meant to run once.
        /// </summary>
        public virtual void Dispose()
        {
            EnapiPacketizer.Dispose();
            EnapiPacketizer = null;
            OnReceivedData = null;
            OnConnectChanged = null;
        }
        #endregion

        /// <summary>
        /// Lets subclasses raise OnReceivedData. An exception thrown by a listener is swallowed so
        /// that it cannot escape into the subclass's receive path.
        /// </summary>
        protected void FireReceivedDataEvent(EnapiCommunicatorReceivedDataEventArgs eventArgs)
        {
            try
            {
                OnReceivedData?.Invoke(this, eventArgs);
            }
            catch (Exception)
            {
                // Ignore any exception from the listener
            }
        }

        /// <summary>
        /// Only subclasses can change this. Assigning the current value again raises no
        /// OnConnectChanged event.
        /// </summary>
        public bool Connected
        {
            get
            {
                return connected;
            }
            protected set
            {
                if (connected != value)
                {
                    connected = value;
                    OnConnectChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Plain settable value. CustomQuery replaces it for one query and restores the previous
        /// value afterwards.
        /// </summary>
        public string IdentificationNumber { get; set; }
        /// <summary>
        /// A hex string view over EncryptionKeyBytes. The getter returns text only when exactly 16
        /// bytes are stored, otherwise null. The setter treats null or empty as clearing the key
        /// and rejects any other length than 32 characters with an ArgumentException. A
        /// 32-character hex string becomes 16 bytes, which the getter then renders back.
        /// </summary>
        public string EncryptionKey
        {
            get
            {
                if (EncryptionKeyBytes != null && EncryptionKeyBytes.Length == 16)
                {
                    return ByteHelper.BytesToHexString(EncryptionKeyBytes, 0, "", "");
                }
                return null;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    if (value.Length != 32)
                    {
                        // Checks the length before any conversion, so a key of the wrong length
                        // leaves EncryptionKeyBytes unchanged.
                        throw new ArgumentException(Resources.Enapi.InvalidEncryptionKeyLength);
                    }
                    EncryptionKeyBytes = ByteHelper.HexStringToBytes(value);
                }
                else
                {
                    EncryptionKeyBytes = null;
                }
            }
        }
        /// <summary>
        /// Can be set directly to any length. The EncryptionKey getter then reports null unless the
        /// length is 16, and RestartAutoLockWithEncryptionKey needs at least 3 bytes here.
        /// </summary>
        public byte[] EncryptionKeyBytes { get; set; }

        /// <summary>
        /// Single-object form of QueryDataObjects. It wraps the query in a one-element array, so it
        /// follows the same retry, timeout and error rules.
        /// </summary>
        protected virtual async Task QueryDataObject(AbstractEnapiQueryObject queryObject, int? timeoutMillis = null)
        {
            await QueryDataObjects(new AbstractEnapiQueryObject[] { queryObject }, timeoutMillis);
        }

        /// <summary>
        /// Generates the packet once and resends the same bytes on every attempt. It waits after
        /// each send and stops at the first signalled response. If every attempt times out, it
        /// throws EnapiCommandTimeoutException, which names the command of the first query object.
        /// A response that did arrive but carries a parse error is rethrown here.
        /// </summary>
        protected virtual async Task QueryDataObjects(AbstractEnapiQueryObject[] queryObjects, int? timeoutMillis = null)
        {
            byte[] packetBytes = GenerateQueryDataObjectsPacket(queryObjects);
            QueryDataObjectsResponse = null;
            // Clears the response and any leftover signal from an earlier late reply. This keeps
            // that reply from completing this query's first wait.
            QueryDataObjectsResponseReceived.Reset();
            bool successful = false;
            // Total attempts. With NbrOfRetries = 0 there is exactly one send, and it uses the
            // final timeout.
            var nbfOfAttemptsLeft = 1 + NbrOfRetries; // NbrOfRetries + 1 attempt
            do
            {
                var usedTimeoutMillis = DefaultRetryTimeoutMillis;
                // Only the last attempt uses the caller's timeout, or DefaultFinalTimeoutMillis
                // when the caller gives none. Earlier attempts always use
                // DefaultRetryTimeoutMillis, whatever the caller passed.
                if (nbfOfAttemptsLeft == 1)
                {
                    if (timeoutMillis.HasValue)
                    {
                        usedTimeoutMillis = timeoutMillis.Value;
                    }
                    else
                    {
                        usedTimeoutMillis = DefaultFinalTimeoutMillis;
                    }
                }
                // The packet goes out before the wait starts. A reply that comes back while the
                // send is still being awaited has already set the event, so the following WaitOne
                // returns at once.
                await SendQueryDataObjectsPacket(packetBytes);
                nbfOfAttemptsLeft--;
                // WaitOne is synchronous and is not awaited, so it holds the current thread for up
                // to usedTimeoutMillis. If a reply to an earlier attempt arrives after that
                // attempt's wait ended, the signal stays set and satisfies the next attempt's wait
                // right after its resend.
                if (QueryDataObjectsResponseReceived.WaitOne(TimeSpan.FromMilliseconds(usedTimeoutMillis)))
                {
                    successful = true;
                }
            } while (!successful && nbfOfAttemptsLeft > 0);

            if (!successful)
            {
                throw new EnapiCommandTimeoutException(queryObjects[0].RequestedCommand);
            }

            // The handler stores the args before setting the event, so this check only trips when
            // the packetizer raised its event with null args.
            if (QueryDataObjectsResponse == null)
            {
                throw new Exception(Resources.Enapi.MissingResponseData);
            }

            // A reply that could not be parsed still counts as received and stops the retries. The
            // parse error it carries is thrown to the caller here.
            if (QueryDataObjectsResponse.ResponseParseException != null)
            {
                throw QueryDataObjectsResponse.ResponseParseException;
            }
        }

        /// <summary>
        /// The order matters: the args are stored first and the event is set second. This way the
        /// woken QueryDataObjects always finds the response field filled in.
        /// </summary>
        private void EnapiPacketizer_OnReceivedResponsePacketEvent(object sender, EnapiPacketizerReceivedResponsePacketEventArgs e)
        {
            this.QueryDataObjectsResponse = e;
            this.QueryDataObjectsResponseReceived.Set();
        }

        /// <summary>
        /// Subclasses build one packet that carries every query object in the array. Batch methods
        /// rely on this to send several commands in a single exchange.
        /// </summary>
        protected abstract byte[] GenerateQueryDataObjectsPacket(AbstractEnapiQueryObject[] queryObjects);

        /// <summary>
        /// Subclasses transmit the packet bytes produced by GenerateQueryDataObjectsPacket. The
        /// same bytes are passed again on each retry.
        /// </summary>
        protected abstract Task<bool> SendQueryDataObjectsPacket(byte[] packetBytes);

        /// <summary>
        /// Runs one arbitrary command under a different identification number and key. The previous
        /// values are restored in the finally block, even when the query times out or fails. The
        /// new key goes through the EncryptionKey setter, so a key that is not 32 characters throws
        /// before anything is changed. If the stored key bytes were not 16 long, the saved previous
        /// key is null, and restoring it clears the bytes.
        /// </summary>
        public async Task<EnapiCustomQueryResponse> CustomQuery(string identificationNumber, string encryptionKey, byte[] command, byte[] payload = null)
        {
            var previousEncryptionKey = EncryptionKey;
            var previousIdentificationNumber = IdentificationNumber;
            EncryptionKey = encryptionKey;
            IdentificationNumber = identificationNumber;
            var queryObject = new EnapiCustomQuery(command, payload);
            try
            {
                await QueryDataObject(queryObject);
            }
            finally
            {
                EncryptionKey = previousEncryptionKey;
                IdentificationNumber = previousIdentificationNumber;
            }
            // Return response
            return new EnapiCustomQueryResponse
            {
                RequestCommand = queryObject.RequestCommand,
                RequestPayload = queryObject.RequestPayload,
                ResponseCommand = queryObject.ResponseCommand,
                ResponsePayload = queryObject.ResponsePayload
            };
        }

        /// <summary>
        /// A device that does not answer within the timeout makes QueryDataObjects throw. So this
        /// returns false only when the device replies that it is not available.
        /// </summary>
        public async Task<bool> IsReady(int timeoutMillis = 1000)
        {
            var queryObject = new GetEnapiReady();
            await QueryDataObject(queryObject, timeoutMillis);
            return queryObject.Available;
        }

        /// <summary>
        /// A null cpuIndex is passed through to GetEnapiVersion unchanged.
        /// </summary>
        public async Task<EnapiVersion> GetVersion(byte? cpuIndex = null)
        {
            var queryObject = new GetEnapiVersion(cpuIndex);
            await QueryDataObject(queryObject);
            return queryObject.Version;
        }

        /// <summary>
        /// Uses a 1000 ms final timeout by default instead of DefaultFinalTimeoutMillis, so a
        /// missing answer fails quickly.
        /// </summary>
        public async Task<EnapiUartOutputMode> GetUartOutputMode(int timeoutMillis = 1000)
        {
            var queryObject = new GetEnapiUartOutputMode();
            await QueryDataObject(queryObject, timeoutMillis);
            return queryObject.UartOutputMode;
        }

        /// <summary>
        /// Returns the mode read back from the query object after the exchange, not the requested
        /// mode.
        /// </summary>
        public async Task<EnapiUartOutputMode> SetUartOutputMode(EnapiUartOutputMode mode, int timeoutMillis = 1000)
        {
            var queryObject = new SetEnapiUartOutputMode(mode);
            await QueryDataObject(queryObject, timeoutMillis);
            return queryObject.UartOutputMode;
        }

        /// <summary>
        /// Only the raw input mode S is kept as S; any other value, known or not, is reported as
        /// TC. The output mode and its format are cast without any check.
        /// </summary>
        public async Task<EnapiMbusMode> GetMbusMode()
        {
            var queryObject = new GetEnapiMbusMode();
            await QueryDataObject(queryObject);

            EnapiMbusModeInputType inputType;
            // Check if it is one of the supported types
            switch ((EnapiMbusModeInputType)queryObject.InputMode)
            {
                case EnapiMbusModeInputType.S:
                    inputType = EnapiMbusModeInputType.S;
                    break;
                default:
                    inputType = EnapiMbusModeInputType.TC;
                    break;
            }

            return new EnapiMbusMode
            {
                InputMode = inputType,
                OutputMode = (EnapiMbusModeOutputType)queryObject.OutputMode,
                OutputModeFormat = (EnapiMbusFrameOutputFormat)queryObject.OutputModeFormat
            };
        }

        /// <summary>
        /// The enum arguments are sent as bytes. The returned record reflects the values read back
        /// into the query object, not the arguments.
        /// </summary>
        public async Task<EnapiMbusMode> SetMbusMode(EnapiMbusModeInputType inputMode, EnapiMbusModeOutputType outputMode, EnapiMbusFrameOutputFormat outputModeFormat)
        {
            var queryObject = new SetEnapiMbusMode((byte)inputMode, (byte)outputMode, (byte)outputModeFormat);
            await QueryDataObject(queryObject);
            return new EnapiMbusMode
            {
                InputMode = (EnapiMbusModeInputType)queryObject.InputMode,
                OutputMode = (EnapiMbusModeOutputType)queryObject.OutputMode,
                OutputModeFormat = (EnapiMbusFrameOutputFormat)queryObject.OutputModeFormat
            };
        }

        public async Task<EnapiStartTime> GetStartTime()
        {
            var queryObject = new GetEnapiStartTime();
            await QueryDataObject(queryObject);
            return queryObject.StartTime;
        }

        /// <summary>
        /// Like the other setters in this class, this returns the value held by the query object
        /// after the round trip, so callers see what the device reported.
        /// </summary>
        public async Task<EnapiStartTime> SetStartTime(EnapiStartTime startTime)
        {
            var queryObject = new SetEnapiStartTime(startTime);
            await QueryDataObject(queryObject);
            return queryObject.StartTime;
        }

        /// <summary>
        /// Copies three separate fields of the query object into a single EnapiMonthlyReading.
        /// </summary>
        public async Task<EnapiMonthlyReading> GetMonthlyReading()
        {
            var queryObject = new GetEnapiMonthlyReading();
            await QueryDataObject(queryObject);
            return new EnapiMonthlyReading
            {
                StartDayOfMonth = queryObject.StartDayOfMonth,
                StartTime = queryObject.StartTime,
                ListenTime = queryObject.ListenTime
            };
        }

        /// <summary>
        /// Unpacks the record into its three values for the request and repacks the values read
        /// back from the query object.
        /// </summary>
        public async Task<EnapiMonthlyReading> SetMonthlyReading(EnapiMonthlyReading monthlyReading)
        {
            var queryObject = new SetEnapiMonthlyReading(monthlyReading.StartDayOfMonth, monthlyReading.StartTime, monthlyReading.ListenTime);
            await QueryDataObject(queryObject);
            return new EnapiMonthlyReading
            {
                StartDayOfMonth = queryObject.StartDayOfMonth,
                StartTime = queryObject.StartTime,
                ListenTime = queryObject.ListenTime
            };
        }

        /// <summary>
        /// The returned DateTime is whatever GetEnapiCurrentClock produces from the reply. This
        /// method does no time zone handling.
        /// </summary>
        public async Task<DateTime> GetCurrentClock()
        {
            var queryObject = new GetEnapiCurrentClock();
            await QueryDataObject(queryObject);
            return queryObject.CurrentClock;
        }

        public async Task<DateTime> SetCurrentClock(DateTime currentClock)
        {
            var queryObject = new SetEnapiCurrentClock(currentClock);
            await QueryDataObject(queryObject);
            return queryObject.CurrentClock;
        }

        public async Task<UInt16> GetMaxDevices()
        {
            var queryObject = new GetEnapiMaxDevices();
            await QueryDataObject(queryObject);
            return queryObject.MaxDevices;
        }

        public async Task<UInt16> SetMaxDevices(UInt16 maxDevices)
        {
            var queryObject = new SetEnapiMaxDevices(maxDevices);
            await QueryDataObject(queryObject);
            return queryObject.MaxDevices;
        }

        public async Task<UInt16> GetTxInterval()
        {
            var queryObject = new GetEnapiTxInterval();
            await QueryDataObject(queryObject);
            return queryObject.TxInterval;
        }

        public async Task<UInt16> SetTxInterval(UInt16 txInterval)
        {
            var queryObject = new SetEnapiTxInterval(txInterval);
            await QueryDataObject(queryObject);
            return queryObject.TxInterval;
        }

        public async Task<EnapiSoundIndications> GetSoundIndications()
        {
            var queryObject = new GetEnapiSoundIndications();
            await QueryDataObject(queryObject);
            return queryObject.SoundIndications;
        }

        public async Task<EnapiSoundIndications> SetSoundIndications(EnapiSoundIndications soundIndications)
        {
            var queryObject = new SetEnapiSoundIndications(soundIndications);
            await QueryDataObject(queryObject);
            return queryObject.SoundIndications;
        }

        public async Task<EnapiAutoLockStatus> GetAutoLockStatus()
        {
            var queryObject = new GetEnapiAutoLockStatus();
            await QueryDataObject(queryObject);
            return queryObject.AutoLockStatus;
        }

        /// <summary>
        /// The password text is converted as BCD. Any exception from the conversion is swallowed,
        /// so malformed text and a null result both end up as InvalidPasswordFormat. With two BCD
        /// digits per byte, the 4-byte check corresponds to an 8-digit password.
        /// </summary>
        public async Task<EnapiAutoLockStatus> RestartAutoLockWithAccessPassword(string password)
        {
            byte[] accessPasswordBytes = null;
            try
            {
                accessPasswordBytes = ByteHelper.BcdStringToBytes(password);
            }
            catch (Exception)
            {
            }
            if (accessPasswordBytes == null)
            {
                throw new Exception(Resources.Enapi.InvalidPasswordFormat);
            }
            if (accessPasswordBytes.Length != 4)
            {
                throw new Exception(Resources.Enapi.InvalidPasswordLength);
            }
            return await RestartAutoLock(accessPasswordBytes);
        }

        /// <summary>
        /// Passing a null key to RestartAutoLock is how the logout variant differs from the two
        /// login variants.
        /// </summary>
        public async Task<EnapiAutoLockStatus> RestartAutoLockLogout()
        {
            return await RestartAutoLock(null);
        }

        /// <summary>
        /// Uses the first 3 bytes of EncryptionKeyBytes. If no key is set, Array.Copy throws
        /// ArgumentNullException; if fewer than 3 bytes are stored, it throws ArgumentException.
        /// </summary>
        public async Task<EnapiAutoLockStatus> RestartAutoLockWithEncryptionKey()
        {
            var key = new byte[3];
            Array.Copy(EncryptionKeyBytes, key, key.Length);
            return await RestartAutoLock(key);
        }

        /// <summary>
        /// Shared by the password, encryption-key and logout variants. The key array is handed to
        /// the query object as given, including null.
        /// </summary>
        public async Task<EnapiAutoLockStatus> RestartAutoLock(byte[] key)
        {
            var queryObject = new RestartEnapiAutoLock(key);
            await QueryDataObject(queryObject);
            return queryObject.AutoLockStatus;
        }

        /// <summary>
        /// Only success or an exception comes back; no status value is returned.
        /// </summary>
        public async Task ChangeAccessPassword(string oldPassword, string newPassword, byte passwordNumber)
        {
            var queryObject = new ChangeEnapiAccessPassword(oldPassword, newPassword, passwordNumber);
            await QueryDataObject(queryObject);
        }

        public async Task<EnapiDebug> GetDebug()
        {
            var queryObject = new GetEnapiDebug();
            await QueryDataObject(queryObject);
            return queryObject.Debug;
        }

        public async Task<EnapiDebug> SetDebug(EnapiDebug debug)
        {
            var queryObject = new SetEnapiDebug(debug);
            await QueryDataObject(queryObject);
            return queryObject.Debug;
        }

        public async Task<string> GetMeterId()
        {
            var queryObject = new GetEnapiMeterId();
            await QueryDataObject(queryObject);
            return queryObject.MeterId;
        }

        public async Task<string> SetMeterId(string meterId)
        {
            var queryObject = new SetEnapiMeterId(meterId);
            await QueryDataObject(queryObject);
            return queryObject.MeterId;
        }

        public async Task<string> SetAesKey(string aesKey)
        {
            var queryObject = new SetEnapiAesKey(aesKey);
            await QueryDataObject(queryObject);
            return queryObject.AesKey;
        }

        public async Task<MbusVif> GetVif()
        {
            var queryObject = new GetMbusVif();
            await QueryDataObject(queryObject);
            return queryObject.Vif;
        }

        public async Task<MbusVif> SetVif(MbusVif vif)
        {
            var queryObject = new SetMbusVif(vif);
            await QueryDataObject(queryObject);
            return queryObject.Vif;
        }

        public async Task<EnapiWmbusAntenna> GetWmbusAntenna()
        {
            var queryObject = new GetEnapiWmbusAntenna();
            await QueryDataObject(queryObject);
            return queryObject.WmbusAntenna;
        }

        public async Task<EnapiWmbusAntenna> SetWmbusAntenna(EnapiWmbusAntenna antenna)
        {
            var queryObject = new SetEnapiWmbusAntenna(antenna);
            await QueryDataObject(queryObject);
            return queryObject.WmbusAntenna;
        }

        public async Task<EnapiModemAntenna> GetModemAntenna()
        {
            var queryObject = new GetEnapiModemAntenna();
            await QueryDataObject(queryObject);
            return queryObject.ModemAntenna;
        }

        public async Task<EnapiModemAntenna> SetModemAntenna(EnapiModemAntenna antenna)
        {
            var queryObject = new SetEnapiModemAntenna(antenna);
            await QueryDataObject(queryObject);
            return queryObject.ModemAntenna;
        }

        public async Task<EnapiDueDate> GetDueDate(byte index)
        {
            var queryObject = new GetEnapiDueDate(index);
            await QueryDataObject(queryObject);
            return queryObject.DueDate;
        }

        /// <summary>
        /// Requests indexes 0 to nbrOfDueDates−1 in one packet, so a single timeout covers all of
        /// them. Results come back in index order. The loop counter is cast to byte, so any index
        /// above 255 wraps around.
        /// </summary>
        public async Task<EnapiDueDate[]> GetDueDates(int nbrOfDueDates = 3)
        {
            var queryObjects = new List<GetEnapiDueDate>();
            for (var i = 0; i < nbrOfDueDates; i++)
            {
                queryObjects.Add(new GetEnapiDueDate((byte)i));
            }

            await QueryDataObjects(queryObjects.ToArray());

            var results = new List<EnapiDueDate>();
            for (var i = 0; i < queryObjects.Count; i++)
            {
                results.Add(queryObjects[i].DueDate);
            }
            return results.ToArray();
        }

        public async Task<EnapiDueDate> SetDueDate(byte index, EnapiDueDate dueDate)
        {
            var queryObject = new SetEnapiDueDate(index, dueDate);
            await QueryDataObject(queryObject);
            return queryObject.DueDate;
        }

        public async Task<MbusDeviceType> GetNodeType()
        {
            var queryObject = new GetEnapiNodeType();
            await QueryDataObject(queryObject);
            return queryObject.NodeType;
        }

        public async Task<MbusDeviceType> SetNodeType(MbusDeviceType nodeType)
        {
            var queryObject = new SetEnapiNodeType(nodeType);
            await QueryDataObject(queryObject);
            return queryObject.NodeType;
        }

        public async Task<UInt64> GetPulse(byte index)
        {
            var queryObject = new GetEnapiPulse(index);
            await QueryDataObject(queryObject);
            return queryObject.Pulse;
        }

        public async Task<UInt64> SetPulse(byte index, UInt64 pulse)
        {
            var queryObject = new SetEnapiPulse(index, pulse);
            await QueryDataObject(queryObject);
            return queryObject.Pulse;
        }

        public async Task<Byte> GetPulseLength(byte index)
        {
            var queryObject = new GetEnapiPulseLength(index);
            await QueryDataObject(queryObject);
            return queryObject.PulseLength;
        }

        public async Task<Byte> SetPulseLength(byte index, byte pulseLength)
        {
            var queryObject = new SetEnapiPulseLength(index, pulseLength);
            await QueryDataObject(queryObject);
            return queryObject.PulseLength;
        }

        public async Task<EnapiPulseFactor> GetPulseFactor(byte index)
        {
            var queryObject = new GetEnapiPulseFactor(index);
            await QueryDataObject(queryObject);
            return queryObject.PulseFactor;
        }

        public async Task<EnapiPulseFactor> SetPulseFactor(byte index, EnapiPulseFactor pulseFactor)
        {
            var queryObject = new SetEnapiPulseFactor(index, pulseFactor);
            await QueryDataObject(queryObject);
            return queryObject.PulseFactor;
        }

        public async Task<EnapiPulseVoltage> GetPulseVoltage()
        {
            var queryObject = new GetEnapiPulseVoltage();
            await QueryDataObject(queryObject);
            return queryObject.PulseVoltage;
        }

        public async Task<EnapiPulseVoltage> SetPulseVoltage(EnapiPulseVoltage pulseVoltage)
        {
            var queryObject = new SetEnapiPulseVoltage(pulseVoltage);
            await QueryDataObject(queryObject);
            return queryObject.PulseVoltage;
        }

        public async Task<EnapiPulsePullup> GetPulsePullup(byte index)
        {
            var queryObject = new GetEnapiPulsePullup(index);
            await QueryDataObject(queryObject);
            return queryObject.PulsePullup;
        }

        public async Task<EnapiPulsePullup> SetPulsePullup(byte index, EnapiPulsePullup pulsePullup)
        {
            var queryObject = new SetEnapiPulsePullup(index, pulsePullup);
            await QueryDataObject(queryObject);
            return queryObject.PulsePullup;
        }

        /// <summary>
        /// Sends the Set variant of the measurement query, while GetMeasurement sends the Get
        /// variant. Both return the Measurement value read back.
        /// </summary>
        public async Task<UInt32> MakeMeasurement()
        {
            var queryObject = new SetEnapiMeasurement();
            await QueryDataObject(queryObject);
            return queryObject.Measurement;
        }

        public async Task<UInt32> GetMeasurement()
        {
            var queryObject = new GetEnapiMeasurement();
            await QueryDataObject(queryObject);
            return queryObject.Measurement;
        }

        public async Task<EnapiListenTimerSettings> GetListenTimerSettings()
        {
            var queryObject = new GetEnapiListenTimerSettings();
            await QueryDataObject(queryObject);
            return queryObject.Settings;
        }

        public async Task<EnapiListenTimerSettings> SetListenTimerSettings(EnapiListenTimerSettings settings)
        {
            var queryObject = new SetEnapiListenTimerSettings(settings);
            await QueryDataObject(queryObject);
            return queryObject.Settings;
        }

        public async Task<EnapiGlobalSuppressionTimer> GetGlobalSuppressionTimer()
        {
            var queryObject = new GetEnapiGlobalSuppressionTimer();
            await QueryDataObject(queryObject);
            return queryObject.SuppressionTimer;
        }

        public async Task<EnapiGlobalSuppressionTimer> SetGlobalSuppressionTimer(EnapiGlobalSuppressionTimer suppressionTimer)
        {
            var queryObject = new SetEnapiGlobalSuppressionTimer(suppressionTimer);
            await QueryDataObject(queryObject);
            return queryObject.SuppressionTimer;
        }

        public async Task<EnapiInternalSuppressionTimer> GetInternalSuppressionTimer()
        {
            var queryObject = new GetEnapiInternalSuppressionTimer();
            await QueryDataObject(queryObject);
            return queryObject.SuppressionTimer;
        }

        public async Task<EnapiInternalSuppressionTimer> SetInternalSuppressionTimer(EnapiInternalSuppressionTimer suppressionTimer)
        {
            var queryObject = new SetEnapiInternalSuppressionTimer(suppressionTimer);
            await QueryDataObject(queryObject);
            return queryObject.SuppressionTimer;
        }

        public async Task<UInt32> GetDeviceTypeSuppressionTimerUsedSlots()
        {
            var queryObject = new GetEnapiDeviceTypeSuppressionTimerUsedSlots();
            await QueryDataObject(queryObject);
            return queryObject.NbrOfUsedSlots;
        }

        public async Task<EnapiDeviceTypeSuppressionTimer> AddDeviceTypeSuppressionTimer(EnapiDeviceTypeSuppressionTimer deviceTypeSuppressionTimer)
        {
            var queryObject = new AddEnapiDeviceTypeSuppressionTimer(deviceTypeSuppressionTimer);
            await QueryDataObject(queryObject);
            return queryObject.DeviceTypeSuppressionTimer;
        }

        /// <summary>
        /// Convert.ToByte throws OverflowException for slot indexes above 255. The batch methods
        /// below cast with (byte) instead, so 256 silently becomes slot 0 there.
        /// </summary>
        public async Task<EnapiDeviceTypeSuppressionTimer> GetDeviceTypeSuppressionTimer(UInt32 slotIndex)
        {
            var queryObject = new GetEnapiDeviceTypeSuppressionTimer(Convert.ToByte(slotIndex));
            await QueryDataObject(queryObject);
            return queryObject.DeviceTypeSuppressionTimer;
        }

        /// <summary>
        /// All slots are requested in one packet and the results follow the input order. An empty
        /// input gives null, not an empty array.
        /// </summary>
        public async Task<EnapiDeviceTypeSuppressionTimer[]> GetDeviceTypeSuppressionTimers(UInt32[] slotIndexes)
        {
            var queryObjects = new List<GetEnapiDeviceTypeSuppressionTimer>();
            foreach (var slotIndexUInt in slotIndexes)
            {
                var slotIndex = (byte)slotIndexUInt;
                queryObjects.Add(new GetEnapiDeviceTypeSuppressionTimer(slotIndex));
            }

            await QueryDataObjects(queryObjects.ToArray());

            var results = new List<EnapiDeviceTypeSuppressionTimer>();
            for (var i = 0; i < queryObjects.Count; i++)
            {
                results.Add(queryObjects[i].DeviceTypeSuppressionTimer);
            }
            return (results.Count > 0) ? results.ToArray() : null;
        }

        /// <summary>
        /// Two phases: one query for the number of used slots, then a slot-by-slot scan until that
        /// many filled slots are found.
        /// </summary>
        public async Task<EnapiDeviceTypeSuppressionTimer[]> GetDeviceTypeSuppressionTimers()
        {
            // Get number of used slots first
            var nbrOfUsedSlots = await GetDeviceTypeSuppressionTimerUsedSlots();

            return await GetDeviceTypeSuppressionTimers(nbrOfUsedSlots);
        }

        /// <summary>
        /// Walks slot indexes upward from 0 with one round trip per slot. Null results and slots
        /// marked SLOT_INDEX_UNUSED are skipped until nbrOfUsedSlots entries are collected. For
        /// example, a count of 2 with filled slots 0 and 3 queries slots 0, 1, 2 and 3. A count of
        /// zero returns null without any query. If fewer filled slots exist than counted, index 256
        /// makes Convert.ToByte throw and ends the scan.
        /// </summary>
        public async Task<EnapiDeviceTypeSuppressionTimer[]> GetDeviceTypeSuppressionTimers(UInt32 nbrOfUsedSlots)
        {
            var deviceTypeSuppressionTimers = new List<EnapiDeviceTypeSuppressionTimer>();
            var slotIndex = 0U;
            while (deviceTypeSuppressionTimers.Count < nbrOfUsedSlots)
            {
                var deviceTypeSuppressionTimer = await GetDeviceTypeSuppressionTimer(slotIndex++);
                if (deviceTypeSuppressionTimer != null && deviceTypeSuppressionTimer.SlotIndex != EnapiDeviceTypeSuppressionTimer.SLOT_INDEX_UNUSED)
                {
                    deviceTypeSuppressionTimers.Add(deviceTypeSuppressionTimer);
                }
            }
            return (deviceTypeSuppressionTimers.Count > 0) ? deviceTypeSuppressionTimers.ToArray() : null;
        }

        /// <summary>
        /// Only the SlotIndex of the given timer is used; its other fields are ignored.
        /// </summary>
        public async Task<EnapiDeviceTypeSuppressionTimer> DeleteDeviceTypeSuppressionTimer(EnapiDeviceTypeSuppressionTimer deviceTypeSuppressionTimer)
        {
            return await DeleteDeviceTypeSuppressionTimer(deviceTypeSuppressionTimer.SlotIndex);
        }

        public async Task<EnapiDeviceTypeSuppressionTimer> DeleteDeviceTypeSuppressionTimer(UInt32 slotIndex)
        {
            var queryObject = new DeleteEnapiDeviceTypeSuppressionTimer(Convert.ToByte(slotIndex));
            await QueryDataObject(queryObject);
            return queryObject.DeviceTypeSuppressionTimer;
        }

        /// <summary>
        /// Deletes all listed slots in one packet and returns what the device sends back per slot,
        /// in input order. An empty input gives null.
        /// </summary>
        public async Task<EnapiDeviceTypeSuppressionTimer[]> DeleteDeviceTypeSuppressionTimers(UInt32[] slotIndexes)
        {
            var queryObjects = new List<DeleteEnapiDeviceTypeSuppressionTimer>();
            foreach (var slotIndexUInt in slotIndexes)
            {
                var slotIndex = (byte)slotIndexUInt;
                queryObjects.Add(new DeleteEnapiDeviceTypeSuppressionTimer(slotIndex));
            }

            await QueryDataObjects(queryObjects.ToArray());

            var results = new List<EnapiDeviceTypeSuppressionTimer>();
            for (var i = 0; i < queryObjects.Count; i++)
            {
                results.Add(queryObjects[i].DeviceTypeSuppressionTimer);
            }
            return (results.Count > 0) ? results.ToArray() : null;
        }

        public async Task DeleteAllDeviceTypeSuppressionTimers()
        {
            var queryObject = new DeleteAllEnapiDeviceTypeSuppressionTimers();
            // Must use longer than 40 s timeout
            await QueryDataObject(queryObject, 60000);
        }

        public async Task<EnapiCustomMeterSuppressionTimer> GetCustomMeterSuppressionTimer(string manufacturerCode, string identificationNumber, byte version, MbusDeviceType deviceType)
        {
            return await GetCustomMeterSuppressionTimer(new EnapiCustomMeterSuppressionTimer
            {
                ManufacturerCode = manufacturerCode,
                IdentificationNumber = identificationNumber,
                Version = version,
                DeviceType = deviceType
            });
        }

        /// <summary>
        /// The passed object is given to the query object as the lookup key, and the matching timer
        /// is read back from the query.
        /// </summary>
        public async Task<EnapiCustomMeterSuppressionTimer> GetCustomMeterSuppressionTimer(EnapiCustomMeterSuppressionTimer customMeterSuppressionTimer)
        {
            var queryObject = new GetEnapiCustomMeterSuppressionTimer(customMeterSuppressionTimer);
            await QueryDataObject(queryObject);
            return queryObject.CustomMeterSuppressionTimer;
        }

        public async Task<UInt32> SetCustomMeterSuppressionTimer(string manufacturerCode, string identificationNumber, byte version, MbusDeviceType deviceType, byte suppressionTimerIndex)
        {
            return await SetCustomMeterSuppressionTimer(new EnapiCustomMeterSuppressionTimer
            {
                ManufacturerCode = manufacturerCode,
                IdentificationNumber = identificationNumber,
                Version = version,
                DeviceType = deviceType,
                SuppressionTimerIndex = suppressionTimerIndex
            });
        }

        /// <summary>
        /// Writes suppressionTimerIndex into the caller's object before sending, so the argument is
        /// changed as a side effect.
        /// </summary>
        public async Task<UInt32> SetCustomMeterSuppressionTimer(EnapiCustomMeterSuppressionTimer customMeterSuppressionTimer, byte suppressionTimerIndex)
        {
            customMeterSuppressionTimer.SuppressionTimerIndex = suppressionTimerIndex;
            return await SetCustomMeterSuppressionTimer(customMeterSuppressionTimer);
        }
        /// <summary>
        /// Returns the number of affected slots reported back, not the timer itself.
        /// </summary>
        public async Task<UInt32> SetCustomMeterSuppressionTimer(EnapiCustomMeterSuppressionTimer customMeterSuppressionTimer)
        {
            var queryObject = new SetEnapiCustomMeterSuppressionTimer(customMeterSuppressionTimer);
            await QueryDataObject(queryObject);
            // Return number of slots affected
            return queryObject.NbrOfAffectedSlots;
        }

        /// <summary>
        /// Passes 255 to the same query type that GetSuppressionTimerIndex uses for a single index,
        /// and returns the whole array that comes back.
        /// </summary>
        public async Task<EnapiSuppressionTimerIndex[]> GetAllSuppressionTimerIndexes()
        {
            var queryObject = new GetEnapiSuppressionTimerIndexes(255);
            await QueryDataObject(queryObject);
            return queryObject.SuppressionTimerIndexes;
        }

        public async Task<EnapiSuppressionTimerIndex> GetSuppressionTimerIndex(UInt32 timerIndex)
        {
            var queryObject = new GetEnapiSuppressionTimerIndexes(Convert.ToByte(timerIndex));
            await QueryDataObject(queryObject);
            // A reply with zero or several entries for a single index is treated as invalid, not
            // as empty.
            if (queryObject.SuppressionTimerIndexes.Length != 1)
            {
                throw new Exception(Resources.Enapi.MissingOrInvalidResponseData);
            }
            return queryObject.SuppressionTimerIndexes[0];
        }

        public async Task<EnapiSuppressionTimerIndex> SetSuppressionTimerIndex(EnapiSuppressionTimerIndex suppressionTimerIndex)
        {
            var queryObject = new SetEnapiSuppressionTimerIndex(suppressionTimerIndex);
            await QueryDataObject(queryObject);
            if (queryObject.SuppressionTimerIndexes.Length != 1)
            {
                throw new Exception(Resources.Enapi.MissingOrInvalidResponseData);
            }
            return queryObject.SuppressionTimerIndexes[0];
        }

        /// <summary>
        /// All entries are sent in one packet and the results are checked afterwards. A miscount in
        /// any reply throws only after the whole batch has already been exchanged.
        /// </summary>
        public async Task<EnapiSuppressionTimerIndex[]> SetSuppressionTimerIndexes(EnapiSuppressionTimerIndex[] suppressionTimerIndexes)
        {
            var queryObjects = new List<SetEnapiSuppressionTimerIndex>();
            foreach (var suppressionTimerIndex in suppressionTimerIndexes)
            {
                queryObjects.Add(new SetEnapiSuppressionTimerIndex(suppressionTimerIndex));
            }

            await QueryDataObjects(queryObjects.ToArray());

            var results = new List<EnapiSuppressionTimerIndex>();
            for (var i = 0; i < queryObjects.Count; i++)
            {
                var queryObjectsSuppressionTimerIndexes = queryObjects[i].SuppressionTimerIndexes;
                if (queryObjectsSuppressionTimerIndexes.Length != 1)
                {
                    throw new Exception(Resources.Enapi.MissingOrInvalidResponseData);
                }
                results.Add(queryObjectsSuppressionTimerIndexes[0]);
            }
            return results.ToArray();
        }

        public async Task<UInt16> GetStartupReedTimer()
        {
            var queryObject = new GetEnapiStartupReedTimer();
            await QueryDataObject(queryObject);
            return queryObject.StartupReedTimer;
        }

        public async Task<UInt16> SetStartupReedTimer(UInt16 startupReedTimer)
        {
            var queryObject = new SetEnapiStartupReedTimer(startupReedTimer);
            await QueryDataObject(queryObject);
            return queryObject.StartupReedTimer;
        }

        public async Task<UInt16> GetAlarm()
        {
            var queryObject = new GetEnapiAlarm(1); // Only read alarm register 1
            await QueryDataObject(queryObject);
            return queryObject.Flags;
        }

        /// <summary>
        /// The listen and pause values come from one query and are returned together.
        /// </summary>
        public async Task<EnapiListenPauseTimer> GetListenTimer()
        {
            var queryObject = new GetEnapiListenTimer();
            await QueryDataObject(queryObject);
            return new EnapiListenPauseTimer
            {
                ListenTimer = queryObject.ListenTimer,
                PauseTimer = queryObject.PauseTimer
            };
        }

        /// <summary>
        /// Both timer values are sent in one command, so both are always written together.
        /// </summary>
        public async Task<EnapiListenPauseTimer> SetListenTimer(EnapiListenPauseTimer listenTimer)
        {
            var queryObject = new SetEnapiListenTimer(listenTimer.ListenTimer, listenTimer.PauseTimer);
            await QueryDataObject(queryObject);
            return new EnapiListenPauseTimer
            {
                ListenTimer = queryObject.ListenTimer,
                PauseTimer = queryObject.PauseTimer
            };
        }

        /// <summary>
        /// Three different query types share one packet and one timeout. If any of them is missing,
        /// the whole call fails together.
        /// </summary>
        public async Task<EnapiTimers> GetAllTimers()
        {
            var listenTimerQueryObject = new GetEnapiListenTimer();
            var startupReedTimerQueryObject = new GetEnapiStartupReedTimer();
            var suppressionTimerQueryObject = new GetEnapiGlobalSuppressionTimer();
            await QueryDataObjects(new AbstractEnapiQueryObject[]
            {
                listenTimerQueryObject, startupReedTimerQueryObject, suppressionTimerQueryObject
            });
            return new EnapiTimers
            {
                ListenTimer = listenTimerQueryObject.ListenTimer,
                PauseTimer = listenTimerQueryObject.PauseTimer,
                StartupReedTimer = startupReedTimerQueryObject.StartupReedTimer,
                SuppressionTimer = suppressionTimerQueryObject.SuppressionTimer
            };
        }

        public async Task<Byte> GetMinRssi()
        {
            var queryObject = new GetEnapiMinRssi();
            await QueryDataObject(queryObject);
            return queryObject.RSSI;
        }

        public async Task<Byte> SetMinRssi(Byte minRssi)
        {
            var queryObject = new SetEnapiMinRssi(minRssi);
            await QueryDataObject(queryObject);
            return queryObject.RSSI;
        }

        public async Task<bool> GetOnlyRouteLongestPackets()
        {
            var queryObject = new GetEnapiOnlyRouteLongPackets();
            await QueryDataObject(queryObject);
            return queryObject.OnlyRouteLongestPackets;
        }

        public async Task<bool> SetOnlyRouteLongestPackets(bool routeLongestPackets)
        {
            var queryObject = new SetEnapiOnlyRouteLongPackets(routeLongestPackets);
            await QueryDataObject(queryObject);
            return queryObject.OnlyRouteLongestPackets;
        }

        public async Task<EnapiEncryptionMode> GetEncryptionMode()
        {
            var queryObject = new GetEnapiEncryptionMode();
            await QueryDataObject(queryObject);
            return queryObject.Mode;
        }

        public async Task<EnapiEncryptionMode> SetEncryptionMode(EnapiEncryptionMode mode)
        {
            var queryObject = new SetEnapiEncryptionMode(mode);
            await QueryDataObject(queryObject);
            return queryObject.Mode;
        }

        public async Task<EnapiRouteMessagesMode> GetRouteMessages()
        {
            var queryObject = new GetEnapiRouteMessages();
            await QueryDataObject(queryObject);
            return queryObject.Mode;
        }

        public async Task<EnapiRouteMessagesMode> SetRouteMessages(EnapiRouteMessagesMode mode)
        {
            var queryObject = new SetEnapiRouteMessages(mode);
            await QueryDataObject(queryObject);
            return queryObject.Mode;
        }

        public async Task<bool> GetAppendRssi()
        {
            var queryObject = new GetEnapiAppendRssi();
            await QueryDataObject(queryObject);
            return queryObject.Append;
        }

        public async Task<bool> SetAppendRssi(bool appendRssi)
        {
            var queryObject = new SetEnapiAppendRssi(appendRssi);
            await QueryDataObject(queryObject);
            return queryObject.Append;
        }

        public async Task<bool> GetAutomaticMeterInstallation()
        {
            var queryObject = new GetEnapiAutomaticMeterInstallation();
            await QueryDataObject(queryObject);
            return queryObject.Enabled;
        }

        public async Task<bool> SetAutomaticMeterInstallation(bool enabled)
        {
            var queryObject = new SetEnapiAutomaticMeterInstallation(enabled);
            await QueryDataObject(queryObject);
            return queryObject.Enabled;
        }

        public async Task<bool> GetAutomaticMeterListClear()
        {
            var queryObject = new GetEnapiAutomaticMeterListClear();
            await QueryDataObject(queryObject);
            return queryObject.Enabled;
        }

        public async Task<bool> SetAutomaticMeterListClear(bool enabled)
        {
            var queryObject = new SetEnapiAutomaticMeterListClear(enabled);
            await QueryDataObject(queryObject);
            return queryObject.Enabled;
        }

        public async Task<bool> GetAsyncSyncSupression()
        {
            var queryObject = new GetEnapiAsyncSyncSupression();
            await QueryDataObject(queryObject);
            return queryObject.Enabled;
        }

        public async Task<bool> SetAsyncSyncSupression(bool enabled)
        {
            var queryObject = new SetEnapiAsyncSyncSupression(enabled);
            await QueryDataObject(queryObject);
            return queryObject.Enabled;
        }

        public async Task<bool> GetIgnoreDutyCycle()
        {
            var queryObject = new GetEnapiIgnoreDutyCycle();
            await QueryDataObject(queryObject);
            return queryObject.Ignored;
        }

        public async Task<bool> SetIgnoreDutyCycle(bool ignored)
        {
            var queryObject = new SetEnapiIgnoreDutyCycle(ignored);
            await QueryDataObject(queryObject);
            return queryObject.Ignored;
        }

        public async Task<UInt32> GetSensorRoutingUsedSlots()
        {
            var queryObject = new GetEnapiSensorRoutingUsedSlots();
            await QueryDataObject(queryObject);
            return queryObject.NbrOfUsedSlots;
        }

        /// <summary>
        /// Adds the list in one command and returns the ResponseMeters the query object holds after
        /// the reply.
        /// </summary>
        public async Task<EnapiSensorRoutingMeter[]> AddSensorRoutingMeters(EnapiSensorRoutingMeter[] meters)
        {
            var queryObject = new AddEnapiSensorRoutingMeters(meters);
            await QueryDataObject(queryObject);
            return queryObject.ResponseMeters;
        }

        /// <summary>
        /// startIndex picks where the device starts listing. How many meters one reply holds
        /// depends on the query object, so callers page through by calling again with a new start
        /// index.
        /// </summary>
        public async Task<EnapiSensorRoutingMeter[]> GetSensorRoutingMeters(UInt16 startIndex)
        {
            var queryObject = new GetEnapiSensorRoutingMeters(startIndex);
            await QueryDataObject(queryObject);
            return queryObject.ResponseMeters;
        }

        /// <summary>
        /// The final timeout is raised to 120000 ms for the bulk delete. As everywhere else,
        /// earlier retry attempts still use DefaultRetryTimeoutMillis.
        /// </summary>
        public async Task<EnapiSensorRoutingMeter[]> DeleteSensorRoutingMeters(EnapiSensorRoutingMeter[] meters)
        {
            var queryObject = new DeleteEnapiSensorRoutingMeters(meters);
            await QueryDataObject(queryObject, 120000);
            return queryObject.ResponseMeters;
        }

        /// <summary>
        /// Deleting all entries gets a 180000 ms final timeout, the longest one in this class.
        /// </summary>
        public async Task DeleteAllSensorRoutingMeters()
        {
            var queryObject = new DeleteAllEnapiSensorRoutingMeters();
            await QueryDataObject(queryObject, 180000);
        }

        public async Task<UInt32> GetWiredMeterRoutingUsedSlots()
        {
            var queryObject = new GetEnapiWiredMeterRoutingUsedSlots();
            await QueryDataObject(queryObject);
            return queryObject.NbrOfUsedSlots;
        }

        public async Task<EnapiWiredMeterSearchStatus> GetWiredMeterSearchStatus()
        {
            var queryObject = new GetEnapiWiredMeterSearchStatus();
            await QueryDataObject(queryObject);
            return queryObject.SearchStatus;
        }

        public async Task<EnapiWiredMeterSearchStatus> SetWiredMeterSearchStatus(EnapiWiredMeterSearchStatus scanStatus)
        {
            var queryObject = new SetEnapiWiredMeterSearchStatus(scanStatus);
            await QueryDataObject(queryObject);
            return queryObject.SearchStatus;
        }

        public async Task<EnapiWiredMeterRouting[]> GetWiredMeterRoutings(UInt16 startIndex)
        {
            var queryObject = new GetEnapiWiredMeterRoutings(startIndex);
            await QueryDataObject(queryObject);
            return queryObject.ResponseMeters;
        }

        /// <summary>
        /// Same 120000 ms final timeout as the sensor routing delete.
        /// </summary>
        public async Task<EnapiWiredMeterRouting[]> DeleteWiredMeterRoutings(EnapiWiredMeterRouting[] meters)
        {
            var queryObject = new DeleteEnapiWiredMeterRoutings(meters);
            await QueryDataObject(queryObject, 120000);
            return queryObject.ResponseMeters;
        }

        /// <summary>
        /// Same 180000 ms final timeout as DeleteAllSensorRoutingMeters.
        /// </summary>
        public async Task DeleteAllWiredMeterRoutings()
        {
            var queryObject = new DeleteAllEnapiWiredMeterRoutings();
            await QueryDataObject(queryObject, 180000);
        }

        /// <summary>
        /// Nothing is returned; completion is signalled only by the lack of an exception.
        /// </summary>
        public async Task EraseFlash(EnapiEraseFlash eraseFlash)
        {
            var queryObject = new SetEnapiEraseFlash(eraseFlash);
            await QueryDataObject(queryObject);
        }

        public async Task<byte> SetWiredResponseTime(byte seconds)
        {
            var queryObject = new SetEnapiWiredResponseTime(seconds);
            await QueryDataObject(queryObject);
            return queryObject.Seconds;
        }

        public async Task<byte> GetWiredResponseTime()
        {
            var queryObject = new GetEnapiWiredResponseTime();
            await QueryDataObject(queryObject);
            return queryObject.Seconds;
        }

        public async Task<byte> GetAntennaGain()
        {
            var queryObject = new GetEnapiAntennaGain();
            await QueryDataObject(queryObject);
            return queryObject.AntennaGain;
        }

        public async Task<byte> SetAntennaGain(byte value)
        {
            var queryObject = new SetEnapiAntennaGain(value);
            await QueryDataObject(queryObject);
            return queryObject.AntennaGain;
        }

        public async Task<string> GetNextHopRepeaterId()
        {
            var queryObject = new GetEnapiNextHopRepeater();
            await QueryDataObject(queryObject);
            return queryObject.NextHopRepeaterId;
        }

        public async Task<string> SetNextHopRepeaterId(string NextHopRepeaterId)
        {
            var queryObject = new SetEnapiNextHopRepeater(NextHopRepeaterId);
            await QueryDataObject(queryObject);
            return queryObject.NextHopRepeaterId;
        }

        public async Task<string> GetAcceptedRepeaterId(byte acceptedRepeaterIndex)
        {
            var queryObject = new GetEnapiAcceptedRepeater(acceptedRepeaterIndex);
            await QueryDataObject(queryObject);
            return queryObject.RepeaterId;
        }

        /// <summary>
        /// One packet for all indexes; the identifiers are returned in the order of the input
        /// indexes.
        /// </summary>
        public async Task<string[]> GetAcceptedRepeaterIds(byte[] acceptedRepeaterIndexes)
        {
            var queryObjects = new List<GetEnapiAcceptedRepeater>();
            foreach (var acceptedRepeaterIndex in acceptedRepeaterIndexes)
            {
                queryObjects.Add(new GetEnapiAcceptedRepeater(acceptedRepeaterIndex));
            }

            await QueryDataObjects(queryObjects.ToArray());

            var results = new List<string>();
            for (var i = 0; i < queryObjects.Count; i++)
            {
                results.Add(queryObjects[i].RepeaterId);
            }
            return results.ToArray();
        }

        public async Task<string> SetAcceptedRepeaterId(byte acceptedRepeaterIndex, string acceptedRepeaterId)
        {
            var queryObject = new SetEnapiAcceptedRepeater(acceptedRepeaterIndex, acceptedRepeaterId);
            await QueryDataObject(queryObject);
            return queryObject.RepeaterId;
        }

        public async Task<EnapiManufacturerToRoute> GetManufacturerToRoute(byte index)
        {
            var queryObject = new GetEnapiManufacturerToRoute(index);
            await QueryDataObject(queryObject);
            return queryObject.ManufacturerToRoute;
        }

        public async Task<EnapiManufacturerToRoute> SetManufacturerToRoute(EnapiManufacturerToRoute manufacturerToRoute)
        {
            var queryObject = new SetEnapiManufacturerToRoute(manufacturerToRoute);
            await QueryDataObject(queryObject);
            return queryObject.ManufacturerToRoute;
        }

        /// <summary>
        /// Batch form of GetManufacturerToRoute, using one packet and keeping the input order.
        /// </summary>
        public async Task<EnapiManufacturerToRoute[]> GetManufacturersToRoute(byte[] indexes)
        {
            var queryObjects = new List<GetEnapiManufacturerToRoute>();
            foreach (var index in indexes)
            {
                queryObjects.Add(new GetEnapiManufacturerToRoute(index));
            }

            await QueryDataObjects(queryObjects.ToArray());

            var results = new List<EnapiManufacturerToRoute>();
            for (var i = 0; i < queryObjects.Count; i++)
            {
                results.Add(queryObjects[i].ManufacturerToRoute);
            }
            return results.ToArray();
        }

        public async Task<byte> GetMaxHops()
        {
            var queryObject = new GetEnapiMaxHops();
            await QueryDataObject(queryObject);
            return queryObject.MaxHops;
        }

        public async Task<byte> SetMaxHops(byte maxHops)
        {
            var queryObject = new SetEnapiMaxHops(maxHops);
            await QueryDataObject(queryObject);
            return queryObject.MaxHops;
        }

        /// <summary>
        /// Uses the normal timeout rules. The result is the flag the query object reports, and a
        /// missing reply still throws.
        /// </summary>
        public async Task<bool> FactoryReset()
        {
            var queryObject = new EnapiFactoryReset();
            await QueryDataObject(queryObject);
            return queryObject.SuccessfullyReset;
        }

        /// <summary>
        /// Unlike ApplyFirmware, a missing reply here is not expected and surfaces as a timeout
        /// exception.
        /// </summary>
        public async Task RestartCpu()
        {
            var queryObject = new EnapiRestartCpu();
            await QueryDataObject(queryObject);
        }

        public async Task<EnapiDeviceId> GetDeviceId()
        {
            var queryObject = new GetEnapiDeviceId();
            await QueryDataObject(queryObject);
            return queryObject.DeviceId;
        }

        public async Task<EnapiMiotyFormat> GetMiotyFormat()
        {
            var queryObject = new GetEnapiMiotyFormat();
            await QueryDataObject(queryObject);
            return queryObject.Format;
        }

        public async Task<EnapiMiotyFormat> SetMiotyFormat(EnapiMiotyFormat format)
        {
            var queryObject = new SetEnapiMiotyFormat(format);
            await QueryDataObject(queryObject);
            return queryObject.Format;
        }

        public async Task<EnapiLbtMiotyBridge> GetLbtMiotyBridge()
        {
            var queryObject = new GetEnapiLbtMiotyBridge();
            await QueryDataObject(queryObject);
            return queryObject.LbtMiotyBridge;
        }

        public async Task<EnapiLbtMiotyBridge> SetLbtMiotyBridge(EnapiLbtMiotyBridge lbtMiotyBridge)
        {
            var queryObject = new SetEnapiLbtMiotyBridge(lbtMiotyBridge);
            await QueryDataObject(queryObject);
            return queryObject.LbtMiotyBridge;
        }

        public async Task<bool> SendMiotyTestPacket()
        {
            var queryObject = new EnapiSendMiotyTestPacket();
            await QueryDataObject(queryObject);
            return queryObject.Successful;
        }

        public async Task<EnapiModemUploadTime> GetModemUploadTime()
        {
            var queryObject = new GetEnapiModemUploadTime();
            await QueryDataObject(queryObject);
            return queryObject.ModemUploadTime;
        }

        public async Task<EnapiModemUploadTime> SetModemUploadTime(EnapiModemUploadTime modemUploadTime)
        {
            var queryObject = new SetEnapiModemUploadTime(modemUploadTime);
            await QueryDataObject(queryObject);
            return queryObject.ModemUploadTime;
        }

        public async Task<UInt16> GetRandomModemUploadTime()
        {
            var queryObject = new GetEnapiRandomModemUploadTime();
            await QueryDataObject(queryObject);
            return queryObject.RandomModemUploadTime;
        }

        public async Task<UInt16> SetRandomModemUploadTime(UInt16 randomModemUploadTime)
        {
            var queryObject = new SetEnapiRandomModemUploadTime(randomModemUploadTime);
            await QueryDataObject(queryObject);
            return queryObject.RandomModemUploadTime;
        }

        public async Task<EnapiModemTransportType> GetModemTransportType()
        {
            var queryObject = new GetEnapiModemTransportType();
            await QueryDataObject(queryObject);
            return queryObject.ModemTransportType;
        }

        public async Task<EnapiModemTransportType> SetModemTransportType(EnapiModemTransportType modemTransportType)
        {
            var queryObject = new SetEnapiModemTransportType(modemTransportType);
            await QueryDataObject(queryObject);
            return queryObject.ModemTransportType;
        }

        public async Task<EnapiTransportTypeTemplates> GetTransportTypeTemplates()
        {
            var queryObject = new GetEnapiTransportTypeTemplate();
            await QueryDataObject(queryObject);
            return queryObject.TransportTypeTemplates;
        }

        public async Task<EnapiTransportTypeTemplates> SetTransportTypeTemplates(EnapiTransportTypeTemplates transportTypeTemplates)
        {
            var queryObject = new SetEnapiTransportTypeTemplate(transportTypeTemplates);
            await QueryDataObject(queryObject);
            return queryObject.TransportTypeTemplates;
        }

        public async Task<bool> GetHttpAuthentication()
        {
            var queryObject = new GetEnapiHttpAuthentication();
            await QueryDataObject(queryObject);
            return queryObject.Enabled;
        }

        public async Task<bool> SetHttpAuthentication(bool enabled)
        {
            var queryObject = new SetEnapiHttpAuthentication(enabled);
            await QueryDataObject(queryObject);
            return queryObject.Enabled;
        }

        public async Task<EnapiHttpPostContentType> GetHttpPostContentType()
        {
            var queryObject = new GetEnapiHttpPostContentType();
            await QueryDataObject(queryObject);
            return queryObject.Type;
        }

        public async Task<EnapiHttpPostContentType> SetHttpPostContentType(EnapiHttpPostContentType type)
        {
            var queryObject = new SetEnapiHttpPostContentType(type);
            await QueryDataObject(queryObject);
            return queryObject.Type;
        }

        /// <summary>
        /// Uses a 1000 ms final timeout by default, while SetWiredDataUart uses
        /// DefaultFinalTimeoutMillis.
        /// </summary>
        public async Task<bool> GetWiredDataUart(int timeoutMillis = 1000)
        {
            var queryObject = new GetEnapiWiredDataUart();
            await QueryDataObject(queryObject, timeoutMillis);
            return queryObject.Enabled;
        }


        public async Task<bool> SetWiredDataUart(bool enabled)
        {
            var queryObject = new SetEnapiWiredDataUart(enabled);
            await QueryDataObject(queryObject);
            return queryObject.Enabled;
        }

        public async Task<EnapiNetworkInterfaceType> GetNetworkInterfaceType()
        {
            var queryObject = new GetEnapiNetworkInterfaceType();
            await QueryDataObject(queryObject);
            return queryObject.NetworkInterfaceType;
        }

        public async Task<EnapiUsedNetworkInterfaceType> GetUsedNetworkInterfaceType()
        {
            var queryObject = new GetEnapiUsedNetworkInterfaceType();
            await QueryDataObject(queryObject);
            return queryObject.UsedNetworkInterfaceType;
        }

        public async Task<EnapiNetworkInterfacePolicy> GetNetworkInterfacePolicy()
        {
            var queryObject = new GetEnapiNetworkInterfacePolicy();
            await QueryDataObject(queryObject);
            return queryObject.NetworkInterfacePolicy;
        }

        public async Task<EnapiNetworkInterfacePolicy> SetNetworkInterfacePolicy(EnapiNetworkInterfacePolicy policy)
        {
            var queryObject = new SetEnapiNetworkInterfacePolicy(policy);
            await QueryDataObject(queryObject);
            return queryObject.NetworkInterfacePolicy;
        }

        public async Task<byte> GetMinModemCommUploadInterval()
        {
            var queryObject = new GetEnapiMinModemCommUploadInterval();
            await QueryDataObject(queryObject);
            return queryObject.MinInterval;
        }

        public async Task<byte> SetMinModemCommUploadInterval(byte minInterval)
        {
            var queryObject = new SetEnapiMinModemCommUploadInterval(minInterval);
            await QueryDataObject(queryObject);
            return queryObject.MinInterval;
        }

        public async Task<ushort> GetModemConfigUptime()
        {
            var queryObject = new GetEnapiModemConfigUptime();
            await QueryDataObject(queryObject);
            return queryObject.ConfigUptime;
        }

        public async Task<ushort> SetModemConfigUptime(ushort configUptime)
        {
            var queryObject = new SetEnapiModemConfigUptime(configUptime);
            await QueryDataObject(queryObject);
            return queryObject.ConfigUptime;
        }

        /// <summary>
        /// The certificate type picks which header is requested.
        /// </summary>
        public async Task<EnapiCertificateFileHeader> GetCertificateFileHeader(EnapiCertificateType type)
        {
            var queryObject = new GetEnapiCertificateFileHeader(type);
            await QueryDataObject(queryObject);
            return queryObject.CertificateFileHeader;
        }

        public async Task<EnapiCertificateFileHeader> SetCertificateFileHeader(EnapiCertificateFileHeader fileHeader)
        {
            var queryObject = new SetEnapiCertificateFileHeader(fileHeader);
            await QueryDataObject(queryObject);
            return queryObject.CertificateFileHeader;
        }

        public async Task<EnapiCertificateTimestamps> GetCertificateTimestamps()
        {
            var queryObject = new GetEnapiCertificateTimestamps();
            await QueryDataObject(queryObject);
            return new EnapiCertificateTimestamps
            {
                RootCertificateAppliedTimestamp = queryObject.RootCertificateAppliedTimestamp,
                RootCertificateFileHeaderTimestamp = queryObject.RootCertificateFileHeaderTimestamp,
                ClientCertificateAppliedTimestamp = queryObject.ClientCertificateAppliedTimestamp,
                ClientCertificateFileHeaderTimestamp = queryObject.ClientCertificateFileHeaderTimestamp,
                ClientKeyCertificateAppliedTimestamp = queryObject.ClientKeyCertificateAppliedTimestamp,
                ClientKeyCertificateFileHeaderTimestamp = queryObject.ClientKeyCertificateFileHeaderTimestamp
            };
        }

        /// <summary>
        /// Sends one block starting at offset. It returns the Completed flag and NbrOfBytesSent
        /// read back from the query object.
        /// </summary>
        public async Task<EnapiCertificateSendDataResult> SendCertificateData(EnapiCertificateType type, byte[] data, ushort offset)
        {
            var queryObject = new SendEnapiCertificateData(type, data, offset);
            await QueryDataObject(queryObject);
            return new EnapiCertificateSendDataResult { Completed = queryObject.Completed, NbrOfBytesSent = queryObject.NbrOfBytesSent };
        }

        /// <summary>
        /// The three timestamps go out together in one command.
        /// </summary>
        public async Task ApplyCertificates(uint rootCertificateTimestamp, uint clientCertificateTimestamp, uint clientKeyCertificateTimestamp)
        {
            var queryObject = new ApplyEnapiCertificates(rootCertificateTimestamp, clientCertificateTimestamp, clientKeyCertificateTimestamp);
            await QueryDataObject(queryObject);
        }

        public async Task<EnapiModemCommSettings> GetModemCommSettings()
        {
            var queryObject = new GetEnapiModemCommSettings();
            await QueryDataObject(queryObject);
            return new EnapiModemCommSettings
            {
                Host = queryObject.Host,
                Port = queryObject.Port,
                Username = queryObject.User,
                Password = queryObject.Password
            };
        }

        /// <summary>
        /// Username on the record maps to User on the query object, both when sending and when
        /// reading back.
        /// </summary>
        public async Task<EnapiModemCommSettings> SetModemCommSettings(EnapiModemCommSettings mqttSettings)
        {
            var queryObject = new SetEnapiModemCommSettings(mqttSettings.Host, mqttSettings.Port, mqttSettings.Username, mqttSettings.Password);
            await QueryDataObject(queryObject);
            return new EnapiModemCommSettings
            {
                Host = queryObject.Host,
                Port = queryObject.Port,
                Username = queryObject.User,
                Password = queryObject.Password
            };
        }

        public async Task<string> GetModemCommParam()
        {
            var queryObject = new GetEnapiModemCommParam();
            await QueryDataObject(queryObject);
            return queryObject.Param;
        }

        public async Task<string> SetModemCommParam(string param)
        {
            var queryObject = new SetEnapiModemCommParam(param);
            await QueryDataObject(queryObject);
            return queryObject.Param;
        }

        public async Task<bool> GetModemCommAlwaysOnline()
        {
            var queryObject = new GetEnapiModemCommAlwaysOnline();
            await QueryDataObject(queryObject);
            return queryObject.Enabled;
        }

        public async Task<bool> SetModemCommAlwaysOnline(bool enabled)
        {
            var queryObject = new SetEnapiModemCommAlwaysOnline(enabled);
            await QueryDataObject(queryObject);
            return queryObject.Enabled;
        }

        /// <summary>
        /// Sends a command with no payload values and returns nothing but success or an exception.
        /// </summary>
        public async Task ApplyModemCommSettings()
        {
            var queryObject = new EnapiApplyModemCommSettings();
            await QueryDataObject(queryObject);
        }

        public async Task<EnapiInternetSecurity> GetInternetSecurity()
        {
            var queryObject = new GetEnapiInternetSecurity();
            await QueryDataObject(queryObject);
            return new EnapiInternetSecurity
            {
                Tls = queryObject.Tls,
                Authmode = queryObject.Authmode,
                SNI = queryObject.SNI
            };
        }

        public async Task<EnapiInternetSecurity> SetInternetSecurity(EnapiInternetSecurity internetSecurity)
        {
            var queryObject = new SetEnapiInternetSecurity(internetSecurity.Tls, internetSecurity.Authmode, internetSecurity.SNI);
            await QueryDataObject(queryObject);
            return new EnapiInternetSecurity
            {
                Tls = queryObject.Tls,
                Authmode = queryObject.Authmode,
                SNI = queryObject.SNI
            };
        }

        public async Task<EnapiInternetSettings> GetInternetSettings()
        {
            var queryObject = new GetEnapiInternetSettings();
            await QueryDataObject(queryObject);
            return new EnapiInternetSettings
            {
                APN = queryObject.APN,
                NTP = queryObject.NTP
            };
        }

        public async Task<EnapiInternetSettings> SetInternetSettings(EnapiInternetSettings internetSettings)
        {
            var queryObject = new SetEnapiInternetSettings(internetSettings.APN, internetSettings.NTP);
            await QueryDataObject(queryObject);
            return new EnapiInternetSettings
            {
                APN = queryObject.APN,
                NTP = queryObject.NTP
            };
        }

        /// <summary>
        /// Creates one upgrade query per entry in Mcus and sends them all in one packet under one
        /// timeout.
        /// </summary>
        public async Task UpgradeBridge(EnapiUpgradeBridgeParams parameters)
        {
            var queryObjects = parameters.Mcus.Select(p => { return new EnapiUpgradeBridge(p); }).ToArray();
            await QueryDataObjects(queryObjects);
        }

        public async Task UpgradeBridgeModem(EnapiUpgradeBridgeModemParams parameters)
        {
            var queryObject = new EnapiUpgradeBridgeModem(parameters.FirmwareUrl);
            await QueryDataObject(queryObject);
        }

        public async Task<string> GetIpAddress()
        {
            var queryObject = new GetEnapiIpAddress();
            await QueryDataObject(queryObject);
            return queryObject.Address;
        }

        public async Task<string> SetIpAddress(string address)
        {
            var queryObject = new SetEnapiIpAddress(address);
            await QueryDataObject(queryObject);
            return queryObject.Address;
        }

        public async Task<string> GetNetworkMask()
        {
            var queryObject = new GetEnapiNetworkMask();
            await QueryDataObject(queryObject);
            return queryObject.Mask;
        }

        public async Task<string> SetNetworkMask(string mask)
        {
            var queryObject = new SetEnapiNetworkMask(mask);
            await QueryDataObject(queryObject);
            return queryObject.Mask;
        }

        public async Task<string> GetStandardGatewayAddress()
        {
            var queryObject = new GetEnapiStandardGatewayAddress();
            await QueryDataObject(queryObject);
            return queryObject.Address;
        }

        public async Task<string> SetStandardGatewayAddress(string address)
        {
            var queryObject = new SetEnapiStandardGatewayAddress(address);
            await QueryDataObject(queryObject);
            return queryObject.Address;
        }

        public async Task<string> GetDnsAddress()
        {
            var queryObject = new GetEnapiDnsAddress();
            await QueryDataObject(queryObject);
            return queryObject.Address;
        }

        public async Task<string> SetDnsAddress(string address)
        {
            var queryObject = new SetEnapiDnsAddress(address);
            await QueryDataObject(queryObject);
            return queryObject.Address;
        }

        public async Task<string> GetMacAddress()
        {
            var queryObject = new GetEnapiMacAddress();
            await QueryDataObject(queryObject);
            return queryObject.Address;
        }

        public async Task<EnapiNetworkStatus> GetNetworkStatus()
        {
            var queryObject = new GetEnapiNetworkStatus();
            await QueryDataObject(queryObject);
            return queryObject.Status;
        }

        public async Task<bool> GetDhcpEnabled()
        {
            var queryObject = new GetEnapiDhcpEnabled();
            await QueryDataObject(queryObject);
            return queryObject.Enabled;
        }

        public async Task<bool> SetDhcpEnabled(bool enabled)
        {
            var queryObject = new SetEnapiDhcpEnabled(enabled);
            await QueryDataObject(queryObject);
            return queryObject.Enabled;
        }

        public async Task<string> GetModemVersion()
        {
            var queryObject = new GetEnapiModemVersion();
            await QueryDataObject(queryObject);
            return queryObject.Version;
        }

        public async Task<EnapiExtensionCardType> GetExtensionCardType()
        {
            var queryObject = new GetEnapiExtensionCardType();
            await QueryDataObject(queryObject);
            return queryObject.ExtensionCardType;
        }

        public async Task<UInt32> GetExtensionCardReadInterval()
        {
            var queryObject = new GetEnapiExtensionCardReadInterval();
            await QueryDataObject(queryObject);
            return queryObject.Interval;
        }

        public async Task<UInt32> SetExtensionCardReadInterval(UInt32 interval)
        {
            var queryObject = new SetEnapiExtensionCardReadInterval(interval);
            await QueryDataObject(queryObject);
            return queryObject.Interval;
        }

        public async Task<EnapiModemSettings> GetModemSettings()
        {
            var queryObject = new GetEnapiModemSettings();
            await QueryDataObject(queryObject);
            return new EnapiModemSettings
            {
                GprsEnabled = queryObject.GprsEnabled,
                GprsActive = queryObject.GprsActive
            };
        }

        public async Task<EnapiModemSettings> SetModemSettings(EnapiModemSettings modemSettings)
        {
            var queryObject = new SetEnapiModemSettings(modemSettings.GprsEnabled);
            await QueryDataObject(queryObject);
            return new EnapiModemSettings
            {
                GprsEnabled = queryObject.GprsEnabled,
                GprsActive = queryObject.GprsActive
            };
        }

        public async Task ApplyEthernetSettings()
        {
            var queryObject = new EnapiApplyEthernetSettings();
            await QueryDataObject(queryObject);
        }

        /// <summary>
        /// The returned indexes drive the per-index reads in GetModbusMasterSettings.
        /// </summary>
        public async Task<Int32[]> GetModbusMasterUsedSettingIndexes()
        {
            var queryObject = new GetEnapiModbusMasterUsedSettingIndexes();
            await QueryDataObject(queryObject);
            return queryObject.Indexes;
        }

        /// <summary>
        /// The index is cast to Byte, so values above 255 wrap instead of throwing.
        /// </summary>
        public async Task<EnapiModbusMasterSetting> GetModbusMasterSetting(Int32 index)
        {
            var queryObject = new GetEnapiModbusMasterSetting((Byte)index);
            await QueryDataObject(queryObject);
            return queryObject.Setting;
        }

        public async Task<EnapiModbusMasterSetting> SetModbusMasterSetting(EnapiModbusMasterSetting setting)
        {
            var queryObject = new SetEnapiModbusMasterSetting(setting);
            await QueryDataObject(queryObject);
            return queryObject.Setting;
        }

        /// <summary>
        /// Removes a setting by writing one whose RepeatMinutes is REPEAT_MINUTES_CLEAR_INDEX with
        /// null content at that index. GetModbusMasterSettings filters on the same marker.
        /// </summary>
        public async Task<EnapiModbusMasterSetting> RemoveModbusMasterSetting(Int32 index)
        {
            var queryObject = new SetEnapiModbusMasterSetting(
                new EnapiModbusMasterSetting((Byte)index, null, EnapiModbusMasterSetting.REPEAT_MINUTES_CLEAR_INDEX));
            await QueryDataObject(queryObject);
            return queryObject.Setting;
        }

        /// <summary>
        /// One round trip for the index list, then one sequential round trip per index. The final
        /// collection holds only the settings whose RepeatMinutes is not the clear marker.
        /// </summary>
        public async Task<EnapiModbusMasterSettings> GetModbusMasterSettings()
        {
            var indexes = await GetModbusMasterUsedSettingIndexes();
            var modbusMasterSettings = new List<EnapiModbusMasterSetting>();
            foreach (var index in indexes)
            {
                var modbusMasterSetting = await GetModbusMasterSetting(index);

                // Not really necessary, since device shouldn't answer without a setting, but
                // anyway
                if (modbusMasterSetting.RepeatMinutes != EnapiModbusMasterSetting.REPEAT_MINUTES_CLEAR_INDEX)
                {
                    modbusMasterSettings.Add(modbusMasterSetting);
                }
            }
            return new EnapiModbusMasterSettings(modbusMasterSettings.ToArray());
        }

        /// <summary>
        /// Removals are sent before additions. Each added setting is replaced locally by the
        /// version the device returned. The change trackers are reset only after every call has
        /// succeeded, so a failure partway leaves the pending changes recorded.
        /// </summary>
        public async Task SetModbusMasterSettingsChanges(EnapiModbusMasterSettings modbusSettings)
        {
            foreach (var index in modbusSettings?.RemovedIndexes)
            {
                await RemoveModbusMasterSetting(index);
            }
            foreach (var index in modbusSettings?.AddedIndexes)
            {
                var modbusMasterSetting = modbusSettings.Find(index);
                var returnedModbusMasterSetting = await SetModbusMasterSetting(modbusMasterSetting);
                modbusSettings.Replace(returnedModbusMasterSetting);
            }
            modbusSettings.ResetChangeTrackers();
        }

        /// <summary>
        /// Sends the header of a local firmware file. SendFirmwareData and ApplyFirmware take the
        /// file itself, and this class does not enforce any order between the three.
        /// </summary>
        public async Task SetFirmwareHeader(EnapiUpgradeLocalFileHeader header)
        {
            var queryObject = new SetEnapiFirmwareFileHeader(header);
            await QueryDataObject(queryObject);
        }

        /// <summary>
        /// Sends file data from offset and returns the NbrOfBytesSent value reported back.
        /// </summary>
        public async Task<UInt32> SendFirmwareData(EnapiUpgradeLocalFile firmwareFile, UInt32 offset)
        {
            var queryObject = new SendEnapiFirmwareFileData(firmwareFile, offset);
            await QueryDataObject(queryObject);
            return queryObject.NbrOfBytesSent;
        }

        /// <summary>
        /// The final timeout is 1000 ms. A timeout is logged at info level and swallowed, while any
        /// other exception is logged and rethrown. With NbrOfRetries above zero, the apply packet
        /// is first resent at retry intervals before that last 1000 ms wait.
        /// </summary>
        public async Task ApplyFirmware(EnapiUpgradeLocalFile firmwareFile)
        {
            var queryObject = new ApplyEnapiFirmwareFile(firmwareFile);
            try
            {
                await QueryDataObject(queryObject, 1000);
            }
            catch (EnapiCommandTimeoutException)
            {
                // Apply will restart the device immediately and thereby the response will never be send. We will therefore expect this exception.
                Logger.Info("Apply firmware file timed out as expected");
            }
            catch (Exception ex)
            {
                Logger.Error("Apply firmware file failed with unexpected exception: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// A static log4net logger for this type, shared by all instances. It is used only by
        /// ApplyFirmware.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(AbstractEnapiCommunicator));
    }
}
