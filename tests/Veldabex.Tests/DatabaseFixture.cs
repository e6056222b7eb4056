using System;
using System.Collections.Generic;
using System.Threading;
using Veldabex.BizObjects;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Veldabex.DataAccess;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// The tests of the library's data jobs: one SQL Server stand-in for all of them (<c>[Collection("Database")]</c>).
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }

    /// <summary>
    /// Starts one SQL Server stand-in with the schema of db/, points the library at it as a calling program's
    /// DefaultDB would, and creates the mandator "default" (the fallback of every mandator's settings).
    /// Tests share the database: give the mandators and users they create unique names (<see cref="UniqueName"/>).
    /// </summary>
    public sealed class DatabaseFixture : IDisposable
    {
        /// <summary>
        /// Static and incremented with Interlocked, so every name in the process gets a different
        /// number even across threads.
        /// </summary>
        private static int _counter;

        public SqlServerStandIn Server { get; }

        public Mandator DefaultMandator { get; }

        public DatabaseFixture()
        {
            // the version check of Database's static constructor reads tblVersion with T-SQL the stand-in does not know
            DatabaseHelper.DoNotCheckDatabaseVersion = true;
            // The connection string must be set before CreateMandator, because the default
            // mandator is created through the library.
            Server = new SqlServerStandIn();
            Database.SetSqlConnectionStringForTesting(Server.ConnectionString);
            // The default mandator is created once per fixture, since every test shares this
            // database.
            DefaultMandator = CreateMandator(BOMandator.DefaultMandatorName);
        }

        /// <summary>A name no other test uses: the prefix and a number.</summary>
        public static string UniqueName(string prefix)
        {
            // UniqueName("anna") gives "anna1", and the next call with any prefix gives a number
            // one higher.
            return prefix + Interlocked.Increment(ref _counter);
        }

        /// <summary>
        /// Creates a mandator through the library (BOMandator.CreateMandatorWithEnvironment), with the settings given
        /// (the library has no writer for them: they are seeded), and loads it.
        /// </summary>
        public Mandator CreateMandator(string name, IDictionary<string, string> settings = null)
        {
            // Any result other than 0 means the mandator was not created, and creating it throws.
            int result = BOMandator.CreateMandatorWithEnvironment(name, "Mandator " + name, name.ToLowerInvariant() + ".example.org", 0, null, null, null, null);
            if (result != 0)
            {
                throw new InvalidOperationException(string.Format("Creating mandator '{0}' returned {1}.", name, result));
            }
            Guid id = BOMandator.MandantId(name);
            // With settings left null, no setting rows are written.
            foreach (var setting in settings ?? new Dictionary<string, string>())
            {
                // Single quotes are doubled for the SQL literal: a value O'Neil is written as
                // 'O''Neil'.
                Server.Execute(string.Format("INSERT INTO tblMandatorSettings (mandator_id, settingKey, settingValue) VALUES ('{0}', '{1}', '{2}')",
                    id, setting.Key.Replace("'", "''"), setting.Value.Replace("'", "''")));
            }
            return BOMandator.GetMandator(id);
        }

        /// <summary>A user with the role given (a role name of tblRoles) of a new mandator named after the prefix, signed in.</summary>
        public AppUser CreateAuthor(string prefix, out Mandator mandator, string role = "Learner")
        {
            // Each author gets a mandator of its own, so data from tests that use the same prefix
            // does not mix.
            mandator = CreateMandator(UniqueName(prefix));
            return AppUser.Get(CreateUser(mandator, UniqueName("author"), role: role), false);
        }

        /// <summary>A new item saved through ItemModel, as the admin tool saves it; its id.</summary>
        public static Guid CreateItem(AppUser author, ItemType type, string title)
        {
            var item = new ItemModel { ItemType = type, Title = title };
            item.Save(author);
            // Save assigns the id; if it did not, Value would throw InvalidOperationException.
            return item.Id.Value;
        }

        /// <summary>
        /// Imports a user into the mandator through the library (BOUser.Import) and returns its id.
        /// </summary>
        /// <param name="role">a role name of tblRoles ("Learner", "Trainer", "Administrator", ...)</param>
        public int CreateUser(Mandator mandator, string logon, string password = "Sommer#2026", string role = "Learner",
            string firstName = "Erika", string lastName = "Muster")
        {
            int? id;
            int result = BOUser.Import(logon, password, out id, firstName, lastName, null, null, null, null, "DEU", role, null,
                mandator.Id, null, null, false, null, null, null, 0, null, null);
            // Success needs both a result of 0 and an id; either failing throws with the result
            // code.
            if (result != 0 || id == null)
            {
                throw new InvalidOperationException(string.Format("Importing user '{0}' returned {1}.", logon, result));
            }
            return id.Value;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
