/*
 * Parses a command response byte by byte: payload bytes until a carriage return, then a required
 * line feed, then a required byte 6 (ACK). NewFrame must be called first; it starts in DATA, so
 * there is no STX, frame number or checksum stage. Once DONE, any further byte throws.
 */
using System;
using System.Text;

namespace ContourDriver.Onyx.Frames
{
    public class OnyxCommandResponseFrameBuilder : IOnyxFrameBuilder<OnyxCommandResponseFrame>
    {
        public OnyxCommandResponseFrame CurrentFrame { get; set; }
        public OnyxFrameStates CurrentState { get; set; }
        public void NewFrame()
        {
            CurrentState = OnyxFrameStates.DATA;
            CurrentFrame = new OnyxCommandResponseFrame();
        }

        public OnyxCommandResponseFrame GetFrame()
        {
            return CurrentFrame;
        }

        public OnyxFrameStates GetCurrentState()
        {
            return CurrentState;
        }

        public void ProcessDataReport(OnyxBayerMeterReport reportObj)
        {
            var data = reportObj.Data;
            for (int i = 0; i < data.Length; i++)
            {
                if (CurrentState == OnyxFrameStates.DATA)
                {
                    // The carriage return ends the payload; DataText is copied into FrameText only
                    // here, so FrameText stays null until then.
                    if (data[i] == '\r')
                    {
                        CurrentFrame.FrameText += CurrentFrame.DataText;
                        CurrentFrame.FrameText += ASCIIChar.GetAsciiRepresentation(data[i]);
                        CurrentState = OnyxFrameStates.LF;
                        continue;
                    }

                    CurrentFrame.Data.Add(data[i]);
                    // Decoded one byte at a time; under ASCII encoding, bytes above 127 become
                    // '?'.
                    CurrentFrame.DataText += Encoding.ASCII.GetString(new[] { data[i] });
                    continue;
                }


                if (CurrentState == OnyxFrameStates.LF)
                {
                    if (data[i] != '\n')
                    { 
                        throw new Exception("LF was expected");
                    }

                    CurrentFrame.FrameText += ASCIIChar.GetAsciiRepresentation(data[i]);
                    CurrentState = OnyxFrameStates.CR;
                    continue;
                }

                // The CR state here waits for the ACK byte, not a carriage return.
                if (CurrentState == OnyxFrameStates.CR )
                { 
                    if (data[i] != 6)
                    {
                        throw new Exception("ACK was expected");
                    }

                    CurrentFrame.FrameText += ASCIIChar.GetAsciiRepresentation(data[i]);
                    CurrentState = OnyxFrameStates.DONE;
                    continue;
                }

                // Reached in DONE, so bytes after the ACK in the same report throw until NewFrame
                // resets.
                throw new Exception("Unknown state");
            }
        }
    }
}
