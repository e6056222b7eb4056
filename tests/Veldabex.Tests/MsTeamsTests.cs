using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Graph;
using Veldabex.BizObjects;
using Veldabex.BizObjects.MsTeams;
using Veldabex.BizObjects.MsTeams.SyncUsers;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// The MS Teams jobs (meetings of training events, chats of target groups, the Azure user sync) against the sign-in
    /// stand-in (stubs/SignIn), the Graph stand-in (stubs/Microsoft.Graph, one tenant per test) and the SQL Server stand-in.
    /// </summary>
    [Collection("Database")]
    public class MsTeamsTests : IClassFixture<SignInStandIn>
    {
        private readonly DatabaseFixture _db;
        private readonly SignInStandIn _signIn;

        public MsTeamsTests(DatabaseFixture db, SignInStandIn signIn)
        {
            _db = db;
            _signIn = signIn;
        }

        /// <summary>A mandator whose MS Teams settings name a new tenant of the Graph stand-in, signing in at the sign-in stand-in.</summary>
        private Mandator CreateTeamsMandator(string name, out GraphTenant tenant, out string technicalUserId)
        {
            var tenantId = Guid.NewGuid().ToString();
            tenant = GraphStandIn.Tenant(tenantId);
            technicalUserId = tenant.AddUser(new User { DisplayName = "Veldabex Teams", UserPrincipalName = "teams@" + name.ToLowerInvariant() + ".example.org" });
            return _db.CreateMandator(name, new Dictionary<string, string>
            {
                { "Features.MSTeams.TenantId", tenantId },
                { "Features.MSTeams.ClientId", SignInStandIn.ClientId },
                { "Features.MSTeams.ClientSecret", SignInStandIn.ClientSecret },
                { "Features.MSTeams.AuthorityHost", _signIn.AuthorityHost },
                { "Features.MSTeams.TechnicalUserId", technicalUserId }
            });
        }

        private static User AzureUser(string login, string firstName, string lastName)
        {
            return new User { Id = Guid.NewGuid().ToString(), UserPrincipalName = login, Mail = login, GivenName = firstName, Surname = lastName, DisplayName = firstName + " " + lastName };
        }

        [Fact]
        public void SyncUsersImportsTheUsersOfTwoDeltaPagesAndGivesTheGroupsRoles()
        {
            string name = DatabaseFixture.UniqueName("AzureSync");
            var mandator = CreateTeamsMandator(name, out var tenant, out _);
            Directory.CreateDirectory(Path.Combine(Mandator.ConfigurationRoot, name));
            File.WriteAllText(Path.Combine(Mandator.ConfigurationRoot, name, "AzureSync.config"),
@"<AzureSync>
  <ClaimMapping veldabexClaim=""Logon"" azureClaim=""UserPrincipalName"" />
  <ClaimMapping veldabexClaim=""FirstName"" azureClaim=""GivenName"" />
  <ClaimMapping veldabexClaim=""LastName"" azureClaim=""Surname"" />
  <ClaimMapping veldabexClaim=""BusinessContact.EMail"" azureClaim=""Mail"" />
  <RoleMapping azureGroup=""Veldabex Trainers"" veldabexRole=""Trainer"" veldabexRoleId=""30"" />
  <RoleMapping azureGroup=""Veldabex Admins"" veldabexRole=""Administrator"" veldabexRoleId=""90"" />
</AzureSync>");
            // three users (and the technical user): two pages of the delta query
            tenant.PageSize = 2;
            string domain = "@" + name.ToLowerInvariant() + ".example.org";
            var anna = tenant.AddUser(AzureUser("anna" + domain, "Anna", "Adler"));
            var bert = tenant.AddUser(AzureUser("bert" + domain, "Bert", "Berg"));
            var cora = tenant.AddUser(AzureUser("cora" + domain, "Cora", "Cramer"));
            tenant.AddGroup(new Group { DisplayName = "Veldabex Trainers" }, anna, bert);
            tenant.AddGroup(new Group { DisplayName = "Veldabex Admins" }, cora);
            tenant.AddGroup(new Group { DisplayName = "Kantine" }, anna, cora);

            AzureManager.SyncUsers(mandator.Id, SignInStandIn.ClientId);

            var imported = new[] { anna, bert, cora }.Select(id => BOUser.Select(BOUser.GetUserIdByExternalId(new Guid(id)).Value)).ToList();
            Assert.Equal(new[] { "anna" + domain, "bert" + domain, "cora" + domain }, imported.Select(u => (string)u["descUserCn"]));
            Assert.Equal(new[] { "Adler", "Berg", "Cramer" }, imported.Select(u => (string)u["lastname"]));
            Assert.Equal(new[] { 30, 30, 90 }, imported.Select(u => Convert.ToInt32(u["SecurityID"])));

            // the next run takes only the changes since (the delta tokens it kept)
            tenant.UpdateUser(new User { Id = bert, Surname = "Brandt" });
            AzureManager.SyncUsers(mandator.Id, SignInStandIn.ClientId);
            Assert.Equal("Brandt", (string)BOUser.Select(BOUser.GetUserIdByExternalId(new Guid(bert)).Value)["lastname"]);
        }

        [Fact]
        public void ChatIsNotCreatedWithoutTheMsTeamsSettings()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("NoTeams"));
            var admin = AppUser.Get(_db.CreateUser(mandator, DatabaseFixture.UniqueName("admin"), role: "Administrator"));

            var result = new MsTeamsChatValidator().TryCreatingChat(admin, "Ohne Teams");

            Assert.True(result.Failure);
            Assert.StartsWith("Exception occurred when creating chat", result.Error);
        }
    }
}
