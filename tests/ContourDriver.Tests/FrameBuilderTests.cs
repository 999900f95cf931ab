/*
 * Feeds raw bytes to the Onyx frame builders as one data report and checks either the parsed frame
 * or the exception at an unexpected byte.
 */
using System;
using System.Text;
using ContourDriver.Onyx;
using ContourDriver.Onyx.Frames;
using Xunit;

namespace ContourDriver.Tests
{
    public class FrameBuilderTests
    {
        /// <summary>
        /// Wraps ASCII text in a report whose Length is its byte count.
        /// </summary>
        private static OnyxBayerMeterReport Report(string text)
        {
            var data = Encoding.ASCII.GetBytes(text);
            return new OnyxBayerMeterReport { Length = (byte)data.Length, Data = data };
        }

        // '1' + 'A' + ETX = 0x75; '1' + 'A' + ETB = 0x89.
        [Theory]
        [InlineData("\u00021A\u000375\r\n", true, true)]
        [InlineData("\u00021A\u000376\r\n", false, true)]
        [InlineData("\u00021A\u001789\r\n", true, false)]
        public void FrameBuilderChecksSumAndEnd(string text, bool valid, bool end)
        {
            var builder = new OnyxFrameBuilder();
            builder.NewFrame();
            builder.ProcessDataReport(Report(text));
            // A full frame is STX, frame number, data, ETX or ETB, two hex checksum digits, CR and
            // LF; after that the builder is DONE.
            Assert.Equal(OnyxFrameStates.DONE, builder.GetCurrentState());
            Assert.Equal(valid, builder.GetFrame().CheckSumValid);
            // ETX sets EndFrame; ETB leaves it false.
            Assert.Equal(end, builder.GetFrame().EndFrame);
            Assert.Equal("A", builder.GetFrame().DataText);
        }

        /// <summary>
        /// Cases: no leading STX, and an X where CR, LF or nothing more is expected.
        /// </summary>
        [Theory]
        [InlineData("1A")]
        [InlineData("\u00021A\u000375X")]
        [InlineData("\u00021A\u000375\rX")]
        [InlineData("\u00021A\u000375\r\nX")]
        public void FrameBuilderThrowsOnWrongByte(string text)
        {
            var builder = new OnyxFrameBuilder();
            builder.NewFrame();
            Assert.Throws<Exception>(() => builder.ProcessDataReport(Report(text)));
        }

        /// <summary>
        /// A response is text followed by CR, LF and ACK; an X in place of any of these, or after
        /// the ACK, throws.
        /// </summary>
        [Theory]
        [InlineData("D|1|\rX")]
        [InlineData("D|1|\r\nX")]
        [InlineData("D|1|\r\n\u0006X")]
        public void CommandResponseBuilderThrowsOnWrongByte(string text)
        {
            var builder = new OnyxCommandResponseFrameBuilder();
            builder.NewFrame();
            Assert.Throws<Exception>(() => builder.ProcessDataReport(Report(text)));
        }
    }
}
