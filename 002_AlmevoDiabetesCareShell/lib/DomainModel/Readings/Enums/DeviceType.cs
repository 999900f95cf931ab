namespace Almevo.DiabetesCare.DomainModel.Readings.Enums
{
    /// <summary>
    /// The kind of meter a reading comes from.
    /// </summary>
    public enum DeviceType
    {
        ContourLink,
        ContourTS,
        ContourPlus,
        Onyx
    }
}
