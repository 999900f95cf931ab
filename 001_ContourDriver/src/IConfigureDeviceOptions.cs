/*
 * Contract to toggle one option and report the supported options as combined flags.
 */
using Almevo.DiabetesCare.Commons.DeviceDriver.Bayer.Enums;

namespace ContourDriver
{
    public interface IConfigureDeviceOptions
    {
        bool SetDeviceOption(DeviceConfigOptions option, bool newState);
        DeviceConfigOptions GetSupportConfigOptions();
    }
}
