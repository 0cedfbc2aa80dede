/*
 * Encodes text of up to 60 alphabet characters into a fixed 65-character string and back. Encrypt
 * prefixes a two-character checksum, picks a random seed index x and scatters each shifted
 * character into a slot chosen through pos, with random characters in the unused slots. Decrypt
 * reads x from the last character, takes the length from x's slot and checks the checksum.
 */
namespace ObveRix.Cryptography {
    internal sealed class String {
        private const string key = "QUs3PWdnzOElIgRctYrT1Ae0qLKf9h8 J2wSoD7y4jFpG5m6_HZikXCbxVuMvNBa";
        private const string pos = "LiPrMmKuO0c9wI_JljNhB HdUn87pYGoVgkCvyFzTea6bq5RtDXZSxfE4s3WAQ21";

        public static string Decrypt(string code) {
            int x = key.IndexOf(code[64]);
            int checksum = key.IndexOf(code[pos.IndexOf(key[x])]) + 1;
            string buffer = "";
            int i;
            for (i = 0; i < checksum; i++) {
                // Reverses Encrypt's shift of 2x+i+3; the three added 64s keep the dividend
                // non-negative, since x and i are at most 63.
                buffer += key[(key.IndexOf(code[pos.IndexOf(key[(x + i + 1) % 64])]) + 64 - x + 64 + 64 - i - x - 3) % 64];
            }
            int serverChecksum = 0;
            for (i = 2; i < checksum; i++) {
                serverChecksum += System.Text.Encoding.ASCII.GetBytes(buffer.Substring(i, 1))[0];
            }
            serverChecksum &= 4095;
            if (serverChecksum == (key.IndexOf(buffer[1]) + 1) * 64 + key.IndexOf(buffer[0]))
                return buffer.Substring(2);
            else
                return null;
        }

        public static string Encrypt(string value) {
            if (string.IsNullOrEmpty(value)) value = "NULL";
            if (value.Length > 60) value = value.Substring(0, 60);
            if (ContainsInvalidChar(value)) throw new InvalidCharacterException();
            int checksum = 0;
            int i;
            for (i = 0; i < value.Length; i++) {
                checksum += System.Text.Encoding.ASCII.GetBytes(value.Substring(i, 1))[0];
            }
            // Takes the low six bits of the ASCII sum, then bits 6-11 minus one: "AB" sums to 131,
            // giving key[3] and key[1], and Decrypt checks (1+1)*64+3 = 131.
            value = string.Concat(key[checksum & 63], key[((checksum & 4032) / 64) - 1], value);
            System.Random rnd = new System.Random();
            char seed = ' ';
            int x = 0;
            while (seed == ' ') {
                x = rnd.Next(0, 64);
                seed = key[x];
            }
            // Records the prefixed length minus one. That length is at most 62, so the offsets
            // x+1..x+62 used below never wrap back to x's slot.
            char checksumChr = key[value.Length - 1];
            char[] _ret = new char[65];
            for (i = 0; i < _ret.Length; i++) {
                _ret[i] = key[rnd.Next(0, 64)];
            }
            _ret[64] = seed;
            _ret[pos.IndexOf(key[key.IndexOf(seed) % 64])] = checksumChr;
            for (i = 0; i < value.Length; i++) {
                _ret[pos.IndexOf(key[(key.IndexOf(seed) + i + 1) % 64])] = key[(key.IndexOf(value[i]) + key.IndexOf(seed) + i + x + 3) % 64];
            }
            return new string(_ret);
        }

        private static bool ContainsInvalidChar(string value) {
            for (int i = 0; i < value.Length; i++) {
                if (key.IndexOf(value[i]) == -1) return true;
            }
            return false;
        }
    }
}
