/*
 * Drives the library's SCORM run-time through reflection, the way the web application's API calls
 * would, and checks what it leaves in the database. Each test builds ScormSco objects for a user,
 * theme and SCO identifier, sets data-model values, then commits or finishes. The results are read
 * back through BOScormData, BOCorrections and direct SQL on the shared DatabaseFixture.
 * CreateTheme writes a three-node course structure, so that progress, exam results and the status
 * history can be worked out. ItemLocks grants every lock the run-time asks for.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Veldabex.BizObjects;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// Joins the xUnit "Database" collection, so these tests share one DatabaseFixture and do not
    /// run in parallel with the other classes of that collection.
    /// </summary>
    [Collection("Database")]
    public class ScormTests
    {
        private readonly DatabaseFixture _db;

        public ScormTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void ScoValuesAreCommittedReadBackAndChangedUntilTheSessionFinishes()
        {
            Guid themeId = Guid.NewGuid();
            string logon = DatabaseFixture.UniqueName("scorm");
            // First and last name are given so that the student name the run-time builds can be
            // checked below.
            int userId = _db.CreateUser(_db.DefaultMandator, logon, firstName: "Erika", lastName: "Muster");

            var sco = new ScormSco(userId, themeId, "SCO_1");
            // The test expects the student id to be the logon and the name in "last, first" form.
            Assert.Equal((logon, "Muster, Erika"), (sco.GetValue("cmi.core.student_id"), sco.GetValue("cmi.core.student_name")));
            sco.SetValue("cmi.core.lesson_status", "incomplete");
            sco.SetValue("cmi.core.score.raw", "75");
            sco.SetValue("cmi.suspend_data", "page=3");
            sco.SetValue("cmi.objectives.0.id", "obj_1");
            sco.SetValue("cmi.student_preference.language", "de");
            sco.SetValue("cmi.comments", "comment " + themeId);
            // The row is expected in tblSCORMSessionValues, marked as set by the SCO, before
            // Commit is called. The theme id in the comment makes the value unique to this test
            // run.
            Assert.Equal(1, Convert.ToInt32(_db.Server.Scalar($"SELECT bSetBySCO FROM tblSCORMSessionValues WHERE Name = 'cmi.comments' AND Data = 'comment {themeId}'")));
            Assert.True(sco.Commit().Success);

            Assert.Equal("75", BOScormData.GetSCORMValue("cmi.core.score.raw", themeId, "SCO_1", userId));
            Assert.Equal("page=3", BOScormData.GetSCORMValue("cmi.suspend_data", themeId, "SCO_1", userId));
            // An empty SCO identifier is passed here: the test expects the language preference to
            // be readable without naming the SCO.
            Assert.Equal("de", BOScormData.GetSCORMValue("cmi.student_preference.language", themeId, "", userId));
            var session = BOScormData.GetCurrentThemeSession(themeId, userId);
            // Commit alone leaves the theme session open, with no end date.
            Assert.True(session.IsNull("endDate"));

            sco.SetValue("cmi.core.lesson_status", "completed");
            Assert.True(sco.Finish().Success);
            sco.Remove();

            // A null SCO reads the value across all SCOs. The single row shows that the second
            // lesson_status replaced the first rather than adding a row.
            var statuses = BOScormData.GetSCORMValues("cmi.core.lesson_status", themeId, null, userId).Tables[0];
            Assert.Equal("completed", Assert.Single(statuses.Rows.Cast<DataRow>())["data"]);
            var sessions = BOScormData.GetThemeSessions(themeId, userId);
            // Finish closed the one session that Commit had opened, rather than starting another.
            Assert.False(Assert.Single(sessions.Rows.Cast<DataRow>()).IsNull("endDate"));

            // the next start of the SCO continues with the committed values
            var again = new ScormSco(userId, themeId, "SCO_1");
            Assert.Equal("completed", again.GetValue("cmi.core.lesson_status"));
            // The count is not set anywhere; it is expected to follow from the one stored
            // objective, index 0.
            Assert.Equal("1", again.GetValue("cmi.objectives._count"));
            Assert.Equal("obj_1", again.GetValue("cmi.objectives.0.id"));
            string pseudonym = again.UserPseudonym;
            Assert.False(string.IsNullOrEmpty(pseudonym));
            // The pseudonym is expected to depend on user and theme only: another SCO of the same
            // theme gets the same one.
            Assert.Equal(pseudonym, new ScormSco(userId, themeId, "SCO_2").UserPseudonym);
        }

        [Fact]
        public void ValuesTheDataModelRefusesAreReportedAndTheStoredValuesStay()
        {
            Guid themeId = Guid.NewGuid();
            // The test creates no user row for this id; the values are set and read back by the id
            // alone.
            const int userId = 91502;

            var sco = new ScormSco(userId, themeId, "SCO_1");
            sco.SetValue("cmi.suspend_data", "page=1");
            sco.SetValue("cmi.core.lesson_status", "incomplete");
            // 4097 characters is one more than the 4096 that SCORM 1.2 allows for suspend_data.
            int error = sco.SetValueError("cmi.suspend_data", new string('x', 4097));
            int statusError = sco.SetValueError("cmi.core.lesson_status", "not attempted");
            // Commit still succeeds after two refused sets; only the values that were taken are
            // stored.
            Assert.True(sco.Commit().Success);

            Assert.Equal(405, error); // incorrect data type
            Assert.Equal("page=1", BOScormData.GetSCORMValue("cmi.suspend_data", themeId, "SCO_1", userId));
            Assert.Equal(405, statusError);
            Assert.Equal("incomplete", BOScormData.GetSCORMValue("cmi.core.lesson_status", themeId, "SCO_1", userId));
        }

        [Fact]
        public void ResultsAndProgressInAThemeAreWorkedOutFromTheCommittedScoValuesAndDeletedWithTheUsersData()
        {
            // The theme has the ORG root, the exam SCO_1 with mastery score 80 and the lesson
            // SCO_2.
            Guid themeId = CreateTheme(out int userId);

            var exam = new ScormSco(userId, themeId, "SCO_1");
            exam.SetValue("cmi.core.lesson_status", "passed");
            exam.SetValue("cmi.core.score.raw", "85");
            Assert.True(exam.Finish().Success);
            exam.Remove();
            var lesson = new ScormSco(userId, themeId, "SCO_2");
            lesson.SetValue("cmi.core.lesson_status", "incomplete");
            Assert.True(lesson.Commit().Success);
            lesson.Remove();

            DataTable results = BOScormData.SelectStructureWithSCORMInfoAndUserResults(themeId, BOScormData.MasteryscoreHandling.DoNotChange, userId, null,
                out double completedPercent, out int exercises, out int exams);
            // 50.0 is one of the two trackable SCOs finished, because the non-trackable ORG row is
            // not counted. The expected counts are 0 exercises and 1 exam, since only SCO_1 is
            // marked as an exam.
            Assert.Equal((50.0, 0, 1), (completedPercent, exercises, exams));
            // The rows follow the sortOrder that CreateTheme gives them: 0, 1, 2.
            Assert.Equal(new[] { "ORG", "SCO_1", "SCO_2" }, results.Rows.Cast<DataRow>().Select(r => (string)r["ref_id"]));
            DataRow examRow = results.Rows[1];
            // A score of 85 is above the mastery score of 80 on SCO_1. The expected exam result is
            // 1, and the status stays "passed" under DoNotChange.
            Assert.Equal(("passed", 1, 85.0), ((string)examRow["status"], (int)examRow["examResult"], (double)examRow["examScore"]));
            Assert.Equal("incomplete", results.Rows[2]["status"]);

            // the session of the lesson is still open: its own results are those of the lesson only
            DataRow open = BOScormData.GetCurrentThemeSession(themeId, userId);
            Assert.Equal(userId, Convert.ToInt32(BOScormData.GetThemeSession((Guid)open["id"])["user_id"]));
            // Limited to this session, only the "incomplete" lesson counts, so the percentage
            // drops from 50.0 to 0.0.
            BOScormData.SelectStructureWithSCORMInfoAndUserResults(themeId, BOScormData.MasteryscoreHandling.DoNotChange, userId, (Guid)open["id"], out completedPercent, out _, out _);
            Assert.Equal(0.0, completedPercent);

            DataRow state = BOScormData.GetCertificateState(themeId, userId);
            // Two SCOs because the ORG row is left out; one completed of two gives 50.0.
            Assert.Equal((2, 1, 50.0), (Convert.ToInt32(state["scoCount"]), Convert.ToInt32(state["completedScoCount"]), Convert.ToDouble(state["completedPercent"])));
            // A return of 0 means a date was found. The check below only needs the date to be
            // recent.
            Assert.Equal(0, BOScormData.GetDateOfLastScormSession(userId, themeId, "SCO_2", out DateTime last));
            Assert.True(last > DateTime.Now.AddMinutes(-5));
            Assert.True(BOScormData.DoesScormSessionExistForUserAndItem(userId, themeId, out List<string> themes));
            // The list holds the theme titles with sessions; "Brandschutz" is the title
            // CreateTheme gives the theme.
            Assert.Equal(new[] { "Brandschutz" }, themes);

            // Values and sessions of this user and theme are removed. Each later read shows the
            // empty state: null, no rows, false, and -1 for the date.
            BOScormData.DeleteScormDataPhysical(themeId, userId);
            Assert.Null(BOScormData.GetSCORMValue("cmi.core.lesson_status", themeId, "SCO_1", userId));
            Assert.Empty(BOScormData.GetThemeSessions(themeId, userId).Rows);
            Assert.False(BOScormData.DoesScormSessionExistForUserAndItem(userId, themeId, out themes));
            Assert.Equal(-1, BOScormData.GetDateOfLastScormSession(userId, themeId, null, out _));
        }

        [Fact]
        public void TheLearnersStatusInTheThemeFollowsHisCommittedScoValues()
        {
            Guid themeId = CreateTheme(out int userId);
            // A shared FROM clause for Count, limited to this user's history rows for the theme.
            string history = string.Format("FROM tblStatusUserItemHistory WHERE user_id = {0} AND item_id = '{1}'", userId, themeId);

            var exam = new ScormSco(userId, themeId, "SCO_1");
            exam.SetValue("cmi.core.lesson_status", "incomplete");
            Assert.True(exam.Commit().Success);
            // After one committed "incomplete", the expected status in the history is 1.
            Assert.Equal(1, Convert.ToInt32(BOCorrections.GetUserItemHistoryStatus(themeId, userId)["status"]));
            exam.SetValue("cmi.core.lesson_status", "passed");
            exam.SetValue("cmi.core.score.raw", "90");
            Assert.True(exam.Finish().Success);
            exam.Remove();
            Assert.Equal(2, Count(history)); // still in progress, with a score now

            var lesson = new ScormSco(userId, themeId, "SCO_2");
            lesson.SetValue("cmi.core.lesson_status", "completed");
            lesson.SetValue("cmi.core.score.raw", "70");
            Assert.True(lesson.Commit().Success);
            Guid themeSession = (Guid)BOScormData.GetCurrentThemeSession(themeId, userId)["id"];
            DataRow passed = BOCorrections.GetUserItemHistoryStatus(themeId, userId);
            // Status 2 is expected, with a score of 80.0, the mean of the two raw scores 90 and
            // 70. The row is tied to the theme session that is still open.
            Assert.Equal((2, 80.0, themeSession), (Convert.ToInt32(passed["status"]), Convert.ToDouble(passed["score"]), (Guid)passed["session_id"]));
            string passedRow = string.Format("{0} AND id = '{1}'", history, passed["id"]);
            // The history row records the reason that ScormSco.Commit passes to the run-time.
            Assert.Equal((int)StatusChangeReasons.LMSAPIiProcessRequest, Convert.ToInt32(_db.Server.Scalar("SELECT createdReason_id " + passedRow)));
            // Three rows are expected, of which only the newest has no end date.
            Assert.Equal((3, 1), (Count(history), Count(history + " AND endDate IS NULL")));
            // The previous row ends exactly when the new one starts, so the history rows form an
            // unbroken chain.
            Assert.Equal(1, Count(history + " AND endDate = (SELECT startDate " + passedRow + ")"));
            // Committing again without changes adds no history row; the count stays at 3.
            Assert.True(lesson.Commit().Success); // nothing changed
            Assert.Equal(3, Count(history));
            Assert.Equal(1, Count(string.Format("FROM tblStatusUserCourse WHERE UserId = {0} AND theme_id = '{1}' AND status = 2", userId, themeId)));

            lesson.SetValue("cmi.core.lesson_status", "failed");
            Assert.True(lesson.Finish().Success);
            lesson.Remove();
            // A finished "failed" lesson is expected to move the status to 3.
            Assert.Equal(3, Convert.ToInt32(BOCorrections.GetUserItemHistoryStatus(themeId, userId)["status"]));
        }

        /// <summary>
        /// Takes a FROM clause such as history and counts its rows.
        /// </summary>
        private int Count(string rows) => Convert.ToInt32(_db.Server.Scalar("SELECT count(*) " + rows));

        /// <summary>A WBT with the course structure as the import of the package writes it: the organisation, an exam and a lesson; and a learner.</summary>
        private Guid CreateTheme(out int userId)
        {
            // The author's mandator is returned through out and used for the learner, so both
            // belong to the same mandator.
            AppUser author = _db.CreateAuthor("wbt", out Mandator mandator, "Administrator");
            userId = _db.CreateUser(mandator, DatabaseFixture.UniqueName("scorm"));
            Guid themeId = DatabaseFixture.CreateItem(author, ItemType.Theme, "Brandschutz");
            Guid root = Guid.NewGuid();
            // One multi-row insert: the ORG root has no parent and is not trackable; SCO_1 is a
            // trackable exam with mastery score 80; SCO_2 is a trackable lesson with mastery score
            // 0. The ids tie the rows to the theme and to the root.
            _db.Server.Execute(string.Format("INSERT INTO tblThemeStructures (id, theme_id, parent_id, title, identifier, sortOrder, trackable, masteryscore, isExam) VALUES " +
                "('{0}', '{1}', NULL, 'Brandschutz', 'ORG', 0, 0, 0, 0), ('{2}', '{1}', '{0}', 'Pruefung', 'SCO_1', 1, 1, 80, 1), ('{3}', '{1}', '{0}', 'Loeschen', 'SCO_2', 2, 1, 0, 0)",
                root, themeId, Guid.NewGuid(), Guid.NewGuid()));
            return themeId;
        }

        /// <summary>
        /// A SCO's run-time session as the SCORM API of the web application (LMSGetValue, LMSSetValue, LMSCommit,
        /// LMSFinish; not in this repository) drives it: the run-time classes are internal to the library.
        /// </summary>
        private sealed class ScormSco
        {
            private const BindingFlags Internal = BindingFlags.Instance | BindingFlags.NonPublic;
            /// <summary>
            /// Loaded once per test run with throwOnError, so a missing type fails the first
            /// ScormSco construction instead of giving null.
            /// </summary>
            private static readonly Type DataType = typeof(BOScormData).Assembly.GetType("Veldabex.Scorm.ScormData", true);
            private readonly object _data;

            public ScormSco(int userId, Guid themeId, string sco)
            {
                // Calls the non-public constructor with (user id, theme id, SCO identifier, lock
                // manager). Each instance gets its own ItemLocks.
                _data = Activator.CreateInstance(DataType, Internal, null, new object[] { userId, themeId, sco, new ItemLocks() }, null);
            }

            public string GetValue(string name) => (string)Call("GetValue", name);

            public void SetValue(string name, string value) => Call("SetValue", name, value);

            /// <summary>The SCORM error code of a refused LMSSetValue (0: taken).</summary>
            public int SetValueError(string name, string value)
            {
                // Returns 0 when the value is taken; otherwise the SCORM error code carried by the
                // exception.
                try
                {
                    SetValue(name, value);
                    return 0;
                }
                catch (Exception e) when (e.GetType().Name == "ScormException")
                {
                    // The exception type is matched by name and its code is read through a
                    // non-public property.
                    return (int)e.GetType().GetProperty("GetSCORMError", Internal).GetValue(e);
                }
            }

            /// <summary>
            /// The second argument is null in both Commit and Finish; only the status-change reason
            /// differs.
            /// </summary>
            public Core.Result Commit() => (Core.Result)Call("Commit", StatusChangeReasons.LMSAPIiProcessRequest, null);

            public Core.Result Finish() => (Core.Result)Call("Finish", StatusChangeReasons.ScormSessionFinish, null);

            /// <summary>
            /// Found without binding flags, so Remove has to be a public instance method.
            /// </summary>
            public void Remove() => DataType.GetMethod("Remove").Invoke(_data, null);

            public string UserPseudonym => (string)DataType.GetProperty("UserPseudonym", Internal).GetValue(_data);

            private object Call(string method, params object[] args)
            {
                try
                {
                    // Single throws when no method, or more than one, has this name and parameter
                    // count, so overloads with the same count cannot be told apart here.
                    return DataType.GetMethods(Internal).Single(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(_data, args);
                }
                catch (TargetInvocationException e)
                {
                    // Rethrows the real exception with its own stack trace, so that tests and
                    // SetValueError see it instead of the reflection wrapper. The throw after it
                    // is never reached; it only ends the catch block.
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
        }

        /// <summary>The user-item lock the SCORM API hands the run-time, always granted here (one caller at a time).</summary>
        private sealed class ItemLocks : IUserItemLockManager
        {
            /// <summary>
            /// Every lock request succeeds at once and the timeout is ignored.
            /// </summary>
            public bool LockUserItem(int userId, int lockTimeoutMilliseconds, params Guid[] itemIds) => true;

            public bool UnlockUserItem(int userId, params Guid[] itemIds) => true;
        }
    }
}
