/*
 * Checks that settings keep the last value written for a key, and that patient locks let only one
 * station hold a patient at a time.
 */
using System;
using System.Reflection;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Locks.Enums;
using Almevo.DiabetesCare.DomainModel.Repositories;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using Xunit;

namespace Almevo.DiabetesCare.Tests
{
    public class SettingsAndLocksTests : DatabaseTest
    {
        [Fact]
        public void SettingsKeepTheLastValueOfAKey()
        {
            var settings = new SettingsRepository(Factory);
            // A missing key gives an empty string, or the default passed in.
            Assert.Equal("", settings.GetKey("PrintTemplate"));
            Assert.Equal("custom", settings.GetKey("PrintTemplate", "custom"));
            settings.SetKey("PrintTemplate", "pie");
            settings.SetKey("PrintTemplate", "column");
            // The vacuum runs between writing and reading, and the last value must still be read
            // back.
            NHibernateHelper.VacuumDatabase();
            Assert.Equal("column", settings.GetKey("PrintTemplate", "custom"));
        }

        [Fact]
        public void PatientHeldByOneStationIsRefusedToAnother()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), patient1 = Guid.NewGuid(), patient2 = Guid.NewGuid();
            var service = new LocksManagementService(Factory);
            var locks = new LocksRepository(Factory);
            const LockObjectType patient = LockObjectType.Patient;

            Assert.True(service.AccuireLock(a, patient1, patient));
            // The holder taking the same lock again succeeds.
            Assert.True(service.AccuireLock(a, patient1, patient));
            Assert.False(service.AccuireLock(b, patient1, patient));
            // ListLockedObjectsIds returns the objects other stations hold, so b sees patient1 and
            // a sees nothing.
            Assert.Equal(new[] { patient1 }, locks.ListLockedObjectsIds(b, patient));
            Assert.Empty(locks.ListLockedObjectsIds(a, patient));

            // Opening another patient frees the first.
            Assert.True(service.AccuireLock(a, patient2, patient));
            Assert.True(service.AccuireLock(b, patient1, patient));
            Assert.False(service.AccuireLock(b, patient2, patient));

            // Back on the patient list, a station frees what it held.
            service.ReleaseLock(b, patient);
            // b held only patient1, so after its release a's list is empty and a can take patient1
            // back.
            Assert.Empty(locks.ListLockedObjectsIds(a, patient));
            Assert.True(service.AccuireLock(a, patient1, patient));

            LocksManagementService.Disable();
            try
            {
                Assert.True(service.AccuireLock(b, patient1, patient));
            }
            finally
            {
                // Disable sets the private static _disabled flag; resetting it by reflection keeps
                // later tests from running with locks turned off.
                typeof(LocksManagementService).GetField("_disabled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            }
        }
    }
}
