using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using Valnenix.System;
using Valnenix.Files;

namespace Valnenix.digiDevice
{
    #region DirectoryListItem
    /// <summary>
    /// Represents a file stored in a digiCOM archive, driver-card, tachograph or digiDEVICE
    /// </summary>
    public class DirectoryListItem
    {
        private string name = "";
        private byte contents;
        private string identification = "";

        /// <summary>
        /// Initialize a new instance of a directory list item as it is returned from a digiFILE.Directory command
        /// </summary>
        /// <param name="fileID">ID of file</param>
        /// <param name="statustype">Status and Type tuple in a byte value: 0bSSSSTTTT</param>
        /// <param name="length">Length of file</param>
        /// <param name="downloadDate">Download date of file/data</param>
        /// <param name="name">Description of file</param>
        public DirectoryListItem(byte fileID, byte statustype, uint length, TimeReal downloadDate, byte[] name)
        {
            // Low nibble is the type. The high nibble stays in place as status, so 0x32 gives type
            // 2 and status 0x30.
            this.FileID = fileID;
            this.Type = (Valnenix.Files.Types)(statustype & 0x0F);
            this.Status = (Valnenix.Files.Status)(statustype & 0xF0);
            this.Length = (int)length;
            this.DownloadDate = downloadDate;

            // Latin-1 maps each byte to exactly one character.
            Encoding encoding = Encoding.GetEncoding("iso-8859-1");
            switch (Type)
            {
                case Valnenix.Files.Types.DriverCard:
                    // Identification comes from bytes 0–15 and the name from the 40 bytes after
                    // them.
                    identification = ByteArray.ToIA5String(name, 0, 16);
                    this.name = encoding.GetString(ByteArray.Subbyte(name, 16, 40)).TrimEnd(new char[] { '\0' });
                    break;

                case Valnenix.Files.Types.VehicleUnit:

                    this.name = encoding.GetString(ByteArray.Subbyte(name,0,14)).TrimEnd(new char[] { '\0' });

                    // The high bit of byte 14 selects this layout. Bytes 15–18 list TREP numbers
                    // and bytes 19–20 hold the days. With 3, 5, 7, 0 and 12 days, TREPs is "123_5
                    // +7".
                    if ((name[14] & 0x80) == 0x80) 
                    { 
                         ArrayList extra = new ArrayList();
                         TREPs = "1";
                         DaysOfActivity = ByteArray.ToUInt16(name, 19);
                         if (DaysOfActivity > 0) 
                            TREPs += "2";
                         else
                            TREPs += "_";

                        for (int i = 3;i <=5; i++)
                        {
                            bool found = false;
                            for (int j = 1; j <= 4; j++)
                            {
                                if (name[14 + j] == i)
                                {
                                    TREPs += i.ToString();
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                                TREPs += "_";
                        }

                        for (int i = 1; i <= 4; i++) 
                        { 
                            if (name[14 + i] > 5)
                                extra.Add(name[14 + i].ToString());
                        }
                        if (extra.Count > 0)
                            TREPs = TREPs + " +" + string.Join(", ",(string[])extra.ToArray(typeof(string)));
                    } 
                    else  
                    { 
                        // Older layout: bytes 14, 15, 18, 19 and 20 flag TREPs 1–5, so non-zero 14
                        // and 18 give "1_3__". Days are signed 16-bit at byte 16.
                        TREPs = (name[14] == 0 ? "_" : "1") + (name[15] == 0 ? "_" : "2") + (name[18] == 0 ? "_" : "3") + (name[19] == 0 ? "_" : "4") + (name[20] == 0 ? "_" : "5");
            
                        DaysOfActivity = ByteArray.ToInt16(name, 16);
                    }
                    break;

                 case Valnenix.Files.Types.UpgradeFirmware:
                 case Valnenix.Files.Types.PrivateCompanyCard:
                 case Valnenix.Files.Types.PrivateWorkshopCard:
                    // Byte 0 holds Firmware.Contents flags. The name joins the text fields
                    // starting at bytes 1, 9 and 25 with spaces.
                    contents = name[0];
                    this.name = ByteArray.ToIA5String(name, 1, 8) + " " + ByteArray.ToIA5String(name, 9, 16) + " " + ByteArray.ToIA5String(name, 25, 31);
                    break;

                case Valnenix.Files.Types.Custom:
                    this.name = encoding.GetString(name).TrimEnd(new char[] { '\0' });
                    break;

                case Valnenix.Files.Types.Archive:
                    break;
            }
        }

        /// <summary>
        /// Numeric reference of file
        /// </summary>
        public byte FileID { get; private set; }

        /// <summary>
        /// Name, description of vehicle for driver-card file, name, description of workshop for a workshop or company file, description of .ini or .fls file
        /// </summary>
        public string Name
        {
            get { return name.TrimEnd(); }
        }

        /// <summary>
        /// Number of blocks needed for given item.
        /// </summary>
        /// <remarks>A block is defined as 65536 bytes</remarks>
        public int Blocks
        {
            // Rounds up: 65536 gives 1 and 65537 gives 2. A length of 0 also gives 1.
            get { return (this.Length - 1) / Protocol.Memory.BlockSize + 1; }
        }

        /// <summary>
        /// For a firmware or a company/workshop file, this value is represents the contents stored in the file
        /// </summary>
        public string Contents
        {
            get
            {
                switch (this.Type)
                {
                    case Valnenix.Files.Types.VehicleUnit:

                        if (DaysOfActivity == 0)
                            return TREPs;

                        // Days go before the "+", e.g. "123_5 (12) +7". Without extras they are
                        // appended: "123_5 (12)".
                        if (TREPs.IndexOf("+") > 0)
                            return TREPs.Replace("+", string.Format("({0}) +", DaysOfActivity)); 
                        else
                            return TREPs +  string.Format(" ({0})", DaysOfActivity);
                
                    case Valnenix.Files.Types.UpgradeFirmware:
                    case Valnenix.Files.Types.PrivateCompanyCard:
                    case Valnenix.Files.Types.PrivateWorkshopCard:
                        Type t = typeof(Firmware.Contents);
                        ArrayList list = new ArrayList();
                        // Flags 5 give " Code,  Display Splash", because SpaceOnUpper also puts a
                        // space before the first capital.
                        foreach (byte value in Enum.GetValues(t))
                        {
                            if ((contents & value) == value)
                                list.Add(this.SpaceOnUpper(Enum.GetName(t, value)));
                        }
                        return string.Join(", ", (string[])list.ToArray(typeof(string)));

                }
                return ""; }
        }

        /// <summary>
        /// Only valid for workshops, specifies the number of days this file has been active
        /// </summary>
        public int DaysOfActivity { get; private set; }

        /// <summary>
        /// Unique identifier of driver or vehicle owner file
        /// </summary>
        public string Identification
        {
            get { return identification.TrimEnd(); }
        }

        /// <summary>
        /// Date this file has been downloaded
        /// </summary>
        public TimeReal DownloadDate { get; private set; }

        /// <summary>
        /// Length in bytes of the file
        /// </summary>
        public int Length { get; private set; }

        public Valnenix.Files.Status Status { get; private set; }

        /// <summary>
        /// TREP's stored in a workshop/company file
        /// </summary>
        public string TREPs { get; private set; }

        public Valnenix.Files.Types Type { get; private set; }

        #region Private members
        private string SpaceOnUpper(string value)
        {
            string result = "";
            for (int i = 0; i <= value.Length - 1; i++)
            {
                if (Char.IsUpper(value, i))
                    result += " ";

                result += value[i];
            }
            return result;
        }
        #endregion
    }
    #endregion

    #region ListItemCollection

    /// <summary>
    /// Represents a collection of directory list items.
    /// </summary>
    public class DirectoryListItems : IEnumerable<DirectoryListItem>
    {
        /// <summary>
        /// The list is replaced as a whole on each Refresh. Construction already queries the device
        /// once.
        /// </summary>
        private DirectoryListItemsRefresh listRefresh;
        private List<DirectoryListItem> list;
        private int requiresArchiving;

        internal DirectoryListItems(DirectoryListItemsRefresh refresh)
        {
            listRefresh = refresh;
            Refresh();
        }

        internal void Add(DirectoryListItem item)
        {
            list.Add(item);
        }

        /// <summary>
        /// Query Directory List again
        /// </summary>
        public void Refresh()
        {
            // One query returns both the items and the number of blocks needing archiving.
            list = listRefresh(out requiresArchiving);
        }

        #region IEnumerable<DirectoryListItem> Members

        /// <summary>
        /// Returns an enumerator to iterate through the DirectoryList
        /// </summary>
        public IEnumerator<DirectoryListItem> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion

        public bool IsArchiveRequired
        {
            get { return requiresArchiving > 0; }
        }

        /// <summary>
        /// If the requested data is not in the memory, it may be automatically written to the archive (this depends on the device settings). The number of blocks written is reported here
        /// </summary>
        public int RequiresArchiving
        {
            get { return requiresArchiving; }
        }

        public DirectoryListItem this[int index]
        {
            get { return list[index]; }
        }
    }

    #endregion
}
