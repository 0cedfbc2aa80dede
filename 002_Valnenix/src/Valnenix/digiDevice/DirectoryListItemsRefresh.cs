/*
 * Internal callback returning a DirectoryListItem list plus an integer through requiresArchiving.
 */
using System.Collections.Generic;

namespace Valnenix.digiDevice
{
    internal delegate List<DirectoryListItem> DirectoryListItemsRefresh(out int requiresArchiving);
}
