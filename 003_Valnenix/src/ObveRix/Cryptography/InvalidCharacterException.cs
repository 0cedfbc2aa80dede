/*
 * Thrown by the string encoder for characters outside its alphabet.
 */
namespace ObveRix.Cryptography {
    internal class InvalidCharacterException : System.ArgumentException {
        public InvalidCharacterException() { }
    }
}
