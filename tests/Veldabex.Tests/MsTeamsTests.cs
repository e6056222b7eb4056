/*
 * Runs the MS Teams features end to end against a Graph tenant made for each test and the shared
 * database. It covers an online meeting that follows a training event through publishing,
 * bookings, changes and cancellation; a group chat whose members come from target groups; and the
 * Azure AD user import with its role mappings and delta runs. CreateTeamsMandator writes settings
 * that point a new mandator at its tenant, and the admin created in that mandator afterwards reads
 * them through VeldabexSettings. CreateLearner and AzureUser put matching users on both sides,
 * linked either by Azure id or by e-mail alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Graph;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.BizObjects.Model.AdminTool.UserManagement;
using Veldabex.BizObjects.MsTeams;
using Veldabex.BizObjects.MsTeams.SyncUsers;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.BizObjects.TrainingActions.Actions;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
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
        /// <summary>
        /// There is one sign-in fixture for the whole class, and its AuthorityHost is written into
        /// each mandator's settings.
        /// </summary>
        private readonly SignInStandIn _signIn;

        public MsTeamsTests(DatabaseFixture db, SignInStandIn signIn)
        {
            _db = db;
            _signIn = signIn;
        }

        /// <summary>A mandator whose MS Teams settings name a new tenant of the Graph stand-in, signing in at the sign-in stand-in.</summary>
        private Mandator CreateTeamsMandator(string name, out GraphTenant tenant, out string technicalUserId)
        {
            // A new tenant id per mandator gives each test its own Graph tenant, which keeps its
            // users, meetings and chats apart from those of other tests.
            var tenantId = Guid.NewGuid().ToString();
            tenant = GraphStandIn.Tenant(tenantId);
            // The technical user's principal name uses the same domain that the tests build from
            // the mandator name. This is why it later appears among the chat members.
            technicalUserId = tenant.AddUser(new User { DisplayName = "Veldabex Teams", UserPrincipalName = "teams@" + name.ToLowerInvariant() + ".example.org" });
            // These keys tie the mandator's MS Teams feature to the tenant, the client
            // credentials, the authority host and the technical user.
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
            // The id is a new Guid string. Both the principal name and the mail are set to the
            // login.
            return new User { Id = Guid.NewGuid().ToString(), UserPrincipalName = login, Mail = login, GivenName = firstName, Surname = lastName, DisplayName = firstName + " " + lastName };
        }

        /// <summary>A learner of the admin's mandator with its business e-mail and (when known) its Azure AD id, saved as the admin tool does.</summary>
        private int CreateLearner(AppUser admin, string email, string azureId)
        {
            // The last name is the part of the e-mail before the at sign.
            var user = new UserModel { UserID = _db.CreateUser(admin.Mandator, email, lastName: email.Split('@')[0]) };
            // Loading first fills the model from the stored user, so the edits below change only
            // the e-mail and the Azure id.
            user.InitPageData(admin);
            user.BusinessContact.EMail = email;
            // A null azureId leaves the user without an Azure id; otherwise the string must parse
            // as a Guid, as the ids made by AzureUser do.
            user.AzureId = azureId == null ? (Guid?)null : new Guid(azureId);
            user.Save(admin);
            return user.UserID;
        }

        [Fact]
        public void TrainingEventMeetingIsCreatedGetsItsTwoParticipantsAndIsDeletedWithTheEvent()
        {
            string name = DatabaseFixture.UniqueName("Teams");
            var mandator = CreateTeamsMandator(name, out var tenant, out _);
            // Grants this mandator's administrator role the training status change function before
            // the admin user is created and loaded.
            BORole.ApplyRoleFunction(BORole.ROLE_ID_ADMINISTRATOR, (int)Function.FcnTrainingChangeStatus, mandator.Id);
            var admin = AppUser.Get(_db.CreateUser(mandator, DatabaseFixture.UniqueName("admin"), role: "Administrator"));
            // These are the mandator's MS Teams settings, used below to read meetings directly
            // from the tenant.
            var settings = admin.VeldabexSettings.Features.MSTeams;
            // This is the same domain as the technical user's principal name.
            string domain = "@" + name.ToLowerInvariant() + ".example.org";
            // one participant known in Azure AD by its id, the other by its e-mail alone
            string lenaAzureId = tenant.AddUser(AzureUser("lena" + domain, "Lena", "Lorenz"));
            int lena = CreateLearner(admin, "lena" + domain, lenaAzureId);
            int tom = CreateLearner(admin, "tom" + domain, null);

            // The event starts thirty days ahead at 9:00 and ends three hours later.
            DateTime start = DateTime.Today.AddDays(30).AddHours(9);
            Guid titleId = BOTraining.CreateTitle(admin.MandantId, BOTraining.WorkflowType.Pull,
                new Item { Title = "Online-Moderation", ItemTypeId = (int)ItemType.TrainingTitle }, null, null, null, null, null, "1 Tag", null,
                null, null, null, null, true, false, admin.UserId, null, invitationMailTemplateId: Guid.NewGuid());
            // isMSTeams makes this an online meeting event, tied to the title created above.
            Guid eventId = BOTraining.CreateTraining(admin.MandantId.ToString(), new Item { Title = "Online-Moderation", ItemTypeId = (int)ItemType.Training },
                null, null, null, null, start, start.AddHours(3), null, null, null, null, false, true, titleId, admin.UserId, null, null, 1, 0, 0, 0,
                false, false, mandator.DefaultOrganisationUnit, admin.UserId, null, false, null, null, null, null, null, null, null, null, null, null, null, null, null,
                isMSTeams: true);
            var trainingEvent = new TrainingEventModel { Id = eventId };
            trainingEvent.InitPageData(admin);

            // published: the meeting is created, and the event page saves its link with the event
            Assert.True(new MsTeamsTrainingValidator().TryPublishingMsTeamsEvent(admin, true, trainingEvent, out string error), error);
            trainingEvent.Save(admin);
            // Reloading the event shows that the join link was stored, not only set on the model.
            var saved = new TrainingEventModel { Id = eventId };
            saved.InitPageData(admin);
            Assert.StartsWith("https://teams.microsoft.com/l/meetup-join/", saved.ExternalLink);
            // The meeting is found in the tenant by its join URL. It has no attendees yet because
            // no one is booked.
            OnlineMeeting meeting = OnlineMeetingManager.GetMeetingForJoinWebUrlSync(settings, saved.ExternalLink).Value;
            Assert.Equal("Online-Moderation", meeting.Subject);
            Assert.Empty(meeting.Participants.Attendees);

            // the admin books two participants: the booking adds them to the meeting
            var selected = new[] { lena, tom }.Select(id => new TrainingActionUserStatus
            {
                UserId = id, StatusCode = BOTraining.BookingStatus.S20_BOOKABLE.ToString(), MandatorId = admin.MandantId
            }).ToList().ConvertToDataTable();
            var context = new TrainingActionContext(eventId, () => selected, admin.UserId, admin.LogonName, admin.MandantId, trainingId: eventId)
            {
                SkipNotification = true
            };
            // Single fails the test unless exactly one admin booking action is offered for the
            // event.
            var booking = context.ExistingTrainigActions.OfType<TrainingActionAdminBooking>().Single();
            Assert.Equal(BOTrainingAction.TrainingActionDenyReason.Unknown, booking.DenyReason);
            var booked = booking.Execute();
            Assert.True(booked.Success, booked.Error + " " + booked.Value?.Description);
            meeting = OnlineMeetingManager.GetMeetingForJoinWebUrlSync(settings, saved.ExternalLink).Value;
            // Both learners become attendees by principal name, including the one without an Azure
            // id. Sorting makes the check independent of attendee order.
            Assert.Equal(new[] { "lena" + domain, "tom" + domain }, meeting.Participants.Attendees.Select(a => a.Upn).OrderBy(u => u));

            // the event changed: the meeting takes the new title, and the attendees of the bookings
            saved.Title = "Online-Moderation am Abend";
            // The update sends the changed title to the meeting and sets its attendees again from
            // the bookings.
            Assert.True(saved.UpdateTeamsMeeting(admin).Success);
            meeting = OnlineMeetingManager.GetMeetingForJoinWebUrlSync(settings, saved.ExternalLink).Value;
            Assert.Equal("Online-Moderation am Abend", meeting.Subject);
            Assert.Equal(new[] { "lena" + domain, "tom" + domain }, meeting.Participants.Attendees.Select(a => a.Upn).OrderBy(u => u));
            // The learner stored with an Azure id is an attendee under that id.
            Assert.Equal(lenaAzureId, meeting.Participants.Attendees.Single(a => a.Upn == "lena" + domain).Identity.User.Id);

            // a cancelled booking is no attendee any more
            new TrainingActionRegistrar().RegisterAction(tom, admin.UserId, BOTrainingAction.ActionType.CANCEL, eventId, false);
            // GetAttendees takes only the event id. After the cancellation it lists just the
            // learner with an Azure id, and the null-conditional chain turns an attendee without
            // an identity into null.
            Assert.Equal(new[] { lenaAzureId }, OnlineMeetingManager.GetAttendees(eventId).Select(a => a.Identity?.User?.Id));

            // cancelled: the meeting is deleted
            string link = saved.ExternalLink;
            saved.Cancel(admin);
            // After the cancellation, the lookup by the old link fails.
            Assert.False(OnlineMeetingManager.GetMeetingForJoinWebUrlSync(settings, link).Success);
        }

        [Fact]
        public void ChatOfTwoTargetGroupsGetsTheirMembersIsRenamedAndDeleted()
        {
            string name = DatabaseFixture.UniqueName("Chat");
            var mandator = CreateTeamsMandator(name, out var tenant, out _);
            var admin = AppUser.Get(_db.CreateUser(mandator, DatabaseFixture.UniqueName("admin"), role: "Administrator"));
            var settings = admin.VeldabexSettings.Features.MSTeams;
            string domain = "@" + name.ToLowerInvariant() + ".example.org";
            var sales = new TargetGroupModel { Title = "Vertrieb" };
            sales.Save(admin);
            var service = new TargetGroupModel { Title = "Service" };
            service.Save(admin);
            // the members are users of the tenant; anna is known in Veldabex by her Azure AD id, the others by their e-mail
            foreach (var (login, targetGroup) in new[] { ("anna", sales.Id.Value), ("bert", sales.Id.Value), ("cora", service.Id.Value) })
            {
                string azureId = tenant.AddUser(AzureUser(login + domain, login, "Muster"));
                int userId = CreateLearner(admin, login + domain, login == "anna" ? azureId : null);
                BOUser.AssignZielgruppe(userId, targetGroup, TgAssignmentType.Manual, admin.UserId);
            }

            var chat = new ChatModel { Title = "Vertrieb und Service" };
            chat.AddTargetGroup(sales.Id.Value);
            chat.AddTargetGroup(service.Id.Value);
            // Saving creates the chat in the tenant and gives the model its web URL and chat id.
            chat.Save(admin);
            Assert.StartsWith("https://teams.microsoft.com/l/chat/", chat.WebURL);
            // Reads the members from the tenant, waiting on the task, and sorts them by e-mail so
            // the comparisons do not depend on order.
            string[] Members() => ChatManager.GetChatMembers(settings, chat.TeamsChatId).Result.Value.Select(m => m.Email).OrderBy(e => e).ToArray();
            // The chat holds the three group members plus the technical user.
            Assert.Equal(new[] { "anna" + domain, "bert" + domain, "cora" + domain, "teams" + domain }, Members());
            // Possible attendees come from the target groups alone, so the technical user is not
            // among them.
            Assert.Equal(new[] { "anna" + domain, "bert" + domain, "cora" + domain },
                ChatManager.GetPossibleAttendees(new List<int> { sales.Id.Value, service.Id.Value }).Select(m => m.Email).OrderBy(e => e));

            // renamed, and the service group taken off: cora leaves the chat
            var loaded = new ChatModel { Id = chat.Id };
            loaded.InitPageData(admin);
            // The chat id survives a reload from storage.
            Assert.Equal(chat.TeamsChatId, loaded.TeamsChatId);
            loaded.Title = "Vertrieb";
            loaded.RemoveTargetGroup(service.Id.Value);
            // Saving the changed model renames the chat and takes the dropped group's member out
            // of it.
            loaded.Save(admin);
            Assert.Equal("Vertrieb", ChatManager.GetChat(settings, chat.TeamsChatId).Result.Value.Topic);
            Assert.Equal(new[] { "anna" + domain, "bert" + domain, "teams" + domain }, Members());

            Assert.True(ChatManager.DeleteChat(settings, chat.TeamsChatId).Result);
            // Once the chat is deleted, reading it gives a failed result instead of an exception.
            Assert.True(ChatManager.GetChat(settings, chat.TeamsChatId).Result.Failure);
        }

        [Fact]
        public void SyncUsersImportsTheUsersOfTwoDeltaPagesAndGivesTheGroupsRoles()
        {
            string name = DatabaseFixture.UniqueName("AzureSync");
            var mandator = CreateTeamsMandator(name, out var tenant, out _);
            // The sync reads its mappings from AzureSync.config, in a folder named after the
            // mandator under the configuration root.
            Directory.CreateDirectory(Path.Combine(Mandator.ConfigurationRoot, name));
            // The claim mappings copy the principal name, the names and the mail onto the user.
            // The role mappings turn the two groups into role ids 30 and 90, and the group Kantine
            // has no mapping.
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
            // Four users at two per page make the delta query return two pages, so importing all
            // three users needs the second page.
            string domain = "@" + name.ToLowerInvariant() + ".example.org";
            var anna = tenant.AddUser(AzureUser("anna" + domain, "Anna", "Adler"));
            var bert = tenant.AddUser(AzureUser("bert" + domain, "Bert", "Berg"));
            var cora = tenant.AddUser(AzureUser("cora" + domain, "Cora", "Cramer"));
            // The group id is kept so that a member can be removed later.
            var trainers = tenant.AddGroup(new Group { DisplayName = "Veldabex Trainers" }, anna, bert);
            tenant.AddGroup(new Group { DisplayName = "Veldabex Admins" }, cora);
            // Membership in a group with no mapping changes no role.
            tenant.AddGroup(new Group { DisplayName = "Kantine" }, anna, cora);

            AzureManager.SyncUsers(mandator.Id, SignInStandIn.ClientId);

            // Users are found by their Azure id as external id; .Value throws if a user was not
            // imported.
            var imported = new[] { anna, bert, cora }.Select(id => BOUser.Select(BOUser.GetUserIdByExternalId(new Guid(id)).Value)).ToList();
            // descUserCn holds the principal name through the Logon mapping, and nachname holds
            // the surname.
            Assert.Equal(new[] { "anna" + domain, "bert" + domain, "cora" + domain }, imported.Select(u => (string)u["descUserCn"]));
            Assert.Equal(new[] { "Adler", "Berg", "Cramer" }, imported.Select(u => (string)u["nachname"]));
            // The first two users are in the trainers group, giving 30, and the third is in the
            // admins group, giving 90. The unmapped group adds nothing to the first or third.
            Assert.Equal(new[] { 30, 30, 90 }, imported.Select(u => Convert.ToInt32(u["SecurityID"])));

            // the next run takes only the changes since (the delta tokens it kept): a new name, and bert out of his only group
            tenant.UpdateUser(new User { Id = cora, Surname = "Brandt" });
            tenant.RemoveGroupMember(trainers, bert);
            AzureManager.SyncUsers(mandator.Id, SignInStandIn.ClientId);
            Assert.Equal("Brandt", (string)BOUser.Select(BOUser.GetUserIdByExternalId(new Guid(cora)).Value)["nachname"]);
            // Losing his only mapped group puts the second user into the resign status.
            Assert.Equal((int)AppUser.UserStatus.resign, Convert.ToInt32(BOUser.Select(BOUser.GetUserIdByExternalId(new Guid(bert)).Value)["userStatus"]));
        }

        [Fact]
        public void ChatIsNotCreatedWithoutTheMsTeamsSettings()
        {
            // This mandator is created without any MS Teams settings.
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("NoTeams"));
            var admin = AppUser.Get(_db.CreateUser(mandator, DatabaseFixture.UniqueName("admin"), role: "Administrator"));

            // The failure is reported in the result rather than thrown, with the error text
            // checked below.
            var result = new MsTeamsChatValidator().TryCreatingChat(admin, "Ohne Teams");

            Assert.True(result.Failure);
            Assert.StartsWith("Exception occurred when creating chat", result.Error);
        }
    }
}
