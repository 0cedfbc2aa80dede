using System;
using Valnenix.System;

namespace Valnenix.digiDevice
{
    /// <summary>
    /// Represents a language supported by the device.
    /// </summary>
    public class Language
    {
        /// <summary>
        /// Create a new Language.
        /// </summary>
        internal Language(String name)
        {
            this.Name = name;
        }

        /// <summary>
        /// The name of this Language.
        /// </summary>
        public String Name
        {
            get; private set;
        }

        /// <summary>
        /// The native name of this Language.
        /// </summary>
        public String NativeName
        {
            get
            {
                // A new CultureInfo is built on every read; a name .NET does not recognise makes
                // this throw.
                return new global::System.Globalization.CultureInfo(this.Name).NativeName;
            }
        }

        /// <summary>
        /// The English name of this Language.
        /// </summary>
        public String EnglishName
        {
            get
            {
                return new global::System.Globalization.CultureInfo(this.Name).EnglishName;
            }
        }

        /// <summary>
        /// Convert this Language to a byte array.
        /// </summary>
        public Byte[] ToBytes()
        {
            // The name is encoded as IA5 (7-bit ASCII), so a name with characters outside that set
            // cannot be represented as-is.
            ByteArray result = new ByteArray(ByteArray.FromIA5String(this.Name));
            // The device expects the name terminated by a single zero byte.
            result.Append(new Byte[] { 0x00 });

            return result.ToBytes();
        }
    }
}
