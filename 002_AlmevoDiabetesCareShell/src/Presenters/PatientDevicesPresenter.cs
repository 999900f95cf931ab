using System;
using System.Collections;
using System.Linq;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using Almevo.DiabetesCare.Shell.Views;
using StructureMap;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// The meters the patient's readings were downloaded from.
    /// </summary>
    internal class PatientDevicesPresenter : AbstractPartialPresenter
    {
        private readonly Guid _patientId;

        public PatientDevicesPresenter(IApplicationContext applicationContext, Guid patientId)
            : base(applicationContext)
        {
            _patientId = patientId;
            RefreshSets();
            SetView(new PatientDevicesView());
        }

        /// <summary>
        /// One anonymous row per serial number, for binding: Name (of the latest download),
        /// SerialNumber, ReadingsCount (readings still held) and LastDownload.
        /// </summary>
        public IList Devices { get; private set; }

        public void RefreshSets()
        {
            var readings = ObjectFactory.GetInstance<IReadingsRepository>().Load(null, _patientId);
            Devices = ObjectFactory.GetInstance<IReadingsImportSetsRepository>().FindPatientReadingsImportSets(_patientId)
                .GroupBy(s => s.DeviceSerialNumber)
                .Select(g => new
                    {
                        Name = g.Last().DeviceName,
                        SerialNumber = g.Key,
                        ReadingsCount = readings.Count(r => r.DeviceSerialNumber == g.Key),
                        LastDownload = g.Last().ImportDate
                    })
                .ToList();
            OnPropertyChanged("Devices");
        }
    }
}
