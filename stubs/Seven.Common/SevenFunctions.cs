// Stand-in for the maker's Seven.Common library (no registry serves it): only the members Welravo calls.
using System;
using System.Text.RegularExpressions;

namespace Seven.Common.Utilities
{
    public static class SevenFunctions
    {
        /// <summary>
        /// A name that can stand in a URL as it is: letters, digits, '-' and '_'.
        /// </summary>
        public static void ValidateUrlFriendlyName(string name, string parameterName)
        {
            if (name == null || !Regex.IsMatch(name, "^[a-zA-Z0-9_-]+$"))
            {
                throw new ArgumentException($"{parameterName} must be made of letters, digits, '-' and '_' only.");
            }
        }

        public static void CheckLength(string value, int maxLength, string parameterName)
        {
            if (value.Length > maxLength)
            {
                throw new ArgumentException($"{parameterName} cannot be longer than {maxLength} characters.");
            }
        }
    }
}
