/*
 * Internal callback taking a registration string and its last-download TimeReal value.
 */
using Valnenix.System;
namespace Valnenix.digiDevice
{
    internal delegate void LastDownloadItemsAdd(string registration, TimeReal lastDownload);
}
