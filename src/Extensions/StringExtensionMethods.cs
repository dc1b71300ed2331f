using System.Text.RegularExpressions;

namespace SMSPanel.Common.Extensions
{
    public static class StringExtensionMethods
    {
        /// <summary>
        /// A mobile written +989…, 00989…, 989… or 9… (ten digits) comes back as 09…; anything else as given.
        /// </summary>
        public static string FixMobileNumberWithZeroPrefix(this string mobile)
        {
            var match = Regex.Match(mobile, @"^(\+98|0098|98|0)?(9\d{9})$");
            return match.Success ? "0" + match.Groups[2].Value : mobile;
        }

        public static string FixCrlf(this string text)
        {
            return text.Replace("\r\n", "\n");
        }

        public static int ToInt(this string text)
        {
            return int.Parse(text);
        }
    }
}
