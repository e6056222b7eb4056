using System;
using System.Data;
using Veldabex.BizObjects;
using Xunit;

namespace Veldabex.Tests
{
    [Collection("Database")]
    public class ExchangerJobTests
    {
        private readonly DatabaseFixture _db;

        public ExchangerJobTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void AQualificationsExchangerRunsAndLogsItsRun()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Exchange"));
            int admin = _db.CreateUser(mandator, DatabaseFixture.UniqueName("exadmin"), role: "Administrator");
            Guid qualification = BOQualifications.Create(mandator.Id, 1031, "Safety 2026", null, "", 0, 0, 12, 12,
                BOQualifications.QualificationPeriodBeginning.Immediately, false, DatabaseFixture.UniqueName("Q"), admin);
            BOExchanger.AssignQualification(qualification, "IDD", true);
            BOExchanger.AssignQualification(qualification, "GDV", false);

            string title;
            Guid exchanger = BOExchanger.GetExchangerId(qualification, "IDD", out title);
            Assert.Equal("Safety 2026", title);
            Assert.NotEqual(exchanger, BOExchanger.GetExchangerId(qualification, "GDV", out title));
            Assert.False(BOExchanger.GetExchangerState(exchanger));
            Assert.True(BOExchanger.ChangeExchangerState(exchanger, true));
            Assert.True(BOExchanger.GetExchangerState(exchanger));
            Assert.True(BOExchanger.CreateExchangerLogEntry(exchanger, Guid.NewGuid(), Guid.NewGuid(), null, null, false));
            Assert.True(BOExchanger.ChangeExchangerState(exchanger, false));
            Assert.False(BOExchanger.GetExchangerState(exchanger));
        }

        [Fact]
        public void AnUnknownExchangerIsNotChanged()
        {
            Assert.False(BOExchanger.ChangeExchangerState(Guid.NewGuid(), true));
            Assert.False(BOExchanger.CreateExchangerLogEntry(Guid.NewGuid(), Guid.NewGuid(), null, null, null, true));
        }

        [Fact]
        public void AJobIsCreatedReadAndChanged()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Jobs"));
            int admin = _db.CreateUser(mandator, DatabaseFixture.UniqueName("jobadmin"), role: "Administrator");
            string name = DatabaseFixture.UniqueName("Nightly import");
            Assert.Equal(0, BOJobs.New(name, "Imports the users", true, BOJobs.JobType.Executable, "import.exe", null, "-all",
                BOJobs.RepeatType.Daily, null, new TimeSpan(2, 30, 0), null, admin, 60, 120));
            Guid id = Guid.Parse(_db.Server.Scalar(string.Format("SELECT id FROM tblJobs WHERE name = '{0}'", name)).ToString());

            DataRow job = BOJobs.Select(id);
            Assert.Equal((short)1, (short)job["enabled"]);
            Assert.Equal(new TimeSpan(2, 30, 0), (TimeSpan)job["repeatTime"]);
            Assert.Equal(BOJobs.RepeatType.Daily, (BOJobs.RepeatType)job["repeatType"]);

            Assert.Equal(0, BOJobs.Update(id, name, "Imports the users hourly", false, BOJobs.JobType.Executable, "import.exe", null, "-all",
                BOJobs.RepeatType.Interval, 3600, null, null, admin, 60, 120));
            job = BOJobs.Select(id);
            Assert.Equal((short)0, (short)job["enabled"]);
            Assert.Equal(3600, (int)job["repeatSeconds"]);
            Assert.Equal(DBNull.Value, job["repeatTime"]);
            Assert.Equal(1, BOJobs.New(name, "again", true, BOJobs.JobType.Executable, "x.exe", null, null, BOJobs.RepeatType.None, null, null, null, admin, null, null));
        }
    }
}
