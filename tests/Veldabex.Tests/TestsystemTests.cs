/*
 * Checks how group tests are steered and how test results are read. The Test helper creates each
 * test as an item plus a tblTasTests row, and modules and an education offer connect tests to
 * users. Sessions, statuses, expiry and deletion dates and learning recommendations are inserted
 * straight into the test-system tables. The first test walks one group test through state updates,
 * client actions, result history and a status correction. The third test builds the target group,
 * education offer, module and test chain that the assignment, expiry and recommendation queries
 * follow to find the learner.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>Tests of the TAS test system: TAS writes tests, sessions and results (seeded here); Veldabex reads them and steers group tests.</summary>
    [Collection("Database")]
    public class TestsystemTests
    {
        /// <summary>
        /// This is the shared database fixture. Each test starts from its own mandator and so does
        /// not depend on rows left by other tests.
        /// </summary>
        private readonly DatabaseFixture _db;

        public TestsystemTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void GroupTestStateIsSavedAndChangedAndTheResultsOfTheTestAreRead()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Pruefung"));
            int trainerId = _db.CreateUser(mandator, DatabaseFixture.UniqueName("trainer"), role: "Administrator");
            int learnerId = _db.CreateUser(mandator, DatabaseFixture.UniqueName("lerner"));
            AppUser trainer = AppUser.Get(trainerId);
            // Only the first test is a group test, with player 2. The second, with player 1 and no
            // group flag, is there to show that non-group tests are left out.
            Guid testId = Test(trainer, "Erste Hilfe", 2, true), otherTestId = Test(trainer, "Brandschutz", 1, false);
            // ModuleItem needs the module's id, so the module is saved first. The items are then
            // assigned on a freshly loaded model with the same id and saved again.
            var module = new ModuleModel { Title = "Ersthelfer" };
            module.Save(trainer);
            var designed = new ModuleModel { Id = module.Id };
            designed.InitPageData(trainer);
            designed.ItemsAssigned = new List<ModuleItem>
            {
                new ModuleItem { ModuleId = module.Id.Value, ItemId = testId, SortOrder = 1 },
                new ModuleItem { ModuleId = module.Id.Value, ItemId = otherTestId, SortOrder = 2 }
            };
            designed.Save(trainer);
            Guid moduleId = module.Id.Value;
            Guid sessionId = Guid.NewGuid(), statusId = Guid.NewGuid();
            // The learner's session scores 80 and passes. The status history row links to that
            // session through session_id.
            _db.Server.Execute(string.Format("INSERT INTO tblTasTestSessions (id, test_id, user_id, module_id, startDate, score, passed) VALUES ('{0}', '{1}', {2}, '{3}', getdate(), 80, 1);" +
                "INSERT INTO tblStatusUserItemHistory (id, user_id, item_id, status, score, startDate, session_id) VALUES ('{4}', {2}, '{1}', 2, 80, getdate(), '{0}')",
                sessionId, testId, learnerId, moduleId, statusId));

            // The first update sets the Refresh client action with part and question index 0.
            BOTests.UpdateGroupTestState(testId, moduleId, 1, 0, 0, BOTests.WebPlayerClientAction.Refresh);
            // The second call passes part 1 and question 4 with a null action. The read-back below
            // still shows Refresh, so a null action leaves the stored one unchanged.
            BOTests.UpdateGroupTestState(testId, moduleId, 1, 1, 4, null);

            DataRow groupTest = BOTests.GetGroupTestsForModule(mandator.Id, moduleId, trainer).Rows.Cast<DataRow>().Single();
            Assert.Equal((testId, 1, 4, (int)BOTests.WebPlayerClientAction.Refresh),
                ((Guid)groupTest["test_id"], Convert.ToInt32(groupTest["testPartIndex"]), Convert.ToInt32(groupTest["questionIndex"]), Convert.ToInt32(groupTest["action_id"])));
            // player_id is read from the tblTasTests row written by the Test helper.
            Assert.Equal(2, BOTests.Select(testId, 1031)["player_id"]);
            // The trainer sees both tests, sorted by title.
            Assert.Equal(new[] { "Brandschutz", "Erste Hilfe" }, BOTests.Select(trainer).Rows.Cast<DataRow>().Select(r => (string)r["title"]));

            // The client action is stored per session, not per test.
            BOTests.SetTasWebPlayerClientAction(sessionId, BOTests.WebPlayerClientAction.Close);
            Assert.Equal(BOTests.WebPlayerClientAction.Close, BOTests.GetTasWebPlayerClientAction(sessionId));
            DataRow history = BOTests.GetTestHistoryForUser(AppUser.Get(learnerId)).Rows.Cast<DataRow>().Single();
            // The history row takes its title from the item and its score of 80 from the session.
            Assert.Equal(("Erste Hilfe", 80m), ((string)history["title"], Convert.ToDecimal(history["score"])));

            // an administrator corrects the learner's status in the test
            Assert.Equal(statusId, (Guid)BOCorrections.GetUserItemHistoryStatus(testId, learnerId)["id"]);
            Assert.True(BOCorrections.RemoveUserItemStatus(statusId));
            // After removal, no history status is left for that learner in that test.
            Assert.Null(BOCorrections.GetUserItemHistoryStatus(testId, learnerId));

            // a second learner takes part twice and opens the other test (no group test) of the module; the trainer tests elsewhere
            int secondId = _db.CreateUser(mandator, DatabaseFixture.UniqueName("lerner"));
            // The second learner has two sessions of the group test and one of the other test in
            // this module. The trainer's session belongs to a different, random module id.
            _db.Server.Execute(string.Format("INSERT INTO tblTasTestSessions (id, test_id, user_id, module_id, startDate) VALUES " +
                "('{0}', '{1}', {3}, '{4}', getdate()), ('{5}', '{1}', {3}, '{4}', getdate()), ('{6}', '{2}', {3}, '{4}', getdate()), ('{7}', '{1}', {8}, '{9}', getdate())",
                Guid.NewGuid(), testId, otherTestId, secondId, moduleId, Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), trainerId, Guid.NewGuid()));
            // The group test counts 2 distinct participants: the first learner and the second,
            // counted once despite two sessions. The trainer's other module is excluded. The
            // non-group test counts 0 even though it has a session.
            Assert.Equal((2, 0), (BOTests.GetGroupTestParticipantsCount(moduleId, testId), BOTests.GetGroupTestParticipantsCount(moduleId, otherTestId)));
            // Every test created by the helper has 10 questions, and an unknown test id gives 0.
            Assert.Equal((10, 0), (BOTests.GetQuestionCountForTestExecution(testId), BOTests.GetQuestionCountForTestExecution(Guid.NewGuid())));
        }

        [Fact]
        public void RemovingAStatusEntryThatIsGoneIsRefused()
        {
            // Removing a status id that does not exist returns false.
            Assert.False(BOCorrections.RemoveUserItemStatus(Guid.NewGuid()));
        }

        [Fact]
        public void TheUsersOfATestAndTheirResultsThatWereResetOrDeletedAreListed()
        {
            // Organisation supplies the mandator, an administrator and target groups for the chain
            // below.
            var org = new Organisation(_db, "Pruefung");
            AppUser admin = org.Admin;
            int learnerId = _db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("lerner"), lastName: "Albers");
            int firstAiders = org.CreateTargetGroup("Ersthelfer");
            // The learner reaches the test only through this target group membership.
            BOUser.AssignZielgruppe(learnerId, firstAiders, TgAssignmentType.Unknown, admin.UserId);
            Guid testId = Test(admin, "Erste Hilfe", 1, false);
            // the test reaches the target group through a module of its education offer
            var module = new ModuleModel { Title = "Ersthelfer" };
            module.Save(admin);
            var designed = new ModuleModel { Id = module.Id };
            designed.InitPageData(admin);
            designed.ItemsAssigned = new List<ModuleItem> { new ModuleItem { ModuleId = module.Id.Value, ItemId = testId, SortOrder = 1 } };
            designed.Save(admin);
            var offer = new EduOfferModel { Title = "Erste Hilfe am Arbeitsplatz" };
            offer.ModulesAssigned = new Dictionary<Guid, string> { { module.Id.Value, "Ersthelfer" } };
            offer.TargetGroupsAssigned = new Dictionary<int, string> { { firstAiders, "Ersthelfer" } };
            offer.Save(admin);
            // TAS: a result that was reset (the test is due again), a deleted session and the current result with learning recommendations
            Guid reset = Guid.NewGuid(), deleted = Guid.NewGuid(), current = Guid.NewGuid();
            // There are three sessions. The reset one is 30 days old, passed with 90 and expired 2
            // days ago. The deleted one is 20 days old, failed with 40 and was deleted a day
            // later. The current one is 1 day old and failed with 60. The recommendation row with
            // no item belongs to the current session.
            _db.Server.Execute(string.Format("INSERT INTO tblTasTestSessions (id, test_id, user_id, startDate, score, passed, expired, deleted) VALUES " +
                "('{0}', '{3}', {4}, dateadd('day', -30, getdate()), 90, 1, dateadd('day', -2, getdate()), NULL), " +
                "('{1}', '{3}', {4}, dateadd('day', -20, getdate()), 40, 0, NULL, dateadd('day', -19, getdate())), " +
                "('{2}', '{3}', {4}, dateadd('day', -1, getdate()), 60, 0, NULL, NULL);" +
                "INSERT INTO tblLearningRecommendationsByTestSession (testsession_id, user_id, item_id) VALUES ('{2}', {4}, NULL)",
                reset, deleted, current, testId, learnerId));
            AppUser learner = AppUser.Get(learnerId);

            DataRow user = BOTests.GetAssignedUsersForTest(testId, "Albers", admin.UserId, firstAiders.ToString()).Rows.Cast<DataRow>().Single();
            // sessionCount 2 counts the reset and current sessions but not the deleted one. The
            // score of 60 comes from the newest session.
            Assert.Equal((learnerId, 2, 60m), (Convert.ToInt32(user["user_id"]), Convert.ToInt32(user["sessionCount"]), Convert.ToDecimal(user["score"])));
            // A target group id that the learner is not in filters the user out.
            Assert.Empty(BOTests.GetAssignedUsersForTest(testId, "Albers", admin.UserId, (firstAiders + 1000).ToString()).Rows);
            DataRow info = BOTests.GetInfoDetails(testId, learnerId, module.Id, null);
            // lastPassed is false because the newest session, scored 60, failed, even though the
            // older reset session passed.
            Assert.Equal(("Erste Hilfe", 2, false), ((string)info["title"], Convert.ToInt32(info["sessionCount"]), (bool)info["lastPassed"]));

            // Only the test with the expired session appears among the reset tests.
            Assert.Equal(testId, (Guid)BOTests.GetAllResetTests(admin).Rows.Cast<DataRow>().Single()["test_id"]);
            Assert.Equal(learnerId, Convert.ToInt32(BOTests.GetUsersWithExpiredTestsForTargetGroup(firstAiders).Rows.Cast<DataRow>().Single()["user_id"]));
            // Only the session with an expiry date counts as expired for the learner.
            Assert.Equal(reset, (Guid)BOTests.GetExpiredTestsForUser(learnerId, firstAiders, 1031).Rows.Cast<DataRow>().Single()["testsession_id"]);
            Assert.Equal(deleted, (Guid)BOTests.GetDeletedTestForUser(learner, testId.ToString()).Rows.Cast<DataRow>().Single()["testsession_id"]);
            // Deleted and reset sessions are listed together, with the deleted one expected first.
            Assert.Equal(new[] { deleted, reset }, BOTests.GetResetOrDeletedTestForUser(learner, testId.ToString()).Rows.Cast<DataRow>().Select(r => (Guid)r["testsession_id"]));

            LearnerDesktopTests.DeployLearnerMenu(); // the rooms the tile's link is opened in
            // The recommendation attached to the current session yields a tile for the test
            // itself. The identity function stands in for the resource lookup.
            Assert.Equal(testId, BOTests.GetLearningRecommendationItemTileEntries(learnerId, org.Mandator.Id, 5, key => key, "https://lms.example.org/", new Uri("https://lms.example.org/")).Single().Id);
            // The second argument excludes an id from the name count: Guid.Empty excludes nothing
            // and gives 1, while excluding the test itself gives 0.
            Assert.Equal((1, 0), (BOTests.GetTasTestCount4Name(org.Mandator.Id, Guid.Empty, "Erste Hilfe"), BOTests.GetTasTestCount4Name(org.Mandator.Id, testId, "Erste Hilfe")));
            int count = 0;
            // count is passed by ref and receives the total number of matches for the Test type
            // and the text "Erste".
            DataTable correctable = BOItems.GetAvailableItemsForCorrection(org.Mandator.Id, false, new List<ItemType> { ItemType.Test }, new List<ItemType>(), "Erste", null, null, null, null, ref count);
            Assert.Equal((testId, 1), ((Guid)correctable.Rows.Cast<DataRow>().Single()["id"], count));
        }

        /// <summary>A test: its item made in Veldabex, its test data as TAS writes it.</summary>
        private Guid Test(AppUser author, string title, int playerId, bool isGroupTest)
        {
            // The item is saved first so that its id exists for the tblTasTests row.
            var item = new ItemModel { ItemType = ItemType.Test, Title = title };
            item.Save(author);
            // internalName takes the title. questionCount is fixed at 10, the value the
            // question-count assertion expects.
            _db.Server.Execute(string.Format("INSERT INTO tblTasTests (id, internalName, player_id, isGroupTest, questionCount) VALUES ('{0}', '{1}', {2}, {3}, 10)",
                item.Id, title, playerId, isGroupTest ? 1 : 0));
            return item.Id.Value;
        }
    }
}
