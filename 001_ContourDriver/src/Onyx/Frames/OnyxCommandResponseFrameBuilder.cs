using System;
using System.Text;

namespace ContourDriver.Onyx.Frames
{
    /// <summary>
    /// Rebuilds a command reply byte by byte: data until CR, then LF, then ACK, then DONE. NewFrame
    /// must be called before each reply.
    /// </summary>
    public class OnyxCommandResponseFrameBuilder : IOnyxFrameBuilder<OnyxCommandResponseFrame>
    {
        public OnyxCommandResponseFrame _currentFrame { get; set; }
        public OnyxFrameStates _currentState { get; set; }
        public void NewFrame()
        {
            _currentState = OnyxFrameStates.DATA;
            _currentFrame = new OnyxCommandResponseFrame();
        }

        public OnyxCommandResponseFrame GetFrame()
        {
            return _currentFrame;
        }

        public OnyxFrameStates GetCurrentState()
        {
            return _currentState;
        }

        /// <summary>
        /// A reply may span several reports. State carries over between calls, so bytes continue
        /// where the previous report stopped.
        /// </summary>
        public void ProcessDataReport(OnyxBayerMeterReport reportObj)
        {
            var data = reportObj.Data;
            for (int i = 0; i < data.Length; i++)
            {
                if (_currentState == OnyxFrameStates.DATA)
                {
                    // CR ends the data. The data text is copied into FrameText here, so FrameText
                    // holds the data only once the CR arrives.
                    if (data[i] == '\r')
                    {
                        _currentFrame.FrameText += _currentFrame.DataText;
                        _currentFrame.FrameText += ASCIIChar.GetAsciiRepresentation(data[i]);
                        _currentState = OnyxFrameStates.LF;
                        continue;
                    }

                    _currentFrame.Data.Add(data[i]);
                    _currentFrame.DataText += Encoding.ASCII.GetString(new[] { data[i] });
                    continue;
                }


                // After CR, only LF is accepted; any other byte throws.
                if (_currentState == OnyxFrameStates.LF)
                {
                    if (data[i] != '\n')
                    { 
                        throw new Exception("LF was expected");
                    }

                    _currentFrame.FrameText += ASCIIChar.GetAsciiRepresentation(data[i]);
                    _currentState = OnyxFrameStates.CR;
                    continue;
                }

                if (_currentState == OnyxFrameStates.CR )
                { 
                    // The reply must end with ACK (byte 6); anything else throws.
                    if (data[i] != 6)
                    {
                        throw new Exception("ACK was expected");
                    }

                    _currentFrame.FrameText += ASCIIChar.GetAsciiRepresentation(data[i]);
                    _currentState = OnyxFrameStates.DONE;
                    continue;
                }

                // Reached when a byte arrives after DONE, so a report with bytes past the ACK
                // throws.
                throw new Exception("Unknown state");
            }
        }
    }
}
