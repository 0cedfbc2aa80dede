/*
 * Byte-wide flags meant to be combined with |; 0x08 has no name, and DownloadStandard |
 * InstantUpload is 0x14.
 */
using System;

namespace Valnenix.digiDevice
{
    [Flags]
    public enum ExtendedOptions : byte  
    { 
        DownloadTREP06 = 0x01,
        DownloadVDOAdditional = 0x02,
        DownloadStandard = 0x04,
        InstantUpload = 0x10,
        SuppressAnalysis = 0x20                       ,
        RequireConnection = 0x40,
        DisableCompanyCard = 0x80
    }
}
