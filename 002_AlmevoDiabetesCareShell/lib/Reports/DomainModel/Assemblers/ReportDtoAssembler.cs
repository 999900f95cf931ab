using System;
using System.Collections.Generic;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.Entities;
using Almevo.DiabetesCare.Reports.DomainModel.Enums;

namespace Almevo.DiabetesCare.Reports.DomainModel.Assemblers
{
    public static class ReportDtoAssembler
    {
        public static ReportDto Translate(IList<Reading> readings, IList<DayInterval> intervals, Patient patient, ValuesNorm norms,
            DateTime? from, DateTime? to, MainChartType mainChart)
        {
            throw new NotImplementedException();
        }
    }
}
