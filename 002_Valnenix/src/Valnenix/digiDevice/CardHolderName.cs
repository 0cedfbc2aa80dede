using Valnenix.System;

namespace Valnenix.digiDevice
{
    /// <summary>
    /// Card holder's names from EF Identification (0520): surname and first names, each a
    /// 36-byte code-page string.
    /// </summary>
    internal struct CardHolderName
    {
        public string cardHolderSurname;
        public string cardHolderFirstNames;

        /// <summary>
        /// index is the position of the surname; the first names follow it.
        /// </summary>
        internal CardHolderName(byte[] data, int index)
        {
            cardHolderSurname = ByteArray.ToString(data, index, 36);
            cardHolderFirstNames = ByteArray.ToString(data, index + 36, 36);
        }
    }
}
