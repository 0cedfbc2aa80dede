namespace Valnenix.digiDevice.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valnenix.digiDevice.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string AcknowledgeTimeout
        {
            get { return ResourceManager.GetString("AcknowledgeTimeout", resourceCulture); }
        }

        internal static string CardGetSignatureError
        {
            get { return ResourceManager.GetString("CardGetSignatureError", resourceCulture); }
        }

        internal static string CardPerformHashError
        {
            get { return ResourceManager.GetString("CardPerformHashError", resourceCulture); }
        }

        internal static string CardReadError
        {
            get { return ResourceManager.GetString("CardReadError", resourceCulture); }
        }

        internal static string CardReading
        {
            get { return ResourceManager.GetString("CardReading", resourceCulture); }
        }

        internal static string CardReadingCard
        {
            get { return ResourceManager.GetString("CardReadingCard", resourceCulture); }
        }

        internal static string CardReadingCardName
        {
            get { return ResourceManager.GetString("CardReadingCardName", resourceCulture); }
        }

        internal static string CardReadNotSupported
        {
            get { return ResourceManager.GetString("CardReadNotSupported", resourceCulture); }
        }

        internal static string CardRemoved
        {
            get { return ResourceManager.GetString("CardRemoved", resourceCulture); }
        }

        internal static string CardSelectError
        {
            get { return ResourceManager.GetString("CardSelectError", resourceCulture); }
        }

        internal static string CardTypeDriverCard
        {
            get { return ResourceManager.GetString("CardTypeDriverCard", resourceCulture); }
        }

        internal static string CardTypeWorkshopCard
        {
            get { return ResourceManager.GetString("CardTypeWorkshopCard", resourceCulture); }
        }

        internal static string CardUpdateBinaryError
        {
            get { return ResourceManager.GetString("CardUpdateBinaryError", resourceCulture); }
        }

        internal static string CardWriteNotSupported
        {
            get { return ResourceManager.GetString("CardWriteNotSupported", resourceCulture); }
        }

        internal static string ChecksumFailure
        {
            get { return ResourceManager.GetString("ChecksumFailure", resourceCulture); }
        }

        internal static string CommandNotRecognised
        {
            get { return ResourceManager.GetString("CommandNotRecognised", resourceCulture); }
        }

        internal static string CommandReplyNotRecognised
        {
            get { return ResourceManager.GetString("CommandReplyNotRecognised", resourceCulture); }
        }

        internal static string ConnectFailure
        {
            get { return ResourceManager.GetString("ConnectFailure", resourceCulture); }
        }

        internal static string ConnectionClosed
        {
            get { return ResourceManager.GetString("ConnectionClosed", resourceCulture); }
        }

        internal static string ErrorMessage
        {
            get { return ResourceManager.GetString("ErrorMessage", resourceCulture); }
        }

        internal static string FileSizeExceeded
        {
            get { return ResourceManager.GetString("FileSizeExceeded", resourceCulture); }
        }

        internal static string FirmwareFileDeviceMismatch
        {
            get { return ResourceManager.GetString("FirmwareFileDeviceMismatch", resourceCulture); }
        }

        internal static string FirmwareFileNotRecognised
        {
            get { return ResourceManager.GetString("FirmwareFileNotRecognised", resourceCulture); }
        }

        internal static string GeneralError
        {
            get { return ResourceManager.GetString("GeneralError", resourceCulture); }
        }

        internal static string MemoryFull
        {
            get { return ResourceManager.GetString("MemoryFull", resourceCulture); }
        }

        internal static string MemoryNearlyFull
        {
            get { return ResourceManager.GetString("MemoryNearlyFull", resourceCulture); }
        }

        internal static string NamingConvention0
        {
            get { return ResourceManager.GetString("NamingConvention0", resourceCulture); }
        }

        internal static string NamingConvention1
        {
            get { return ResourceManager.GetString("NamingConvention1", resourceCulture); }
        }

        internal static string NamingConvention2
        {
            get { return ResourceManager.GetString("NamingConvention2", resourceCulture); }
        }

        internal static string ProtocolMismatch
        {
            get { return ResourceManager.GetString("ProtocolMismatch", resourceCulture); }
        }

        internal static string ReaderNotFound
        {
            get { return ResourceManager.GetString("ReaderNotFound", resourceCulture); }
        }

        internal static string SendFailure
        {
            get { return ResourceManager.GetString("SendFailure", resourceCulture); }
        }

        internal static string TimeZone0
        {
            get { return ResourceManager.GetString("TimeZone0", resourceCulture); }
        }

        internal static string TimeZone1
        {
            get { return ResourceManager.GetString("TimeZone1", resourceCulture); }
        }

        internal static string TimeZone2
        {
            get { return ResourceManager.GetString("TimeZone2", resourceCulture); }
        }

        internal static string TimeZone3
        {
            get { return ResourceManager.GetString("TimeZone3", resourceCulture); }
        }

        internal static string UnresponsiveCard
        {
            get { return ResourceManager.GetString("UnresponsiveCard", resourceCulture); }
        }
    }
}
