/*
 * Covers qualifications end to end against the shared database. It creates and edits them through
 * QualificationModel, refuses a duplicate reference key, and checks the per-learner queries,
 * notifications and deletion in BOQualifications, as well as an item's recertification exclusions
 * and requalification data. Progress that jobs would record is inserted into the status, period
 * and override tables with SQL, and the business objects' queries are checked against it.
 * Organisation supplies a mandator, its admin and its target groups, and Item creates the document
 * items with education times 90 and 60.
 */
using System;
using System.Collections.Generic;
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
            // Organisation gives a new mandator with its admin and creates the mandator's target
            // groups.
            var org = new Organisation(_db, "Quali");
            Mandator mandator = org.Mandator;
            AppUser admin = org.Admin;
            int learnerId = _db.CreateUser(mandator, "lerner");
            int advisers = org.CreateTargetGroup("Berater");
            // The learner belongs to the target group that the qualification is assigned to below.
            BOUser.AssignZielgruppe(learnerId, advisers, TgAssignmentType.Unknown, admin.UserId);
            Guid law = Item(admin, "Versicherungsrecht", 90), sales = Item(admin, "Beratung", 60);
            string key = DatabaseFixture.UniqueName("IDD");

            // QualificationPeriodMonths and CodeKey are stored as periodDurationMonths and
            // referenceKey, as the check after the second save shows.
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
            // The second save changes the title and the period and adds the second item, keeping
            // the first.
            loaded.Save(admin);

            DataRow row = BOQualifications.Select(id);
            Assert.Equal(("IDD Weiterbildung 2027", 24, key), ((string)row["title"], Convert.ToInt32(row["periodDurationMonths"]), (string)row["referenceKey"]));
            Assert.Equal(new[] { law, sales }, BOQualifications.SelectItems(id).Rows.Cast<DataRow>().Select(r => (Guid)r["id"]));
            // Braces in a title are stored unchanged.
            loaded.Title = "IDD {2027}";
            loaded.Save(admin);
            Assert.Equal("IDD {2027}", (string)BOQualifications.Select(id)["title"]);

            // the learner passed one of the items within the period (written by the items' status job)
            Guid periodId = Guid.NewGuid();
            // Inserts the learner's pass of the first item and a period from one month ago to 23
            // months ahead. That is 24 months in all, matching the changed period length.
            _db.Server.Execute(string.Format("INSERT INTO tblStatusUserItemHistory (id, user_id, item_id, status, startDate) VALUES ('{0}', {1}, '{2}', 2, getdate());" +
                "INSERT INTO tblUserQualificationPeriods (id, qualification_id, user_id, startDate, endDate) VALUES ('{3}', '{4}', {1}, dateadd('month', -1, getdate()), dateadd('month', 23, getdate()))",
                Guid.NewGuid(), learnerId, law, periodId, id));
            Assert.True(BOQualifications.UpdateQualificationPeriod(periodId, 2027, admin));

            DataRow qualification = BOQualifications.GetUserQualifications(learnerId, mandator.Id, false, false, false).Rows.Cast<DataRow>().Single();
            // The acquired time is 90, the education time of the first item; the second item was
            // never passed. The year is the one set on the period above.
            Assert.Equal((id, 90, 2027), ((Guid)qualification["qualification_id"], Convert.ToInt32(qualification["acquiredEducationTime"]), Convert.ToInt32(qualification["year"])));
            // Credit points from yesterday to tomorrow for this qualification list only the passed
            // item, with its 90.
            DataRow creditPoints = BOCreditPoints.GetUsersCreditPoints(learnerId, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), id, false).Rows.Cast<DataRow>().Single();
            Assert.Equal((law, 90), ((Guid)creditPoints["item_id"], Convert.ToInt32(creditPoints["creditPoints"])));
        }

        [Fact]
        public void ASecondQualificationWithTheSameReferenceKeyIsRefused()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Quali"));
            string key = DatabaseFixture.UniqueName("GB");
            BOQualifications.Create(mandator.Id, 1031, "gut beraten", null, null, 900, 0, 60, 12, BOQualifications.QualificationPeriodBeginning.Immediately, false, key, 1);

            // The same key in the same mandator throws; ThrowsAny also accepts derived exception
            // types.
            var error = Assert.ThrowsAny<Exception>(() => BOQualifications.Create(mandator.Id, 1031, "gut beraten 2", null, null, 900, 0, 60, 12,
                BOQualifications.QualificationPeriodBeginning.Immediately, false, key, 1));
            Assert.Contains("exists", error.Message);
            // The refused create leaves only the first qualification.
            Assert.Single(BOQualifications.SelectAll(mandator.Id).Rows);
        }

        [Fact]
        public void TheUsersOfAQualificationTheirPeriodsAndNotificationsAreListedUntilItIsDeleted()
        {
            var org = new Organisation(_db, "Quali");
            AppUser admin = org.Admin;
            // The last name set here is the search text of the user listing below.
            int learnerId = _db.CreateUser(org.Mandator, "lerner", lastName: "Albers");
            int advisers = org.CreateTargetGroup("Berater"), agents = org.CreateTargetGroup("Makler");
            BOUser.AssignZielgruppe(learnerId, advisers, TgAssignmentType.Unknown, admin.UserId);
            Guid law = Item(admin, "Versicherungsrecht", 90), sales = Item(admin, "Beratung", 60);
            var model = new QualificationModel { Title = "IDD", MinTime = 900, MinTimeYearly = 900, QualificationPeriodMonths = 12, RollingPeriodMonths = 12,
                CodeKey = DatabaseFixture.UniqueName("IDD") };
            model.AssignedTargetGroups.Add(advisers);
            model.ItemsAssigned.Add(law, "Versicherungsrecht");
            model.Save(admin);
            Guid id = model.Id.Value;
            // the learner passed an item in his period, which ends in two weeks (written by the status and period jobs)
            Guid periodId = Guid.NewGuid();
            // Inserts a pass of the first item yesterday and a period with its year, from 50 weeks
            // ago to two weeks ahead, so the pass falls inside the period.
            _db.Server.Execute(string.Format("INSERT INTO tblStatusUserItemHistory (id, user_id, item_id, status, startDate) VALUES ('{0}', {1}, '{2}', 2, dateadd('day', -1, getdate()));" +
                "INSERT INTO tblUserQualificationPeriods (id, qualification_id, user_id, startDate, endDate, year) VALUES ('{3}', '{4}', {1}, dateadd('week', -50, getdate()), dateadd('week', 2, getdate()), 2026)",
                Guid.NewGuid(), learnerId, law, periodId, id));

            // The learner is a member of this qualification and, when the id is null, of some
            // qualification.
            Assert.True(BOQualifications.UserIsMemberOfQualification(id, learnerId) && BOQualifications.UserIsMemberOfQualification(null, learnerId));
            int total = 0;
            // Filtered by last name, year and the assigned target group, the listing finds only
            // the learner and sets total through ref.
            DataRow user = BOQualifications.GetUsersForQualification(org.Mandator.Id, id, "Albers", null, null, null, 2026, advisers, BOUser.SortSpec.LastNameAsc, -1, null, ref total).Rows.Cast<DataRow>().Single();
            Assert.Equal((learnerId, periodId, 90, 1), (Convert.ToInt32(user["user_id"]), (Guid)user["qualificationPeriod_id"], Convert.ToInt32(user["acquiredEducationTime"]), total));
            Assert.Equal(law, (Guid)BOQualifications.GetUserQualificationDetails(learnerId, id, DateTime.Today.AddYears(-1), DateTime.Today.AddDays(1)).Rows.Cast<DataRow>().Single()["item_id"]);
            Assert.Equal(periodId, (Guid)BOQualifications.GetUserQualificationPeriodsYears(id, learnerId).Rows.Cast<DataRow>().Single()["id"]);
            Assert.Equal(new[] { 2026 }, BOQualifications.GetUserQualificationPeriodYears(id).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["year"])));
            Assert.Equal(12, BOQualifications.GetQualificationPeriodDuration(id));
            // Given the assigned target group in the first list, the learner's running period is
            // reported.
            Assert.Equal(periodId, (Guid)BOQualifications.CheckUnAssignmentClosingPeriods(id, new List<int> { advisers }, new List<int>()).Rows.Cast<DataRow>().Single()["qualificationPeriod_id"]);
            // The first item belongs to exactly one qualification.
            Assert.Equal(1, Convert.ToInt32(BOQualifications.SelectItem(law, learnerId)["qualificationCount"]));

            // items and target groups added one by one
            Assert.Equal(new[] { sales }, BOQualifications.SelectAvailableScoreableItems(org.Mandator.Id, 0, ItemType.All, "Beratung", BOQualifications.QualificationItems.NotAssigned, new List<Guid> { law })
                .Rows.Cast<DataRow>().Select(r => (Guid)r["id"]));
            Assert.True(BOQualifications.AssignItemToQualification(id, sales, null) && BOQualifications.UpdateQualificationItemsVersion(id));
            Assert.Equal(new[] { law, sales }, BOQualifications.SelectItems(id).Rows.Cast<DataRow>().Select(r => (Guid)r["id"]));
            // With both groups passed as the new set and the old assignment as the second list,
            // both groups end up assigned.
            BOQualifications.UpdateTargetGroups(admin, id, "IDD", new List<int> { advisers, agents }, new List<int> { advisers });
            Assert.Equal(new[] { advisers, agents }, BOQualifications.SelectTargetGroups(id).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["id"])).OrderBy(t => t));

            // a notification four weeks before the end of the period is due, until it was sent to the learner
            var notification = new QualificationNotificationModel { QualificationId = id, MailTemplateId = Guid.NewGuid(), NotificationType = QualificationNotificationPeriodType.Interval, NotificationWeeks = 4 };
            BOQualifications.SaveNotifications(admin, new List<QualificationNotificationModel> { notification }, new List<QualificationNotificationModel>(), new List<QualificationNotificationModel>());
            Guid notificationId = BOQualifications.GetNotifications(id, DateTime.Today.AddDays(14)).Single().Id;
            Assert.Equal(new[] { notificationId }, BOQualifications.GetQualificationNotificationsForMailing(org.Mandator.Id, DateTime.Now));
            // The learner is the single user to notify.
            Assert.Equal(learnerId, Convert.ToInt32(BOQualifications.GetQualificationNotificationUsersToNotify(org.Mandator.Id, notificationId, null, new List<AppUser.UserStatus>(), true)
                .Rows.Cast<DataRow>().Single()["user_id"]));
            // The mail template data maps the qualification id to its title.
            Assert.Equal("IDD", BOQualifications.GetQualificationsForMailTemplate(notificationId)[id]);
            BOQualifications.UserQualificationNotificationHandled(learnerId, notificationId);
            // Once handled for the learner, the notification is no longer due for mailing.
            Assert.Empty(BOQualifications.GetQualificationNotificationsForMailing(org.Mandator.Id, DateTime.Now));

            string key = DatabaseFixture.UniqueName("IDD");
            Assert.True(BOQualifications.SetQualificationCodeKey(id, org.Mandator.Id, key));
            Assert.Equal(key, BOQualifications.Select(id)["referenceKey"]);
            // Deleting removes the qualification and the learner's membership. A second delete of
            // the same id returns false.
            Assert.True(BOQualifications.DeleteQualification(id, admin));
            Assert.Empty(BOQualifications.SelectAll(org.Mandator.Id).Rows);
            Assert.False(BOQualifications.UserIsMemberOfQualification(null, learnerId));
            Assert.False(BOQualifications.DeleteQualification(id, admin));
        }

        [Fact]
        public void AnItemsRecertificationLeavesOutTargetGroupsAndItsRequalificationIsResetWhenItEnds()
        {
            // documents keep their files in the material folder (the default mandator's names their content type folder)
            const string folder = "Documents.MaterialFolder";
            var org = new Organisation(_db, "Rezert", new Dictionary<string, string> { { "Items.AllowedCertificationTypes", "1, 2" }, { folder, "/srv/material/documents" } });
            // The default mandator gets the folder setting as well. INSERT OR IGNORE leaves an
            // existing row in place, so tests sharing the database do not fail here.
            _db.Server.Execute(string.Format("INSERT OR IGNORE INTO tblMandatorSettings (mandator_id, settingKey, settingValue) VALUES ('{0}', '{1}', '/srv/material/documents')",
                _db.DefaultMandator.Id, folder));
            // Clearing the cache makes mandator settings, including the row written by SQL, be
            // read again.
            BOMandator.ClearCache();
            AppUser admin = org.Admin;
            // The driver joins the excluded group below; the clerk is in no group.
            int driverId = _db.CreateUser(org.Mandator, "fahrer", lastName: "Albers"), clerkId = _db.CreateUser(org.Mandator, "buero");
            int drivers = org.CreateTargetGroup("Fahrer");
            BOUser.AssignZielgruppe(driverId, drivers, TgAssignmentType.Unknown, admin.UserId);
            // The document excludes the drivers' group from recertification and has
            // requalification period type 1 and an alert span of one month.
            var item = new DocumentModel { Title = "Ladungssicherung", FolderName = DatabaseFixture.UniqueName("ladung"), Href = "index.pdf", EducationTime = 30, ImportedDate = DateTime.Now, ImportedByUserId = admin.UserId,
                RequalificationPeriodType = 1, StatusOverrideAlertSpanMonths = 1, RecertificationExcludedTargetGroups = new List<int> { drivers } };
            item.Save(admin);
            Guid itemId = item.Id.Value;

            Assert.True(BOItems.IsUserExcludedFromRecertification(itemId, driverId));
            Assert.False(BOItems.IsUserExcludedFromRecertification(itemId, clerkId));
            int total = 0;
            // Filtered by the group and the last name, the driver is the single excluded user,
            // with total 1.
            var excluded = BOItems.GetRecertificationExcludedUsers(null, new List<int> { drivers }, "Albers", BOUser.SortSpec.LastNameAsc, null, null, ref total).Single();
            Assert.Equal((driverId, 1), (excluded.UserId.Value, total));
            // The setting "1, 2" yields FixInterval and CalendarYearlyRecurrent.
            Assert.Equal(new[] { (int)CertificationType.FixInterval, (int)CertificationType.CalendarYearlyRecurrent }, BOExpiredItems.GetAllowedCertificationTypesForMandator(org.Mandator.Id).Cast<int>());

            // the clerk's status expires in a week (written by the recertification job): he may renew it now
            _db.Server.Execute(string.Format("INSERT INTO tblStatusUserItemOverride (id, user_id, item_id, assignedDate, overrideDate, readyForNewCreditPointsDate) " +
                "VALUES ('{0}', {1}, '{2}', dateadd('year', -1, getdate()), dateadd('day', 7, getdate()), dateadd('month', 1, getdate()))", Guid.NewGuid(), clerkId, itemId));
            Assert.True(BOExpiredItems.IsReadyForVoluntaryOverride(clerkId, itemId));
            // The driver has no override row and is excluded, and is not ready.
            Assert.False(BOExpiredItems.IsReadyForVoluntaryOverride(driverId, itemId));
            DataRow info = BOCreditPoints.GetUserItemRequalificationInfo(clerkId, itemId, null);
            // The requalification info shows type 1, education time 30 and a ready date that is
            // set.
            Assert.Equal((1, 30, false), (Convert.ToInt32(info["requalificationPeriodType"]), Convert.ToInt32(info["educationTime"]), info.IsNull("readyForNewScoreDate")));

            var loaded = new DocumentModel { Id = itemId };
            loaded.InitPageData(admin);
            // Clearing the requalification type and saving clears the ready date as well.
            loaded.RequalificationPeriodType = null;
            loaded.Save(admin);
            info = BOCreditPoints.GetUserItemRequalificationInfo(clerkId, itemId, null);
            Assert.True(info.IsNull("requalificationPeriodType") && info.IsNull("readyForNewScoreDate"));
        }

        /// <summary>
        /// Creates and saves a document item whose learning content is its title, and returns its
        /// id.
        /// </summary>
        private static Guid Item(AppUser author, string title, int educationTime)
        {
            var item = new ItemModel { ItemType = ItemType.Document, Title = title, EducationTime = educationTime, LearningContent = title };
            item.Save(author);
            return item.Id.Value;
        }
    }
}
