/*
 * Extends Device with a runtime store of test results and free-text logs. The Add*TestResult
 * helpers format a value and unit into a DeviceTestResult and stage it in a private list. Each
 * addition raises OnTestResultsChangedEvent with the merged view: committed TestResults plus
 * staged results. MergeTestResults commits that view into TestResults, clears staging and raises
 * the event only when something changed. Logs are kept apart and raise no events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velsavo.Online.Models;

namespace Velsavo.Devices
{
    /// <summary>
    /// Carries the device that changed and a copy of its merged results. As raised by
    /// RuntimeDevice, the array is never null.
    /// </summary>
    public class RuntimeDeviceTestResultsChangedEventArgs : EventArgs
    {
        public RuntimeDevice Device { get; set; }

        public DeviceTestResult[] TestResults { get; set; }
    }

    public class RuntimeDevice : Device
    {
        public event EventHandler<RuntimeDeviceTestResultsChangedEventArgs> OnTestResultsChangedEvent;

        public string[] AccessPasswords { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Filled by AddLog, which the device validators use for their failure messages.
        /// </summary>
        private List<string> _logs;

        /// <summary>
        /// Results staged since the last MergeTestResults. They are not in TestResults until
        /// merged.
        /// </summary>
        private List<DeviceTestResult> _testResultList;

        public RuntimeDevice()
          : this(null)
        {
        }

        /// <summary>
        /// Both constructors start with empty staging and log lists. basedOnDevice goes to the
        /// Device base, and the parameterless form passes null.
        /// </summary>
        public RuntimeDevice(Device basedOnDevice)
          : base(basedOnDevice)
        {
            _logs = new List<string>();
            _testResultList = new List<DeviceTestResult>();
        }

        /// <summary>
        /// Rounds to two decimals using Math.Round's default to-even rule and formats with the
        /// current culture, so 21.456 gives "21.46".
        /// </summary>
        public DeviceTestResult AddTemperatureTestResult(double temperature)
        {
            return AddTestResult(new DeviceTestResult
            {
                Comment = "Temperature",
                Value = $"{Math.Round(temperature, 2)}",
                Unit = "C",
            });
        }

        /// <summary>
        /// One decimal, to-even at midpoints: 45.25 becomes "45.2".
        /// </summary>
        public DeviceTestResult AddHumidityTestResult(double humidity)
        {
            return AddTestResult(new DeviceTestResult
            {
                Comment = "Humidity",
                Value = $"{Math.Round(humidity, 1)}",
                Unit = "%",
            });
        }

        public DeviceTestResult AddRadonTestResult(int radon)
        {
            return AddTestResult(new DeviceTestResult
            {
                Comment = "Radon",
                Value = $"{radon}",
                Unit = "Bq/m3",
            });
        }

        public DeviceTestResult AddPressureTestResult(int pressure)
        {
            return AddTestResult(new DeviceTestResult
            {
                Comment = "Pressure",
                Value = $"{pressure}",
                Unit = "mbar",
            });
        }

        public DeviceTestResult AddCarbonDioxideTestResult(int cardonDioxide)
        {
            return AddTestResult(new DeviceTestResult
            {
                Comment = "CO2",
                Value = $"{cardonDioxide}",
                Unit = "ppm",
            });
        }

        /// <summary>
        /// Values are whole millivolts written as integers with unit mV. This overload uses the
        /// comment "Voltage".
        /// </summary>
        public DeviceTestResult AddVoltageTestResult(int voltageMillis)
        {
            return AddVoltageTestResult("Voltage", voltageMillis);
        }

        public DeviceTestResult AddVoltageTestResult(string name, int voltageMillis)
        {
            return AddTestResult(new DeviceTestResult
            {
                Comment = name,
                Value = $"{voltageMillis}",
                Unit = "mV",
            });
        }

        /// <summary>
        /// The unit defaults to "h"; pass another unit string to override it.
        /// </summary>
        public DeviceTestResult AddDurationTestResult(int value, string unit = "h")
        {
            return AddDurationTestResult("Duration", value, unit);
        }

        public DeviceTestResult AddDurationTestResult(string name, int value, string unit = "h")
        {
            return AddTestResult(new DeviceTestResult
            {
                Comment = name,
                Value = $"{value}",
                Unit = unit,
            });
        }

        public DeviceTestResult AddCurrentTestResult(double currentMillis)
        {
            return AddCurrentTestResult("Current", currentMillis);
        }

        /// <summary>
        /// Rounded to one decimal and labelled mA, so 12.34 becomes "12.3".
        /// </summary>
        public DeviceTestResult AddCurrentTestResult(string name, double currentMillis)
        {
            return AddTestResult(new DeviceTestResult
            {
                Comment = name,
                Value = $"{Math.Round(currentMillis, 1)}",
                Unit = "mA",
            });
        }

        public DeviceTestResult AddSvnVersionTestResult(int value)
        {
            return AddTestResult("SVN version", value);
        }

        public DeviceTestResult AddReleaseVersionTestResult(string value)
        {
            return AddTestResult("Release version", value);
        }

        public DeviceTestResult AddQuantityTestResult(string name, ulong quantity)
        {
            return AddTestResult(new DeviceTestResult
            {
                Comment = name,
                Value = quantity.ToString(),
            });
        }

        /// <summary>
        /// Zero-padded uppercase hex: eight digits for uint, four for ushort. 255 gives "000000FF"
        /// here and "00FF" in the overload below.
        /// </summary>
        public DeviceTestResult AddHexTestResult(string name, uint value)
        {
            return AddTestResult(new DeviceTestResult
            {
                Comment = name,
                Value = $"{value:X8}",
                Unit = "h", // Hexadecimal
            });
        }

        public DeviceTestResult AddHexTestResult(string name, ushort value)
        {
            return AddTestResult(new DeviceTestResult
            {
                Comment = name,
                Value = $"{value:X4}",
                Unit = "h", // Hexadecimal
            });
        }

        public DeviceTestResult AddImeiTestResult(string value)
        {
            return AddTestResult(new DeviceTestResult
            {
                Comment = "IMEI",
                Value = value,
            });
        }

        public DeviceTestResult AddIccidTestResult(string value)
        {
            return AddTestResult(new DeviceTestResult
            {
                Comment = "ICCID",
                Value = value,
            });
        }

        public DeviceTestResult AddTestResult(string name, int value)
        {
            return AddTestResult(name, $"{value}");
        }

        /// <summary>
        /// Formats the DateTime with the current culture's default date and time pattern.
        /// </summary>
        public DeviceTestResult AddTestResult(string name, DateTime value)
        {
            return AddTestResult(name, $"{value}");
        }

        public DeviceTestResult AddTestResult(string name, string value)
        {
            return AddTestResult(new DeviceTestResult
            {
                Comment = name,
                Value = value,
            });
        }

        public DeviceTestResult AddTestResult(string name, string value, string unit)
        {
            return AddTestResult(new DeviceTestResult
            {
                Comment = name,
                Value = value,
                Unit = unit,
            });
        }

        /// <summary>
        /// Every public Add* helper ends here. The new result is appended to staging, and the event
        /// receives the whole merged view rather than just this result. The list is therefore
        /// rebuilt on each addition.
        /// </summary>
        protected DeviceTestResult AddTestResult(DeviceTestResult result)
        {
            _testResultList.Add(result);
            OnTestResultsChanged(BuildCurrentTestResults());
            return result;
        }

        /// <summary>
        /// Returns the same merged view as the event, as an array, or null instead of an empty
        /// array when nothing exists.
        /// </summary>
        public DeviceTestResult[] GetCurrentTestResults()
        {
            var testResults = BuildCurrentTestResults();
            return testResults.Count > 0 ? testResults.ToArray() : null;
        }

        /// <summary>
        /// Committed TestResults come first, minus any that also appear in staging by
        /// DeviceTestResult's Equals; staged results follow in order. Example: TestResults [A, B]
        /// and staged [C, B] give [A, C, B]. With only one side non-empty it returns a copy of that
        /// side; with neither, an empty list.
        /// </summary>
        private List<DeviceTestResult> BuildCurrentTestResults()
        {
            var currentResults = _testResultList ?? [];

            if (TestResults is not null && TestResults.Length > 0 && currentResults.Count > 0)
            {
                var result = new List<DeviceTestResult>();

                foreach (var testResult in TestResults)
                {
                    if (!currentResults.Contains(testResult))
                    {
                        result.Add(testResult);
                    }
                }

                result.AddRange(currentResults);
                return result;
            }

            if (currentResults.Count > 0)
            {
                return new List<DeviceTestResult>(currentResults);
            }

            if (TestResults is not null && TestResults.Length > 0)
            {
                return TestResults.ToList();
            }

            return [];
        }

        /// <summary>
        /// Captures the previous results and whether anything was staged before either is
        /// overwritten, since both feed the change test. A change is reported when staging was
        /// non-empty or the merged list differs element by element from the old TestResults. An
        /// empty result is stored as null, not an empty array.
        /// </summary>
        public void MergeTestResults()
        {
            var previousTestResults = TestResults;
            var hadStagedTestResults = _testResultList is not null && _testResultList.Count > 0;
            var mergedTestResults = BuildCurrentTestResults();
            var changed = hadStagedTestResults || !AreTestResultsEqual(previousTestResults, mergedTestResults);

            TestResults = mergedTestResults.Count > 0 ? mergedTestResults.ToArray() : null;

            if (_testResultList == null)
            {
                _testResultList = new List<DeviceTestResult>();
            }
            else
            {
                // Clearing happens before the event below, so handlers already see the committed
                // results and an empty staging list.
                _testResultList.Clear();
            }

            if (changed)
            {
                OnTestResultsChanged(mergedTestResults);
            }
        }

        /// <summary>
        /// Handlers get a fresh array, so they cannot alter the list passed in. A null list becomes
        /// an empty array.
        /// </summary>
        protected void OnTestResultsChanged(List<DeviceTestResult> testResults)
        {
            OnTestResultsChangedEvent?.Invoke(this, new RuntimeDeviceTestResultsChangedEventArgs
            {
                Device = this,
                TestResults = testResults?.ToArray() ?? []
            });
        }

        /// <summary>
        /// The comparison is order-sensitive, and null counts as empty, so null and an empty list
        /// are equal.
        /// </summary>
        private static bool AreTestResultsEqual(IReadOnlyList<DeviceTestResult> first, IReadOnlyList<DeviceTestResult> second)
        {
            var firstCount = first?.Count ?? 0;
            var secondCount = second?.Count ?? 0;

            if (firstCount != secondCount)
            {
                return false;
            }

            for (var i = 0; i < firstCount; i++)
            {
                if (!AreTestResultsEqual(first[i], second[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares Comment, Value and Unit with ordinal string equality. This is separate from the
        /// Equals that BuildCurrentTestResults relies on.
        /// </summary>
        private static bool AreTestResultsEqual(DeviceTestResult first, DeviceTestResult second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }

            if (first is null || second is null)
            {
                return false;
            }

            return first.Comment == second.Comment
                && first.Value == second.Value
                && first.Unit == second.Unit;
        }

        public void AddLog(string log)
        {
            _logs.Add(log);
        }

        /// <summary>
        /// Returns a copy of the logs, or null when none were added.
        /// </summary>
        public string[] GetLogs()
        {
            return _logs.Count > 0 ? _logs.ToArray() : null;
        }
    }
}
