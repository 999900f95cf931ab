/*
 * Two units for readings; MgDl is zero, so it is the default.
 */
namespace ContourDriver.Enums
{
    public enum UnitsMode
    {
        MgDl,
        MmolL
    }
}
