namespace Valnenix.digiDevice
{
    /// <summary>
    /// Values come from declaration order, AutoArchive 0 through VUDownloadVULast 13; inserting a
    /// member shifts every later value.
    /// </summary>
    public enum Feature
    {
        // Auto-Archive
        AutoArchive,
        // Auto-Delete Mode
        AutoDeleteMode,
        // CurrentStatus
        CurrentStatus,
        // Download Speed
        DownloadSpeed,
        // Firmware upgradeable
        FirmwareUpgradeable,
        // Is Multilingual
        IsMultilingual,
        // Modem
        Modem,
        // Power Save
        PowerSave,
        // Printer
        Printer,
        // Tech Download Include Activity
        TechnicalDownloadIncludeActivity,
        // VU Download Log
        VUDownloadLog,
        // VU Download a Date Range
        VUDownloadDateRange,
        // VU Download Since Last
        VUDownloadSinceLast,
        // VU Download VU Last
        VUDownloadVULast
    }
}
