/*
 * Decodes three identification blocks of a tachograph card: the card itself, a driver card holder,
 * and a workshop card holder. Each block is read from a byte slice at fixed offsets.
 */
using Valnenix.System;

namespace Valnenix.Files
{
    /// <summary>
    /// See Appendix 2: Data Dictionary - 2.2.6.1 Identification
    /// </summary>
    public struct CardIdentification
    {
        public byte cardIssuingMemberState;
        public CardNumber cardNumber;
        public string cardIssuingAuthorityName;
        public TimeReal cardIssueDate;
        public TimeReal cardValidityBegin;
        public TimeReal cardExpiryDate;

        /// <summary>
        /// Needs 65 bytes: the issuing nation at 0, a 16-byte card number at 1, a 36-byte authority
        /// name at 17, and then three four-byte times at 53, 57 and 61.
        /// </summary>
        internal CardIdentification(byte[] data)
        {
            cardIssuingMemberState = data[0];
            cardNumber = new CardNumber(ByteArray.Subbyte(data, 1, 16));
            cardIssuingAuthorityName = ByteArray.ToString(data, 17, 36);
            cardIssueDate = ByteArray.ToTimeReal(data, 53);
            cardValidityBegin = ByteArray.ToTimeReal(data, 57);
            cardExpiryDate = ByteArray.ToTimeReal(data, 61);
        }
    }

    public struct DriverCardHolderIdentification
    {
        public string cardHolderSurname;
        public string cardHolderFirstNames;
        public DateF cardHolderBirthDate;
        public string cardHolderPreferredLanguage;

        /// <summary>
        /// Needs 78 bytes: two 36-byte name fields, a four-byte date at 72, and a two-character
        /// language code at 76.
        /// </summary>
        internal DriverCardHolderIdentification(byte[] data)
        {
            cardHolderSurname = ByteArray.ToString(data, 0, 36);
            cardHolderFirstNames = ByteArray.ToString(data, 36, 36);
            cardHolderBirthDate = ByteArray.ToDateF(data, 72);
            cardHolderPreferredLanguage = ByteArray.ToIA5String(data, 76, 2);
        }
    }

    public struct WorkshopCardHolderIdentification
    {
        public string workshopName;
        public string workshopAddress;
        public string cardHolderSurname;
        public string cardHolderFirstNames;
        public string cardHolderPreferredLanguage;

        /// <summary>
        /// Needs 146 bytes: four 36-byte text fields at 0, 36, 72 and 108, and then the
        /// two-character language code at 144.
        /// </summary>
        internal WorkshopCardHolderIdentification(byte[] data)
        {
            workshopName = ByteArray.ToString(data, 0, 36);
            workshopAddress = ByteArray.ToString(data, 36, 36);
            cardHolderSurname = ByteArray.ToString(data, 72, 36);
            cardHolderFirstNames = ByteArray.ToString(data, 108, 36);
            cardHolderPreferredLanguage = ByteArray.ToIA5String(data, 144, 2);
        }
    }
}
