namespace Companion
{
    /// <summary>
    /// The background worker's progress state once a card has been read: the status text and the card image to save.
    /// </summary>
    class CardReadState
    {
        public CardReadState(string status, Valnenix.Files.EquipmentType fileType, byte[] fileContents)
        {
            Status = status;
            FileType = fileType;
            FileContents = fileContents;
        }

        public string Status { get; private set; }

        public Valnenix.Files.EquipmentType FileType { get; private set; }

        public byte[] FileContents { get; private set; }
    }
}
