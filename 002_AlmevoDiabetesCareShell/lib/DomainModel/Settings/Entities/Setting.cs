/*
 * One stored setting: a text value under a name that SettingsRepository uses as its key.
 */
namespace Almevo.DiabetesCare.DomainModel.Settings.Entities
{
    public class Setting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
