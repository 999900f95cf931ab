/*
 * Parses one framed message byte by byte: STX, a single-digit frame number, payload up to ETX or
 * ETB, two hex check characters, then CR and LF. ProcessDataReport may be called repeatedly with
 * partial reports, since the state and the running sum persist in fields between calls. NewFrame
 * must be called before each frame, and after DONE any further byte throws. A checksum mismatch
 * does not throw; it only leaves CheckSumValid false.
 */
using System;
using System.Text;

namespace ContourDriver.Onyx.Frames
{
    public class OnyxFrameBuilder : IOnyxFrameBuilder<OnyxFrame>
    {
        private OnyxFrame _currentFrame;
        private OnyxFrameStates _currentState;

        /// <summary>
        /// Running byte sum of the frame number, payload and terminator; byte addition wraps at
        /// 256.
        /// </summary>
        private byte _check;

        public void NewFrame()
        {
            _currentState = OnyxFrameStates.STX;
            _currentFrame = new OnyxFrame();
        }

        public OnyxFrame GetFrame()
        {
            return _currentFrame;
        }

        public OnyxFrameStates GetCurrentState()
        {
            return _currentState;
        }

        public void ProcessDataReport(OnyxBayerMeterReport report)
        {
            for (int i = 0; i < report.Length; i++)
            {
                // Summed before the state checks, so the ETX or ETB byte seen in DATA is included,
                // while STX is excluded because the sum is reset after it.
                if (_currentState == OnyxFrameStates.FN ||
                    _currentState == OnyxFrameStates.DATA) _check += report.Data[i];

                if (_currentState == OnyxFrameStates.STX)
                {
                    if (report.Data[i] == 2)
                    {
                        _currentFrame.FrameText += ASCIIChar.GetAsciiRepresentation(
                                             report.Data[i]);
                        _currentState = OnyxFrameStates.FN;
                        _check = 0;
                    }
                    else
                    {
                        throw new Exception("STX expected");
                    }
                    continue;
                }

                if (_currentState == OnyxFrameStates.FN)
                {
                    // int.Parse throws if this byte is not an ASCII digit.
                    _currentFrame.Fn = int.Parse(Encoding.ASCII.GetString(new[] { report.Data[i] }));
                    _currentState = OnyxFrameStates.DATA;
                    _currentFrame.FrameText += String.Format("<{0}>", _currentFrame.Fn);
                    continue;
                }

                if (_currentState == OnyxFrameStates.DATA)
                {

                    if (report.Data[i] != 0x03 && report.Data[i] != 0x17)
                    {
                        _currentFrame.Data.Add(report.Data[i]);
                        continue;
                    }

                    // DataText drops carriage returns, while FrameText keeps the raw payload.
                    _currentFrame.DataText = Encoding.ASCII.GetString(_currentFrame.Data.ToArray()).Replace("\r", "");
                    _currentFrame.FrameText += Encoding.ASCII.GetString(_currentFrame.Data.ToArray());
                    _currentState = OnyxFrameStates.C1;

                    if (report.Data[i] == 0x03)
                        _currentFrame.EndFrame = true;

                    _currentFrame.FrameText += ASCIIChar.GetAsciiRepresentation(report.Data[i]);
                    // The captured sum already contains the terminator byte.
                    _currentFrame.ComputedCheck = _check;
                    continue;
                }

                if (_currentState == OnyxFrameStates.C1)
                {
                    _currentFrame.C1 = report.Data[i];
                    _currentState = OnyxFrameStates.C2;
                    _currentFrame.FrameText += Encoding.ASCII.GetString(new[] { report.Data[i] });
                    continue;
                }

                if (_currentState == OnyxFrameStates.C2)
                { 
                    _currentFrame.C2 = report.Data[i];
                    _currentState = OnyxFrameStates.CR;
                    _currentFrame.FrameText += Encoding.ASCII.GetString(new[] { report.Data[i] });

                    var check = string.Format("{0}{1}", Encoding.ASCII.GetString(new[] { _currentFrame.C1 }),
                        Encoding.ASCII.GetString(new[] { _currentFrame.C2 }));

                    // Matches only uppercase two-digit hex. Example: frame number '1' (0x31),
                    // payload 'A' (0x41) and ETX (0x03) sum to 0x75, so C1 and C2 must be '7' and
                    // '5'.
                    if (string.Equals(check, string.Format("{0:X2}", _currentFrame.ComputedCheck%256), StringComparison.Ordinal))
                        _currentFrame.CheckSumValid = true;

                    continue;
                }

                if (_currentState == OnyxFrameStates.CR)
                {
                    if (report.Data[i] != '\r') throw new Exception("CR expected");
                    _currentState = OnyxFrameStates.LF;
                    _currentFrame.FrameText += ASCIIChar.GetAsciiRepresentation(report.Data[i]);
                    continue;
                }

                if (_currentState == OnyxFrameStates.LF)
                {
                    if (report.Data[i] != '\n') throw new Exception("LF expected");
                    _currentState = OnyxFrameStates.DONE;
                    _currentFrame.FrameText += ASCIIChar.GetAsciiRepresentation(report.Data[i]);
                    continue;
                }

                if (_currentState == OnyxFrameStates.DONE)
                {
                    // Bytes after LF in the same report throw, so one report cannot carry the
                    // start of the next frame.
                    throw new Exception("Frame processing completed. Start new frame required");
                }

                throw new Exception("Frame state unknown");
            }
        }
    }
}
