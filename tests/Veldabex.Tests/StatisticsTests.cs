using System;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.DTO;
using Veldabex.BizObjects.Stats;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Xunit;

namespace Veldabex.Tests
{
    [Collection("Database")]
    public class StatisticsTests
    {
        private readonly DatabaseFixture _db;

        public StatisticsTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void PlatformStatisticsCountTheMandatorsUsersAndTheirTargetGroups()
        {
            var org = new Organisation(_db, "Stats");
            var mandator = org.Mandator;
            int anna = _db.CreateUser(mandator, DatabaseFixture.UniqueName("anna"));
            int bert = _db.CreateUser(mandator, DatabaseFixture.UniqueName("bert"));
            _db.CreateUser(mandator, DatabaseFixture.UniqueName("carl"));
            int sales = org.CreateTargetGroup("Sales"), service = org.CreateTargetGroup("Service");
            BOUser.AssignZielgruppe(anna, sales.ToString());
            BOUser.AssignZielgruppe(bert, sales.ToString());
            BOUser.AssignZielgruppe(anna, service.ToString());

            var platform = new BOPlatform(new VOMandator(mandator.Id), false);
            Assert.Equal(4, platform.GetUsersCount(null, DateTime.Now, true));
            Assert.Equal(2, platform.GetUsersCount(new VOTargetGroup(sales), DateTime.Now, true));
            Assert.Equal(2, platform.GetMappedUsersCount(DateTime.Now));
            Assert.Equal(new[] { "Sales:2", "Service:1" }, platform.GetTargetGroupsWithUsers(null).Rows.Cast<DataRow>()
                .Select(r => r["title"] + ":" + r["usersCount"]));

            BOUser.ResignZielgruppe(bert, sales.ToString());
            Assert.Equal(1, platform.GetUsersCount(new VOTargetGroup(sales), DateTime.Now, true));
            Assert.Equal(1, platform.GetMappedUsersCount(DateTime.Now));
        }

        [Fact]
        public void ItemStatisticsCountTheLatestStatusesOfTheUsersInThePeriod()
        {
            var org = new Organisation(_db, "Stats");
            int anna = _db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("anna"));
            int bert = _db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("bert"));
            Guid video = BOItems.SaveItem(org.Admin.UserId, org.Mandator.Id, null, new Item { Title = "Heben und Tragen", ItemTypeId = (int)ItemType.Video }).Value;
            BOItems.SaveItem(org.Admin.UserId, org.Mandator.Id, null, new Item { Title = "Hautschutz", ItemTypeId = (int)ItemType.Video });
            BOVideos.StartPlayback(new VideoPlaybackInfo { UserId = anna, VideoId = video, PositionSeconds = 0 }, DateTime.Now.AddDays(-3));
            BOVideos.StartPlayback(new VideoPlaybackInfo { UserId = bert, VideoId = video, PositionSeconds = 0 }, DateTime.Now.AddDays(-40));

            var paging = new Paging { PageSize = 10 };
            var rows = BOStatistics.GetItemStatistics(org.Admin.UserId, org.Mandator.Id, null, null, null, true, null, false,
                DateTime.Now.AddDays(-30), null, paging, (int)ItemType.Video).Data.Tables[0].Rows.Cast<DataRow>().ToList();
            Assert.Equal(2, paging.TotalRecords);
            Assert.Equal(new[] { "Hautschutz:0", "Heben und Tragen:1" }, rows.Select(r => r["title"] + ":" + r["inProgressCount"]));

            BOVideos.StartPlayback(new VideoPlaybackInfo { UserId = _db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("carl")), VideoId = video, PositionSeconds = 0 });
            var statistics = BOStatistics.GetItemStatistics(org.Admin.UserId, org.Mandator.Id, "Heben", null, null, true, null, false,
                DateTime.Now.AddDays(-30), null, paging, null).Data.Tables[0];
            Assert.Equal(2, (int)statistics.Rows.Cast<DataRow>().Single()["usersCount"]);
        }

        [Fact]
        public void ThemeStatisticsCountTheMinutesOfTheSessions()
        {
            var org = new Organisation(_db, "Stats");
            int anna = _db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("anna"));
            int bert = _db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("bert"));
            Guid theme = BOItems.SaveItem(org.Admin.UserId, org.Mandator.Id, null, new Item { Title = "Datenschutz", ItemTypeId = (int)ItemType.Theme }).Value;
            // the sessions as the SCORM run-time leaves them (it sets their times as they run): anna's of 20 and 45 minutes, bert's of 15
            _db.Server.Execute(string.Format(@"INSERT INTO tblThemeSessions (id, user_id, theme_id, startDate, endDate) VALUES
                ('{0}', {3}, '{5}', '2026-11-02 10:00:00.000', '2026-11-02 10:20:00.000'), ('{1}', {3}, '{5}', '2026-11-03 09:15:00.000', '2026-11-03 10:00:00.000'),
                ('{2}', {4}, '{5}', '2026-11-03 11:00:00.000', '2026-11-03 11:15:00.000')", Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), anna, bert, theme));

            DataRow row = BOStatistics.SelectThemeStats(org.Mandator.Id, "", null, null).Rows.Cast<DataRow>().Single();
            Assert.Equal((3, 2, 80), ((int)row["sessionsCount"], (int)row["usersCount"], (int)row["minutes"]));
        }

        [Fact]
        public void PlatformStatisticsNeedAMandator()
        {
            var platform = new BOPlatform();

            var error = Assert.Throws<Exception>(() => platform.GetUsersCount(null, DateTime.Now, true));
            Assert.Contains("mandator == null", error.Message);
        }
    }
}
