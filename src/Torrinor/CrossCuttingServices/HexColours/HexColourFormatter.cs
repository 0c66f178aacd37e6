namespace Torrinor.CrossCuttingServices.HexColours
{
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Writes colours as "#RRGGBB": from "#RGB", "#RRGGBB" (with or without "#") or
    /// "rgb(r, g, b)". Other colours, such as names, are kept as they are given.
    /// </summary>
    public class HexColourFormatter
    {
        private static readonly Regex Hex = new Regex("^#?([0-9a-f]{3}|[0-9a-f]{6})$", RegexOptions.IgnoreCase);

        private static readonly Regex Rgb = new Regex(@"^rgba?\(\s*(\d{1,3})\s*,\s*(\d{1,3})\s*,\s*(\d{1,3})", RegexOptions.IgnoreCase);

        public string Format(string colour)
        {
            Match hex = colour == null ? Match.Empty : HexColourFormatter.Hex.Match(colour.Trim());
            if (hex.Success)
            {
                string digits = hex.Groups[1].Value;
                return "#" + (digits.Length == 3 ? string.Concat(digits.Select(digit => new string(digit, 2))) : digits).ToUpperInvariant();
            }

            Match rgb = colour == null ? Match.Empty : HexColourFormatter.Rgb.Match(colour.Trim());
            if (rgb.Success)
            {
                return "#" + string.Concat(rgb.Groups.Cast<Group>().Skip(1).Select(part => int.Parse(part.Value, CultureInfo.InvariantCulture).ToString("X2", CultureInfo.InvariantCulture)));
            }

            return colour;
        }
    }
}
