/*
 * Result of parsing one framed record: frame number, payload bytes and text, the two received
 * check characters, the computed sum, whether they matched, and whether ETX rather than ETB ended
 * it.
 */
using System.Collections.Generic;

namespace ContourDriver.Onyx.Frames
{
    public class OnyxFrame
    {
        public string FrameText { get; set; }

        public string DataText { get; set; }

        public List<byte> Data { get; set; }

        public int Fn { get; set; }

        public byte C1 { get; set; }

        public byte C2 { get; set; }

        public byte ComputedCheck { get; set; }

        public bool CheckSumValid { get; set; }

        public bool EndFrame { get; set; }

        public OnyxFrame()
        {
            Data = new List<byte>();
        }
    }
}
