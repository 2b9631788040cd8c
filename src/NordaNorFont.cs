using System.Collections.Generic;

namespace SimHubNordaNor
{
    static class NordaNorFont
    {
        public const byte DecimalPoint = 0x80;
        public const byte AllOn = 0xFF;

        // Segment bitmask, bit 0..6 = a..g, bit 7 = decimal point.
        static readonly Dictionary<char, byte> Patterns = new Dictionary<char, byte>
        {
            { ' ', 0x00 },
            { '0', 0x3F }, { '1', 0x06 }, { '2', 0x5B }, { '3', 0x4F }, { '4', 0x66 },
            { '5', 0x6D }, { '6', 0x7D }, { '7', 0x07 }, { '8', 0x7F }, { '9', 0x6F },
            { '-', 0x40 }, { '.', DecimalPoint }, { 'r', 0x50 }, { 'n', 0x54 }, { 'L', 0x38 },
            { 'A', 0x77 }, { 'P', 0x73 }, { 'S', 0x6D }, { 'H', 0x76 }, { 'b', 0x7C },
            { 'C', 0x39 }, { 'c', 0x58 }, { 'd', 0x5E }, { 'E', 0x79 }, { 'F', 0x71 },
            { 'G', 0x3D }, { 'h', 0x74 }, { 'I', 0x06 }, { 'i', 0x04 }, { 'J', 0x1E },
            { 'l', 0x30 }, { 'N', 0x37 }, { 'O', 0x3F }, { 'o', 0x5C }, { 'q', 0x67 },
            { 't', 0x78 }, { 'U', 0x3E }, { 'u', 0x1C }, { 'y', 0x6E }, { '_', 0x08 },
            { '=', 0x48 }, { '\'', 0x20 }, { '"', 0x22 }
        };

        // Segment pattern for a single character. Characters without a pattern of
        // their own fall back to the other case, otherwise to blank.
        public static byte Get(char c)
        {
            byte pattern;
            if (Patterns.TryGetValue(c, out pattern)) return pattern;
            // Lookup order is exact, then upper case, then lower case, so 'a' shows the 'A'
            // pattern.
            if (Patterns.TryGetValue(char.ToUpperInvariant(c), out pattern)) return pattern;
            if (Patterns.TryGetValue(char.ToLowerInvariant(c), out pattern)) return pattern;
            // Unknown characters show as blank rather than failing.
            return 0x00;
        }

        // Pattern sequence for a text value. A '.' or ',' lights the decimal point
        // of the previous digit instead of taking a display of its own, so "59.1"
        // fills three of the four digits.
        public static byte[] Text(string text, int digits)
        {
            var patterns = new List<byte>();
            foreach (char c in text ?? string.Empty)
            {
                // Merges only while the previous digit has no point yet, so in "1.." the second
                // '.' takes its own display. A leading '.' also takes a display.
                if ((c == '.' || c == ',') && patterns.Count > 0 && (patterns[patterns.Count - 1] & DecimalPoint) == 0)
                {
                    patterns[patterns.Count - 1] |= DecimalPoint;
                }
                else
                {
                    patterns.Add(Get(c));
                }
            }

            var result = new byte[digits];
            // Text longer than the display drops its leftmost patterns: "12345" on 4 digits shows
            // "2345". Null or empty text gives all blanks.
            int firstDigit = digits - patterns.Count; // right aligned, numbers read from the right
            for (int i = 0; i < patterns.Count; i++)
            {
                int pos = i + firstDigit;
                if (pos >= 0) result[pos] = patterns[i];
            }
            return result;
        }
    }
}
