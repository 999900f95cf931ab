/*
 * Contract for byte-driven frame parsers: NewFrame resets, ProcessDataReport feeds bytes,
 * GetCurrentState shows progress and GetFrame returns the result. The enum lists the states they
 * step through.
 */
namespace ContourDriver.Onyx.Frames
{
    public interface IOnyxFrameBuilder<T>
    {
        void NewFrame();
        T GetFrame();
        OnyxFrameStates GetCurrentState();
        void ProcessDataReport(OnyxBayerMeterReport report);
    }

    // ReSharper disable InconsistentNaming
    public enum OnyxFrameStates
    {
        STX,
        FN,
        DATA,
        ETXTETB,
        C1,
        C2,
        CR,
        LF,
        ENQ,
        DONE
    }
}
