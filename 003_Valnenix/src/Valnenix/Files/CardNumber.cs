/*
 * Splits a 16-character card number into overlapping views of the same bytes.
 */
using Valnenix.System;

namespace Valnenix.Files
{
    /// <summary>
    /// See Appendix 2: Data Dictionary - 2.2.6.2. CardNumber
    /// </summary>
    public struct CardNumber
    {
        private string cardNumber;
        public string driverIdentification;
        public string ownerIdentification;
        public string cardConsecutiveIndex;
        public string cardReplacementIndex;
        public string cardRenewalIndex;

        internal CardNumber(byte[] data)
        {
            // One view is a 14-character driver identification. The other is a 13-character owner
            // identification followed by single-character indexes at 13, 14 and 15. For
            // "ABCDEFGHIJKLMNOP" the driver view is "ABCDEFGHIJKLMN" and the consecutive index is
            // "N".
            cardNumber = ByteArray.ToIA5String(data, 0, 16);
            driverIdentification = ByteArray.ToIA5String(data, 0, 14);
            ownerIdentification = ByteArray.ToIA5String(data, 0, 13);
            cardConsecutiveIndex = ByteArray.ToIA5String(data, 13, 1);
            cardReplacementIndex = ByteArray.ToIA5String(data, 14, 1);
            cardRenewalIndex = ByteArray.ToIA5String(data, 15, 1);
        }

        /// <summary>
        /// Returns all 16 characters rather than either view.
        /// </summary>
        public override string ToString()
        {
            return cardNumber;
        }
    }
}
