/*
 * Tests the video business layer: saving and reloading a VideoModel, tracking playback, and the
 * learner and statistics queries. Playback runs through StartPlayback, RegisterHeartbeat and
 * EndPlayback on a VideoPlaybackInfo whose SegmentId comes from StartPlayback. The calls need that
 * order, since a heartbeat after EndPlayback fails. Each test makes its own organisation without
 * the extra role functions the user tests grant.
 */
using System;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Xunit;

namespace Veldabex.Tests
{
    [Collection("Database")]
    public class VideoTests
    {
        private readonly DatabaseFixture _db;

        public VideoTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void AVideoIsSavedChangedAndWatchedUntilItsThresholdCounts()
        {
            var org = new Organisation(_db, "Videos");
            AppUser learner = AppUser.Get(_db.CreateUser(org.Mandator, "zuschauer"));
            var video = new VideoModel { Title = "Brandschutz", PlatformTypeInfo = BOVideos.GetPlatformTypeInfo(VideoPlatformType.Youtube),
                EmbeddingCode = "dQw4w9WgXcQ", DurationSeconds = 120, ThresholdPercent = 50 };
            // Save fills video.Id, which every later call uses.
            video.Save(org.Admin);

            var loaded = new VideoModel { Id = video.Id };
            loaded.InitPageData(org.Admin);
            Assert.Equal(("Brandschutz", VideoPlatformType.Youtube, 120), (loaded.Title, loaded.PlatformTypeInfo.ID, loaded.DurationSeconds));
            loaded.DurationSeconds = 60;
            // Saving the changed duration raises the version, which is asserted as 2 below.
            loaded.Save(org.Admin);

            var playback = new VideoPlaybackInfo { UserId = learner.UserId, VideoId = video.Id.Value, PositionSeconds = 0 };
            // StartPlayback answers a result whose Value is the segment id, and the heartbeat and
            // the end must both carry it.
            playback.SegmentId = BOVideos.StartPlayback(playback, changeReason: StatusChangeReasons.VideoStartedByUser).Value;
            playback.PositionSeconds = 20;
            Assert.True(BOVideos.RegisterHeartbeat(playback, org.Mandator.Id).Success);
            // The last position counts against the new duration: 40 of 60 seconds is 66.7 percent,
            // over the threshold of 50. The learner's item history then reads status 2.
            playback.PositionSeconds = 40;
            Assert.True(BOVideos.EndPlayback(playback).Success);

            VideoModel watched = BOVideos.GetVideoWithUser(video.Id.Value, null, learner, out double? percentage);
            Assert.Equal((60, 2), (watched.DurationSeconds, watched.Version));
            Assert.True(percentage > 66 && percentage < 67);
            Assert.Equal(2, Convert.ToInt32(BOCorrections.GetUserItemHistoryStatus(video.Id.Value, learner.UserId)["status"]));
        }

        [Fact]
        public void AHeartbeatOfAPlaybackThatEndedIsRefused()
        {
            var org = new Organisation(_db, "Videos");
            var video = new VideoModel { Title = "Erste Hilfe", PlatformTypeInfo = BOVideos.GetPlatformTypeInfo(VideoPlatformType.Youtube), DurationSeconds = 60 };
            video.Save(org.Admin);
            var playback = new VideoPlaybackInfo { UserId = org.Admin.UserId, VideoId = video.Id.Value, PositionSeconds = 0 };
            playback.SegmentId = BOVideos.StartPlayback(playback).Value;
            // Ending the playback first is what makes the heartbeat below fail.
            Assert.True(BOVideos.EndPlayback(playback).Success);

            Assert.True(BOVideos.RegisterHeartbeat(playback, org.Mandator.Id).Failure);
        }

        [Fact]
        public void ALearnerSeesTheVideosHeHasWithHowMuchHeWatchedAndTheirInfo()
        {
            var org = new Organisation(_db, "Videos");
            int learner = _db.CreateUser(org.Mandator, "zuschauer");
            var video = new VideoModel { Title = "Brandschutz", PlatformTypeInfo = BOVideos.GetPlatformTypeInfo(VideoPlatformType.Youtube),
                EmbeddingCode = "dQw4w9WgXcQ", DurationSeconds = 100, ThresholdPercent = 90, LearningObjective = "Einen Brand löschen" };
            video.Save(org.Admin);
            new VideoModel { Title = "Erste Hilfe", PlatformTypeInfo = BOVideos.GetPlatformTypeInfo(VideoPlatformType.Youtube), DurationSeconds = 60 }.Save(org.Admin);
            // Only Brandschutz is assigned, so the learner sees a single video although the
            // mandator has two.
            BOUserItemAssignment.CreateDirectAssignment(learner, video.Id.Value);
            var playback = new VideoPlaybackInfo { UserId = learner, VideoId = video.Id.Value, PositionSeconds = 0 };
            playback.SegmentId = BOVideos.StartPlayback(playback).Value;
            // 25 of 100 seconds gives the 25 percent asserted below.
            playback.PositionSeconds = 25;
            Assert.True(BOVideos.EndPlayback(playback).Success);

            LearnerVideoItem watched = Assert.Single(BOVideos.GetAssignedVideosForLearner(learner, "/veldabex").Value);
            Assert.Equal(("Brandschutz", "dQw4w9WgXcQ", 100, "YouTube", 25f), (watched.Title, watched.EmbeddingCode, watched.DurationSeconds, watched.VideoPlatformType, watched.PercentageComplete));
            DataRow info = BOVideos.GetInfoDetails(video.Id.Value, null);
            Assert.Equal(("Brandschutz", 100, "YouTube"), ((string)info["title"], (int)info["durationSeconds"], (string)info["platformName"]));
            Assert.Equal("Einen Brand löschen", BOItems.GetItemLearningObjectives(video.Id.Value));
            // The statistics list includes the unassigned video too. The titles are sorted, so the
            // assertion does not depend on the result's order.
            Assert.Equal(new[] { "Brandschutz", "Erste Hilfe" }, BOVideos.GetVideosForStatistics(org.Mandator.Id).Value.Values.OrderBy(t => t));
        }
    }
}
