using System.IO;
using System.Xml.Serialization;
using ObveRix.Utilities;

namespace Companion
{
    /// <summary>
    /// The settings the user changes, kept in Settings.xml in the application's folder under the common documents
    /// (&lt;common documents&gt;\&lt;company&gt;\&lt;title&gt;), which also holds the downloads and the firmware.
    /// </summary>
    public class ApplicationSettings
    {
        private static readonly object syncRoot = new object();
        private static ApplicationSettings defaultInstance;
        private static string folder;

        /// <summary>
        /// The settings, read from Settings.xml on first use, or the defaults where there is no such file yet.
        /// </summary>
        public static ApplicationSettings Default
        {
            get
            {
                lock (syncRoot)
                {
                    if (defaultInstance == null)
                        defaultInstance = Load();
                    return defaultInstance;
                }
            }
        }

        /// <summary>
        /// The folder card files were last saved to.
        /// </summary>
        public string ArchiveFolder { get; set; }

        /// <summary>
        /// The naming convention last used: 0 European, 1 France, 2 Spain (the save dialog's filter index - 1).
        /// </summary>
        public int NamingConvention { get; set; }

        /// <summary>
        /// The full path of the firmware file last fetched from the update service.
        /// </summary>
        [XmlIgnore]
        public string FirmwareFilename
        {
            get { return Path.Combine(Path.Combine(Folder, "Firmware"), "firmware.bin"); }
        }

        /// <summary>
        /// Writes the settings to Settings.xml.
        /// </summary>
        public static void SaveSettings()
        {
            lock (syncRoot)
            {
                Directory.CreateDirectory(Folder);
                using (FileStream stream = new FileStream(SettingsFilename, FileMode.Create, FileAccess.Write, FileShare.None))
                    new XmlSerializer(typeof(ApplicationSettings)).Serialize(stream, Default);
            }
        }

        private static ApplicationSettings Load()
        {
            if (File.Exists(SettingsFilename))
            {
                using (FileStream stream = new FileStream(SettingsFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    return (ApplicationSettings)new XmlSerializer(typeof(ApplicationSettings)).Deserialize(stream);
            }

            ApplicationSettings settings = new ApplicationSettings();
            settings.ArchiveFolder = Path.Combine(Folder, "Downloads");
            settings.NamingConvention = 0;
            Directory.CreateDirectory(settings.ArchiveFolder);
            return settings;
        }

        private static string Folder
        {
            get
            {
                if (folder == null)
                    folder = Path.Combine(Path.Combine(EnvironmentHelper.GetFolderPath(CSIDL.CSIDL_COMMON_DOCUMENTS), ApplicationInfo.CompanyName), ApplicationInfo.Title);
                return folder;
            }
        }

        private static string SettingsFilename
        {
            get { return Path.Combine(Folder, "Settings.xml"); }
        }
    }
}
