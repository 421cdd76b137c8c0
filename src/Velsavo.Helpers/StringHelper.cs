using System;

namespace Velsavo.Helpers
{
    public class StringHelper
    {
        /// <summary>
        /// Capitalize the first letter of a string.
        /// </summary>
        /// <param name="str">String to be modified</param>
        public static string CapitalizeFirstLetter(string str)
        {
            // Null and empty strings are returned unchanged, which avoids an index error on
            // str[0].
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            else
            {
                return char.ToUpper(str[0]) + str.Substring(1);
            }
        }
    }
}
