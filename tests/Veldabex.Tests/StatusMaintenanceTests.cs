/*
 * Runs status cleanup end to end against the shared database. Each test creates its own mandator
 * with retention settings, then users and items, and backdates activity: playback calls get past
 * timestamps, and other rows are inserted straight into the status and session tables. The tests
 * then pre-delete, list, restore and physically delete, checking the tables after each step.
 * Restore and the paged listing need a daily-log id, which is read from tblPreDeletionDetail for a
 * status that pre-deletion returned. So that lookup always comes after a PreDeleteStatuses call,
 * and physical deletion always follows a fresh pre-deletion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Ratings;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another rather than in parallel, which matters
    /// because they all write to one database.
    /// </summary>
    [Collection("Database")]
    public class StatusMaintenanceTests
    {
        /// <summary>
        /// The one fixture is shared by all tests, so isolation comes from each test creating a
        /// mandator with a unique name, not from resetting the database.
        /// </summary>
        private readonly DatabaseFixture _db;

        public StatusMaintenanceTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void AnOldStatusIsPreDeletedRestoredAndPhysicallyDeleted()
        {
            // A two-year retention makes anything older than two years due. A physical-deletion
            // delay of 0 days lets PhysicallyDeleteStatuses remove, within this same test, the
            // statuses that PreDeleteStatuses has just moved.
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Cleanup"), new Dictionary<string, string>
            {
                { "StatusMaintenance.DeleteAfterYearsDefault", "2" },
                { "StatusMaintenance.DeleteStatusPhysicalAfterDays", "0" }
            });
            int admin = _db.CreateUser(mandator, DatabaseFixture.UniqueName("cleanadmin"), role: "Administrator");
            int anna = _db.CreateUser(mandator, DatabaseFixture.UniqueName("anna"));
            int ben = _db.CreateUser(mandator, DatabaseFixture.UniqueName("ben"));
            Guid video = BOItems.SaveItem(admin, mandator.Id, null, new Item { Title = "Lifting safely", ItemTypeId = (int)ItemType.Video }).Value;
            // Anna's playback is three years old, so it falls past the two-year limit and becomes
            // due.
            BOVideos.StartPlayback(new VideoPlaybackInfo { UserId = anna, VideoId = video, PositionSeconds = 0 }, DateTime.Now.AddYears(-3));
            // Ben's playback is one month old and stays below the limit. Ben is the control whose
            // data must survive every step.
            BOVideos.StartPlayback(new VideoPlaybackInfo { UserId = ben, VideoId = video, PositionSeconds = 0 }, DateTime.Now.AddMonths(-1));
            // The ratings make the effect on related data visible. Anna's 5 must vanish with her
            // statuses and return on restore, while Ben's 3 stays throughout.
            new UserRatings(anna).Save(video, 5, null, null);
            new UserRatings(ben).Save(video, 3, null, null);
            // a test result of anna (no part of the library writes one without a test run: seeded)
            Guid test = BOItems.SaveItem(admin, mandator.Id, null, new Item { Title = "Lifting quiz", ItemTypeId = (int)ItemType.Test }).Value;
            // Status 2 with a start date four years back gives anna a second due status, on a
            // different item type than the video.
            _db.Server.Execute(string.Format("INSERT INTO tblStatusUserItemHistory (id, user_id, item_id, status, startDate) VALUES ('{0}', {1}, '{2}', 2, '{3:yyyy-MM-dd HH:mm:ss}')",
                Guid.NewGuid(), anna, test, DateTime.Now.AddYears(-4)));
            var due = BOStatusMaintenance.GetStatusesToBePreDeleted(mandator.Id, mandator.DeleteAfterYearsDefault);
            // Exactly two due statuses are expected, both anna's: the video at 3 years and the
            // test at 4 years. Ben's one-month status is not due.
            Assert.Equal(new[] { anna, anna }, due.Select(s => s.UserId));

            List<Guid> preDeleted = BOStatusMaintenance.PreDeleteStatuses(mandator);
            // Both sides are sorted because the order of the returned ids is not part of the
            // contract being checked.
            Assert.Equal(due.Select(s => s.StatusId).OrderBy(id => id), preDeleted.OrderBy(id => id));
            // Once pre-deleted, the statuses no longer count as due, so a second run in the same
            // state would find nothing.
            Assert.Empty(BOStatusMaintenance.GetStatusesToBePreDeleted(mandator.Id, mandator.DeleteAfterYearsDefault));
            // A rating of 0 here means anna's rating went away with her pre-deleted status.
            Assert.Equal(0, new UserRatings(anna).GetUserItemRating(video).UserRating);
            Assert.Equal(3, new UserRatings(ben).GetUserItemRating(video).UserRating);
            // The restorable rows come back as a DataTable carrying the item title and the current
            // owner id.
            var archived = BOStatusMaintenance.GetStatusesToBeRestored(mandator.Id, preDeleted).Rows.Cast<DataRow>().ToList();
            // The titles arrive sorted: "Lifting quiz" before "Lifting safely".
            Assert.Equal(new[] { "Lifting quiz", "Lifting safely" }, archived.Select(r => (string)r["itemTitle"]));
            // The moved rows no longer carry anna's id. The theme test below shows they are
            // reassigned to her entry in tblArchivedUsers.
            Assert.DoesNotContain(archived, r => (int)r["user_id"] == anna);

            // Both statuses come from one pre-deletion run, so the run's daily-log id can be read
            // through any one of them. Scalar returns an object, hence the conversion.
            int dailyLog = Convert.ToInt32(_db.Server.Scalar(string.Format("SELECT dailyLog_id FROM tblPreDeletionDetail WHERE status_id = '{0}'", preDeleted[0])));
            // Restoring is done as the administrator and takes the run's id together with the
            // statuses to bring back.
            var restored = BOStatusMaintenance.RestoreStatuses(AppUser.Get(admin), dailyLog, preDeleted);
            Assert.Equal(preDeleted.OrderBy(id => id), restored.RestoredStatusIds.OrderBy(id => id));
            // The restored status brings anna's original rating of 5 back.
            Assert.Equal(5, new UserRatings(anna).GetUserItemRating(video).UserRating);
            // After restore, both of anna's statuses are due again, which proves they returned
            // with their old dates.
            Assert.Equal(2, BOStatusMaintenance.GetStatusesToBePreDeleted(mandator.Id, mandator.DeleteAfterYearsDefault).Count(s => s.UserId == anna));

            // This second run yields new ids, which replace the list from the first run.
            preDeleted = BOStatusMaintenance.PreDeleteStatuses(mandator);
            BOStatusMaintenance.PhysicallyDeleteStatuses(mandator);
            // After physical deletion, nothing of the run is left to restore.
            Assert.Equal(0, BOStatusMaintenance.GetStatusesToBeRestored(mandator.Id, preDeleted).Rows.Count);
            Assert.Empty(BOStatusMaintenance.GetStatusesToBePreDeleted(mandator.Id, mandator.DeleteAfterYearsDefault));
            // Ben's recent rating survives the full pre-delete and delete cycle unchanged.
            Assert.Equal(3, new UserRatings(ben).GetUserItemRating(video).UserRating);
        }

        [Fact]
        public void AThemesOldStatusGoesToTheArchivedUserWithItsSessionsAndComesBack()
        {
            // These are the same retention settings as the first test, so the four-year-old theme
            // status is due and can be deleted at once.
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Cleanup"), new Dictionary<string, string>
            {
                { "StatusMaintenance.DeleteAfterYearsDefault", "2" },
                { "StatusMaintenance.DeleteStatusPhysicalAfterDays", "0" }
            });
            int admin = _db.CreateUser(mandator, DatabaseFixture.UniqueName("cleanadmin"), role: "Administrator");
            int anna = _db.CreateUser(mandator, DatabaseFixture.UniqueName("anna"));
            Guid theme = BOItems.SaveItem(admin, mandator.Id, null, new Item { Title = "Fire safety", ItemTypeId = (int)ItemType.Theme }).Value;
            // a theme session of four years ago with its SCORM data, statistics and status (written by the SCORM player: seeded)
            _db.Server.Execute(string.Format(
                "INSERT INTO tblThemeSessions (id, user_id, theme_id, startDate, endDate) VALUES ('{0}', {1}, '{2}', '{3}', '{3}');" +
                "INSERT INTO tblThemeSessionSCORMData (themeSession_id, user_id, theme_id, RefID, VariableName, Data, TimeStamp) VALUES ('{0}', {1}, '{2}', '', 'cmi.core.lesson_status', 'passed', '{3}');" +
                "INSERT INTO tblSCORMData (UserId, theme_id, RefID, VariableName, Data, TimeStamp, themeSession_id) VALUES ({1}, '{2}', '', 'cmi.core.lesson_status', 'passed', '{3}', '{0}');" +
                "INSERT INTO tblStatsThemeSessions (id, user_id, theme_id, startTime) VALUES ('{4}', {1}, '{2}', '{3}');" +
                "INSERT INTO tblStatusUserCourseHistory (user_id, theme_id, themeSession_id, status) VALUES ({1}, '{2}', '{4}', 2);" +
                "INSERT INTO tblStatusUserCourse (UserId, theme_id, status, statusDate) VALUES ({1}, '{2}', 2, '{3}');" +
                "INSERT INTO tblStatusUserItemHistory (id, user_id, item_id, status, startDate, session_id) VALUES ('{5}', {1}, '{2}', 2, '{3}', '{0}')",
                Guid.NewGuid(), anna, theme, DateTime.Now.AddYears(-4).ToString("yyyy-MM-dd HH:mm:ss"), Guid.NewGuid(), Guid.NewGuid()));
            // Collects the owner ids of the theme's rows across six tables. UNION ALL keeps
            // duplicates, so each table's single row adds one entry to the comma-separated result.
            // With no rows at all, the test expects an empty string.
            Func<string> owners = () => Convert.ToString(_db.Server.Scalar(string.Format(
                "SELECT group_concat(u) FROM (SELECT user_id AS u FROM tblStatusUserItemHistory WHERE item_id = '{0}' UNION ALL SELECT user_id FROM tblThemeSessions WHERE theme_id = '{0}' " +
                "UNION ALL SELECT user_id FROM tblThemeSessionSCORMData WHERE theme_id = '{0}' UNION ALL SELECT UserId FROM tblSCORMData WHERE theme_id = '{0}' " +
                "UNION ALL SELECT user_id FROM tblStatsThemeSessions WHERE theme_id = '{0}' UNION ALL SELECT user_id FROM tblStatusUserCourseHistory WHERE theme_id = '{0}')", theme)));
            // tblStatusUserCourse is kept out of the owners query because its row is removed on
            // pre-deletion, not reassigned, and it returns on restore.
            Func<int> annasCourseStatus = () => Convert.ToInt32(_db.Server.Scalar(string.Format("SELECT count(*) FROM tblStatusUserCourse WHERE UserId = {0} AND theme_id = '{1}'", anna, theme)));

            List<Guid> preDeleted = BOStatusMaintenance.PreDeleteStatuses(mandator);
            // Only the status history row counts as a status. The session, SCORM, statistics and
            // course rows travel with it.
            Assert.Single(preDeleted);
            // Pre-deletion created or reused an archive user for anna, looked up here through her
            // real user id.
            string archived = _db.Server.Scalar("SELECT archivedUser_id FROM tblArchivedUsers WHERE user_id = " + anna).ToString();
            // Six copies of the archive id mean every one of the six tables now points to the
            // archived user instead of anna.
            Assert.Equal(string.Join(",", Enumerable.Repeat(archived, 6)), owners());
            Assert.Equal(0, annasCourseStatus());

            int dailyLog = Convert.ToInt32(_db.Server.Scalar(string.Format("SELECT dailyLog_id FROM tblPreDeletionDetail WHERE status_id = '{0}'", preDeleted[0])));
            // The list holds a single id, so it can be compared without sorting.
            Assert.Equal(preDeleted, BOStatusMaintenance.RestoreStatuses(AppUser.Get(admin), dailyLog, preDeleted).RestoredStatusIds);
            // Restore hands all six rows back to anna's own id.
            Assert.Equal(string.Join(",", Enumerable.Repeat(anna, 6)), owners());
            Assert.Equal(1, annasCourseStatus());

            BOStatusMaintenance.PreDeleteStatuses(mandator);
            BOStatusMaintenance.PhysicallyDeleteStatuses(mandator);
            // After pre-deletion and physical deletion, none of the six tables holds a row for the
            // theme.
            Assert.Equal("", owners());
        }

        [Fact]
        public void PreDeletedStatusesOfAnUnknownRunAreNotSaved()
        {
            // A daily-log id of -1 matches no run, so saving statuses against it returns false
            // instead of creating orphan rows.
            Assert.False(BOStatusMaintenance.SavePreDeletionStatuses(-1, new List<Guid> { Guid.NewGuid() }));
        }

        [Fact]
        public void ThePreDeletedStatusesOfARunAreListedFilteredAndPaged()
        {
            // No physical-deletion delay is set here because the test only lists what one
            // pre-deletion run produced.
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Cleanup"), new Dictionary<string, string> { { "StatusMaintenance.DeleteAfterYearsDefault", "2" } });
            int admin = _db.CreateUser(mandator, DatabaseFixture.UniqueName("cleanadmin"), role: "Administrator");
            string annaLogin = DatabaseFixture.UniqueName("anna");
            // The last names give the free-text search something to match besides the item titles.
            int anna = _db.CreateUser(mandator, annaLogin, lastName: "Arndt"), ben = _db.CreateUser(mandator, DatabaseFixture.UniqueName("ben"), lastName: "Berger");
            Guid video = BOItems.SaveItem(admin, mandator.Id, null, new Item { Title = "Lifting safely", ItemTypeId = (int)ItemType.Video }).Value;
            Guid test = BOItems.SaveItem(admin, mandator.Id, null, new Item { Title = "Lifting quiz", ItemTypeId = (int)ItemType.Test }).Value;
            BOVideos.StartPlayback(new VideoPlaybackInfo { UserId = anna, VideoId = video, PositionSeconds = 0 }, DateTime.Now.AddYears(-3));
            // Both playbacks are three years old, so the run holds three statuses: anna's video,
            // ben's video and anna's test.
            BOVideos.StartPlayback(new VideoPlaybackInfo { UserId = ben, VideoId = video, PositionSeconds = 0 }, DateTime.Now.AddYears(-3));
            _db.Server.Execute(string.Format("INSERT INTO tblStatusUserItemHistory (id, user_id, item_id, status, startDate) VALUES ('{0}', {1}, '{2}', 2, '{3:yyyy-MM-dd HH:mm:ss}')",
                Guid.NewGuid(), anna, test, DateTime.Now.AddYears(-4)));
            List<Guid> preDeleted = BOStatusMaintenance.PreDeleteStatuses(mandator);
            int dailyLog = Convert.ToInt32(_db.Server.Scalar(string.Format("SELECT dailyLog_id FROM tblPreDeletionDetail WHERE status_id = '{0}'", preDeleted[0])));

            int total;
            // The arguments are the run, the search text, an item id, an item type, the page index
            // and the page size. Page 0 of size 2 returns two rows, and total reports all 3.
            DataTable page = BOStatusMaintenance.GetPreDeletionStatuses(dailyLog, null, null, null, 0, 2, out total);
            Assert.Equal(3, total);
            // The assertion expects anna's two rows first, so the rows are ordered by user name.
            Assert.Equal(new[] { annaLogin, annaLogin }, page.Rows.Cast<DataRow>().Select(r => (string)r["userName"]));
            // Page index 1 holds the one row left over: 3 rows minus the 2 on page 0.
            Assert.Single(BOStatusMaintenance.GetPreDeletionStatuses(dailyLog, null, null, null, 1, 2, out total).Rows.Cast<DataRow>());
            // "arndt" alone would match both of anna's rows and "quiz" alone one row. Only the
            // quiz row comes back, so the search is case-insensitive and every word must match,
            // across last name and title.
            Assert.Equal(new[] { "Lifting quiz" }, BOStatusMaintenance.GetPreDeletionStatuses(dailyLog, "arndt quiz", null, null, 0, 10, out total).Rows.Cast<DataRow>().Select(r => (string)r["itemTitle"]));
            // Filtering by the video's id keeps both users' video rows.
            Assert.Equal(2, BOStatusMaintenance.GetPreDeletionStatuses(dailyLog, null, video, null, 0, 10, out total).Rows.Count);
            // Filtering by the Test item type leaves only anna's quiz status.
            Assert.Equal(1, BOStatusMaintenance.GetPreDeletionStatuses(dailyLog, null, null, (int)ItemType.Test, 0, 10, out total).Rows.Count);

            // The values are distinct (item id, title) pairs for titles containing the search
            // text, sorted by title.
            Assert.Equal(new[] { Tuple.Create(test, "Lifting quiz"), Tuple.Create(video, "Lifting safely") }, BOStatusMaintenance.GetItemTitleFilterValues(dailyLog, "lifting", 0, 10));
            // With size 10, the argument 1 still returns the second title, so here it is a row
            // offset, not a page index as in GetPreDeletionStatuses.
            Assert.Equal(new[] { "Lifting safely" }, BOStatusMaintenance.GetItemTitleFilterValues(dailyLog, "lifting", 1, 10).Select(t => t.Item2));
            // "safety" is a substring of neither "Lifting quiz" nor "Lifting safely", so the list
            // is empty.
            Assert.Empty(BOStatusMaintenance.GetItemTitleFilterValues(dailyLog, "safety", 0, 10));
        }
    }
}
