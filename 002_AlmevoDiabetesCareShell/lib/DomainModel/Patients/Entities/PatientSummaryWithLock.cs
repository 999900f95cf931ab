namespace Almevo.DiabetesCare.DomainModel.Patients.Entities
{
    public class PatientSummaryWithLock : PatientSummary
    {
        public bool IsLocked { get; set; }
        public bool IsLoading { get; set; }
    }
}
