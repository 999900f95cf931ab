/*
 * Enumerates device modes; None, value zero, is what an unset field holds.
 */
namespace ContourDriver.Enums
{
    public enum DeviceMode
    {
        None,
        L1,
        L2,
        OperatingMode,
        DiagnosticsMode,
    }
}
