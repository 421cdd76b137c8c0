/*
 * Enumerations for values the service sends as integers, so a member's position fixes its number:
 * the first member is 0 and each one after it is one higher.
 */
namespace Velsavo.Online.Models
{
    // The service sends these as ints.

    public enum AddressType
    {
        MbusId,
        MiotyId,
        MacAddress
    }

    public enum AllocatedAddressStatus
    {
        Allocated,
        Proposed
    }

    public enum ExternalConnectionType
    {
        CloudMqtt,
        BMeterConnection,
        MeterPoint,
        Cedalo
    }

    /// <summary>
    /// 19 members numbered 0 to 18, e.g. Uint8 is 0 and ParentObject is 18; inserting or reordering
    /// members would shift every later number and misread the integers received.
    /// </summary>
    public enum ConfigurationTemplateSettingType
    {
        Uint8,
        Uint16,
        Uint32,
        Uint64,
        Boolean,
        AsciiString,
        HexString,
        MBusId,
        EncryptionKey,
        GenerateEncryptionKey,
        ManufacturerCode,
        Username,
        Password,
        MacAddress,
        AccessPassword1,
        AccessPassword2,
        AccessPassword3,
        AccessPasswordReset,
        ParentObject
    }

    public enum ConfigurationTemplateSettingEndianness
    {
        Little,
        Big
    }

    // Second part of an article number, e.g. "VS-1-100-2"
    public enum ArticleCategory
    {
        /// <summary>
        /// Numbers are given explicitly here, with Unknown as 0, the value an unset field takes.
        /// </summary>
        Unknown = 0,
        MbusDevice = 1,
        MiotyDevice = 2,
        Gateway = 3,
        Dongle = 4
    }

    public enum DeviceStatus
    {
        Provisioned,
        Passed,
        Failed
    }

    public enum PurchaseOrderStatus
    {
        Open,
        Closed
    }

    public enum UserCredentialsPasswordType
    {
        Fixed,
        Generated
    }
}
