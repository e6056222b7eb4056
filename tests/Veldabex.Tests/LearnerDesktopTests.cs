using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Linker;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.BizObjects.ViewModelManager;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Veldabex.Web.UI.ViewModel.Tabs;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// The learner desktop (purpose 10): tiles of the items assigned to a learner with their links, the info pages of
    /// the items (ViewModelManager), favorites and the links of ItemLinker for the tag of an item or topic area.
    /// </summary>
    [Collection("Database")]
    public class LearnerDesktopTests
    {
        private static readonly Uri Request = new Uri("https://safety.example.org/veldabex/Default.aspx");

        private readonly DatabaseFixture _db;

        public LearnerDesktopTests(DatabaseFixture db)
        {
            _db = db;
            DeployLearnerMenu();
        }

        /// <summary>
        /// The learner menu and rooms of the deployment (configuration files of the mandator "default", the fallback of
        /// all mandators): the links of the desktop name the room of the item and the menu entry they are opened from.
        /// </summary>
        internal static void DeployLearnerMenu()
        {
            Deploy("LearnerMenu.config", "<menuConfiguration xmlns=\"http://www.welrodor.de/xsd/menu\"><structure>"
                + "<menu id=\"1\" roomId=\"Curriculum\" isHome=\"true\" /><menu id=\"2\" roomId=\"EduOffers\" /></structure></menuConfiguration>");
            Deploy("LearnerRooms.config", "<rooms><room codekey=\"Curriculum\" isDefault=\"true\" /><room codekey=\"EduOffers\" /></rooms>");
            Deploy("LearnerSubRooms.config", "<rooms />");
        }

        private static void Deploy(string fileName, string content)
        {
            string path = Path.Combine(Mandator.ConfigurationRoot, BOMandator.DefaultMandatorName, fileName);
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, content);
            }
        }

        private (AppUser admin, AppUser learner, Mandator mandator) NewMandator()
        {
            Mandator mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Desktop"));
            var admin = AppUser.Get(_db.CreateUser(mandator, DatabaseFixture.UniqueName("admin"), role: "Administrator"), false);
            return (admin, AppUser.Get(_db.CreateUser(mandator, DatabaseFixture.UniqueName("learner"))), mandator);
        }

        [Fact]
        public void TheDesktopShowsTheAssignedItemsWithTheirInfoPagesAndLinks()
        {
            var (admin, learner, mandator) = NewMandator();
            var module = new ModuleModel { Title = "Safety basics", TitleForLearners = "Safety for everyone", Tag = DatabaseFixture.UniqueName("SB-"),
                Participants = "All staff", EducationTime = 45, Costs = 120m, IsInfoLinkGenerated = true };
            module.Save(admin);
            var offer = new EduOfferModel { Title = "Safety programme", Tag = DatabaseFixture.UniqueName("SP-") };
            offer.Save(admin);
            BOUserItemAssignment.CreateDirectAssignment(learner.UserId, module.Id.Value);
            BOUserItemAssignment.CreateDirectAssignment(learner.UserId, offer.Id.Value);

            var tiles = BOItems.GetAssignedItemTileEntries(learner.UserId, mandator.Id, 0, 10, "/veldabex", Request);
            Assert.Equal(new[] { "Safety for everyone", "Safety programme" }, tiles.Select(t => t.Title).OrderBy(t => t));
            Assert.Contains(module.Id.Value.ToString(), tiles.Single(t => t.Id == module.Id.Value).LinkUrl, StringComparison.OrdinalIgnoreCase);
            Assert.Contains("EduOfferInfo", tiles.Single(t => t.Id == offer.Id.Value).LinkUrl);
            var educationTime = BOItems.GetEducationTimeItemTileEntries(learner.UserId, mandator.Id, 0, 10, ItemType.All, null, 0,
                learner.ResourceString, "/veldabex", Request);
            Assert.Equal(module.Id.Value, Assert.Single(educationTime).Id);

            var info = new DetailModuleInfoTab.Properties();
            LoadDetailModuleInfoProperties.Load(module.Id.Value, null, info);
            Assert.Equal(module.Tag, info.CodeKey.Value);
            Assert.Equal("All staff", info.Participants.Value);
            var costs = new CostsTab.Properties();
            LoadCostProperties.Load(module.Id.Value, CultureInfo.GetCultureInfo("en-US"), costs);
            Assert.Equal("€ 120.00", costs.Costs.Value);
            Assert.False(BOLearnerFavorites.IsUserItemFavorite(learner.UserId, module.Id.Value));

            var linker = new ItemLinker(url => url);
            Assert.Contains(module.Id.Value.ToString(), linker.GenerateLink(learner, module.Tag, Request, "/veldabex", ItemLinkType.Info),
                StringComparison.OrdinalIgnoreCase);
            var topicArea = new TopicAreaModel { Tag = DatabaseFixture.UniqueName("TA-"), IsLinkGenerated = true };
            topicArea.LocalizedTitles[1033] = "Safety";
            topicArea.Save(admin);
            Assert.Contains("TopicAreaInfo", linker.GenerateLink(learner, topicArea.Tag, Request, "/veldabex", ItemLinkType.Direct));

            BOUserItemAssignment.DeleteDirectAssignment(learner.UserId, offer.Id.Value);
            Assert.Equal(module.Id.Value, Assert.Single(BOItems.GetAssignedItemTileEntries(learner.UserId, mandator.Id, 0, 10, "/veldabex", Request)).Id);

            // the tiles filtered by the learner's status in each item: a video he started is in progress, the module untouched
            var video = new VideoModel { Title = "Fire drill", PlatformTypeInfo = BOVideos.GetPlatformTypeInfo(VideoPlatformType.Youtube), EmbeddingCode = "dQw4w9WgXcQ", DurationSeconds = 60 };
            video.Save(admin);
            BOUserItemAssignment.CreateDirectAssignment(learner.UserId, video.Id.Value);
            BOVideos.StartPlayback(new VideoPlaybackInfo { UserId = learner.UserId, VideoId = video.Id.Value, PositionSeconds = 0 });
            Assert.Equal(video.Id.Value, Assert.Single(BOItems.GetAssignedItemTileEntries(learner.UserId, mandator.Id, 0, 10, "/veldabex", Request,
                statusFilter: new List<ProgressState> { ProgressState.InProgress })).Id);
            Assert.Equal(module.Id.Value, Assert.Single(BOItems.GetAssignedItemTileEntries(learner.UserId, mandator.Id, 0, 10, "/veldabex", Request,
                statusFilter: new List<ProgressState> { ProgressState.Untouched })).Id);
        }

        [Fact]
        public void ALinkToATagNoItemHasLeadsToTheErrorPage()
        {
            var (_, learner, _) = NewMandator();

            string link = new ItemLinker(url => url).GenerateLink(learner, DatabaseFixture.UniqueName("NO-SUCH-TAG-"), Request, "/veldabex", ItemLinkType.Info);

            Assert.Equal("~/ErrorPages/ErrorPage.aspx?errorKey=ErrorPage.LinkItemMissing", link);
        }
    }
}
