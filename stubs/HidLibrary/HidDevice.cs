// Stand-in for HidLibrary's HidDevice: passes reports to and from the UsbMeter stand-in and, while
// MonitorDeviceEvents is on, reports the meter file going away (Removed) and coming back (Inserted).
using System;
using System.Threading;

namespace HidLibrary
{
    public class HidDevice
    {
        private readonly UsbMeter _meter;
        private Timer _monitor;
        private bool _present = true;

        internal HidDevice(string devicePath, UsbMeter meter)
        {
            DevicePath = devicePath;
            _meter = meter;
        }

        public event Action Inserted;
        public event Action Removed;

        public string DevicePath { get; private set; }

        public bool IsConnected
        {
            get { return _meter.Present; }
        }

        public bool MonitorDeviceEvents
        {
            get { return _monitor != null; }
            set
            {
                if (value && _monitor == null)
                    _monitor = new Timer(CheckPresence, null, 100, 100);
                if (!value && _monitor != null)
                {
                    _monitor.Dispose();
                    _monitor = null;
                }
            }
        }

        /// <summary>
        /// The meter starts a new session: no download, not in command mode.
        /// </summary>
        public void OpenDevice(DeviceMode readMode, DeviceMode writeMode, ShareMode shareMode)
        {
            _meter.Reset();
        }

        /// <summary>
        /// Replies not yet read are dropped.
        /// </summary>
        public void CloseDevice()
        {
            _meter.Reset();
        }

        /// <summary>
        /// The stand-in answers at once, so overlapped changes nothing.
        /// </summary>
        public void Write(byte[] data, bool overlapped)
        {
            _meter.Receive(data);
        }

        public HidDeviceData Read()
        {
            var report = _meter.NextReply();
            if (report == null)
                return new HidDeviceData(new byte[0], HidDeviceData.ReadStatus.NoDataRead);
            return new HidDeviceData(report, HidDeviceData.ReadStatus.Success);
        }

        // Checks may overlap on the thread pool; the lock makes each change fire once.
        private void CheckPresence(object state)
        {
            Action handler;
            lock (_meter)
            {
                if (_meter.Present == _present)
                    return;
                _present = !_present;
                handler = _present ? Inserted : Removed;
            }
            if (handler != null)
                handler();
        }
    }
}
