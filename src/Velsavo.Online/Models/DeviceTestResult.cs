/*
 * Holds one test reading as value, unit and comment text. Equality and hashing look only at
 * Comment and Unit. So results that differ only in Value collide, and a HashSet keeps just the
 * first of them.
 */
using System;

namespace Velsavo.Online.Models
{
    public class DeviceTestResult : ICloneable, IEquatable<DeviceTestResult>
    {
        public string Value { get; set; }
        public string Unit { get; set; }
        public string Comment { get; set; }


        public object Clone()
        {
            return new DeviceTestResult()
            {
                Value = this.Value,
                Unit = this.Unit,
                Comment = this.Comment,
            };
        }

        public bool Equals(DeviceTestResult other)
        {
            if (other == null) return false;
            // Strings compare by content, and two null Comments or two null Units count as equal.
            if (other.Comment == this.Comment && other.Unit == this.Unit) return true;
            return false;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as DeviceTestResult);
        }

        public override string ToString()
        {
            // Built each time, so a changed value shows
            string s = this.Value ?? "";
            // For example, Comment "Voltage", Value "3.6" and Unit "V" give "Voltage 3.6 V"; a
            // null Value counts as empty.
            if (!string.IsNullOrEmpty(this.Comment)) s = this.Comment + " " + s;
            if (!string.IsNullOrEmpty(this.Unit)) s = s + " " + this.Unit;
            return s;
        }

        public override int GetHashCode()
        {
            // The fields Equals compares: a result of the same name and unit is the same result
            return (this.Comment, this.Unit).GetHashCode();
        }
    }
}
