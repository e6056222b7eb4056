using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Ratings;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Xunit;

namespace Veldabex.Tests
{
    [Collection("Database")]
    public class StatusMaintenanceTests
    {
        private readonly DatabaseFixture _db;

        public StatusMaintenanceTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void AnOldStatusIsPreDeletedRestoredAndPhysicallyDeleted()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Cleanup"), new Dictionary<string, string>
            {
                { "StatusMaintenance.DeleteAfterYearsDefault", "2" },
                { "StatusMaintenance.DeleteStatusPhysicalAfterDays", "0" }
            });
            int admin = _db.CreateUser(mandator, DatabaseFixture.UniqueName("cleanadmin"), role: "Administrator");
            int anna = _db.CreateUser(mandator, DatabaseFixture.UniqueName("anna"));
            int ben = _db.CreateUser(mandator, DatabaseFixture.UniqueName("ben"));
            Guid video = BOItems.SaveItem(admin, mandator.Id, null, new Item { Title = "Lifting safely", ItemTypeId = (int)ItemType.Video }).Value;
            BOVideos.StartPlayback(new VideoPlaybackInfo { UserId = anna, VideoId = video, PositionSeconds = 0 }, DateTime.Now.AddYears(-3));
            BOVideos.StartPlayback(new VideoPlaybackInfo { UserId = ben, VideoId = video, PositionSeconds = 0 }, DateTime.Now.AddMonths(-1));
            new UserRatings(anna).Save(video, 5, null, null);
            new UserRatings(ben).Save(video, 3, null, null);
            var due = BOStatusMaintenance.GetStatusesToBePreDeleted(mandator.Id, mandator.DeleteAfterYearsDefault);
            Assert.Equal(anna, Assert.Single(due).UserId);

            List<Guid> preDeleted = BOStatusMaintenance.PreDeleteStatuses(mandator);
            Assert.Equal(due[0].StatusId, Assert.Single(preDeleted));
            Assert.Empty(BOStatusMaintenance.GetStatusesToBePreDeleted(mandator.Id, mandator.DeleteAfterYearsDefault));
            Assert.Equal(0, new UserRatings(anna).GetUserItemRating(video).UserRating);
            Assert.Equal(3, new UserRatings(ben).GetUserItemRating(video).UserRating);
            DataRow archived = BOStatusMaintenance.GetStatusesToBeRestored(mandator.Id, preDeleted).Rows.Cast<DataRow>().Single();
            Assert.Equal("Lifting safely", archived["itemTitle"]);
            Assert.NotEqual(anna, (int)archived["user_id"]);

            int dailyLog = Convert.ToInt32(_db.Server.Scalar(string.Format("SELECT dailyLog_id FROM tblPreDeletionDetail WHERE status_id = '{0}'", preDeleted[0])));
            var restored = BOStatusMaintenance.RestoreStatuses(AppUser.Get(admin), dailyLog, preDeleted);
            Assert.Equal(preDeleted, restored.RestoredStatusIds);
            Assert.Equal(5, new UserRatings(anna).GetUserItemRating(video).UserRating);
            Assert.Equal(anna, Assert.Single(BOStatusMaintenance.GetStatusesToBePreDeleted(mandator.Id, mandator.DeleteAfterYearsDefault)).UserId);

            preDeleted = BOStatusMaintenance.PreDeleteStatuses(mandator);
            BOStatusMaintenance.PhysicallyDeleteStatuses(mandator);
            Assert.Equal(0, BOStatusMaintenance.GetStatusesToBeRestored(mandator.Id, preDeleted).Rows.Count);
            Assert.Empty(BOStatusMaintenance.GetStatusesToBePreDeleted(mandator.Id, mandator.DeleteAfterYearsDefault));
            Assert.Equal(3, new UserRatings(ben).GetUserItemRating(video).UserRating);
        }

        [Fact]
        public void PreDeletedStatusesOfAnUnknownRunAreNotSaved()
        {
            Assert.False(BOStatusMaintenance.SavePreDeletionStatuses(-1, new List<Guid> { Guid.NewGuid() }));
        }
    }
}
