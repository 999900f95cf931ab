using System;
using System.Collections.Generic;
using System.Linq;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;

namespace Almevo.DiabetesCare.DomainModel.Readings
{
    public static class MeterDownload
    {
        /// <summary>
        /// Stores the meter's readings for the patient as one import set, in the patient's visit of
        /// that day if there is one. Those the patient already has from that meter (same serial
        /// number and time) are left out; the set is stored even when none is new.
        /// </summary>
        public static void Store(Guid patientId, IDeviceDriver driver, IReadingsRepository readingsRepository,
            IReadingsImportSetsRepository importSetsRepository, ICommentsRepository commentsRepository)
        {
            var visit = commentsRepository.FindVisits(patientId).FirstOrDefault(v => v.Timestamp.Date == DateTime.Today);
            var stored = new HashSet<DateTime>(readingsRepository.Load(null, patientId)
                .Where(r => r.DeviceSerialNumber == driver.DeviceSerialNumber).Select(r => r.Timestamp));
            importSetsRepository.Save(
                new ReadingsImportSet
                    {
                        PatientId = patientId,
                        VisitId = visit != null ? visit.Id : (Guid?)null,
                        DeviceName = driver.DeviceName,
                        DeviceSerialNumber = driver.DeviceSerialNumber,
                        ImportDate = DateTime.Now
                    },
                driver.GetAllReadings().Where(r => !stored.Contains(r.Timestamp)).ToList());
        }
    }
}
