/*
 * Turns a non-negative int into a nine-character code and back. Encrypt writes the value as six
 * base-36 digits, jumbles and shifts them by a seed, and frames them with a shifted checksum and
 * two seed characters. Decrypt reads the seed from the frame, removes the shift before undoing the
 * jumble, and compares checksums before rebuilding the number.
 */
namespace ObveRix.Cryptography {
    internal sealed class Numeric {
        private const string shortKey = "QU3PWOEIRYT1A0LK98J2SD74FG56HZXCVMNB";
        private const string shortSet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        public static int Decrypt(string value) {
            char xor = value.ToCharArray()[0];
            char checksum = value.ToCharArray()[value.Length - 1];
            // A first character at index 27 of shortKey and a last at index 28 give 27*36+28 =
            // 1000, the seed Encrypt(value, 1000) wrote.
            int seed = (shortKey.IndexOf(xor) * 36) + shortKey.IndexOf(checksum);
            // The checksum was shifted as a one-character string, so it decodes at position 0.
            char serverChecksum = StringDecrypt(value.ToCharArray()[value.Length - 2], seed);
            char[] value2 = value.Substring(1, value.Length - 3).ToCharArray();
            // The steps run in reverse order: Encrypt jumbled before shifting, so the shift is
            // removed first.
            value2 = UnJumble(StringDecrypt(value2, seed), seed);
            if (serverChecksum == GetChecksum(value2))
                return ValueUnzip(value2);
            // A checksum mismatch returns 0, the same result as a genuine 0.
            return 0;
        }

        public static string Encrypt(int value) {
            System.Random rng = new System.Random();
            // Next's upper bound is exclusive, so seeds run from 1 to 1295 and both seed/36 and
            // seed%36 stay within 0..35.
            int seed = rng.Next(1, 1296);
            return Encrypt(value, seed);
        }

        public static string Encrypt(int value, int seed) {
            // Math.Abs drops the sign, so Decrypt never returns a negative value, and int.MinValue
            // makes Math.Abs throw.
            char[] _ret = ValueZip(System.Math.Abs(value));
            char xor = shortKey[(int)System.Math.Truncate(seed / 36.0)];
            char checksum = shortKey[(int)System.Math.Truncate((double)(seed % 36))];
            // With digits from ValueZip the result has nine characters: seed high digit, six
            // shifted digits, shifted checksum, seed low digit.
            return string.Concat(xor, StringEncrypt(Jumble(_ret, seed), seed), StringEncrypt(GetChecksum(_ret), seed), checksum);
        }

        private static char GetChecksum(char[] code) {
            int ret = 0;
            for (int i = 0; i < code.Length; i++) {
                ret += shortSet.IndexOf(code[i]);
            }
            // Sums the digit values modulo 36; digits "000001" sum to 1 and give shortKey[1].
            return shortKey[ret % 36];
        }

        /// <summary>
        /// Makes seed-1 adjacent swaps cycling through positions 0..Length-2: with seed 3, "ABCDEF"
        /// becomes "BACDEF" and then "BCADEF".
        /// </summary>
        private static char[] Jumble(char[] code, int seed) {
            if (seed == 1) return code;
            char[] tmp = (char[])code.Clone();
            for (int i = 0; ; i++) {
                int x = i % (tmp.Length - 1);
                if (i == (seed - 1)) return tmp;
                char c = tmp[x];
                tmp[x] = tmp[x + 1];
                tmp[x + 1] = c;
            }
        }

        private static char[] UnJumble(char[] code, int seed) {
            if (seed == 1) return code;
            char[] tmp = (char[])code.Clone();
            // Replays the same swaps from last to first; each swap undoes itself, so with seed 3
            // "BCADEF" turns back into "ABCDEF".
            for (int i = seed - 2; ; i--) {
                int x = i % (tmp.Length - 1);
                if (i == -1) return tmp;
                char c = tmp[x];
                tmp[x] = tmp[x + 1];
                tmp[x + 1] = c;
            }
        }

        private static char StringDecrypt(char code, int seed) {
            char[] char_code = { code };
            return StringDecrypt(char_code, seed)[0];
        }

        private static char[] StringDecrypt(char[] code, int seed) {
            char[] _ret = new char[code.Length];
            for (int i = 0; i < code.Length; i++) {
                // 1296 and 36 are multiples of 36, so this inverts StringEncrypt's +i+seed+1
                // modulo 36, while they keep the dividend non-negative for seeds up to 1295.
                _ret[i] = shortKey[(shortKey.IndexOf(code[i]) - i - seed + 1296 + 36 - 1) % 36];
            }
            return _ret;
        }

        private static string StringEncrypt(char code, int seed) {
            char[] char_code = { code };
            return StringEncrypt(char_code, seed);
        }

        private static string StringEncrypt(char[] code, int seed) {
            char[] _ret = new char[code.Length];
            for (int i = 0; i < code.Length; i++) {
                _ret[i] = shortKey[(shortKey.IndexOf(code[i]) + i + seed + 1) % 36];
            }
            return new string(_ret);
        }

        private static int ValueUnzip(char[] code) {
            int _ret = shortSet.IndexOf(code[0]) * (int)System.Math.Pow(36, 5);
            _ret += shortSet.IndexOf(code[1]) * (int)System.Math.Pow(36, 4);
            _ret += shortSet.IndexOf(code[2]) * (int)System.Math.Pow(36, 3);
            _ret += shortSet.IndexOf(code[3]) * (int)System.Math.Pow(36, 2);
            _ret += shortSet.IndexOf(code[4]) * (int)System.Math.Pow(36, 1);
            _ret += shortSet.IndexOf(code[5]);
            return _ret;
        }

        /// <summary>
        /// Writes big-endian base-36 digits from shortSet: 1000 = 27*36 + 28 gives "0000RS". Every
        /// int magnitude is below 36^6, so six digits suffice.
        /// </summary>
        private static char[] ValueZip(int value) {
            char[] _ret = "000000".ToCharArray();
            int n = (int)System.Math.Truncate(value / System.Math.Pow(36, 5));
            _ret[0] = shortSet[n];
            value -= n * (int)System.Math.Pow(36, 5);
            n = (int)System.Math.Truncate(value / System.Math.Pow(36, 4));
            _ret[1] = shortSet[n];
            value -= n * (int)System.Math.Pow(36, 4);
            n = (int)System.Math.Truncate(value / System.Math.Pow(36, 3));
            _ret[2] = shortSet[n];
            value -= n * (int)System.Math.Pow(36, 3);
            n = (int)System.Math.Truncate(value / System.Math.Pow(36, 2));
            _ret[3] = shortSet[n];
            value -= n * (int)System.Math.Pow(36, 2);
            n = (int)System.Math.Truncate(value / System.Math.Pow(36, 1));
            _ret[4] = shortSet[n];
            value -= n * (int)System.Math.Pow(36, 1);
            n = (int)System.Math.Truncate(value / System.Math.Pow(36, 0));
            _ret[5] = shortSet[n];
            return _ret;
        }
    }
}
