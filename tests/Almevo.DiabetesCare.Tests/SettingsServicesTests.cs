/*
 * Covers process-wide services: the chosen glucose unit and its reset, conversion between the
 * shown unit and mg/dL, sharing the database and joining it from a client, and offering, applying
 * and postponing updates from a folder. The sharing test repoints NHibernateHelper.DatabasePath,
 * and the successful join sets it back to the host's file. Factory, AddPatient and TempFile come
 * from DatabaseTest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Almevo.DiabetesCare.Commons.Enums;
using Almevo.DiabetesCare.Commons.Services;
using Almevo.DiabetesCare.DomainModel.Repositories;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Globalization.MetricsLocalization;
using Almevo.DiabetesCare.ShellLogic.Services;
using Xunit;

namespace Almevo.DiabetesCare.Tests
{
    public class SettingsServicesTests : DatabaseTest
    {
        [Fact]
        public void ChosenUnitIsKeptUntilReset()
        {
            // Single() relies on glucose being the only configured metric; setting SelectedUnit on
            // the returned object is seen by a fresh call.
            var glucose = GlobalizationService.MetricsConfig.GetCurrentMetricsConfiguration().Single();
            Assert.Equal("mgdl", glucose.SelectedUnit);
            Assert.False(glucose.HasCustomUnit);

            glucose.SelectedUnit = "mmol";
            glucose = GlobalizationService.MetricsConfig.GetCurrentMetricsConfiguration().Single();
            Assert.Equal("mmol", glucose.SelectedUnit);
            Assert.True(glucose.HasCustomUnit);

            // The reset brings back mg/dL and clears HasCustomUnit.
            GlobalizationService.ResetMetricsConfiguration();
            glucose = GlobalizationService.MetricsConfig.GetCurrentMetricsConfiguration().Single();
            Assert.Equal("mgdl", glucose.SelectedUnit);
            Assert.False(glucose.HasCustomUnit);
        }

        [Theory]
        [InlineData("mgdl", 100, 100, "mg/dL")]
        [InlineData("mmol", 5.6, 101, "mmol/L")]
        public void GlucoseIsShownInTheChosenUnitAndStoredInMgDl(string unit, double shown, int stored, string text)
        {
            GlobalizationService.MetricsConfig.GetCurrentMetricsConfiguration().Single().SelectedUnit = unit;
            var glucose = new GlucoseUnit();
            // 100 mg/dL is shown as 5.6 mmol/L and 5.6 converts back to 101, so a round trip
            // through mmol/L need not return the stored value.
            Assert.Equal((decimal)shown, glucose.Show(100));
            Assert.Equal(stored, glucose.ToMgDl((decimal)shown));
            Assert.Equal(text, glucose.Text);
        }

        [Fact]
        public void ClientWithTheHostsPasswordOpensTheHostsDatabase()
        {
            var patient = AddPatient("Anna", "Nowak");
            var hostDatabase = NHibernateHelper.DatabasePath;
            var service = new DatabaseSharingService();
            // The shared drive is set before sharing; the result carries the password and computer
            // name a client joins with.
            service.SetSharedDriveLetter(Directory.CreateDirectory(TempFile("network")).FullName);
            var shared = service.ShareDatabase();
            Assert.Equal(JoiningDatabaseResult.OKfinished, shared.OperationResult);

            // The client starts on a database of its own.
            NHibernateHelper.DatabasePath = Path.Combine(Directory.CreateDirectory(TempFile("client")).FullName, "test.db");
            // A wrong password is refused with FileAccessDenied and an unknown host with
            // RemoteComputerNotFound; only the correct pair switches DatabasePath to the host's
            // file.
            Assert.Equal(JoiningDatabaseResult.FileAccessDenied, service.JoinDatabase("wrong", shared.ComputerName));
            Assert.Equal(JoiningDatabaseResult.RemoteComputerNotFound, service.JoinDatabase(shared.Password, "NO-SUCH-HOST"));
            Assert.Equal(JoiningDatabaseResult.OKfinished, service.JoinDatabase(shared.Password, shared.ComputerName));
            Assert.Equal(hostDatabase, NHibernateHelper.DatabasePath);
            Assert.Equal("Nowak", new PatientRepository(Factory).Get(patient.Id).LastName);

            Assert.Equal(JoiningDatabaseResult.OKfinished, service.ClearSharingSettings());
            // Once the sharing settings are cleared, the same password and host no longer join.
            Assert.Equal(JoiningDatabaseResult.RemoteComputerNotFound, service.JoinDatabase(shared.Password, shared.ComputerName));
        }

        [Theory]
        [InlineData("1.2", true)]
        [InlineData("1.0.0.0", false)]
        public void NewerVersionIsOfferedUntilPostponed(string latest, bool offered)
        {
            var folder = Directory.CreateDirectory(TempFile("updates")).FullName;
            File.WriteAllText(Path.Combine(folder, "version.txt"), latest);
            File.WriteAllBytes(Path.Combine(folder, "setup.exe"), new byte[100000]);
            var settings = new SettingsRepository(Factory);
            var manager = new UpdateManager(folder, new Version(1, 0, 0, 0), settings);
            Assert.Equal(offered, manager.UpdateAvailable);

            var progress = new List<int>();
            // After applying, the last reported percentage must be 100, or 0 when nothing is
            // offered, which LastOrDefault also gives for an empty list.
            manager.Progress = progress.Add;
            try
            {
                manager.ApplyUpdated();
                Assert.Equal(offered ? 100 : 0, progress.LastOrDefault());
            }
            finally
            {
                // Removes the setup file from the temp folder whether or not the asserts pass.
                File.Delete(Path.Combine(Path.GetTempPath(), "AlmevoDiabetesCareSetup.exe"));
            }

            if (offered)
            {
                // The postponement is kept in settings, so a new manager sharing them no longer
                // offers the update.
                manager.PosponeUpdate(TimeSpan.FromDays(1));
                Assert.False(new UpdateManager(folder, new Version(1, 0, 0, 0), settings).UpdateAvailable);
            }
        }
    }
}
