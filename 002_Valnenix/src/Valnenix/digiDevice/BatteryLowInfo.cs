/*
 * Holds an incident counter that starts at zero and the local time at which this record was
 * created.
 */
using System;

namespace Valnenix.digiDevice
{
    internal class BatteryLowInfo
    {
        public BatteryLowInfo()
        {
            IncidentCount = 0;
            FirstEvent = DateTime.Now;
        }
        public int IncidentCount { get; set; }
        public DateTime FirstEvent { get; set; }
    }
}
