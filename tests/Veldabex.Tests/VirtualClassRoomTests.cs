/*
 * These tests run the virtual class room integration end to end: each test builds a mandator whose
 * settings point at the vitero or netucate URL of the VirtualClassRoomStandIn fixture, then
 * creates users, trainers, events and bookings through the same business objects and models the
 * admin tool uses. Results are checked in two ways: through the provider API that
 * VirtualClassRoomAPIFactory builds from the mandator, and through the XML state the fixture
 * records. The helpers build on each other, and the order matters: an event is saved with its
 * vitero booking before any learner is booked into it, because the booking actions need the saved
 * event id and its activity. Because the database and class room fixtures are shared, each test
 * makes its own uniquely named mandator and users and finds records by id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Veldabex.BizObjects;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.BizObjects.TrainingActions.Actions;
using Veldabex.BizObjects.User;
using Veldabex.BizObjects.VirtualClassRoom;
using Veldabex.BizObjects.VirtualClassRoom.Netucate;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// The virtual class room jobs (vitero, netucate) against the virtual class room stand-in, with the data in the SQL Server stand-in.
    /// </summary>
    [Collection("Database")]
    public class VirtualClassRoomTests : IClassFixture<VirtualClassRoomStandIn>
    {
        /// <summary>
        /// Shared by every test class in the "Database" collection, so tests keep their data apart
        /// with unique names rather than by resetting it.
        /// </summary>
        private readonly DatabaseFixture _database;
        /// <summary>
        /// One instance for all tests of this class, so its recorded state keeps entries from
        /// earlier tests; lookups below always filter by id.
        /// </summary>
        private readonly VirtualClassRoomStandIn _classRoom;

        /// <summary>
        /// xUnit injects the collection fixture and the class fixture.
        /// </summary>
        public VirtualClassRoomTests(DatabaseFixture database, VirtualClassRoomStandIn classRoom)
        {
            _database = database;
            _classRoom = classRoom;
        }

        private Mandator CreateMandator(Providers provider)
        {
            // The API URL is chosen by provider: vitero gets ViteroUrl and any other provider gets
            // NetucateUrl, while customer, registrar name and password are the same for both.
            return _database.CreateMandator(DatabaseFixture.UniqueName("Klassenraum"), new Dictionary<string, string>
            {
                { "VirtualClassRoom.Provider", provider.ToString() },
                { "VirtualClassRoom.APIUrl", provider == Providers.vitero ? _classRoom.ViteroUrl : _classRoom.NetucateUrl },
                { "VirtualClassRoom.CustomerId", VirtualClassRoomStandIn.Customer },
                { "VirtualClassRoom.RegistrarName", VirtualClassRoomStandIn.Registrar },
                { "VirtualClassRoom.RegistrarPassword", VirtualClassRoomStandIn.Password }
            });
        }

        /// <summary>A user of the mandator with a business e-mail address (vitero takes no user without one).</summary>
        private int CreateUser(Mandator mandator, string prefix, string role, string firstName, string lastName)
        {
            // UniqueName makes each login distinct, so calling this twice with the same prefix in
            // one test still yields two users.
            int userId = _database.CreateUser(mandator, DatabaseFixture.UniqueName(prefix), role: role, firstName: firstName, lastName: lastName);
            // The address is built from the lower-cased first name, so "Ada" gives the local part
            // "ada"; two users with the same first name would share an address.
            new BOUser.ContactData(mandator.Id, userId, BOUser.ContactType.business) { EMail = firstName.ToLowerInvariant() + "@example.org" }.SaveDataToDatabase(null);
            return userId;
        }

        /// <summary>The administrator of a new vitero mandator, with the right to book learners into events.</summary>
        private AppUser BookingAdmin()
        {
            Mandator mandator = CreateMandator(Providers.vitero);
            AppUser admin = AppUser.Get(CreateUser(mandator, "admin", "Administrator", "Ada", "Admin"), false);
            // The function is granted for this mandator only, on the admin's security id, and
            // TrainingActionAdminBooking needs it in the booking tests.
            BORole.ApplyRoleFunction(admin.SecurityId, (int)Function.FcnTrainingChangeStatus, mandator.Id);
            return admin;
        }

        /// <summary>The trainer entry of a user (an internal trainer).</summary>
        private static Guid Trainer(Mandator mandator, int userId)
        {
            // The returned id goes into an event's Trainers list and is the key of its
            // TrainersVirtualSessionCodes.
            return BOTrainers.Create(mandator.Id, false, userId, null, null, null, null, null, null, null, null, null, null, null);
        }

        /// <summary>The context of a training action of the admin on the learners of an event, as the participant list builds it.</summary>
        private static TrainingActionContext ActionContext(AppUser admin, Guid eventId, params int[] learners)
        {
            // The user table is built once, before the context exists, and the lambda below
            // returns that same table; .Value is read without checking success.
            DataTable users = BOTraining.GetUsersForTrainingForValidation(eventId, learners.ToList(), admin.Mandator.TrainingsMultiMandator).Value.ConvertToDataTable();
            // SkipNotification keeps the action from sending notifications; the event id is passed
            // both as the event and as trainingId.
            return new TrainingActionContext(eventId, () => users, admin.UserId, admin.LogonName, admin.MandantId, trainingId: eventId) { SkipNotification = true };
        }

        /// <summary>
        /// A new virtual training event as the admin tool's event page saves it: its vitero booking (SaveVirtualTrainingData), then the
        /// event with its trainers (Save).
        /// </summary>
        private Guid SaveVirtualEvent(AppUser admin, DateTime start, int roomSize, Guid[] trainers, out TrainingEventModel model, Guid? organizer = null)
        {
            // A unique title keeps events of different tests apart in the shared database.
            string title = DatabaseFixture.UniqueName("Online-Seminar ");
            Guid titleId = BOTraining.CreateTitle(admin.MandantId, BOTraining.WorkflowType.Pull, new Item { Title = title, ItemTypeId = (int)ItemType.TrainingTitle },
                "Inhalte", "Ziel", null, null, null, "2 Stunden", null, null, "Vertrieb", null, null, true, false, admin.UserId, "Lernziel", invitationMailTemplateId: Guid.NewGuid());
            // The event lasts two hours from start, with 15-minute buffers before and after it.
            model = new TrainingEventModel
            {
                TrainingTitleID = titleId, Title = title, StartDate = start, EndDate = start.AddHours(2), IsVirtual = true, IsPublished = true,
                RoomSize = roomSize, BufferBefore = 15, BufferAfter = 15, Trainers = trainers.ToList(), OrganizerId = organizer
            };
            // This step must come before Save: it books the class room and fills
            // VirtualSessionCode, ActivityId, GroupId and the trainers' session codes on the
            // model, which Save then stores.
            Result result = model.SaveVirtualTrainingData(admin);
            // A warning fails the test as well as an error; the message joins both.
            Assert.True(result.Success && string.IsNullOrEmpty(result.Warning), result.Error + result.Warning);
            model.Save(admin);
            // Save assigns Id, so Value is set once it returns.
            return model.Id.Value;
        }

        [Fact]
        public void VirtualTrainingEventIsBookedInViteroWithItsTrainers()
        {
            Mandator mandator = CreateMandator(Providers.vitero);
            AppUser admin = AppUser.Get(CreateUser(mandator, "admin", "Administrator", "Ada", "Admin"), false);
            int[] trainerUsers = { CreateUser(mandator, "trainer", "Trainer", "Tina", "Tafel"), CreateUser(mandator, "trainer", "Trainer", "Tom", "Kreide") };
            Guid[] trainers = trainerUsers.Select(u => Trainer(mandator, u)).ToArray();
            // The start lies ten days ahead at 9:00.
            DateTime start = DateTime.Today.AddDays(10).AddHours(9);

            Guid eventId = SaveVirtualEvent(admin, start, 10, trainers, out TrainingEventModel model);

            // A fresh model loaded with InitPageData reads from the database, so the equality
            // checks below show the codes were stored, not only kept in memory.
            var loaded = new TrainingEventModel { Id = eventId };
            loaded.InitPageData(admin);
            Assert.True(loaded.IsVirtual);
            Assert.False(string.IsNullOrEmpty(loaded.VirtualSessionCode));
            Assert.Equal(model.VirtualSessionCode, loaded.VirtualSessionCode);
            Assert.Equal(model.ActivityId, loaded.ActivityId);
            Assert.Equal(model.GroupId, loaded.GroupId);
            IVirtualClassRoomAPI api = VirtualClassRoomAPIFactory.CreateAPI(mandator, admin);
            IVirtualClassRoomActivity booking = api.GetActivity(model.ActivityId.ToString());
            Assert.Equal(model.Title, booking.Title);
            // The booking starts at the event start itself, not 15 minutes earlier for the buffer.
            Assert.Equal(start, booking.Start);
            Assert.Equal(model.GroupId, booking.GroupID);
            // Room size and session code are read from the fixture's recorded state, since
            // GetActivity does not return them.
            XElement stored = _classRoom.State().Element("vitero").Elements("booking").Single(b => (int)b.Attribute("id") == model.ActivityId);
            Assert.Equal(10, (int)stored.Attribute("roomsize"));
            Assert.Equal(model.VirtualSessionCode, (string)stored.Attribute("code"));
            XNamespace cms = "http://www.vitero.de/schema/cms";
            XElement groupFolder = api.GetGroupFolders(model.GroupId.ToString()).Descendants(cms + "folder").First();
            // The group's first folder holds exactly three subfolders, in this order.
            Assert.Equal(new[] { "Presentation", "Agenda", "Welcome" }, groupFolder.Elements(cms + "folder").Select(f => f.Element(cms + "name").Value));

            // both trainers are instructors of the booking, each with a personal session code saved with the event
            string[] viteroIds = trainerUsers.Select(u => AppUser.Get(u, false).VirtualClassroomId).ToArray();
            // Both sides are sorted because the order of GetRegisteredUsers is not relied upon.
            Assert.Equal(viteroIds.OrderBy(i => i), api.GetRegisteredUsers(model.ActivityId.ToString())
                .Where(u => u.UserRoleType == VirtualClassRoomUserRoleType.instructor).Select(u => u.UserID).OrderBy(i => i));
            Assert.Equal(trainers, loaded.Trainers);
            Assert.All(trainers, t => Assert.False(string.IsNullOrEmpty(loaded.TrainersVirtualSessionCodes[t])));
            // The dictionaries are ordered by key so that pairs are compared one to one.
            Assert.Equal(model.TrainersVirtualSessionCodes.OrderBy(c => c.Key), loaded.TrainersVirtualSessionCodes.OrderBy(c => c.Key));

            // a second event of the same trainer finds his vitero user and makes him its instructor
            SaveVirtualEvent(admin, start.AddDays(7), 10, new[] { trainers[0] }, out TrainingEventModel second);
            // The second booking has exactly one instructor, with the same vitero id the trainer
            // got for the first event.
            Assert.Equal(new[] { viteroIds[0] }, api.GetRegisteredUsers(second.ActivityId.ToString())
                .Where(u => u.UserRoleType == VirtualClassRoomUserRoleType.instructor).Select(u => u.UserID));
        }

        [Fact]
        public void LearnersAreBookedIntoAndCancelledFromTheVirtualEvent()
        {
            AppUser admin = BookingAdmin();
            Mandator mandator = admin.Mandator;
            // The event starts twelve days ahead at 14:00 and has an organizer id.
            Guid eventId = SaveVirtualEvent(admin, DateTime.Today.AddDays(12).AddHours(14), 10, new[] { Trainer(mandator, CreateUser(mandator, "trainer", "Trainer", "Tina", "Tafel")) }, out TrainingEventModel model, Guid.NewGuid());
            int[] learners = { CreateUser(mandator, "learner", "Learner", "Lea", "Lernt"), CreateUser(mandator, "learner", "Learner", "Leo", "Liest") };

            Result<ItemBookingActionResult> booked = new TrainingActionAdminBooking(ActionContext(admin, eventId, learners)).Execute();

            Assert.True(booked.Success, booked.Error + booked.Value?.Description);
            IVirtualClassRoomAPI api = VirtualClassRoomAPIFactory.CreateAPI(mandator, admin);
            string[] viteroIds = learners.Select(l => AppUser.Get(l, false).VirtualClassroomId).ToArray();
            // Booking gave each learner a vitero id stored on the user.
            Assert.All(viteroIds, id => Assert.False(string.IsNullOrEmpty(id)));
            // Only the user role is selected, so the trainer, an instructor, is left out of the
            // comparison.
            Assert.Equal(viteroIds.OrderBy(i => i), api.GetRegisteredUsers(model.ActivityId.ToString())
                .Where(u => u.UserRoleType == VirtualClassRoomUserRoleType.user).Select(u => u.UserID).OrderBy(i => i));

            AppUser lea = AppUser.Get(learners[0], false);
            // The cancellation runs in Lea's own context, with her user id and login and only her
            // row, not in the admin's.
            Result<ItemBookingActionResult> cancelled = new TrainingActionUserCancelSelfBooking(
                new TrainingActionContext(eventId, () => BOTraining.GetUsersForTrainingForValidation(eventId, new List<int> { lea.UserId }, false).Value.ConvertToDataTable(),
                    lea.UserId, lea.LogonName, lea.MandantId) { SkipNotification = true }).Execute();

            Assert.True(cancelled.Success, cancelled.Error + cancelled.Value?.Description);
            // After Lea cancels, only Leo's vitero id is still booked as a user.
            Assert.Equal(new[] { viteroIds[1] }, api.GetRegisteredUsers(model.ActivityId.ToString())
                .Where(u => u.UserRoleType == VirtualClassRoomUserRoleType.user).Select(u => u.UserID));
        }

        [Fact]
        public void JoinLinksLeadTrainersAndLearnersIntoTheirBooking()
        {
            AppUser admin = BookingAdmin();
            Mandator mandator = admin.Mandator;
            int trainerUser = CreateUser(mandator, "trainer", "Trainer", "Theo", "Tafel");
            Guid trainer = Trainer(mandator, trainerUser);
            Guid eventId = SaveVirtualEvent(admin, DateTime.Today.AddDays(14).AddHours(10), 25, new[] { trainer }, out TrainingEventModel model, Guid.NewGuid());
            int[] learners = { CreateUser(mandator, "learner", "Learner", "Lina", "Link"), CreateUser(mandator, "learner", "Learner", "Lars", "Link") };
            Assert.True(new TrainingActionAdminBooking(ActionContext(admin, eventId, learners)).Execute().Success);

            // The trainer's link is built from his personal session code saved with the event.
            string trainerLink = ViteroHelper.GetViteroSessionUrl(model.TrainersVirtualSessionCodes[trainer], mandator, admin);
            // Learner links are built from the user id and event id rather than from a stored
            // code.
            string[] learnerLinks = learners.Select(l => ViteroHelper.GetVirtualSessionLink(mandator, admin, l, eventId)).ToArray();

            string booking = "vitero booking " + model.ActivityId + " for user ";
            // The link is the vitero URL with "services" replaced by "start.htm?sessionCode=".
            Assert.StartsWith(_classRoom.ViteroUrl.Replace("services", "start.htm?sessionCode="), trainerLink);
            // Opening a link makes the fixture answer with the booking and vitero user the code
            // belongs to; the trailing space keeps an id such as 1 from matching 12.
            Assert.StartsWith(booking + AppUser.Get(trainerUser, false).VirtualClassroomId + " ", _classRoom.Open(trainerLink));
            for (int i = 0; i < learners.Length; i++)
            {
                Assert.StartsWith(booking + AppUser.Get(learners[i], false).VirtualClassroomId + " ", _classRoom.Open(learnerLinks[i]));
            }
        }

        [Fact]
        public void ALearnerWhoseViteroUserIsGoneIsAddedAnewWhenBooked()
        {
            AppUser admin = BookingAdmin();
            Mandator mandator = admin.Mandator;
            Guid eventId = SaveVirtualEvent(admin, DateTime.Today.AddDays(16).AddHours(9), 10, new[] { Trainer(mandator, CreateUser(mandator, "trainer", "Trainer", "Tara", "Tafel")) }, out TrainingEventModel model, Guid.NewGuid());
            int learner = CreateUser(mandator, "learner", "Learner", "Lotte", "Los");
            IVirtualClassRoomAPI api = VirtualClassRoomAPIFactory.CreateAPI(mandator, admin);
            var learnerModel = new UserModel { UserID = learner };
            learnerModel.InitPageData(admin);
            // Creates the learner's vitero user and deletes it again, so vitero no longer knows
            // oldId.
            string oldId = ViteroHelper.AddUserToVirtualClassRoom(api, learnerModel).Value;
            Assert.True(api.DeleteUser(oldId), api.LastError);

            // vitero answers "the user doesn't exist" (53): the learner is added to vitero again and booked with the new id
            Result<ItemBookingActionResult> booked = new TrainingActionAdminBooking(ActionContext(admin, eventId, learner)).Execute();

            Assert.True(booked.Success, booked.Error + booked.Value?.Description);
            string newId = AppUser.Get(learner, false).VirtualClassroomId;
            // A new vitero user was created during the booking, so the stored id has changed.
            Assert.NotEqual(oldId, newId);
            Assert.Equal(new[] { newId }, api.GetRegisteredUsers(model.ActivityId.ToString()).Where(u => u.UserRoleType == VirtualClassRoomUserRoleType.user).Select(u => u.UserID));
            // added without a password, he gets the class room password of his login, not one shared by all
            XElement viteroUser = _classRoom.State().Element("vitero").Elements("user").Single(u => (string)u.Attribute("id") == newId);
            // The expected password comes from the vitero username and the mandator's
            // NetucateVersion.
            Assert.Equal(VirtualClassRoomHelper.GetPasswordForUser((string)viteroUser.Attribute("username"), mandator.NetucateVersion), (string)viteroUser.Attribute("password"));
        }

        [Fact]
        public void NetucateKeepsTheUsersClassRoomPasswordAndGivesANewActivityItsId()
        {
            Mandator mandator = CreateMandator(Providers.netucate);
            string login = DatabaseFixture.UniqueName("netucate");
            // The user is made without the CreateUser helper, so there is no business contact; the
            // e-mail goes straight into the netucate user below.
            AppUser user = AppUser.Get(_database.CreateUser(mandator, login, firstName: "Nora", lastName: "Netz"), false);
            IVirtualClassRoomAPI api = VirtualClassRoomAPIFactory.CreateAPI(mandator, user);
            // The user is added with an explicit password; an empty id means the call failed, and
            // LastError explains why.
            string netucateId = api.AddUser(new NetucateUserV3(string.Empty, login, "Nora", "Netz", "nora@example.org", VirtualClassRoomUserRoleType.user) { Password = "Anfang#2026" }, mandator.Name);
            Assert.False(string.IsNullOrEmpty(netucateId), api.LastError);

            // the user's password in netucate is the class room password of the login (users enter through links), not the new Veldabex one
            PasswordManager.UpdateNetucatePassword(user, "Sommer#2027");

            XElement netucateUser = _classRoom.State().Element("netucate").Elements("user").Single(u => (string)u.Attribute("id") == netucateId);
            Assert.Equal(login, (string)netucateUser.Attribute("loginName"));
            // The stored password is neither the one given at creation nor the new one, but the
            // one derived from the login.
            Assert.Equal(VirtualClassRoomHelper.GetPasswordForUser(login, mandator.NetucateVersion), (string)netucateUser.Attribute("password"));
            Assert.Equal("Nora", api.GetUser(netucateId).FirstName);

            // a new activity comes back with the id netucate gave it
            IVirtualClassRoomActivity activity = new VirtualClassRoomActivity { ActivityType = VirtualClassRoomActivityType.meeting, Title = "Kick-off", Description = "" };
            // AddActivity takes the activity by ref and sets its ActivityID, which the lookup
            // below uses.
            Assert.True(api.AddActivity(ref activity), api.LastError);
            Assert.Equal("Kick-off", api.GetActivity(activity.ActivityID).Title);
        }
    }
}
