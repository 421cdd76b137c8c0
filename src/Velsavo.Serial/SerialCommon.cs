/*
 * Provides a serial communication layer built around an abstract transport. Subclasses supply port
 * listing, port setup and byte writing, and report incoming bytes through ReceivedTransportData.
 * The base class polls the port list once a second on a background task. Polling runs only while
 * OnAvailablePortsChanged has subscribers, and each change raises an event listing the added and
 * removed ports. SerialCommunicator connects a transport with a SerialConfiguration, subscribes to
 * received data and appends each chunk to an in-memory buffer under a semaphore. SerialPortInfo
 * builds display and summary text from device metadata, and SerialPortNameComparer sorts COM names
 * by their number.
 */
using System;
using System.IO;
using Velsavo.Helpers;
using System.Threading;
using log4net;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Velsavo.Serial {
    /// <summary>
    /// Null arrays passed to the constructor become empty arrays, so subscribers can enumerate all
    /// three properties without null checks.
    /// </summary>
    public class SerialPortsChangedEventArgs : EventArgs {
        public SerialPortInfo[] Ports {
            get;
        }

        public SerialPortInfo[] AddedPorts {
            get;
        }

        public SerialPortInfo[] RemovedPorts {
            get;
        }

        public SerialPortsChangedEventArgs(SerialPortInfo[] ports, SerialPortInfo[] addedPorts, SerialPortInfo[] removedPorts) {
            Ports = ports ?? Array.Empty<SerialPortInfo>();
            AddedPorts = addedPorts ?? Array.Empty<SerialPortInfo>();
            RemovedPorts = removedPorts ?? Array.Empty<SerialPortInfo>();
        }
    }

    
    /// <summary>
    /// Subclasses implement the three abstract members and call ReceivedTransportData when bytes
    /// arrive; the base class owns port-change polling and subscriber dispatch for both events.
    /// </summary>
    public abstract class AbstractSerialTransport {
        protected AbstractSerialTransport() {
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(AbstractSerialTransport));
        private static readonly TimeSpan AvailablePortPollingInterval = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Guards both the port-change handler delegate and the polling cancellation source, so
        /// subscribe, unsubscribe, start, stop and cleanup see a consistent pair.
        /// </summary>
        private readonly object AvailablePortsChangedSyncRoot = new object();
        private EventHandler<SerialPortsChangedEventArgs> _availablePortsChanged;
        private CancellationTokenSource _availablePortPollingCts;
        /// <summary>
        /// Baseline for change detection, replaced only by the polling loop when a successful fetch
        /// differs from it.
        /// </summary>
        private SerialPortInfo[] _lastObservedAvailablePorts = Array.Empty<SerialPortInfo>();
        public abstract Task<SerialPortInfo[]> GetAllPorts();
        public abstract Task<bool> SetupTransportAsync(SerialConfiguration configuration);
        public abstract Task<bool> WriteTransportDataAsync(byte[] data);

        public event EventHandler<byte[]> OnReceivedTransportData;
        /// <summary>
        /// The first added handler starts polling and removing the last one stops it; null handlers
        /// are ignored so they cannot trigger either. Start and Stop run after the lock is released
        /// and take it again themselves.
        /// </summary>
        public event EventHandler<SerialPortsChangedEventArgs> OnAvailablePortsChanged {
            add {
                if (value == null) {
                    return;
                }

                bool firstSubscriber = false;
                lock (AvailablePortsChangedSyncRoot) {
                    // Evaluated inside the lock so that, of two concurrent first subscriptions,
                    // only one sees a null delegate and starts polling.
                    firstSubscriber = _availablePortsChanged == null;
                    _availablePortsChanged += value;
                }

                if (firstSubscriber) {
                    StartAvailablePortPolling();
                }
            }
            remove {
                if (value == null) {
                    return;
                }

                bool lastSubscriber = false;
                lock (AvailablePortsChangedSyncRoot) {
                    _availablePortsChanged -= value;
                    lastSubscriber = _availablePortsChanged == null;
                }

                if (lastSubscriber) {
                    StopAvailablePortPolling();
                }
            }
        }

        /// <summary>
        /// Each subscriber is invoked separately, so an exception from one is logged and the
        /// remaining subscribers still receive the data.
        /// </summary>
        protected virtual void ReceivedTransportData(byte[] data) {
            EventHandler<byte[]> handler = OnReceivedTransportData;
            if (handler == null) {
                return;
            }

            foreach (EventHandler<byte[]> receiver in handler.GetInvocationList()) {
                try {
                    receiver(this, data);
                } catch (Exception ex) {
                    Logger.Warn("Transport data subscriber failed", ex);
                }
            }
        }

        /// <summary>
        /// Stops polling and drops every subscriber of both events, so a later subscription to
        /// OnAvailablePortsChanged starts polling again from a fresh baseline. The base
        /// implementation always reports success; overrides can report failure.
        /// </summary>
        public virtual async Task<bool> CleanupTransportAsync() {
            Logger.Debug("Cleaning up transport");
            StopAvailablePortPolling();
            OnReceivedTransportData = null;
            lock (AvailablePortsChangedSyncRoot) {
                _availablePortsChanged = null;
            }
            await Task.Yield();
            return true;
        }

        /// <summary>
        /// If a cancellation source already exists, polling is running and the call returns.
        /// Otherwise a new source is stored under the lock and the loop is started on the thread
        /// pool without being awaited.
        /// </summary>
        private void StartAvailablePortPolling() {
            CancellationTokenSource pollingCts;
            lock (AvailablePortsChangedSyncRoot) {
                if (_availablePortPollingCts != null) {
                    return;
                }

                pollingCts = new CancellationTokenSource();
                _availablePortPollingCts = pollingCts;
            }

            // The source is captured in a local before Task.Run, so a later Stop that nulls the
            // field still cancels the token this loop is watching.
            _ = Task.Run(() => PollAvailablePortsAsync(pollingCts.Token));
        }

        /// <summary>
        /// Swaps the field to null under the lock and cancels outside it; calling this when nothing
        /// is polling is harmless because the captured source is null.
        /// </summary>
        private void StopAvailablePortPolling() {
            CancellationTokenSource pollingCts;
            lock (AvailablePortsChangedSyncRoot) {
                pollingCts = _availablePortPollingCts;
                _availablePortPollingCts = null;
            }

            try {
                pollingCts?.Cancel();
            } catch (ObjectDisposedException) {
            }
        }

        /// <summary>
        /// The first fetch only sets the baseline, so ports already present at subscription are not
        /// reported as added. Each later tick compares the fetch with the baseline and raises the
        /// event only on a difference. Cancellation during the delay throws
        /// OperationCanceledException, which ends the loop quietly.
        /// </summary>
        private async Task PollAvailablePortsAsync(CancellationToken cancellationToken) {
            try {
                SerialPortInfo[] initialPorts = await TryGetAllPorts().ConfigureAwait(false);
                // If the initial fetch failed, the baseline is empty and the first successful poll
                // reports every present port as added.
                _lastObservedAvailablePorts = initialPorts ?? Array.Empty<SerialPortInfo>();

                while (!cancellationToken.IsCancellationRequested) {
                    await Task.Delay(AvailablePortPollingInterval, cancellationToken).ConfigureAwait(false);

                    // A null result means the fetch failed; the tick is skipped and the previous
                    // baseline is kept, so a transient error never reports every port as removed.
                    SerialPortInfo[] currentPorts = await TryGetAllPorts().ConfigureAwait(false);
                    if (currentPorts == null) {
                        continue;
                    }

                    SerialPortInfo[] previousPorts = _lastObservedAvailablePorts;
                    if (!HasAvailablePortStateChanged(previousPorts, currentPorts)) {
                        continue;
                    }

                    _lastObservedAvailablePorts = currentPorts;
                    RaiseAvailablePortsChanged(previousPorts, currentPorts);
                }
            } catch (OperationCanceledException) {
            }
        }

        /// <summary>
        /// Distinguishes a real empty list from a failure: a null result from GetAllPorts becomes
        /// an empty array, while an exception is logged and yields null for the loop to skip.
        /// </summary>
        private async Task<SerialPortInfo[]> TryGetAllPorts() {
            try {
                return await GetAllPorts().ConfigureAwait(false) ?? Array.Empty<SerialPortInfo>();
            } catch (Exception ex) {
                Logger.Warn("Failed polling available serial ports", ex);
                return null;
            }
        }

        /// <summary>
        /// Reads the delegate without the lock; delegates are immutable, so the snapshot stays
        /// valid even if subscribers change during dispatch.
        /// </summary>
        private void RaiseAvailablePortsChanged(SerialPortInfo[] previousPorts, SerialPortInfo[] currentPorts) {
            EventHandler<SerialPortsChangedEventArgs> handler = _availablePortsChanged;
            if (handler == null) {
                return;
            }

            SerialPortsChangedEventArgs eventArgs = new SerialPortsChangedEventArgs(
                currentPorts,
                FindAddedPorts(previousPorts, currentPorts),
                FindRemovedPorts(previousPorts, currentPorts));

            foreach (EventHandler<SerialPortsChangedEventArgs> receiver in handler.GetInvocationList()) {
                try {
                    receiver(this, eventArgs);
                } catch (Exception ex) {
                    Logger.Warn("Available serial port subscriber failed", ex);
                }
            }
        }

        /// <summary>
        /// Compares the full metadata keys in order, so a reordered list or a changed FriendlyName
        /// counts as a change. For example, [COM3, COM4] followed by [COM4, COM3] raises the event
        /// with empty added and removed arrays.
        /// </summary>
        private static bool HasAvailablePortStateChanged(SerialPortInfo[] previousPorts, SerialPortInfo[] currentPorts) {
            string[] previousKeys = previousPorts.Select(CreatePortStateKey).ToArray();
            string[] currentKeys = currentPorts.Select(CreatePortStateKey).ToArray();
            return !previousKeys.SequenceEqual(currentKeys, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Matches by name only, case-insensitively, and ignores null ports and blank names. For
        /// example, previous [COM3] and current [com3, COM5] yields [COM5].
        /// </summary>
        private static SerialPortInfo[] FindAddedPorts(SerialPortInfo[] previousPorts, SerialPortInfo[] currentPorts) {
            HashSet<string> previousPortNames = new HashSet<string>(
                previousPorts.Select(port => port?.Name).Where(portName => !String.IsNullOrWhiteSpace(portName)),
                StringComparer.OrdinalIgnoreCase);

            return currentPorts.Where(port => !String.IsNullOrWhiteSpace(port?.Name) && !previousPortNames.Contains(port.Name)).ToArray();
        }

        /// <summary>
        /// Mirror of FindAddedPorts: returns the previous ports whose non-blank name no longer
        /// appears in the current list.
        /// </summary>
        private static SerialPortInfo[] FindRemovedPorts(SerialPortInfo[] previousPorts, SerialPortInfo[] currentPorts) {
            HashSet<string> currentPortNames = new HashSet<string>(
                currentPorts.Select(port => port?.Name).Where(portName => !String.IsNullOrWhiteSpace(portName)),
                StringComparer.OrdinalIgnoreCase);

            return previousPorts.Where(port => !String.IsNullOrWhiteSpace(port?.Name) && !currentPortNames.Contains(port.Name)).ToArray();
        }

        /// <summary>
        /// Fields are joined with the unit-separator control character and hardware IDs with the
        /// record-separator character, so values shifting between adjacent fields produce different
        /// keys. A null port maps to an empty key.
        /// </summary>
        private static string CreatePortStateKey(SerialPortInfo port) {
            if (port == null) {
                return "";
            }

            return String.Join(
                "\u001F",
                port.Name ?? "",
                port.FriendlyName ?? "",
                port.BusReportedDeviceDescription ?? "",
                port.DeviceDescription ?? "",
                port.Manufacturer ?? "",
                port.DeviceInstanceId ?? "",
                port.LocationIdentifier ?? "",
                port.LocationInformation ?? "",
                String.Join("\u001E", port.HardwareIds ?? Array.Empty<string>()));
        }
    }


    public class SerialCommunicator {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SerialCommunicator));

        public AbstractSerialTransport Transport {
            get;
            set;
        }

        public bool Connected {
            get;
            private set;
        }

        private MemoryStream ResponseBuffer;
        /// <summary>
        /// Initial and maximum count of one makes this a mutex across concurrent receive callbacks,
        /// so appends to ResponseBuffer never interleave.
        /// </summary>
        private readonly Semaphore ProcessingReceivedData = new Semaphore(1, 1);

        public SerialCommunicator(AbstractSerialTransport transport) {
            Transport = transport;
            ResponseBuffer = new MemoryStream();
        }


        /// <summary>
        /// The data handler is attached only after transport setup succeeds. A failed setup leaves
        /// Connected as it was, and that value is returned.
        /// </summary>
        public async Task<bool> Connect(SerialConfiguration configuration) {
            Logger.Info("Trying to connect");

            if (await Transport.SetupTransportAsync(configuration)) {
                Transport.OnReceivedTransportData += Transport_ReceivedTransportData;
                Connected = true;
            }
            return Connected;
        }

        /// <summary>
        /// Returns true once Connected is false; if cleanup reports failure, the handler stays
        /// attached and the method returns false.
        /// </summary>
        public async Task<bool> Disconnect() {
            Logger.Info("Disconnecting");

            if (await Transport.CleanupTransportAsync()) {
                Transport.OnReceivedTransportData -= Transport_ReceivedTransportData;
                Connected = false;
            }

            return !Connected;
        }

        /// <summary>
        /// Waits without a timeout for the semaphore. hasSemaphore ensures Release runs only if
        /// WaitOne returned, and null or empty chunks are accepted but not written.
        /// </summary>
        private void Transport_ReceivedTransportData(object sender, byte[] data) {
            Logger.Info("Data received!");

            bool hasSemaphore = false;
            try {
                Logger.Info("Trying to get access to semaphore!");

                ProcessingReceivedData.WaitOne();
                hasSemaphore = true;
                Logger.Info("Entered semaphore safe-zone!");

                if (data != null && data.Length > 0) {
                    Logger.Info("Appending " + data.Length + " bytes to the buffer...");
                    ResponseBuffer.Write(data, 0, data.Length);
                    Logger.Info("ResponseBuffer now has " + ResponseBuffer.Length + " bytes;");
                    Logger.Debug("--> " + ByteHelper.BytesToHexString(ResponseBuffer.ToArray(),0,"","")); //string value of the entire buffer ...
                }
            } catch (Exception ex) {
                Logger.Warn("Failed processing received transport data", ex);
            } finally {
                if (hasSemaphore) {
                    Logger.Info("Releasing semaphore -- we're done...");
                    ProcessingReceivedData.Release();
                    Logger.Info("Semaphore released!");
                }
            }
        }
    }

    public class SerialConfiguration {
        public static readonly String AUTO_DETECT = "Auto";
        public enum SerialParity { None, Odd, Even };
        public enum SerialStopBits { One, OnePointFive, Two };
        public string PortName {
            get;
            set;
        }

        public string PortLocationInfo {
            get;
            set;
        }

        public int Baudrate {
            get;
            set;
        }

        public SerialParity Parity {
            get;
            set;
        }

        public SerialStopBits StopBits {
            get;
            set;
        }

        /// <summary>
        /// Defaults are 115200 baud, no parity, one stop bit and a null port name; PortLocationInfo
        /// always starts null and must be assigned separately.
        /// </summary>
        public SerialConfiguration(string portName = null, int baudrate = 115200, SerialParity parity = SerialParity.None, SerialStopBits stopBits = SerialStopBits.One) {
            PortName = portName;
            PortLocationInfo = null;
            Baudrate = baudrate;
            Parity = parity;
            StopBits = stopBits;
        }

        /// <summary>
        /// For example, port "COM3" at the default rate gives "COM3 @ 115200 baud"; a null port
        /// name gives " @ 115200 baud".
        /// </summary>
        public override string ToString() {
            return PortName + " @ " + Baudrate + " baud";
        }
    }

    /// <summary>
    /// Mutable holder for the metadata of one enumerated port; the computed properties are rebuilt
    /// from the current values on every read.
    /// </summary>
    public class SerialPortInfo {
        public String Name {
            get;
            set;
        }

        public String LocationIdentifier {
            get;
            set;
        }

        public String LocationInformation {
            get;
            set;
        }

        public String FriendlyName {
            get;
            set;
        }

        public String BusReportedDeviceDescription {
            get;
            set;
        }

        public String DeviceDescription {
            get;
            set;
        }

        public String Manufacturer {
            get;
            set;
        }

        public String DeviceInstanceId {
            get;
            set;
        }

        public SerialPortInfo() {
        }

        public String DisplayName {
            get {
                return BuildDisplayName();
            }
        }

        public String HardwareIdSummary {
            get {
                return ResolveHardwareIdSummary();
            }
        }

        public String MetadataSummary {
            get {
                return BuildMetadataSummary();
            }
        }

        public override string ToString() {
            return DisplayName;
        }

        /// <summary>
        /// Prefers the bus-reported description over the friendly name and strips a trailing
        /// "(port)" suffix. For example, Name "COM3" with FriendlyName "USB Serial Device (COM3)"
        /// and a blank bus description gives "COM3 - USB Serial Device". A description equal to the
        /// port name gives just the name, and a blank name becomes "Unknown port".
        /// </summary>
        private String BuildDisplayName() {
            string resolvedPortName = String.IsNullOrWhiteSpace(Name) ? "Unknown port" : Name;
            string descriptiveValue = RemovePortNameSuffix(
                String.IsNullOrWhiteSpace(BusReportedDeviceDescription) ? FriendlyName : BusReportedDeviceDescription,
                resolvedPortName);

            if (String.IsNullOrWhiteSpace(descriptiveValue)) {
                return resolvedPortName;
            }

            if (String.Equals(resolvedPortName, descriptiveValue, StringComparison.OrdinalIgnoreCase)) {
                return resolvedPortName;
            }

            return resolvedPortName + " - " + descriptiveValue;
        }

        /// <summary>
        /// One "Label: value" line per non-blank field, in fixed order; fields that are blank are
        /// left out entirely rather than shown empty.
        /// </summary>
        private string BuildMetadataSummary() {
            List<string> entries = new List<string>();
            AddNamedValue(entries, "Port", Name);
            AddNamedValue(entries, "USB product description", BusReportedDeviceDescription);
            AddNamedValue(entries, "Friendly name", FriendlyName);
            AddNamedValue(entries, "Description", DeviceDescription);
            AddNamedValue(entries, "Manufacturer", Manufacturer);
            AddNamedValue(entries, "VID/PID", HardwareIdSummary);

            return String.Join(Environment.NewLine, entries);
        }

        /// <summary>
        /// The first hardware ID containing a VID and PID segment wins, then DeviceInstanceId is
        /// tried, otherwise the result is empty. For example,
        /// "USB\VID_1234&amp;PID_5678&amp;REV_0100" yields "VID_1234&amp;PID_5678&amp;REV_0100".
        /// </summary>
        private String ResolveHardwareIdSummary() {
            foreach (string hardwareId in HardwareIds ?? Array.Empty<string>()) {
                string usbIdentifier = ExtractUsbIdentifier(hardwareId);
                if (!String.IsNullOrWhiteSpace(usbIdentifier)) {
                    return usbIdentifier;
                }
            }

            string deviceInstanceUsbIdentifier = ExtractUsbIdentifier(DeviceInstanceId);
            if (!String.IsNullOrWhiteSpace(deviceInstanceUsbIdentifier)) {
                return deviceInstanceUsbIdentifier;
            }

            return "";
        }

        /// <summary>
        /// Splits on backslashes and returns the whole first segment containing both "VID_" and
        /// "PID_" in any case, not just the two IDs.
        /// </summary>
        private static string ExtractUsbIdentifier(string hardwareId) {
            if (String.IsNullOrWhiteSpace(hardwareId)) {
                return "";
            }

            foreach (string segment in hardwareId.Split('\\')) {
                if (segment.IndexOf("VID_", StringComparison.OrdinalIgnoreCase) >= 0 &&
                    segment.IndexOf("PID_", StringComparison.OrdinalIgnoreCase) >= 0) {
                    return segment;
                }
            }

            return "";
        }

        /// <summary>
        /// The value is trimmed before the case-insensitive suffix check and trimmed again after
        /// removal, so "Device (com3) " with port "COM3" becomes "Device".
        /// </summary>
        private static string RemovePortNameSuffix(string value, string portName) {
            if (String.IsNullOrWhiteSpace(value)) {
                return "";
            }

            string normalizedValue = value.Trim();
            string suffix = "(" + portName + ")";
            if (!normalizedValue.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) {
                return normalizedValue;
            }

            return normalizedValue.Substring(0, normalizedValue.Length - suffix.Length).Trim();
        }

        private static void AddNamedValue(ICollection<string> values, string name, string value) {
            if (String.IsNullOrWhiteSpace(value)) {
                return;
            }

            values.Add(name + ": " + value);
        }

        /// <summary>
        /// Starts as an empty array, but the setter accepts null, so every reader guards with a
        /// null-coalescing fallback.
        /// </summary>
        public string[] HardwareIds {
            get;
            set;
        } = Array.Empty<string>();
    }

    public sealed class SerialPortNameComparer : IComparer<string> {
        private const string ComPrefix = "COM";

        /// <summary>
        /// Shared stateless instance; the private constructor means callers must use this field.
        /// </summary>
        public static readonly SerialPortNameComparer Instance = new SerialPortNameComparer();

        private SerialPortNameComparer() {
        }

        /// <summary>
        /// Nulls sort first. Two COM names with different numbers compare numerically, so COM2
        /// precedes COM10 even though ordinal order would reverse them. Equal numbers fall back to
        /// case-insensitive ordinal, so "COM03" sorts before "COM3". Mixed or non-COM names use the
        /// ordinal comparison only.
        /// </summary>
        public int Compare(string x, string y) {
            if (ReferenceEquals(x, y)) {
                return 0;
            }

            if (x == null) {
                return -1;
            }

            if (y == null) {
                return 1;
            }

            bool xHasComNumber = TryGetComPortNumber(x, out int xNumber);
            bool yHasComNumber = TryGetComPortNumber(y, out int yNumber);

            if (xHasComNumber && yHasComNumber) {
                int numericCompare = xNumber.CompareTo(yNumber);
                if (numericCompare != 0) {
                    return numericCompare;
                }
            }

            return StringComparer.OrdinalIgnoreCase.Compare(x, y);
        }

        /// <summary>
        /// Requires a case-insensitive "COM" prefix followed by at least one digit and nothing
        /// else. A number too large for Int32, such as "COM99999999999", fails TryParse and returns
        /// false, so that name is compared as a string.
        /// </summary>
        private static bool TryGetComPortNumber(string portName, out int portNumber) {
            portNumber = 0;

            if (String.IsNullOrWhiteSpace(portName) || !portName.StartsWith(ComPrefix, StringComparison.OrdinalIgnoreCase)) {
                return false;
            }

            string numericPart = portName.Substring(ComPrefix.Length);
            if (numericPart.Length == 0) {
                return false;
            }

            for (int i = 0; i < numericPart.Length; i++) {
                if (!Char.IsDigit(numericPart[i])) {
                    return false;
                }
            }

            return Int32.TryParse(numericPart, out portNumber);
        }
    }
}
