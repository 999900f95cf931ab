using System.ComponentModel;

namespace Almevo.DiabetesCare.DomainModel.Patients.Entities
{
    public class PatientSummaryWithLock : PatientSummary, INotifyPropertyChanged
    {
        private bool _isLoading;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsLocked { get; set; }

        /// <summary>
        /// Set after the row is shown, so the view is told of the change.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoading)));
            }
        }
    }
}
