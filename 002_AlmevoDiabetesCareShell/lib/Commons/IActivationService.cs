using Almevo.DiabetesCare.Licences.Entities;

namespace Almevo.DiabetesCare.Commons
{
    public interface IActivationService
    {
        /// <summary>
        /// Null when the key is not valid.
        /// </summary>
        LicenceDetails GetActivationDetails(string licenceKey);
        /// <summary>
        /// The licence stored on this computer; null when there is none.
        /// </summary>
        LicenceDetails GetActivationDetails();
        bool Activate(LicenceDetails details);
    }
}
