using System;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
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
            Guid law = Item(admin, "Versicherungsrecht", 90), sales = Item(admin, "Beratung", 60);
            string key = DatabaseFixture.UniqueName("IDD");

            var model = new QualificationModel { Title = "IDD Weiterbildung", Description = "15 Stunden im Jahr", MinTime = 900, MinTimeYearly = 900,
                QualificationPeriodMonths = 12, RollingPeriodMonths = 12, CodeKey = key };
            model.AssignedTargetGroups.Add(advisers);
            model.ItemsAssigned.Add(law, "Versicherungsrecht");
            model.Save(admin);
            Guid id = model.Id.Value;

            var loaded = new QualificationModel { Id = id };
            loaded.InitPageData(admin);
            Assert.Equal(("IDD Weiterbildung", 12, key), (loaded.Title, loaded.QualificationPeriodMonths, loaded.CodeKey));
            Assert.Equal(new[] { advisers }, loaded.AssignedTargetGroups);
            loaded.Title = "IDD Weiterbildung 2027";
            loaded.QualificationPeriodMonths = 24;
            loaded.ItemsAssigned.Add(sales, "Beratung");
            loaded.Save(admin);

            DataRow row = BOQualifications.Select(id);
            Assert.Equal(("IDD Weiterbildung 2027", 24, key), ((string)row["title"], Convert.ToInt32(row["periodDurationMonths"]), (string)row["referenceKey"]));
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

        private static Guid Item(AppUser author, string title, int educationTime)
        {
            var item = new ItemModel { ItemType = ItemType.Document, Title = title, EducationTime = educationTime, LearningContent = title };
            item.Save(author);
            return item.Id.Value;
        }
    }
}
