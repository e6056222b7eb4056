/*
 * Runs SQL scripts through ScriptExecuter against the shared test database. A script split at GO
 * lines, written in either case, is expected to run batch by batch, and a failing batch is
 * expected to undo the batches of the same script that ran before it.
 */
using System.Data.SqlClient;
using Veldabex.DataAccess;
using Xunit;

namespace Veldabex.Tests
{
    [Collection("Database")]
    public class ScriptExecuterTests
    {
        private readonly DatabaseFixture _db;

        public ScriptExecuterTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void RunsTheBatchesOfAScriptAndRollsAllBackWhenOneFails()
        {
            var server = _db.Server;

            new ScriptExecuter().ProcessBatch(
                "CREATE TABLE tblScriptRun (id int, name nvarchar(50))\r\nGO\r\n" +
                "INSERT INTO tblScriptRun VALUES (1, 'eins')\r\ngo\r\n" +
                "INSERT INTO tblScriptRun VALUES (2, 'zwei')\r\n");

            // The two INSERT batches after the CREATE TABLE give two rows.
            Assert.Equal(2L, System.Convert.ToInt64(server.Scalar("SELECT count(*) FROM tblScriptRun")));

            var error = Assert.ThrowsAny<System.Exception>(() => new ScriptExecuter().ProcessBatch(
                "INSERT INTO tblScriptRun VALUES (3, 'drei')\r\nGO\r\n" +
                "INSERT INTO tblNotThere VALUES (4)\r\nGO\r\n" +
                "INSERT INTO tblScriptRun VALUES (5, 'fuenf')\r\n"));

            Assert.Contains("Script error beginning at line 3", error.Message);
            Assert.IsType<SqlException>(error.InnerException);
            // The count stays at 2: the row 3 insert of the failing script's first batch is rolled
            // back too.
            Assert.Equal(2L, System.Convert.ToInt64(server.Scalar("SELECT count(*) FROM tblScriptRun")));
        }
    }
}
