// Stand-in for the licence server behind IActivationService, which can't be reached here. It
// refuses every key and stores no licence, so the licence check stays in force and the program
// starts on the activation screen.
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.Licences.Entities;

namespace LicenceServer
{
    public class ActivationService : IActivationService
    {
        public LicenceDetails GetActivationDetails(string licenceKey)
        {
            return null;
        }

        public LicenceDetails GetActivationDetails()
        {
            return null;
        }

        public bool Activate(LicenceDetails details)
        {
            return false;
        }
    }
}
