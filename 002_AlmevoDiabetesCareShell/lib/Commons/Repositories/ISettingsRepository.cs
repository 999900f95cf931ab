namespace Almevo.DiabetesCare.Commons.Repositories
{
    public interface ISettingsRepository
    {
        /// <summary>
        /// A key that was never set reads as an empty string here.
        /// </summary>
        string GetKey(string key);
        string GetKey(string key, string defaultValue);
        void SetKey(string key, string value);
    }
}
