namespace Almevo.DiabetesCare.Globalization
{
    /// <summary>
    /// Marks a class that takes its texts from the localized technical texts.
    /// </summary>
    public interface ILocTechRes
    {
    }
}
