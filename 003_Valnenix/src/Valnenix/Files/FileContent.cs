namespace Valnenix.Files
{
    /// <summary>
    /// Represents a file on a smart card format tachograph card
    /// </summary>
    internal class FileContent
    {
        /// <summary>
        /// Gets the tachograph card file Identification
        /// </summary>
        public string fileID { get; private set; }

        /// <summary>
        /// Gets the tachograph card file name, used for EF Application
        /// </summary>
        public string fileName { get; private set; }

        /// <summary>
        /// Gets the tachograph file occurence, used to identify one file 
        /// type from another when the file ids are duplicated.
        /// </summary>
        public int fileOccurrence { get; private set; }

        /// <summary>
        /// Gets the length of the file in its raw form
        /// </summary>
        public int fileLength { get; private set; }

        /// <summary>
        /// Gets the number of records the file has
        /// </summary>
        public int noOfRecords { get; private set; }

        /// <summary>
        /// Gets or sets the contents of the file as a byte array
        /// </summary>
        public byte[] contents { get; internal set; }

        /// <summary>
        /// Creates a valnenix.files.fileContent object with the given id, occurrence and file length
        /// </summary>
        /// <param name="fileID">the file ID of the file</param>
        /// <param name="fileOccurrence">the occurrence number of the file</param>
        /// <param name="fileLength">the length of the file</param>
        public FileContent(string fileID, int fileOccurrence, int fileLength)
        {
            // fileName stays null here. Concatenating null adds nothing, so the entry's key
            // matches lookups made with an empty file name. noOfRecords defaults to 1.
            this.fileID = fileID; this.fileOccurrence = fileOccurrence; 
            this.fileLength = fileLength;
            this.noOfRecords = 1;
        }

        /// <summary>
        /// Creates a valnenix.files.fileContent object with the given id, file name and file length
        /// </summary>
        /// <param name="fileID">the file ID of the file</param>
        /// <param name="fileName">the file name of the file</param>
        /// <param name="fileLength">the length of the file</param>
        public FileContent(string fileID, string fileName, int fileLength)
            : this(fileID, fileName, 1, 1, fileLength)
        { 
        }

        /// <summary>
        /// Creates a valnenix.files.fileContent object with the given id, file name and file length
        /// </summary>
        /// <param name="fileID">the file ID of the file</param>
        /// <param name="fileName">the file name of the file</param>
        /// <param name="noOfRecords">number of records in the file</param>
        /// <param name="fileLength">the length of the file</param>
        public FileContent(string fileID, string fileName, int noOfRecords, int fileLength)
            : this(fileID, fileName, 1, noOfRecords, fileLength)
        { 
        }

        /// <summary>
        /// Creates a valnenix.files.fileContent object with the given id, file name and file length
        /// </summary>
        /// <param name="fileID">the file ID of the file</param>
        /// <param name="fileName">the file name of the file</param>
        /// <param name="occurrence">the occurrence number of the file</param>
        /// <param name="noOfRecords">number of records in the file</param>
        /// <param name="fileLength">the length of the file</param>
        public FileContent(string fileID, string fileName, int occurrence, int noOfRecords, int fileLength)
        {
            // Both shorter name-based overloads chain here with occurrence 1. Only the
            // ID/occurrence constructor above sets the occurrence from data.
            this.fileID = fileID; this.fileName = fileName; this.fileOccurrence = occurrence; 
            this.noOfRecords = noOfRecords; this.fileLength = fileLength;
        }
    }

}
