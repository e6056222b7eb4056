/*
 * Runs the built CleanupUsers.exe against a SqlServerStandIn database seeded with two mandators
 * and their target groups and users. The tests check the printed text and the group memberships
 * and blocked flags the run leaves behind. Each test builds its own config through Settings and
 * gets its own runner folder, into which the user list is written. Seeding must happen before Run.
 * Groups and Blocked read the results back from the same server.
 */
using System;
using System.IO;
using Xunit;

namespace Veldabex.Tests
{
    public class CleanupUsersTests
    {
        // a port where no server listens
        private const string NoServer = "Server=127.0.0.1,1;Database=veldabex;User ID=sa;Password=x;Pooling=false;Connect Timeout=3";

        private const string Firma = "6d1c2f0e-3a4b-4c5d-8e9f-0a1b2c3d4e5f";
        private const string Andere = "0b9c8d7e-6f5a-4b3c-9d2e-1f0a9b8c7d6e";

        /// <summary>
        /// Firma owns groups 10 to 12, and Andere has its own group 20 with the same title,
        /// Ausgeschieden, so the title alone does not single out the cleanup group. Among Firma's
        /// users, carl (4) starts blocked and in groups 10 and 12, ben is in 11, dora is in 12 and
        /// anna is in none. The administrator has securityId 50.
        /// </summary>
        private static readonly string SeedSql = $@"
INSERT INTO tableMandators (id, name) VALUES ('{Firma}', 'Firma'), ('{Andere}', 'Andere');
INSERT INTO tblTargetGroups (id, title, mandator_id) VALUES
    (10, 'Ausgeschieden', '{Firma}'), (11, 'Vertrieb', '{Firma}'), (12, 'Technik', '{Firma}'), (20, 'Ausgeschieden', '{Andere}');
INSERT INTO tableUsers (intUserCn, descUserCn, mandator_id, securityId, importer_id, blocked) VALUES
    (1, 'administrator', '{Firma}', 50, 0, 0), (2, 'anna', '{Firma}', 10, 0, 0), (3, 'ben', '{Firma}', 10, 0, 0),
    (4, 'carl', '{Firma}', 10, 0, 1), (5, 'dora', '{Firma}', 10, 0, 0), (6, 'emil', '{Andere}', 10, 0, 0);
INSERT INTO tblUsersTargetGroups (UserCn, targetGroup_id) VALUES (3, 11), (4, 10), (4, 12), (5, 12);";

        private static void Seed(SqlServerStandIn server)
        {
            server.Execute(SeedSql);
        }

        /// <summary>
        /// The appSettings fragment for Firma: maxMoves becomes maxalloweddeletionswithouterror,
        /// and cleanupGroup becomes the title of the cleanup group.
        /// </summary>
        private static string Settings(int maxMoves, string cleanupGroup = "Ausgeschieden") =>
            "<add key=\"mandator\" value=\"Firma\" />" +
            $"<add key=\"cleanupTargetGroupName\" value=\"{cleanupGroup}\" />" +
            "<add key=\"descUserCnPos\" value=\"0\" />" +
            "<add key=\"removeUsersFromAllTargetGroups\" value=\"true\" />" +
            "<add key=\"blockUnblockUsers\" value=\"true\" />" +
            $"<add key=\"maxalloweddeletionswithouterror\" value=\"{maxMoves}\" />";

        /// <summary>
        /// Returns the user's group ids in ascending order as one string. Convert.ToString turns a
        /// null result into an empty string, which is the form the asserts use for no groups.
        /// </summary>
        private static string Groups(SqlServerStandIn server, int user) =>
            Convert.ToString(server.Scalar($"SELECT group_concat(targetGroup_id) FROM (SELECT targetGroup_id FROM tblUsersTargetGroups WHERE UserCn = {user} ORDER BY 1)"));

        private static long Blocked(SqlServerStandIn server, int user) =>
            Convert.ToInt64(server.Scalar($"SELECT blocked FROM tableUsers WHERE intUserCn = {user}"));

        [Fact]
        public void MovesTheUsersTheListDoesNotName()
        {
            // seeded as the README's run by hand does it: a seed script the stand-in runs at its start (--init)
            string seed = Path.GetTempFileName();
            File.WriteAllText(seed, SeedSql);
            using (var server = new SqlServerStandIn(seed))
            using (var runner = new CleanupUsersRunner(server.ConnectionString, Settings(10)))
            {
                // The first field of each line names the user and may differ in case: Anna still
                // matches anna. The unlisted Firma users ben and dora are the ones moved, which
                // stays within the limit of 10.
                string list = runner.WriteFile("users.csv", "Anna;Anna Alt\ncarl;Carl Clever\n");

                string output = runner.Run($"-c={list}");

                Assert.Contains("Program stopped.", output);
                Assert.Equal("10", Groups(server, 3));   // ben: moved, taken out of Vertrieb, blocked
                Assert.Equal(1, Blocked(server, 3));
                Assert.Equal("10", Groups(server, 5));   // dora: moved, taken out of Technik
                Assert.Equal(1, Blocked(server, 5));
                Assert.Equal("12", Groups(server, 4));   // carl is listed: taken out of Ausgeschieden, unblocked
                Assert.Equal(0, Blocked(server, 4));
                Assert.Equal("", Groups(server, 2));     // anna is listed and stays as she is
                Assert.Equal(0, Blocked(server, 2));
                Assert.Equal("", Groups(server, 1));     // administrator is never moved
                Assert.Equal("", Groups(server, 6));     // a user of another mandator is not touched
                Assert.Equal(0, Blocked(server, 6));
            }
            // Deleted only after the server has been disposed.
            File.Delete(seed);
        }

        [Fact]
        public void ReadsAnEncryptedConnectionString()
        {
            // a DefaultDB without the word "server" is read as encrypted with the key Database knows
            var krypto = new Veldabex.DataAccess.Krypto { Key = "YOUR_CONNECTION_STRING_KEY", Base64 = true, KryptoServiceProvider = "TripleDES" };
            using (var server = new SqlServerStandIn())
            {
                // The server's plain connection string is encrypted, and the result becomes
                // DefaultDB, so the run reaches the database only if CleanupUsers decrypts it with
                // the same key and settings.
                krypto.Source = server.ConnectionString;
                krypto.EncryptStringToString();
                using (var runner = new CleanupUsersRunner(krypto.EncryptedString, Settings(10)))
                {
                    // Seeding after the runner exists is fine, because the data only has to be
                    // there before Run.
                    Seed(server);

                    runner.Run($"-c={runner.WriteFile("users.csv", "anna\ncarl\n")}");

                    // Ben being in group 10 shows that the decrypted string reached the seeded
                    // database.
                    Assert.Equal("10", Groups(server, 3));
                }
            }
        }

        [Fact]
        public void MovesNobodyWhenMoreUsersThanAllowedWouldMove()
        {
            using (var server = new SqlServerStandIn())
            using (var runner = new CleanupUsersRunner(server.ConnectionString, Settings(2)))
            {
                Seed(server);
                string list = runner.WriteFile("users.csv", "anna\ncarl\n");

                // With a limit of 2, the run reports the limit exceeded, and the checked users
                // keep their groups: ben stays in Vertrieb and unblocked, and dora stays in
                // Technik.
                string output = runner.Run($"-c={list}");

                Assert.Contains("have exceeded the maximum configuration value #2", output);
                Assert.Equal("11", Groups(server, 3));
                Assert.Equal(0, Blocked(server, 3));
                Assert.Equal("12", Groups(server, 5));
            }
        }

        [Fact]
        public void AnUnknownMandatorOrTargetGroupEndsTheRun()
        {
            using (var server = new SqlServerStandIn())
            using (var runner = new CleanupUsersRunner(server.ConnectionString, Settings(10)))
            using (var otherGroup = new CleanupUsersRunner(server.ConnectionString, Settings(10, "Gibtsnicht")))
            {
                Seed(server);

                // -m replaces the configured mandator for this run.
                string unknownMandator = runner.Run($"-c={runner.WriteFile("users.csv", "anna\n")}", "-m=Niemand");
                string unknownGroup = otherGroup.Run($"-c={otherGroup.WriteFile("users.csv", "anna\n")}");

                Assert.Contains("Unable to find mandator Niemand", unknownMandator);
                Assert.Contains("Program stopped.", unknownMandator);
                Assert.Contains("Unable to find targetgroup Gibtsnicht", unknownGroup);
                // Neither failed run moved ben.
                Assert.Equal("11", Groups(server, 3));
            }
        }

        [Fact]
        public void AnOverrideFileReplacesTheSettings()
        {
            using (var server = new SqlServerStandIn())
            using (var runner = new CleanupUsersRunner(server.ConnectionString, Settings(10)))
            {
                Seed(server);
                // A full configuration whose appSettings repeat Settings(10) with
                // blockUnblockUsers turned off.
                string overrides = runner.WriteFile("override.config",
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                    Settings(10).Replace("\"blockUnblockUsers\" value=\"true\"", "\"blockUnblockUsers\" value=\"false\"") +
                    "</appSettings></configuration>");

                string output = runner.Run($"-c={runner.WriteFile("users.csv", "anna\ncarl\n")}", $"-o={overrides}");

                // The printed blockUnblockUsers value shows that the override file was read.
                Assert.Contains("blockUnblockUsers: False", output);
                Assert.Equal("10", Groups(server, 3));   // ben: moved as before, but not blocked
                Assert.Equal(0, Blocked(server, 3));
                Assert.Equal(1, Blocked(server, 4));     // carl: listed, not unblocked
            }
        }

        [Fact]
        public void MissingListFileIsReported()
        {
            // The list name is relative to the runner folder, where no such file exists.
            using (var runner = new CleanupUsersRunner(NoServer, "<add key=\"mandator\" value=\"default\" />"))
            {
                var output = runner.Run("-c=missing-users.csv");

                Assert.Contains("Cannot find missing-users.csv", output);
                Assert.Contains("Program stopped.", output);
            }
        }

        [Fact]
        public void HelpPrintsTheUsage()
        {
            // Empty appSettings and an unreachable server: -h still has to print the usage text.
            using (var runner = new CleanupUsersRunner(NoServer, ""))
            {
                var output = runner.Run("-h");

                Assert.Contains("Usage:", output);
                Assert.Contains("-c: config file", output);
            }
        }
    }
}
