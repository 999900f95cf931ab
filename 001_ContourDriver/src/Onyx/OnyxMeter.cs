/*
 * Talks to a USB HID meter through one shared instance, opening the first device that
 * HidDevices.Enumerate returns for the given id. Each exchange writes one output report (checksum
 * in byte 1, payload length in byte 4, payload from byte 5) and usually reads one reply whose byte
 * 5 holds the answer. ReadAll downloads stored records lazily: it opens with ACK/NAK handshakes,
 * then ProcessDownloadDataReport assembles replies into numbered frames with the shared builder
 * and rejects, re-acknowledges or stores each frame until an end frame arrives. Configuration
 * calls enter command mode (NAK answered by EOT, then ENQ answered by ACK), issue read or write
 * commands through ExecuteCommand, and leave with CAN. Insert and remove notifications switch the
 * current device by path and raise IsConnectedChanged.
 */
using ContourDriver.Entities;
using ContourDriver.Onyx.Frames;
using HidLibrary;
using log4net;
using Almevo.DiabetesCare.Commons.DeviceDriver.Bayer;
using Almevo.DiabetesCare.Commons.DeviceDriver.Bayer.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ContourDriver.Enums;
using System.Linq;
using System.Text;
using System.Threading;

namespace ContourDriver.Onyx
{
    public class OnyxMeter : IDeviceDataFeed, IConfigureDeviceOptions
    {
        /// <summary>
        /// ASCII control characters sent as single-byte payloads; replies are judged by comparing
        /// the reply's byte 5 with these values.
        /// </summary>
        private const byte STX = 0x02;
        private const byte EOT = 0x04;
        private const byte ENQ = 0x05;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte CAN = 0x18;

        /// <summary>
        /// Instance of ILog used by the current type
        /// </summary>
        private ILog _log = LogManager.GetLogger(typeof(OnyxMeter));

        /// <summary>
        /// Every opened device keyed by its device path, so an insert notification can make that
        /// device current again.
        /// </summary>
        private Dictionary<string, HidDevice> _devices;

        /// <summary>
        /// Frame assembler shared by a whole download; NewFrame must be called before each new
        /// frame, because a finished or broken frame stays in the builder until then.
        /// </summary>
        OnyxFrameBuilder _builder;

        /// <summary>
        /// Number of the last accepted frame, in the range 0 to 7; reset to 0 by ReadAll, so the
        /// first frame accepted must be number 1.
        /// </summary>
        int _lastFrameId = 0;

        /// <summary>
        /// Accepted frames in arrival order, recreated by each ReadAll; ReadAll yields them by
        /// index.
        /// </summary>
        List<OnyxFrame> _frames;

        /// <summary>
        /// Count of builder exceptions during one download; reaching 20 aborts the download with an
        /// exception.
        /// </summary>
        int _errors = 0;

        private static OnyxMeter _instance;

        /// <summary>
        /// Created lazily on first access; the constructor is private, so this is the only way to
        /// get an instance.
        /// </summary>
        public static OnyxMeter Instance
        {
            get {
                if(_instance == null)
                {
                    _instance = new OnyxMeter();
                }
                return _instance;
            }
        }

        OnyxMeter()
        {
            _builder = new OnyxFrameBuilder();
            _devices = new Dictionary<string, HidDevice>();
        }

        /// <summary>
        /// Device that every transmit and read goes through; it stays null until
        /// EstablishConnection finds a device.
        /// </summary>
        HidDevice _currentDevice;

        public bool IsConnected
        {
            get
            {
                if (_currentDevice == null)
                    return false;
                else
                    return _currentDevice.IsConnected;
            }
        }

        public string CurrentDeviceUsbPath
        {
            get
            {
                if (_currentDevice != null && _currentDevice.IsConnected)
                    return _currentDevice.DevicePath;
                else return null;
            }
        }

        public event EventHandler<EventArgs> IsConnectedChanged;

        /// <summary>
        /// Opens the first enumerated device exclusively and registers it when there is no current
        /// device or it is disconnected; otherwise closes and reopens the current one. The result
        /// is true on every path, including when no device was found, in which case _currentDevice
        /// stays as it was.
        /// </summary>
        public bool EstablishConnection()
        {
            _log.Debug("Opening HID device in NonOverlapped ShareRead mode");
            if(_currentDevice == null || !_currentDevice.IsConnected)
            {
                var connectedDevices = HidDevices.Enumerate(0x1A79);

                var device = connectedDevices.FirstOrDefault();
                if (device != null)
                {
                    device.OpenDevice(HidLibrary.DeviceMode.NonOverlapped, HidLibrary.DeviceMode.NonOverlapped, ShareMode.Exclusive);
                    
                    // The lambda captures the device, so the handler receives that device's path
                    // when the insert event fires.
                    device.Inserted += () => device_Inserted(device.DevicePath);
                    device.Removed += device_Removed;
                    
                    device.MonitorDeviceEvents = true;

                    // Dictionary.Add throws ArgumentException when this path is already a key.
                    _devices.Add(device.DevicePath, device);
                    _currentDevice = device;
                }
            }
            else
            {
                _currentDevice.CloseDevice();

                _currentDevice.OpenDevice(HidLibrary.DeviceMode.NonOverlapped, HidLibrary.DeviceMode.NonOverlapped, ShareMode.Exclusive);
            }

            return true;
        }

        OnyxFrame frame = null;

        /// <summary>
        /// Turns one reply into frame progress and recurses until it can decide. An incomplete
        /// frame reads another report; a builder exception or a bad or unexpected frame sends NAK
        /// and parses the reply; a duplicate sends ACK and parses the reply. It returns only after
        /// storing exactly one new frame: false for an ordinary frame and true for the end frame,
        /// which keeps ReadAll's frame index in step with _frames. Every retry adds a stack level.
        /// </summary>
        private bool ProcessDownloadDataReport(byte[] report)
        {
            var reportAsObj = ConvertReportToObjectRaw(report);
            try
            {
                _builder.ProcessDataReport(reportAsObj);
            }
            catch(Exception e)
            {
                // Only builder exceptions are counted here; NAKs for bad checksums or wrong frame
                // numbers do not increase the count.
                _errors++;
                if (_errors == 20)
                {
                    throw new Exception("Packages broken");
                }
                Console.WriteLine(e.ToString());
                // Discards the broken frame and sends NAK; the reply to the NAK is parsed as the
                // start of the resent frame.
                _builder.NewFrame();
                var bytes = TransmitByte(NAK);
                return ProcessDownloadDataReport(bytes);
            }

            if(_builder.GetCurrentState() == OnyxFrameStates.DONE)
            {
                var frame = _builder.GetFrame();

                // Frame numbers run from 0 to 7, so after frame 7 the expected number is 0 again;
                // for example _lastFrameId 7 gives nextFrame 0, and only Fn 7 then counts as a
                // duplicate, because Fn < 0 never holds.
                int nextFrame = _lastFrameId + 1;
                if(nextFrame == 8)
                    nextFrame = 0;

                // A valid frame numbered below the expected one, or the last one stored when the
                // numbers have wrapped, was already stored; acknowledge it so the meter moves on.
                if ((frame.CheckSumValid && (frame.Fn < nextFrame || frame.Fn == _lastFrameId)))
                {
                    _builder.NewFrame();
                    System.Threading.Thread.Sleep(20);
                    var bytes = TransmitByte(ACK);
                    return ProcessDownloadDataReport(bytes);
                }
                else if((frame.CheckSumValid && frame.Fn == nextFrame))
                {
                    // Accepting the frame advances the expected number and makes it available to
                    // ReadAll through _frames.
                    _lastFrameId = frame.Fn;
                    _frames.Add(frame);
                    Console.WriteLine(frame.DataText);
                    if (!frame.EndFrame)
                    {
                        // False tells ReadAll to yield this frame and send ACK to request the next
                        // one.
                        return false;
                    }
                    else
                    {
                        // After the end frame the meter is sent CAN without waiting for a reply.
                        TransmitByte(CAN, false);
                        return true;
                    }
                }
                else
                {
                    // Reached when the checksum fails or the number is ahead of the expected one;
                    // NAK asks the meter to send the frame again.
                    _builder.NewFrame();

                    var bytes = TransmitByte(NAK);
                    return ProcessDownloadDataReport(bytes);
                }
            }
            else
            {
                // The frame is not complete yet, so the next input report is read and fed to the
                // builder.
                var dataRead = _currentDevice.Read();

                return ProcessDownloadDataReport(dataRead.Data);
            }
        }

        private void device_Removed()
        {
            Console.WriteLine("Removed");
            if (IsConnectedChanged != null)
                IsConnectedChanged(this, new EventArgs());
        }

        /// <summary>
        /// Makes the device stored under this path current again, then notifies listeners whether
        /// or not the path was known.
        /// </summary>
        private void device_Inserted(string path)
        {
            Console.WriteLine("Inserted: " + path);

            if (_devices.ContainsKey(path))
            {
                _currentDevice = _devices[path];

                Console.WriteLine("Current device switched to: " + _currentDevice.DevicePath);
            }

            if (IsConnectedChanged != null)
                IsConnectedChanged(this, new EventArgs());
        }

        /// <summary>
        /// Closes and reopens the current device with the same exclusive, non-overlapped settings
        /// EstablishConnection uses; it needs a current device.
        /// </summary>
        public void ResetDevice()
        {
            _currentDevice.CloseDevice();

            _currentDevice.OpenDevice(HidLibrary.DeviceMode.NonOverlapped, HidLibrary.DeviceMode.NonOverlapped, ShareMode.Exclusive);
        }
        
        /// <summary>
        /// Read the data from the on board memory.
        /// Data is dowloaded via one or more packages.
        /// All raw packages are converted to frames.
        /// </summary>

        public IEnumerable<string> ReadAll()
        {
            // Iterator method, so nothing is sent until enumeration starts, and the timing is
            // logged only if the caller enumerates to the end. It yields each frame's DataText as
            // soon as the next ACK is due.
            var stopw = Stopwatch.StartNew();

            _frames = new List<OnyxFrame>();

            _builder.NewFrame();

            _errors = 0;
            
            _lastFrameId = 0;

            // When ACK gets EOT (idle) back, seven NAKs are sent; if the last reply is still not
            // STX, one more ACK is sent, and whatever comes back starts the first frame.
            byte[] data = TransmitByte(ACK);

            if (data[5] == EOT)
            {
                for (int i = 0; i < 7; i++)
                    data = TransmitByte(NAK);

                if (data[5] != STX)
                    data = TransmitByte(ACK);
            }
            
            bool result = ProcessDownloadDataReport(data);

            int frameIndex = 0;
            // Each false result means one more frame was stored, so frameIndex always points at
            // the newest frame not yet yielded.
            while (!result)
            {
                yield return _frames[frameIndex].DataText;
                frameIndex++;
                _builder.NewFrame();
                byte[] bytes = TransmitByte(ACK);
                result = ProcessDownloadDataReport(bytes);
            }

            // The end frame, stored when result became true, is yielded last.
            yield return _frames[frameIndex].DataText;

            stopw.Stop();

            _log.Debug("Read all in: " + stopw.Elapsed.ToString());
        }

        public void Terminate()
        {
            ResetDevice();
        }

        /// <summary>
        /// True only when NAK is answered with EOT and then ENQ is answered with ACK; a failed read
        /// returns null here and indexing it throws.
        /// </summary>
        public bool EnterCommandMode()
        {
            bool result = false;

            var data = TransmitByte(NAK);

            if (data[5] == EOT)
            {
                var data2 = TransmitByte(ENQ);

                if (data2[5] == ACK)
                {
                    result = true;
                }
            }

            return result;
        }

        public void ExitCommandMode()
        {
            // CAN is sent without reading a reply, which leaves command mode.
            TransmitByte(CAN, false);
        }

        /// <summary>
        /// Connects, enters command mode, reads ten keys and converts them into a DeviceConfig;
        /// returns null when command mode cannot be entered. Command mode is left in the finally
        /// block even if parsing throws.
        /// </summary>
        public DeviceConfig ReadDeviceConfig()
        {
            EstablishConnection();
            bool inCommandMode = EnterCommandMode();

            if (inCommandMode)
            {
                try
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    string mode = ReadConfigValue("A", string.Empty);
                    string light = ReadConfigValue("a", string.Empty);
                    // The "C" value is a decimal number written out as at least three binary
                    // digits; for example "2" becomes "010".
                    string prefs = Convert.ToString(int.Parse(ReadConfigValue("C", string.Empty)), 2).PadLeft(3, '0');
                    string date = ReadConfigValue("D", string.Empty);
                    string time = ReadConfigValue("T", string.Empty);
                    // The first character of the reply is dropped before the serial is stored.
                    string serial = ReadConfigValue("S", string.Empty).Substring(1);
                    string unitsMode = ReadConfigValue("U", string.Empty);
                    string normsValues = ReadConfigValue("X", string.Empty);
                    string limits = ReadConfigValue("V", string.Empty);
                    string resultsCount = ReadConfigValue("M", string.Empty);
                    sw.Stop();
                    Console.WriteLine(string.Format("Reading Config took: {0}", sw.Elapsed.TotalMilliseconds));

                    string mergedDateTime = string.Format("{0} {1}", date, time);
                    // "D" is read as yyMMdd and "T" as HHmm, joined with a space; any other shape
                    // makes ParseExact throw.
                    DateTime dateTime = DateTime.ParseExact(mergedDateTime, "yyMMdd HHmm",
                                                            System.Globalization.CultureInfo.InvariantCulture);

                    var config = new DeviceConfig();
                    config.LightOn = light.Equals("1");
                    // Index 2 is the lowest bit and index 1 the middle bit; with "010", sound is
                    // off and 24-hour time is on. Values of 8 or more give four or more digits,
                    // which shifts what these indexes read.
                    config.SoundOn = prefs.Substring(2, 1).Equals("1");
                    config.TwentyFourHourTime = (prefs.Substring(1, 1)).Equals("1");
                    config.UsbDevicePath = _currentDevice.DevicePath;

                    _log.Debug("Discovered device with serial: " + serial);

                    if (serial.StartsWith("7803H"))
                    {
                        config.Prefix = "7803H";
                    }
                    else if (serial.StartsWith("7804H"))
                    {
                        config.Prefix = "7804H";
                    }
                    else
                    {
                        // For other serials the prefix is the text before the first '-'; with no
                        // '-', IndexOf gives -1 and Substring throws ArgumentOutOfRangeException.
                        config.Prefix = serial.Substring(0, serial.IndexOf("-"));
                    }
                    config.Serial = serial;
                    config.DateTime = dateTime;
                    config.ResultsCount = int.Parse(resultsCount);
                    config.Mode = mode.Equals("0") ? ContourDriver.Enums.DeviceMode.OperatingMode : ContourDriver.Enums.DeviceMode.DiagnosticsMode;
                    config.UnitsMode = unitsMode.Equals("0") ? UnitsMode.MgDl : UnitsMode.MmolL;
                    // ReadConfigValue passes a null command result through, so the norm fields are
                    // left unset in that case.
                    if (normsValues != null)
                    {
                        if (config.UnitsMode == UnitsMode.MgDl)
                        {
                            // "V" holds a two-digit minimum followed by a three-digit maximum.
                            config.NormMinLimit = int.Parse(limits.Substring(0, 2));
                            config.NormMaxLimit = int.Parse(limits.Substring(2, 3));

                            // "X" is four three-digit groups: group 1 fills LowNorm and
                            // PostMealLowNorm, group 2 PreMealLowNorm, group 3 PostMealHighNorm
                            // and HighNorm, group 4 PreMealHighNorm.
                            config.LowNorm = int.Parse(normsValues.Substring(0, 3));
                            config.PostMealLowNorm = int.Parse(normsValues.Substring(0, 3));
                            config.PreMealLowNorm = int.Parse(normsValues.Substring(3, 3));
                            config.PostMealHighNorm = int.Parse(normsValues.Substring(6, 3));
                            config.HighNorm = int.Parse(normsValues.Substring(6, 3));
                            config.PreMealHighNorm = int.Parse(normsValues.Substring(9, 3));
                        }
                        else
                        {
                            // In the other units mode each value is read as tenths, divided by 10
                            // and by 0.0555, then truncated; "070" gives 7.0 / 0.0555 ≈ 126.1,
                            // stored as 126, the same scale the MgDl branch stores.
                            config.NormMinLimit = (int)((decimal)int.Parse(limits.Substring(0, 2)) / 10 / 0.0555m);
                            config.NormMaxLimit = (int)((decimal)int.Parse(limits.Substring(2, 3)) / 10 / 0.0555m);

                            config.LowNorm = (int)((decimal)int.Parse(normsValues.Substring(0, 3)) / 10 / 0.0555m);
                            config.PostMealLowNorm = (int)((decimal)int.Parse(normsValues.Substring(0, 3)) / 10 / 0.0555m);
                            config.PreMealLowNorm = (int)((decimal)int.Parse(normsValues.Substring(3, 3)) / 10 / 0.0555m);
                            config.PostMealHighNorm = (int)((decimal)int.Parse(normsValues.Substring(6, 3)) / 10 / 0.0555m);
                            config.HighNorm = (int)((decimal)int.Parse(normsValues.Substring(6, 3)) / 10 / 0.0555m);
                            config.PreMealHighNorm = (int)((decimal)int.Parse(normsValues.Substring(9, 3)) / 10 / 0.0555m);
                        }
                    }

                    return config;
                }
                finally
                {
                    ExitCommandMode();    
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the date ("D", yyMMdd) and then the time ("T", HHmm) in command mode; throws when
        /// command mode cannot be entered or when either write fails.
        /// </summary>
        public void SetTimeAndDate(DateTime dateTime)
        {
            EstablishConnection();
            bool inCommandMode = EnterCommandMode();
            if (!inCommandMode)
                throw new Exception("Cannot Enter command mode");
            string resultD = ExecuteCommand("W", "D", dateTime.ToString("yyMMdd"));
            // The time is written only after the date write succeeded, so a null resultT covers
            // failure of either step.
            string resultT = resultD != null ? ExecuteCommand("W", "T", dateTime.ToString("HHmm")) : null;

            ExitCommandMode();
            if (resultT == null)
                throw new Exception("Date and time not set");
        }

        /// <summary>
        /// Writes the four norms as one "X" value in the order low, pre-meal low, high, pre-meal
        /// high, which is the group order ReadDeviceConfig reads back.
        /// </summary>
        public void SetNorms(int lowNorm, int highNorm, int preMealLowNorm, int preMealHighNorm, UnitsMode units)
        {
            EstablishConnection();
            bool inCommandMode = EnterCommandMode();

            if (inCommandMode)
            {
                string result;
                switch (units)
                {
                    case UnitsMode.MgDl:
                        result = ExecuteCommand("W", "X", string.Format("{0}{1}{2}{3}", lowNorm.ToString("D3"), preMealLowNorm.ToString("D3"), highNorm.ToString("D3"), preMealHighNorm.ToString("D3")));
                        break;
                    case UnitsMode.MmolL:

                        // Inputs are given on the mg/dL scale and stored as tenths with
                        // truncation; 126 gives 126 × 0.0555 × 10 = 69.93, written as "069", which
                        // ReadDeviceConfig reads back as 124.
                        lowNorm = (int)(lowNorm * 0.0555m * 10);
                        highNorm = (int)(highNorm * 0.0555m * 10);
                        preMealLowNorm = (int)(preMealLowNorm * 0.0555m * 10);
                        preMealHighNorm = (int)(preMealHighNorm * 0.0555m * 10);

                        result = ExecuteCommand("W", "X", string.Format("{0}{1}{2}{3}", lowNorm.ToString("D3"), preMealLowNorm.ToString("D3"), highNorm.ToString("D3"), preMealHighNorm.ToString("D3")));
                        break;
                    default:
                        throw new Exception("Units mode not supported.");
                }


                ExitCommandMode();
                if (result == null)
                    throw new Exception("Norms not set");
            }
            else
            {
                throw new Exception("Cannot enter Command mode");
            }
        }

        /// <summary>
        /// Reads one key and strips the framing: every "D|" and then every remaining "|" are
        /// removed, so a reply such as "D|5|" becomes "5". Null or empty results are returned
        /// unchanged.
        /// </summary>
        public string ReadConfigValue(string key, string data)
        {
            var res = ExecuteCommand("R", key, data);
            if (!string.IsNullOrEmpty(res))
                return res.Replace("D|", "").Replace("|", "");
            else return res;
        }

        /// <summary>
        /// Sends "action|", and continues only if the reply is ACK, then sends "key|". With no data
        /// the key's reply is parsed as a command response frame, and its data text is returned.
        /// With data, the key must be ACKed before "data|" is sent. The result is null on any
        /// failure.
        /// </summary>
        public string ExecuteCommand(string action, string key, string data)
        {
            string resultS=null;

            var dataR = TransmitByte(Encoding.ASCII.GetBytes(string.Format("{0}|", action)));

            if (dataR[5] == ACK)
            {
                var commandCodeResponse = TransmitByte(Encoding.ASCII.GetBytes(string.Format("{0}|", key)));

                // The reply to the key is parsed from this single report without checking it for
                // ACK; the frame's data text is the value returned.
                if (string.IsNullOrEmpty(data))
                {
                    OnyxBayerMeterReport report = ConvertReportToObjectRaw(commandCodeResponse);

                    OnyxCommandResponseFrameBuilder builder =
                        new OnyxCommandResponseFrameBuilder();

                    builder.NewFrame();

                    builder.ProcessDataReport(report);

                    OnyxCommandResponseFrame frame = builder.GetFrame();

                    resultS = frame.DataText;
         
                    Console.WriteLine(frame.FrameText);
                }
                else
                {
                    if (commandCodeResponse[5] == ACK)
                    {
                        var dataResult = TransmitByte(Encoding.ASCII.GetBytes(string.Format("{0}|", data)));

                        // Any non-null string marks a successful write; callers only compare the
                        // result with null.
                        if (dataResult[5] == ACK)
                        {
                            //SUCCESS
                            resultS = "test";
                        }
                    }
                }
            }

            return resultS;
        }

        /// <summary>
        /// Sends one byte and waits for the reply.
        /// </summary>
        private byte[] TransmitByte(byte dataToTransmit)
        {
            return TransmitByte(dataToTransmit, true);
        }

        /// <summary>
        /// Builds a six-byte report; byte 0 and bytes 2 and 3 stay zero. Returns the reply data
        /// only when a reply is expected and the read reports Success, otherwise null.
        /// </summary>
        private byte[] TransmitByte(byte dataToTransmit, bool expectResult)
        {
            byte[] dataToSend = new byte[6];
            
            // The checksum makes length plus payload plus checksum equal 0x100; for ACK (0x06) it
            // is 0xF9, the same result as the array overload's formula with one byte.
            dataToSend[1] = (byte) (0xFF - dataToTransmit);
            dataToSend[4] = 0x01;
            dataToSend[5] = dataToTransmit;
            
            _currentDevice.Write(dataToSend, false);

            if (expectResult) 
            {
                var response = _currentDevice.Read();

                if (response.Status == HidDeviceData.ReadStatus.Success)
                { 
                    return (response.Data);
                }
            }

            return null;
        }

        /// <summary>
        /// Sends a multi-byte payload in a 65-byte report and always waits for a reply; it returns
        /// null when the read does not report Success.
        /// </summary>
        private byte[] TransmitByte(byte[] dataToTransmit)
        {
            byte[] dataToSend = new byte[65];

            // Checksum is 0x100 minus the length minus the byte sum, truncated to its low byte;
            // for "R|" (0x52, 0x7C) it is 256 − 2 − 206 = 48, that is 0x30.
            dataToSend[1] = (byte)(0x100 - dataToTransmit.Length - dataToTransmit.Sum(b => b));
            dataToSend[4] = (byte)dataToTransmit.Length;

            // The payload starts at offset 5, so at most 60 bytes fit; longer payloads make
            // Array.Copy throw.
            Array.Copy(dataToTransmit, 0, dataToSend, 5, dataToTransmit.Length);

            _currentDevice.Write(dataToSend, false);

            var response = _currentDevice.Read();

            if (response.Status == HidDeviceData.ReadStatus.Success)
            {
                return (response.Data);
            }

            return null;
        }

        /// <summary>
        /// Splits a reply into report id, checksum, host id, device id and length, and copies
        /// exactly Length payload bytes starting at offset 5; a length running past the end of the
        /// buffer makes Array.Copy throw.
        /// </summary>
        private OnyxBayerMeterReport ConvertReportToObjectRaw(byte[] reportData)
        {
            OnyxBayerMeterReport reportAsHidStruct = default(OnyxBayerMeterReport);

            reportAsHidStruct.ReportId = reportData[0];
            reportAsHidStruct.CheckSum = reportData[1]; 
            reportAsHidStruct.HostId = reportData[2];
            reportAsHidStruct.DeviceId = reportData[3];
            reportAsHidStruct.Length = reportData[4];
            reportAsHidStruct.Data = new byte[reportAsHidStruct.Length];

            Array.Copy(reportData, 5, reportAsHidStruct.Data, 0, reportAsHidStruct.Length);

            return reportAsHidStruct;
        }

        /// <summary>
        /// Toggles one option in command mode and returns true when the write succeeded. Every
        /// exception, including the unsupported-option and command-mode failures, is printed and
        /// turns into false. It does not call EstablishConnection, so a device must already be
        /// open.
        /// </summary>
        public bool SetDeviceOption(DeviceConfigOptions option, bool newState)
        {
            try
            {
                var inCommandMode = EnterCommandMode();
                if (inCommandMode)
                {
                    string result;
                    switch (option)
                    {
                        case DeviceConfigOptions.Light:
                            result = ExecuteCommand("W", "a", newState ? "1" : "0");
                            break;
                        case DeviceConfigOptions.Markers:
                            result = ExecuteCommand("W", "A", newState ? "1" : "0");
                            break;
                        case DeviceConfigOptions.MeterSound:
                            {
                                // Read-modify-write of the option bits, padded to three binary
                                // digits as ReadDeviceConfig reads them.
                                var settingsBits = Convert.ToString(int.Parse(ReadConfigValue("C", string.Empty)), 2).
                                PadLeft(3, '0').ToCharArray();
                                // The sound flag is the lowest of the three bits that
                                // ReadDeviceConfig reads; with "C" = "2", "010" becomes "011" and
                                // "3" is written.
                                settingsBits[2] = (newState ? '1' : '0');
                                result = ExecuteCommand("W", "C", Convert.ToInt32(new string(settingsBits), 2).ToString());
                                break;
                            }
                        case DeviceConfigOptions.TimeFormat:
                            {
                                var settingsBits = Convert.ToString(int.Parse(ReadConfigValue("C", string.Empty)), 2).
                                PadLeft(3, '0').ToCharArray();
                                settingsBits[1] = (newState ? '1' : '0');
                                result = ExecuteCommand("W", "C", Convert.ToInt32(new string(settingsBits), 2).ToString());
                                break;
                            }
                        default:
                            throw new Exception("Option not supported");
                    }
                    ExitCommandMode();
                    return result != null;
                }
                throw new Exception("Cannot Enter command mode");
            }
            catch(Exception e)
            {
                Console.WriteLine(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reports only sound and time format as supported flags, although SetDeviceOption also
        /// handles Light and Markers.
        /// </summary>
        public DeviceConfigOptions GetSupportConfigOptions()
        {
            return DeviceConfigOptions.MeterSound | DeviceConfigOptions.TimeFormat;
        }
    }
}
