using System;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.Core.Enums;
using Xunit;

namespace Veldabex.Tests
{
    [Collection("Database")]
    public class QualificationTests
    {
        private readonly DatabaseFixture _db;

        public QualificationTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void QualificationIsCreatedChangedAndCountsTheEducationTimeOfItsLearners()
        {
            var org = new Organisation(_db, "Quali");
            Mandator mandator = org.Mandator;
            AppUser admin = org.Admin;
            int learnerId = _db.CreateUser(mandator, "lerner");
            int advisers = org.CreateTargetGroup("Berater");
            BOUser.AssignZielgruppe(learnerId, advisers, TgAssignmentType.Unknown, admin.UserId);
            Guid law = Item(mandator.Id, "Versicherungsrecht", 90), sales = Item(mandator.Id, "Beratung", 60);
            string key = DatabaseFixture.UniqueName("IDD");

            Guid id = BOQualifications.Create(mandator.Id, 1031, "IDD Weiterbildung", "Weiterbildung", "15 Stunden im Jahr", 900, 900, 12, 12,
                BOQualifications.QualificationPeriodBeginning.Immediately, false, key, admin.UserId);
            Assert.True(BOQualifications.AssignTargetGroupToQualification(id, advisers));
            Assert.True(BOQualifications.AssignItemToQualification(id, law, null));
            Assert.True(BOQualifications.AssignItemToQualification(id, sales, null));
            BOQualifications.Update(id, mandator.Id, 1031, "IDD Weiterbildung 2027", "Weiterbildung", "15 Stunden im Jahr", 900, 900, 24, 12,
                BOQualifications.QualificationPeriodBeginning.Immediately, false, key, admin.UserId);

            DataRow row = BOQualifications.Select(id);
            Assert.Equal(("IDD Weiterbildung 2027", 24, key), ((string)row["title"], Convert.ToInt32(row["periodDurationMonths"]), (string)row["referenceKey"]));
            Assert.Equal(new[] { advisers }, BOQualifications.SelectTargetGroups(id).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["id"])));
            Assert.Equal(new[] { law, sales }, BOQualifications.SelectItems(id).Rows.Cast<DataRow>().Select(r => (Guid)r["id"]));

            // the learner passed one of the items within the period (written by the items' status job)
            Guid periodId = Guid.NewGuid();
            _db.Server.Execute(string.Format("INSERT INTO tblStatusUserItemHistory (id, user_id, item_id, status, statusDate) VALUES ('{0}', {1}, '{2}', 2, getdate());" +
                "INSERT INTO tblUserQualificationPeriods (id, qualification_id, user_id, startDate, endDate) VALUES ('{3}', '{4}', {1}, dateadd('month', -1, getdate()), dateadd('month', 23, getdate()))",
                Guid.NewGuid(), learnerId, law, periodId, id));
            Assert.True(BOQualifications.UpdateQualificationPeriod(periodId, 2027, admin));

            DataRow qualification = BOQualifications.GetUserQualifications(learnerId, mandator.Id, false, false, false).Rows.Cast<DataRow>().Single();
            Assert.Equal((id, 90, 2027), ((Guid)qualification["qualification_id"], Convert.ToInt32(qualification["acquiredEducationTime"]), Convert.ToInt32(qualification["year"])));
            DataRow creditPoints = BOCreditPoints.GetUsersCreditPoints(learnerId, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), id, false).Rows.Cast<DataRow>().Single();
            Assert.Equal((law, 90), ((Guid)creditPoints["item_id"], Convert.ToInt32(creditPoints["creditPoints"])));
        }

        [Fact]
        public void ASecondQualificationWithTheSameReferenceKeyIsRefused()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Quali"));
            string key = DatabaseFixture.UniqueName("GB");
            BOQualifications.Create(mandator.Id, 1031, "gut beraten", null, null, 900, 0, 60, 12, BOQualifications.QualificationPeriodBeginning.Immediately, false, key, 1);

            var error = Assert.ThrowsAny<Exception>(() => BOQualifications.Create(mandator.Id, 1031, "gut beraten 2", null, null, 900, 0, 60, 12,
                BOQualifications.QualificationPeriodBeginning.Immediately, false, key, 1));
            Assert.Contains("exists", error.Message);
            Assert.Single(BOQualifications.SelectAll(mandator.Id).Rows);
        }

        private Guid Item(Guid mandatorId, string title, int educationTime)
        {
            Guid id = Guid.NewGuid();
            _db.Server.Execute(string.Format("INSERT INTO tblItems (id, mandator_id, itemType_id, title, educationTime) VALUES ('{0}', '{1}', 6, '{2}', {3})", id, mandatorId, title, educationTime));
            return id;
        }
    }
}
