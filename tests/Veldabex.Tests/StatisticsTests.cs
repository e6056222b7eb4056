/*
 * Builds organisations, users, target groups, videos, themes, modules and education offers through
 * the business objects, then checks the counts that BOPlatform and BOStatistics report. Video
 * progress comes from BOVideos playbacks: their start time or watched seconds decide which period
 * and status a user falls into. Theme minutes come from session rows written directly by SQL. One
 * test checks that BOPlatform without a mandator throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.DTO;
using Veldabex.BizObjects.Stats;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Core.Enums.Filtering;
using Veldabex.Web.Model.AdminTool.ContentManagement;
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

            // Statistics are limited to the organisation's mandator.
            var platform = new BOPlatform(new VOMandator(mandator.Id), false);
            // Four users are expected, one more than the three created in this test.
            Assert.Equal(4, platform.GetUsersCount(null, DateTime.Now, true));
            Assert.Equal(2, platform.GetUsersCount(new VOTargetGroup(sales), DateTime.Now, true));
            // Two users belong to at least one target group; the third user belongs to none.
            Assert.Equal(2, platform.GetMappedUsersCount(DateTime.Now));
            // Sales holds the first two users; Service holds only the first.
            Assert.Equal(new[] { "Sales:2", "Service:1" }, platform.GetTargetGroupsWithUsers(null).Rows.Cast<DataRow>()
                .Select(r => r["title"] + ":" + r["usersCount"]));

            // After the second user leaves Sales, both the Sales count and the mapped count drop
            // to 1.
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
            // One playback 3 days ago and one 40 days ago; only the first falls inside the 30-day
            // period queried below.
            BOVideos.StartPlayback(new VideoPlaybackInfo { UserId = anna, VideoId = video, PositionSeconds = 0 }, DateTime.Now.AddDays(-3));
            BOVideos.StartPlayback(new VideoPlaybackInfo { UserId = bert, VideoId = video, PositionSeconds = 0 }, DateTime.Now.AddDays(-40));

            var paging = new Paging { PageSize = 10 };
            var rows = BOStatistics.GetItemStatistics(org.Admin.UserId, org.Mandator.Id, null, null, null, true, null, false,
                DateTime.Now.AddDays(-30), null, paging, (int)ItemType.Video).Data.Tables[0].Rows.Cast<DataRow>().ToList();
            // Both videos are listed, including the unwatched one with 0; rows come sorted by
            // title.
            Assert.Equal(2, paging.TotalRecords);
            Assert.Equal(new[] { "Hautschutz:0", "Heben und Tragen:1" }, rows.Select(r => r["title"] + ":" + r["inProgressCount"]));

            // A third user starts a playback now, inside the period.
            BOVideos.StartPlayback(new VideoPlaybackInfo { UserId = _db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("carl")), VideoId = video, PositionSeconds = 0 });
            var statistics = BOStatistics.GetItemStatistics(org.Admin.UserId, org.Mandator.Id, "Heben", null, null, true, null, false,
                DateTime.Now.AddDays(-30), null, paging, null).Data.Tables[0];
            // The "Heben" filter leaves one video. Two users count: the 3-day playback and the new
            // one; the 40-day one is outside the period.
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

            // 20 + 45 + 15 = 80 minutes over 3 sessions of 2 users.
            DataRow row = BOStatistics.SelectThemeStats(org.Mandator.Id, "", null, null).Rows.Cast<DataRow>().Single();
            Assert.Equal((3, 2, 80), ((int)row["sessionsCount"], (int)row["usersCount"], (int)row["minutes"]));
        }

        [Fact]
        public void PlatformStatisticsNeedAMandator()
        {
            var platform = new BOPlatform();

            // A BOPlatform built without a mandator throws a plain Exception naming the null
            // mandator.
            var error = Assert.Throws<Exception>(() => platform.GetUsersCount(null, DateTime.Now, true));
            Assert.Contains("mandator == null", error.Message);
        }

        [Fact]
        public void EducationOfferStatisticsFollowTheStatusesOfTheUsersWhoGetIt()
        {
            var org = new Organisation(_db, "Stats");
            int anna = _db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("anna"), lastName: "Albers");
            int bert = _db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("bert"), lastName: "Brandt");
            int carl = _db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("carl"));
            int staff = org.CreateTargetGroup("Staff");
            BOUser.AssignZielgruppe(anna, staff.ToString());
            BOUser.AssignZielgruppe(bert, staff.ToString());
            Guid lifting = NewVideo(org, "Heben"), skin = NewVideo(org, "Hautschutz");
            var module = new ModuleModel { Title = "Arbeitsschutz" };
            module.Save(org.Admin);
            module.ItemsAssigned = new List<ModuleItem> { new ModuleItem { ModuleId = module.Id.Value, ItemId = lifting, SortOrder = 1 },
                new ModuleItem { ModuleId = module.Id.Value, ItemId = skin, SortOrder = 2 } };
            module.Save(org.Admin);
            var offer = new EduOfferModel { Title = "Sicherheit", ModulesAssigned = new Dictionary<Guid, string> { { module.Id.Value, "Arbeitsschutz" } },
                TargetGroupsAssigned = new Dictionary<int, string> { { staff, "Staff" } } };
            offer.Save(org.Admin);
            // 50 of the 60 seconds is past the 50 percent threshold that NewVideo sets; 10 seconds
            // is not.
            Watch(anna, lifting, 50);
            Watch(bert, lifting, 10);

            // Both users who watched the video are counted.
            Assert.Equal(2, BOStatistics.GetUserCountPerItem(org.Admin.UserId, lifting, null, new List<Guid>(), false, new List<int>()));
            // Of the two users asked about, only the first gets the video, through the Staff
            // target group, the offer and the module; the third is in no group.
            Assert.Equal(1, BOStatistics.GetUsersTestAssignedCount(new List<int> { anna, carl }, lifting));
            Assert.Equal(new[] { anna }, BOStatistics.GetUsersTestAssigned(new List<int> { anna, carl }, lifting));
            int records = 0;
            var courses = BOStatistics.GetEvaluationCurriculumOverview(org.Mandator.Id, offer.Id.Value, Guid.Empty, new List<Guid>(), false, new List<int>(),
                null, null, 1033, org.Admin, 0, null, ref records, false).Rows.Cast<DataRow>();
            // Heben: one passed (50 s) and one in progress (10 s). Hautschutz: both Staff members
            // not started. The order follows the module's SortOrder.
            Assert.Equal(new[] { "Heben:1:1:0", "Hautschutz:0:0:2" }, courses.Select(r => r["title"] + ":" + r["passedCount"] + ":" + r["inProgressCount"] + ":" + r["notStartedCount"]));
            // Records is set through ref to the number of module items, 2.
            Assert.Equal(2, records);
            Func<string[]> moduleStatuses = () => BOStatistics.FillUsersWithModuleStatus(org.Admin.UserId, org.Mandator.Id, new List<Guid>(), false, new List<int> { staff },
                offer.Id.Value, module.Id.Value, 0, null, ref records).Rows.Cast<DataRow>().Select(r => r["lastname"] + ":" + r["status"]).ToArray();
            // Each learner has one video started or passed out of the module's two, and both get
            // module status 1.
            Assert.Equal(new[] { "Albers:1", "Brandt:1" }, moduleStatuses());

            Watch(anna, skin, 50);
            // Once the first learner has also watched the second video past the threshold, that
            // learner's status becomes 2; the other stays at 1.
            Assert.Equal(new[] { "Albers:2", "Brandt:1" }, moduleStatuses());
            Assert.Equal(new[] { "Albers:2", "Brandt:1" }, BOStatistics.FillUsersWithEduOfferStatus(org.Admin.UserId, org.Mandator.Id, new List<Guid>(), false,
                new List<int> { staff }, offer.Id.Value, 0, null, ref records).Rows.Cast<DataRow>().Select(r => r["lastname"] + ":" + r["status"]));
            var quota = BOStatistics.LearningStatusQuota(org.Admin.UserId, org.Mandator.Id, null, null, false, null, BOEduOffer.CurriculumFilterType.All, 1, 10, ref records).Rows[0];
            // 50.0 is one passed user of the two that the offer reaches.
            Assert.Equal(("Sicherheit", 2, 1, 50.0, 1), ((string)quota["title"], (int)quota["usersCount"], (int)quota["passedCount"], (double)quota["quota"], records));
            int total;
            var bertsItems = BOStatistics.GetModuleItemsPerUserStatistics(module.Id.Value, bert, null, new List<int>(), ItemsStatus.Untouched, Certificate.All,
                new Paging { Position = 1, PageSize = 10 }, out total);
            // The second user only started the first video, so the second video is the one
            // untouched item, and the total is 1.
            Assert.Equal((skin, 1), ((Guid)bertsItems.Rows[0]["item_id"], total));
        }

        private static Guid NewVideo(Organisation org, string title)
        {
            // 60 seconds with a 50 percent threshold, so 30 watched seconds is the boundary that
            // the Watch calls above and below it rely on.
            var video = new VideoModel { Title = title, PlatformTypeInfo = BOVideos.GetPlatformTypeInfo(VideoPlatformType.Youtube),
                EmbeddingCode = "dQw4w9WgXcQ", DurationSeconds = 60, ThresholdPercent = 50 };
            video.Save(org.Admin);
            return video.Id.Value;
        }

        private static void Watch(int user, Guid video, int seconds)
        {
            var playback = new VideoPlaybackInfo { UserId = user, VideoId = video, PositionSeconds = 0 };
            // The segment id from StartPlayback ties EndPlayback to the same playback.
            playback.SegmentId = BOVideos.StartPlayback(playback).Value;
            playback.PositionSeconds = seconds;
            // Ends the segment at the given position, which is what the status counts above depend
            // on.
            BOVideos.EndPlayback(playback);
        }
    }
}
