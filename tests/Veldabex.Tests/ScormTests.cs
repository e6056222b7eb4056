using System;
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
            int userId = _db.CreateUser(_db.DefaultMandator, logon, firstName: "Erika", lastName: "Muster");

            var sco = new ScormSco(userId, themeId, "SCO_1");
            Assert.Equal((logon, "Muster, Erika"), (sco.GetValue("cmi.core.student_id"), sco.GetValue("cmi.core.student_name")));
            sco.SetValue("cmi.core.lesson_status", "incomplete");
            sco.SetValue("cmi.core.score.raw", "75");
            sco.SetValue("cmi.suspend_data", "page=3");
            sco.SetValue("cmi.objectives.0.id", "obj_1");
            sco.SetValue("cmi.student_preference.language", "de");
            Assert.True(sco.Commit().Success);

            Assert.Equal("75", BOScormData.GetSCORMValue("cmi.core.score.raw", themeId, "SCO_1", userId));
            Assert.Equal("page=3", BOScormData.GetSCORMValue("cmi.suspend_data", themeId, "SCO_1", userId));
            Assert.Equal("de", BOScormData.GetSCORMValue("cmi.student_preference.language", themeId, "", userId));
            var session = BOScormData.GetCurrentThemeSession(themeId, userId);
            Assert.True(session.IsNull("endDate"));

            sco.SetValue("cmi.core.lesson_status", "completed");
            Assert.True(sco.Finish().Success);
            sco.Remove();

            var statuses = BOScormData.GetSCORMValues("cmi.core.lesson_status", themeId, null, userId).Tables[0];
            Assert.Equal("completed", Assert.Single(statuses.Rows.Cast<DataRow>())["data"]);
            var sessions = BOScormData.GetThemeSessions(themeId, userId);
            Assert.False(Assert.Single(sessions.Rows.Cast<DataRow>()).IsNull("endDate"));

            // the next start of the SCO continues with the committed values
            var again = new ScormSco(userId, themeId, "SCO_1");
            Assert.Equal("completed", again.GetValue("cmi.core.lesson_status"));
            Assert.Equal("1", again.GetValue("cmi.objectives._count"));
            Assert.Equal("obj_1", again.GetValue("cmi.objectives.0.id"));
            string pseudonym = again.UserPseudonym;
            Assert.False(string.IsNullOrEmpty(pseudonym));
            Assert.Equal(pseudonym, new ScormSco(userId, themeId, "SCO_2").UserPseudonym);
        }

        [Fact]
        public void SuspendDataLongerThanTheDataModelAllowsIsRefusedAndTheStoredValueStays()
        {
            Guid themeId = Guid.NewGuid();
            const int userId = 91502;

            var sco = new ScormSco(userId, themeId, "SCO_1");
            sco.SetValue("cmi.suspend_data", "page=1");
            int error = sco.SetValueError("cmi.suspend_data", new string('x', 4097));
            Assert.True(sco.Commit().Success);

            Assert.Equal(405, error); // incorrect data type
            Assert.Equal("page=1", BOScormData.GetSCORMValue("cmi.suspend_data", themeId, "SCO_1", userId));
        }

        /// <summary>
        /// A SCO's run-time session as the SCORM API of the web application (LMSGetValue, LMSSetValue, LMSCommit,
        /// LMSFinish; not in this repository) drives it: the run-time classes are internal to the library.
        /// </summary>
        private sealed class ScormSco
        {
            private const BindingFlags Internal = BindingFlags.Instance | BindingFlags.NonPublic;
            private static readonly Type DataType = typeof(BOScormData).Assembly.GetType("Veldabex.Scorm.ScormData", true);
            private readonly object _data;

            public ScormSco(int userId, Guid themeId, string sco)
            {
                _data = Activator.CreateInstance(DataType, Internal, null, new object[] { userId, themeId, sco, new ItemLocks() }, null);
            }

            public string GetValue(string name) => (string)Call("GetValue", name);

            public void SetValue(string name, string value) => Call("SetValue", name, value);

            /// <summary>The SCORM error code of a refused LMSSetValue (0: taken).</summary>
            public int SetValueError(string name, string value)
            {
                try
                {
                    SetValue(name, value);
                    return 0;
                }
                catch (Exception e) when (e.GetType().Name == "ScormException")
                {
                    return (int)e.GetType().GetProperty("GetSCORMError", Internal).GetValue(e);
                }
            }

            public Core.Result Commit() => (Core.Result)Call("Commit", StatusChangeReasons.LMSAPIiProcessRequest, null);

            public Core.Result Finish() => (Core.Result)Call("Finish", StatusChangeReasons.ScormSessionFinish, null);

            public void Remove() => DataType.GetMethod("Remove").Invoke(_data, null);

            public string UserPseudonym => (string)DataType.GetProperty("UserPseudonym", Internal).GetValue(_data);

            private object Call(string method, params object[] args)
            {
                try
                {
                    return DataType.GetMethods(Internal).Single(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(_data, args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
        }

        /// <summary>The user-item lock the SCORM API hands the run-time, always granted here (one caller at a time).</summary>
        private sealed class ItemLocks : IUserItemLockManager
        {
            public bool LockUserItem(int userId, int lockTimeoutMilliseconds, params Guid[] itemIds) => true;

            public bool UnlockUserItem(int userId, params Guid[] itemIds) => true;
        }
    }
}
