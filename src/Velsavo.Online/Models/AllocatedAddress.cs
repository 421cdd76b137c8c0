/*
 * Holds one allocated address, with its status and type plus the type's name and mask copied onto
 * it. It converts the status to and from ints, using -1 for no status and null for an int that
 * EnumHelper.IsValidMember rejects.
 */
using System;
using Velsavo.Helpers;


namespace Velsavo.Online.Models
{

    public class AllocatedAddress : ICloneable
    {
        public AllocatedAddressStatus? Status { get; set; }
        public AddressType? AddressType { get; set; }
        public string AddressTypeName { get; set; }
        public string AddressTypeMask { get; set; }
        public string Value { get; set; }
        public long NumericValue { get; set; }

        // ICloneable

        public object Clone()
        {
            // Copies field by field, and every field is a nullable enum, a string or a long, so
            // the copy shares nothing that can change.
            return new AllocatedAddress()
            {
                Status = this.Status,
                AddressType = this.AddressType,
                AddressTypeName = this.AddressTypeName,
                AddressTypeMask = this.AddressTypeMask,
                Value = this.Value,
                NumericValue = this.NumericValue
            };
        }

        public static AllocatedAddressStatus? ConvertStatus(int value)
        {
            if (EnumHelper.IsValidMember<AllocatedAddressStatus>(value))
                return (AllocatedAddressStatus)value;
            else
                return null;
        }

        public static int ConvertStatus(AllocatedAddressStatus? value)
        {
            if (value.HasValue) return (int)value.Value;
            else return -1;
        }

        public override string ToString()
        {
            return this.AddressTypeName + " " + this.Value;
        }
    }
}
