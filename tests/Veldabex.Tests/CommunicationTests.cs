using System;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Linker.AccessibilityCheckers;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// Sharing the "Database" collection gives these tests the single DatabaseFixture, and xUnit
    /// does not run tests of one collection in parallel.
    /// </summary>
    [Collection("Database")]
    public class CommunicationTests
    {
        private readonly DatabaseFixture _db;

        public CommunicationTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void NewsForTargetGroupsIsSavedReadAndChanged()
        {
            var org = new Organisation(_db, "News");
            int sales = org.CreateTargetGroup("Sales"), service = org.CreateTargetGroup("Service");
            var news = new MessageModel { MessageType = BOMessages.MessageTypeId.News, DependencyType = BODependencies.DependencyTypeId.TargetGroup, ValidFrom = new DateTime(2026, 7, 1) };
            news.LocalizedTitles[1031] = "Sommerfest";
            news.LocalizedTitles[1033] = "Summer party";
            news.LocalizedHeadlines[1031] = "Alle sind eingeladen";
            news.LocalizedBodies[1031] = "Am Freitag im Hof.";
            news.AssignedTargetGroups.Add(sales);
            news.Save(org.Admin);

            // A new model holding only the id means the asserted values come from the database,
            // not from the instance that was saved.
            var read = new MessageModel { Id = news.Id };
            read.InitPageData(org.Admin);
            Assert.Equal("Summer party", read.LocalizedTitles[1033]);
            Assert.Equal("Am Freitag im Hof.", read.LocalizedBodies[1031]);
            Assert.Equal(new[] { sales }, read.AssignedTargetGroups);
            Assert.Equal(BODependencies.DependencyTypeId.TargetGroup, read.DependencyType);

            read.LocalizedTitles[1031] = "Sommerfest 2026";
            read.LocalizedTitles.Remove(1033);
            read.AssignedTargetGroups.Add(service);
            read.Save(org.Admin);
            var changed = new MessageModel { Id = news.Id };
            changed.InitPageData(org.Admin);
            Assert.Equal(new[] { 1031 }, changed.LocalizedTitles.Keys);
            Assert.Equal("Sommerfest 2026", changed.LocalizedTitles[1031]);
            // Sorted so the check does not depend on the order in which the assigned groups are
            // read back.
            Assert.Equal(new[] { sales, service }, changed.AssignedTargetGroups.OrderBy(id => id));
        }

        [Fact]
        public void AnAppointmentForUsersAndATargetGroupIsSavedReadAndChanged()
        {
            var org = new Organisation(_db, "Calendar");
            int sales = org.CreateTargetGroup("Sales");
            int anna = _db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("anna"), firstName: "Anna", lastName: "Alt");
            var appointment = new AppointmentModel(BOAppointments.AppointmentType.Appointment) { Title = "Kick-off", Location = "Raum 1", StartDate = new DateTime(2026, 9, 1, 9, 0, 0) };
            appointment.AddEditUser(anna, "Anna Alt");
            appointment.TargetGroups.Add(sales, "Sales");
            appointment.Save(org.Admin);

            var read = new AppointmentModel { Id = appointment.Id };
            read.InitPageData(org.Admin);
            Assert.Equal("Kick-off", read.Title);
            Assert.Equal(new DateTime(2026, 9, 1, 9, 0, 0), read.StartDate);
            Assert.Equal("Anna Alt", read.Users[anna]);
            Assert.Equal(new[] { sales }, read.TargetGroups.Keys);

            read.Title = "Kick-off (verschoben)";
            read.TargetGroups.Clear();
            read.Save(org.Admin);
            var changed = new AppointmentModel { Id = appointment.Id };
            changed.InitPageData(org.Admin);
            Assert.Equal("Kick-off (verschoben)", changed.Title);
            Assert.Empty(changed.TargetGroups);
            Assert.Equal(new[] { anna }, changed.Users.Keys);
        }

        [Fact]
        public void AnUnknownMessageIsNotFound()
        {
            // An unknown id yields a failed result with an error text rather than an exception.
            var result = new BOMessages().GetMessageNonLocalized(Guid.NewGuid());

            Assert.True(result.Failure);
            Assert.StartsWith("No message with id", result.Error);
        }

        [Fact]
        public void TheContactListKeepsItsOrderAndAContactIsCopiedOrFoundByItsTopicArea()
        {
            var org = new Organisation(_db, "Contacts");
            Guid hotline = Guid.NewGuid(), training = Guid.NewGuid(), it = Guid.NewGuid();
            BOContacts.CreateVeldabexContact(org.Mandator.Id, hotline, new BOContacts.Contact { Name = "Hotline", Email = "hotline@contacts.example" });
            BOContacts.CreateVeldabexContact(org.Mandator.Id, training, new BOContacts.Contact { Name = "Schulung" });
            BOContacts.CreateVeldabexContact(org.Mandator.Id, it, new BOContacts.Contact { Name = "IT" });
            // Created order is Hotline, Schulung, IT; moving IT by -1 gives Hotline, IT, Schulung.
            BOContacts.MoveVeldabexContact(it, org.Mandator.Id, -1);
            // Hotline is already first, so moving it by -1 leaves the order unchanged, as the next
            // assertion expects.
            BOContacts.MoveVeldabexContact(hotline, org.Mandator.Id, -1);
            Assert.Equal(new[] { "Hotline", "IT", "Schulung" }, BOContacts.GetVeldabexContacts(org.Mandator.Id).Rows.Cast<DataRow>().Select(r => (string)r["name"]));

            // The copy gets a new id and keeps the e-mail, yet the mandator's list still has 3
            // rows, so a duplicate is not added to that list.
            Guid copy = BOContacts.DuplicateContact(hotline).Value;
            Assert.NotEqual(hotline, copy);
            Assert.Equal("hotline@contacts.example", BOContacts.GetContactInfo(copy).Value.Email);
            Assert.Equal(3, BOContacts.GetVeldabexContacts(org.Mandator.Id).Rows.Count);

            // The tag must be unique because all tests share one database.
            var topicArea = new TopicAreaModel { Tag = DatabaseFixture.UniqueName("contacts-"), ContactInformation = new BOContacts.Contact { Name = "Frau Berger", TelephoneNumber = "0711 2" } };
            topicArea.LocalizedTitles[1031] = "Vertrieb";
            topicArea.Save(org.Admin);
            // The contact saved with the topic area is read back by its column name
            // "telephoneNumber".
            Assert.Equal("0711 2", BOContacts.GetContactOfTopicArea(topicArea.Id.Value)["telephoneNumber"]);
        }

        [Fact]
        public void AForumCountsThePostingsOthersWroteThatTheUserHasNotReadUnlessItIsBlockedForHim()
        {
            var org = new Organisation(_db, "Forum");
            AppUser anna = AppUser.Get(_db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("anna")));
            int ben = _db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("ben"));
            Guid forum = BOItems.SaveItem(org.Admin.UserId, org.Mandator.Id, null, new Item { Title = "Fragen", ItemTypeId = (int)ItemType.Forum, IsAvailableForLearners = 1 }).Value;
            Guid topic = Guid.NewGuid();
            // postings and their readers (no part of the library writes them: seeded)
            _db.Server.Execute(string.Format("INSERT INTO tblForumMessages (id, forum_id, parent_id, user_id, subject) VALUES ('{0}', '{1}', NULL, {2}, 'Frage'), " +
                "('{3}', '{1}', '{0}', {2}, 'Nachtrag'), ('{4}', '{1}', '{0}', {5}, 'Antwort'), ('{6}', '{1}', NULL, {2}, 'Gelesen')",
                topic, forum, ben, Guid.NewGuid(), Guid.NewGuid(), anna.UserId, Guid.NewGuid()));
            _db.Server.Execute(string.Format("INSERT INTO tblForumMessagesRead (message_id, user_id) SELECT id, {0} FROM tblForumMessages WHERE forum_id = '{1}' AND subject = 'Gelesen'", anna.UserId, forum));

            Assert.False(BOForums.IsBlockedForUser(anna.UserId, forum));
            Assert.True(BOForums.IsBlockedForUser(anna.UserId, Guid.NewGuid()));
            // For the first user, "Frage" and "Nachtrag" are postings by another user that are
            // unread, so there is text to show.
            Assert.NotNull(BOForums.GetNewMessageInfoText("NewForum", anna));
            // The second user has one unread posting by another user, the reply "Antwort".
            Assert.NotNull(BOForums.GetNewMessageInfoText("NewForum", AppUser.Get(ben)));
            // "NewForumTop" gives null for the second user: every top-level posting is his own, so
            // only top-level postings count there.
            Assert.Null(BOForums.GetNewMessageInfoText("NewForumTop", AppUser.Get(ben)));
            Assert.True(new ForumLinkAccessChecker(forum, anna.UserId).IsLinkAccessible());
            // Once the forum is blocked for the first user, even his unread top-level "Frage"
            // yields no text.
            _db.Server.Execute(string.Format("INSERT INTO tblItemsBlockedUsers (item_id, user_id) VALUES ('{0}', {1})", forum, anna.UserId));
            Assert.True(BOForums.IsBlockedForUser(anna.UserId, forum));
            Assert.Null(BOForums.GetNewMessageInfoText("NewForumTop", anna));
        }

        [Fact]
        public void ATrainingsAnnotationsAreShownToItsBookedLearners()
        {
            var org = new Organisation(_db, "Material");
            Guid eventId = TrainingTests.CreateEvent(org.Admin, "Verhandeln", DateTime.Today.AddDays(20).AddHours(9), seats: 5, organizer: Guid.NewGuid());
            AppUser anna = AppUser.Get(_db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("anna")), false);
            Guid agenda = Guid.NewGuid(), other = Guid.NewGuid();
            // Only this annotation is applied to the event; the second one goes to an unrelated id
            // and must never show up.
            BOAnnotations.SaveAnnotation(org.Admin.UserId, org.Mandator.Id, agenda, "Agenda", "Ablauf", null, BOAnnotations.AnnotationType.Agenda, null);
            BOAnnotations.ApplyAnnotationToObject(agenda, eventId);
            BOAnnotations.SaveAnnotation(org.Admin.UserId, org.Mandator.Id, other, "Anderes", null, null, BOAnnotations.AnnotationType.Agenda, null);
            BOAnnotations.ApplyAnnotationToObject(other, Guid.NewGuid());

            // Before booking, the learner sees none of the event's annotations; they are shown
            // only to booked learners.
            Assert.Empty(BOAnnotations.GetTrainingAnnotationsForLearner(org.Mandator, eventId, anna.UserId).Rows.Cast<DataRow>());
            Assert.True(TrainingBookingTests.Run(eventId, anna, BOTrainingAction.ActionType.USER_SELF_BOOKING, notify: false).Success);
            var material = BOAnnotations.GetTrainingAnnotationsForLearner(org.Mandator, eventId, anna.UserId).Rows.Cast<DataRow>().Single();
            Assert.Equal("Agenda", material["Title"]);
            Assert.Equal(BOAnnotations.AnnotationType.Agenda, material.Field<BOAnnotations.AnnotationType>("AnnotationType_id"));
        }
    }
}
