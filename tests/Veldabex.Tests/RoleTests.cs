/*
 * Tests how functions are granted to roles per mandator and how AppUser.HasFunction reflects those
 * grants. It also tests how a user is given organisation roles and how a mandator's grants are
 * reset to those of the default mandator. Each test creates its own mandator, so grants made in
 * one test do not reach the others.
 */
using System;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Exceptions;
using Veldabex.Core.Enums;
using Xunit;

namespace Veldabex.Tests
{
    [Collection("Database")]
    public class RoleTests
    {
        private readonly DatabaseFixture _db;

        public RoleTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void GrantsFunctionsToRolesAndOrganisationRolesToAUser()
        {
            Mandator mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Werk"));
            int trainerId = _db.CreateUser(mandator, "trainer", role: "Trainer");
            int learnerId = _db.CreateUser(mandator, "learner", role: "Learner");

            Assert.Equal(BORole.ROLE_ID_TRAINER, BORole.RoleNameToRoleId("Trainer", mandator.Id, 0));
            BORole.ApplyRoleFunction(BORole.ROLE_ID_TRAINER, (int)Function.FcnCreateUser, mandator.Id);
            BORole.ApplyRoleFunction(BORole.ROLE_ID_TRAINER, (int)Function.FcnAssignRoles2Users, mandator.Id);
            BORole.ApplyRoleFunction(BORole.ROLE_ID_LEARNER, (int)Function.FcnIsAuthorizedForAllOrgUnits, mandator.Id);
            // Removing the function right after applying it leaves FcnAssignRoles2Users as the
            // trainer's only direct grant.
            BORole.RemoveRoleFunction(BORole.ROLE_ID_TRAINER, (int)Function.FcnCreateUser, mandator.Id);

            var granted = BORole.GetRolesFunctions(mandator.Id).AsEnumerable().Select(r => ((int)r["role_id"], (int)r["function_id"]));
            // Assert.Equal compares in order, and the expected sequence lists the learner pair
            // before the trainer pair.
            Assert.Equal(new[] { (BORole.ROLE_ID_LEARNER, (int)Function.FcnIsAuthorizedForAllOrgUnits), (BORole.ROLE_ID_TRAINER, (int)Function.FcnAssignRoles2Users) }, granted);
            AppUser trainer = AppUser.Get(trainerId), learner = AppUser.Get(learnerId);
            // The trainer also passes the check for the function that was granted only to the
            // learner role.
            Assert.True(trainer.HasFunction(Function.FcnAssignRoles2Users) && trainer.HasFunction(Function.FcnIsAuthorizedForAllOrgUnits));
            Assert.False(learner.HasFunction(Function.FcnAssignRoles2Users) || trainer.HasFunction(Function.FcnCreateUser));

            // organisation roles have no writer in the library: seeded
            Guid boss = Guid.NewGuid(), deputy = Guid.NewGuid();
            _db.Server.Execute($"INSERT INTO tblOrganisationRoles (id, mandator_id, title) VALUES ('{boss}', '{mandator.Id}', 'Chef'), ('{deputy}', '{mandator.Id}', 'Vertretung')");
            BOOrganisationRoles.Instance.UpdateUserHasOrganisationRole(trainerId, true, boss);
            BOOrganisationRoles.Instance.UpdateUserHasOrganisationRole(trainerId, true, deputy);
            // Revoking Chef leaves only Vertretung held by the trainer.
            BOOrganisationRoles.Instance.UpdateUserHasOrganisationRole(trainerId, false, boss);

            var held = BOOrganisationRoles.Instance.GetOrganisationRolesOfUser(mandator.Id, BOOrganisationRoles.NotifyType.Undef, trainerId)
                .AsEnumerable().Select(r => ((string)r["title"], r["user_id"].ToString()));
            // Every organisation role of the mandator is listed, and user_id is empty where the
            // user does not hold that role.
            Assert.Equal(new[] { ("Chef", ""), ("Vertretung", trainerId.ToString()) }, held);
        }

        [Fact]
        public void RefusesAFunctionForARoleThatDoesNotExist()
        {
            Mandator mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Labor"));

            // 42 is not a role, so the stored procedure fails with a DatabaseException whose
            // message names it, and no grant is written.
            var refused = Assert.Throws<DatabaseException>(() => BORole.ApplyRoleFunction(42, (int)Function.FcnCreateUser, mandator.Id));

            Assert.Contains("sp_ApplyFunctionToRole", refused.Message);
            Assert.Equal(0, BORole.GetRolesFunctions(mandator.Id).Rows.Count);
        }

        [Fact]
        public void ShowsTheRoleFunctionMatrixAndSetsItBackToTheDefaults()
        {
            Mandator mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Matrix"));
            BORole.ApplyRoleFunction(BORole.ROLE_ID_TRAINER, (int)Function.FcnCreateUser, mandator.Id);

            // The matrix has one row per role and function pair with a granted flag. Filtered to
            // FcnCreateUser, it maps each role to that flag.
            var matrix = BORole.GetRoleFuncMatrix(mandator.Id).AsEnumerable()
                .Where(r => (int)r["function_id"] == (int)Function.FcnCreateUser).ToDictionary(r => (int)r["role_id"], r => (bool)r["granted"]);
            Assert.Equal(new[] { BORole.ROLE_ID_TRAINER }, matrix.Where(cell => cell.Value).Select(cell => cell.Key));
            Assert.Contains(BORole.ROLE_ID_LEARNER, matrix.Keys);

            // The reset copies the default mandator's grants, so both grant lists must match in
            // the same order.
            BORole.SetRolesFunctionsToDefault(mandator.Id);
            var defaults = BORole.GetRolesFunctions(_db.DefaultMandator.Id).AsEnumerable().Select(r => ((int)r["role_id"], (int)r["function_id"]));
            Assert.Equal(defaults, BORole.GetRolesFunctions(mandator.Id).AsEnumerable().Select(r => ((int)r["role_id"], (int)r["function_id"])));
            // A mandator id that does not exist makes the reset throw.
            Assert.Throws<DatabaseException>(() => BORole.SetRolesFunctionsToDefault(Guid.NewGuid()));
        }
    }
}
