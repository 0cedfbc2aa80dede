/*
 * Turns a one-byte nation code into its letter code.
 */
namespace Valnenix.Files 
{
    internal static class NationAlpha
    {
        /// <summary>
        /// The position in this array is the code: 0 gives a single space, 1 gives "A", and the
        /// last entry, "YU", is code 51.
        /// </summary>
        private static readonly string[] nationAlphas = new string[]
        {
            " ", "A", "AL", "AND", "ARM", "AZ", "B", "BG", "BIH", "BY", "CH", "CY", "CZ", "D", "DK", "E",
            "EST", "F", "FIN", "FL", "FR", "UK", "GE", "GR", "H", "HR", "I", "IRL", "IS", "KZ", "L", "LT", "LV", "M",
            "MC", "MD", "MK", "N", "NL", "P", "PL", "RO", "RSM", "RUS", "S", "SK", "SLO", "TM", "TR", "UA", "V", "YU"
        };

        internal static string GetNationAlpha(byte code)
        {
            if (code < nationAlphas.Length)
            {
                return nationAlphas[code];
            }
            else
            {
                // Codes from 52 to 252 fall through to "UNK", while 253, 254 and 255 each have
                // their own text.
                switch (code)
                {
                    case 253:
                        return "EC";
                    case 254:
                        return "EUR";
                    case 255:
                        return "WLD";
                    default:
                        return "UNK";
                }
            }
        }

        /// <summary>
        /// Pads on the right to three characters, so code 1 with '_' gives "A__". Three-letter
        /// codes come back unchanged.
        /// </summary>
        internal static string GetNationAlpha(byte code, char paddingChar)
        {
            return GetNationAlpha(code).PadRight(3, paddingChar);
        }
    }
}
