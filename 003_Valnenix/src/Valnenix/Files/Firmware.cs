using System;
using System.IO;
using System.Text.RegularExpressions;
using ObveRix.Cryptography;
using Valnenix.System;

namespace Valnenix.Files
{
    /// <summary>
    /// Represents a firmware file as per format 9353
    /// </summary>
    public class Firmware
    {
        TimeReal fileLastWrite;
        byte[] fileHeader;
        byte[] languageHeader;
        byte[] fileContents;

        int checksum;
        string productMask = "";

        /// <summary>
        /// Internal constructor, used by the ObveRix.Valnenix.Files object
        /// </summary>
        /// <param name="filename">the filename of the file to read</param>
        internal Firmware(string filename)
        {
            // Only this constructor sets fileLastWrite; it is the fallback date in
            // GetDeviceFileHeader.
            this.fileLastWrite = (TimeReal)File.GetLastWriteTime(filename);

            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                int fileSize = (int)fs.Length;
                BinaryReader br = new BinaryReader(fs);
                byte[] file = br.ReadBytes(fileSize);
                br.Close();

                this.fileHeader = file.Subbyte(0, 64);
                // The language header is the 16 bytes at offset 65536, separate from the 64-byte
                // file header.
                this.languageHeader = file.Subbyte(65536, 16);
                this.fileContents = file;
            }

        }

        /// <summary>
        /// Internal constructor, used by the ObveRix.Valnenix.Files object
        /// </summary>
        /// <param name="file">the contents of the file to use</param>
        internal Firmware(byte[] file)
        {
            this.fileHeader = file.Subbyte(0, 64);
            this.languageHeader = file.Subbyte(65536, 16);
            this.fileContents = file;
        }

        /// <summary>
        /// Tries can get the 64 byte Valnenix File Header as a byte array
        /// </summary>
        /// <returns>byte array containing the file header data</returns>
        public byte[] GetDeviceFileHeader()
        {
            ByteArray retHeader = new ByteArray(60);
            // A header date of MinValue means none was written, so the file's last-write time is
            // used instead.
            if (fileHeader.ToTimeReal(4) == TimeReal.MinValue) 
                retHeader.SetRange(0, ByteArray.FromTimeReal(this.fileLastWrite));
            else
                retHeader.SetRange(0, fileHeader.Subbyte(4, 4));
            // Header bytes 8-63 fill output bytes 4-59, giving a 60-byte result.
            retHeader.SetRange(4, fileHeader.Subbyte(8, 56));
            return retHeader.ToBytes();
        }

        /// <summary>
        /// Gets the checksum value of the file
        /// </summary>
        public int Checksum
        {
            get
            {
                // 0 marks "not yet read", so a decrypted value of 0, including a failed Numeric
                // check, is decrypted again on every access.
                if (checksum == 0)
                {
                    // Nine IA5 characters at offset 1000, the length that Numeric.Encrypt
                    // produces.
                    string checksumKey = fileContents.ToIA5String(1000, 9);
                    checksum = Numeric.Decrypt(checksumKey);
                }
                return checksum;
            }
        }

        /// <summary>
        /// Checks that the checksum of the firmware package is correct
        /// </summary>
        /// <returns>true if the package is correct; otherwise false</returns>
        public bool IsChecksumCorrect()
        {
            int fileSum = 0;
            // The sum is a plain int of byte values. With bytes of up to 255 it stays below
            // int.MaxValue only for files up to about 8.4 million bytes.
            for (int i = 0; i <= fileContents.Length - 1; i++)
            {
                // Don't include bytes 1000 to 1008, these are used for the checksum itself
                switch (i)
                {
                    case 1000:
                    case 1001:
                    case 1002:
                    case 1003:
                    case 1004:
                    case 1005:
                    case 1006:
                    case 1007:
                    case 1008:
                        break;
                    default:
                        fileSum += fileContents[i];
                        break;
                }
            }

            return fileSum == this.Checksum;
        }

        /// <summary>
        /// Checks to see if the serial number is the same
        /// </summary>
        /// <param name="serialNumber">the device serial number to lookup</param>
        /// <returns>true if the serial numbers match otherwise false</returns>
        public bool IsMatch(string serialNumber)
        {
            // Underscores are removed and counted as trailing digits. For example, mask "AB__"
            // becomes "^AB[0-9]{2}$".
            string matchPattern = "^";
            matchPattern += this.ProductMask.Replace("_", "");

            if (this.ProductMask.Contains("_"))
            {
                matchPattern += "[0-9]";
                matchPattern += "{" + Regex.Matches(this.ProductMask, "_").Count + "}";
            }
            matchPattern = matchPattern + "$";

            return Regex.IsMatch(serialNumber, matchPattern);
        }

        /// <summary>
        /// Checks to see if the serial number is allowed to upgrade the device to this version
        /// </summary>
        /// <param name="serialNumber">the serial number to check</param>
        /// <returns>true if allowed to upgrade; otherwise false</returns>
        public bool IsUpgradeAllowed(string serialNumber)
        {
            if (!IsMatch(serialNumber)) return false;
            return true;
        }

        /// <summary>
        /// Checks to see if the serial number is allowed to change to a different device type
        /// </summary>
        public bool IsPortableAllowed(string serialNumber)
        {
            // Portable change is allowed only for a non-empty serial that does not match this
            // firmware's mask.
            if (string.IsNullOrEmpty(serialNumber)) return false;
            if (IsMatch(serialNumber)) return false;
            return true;
        }

        /// <summary>
        /// Gets the product mask in terms of the product ranges allowed
        /// </summary>
        public string ProductMask
        {
            get
            {
                // A null result from String.Decrypt leaves productMask empty, so decryption is
                // retried on each access.
                if (string.IsNullOrEmpty(productMask))
                {
                    // 65 characters at offset 928, the length String.Encrypt produces. They end
                    // before byte 1000, so they are part of the checksum sum.
                    string encKey = fileContents.ToIA5String(928, 65);
                    productMask = ObveRix.Cryptography.String.Decrypt(encKey);
                }
                return productMask;
            }
        }

        /// <summary>
        /// Gets the comments entry from the file
        /// </summary>
        public string Comments
        {
            get
            {
                // Comments occupy header bytes 33-55, and the text is cut at the first NUL.
                return TrimFromNullChar(this.fileHeader.ToIA5String(33, 23));
            }
        }

        /// <summary>
        /// Gets the language entry from the file
        /// </summary>
        public string Language
        {
            get
            {
                return TrimFromNullChar(this.fileHeader.ToIA5String(17, 16));
            }
        }

        /// <summary>
        /// Gets the firmware version entry from the file
        /// </summary>
        public FirmwareVersion FirmwareVersion
        {
            get
            {
                // Expects 'V' at byte 9, a one-digit major number at 10, two digits at 12-13 and a
                // letter at 14. Convert.ToByte throws FormatException on non-digits. Returns null
                // without the 'V'.
                if (this.fileHeader[9] == Convert.ToByte('V')) return new FirmwareVersion(Convert.ToByte(this.fileHeader.ToIA5String(10, 1)), Convert.ToByte(this.fileHeader.ToIA5String(12, 2)), Convert.ToChar(this.fileHeader[14]));
                return null;
            }
        }

        /// <summary>
        /// Gets the language version entry from the file
        /// </summary>
        public FirmwareVersion LanguagesVersion
        {
            get
            {
                if (this.languageHeader[9] == Convert.ToByte('V')) return new FirmwareVersion(Convert.ToByte(this.languageHeader.ToIA5String(10, 1)), Convert.ToByte(this.languageHeader.ToIA5String(12, 2)), Convert.ToChar(this.languageHeader[14]));
                return null;
            }
        }
        /// <summary>
        /// True when every byte equals blank, and also for an empty array.
        /// </summary>
        private bool ArrayContainsBlanks(byte[] b, byte blank)
        {
            foreach (byte x in b)
            {
                if (x != blank) return false;
            }
            return true;
        }

        /// <summary>
        /// Trims the value provide to from the null terminator
        /// </summary>
        /// <param name="value">the value to trim</param>
        /// <returns>the value without the null terminator</returns>
        private string TrimFromNullChar(string value)
        {
            // Returns the text before the first NUL, or the whole value when there is none.
            if (value.IndexOf('\0') == -1) return value;
            return value.Substring(0, value.IndexOf('\0'));
        }

    }
}
