namespace Velsavo.Helpers
{
    public static class RegExHelper
    {
        /// <summary>
        /// Barcode for a Mioty Wireless M-Bus sensor.
        /// </summary>
        public static string BarcodeNumber()
        {
            // Matches e.g. "LAS.12345678.0A.ff": the LAS prefix is case-sensitive, while the hex
            // pairs accept either case.
            return "^(LAS)\\.[0-9]{8}\\.[0-9a-fA-F]{2}\\.[0-9a-fA-F]{2}$";
        }

        public static string MiotyEui64()
        {
            return "^[0-9a-fA-F]{16}$";
        }

        /// <summary>
        /// M-Bus identification number: 8 hexadecimal digits.
        /// </summary>
        public static string MbusIdentificationNumber()
        {
            return "^[0-9a-fA-F]{8}$";
        }

        /// <summary>
        /// M-Bus manufacturer code: three upper case letters.
        /// </summary>
        public static string MbusManufacturerCode()
        {
            return "^[A-Z]{3}$";
        }

        public static string TextUpperCase()
        {
            // Anchored only at the start, so "ABc1" also matches.
            return "^[A-Z]+";
        }

        public static string Numeric()
        {
            // Unanchored, so IsMatch succeeds if any run of digits appears, e.g. "x7".
            return "[0-9]+";
        }

        public static string Hexadecimal()
        {
            return "[0-9a-fA-F]+";
        }

        public static string IncludeNegativeNumeric()
        {
            return "[-0-9]+";
        }
    }
}
