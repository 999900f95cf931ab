/*
 * Import sets looked up by visit or by patient; Save stores a set together with its readings.
 */
using System;
using System.Collections.Generic;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;

namespace Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure
{
    public interface IReadingsImportSetsRepository
    {
        IList<ReadingsImportSet> FindReadingsImportSets(Guid visitId);
        IList<ReadingsImportSet> FindPatientReadingsImportSets(Guid patientId);
        void Save(ReadingsImportSet importSet, IList<Reading> readings);
    }
}
