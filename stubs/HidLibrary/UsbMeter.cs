// Stand-in for the USB glucose meter behind the HID layer. It answers each report the host writes,
// working from the text file that ONYX_METER_FILE names.
//
// File format: one "key=value" per line, '#' lines are comments.
//   path=...    device path            vendor=1A79   vendor ID in hex
//   A a C D T S U X V M                values the host reads with R|key| and changes with W|key|data|
//   record=...  one meter record per line, sent in file order in a download
//   lostack=n   the meter misses the host's first ACK of record n (from 1) and sends that record again
// Writes replace the key's line and save the file; a key the file lacks is refused (NAK).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace HidLibrary
{
    internal class UsbMeter
    {
        private const byte STX = 0x02, ETX = 0x03, EOT = 0x04, ENQ = 0x05, ACK = 0x06;
        private const byte NAK = 0x15, ETB = 0x17, CAN = 0x18;
        private const int ReportSize = 64, PayloadStart = 5;

        private readonly string _file;
        private readonly Queue<byte[]> _replies = new Queue<byte[]>();
        // Index of the record being sent; -1 outside a download.
        private int _frame = -1;
        // Index of the record already sent again for "lostack".
        private int _resent = -1;
        private bool _commandMode;
        // "R" or "W" once sent in command mode, and for a write the key awaiting its data.
        private string _action;
        private string _key;

        public UsbMeter(string file)
        {
            _file = file;
        }

        public bool Present
        {
            get { return File.Exists(_file); }
        }

        public void Reset()
        {
            _replies.Clear();
            _frame = -1;
            _resent = -1;
            _commandMode = false;
            _action = null;
            _key = null;
        }

        public byte[] NextReply()
        {
            return _replies.Count > 0 ? _replies.Dequeue() : null;
        }

        public string Value(string key)
        {
            var line = File.ReadAllLines(_file).First(l => l.StartsWith(key + "=", StringComparison.Ordinal));
            return line.Substring(key.Length + 1);
        }

        /// <summary>
        /// Takes one report: byte 4 the payload length, payload from byte 5. A new message drops any
        /// reply the host has not read.
        /// </summary>
        public void Receive(byte[] report)
        {
            _replies.Clear();
            var text = Encoding.ASCII.GetString(report, PayloadStart, report[4]);
            if (report[4] == 1 && text[0] < ' ')
                Control((byte)text[0]);
            else if (_commandMode)
                Command(text.TrimEnd('|'));
        }

        private void Control(byte value)
        {
            switch (value)
            {
                case NAK:
                    if (_frame >= 0)
                        SendFrame();
                    else
                        Reply(EOT);
                    break;
                case ENQ:
                    _commandMode = true;
                    _action = null;
                    Reply(ACK);
                    break;
                case ACK:
                    if (!_commandMode)
                    {
                        if (_frame >= 0 && _resent != _frame && File.ReadAllLines(_file).Contains("lostack=" + (_frame + 1)))
                            _resent = _frame;
                        else
                            _frame++;
                        SendFrame();
                    }
                    break;
                case CAN:
                    _commandMode = false;
                    _frame = -1;
                    break;
            }
        }

        private void Command(string text)
        {
            if (_action == null)
            {
                _action = text;
                Reply(ACK);
            }
            else if (_action == "R")
            {
                _action = null;
                Reply(Encoding.ASCII.GetBytes("D|" + Value(text) + "|\r\n" + (char)ACK));
            }
            else if (_key == null)
            {
                _key = text;
                Reply(ACK);
            }
            else
            {
                var lines = File.ReadAllLines(_file);
                var i = Array.FindIndex(lines, l => l.StartsWith(_key + "=", StringComparison.Ordinal));
                if (i >= 0)
                {
                    lines[i] = _key + "=" + text;
                    File.WriteAllLines(_file, lines);
                }
                _action = null;
                _key = null;
                Reply(i >= 0 ? ACK : NAK);
            }
        }

        /// <summary>
        /// Record _frame as STX, frame number (1..7, 0, 1, ...), text and CR, ETB (ETX for the last
        /// record), the sum of number to terminator mod 256 as two hex digits, CR LF; in as many
        /// reports as it needs. Past the last record the meter answers EOT and the download ends.
        /// </summary>
        private void SendFrame()
        {
            var records = File.ReadAllLines(_file).Where(l => l.StartsWith("record=", StringComparison.Ordinal)).Select(l => l.Substring(7)).ToList();
            if (_frame >= records.Count)
            {
                _frame = -1;
                Reply(EOT);
                return;
            }

            var body = Encoding.ASCII.GetBytes((_frame + 1) % 8 + records[_frame] + "\r").ToList();
            body.Add(_frame == records.Count - 1 ? ETX : ETB);
            var frame = new List<byte> { STX };
            frame.AddRange(body);
            frame.AddRange(Encoding.ASCII.GetBytes((body.Sum(b => b) % 256).ToString("X2") + "\r\n"));

            for (int i = 0; i < frame.Count; i += ReportSize - PayloadStart)
                Reply(frame.Skip(i).Take(ReportSize - PayloadStart).ToArray());
        }

        private void Reply(params byte[] payload)
        {
            var report = new byte[ReportSize];
            report[4] = (byte)payload.Length;
            payload.CopyTo(report, PayloadStart);
            _replies.Enqueue(report);
        }
    }
}
