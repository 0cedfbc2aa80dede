/*
 * Declares a list type whose entries are DeviceInterfacePath objects, one per device interface.
 */
using System.Collections.Generic;

namespace ObveRix.Utilities
{
    internal sealed class DeviceInterfaceCollection : List<DeviceInterfacePath>
    { }
}
