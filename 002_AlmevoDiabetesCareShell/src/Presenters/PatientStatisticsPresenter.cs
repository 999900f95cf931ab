using System.ComponentModel;
using Almevo.DiabetesCare.DomainModel.Readings;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Statistics panel over the readings of the readings panel.
    /// </summary>
    internal class PatientStatisticsPresenter : AbstractPartialPresenter
    {
        private readonly PatientReadingsPresenter _readingsPresenter;

        public PatientStatisticsPresenter(IApplicationContext applicationContext, PatientReadingsPresenter readingsPresenter)
            : base(applicationContext)
        {
            _readingsPresenter = readingsPresenter;
            // Weakly, since the home screen replaces this panel on each refresh; a change of every
            // property (an empty name) comes through too.
            PropertyChangedEventManager.AddHandler(readingsPresenter, (sender, e) => Refresh(), "RawReadings");
            SetView(new Views.PatientStatisticsView());
        }

        public ReadingsStatistics Statistics
        {
            get { return new ReadingsStatistics(_readingsPresenter.RawReadings, _readingsPresenter.Norms); }
        }
    }
}
