using System.Collections.Generic;
using Valnenix.System;

namespace Valnenix.digiDevice
{
    /// <summary>
    /// Languages of the device, read from configuration section 0x05: NUL-terminated culture
    /// names, the current one first.
    /// </summary>
    public class Languages : List<Language>
    {
        private SetConfiguration write;

        internal Languages(byte[] data, SetConfiguration write)
        {
            this.write = write;

            // Empty names, as between two NULs, are skipped; a last name without NUL still counts.
            int start = 0;
            for (int i = 0; i <= data.Length; i++)
            {
                if (i == data.Length || data[i] == 0x00)
                {
                    if (i > start)
                        Add(new Language(ByteArray.ToIA5String(data, start, i - start)));
                    start = i + 1;
                }
            }
        }

        /// <summary>
        /// The first language, or null when the device lists none. Setting it writes its name to
        /// the device first and then moves it to the front of this list.
        /// </summary>
        public Language CurrentLanguage
        {
            get { return Count > 0 ? this[0] : null; }
            set
            {
                write(value.ToBytes());

                RemoveAll(delegate(Language language) { return language.Name == value.Name; });
                Insert(0, value);
            }
        }
    }
}
