/*
 * Event data naming the single device that a found-devices update is about.
 */
using System;
using TelvoNix.Fenlerio.ContourWirelessDriver.Interfaces;

namespace TelvoNix.Fenlerio.ContourWirelessDriver.Entities
{
    public class DevicesUpdatedEventArgs : EventArgs
    {
        public IBleDevice Device { get; set; }
    }
}
