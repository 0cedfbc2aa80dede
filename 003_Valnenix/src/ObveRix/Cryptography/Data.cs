/*
 * Scrambles and restores a block of exactly 256 bytes under a one-byte seed. Encrypt moves input
 * byte i to a slot picked through the permutation table offset by the seed, and substitutes its
 * value through the table shifted by that slot and the seed. Decrypt undoes both steps with the
 * inverse table.
 */
namespace ObveRix.Cryptography {
    internal sealed class Data {
        // Placeholder permutation table; it must hold each byte value 0-255 exactly once.
        private static readonly byte[] key = CreatePlaceholderKey();
        /// <summary>
        /// Static initialisers run in textual order, so key exists before its inverse is built from
        /// it.
        /// </summary>
        private static readonly byte[] reversekey = CreateReverseKey(key);

        public static byte[] Encrypt(byte[] data, byte seed) {
            byte[] ret = new byte[256];
            int j;
            for (int i = 0; i < 256; i++) {
                // While key is a permutation and i takes every value, j reaches each output slot
                // once.
                j = key[(i + key[seed]) % 256];
                ret[j] = key[(key[data[i]] + j + key[seed]) % 256];
            }
            return ret;
        }

        public static byte[] Decrypt(byte[] data, byte seed) {
            byte[] ret = new byte[256];
            int j;
            for (int i = 0; i < 256; i++) {
                // Adding 512 keeps the dividend non-negative, since i and key[seed] can each be
                // 255.
                j = reversekey[(reversekey[data[i]] + 512 - i - key[seed]) % 256];
                ret[(reversekey[i] + 256 - key[seed]) % 256] = (byte)j;
            }
            return ret;
        }

        private static byte[] CreatePlaceholderKey() {
            byte[] table = new byte[256];
            for (int i = 0; i < 256; i++) {
                table[i] = (byte)i;
            }
            return table;
        }

        private static byte[] CreateReverseKey(byte[] table) {
            byte[] reverse = new byte[256];
            for (int i = 0; i < 256; i++) {
                reverse[table[i]] = (byte)i;
            }
            return reverse;
        }
    }
}
