/*
 * Common base for the Mioty device types. It carries the blueprint and payload the factory
 * attaches and turns a payload field into a test result.
 */
using System;
using Velsavo.Helpers;
using Velsavo.Mioty.Models;

namespace Velsavo.Devices.MiotyDevices
{
    public abstract class MiotyDeviceBase : ValidatableDeviceBase
    {
        public MiotyBlueprint Blueprint { get; internal set; }

        public MiotyPayload Payload { get; internal set; }

        public MiotyDeviceBase()
        {
        }

        public void AddTestResult(MiotyPayloadField field)
        {
            // Underscores become spaces before capitalization, so a field named op_days produces
            // its comment from "op days". The unit passes through unchanged.
            var comment = field.Name.Replace("_", " ");
            comment = StringHelper.CapitalizeFirstLetter(comment);
            AddTestResult(comment, field.Value.ToString(), field.Unit);
        }
    }
}
