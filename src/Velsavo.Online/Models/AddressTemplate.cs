/*
 * Describes which address types a template offers and checks allocated addresses against it.
 * HasAddressByType and FindAddressByType scan AddressTypes for the first entry whose Type equals
 * the asked type, skipping null entries, and IsCompatible calls HasAddressByType for each
 * allocated address. The second class also turns AddressType values to and from ints, with -1
 * standing for no value.
 */
using System;
using Velsavo.Helpers;

namespace Velsavo.Online.Models
{

    public class AddressTemplate : IdentifiableObject<AddressTemplate>
    {
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public AddressTemplateAddressType[] AddressTypes { get; set; }

        public override string ToString()
        {
            return this.Name;
        }

        public bool HasAddressByType(AddressType type)
        {
            if (this.AddressTypes == null) return false;
            foreach (var at in this.AddressTypes)
            {
                if (at?.Type == type) return true;
            }
            return false;
        }

        /// <summary>
        /// Compatible means every allocated address has a type the template offers. Null or empty
        /// input counts as compatible, while a null entry, or one without an AddressType, makes the
        /// result false.
        /// </summary>
        public bool IsCompatible(AllocatedAddress[] allocatedAddresses)
        {
            if (allocatedAddresses == null || allocatedAddresses.Length == 0) return true;
            foreach (var a in allocatedAddresses)
            {
                if (!a?.AddressType.HasValue ?? true) return false;
                if (!this.HasAddressByType(a.AddressType.Value)) return false;
            }
            return true;
        }

        public AddressTemplateAddressType FindAddressByType(AddressType type)
        {
            if (this.AddressTypes == null) return null;
            foreach (var at in this.AddressTypes)
            {
                if (at?.Type == type) return at;
            }
            return null;
        }

    }

    public class AddressTemplateAddressType
    {
        public AddressType? Type { get; set; }
        public string Name { get; set; }
        public string Mask { get; set; }
        public override string ToString()
        {
            return this.Type.ToString();
        }

        public static AddressType? ConvertAddressType(int value)
        {
            if (EnumHelper.IsValidMember<AddressType>(value))
                return (AddressType)value;
            else
                return null;
        }

        public static int ConvertAddressType(AddressType? value)
        {
            if (value.HasValue) return (int)value.Value;
            else return -1;
        }
    }

}
