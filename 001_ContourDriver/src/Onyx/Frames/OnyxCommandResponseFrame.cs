/*
 * Result of parsing a command response: raw payload bytes, their ASCII text, and a readable
 * rendering of the whole frame.
 */
using System.Collections.Generic;

namespace ContourDriver.Onyx.Frames
{
    public class OnyxCommandResponseFrame
    {
        public List<byte> Data { get; set; }
        public string DataText { get; set; }
        public string FrameText { get; set; }

        public OnyxCommandResponseFrame()
        {
            // Data starts as an empty list so the builder can add bytes directly; both strings
            // start null.
            Data = new List<byte>();
        }
    }
}
