using System;

namespace MelsaVex.Helper.Utility
{
    /// <summary>
    /// Checks of text typed into the settings and export/import pages (Windows file name rules).
    /// </summary>
    public static class InputValidator
    {
        private static readonly char[] InvalidPathChars = { '"', '<', '>', '|', '*', '?' };
        private static readonly char[] InvalidFilenameChars = { '"', '<', '>', '|', '*', '?', ':', '\\', '/' };

        public static bool IsInvalidFilenameCharacter(string text)
        {
            return HasAny(text, InvalidFilenameChars);
        }

        public static bool IsInvalidFilePathCharacter(string text)
        {
            return HasAny(text, InvalidPathChars);
        }

        private static bool HasAny(string text, char[] invalid)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            foreach (char c in text)
            {
                if (c < ' ' || Array.IndexOf(invalid, c) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>True for a non-empty string of the digits 0-9 only.</summary>
        public static bool IsNumeric(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            foreach (char c in text)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>True for one octet of an IPv4 address: 1 to 3 digits, 0 to 255.</summary>
        public static bool IsValidIPSegment(string text)
        {
            return IsNumeric(text) && text.Length <= 3 && int.Parse(text) <= 255;
        }
    }
}
