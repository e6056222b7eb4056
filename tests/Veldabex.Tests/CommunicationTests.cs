using System;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Xunit;

namespace Veldabex.Tests
{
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
            var result = new BOMessages().GetMessageNonLocalized(Guid.NewGuid());

            Assert.True(result.Failure);
            Assert.StartsWith("No message with id", result.Error);
        }
    }
}
