/*
 * Stores named credentials with a password type, field mappings and an optional external
 * connection. The static ConvertPasswordType pair maps between the nullable type and an int that
 * uses -1 for null. UserCredentialsMappings holds all four mapped values as plain strings.
 */
using Velsavo.Helpers;

namespace Velsavo.Online.Models
{
    public class UserCredentials : IdentifiableObject<UserCredentials>
    {
        public string Name { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public UserCredentialsPasswordType? PasswordType { get; set; }
        public UserCredentialsMappings Mappings { get; set; }
        public ExternalConnection ExternalConnection { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public static UserCredentialsPasswordType? ConvertPasswordType(int value)
        {
            // Returns null for any int that EnumHelper does not accept as a
            // UserCredentialsPasswordType member.
            if (EnumHelper.IsValidMember<UserCredentialsPasswordType>(value))
                return (UserCredentialsPasswordType)value;
            return null;
        }

        public static int ConvertPasswordType(UserCredentialsPasswordType? value)
        {
            if (value.HasValue)
                return (int)value.Value;
            // -1 stands for a missing password type.
            return -1;
        }
    }

    public class UserCredentialsMappings
    {
        public string ManufacturerCode { get; set; }
        public string IdentificationNumber { get; set; }
        public string DeviceType { get; set; }
        public string Version { get; set; }
    }
}
