using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;

namespace FentaVex.Core.Helpers
{
    public static class StringHelper
    {
        private static readonly Regex CountRegex = new Regex(@"(\d[\d.,]*)\s*([KkMmBb])?");

        /// <summary>
        /// Reads the first count in a text, label or not: "View : 1.2M" gives 1200000, "1,234" and
        /// "1.234" give 1234. A K, M or B suffix multiplies, and then '.' is the decimal point;
        /// without one, '.' and ',' only group thousands. No number gives 0.
        /// </summary>
        public static int ConvertToInt(this string text)
        {
            var match = CountRegex.Match(text ?? string.Empty);
            if (!match.Success)
            {
                return 0;
            }
            var number = match.Groups[1].Value.TrimEnd('.', ',').Replace(",", "");
            switch (match.Groups[2].Value.ToUpperInvariant())
            {
                case "K":
                    return (int)(double.Parse(number, CultureInfo.InvariantCulture) * 1_000);
                case "M":
                    return (int)(double.Parse(number, CultureInfo.InvariantCulture) * 1_000_000);
                case "B":
                    return (int)Math.Min(double.Parse(number, CultureInfo.InvariantCulture) * 1_000_000_000, int.MaxValue);
                default:
                    return int.TryParse(number.Replace(".", ""), out var count) ? count : 0;
            }
        }

        /// <summary>
        /// Turns HTML entities such as "&amp;amp;" back into their characters.
        /// </summary>
        public static string Decode(this string encoded)
        {
            return WebUtility.HtmlDecode(encoded);
        }

        public static T ToObject<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
