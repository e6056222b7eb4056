/*
 * Tests the learner desktop end to end against the database and the configuration files under
 * Mandator.ConfigurationRoot. The constructor puts the learner menu and room files of the default
 * mandator in place when they are missing. Each test then builds its own mandator, writes that
 * mandator's own configuration files into its folder, saves and assigns items through the models
 * and BOUserItemAssignment, and checks the tiles, info-page properties, links, rooms, scheduler
 * data and breadcrumbs produced for the learner.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.LearnerDesktop.Navigation;
using Veldabex.BizObjects.Linker;
using Veldabex.BizObjects.Model.AdminTool.UserManagement;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.BizObjects.ViewModelManager;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Veldabex.Web.UI.ViewModel.Tabs;
using Veldabex.Web.ViewModel.DTO.React;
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
        /// <summary>
        /// The request URI is passed to every link builder together with the application path
        /// "/veldabex".
        /// </summary>
        private static readonly Uri Request = new Uri("https://safety.example.org/veldabex/Default.aspx");

        private readonly DatabaseFixture _db;

        public LearnerDesktopTests(DatabaseFixture db)
        {
            _db = db;
            // xUnit creates a new instance for each test, so this runs before every test; Deploy
            // only writes missing files, so later runs are cheap.
            DeployLearnerMenu();
        }

        /// <summary>
        /// The learner menu and rooms of the deployment (configuration files of the mandator "default", the fallback of
        /// all mandators): the links of the desktop name the room of the item and the menu entry they are opened from.
        /// </summary>
        internal static void DeployLearnerMenu()
        {
            // Menu 1 is the home entry and opens the Curriculum room, and menu 2 opens EduOffers.
            Deploy("LearnerMenu.config", "<menuConfiguration xmlns=\"http://www.welrodor.de/xsd/menu\"><structure>"
                + "<menu id=\"1\" roomId=\"Curriculum\" isHome=\"true\" /><menu id=\"2\" roomId=\"EduOffers\" /></structure></menuConfiguration>");
            Deploy("LearnerRooms.config", "<rooms><room codekey=\"Curriculum\" isDefault=\"true\" /><room codekey=\"EduOffers\" /></rooms>");
            Deploy("LearnerSubRooms.config", "<rooms />");
        }

        private static void Deploy(string fileName, string content)
        {
            // The file goes into the default mandator's folder, which is the fallback for all
            // mandators.
            string path = Path.Combine(Mandator.ConfigurationRoot, BOMandator.DefaultMandatorName, fileName);
            // An existing file is left as it is, so these contents only apply where none was
            // deployed before.
            if (!File.Exists(path))
            {
                // CreateDirectory also creates missing parent folders and does nothing when the
                // folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, content);
            }
        }

        /// <summary>
        /// Each call makes a new mandator with an administrator and a learner, so tiles and
        /// assignments never mix between tests.
        /// </summary>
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
            // a mandator's own subrooms of the rooms he takes over, and the first room the learner may enter, before any room was asked for
            string folder = Path.Combine(Mandator.ConfigurationRoot, mandator.Name);
            Directory.CreateDirectory(folder);
            // The mandator's own subroom file adds the Overview subroom to Curriculum, which the
            // next assertion finds available.
            File.WriteAllText(Path.Combine(folder, "LearnerSubRooms.config"), "<rooms><room codekey=\"Curriculum\"><subroom codekey=\"Overview\" /></room></rooms>");
            Assert.Equal("Curriculum", learner.Mandator.Rooms.GetFirstAccesibleRoomForUser(learner).Codekey);
            Assert.True(learner.Mandator.Rooms.IsRoomAvailable(learner, "Curriculum", "Overview"));
            // IsInfoLinkGenerated is set so the module's tile link carries the module's id, as
            // checked below.
            var module = new ModuleModel { Title = "Safety basics", TitleForLearners = "Safety for everyone", Tag = DatabaseFixture.UniqueName("SB-"),
                Participants = "All staff", EducationTime = 45, Costs = 120m, IsInfoLinkGenerated = true };
            module.Save(admin);
            var offer = new EduOfferModel { Title = "Safety programme", Tag = DatabaseFixture.UniqueName("SP-") };
            offer.Save(admin);
            // Direct assignments put both the module and the offer on the learner's desktop.
            BOUserItemAssignment.CreateDirectAssignment(learner.UserId, module.Id.Value);
            BOUserItemAssignment.CreateDirectAssignment(learner.UserId, offer.Id.Value);

            var tiles = BOItems.GetAssignedItemTileEntries(learner.UserId, mandator.Id, 0, 10, "/veldabex", Request);
            // The module's tile shows TitleForLearners rather than Title, and the titles are
            // sorted because the tile order is not fixed.
            Assert.Equal(new[] { "Safety for everyone", "Safety programme" }, tiles.Select(t => t.Title).OrderBy(t => t));
            // The check ignores case, since the id in the link may be formatted in either case.
            Assert.Contains(module.Id.Value.ToString(), tiles.Single(t => t.Id == module.Id.Value).LinkUrl, StringComparison.OrdinalIgnoreCase);
            Assert.Contains("EduOfferInfo", tiles.Single(t => t.Id == offer.Id.Value).LinkUrl);
            // Only the module comes back; of the two assigned items, only the module has an
            // EducationTime.
            var educationTime = BOItems.GetEducationTimeItemTileEntries(learner.UserId, mandator.Id, 0, 10, ItemType.All, null, 0,
                learner.ResourceString, "/veldabex", Request);
            Assert.Equal(module.Id.Value, Assert.Single(educationTime).Id);

            var info = new DetailModuleInfoTab.Properties();
            // Load fills the properties passed in from the stored module, here its tag as CodeKey
            // and its participants.
            LoadDetailModuleInfoProperties.Load(module.Id.Value, null, info);
            Assert.Equal(module.Tag, info.CodeKey.Value);
            Assert.Equal("All staff", info.Participants.Value);
            var costs = new CostsTab.Properties();
            // The costs of 120m come back under en-US as "€ 120.00", with two decimals and a
            // point.
            LoadCostProperties.Load(module.Id.Value, CultureInfo.GetCultureInfo("en-US"), costs);
            Assert.Equal("€ 120.00", costs.Costs.Value);
            Assert.False(BOLearnerFavorites.IsUserItemFavorite(learner.UserId, module.Id.Value));

            // The URL resolver returns its input unchanged, so the assertions see the links
            // exactly as ItemLinker builds them.
            var linker = new ItemLinker(url => url);
            // An Info link to the module's tag points to the module by its id.
            Assert.Contains(module.Id.Value.ToString(), linker.GenerateLink(learner, module.Tag, Request, "/veldabex", ItemLinkType.Info),
                StringComparison.OrdinalIgnoreCase);
            // IsLinkGenerated is set, and the title stored under 1033 gives the topic area a
            // title, before a Direct link to its tag is asked for.
            var topicArea = new TopicAreaModel { Tag = DatabaseFixture.UniqueName("TA-"), IsLinkGenerated = true };
            topicArea.LocalizedTitles[1033] = "Safety";
            topicArea.Save(admin);
            Assert.Contains("TopicAreaInfo", linker.GenerateLink(learner, topicArea.Tag, Request, "/veldabex", ItemLinkType.Direct));

            // Once the offer's direct assignment is deleted, the module is the only tile left.
            BOUserItemAssignment.DeleteDirectAssignment(learner.UserId, offer.Id.Value);
            Assert.Equal(module.Id.Value, Assert.Single(BOItems.GetAssignedItemTileEntries(learner.UserId, mandator.Id, 0, 10, "/veldabex", Request)).Id);

            // the tiles filtered by the learner's status in each item: a video he started is in progress, the module untouched
            var video = new VideoModel { Title = "Fire drill", PlatformTypeInfo = BOVideos.GetPlatformTypeInfo(VideoPlatformType.Youtube), EmbeddingCode = "dQw4w9WgXcQ", DurationSeconds = 60 };
            video.Save(admin);
            BOUserItemAssignment.CreateDirectAssignment(learner.UserId, video.Id.Value);
            BOVideos.StartPlayback(new VideoPlaybackInfo { UserId = learner.UserId, VideoId = video.Id.Value, PositionSeconds = 0 });
            // The InProgress filter returns only the started video, and the Untouched filter
            // returns only the module.
            Assert.Equal(video.Id.Value, Assert.Single(BOItems.GetAssignedItemTileEntries(learner.UserId, mandator.Id, 0, 10, "/veldabex", Request,
                statusFilter: new List<ProgressState> { ProgressState.InProgress })).Id);
            Assert.Equal(module.Id.Value, Assert.Single(BOItems.GetAssignedItemTileEntries(learner.UserId, mandator.Id, 0, 10, "/veldabex", Request,
                statusFilter: new List<ProgressState> { ProgressState.Untouched })).Id);
        }

        [Fact]
        public void TheRecertificationTileShowsWhenTheLearnerHasCertificatesThatExpireOfATypeHisMandatorWorksWith()
        {
            // The mandator's setting Items.AllowedCertificationTypes decides which certification
            // types can make the recertification tile show.
            var org = new Organisation(_db, "Desktop", new Dictionary<string, string> { { "Items.AllowedCertificationTypes", "1" } });
            AppUser learner = AppUser.Get(_db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("learner")));
            string folder = Path.Combine(Mandator.ConfigurationRoot, org.Mandator.Name);
            Directory.CreateDirectory(folder);
            // Both tiles need the hascertificationitems condition; the second one also needs a
            // first and a last name, which this learner does not have, so it stays hidden.
            File.WriteAllText(Path.Combine(folder, "Tiles.config"), "<tiles xmlns=\"http://www.welrodor.de/xsd/tiles\"><tile codeKey=\"recert\"><title resourceId=\"Recert\" />"
                + "<target room=\"Curriculum\" /><conditions><condition codekey=\"hascertificationitems\" /></conditions></tile>"
                + "<tile codeKey=\"recertSchmidt\"><title resourceId=\"Recert\" /><target room=\"Curriculum\" /><conditions><condition codekey=\"hascertificationitems\" />"
                + "<condition codekey=\"vorname\" value=\"Erika\" /><condition codekey=\"nachname\" value=\"Schmidt\" /></conditions></tile></tiles>");
            // The home screen places both tiles by id in one row.
            File.WriteAllText(Path.Combine(folder, "HomeScreen.config"), "<HomeScreen><area id=\"content\"><grid><row maxTiles=\"2\"><tile id=\"recert\" /><tile id=\"recertSchmidt\" /></row></grid></area><area id=\"footer\" /></HomeScreen>");
            // The mandator's own Recertification room inherits from Curriculum and brings its own
            // title and tooltip.
            File.WriteAllText(Path.Combine(folder, "LearnerRooms.config"), "<rooms><room codekey=\"Recertification\" inheritFrom=\"Curriculum\"><name title=\"Renew certificates\" tooltip=\"Due soon\" /></room></rooms>");
            // its own rooms without subrooms of its own are there at the first look
            Assert.NotNull(learner.Mandator.Rooms["Recertification"]);
            var desktop = new TileManager();
            // Tile definitions are loaded first, then the home screen that refers to them by id.
            desktop.LoadTileDefinitions(org.Mandator);
            desktop.LoadHomeScreenConfiguration(org.Mandator);
            // Each call saves a document item of the given certification type and adds a status
            // override dated one month ahead for the learner, which makes a certificate that
            // expires soon.
            Action<CertificationType> expiresInAMonth = type =>
            {
                var item = new ItemModel { ItemType = ItemType.Document, Title = type.ToString(), CertificationType = type, StatusOverrideSpanMonths = 12 };
                item.Save(org.Admin);
                _db.Server.Execute($"INSERT INTO tblStatusUserItemOverride (id, user_id, item_id, overrideDate) VALUES ('{Guid.NewGuid()}', {learner.UserId}, '{item.Id}', dateadd('month', 1, getdate()))");
            };

            // Without any such item the tile is absent.
            Assert.Null(desktop.GetTile("recert", learner));
            expiresInAMonth(CertificationType.CalendarYearlyOnce);
            // An expiring item of type CalendarYearlyOnce still leaves the tile absent under the
            // mandator's allowed types.
            Assert.Null(desktop.GetTile("recert", learner));
            expiresInAMonth(CertificationType.FixInterval);
            // An item of type FixInterval makes the tile show.
            Assert.Equal("recert", desktop.GetTile("recert", learner).Codekey);
            Assert.Null(desktop.GetTile("recertSchmidt", learner));
            Assert.Equal("Renew certificates", learner.Mandator.Rooms["Recertification"].GetTitle(learner));
            Assert.Equal("Due soon", learner.Mandator.Rooms["Recertification"].GetTooltip(learner));
        }

        [Fact]
        public void ALinkToATagNoItemHasLeadsToTheErrorPage()
        {
            var (_, learner, _) = NewMandator();

            // The tag is unique, so no item can have it.
            string link = new ItemLinker(url => url).GenerateLink(learner, DatabaseFixture.UniqueName("NO-SUCH-TAG-"), Request, "/veldabex", ItemLinkType.Info);

            // Instead of failing, the linker returns the app-relative error page with the key for
            // a missing linked item.
            Assert.Equal("~/ErrorPages/ErrorPage.aspx?errorKey=ErrorPage.LinkItemMissing", link);
        }

        [Fact]
        public void AnItemOfTheLearnersOfferShowsWhereHeFindsItItsDatesAndItsInfo()
        {
            var (admin, learner, mandator) = NewMandator();
            // The item is available from tomorrow through eight days from today.
            DateTime start = DateTime.Today.AddDays(1), end = DateTime.Today.AddDays(8);
            Guid manual = DatabaseFixture.CreateItem(admin, ItemType.Document, "Manual");
            var module = new ModuleModel { Title = "Basics" };
            module.Save(admin);
            var designed = new ModuleModel { Id = module.Id };
            designed.InitPageData(admin);
            // The availability window is set on the module's item entry, and the scheduler data
            // and ItemInfos read it back below.
            designed.ItemsAssigned = new List<ModuleItem> { new ModuleItem { ModuleId = module.Id.Value, ItemId = manual, SortOrder = 1, AvailableFrom = start, AvailableTo = end } };
            designed.Save(admin);
            // The target group is saved through TargetGroupModel, and its Id is what the learner
            // and the offer are bound to.
            var staff = new TargetGroupModel { Title = "Staff", Description = "all staff" };
            staff.Save(admin);
            BOUser.AssignZielgruppe(learner.UserId, staff.Id.Value.ToString());
            var offer = new EduOfferModel { Title = "Onboarding", ModulesAssigned = new Dictionary<Guid, string> { { module.Id.Value, "Basics" } },
                TargetGroupsAssigned = new Dictionary<int, string> { { staff.Id.Value, "Staff" } } };
            offer.Save(admin);
            var topicArea = new TopicAreaModel { Tag = DatabaseFixture.UniqueName("TA-") };
            topicArea.LocalizedTitles[1033] = "Safety";
            // The manual is assigned to the topic area with sort order 1.
            topicArea.ItemsAssigned.Add(new KeyValuePair<Guid, int>(manual, 1));
            topicArea.Save(admin);

            // The filter lists the topic area of the learner's item by its title in the first
            // language asked for.
            Assert.Equal(new[] { "Safety" }, BOItems.AssignedTopicAreaFilter(learner.UserId, 1033, 1031).Values);
            // The scheduler holds one entry: the item with the window of its module entry.
            SchedulerData date = Assert.Single(BOTopicArea.GetUserSchedulerData(learner.UserId));
            Assert.Equal((manual, start, end), (date.item_id, date.startDate, date.endDate));
            DataRow info = new BOItems().ItemInfos(manual, learner.UserId, null, null, null);
            // ItemInfos reports the assignment as the offer and target group chain, together with
            // the module, the offer and the start of the window.
            Assert.Equal(((int)UserItemAssignmentMode.EduOfferTargetGroupChain, module.Id.Value, offer.Id.Value, start),
                ((int)info["assignedType_id"], (Guid)info["module_id"], (Guid)info["eduOffer_id"], (DateTime)info["availableFrom"]));
            Assert.True((bool)BOItems.GetEduCatalogItemInfo(manual, null, learner.UserId)["isAssigned"]);
            // The admin is not in the target group, so the item is not assigned to him.
            Assert.False((bool)BOItems.GetEduCatalogItemInfo(manual, null, admin.UserId)["isAssigned"]);
            // Breadcrumbs can be built for the learner's item reached through the offer.
            var breadcrumbs = new BreadcrumbGenerator(learner.UserId, 1033, manual, ItemType.Document, Request, "/veldabex").GetBreadcrumbs();
            Assert.True(breadcrumbs.Success);
        }

        [Fact]
        public void ATrainingEventsInfoPageListsItsAgendaDaysWithTheirStartAndEntries()
        {
            // The mandator gets a default sender address before CreateEvent is called.
            Mandator mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Desktop"), new Dictionary<string, string> { { "Mail.DefaultSenderAddress", "lms@example.org" } });
            var admin = AppUser.Get(_db.CreateUser(mandator, DatabaseFixture.UniqueName("admin"), role: "Administrator"), false);
            DateTime start = DateTime.Today.AddDays(30);
            Guid eventId = TrainingTests.CreateEvent(admin, "Moderation", start);
            // Agenda day 1 is the event's second day and starts at 9:30.
            var secondDay = new TrainingEventModel.TrainingEventAgendaDay(eventId, 1) { IsActive = true, StartTime = new TimeSpan(9, 30, 0) };
            BOTrainingAgenda.BOTrainingAgendaDay.Save(secondDay, admin.UserId);
            // Two manual entries of 15 and 90 minutes are saved, in order 1 and 2.
            foreach (var (order, minutes) in new[] { (1, 15), (2, 90) })
            {
                BOTrainingAgenda.BOTrainingAgendaDayEntry.Save(new TrainingEventModel.TrainingEventAgendaEntry(TrainingEventModel.TrainingEventAgendaEntry.AgendaType.manual)
                    { AgendaId = secondDay.Id.Value, OrderId = order, Duration = minutes, Topic = "Teil " + order }, admin.UserId);
            }

            // The entries come back in their order, as the duration sequence 15, 90 shows.
            DataTable agenda = BOItems.GetTrainingAgendaEntriesInfo(eventId);
            Assert.Equal(new int?[] { 15, 90 }, agenda.Rows.Cast<DataRow>().Select(r => r.Field<int?>("duration")));
            // The entries' start time is the event start plus one day plus 9.5 hours: with the
            // start 30 days from today, that is 9:30 on the day after.
            Assert.Equal(("Berlin", 1, true, start.AddDays(1).AddHours(9.5)),
                ((string)agenda.Rows[0]["location"], (int)agenda.Rows[0]["dayNumber"], (bool)agenda.Rows[0]["active"], (DateTime)agenda.Rows[0]["startTime"]));
        }
    }
}
