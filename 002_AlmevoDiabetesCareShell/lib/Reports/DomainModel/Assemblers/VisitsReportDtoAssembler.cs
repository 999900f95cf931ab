using System;
using System.Collections.Generic;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.Entities;

namespace Almevo.DiabetesCare.Reports.DomainModel.Assemblers
{
    public static class VisitsReportDtoAssembler
    {
        public static ReportDto Translate(IList<PatientComment> comments, Patient patient, DateTime? from, DateTime? to)
        {
            throw new NotImplementedException();
        }

        public static ReportDto Translate(IList<PatientComment> comments, Patient patient, DateTime? from, DateTime? to,
            IList<Reading> readings, IList<DayInterval> intervals)
        {
            throw new NotImplementedException();
        }
    }
}
