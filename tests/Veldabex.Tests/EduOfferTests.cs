using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model.AdminTool.UserManagement;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// Education offers and modules (purpose 13): versioned saves of ModuleModel and EduOfferModel through the item
    /// base, the items of a module and the modules of an education offer.
    /// </summary>
    [Collection("Database")]
    public class EduOfferTests
    {
        private readonly DatabaseFixture _db;

        public EduOfferTests(DatabaseFixture db) => _db = db;

        [Fact]
        public void AModuleWithTwoItemsIsPutIntoAnEducationOfferReadBackAndChanged()
        {
            AppUser author = _db.CreateAuthor("Offers", out Mandator mandator, "Administrator");
            Guid rules = DatabaseFixture.CreateItem(author, ItemType.Document, "Safety rules"), drill = DatabaseFixture.CreateItem(author, ItemType.Document, "Fire drill");
            var module = new ModuleModel { Title = "Safety basics", Participants = "All staff" };
            module.Save(author);
            // Items can be assigned only once the module is saved, because each ModuleItem needs
            // the module's id.
            var designed = new ModuleModel { Id = module.Id };
            designed.InitPageData(author);
            designed.ItemsAssigned = new List<ModuleItem>
            {
                new ModuleItem { ModuleId = module.Id.Value, ItemId = rules, SortOrder = 1 },
                new ModuleItem { ModuleId = module.Id.Value, ItemId = drill, SortOrder = 2 }
            };
            designed.Save(author);

            var loaded = new ModuleModel { Id = module.Id };
            loaded.InitPageData(author);
            Assert.Equal("Safety basics", loaded.Title);
            Assert.Equal("All staff", loaded.Participants);
            // Items are read back in SortOrder: rules (1), then drill (2).
            Assert.Equal(new[] { rules, drill }, loaded.ItemsAssigned.Select(i => i.ItemId));

            loaded.Title = "Safety basics 2026";
            loaded.ItemsAssigned = loaded.ItemsAssigned.Where(i => i.ItemId == drill).ToList();
            loaded.Save(author);
            DataTable items = BOModules.Instance.GetModuleItems(mandator.Id, false, 1033, false, module.Id.Value, author.UserId);
            Assert.Equal(new[] { drill }, items.Rows.Cast<DataRow>().Select(r => (Guid)r["item_id"]));
            Assert.Equal("Safety basics 2026", BOItems.GetItemTitleById(module.Id.Value));

            var empty = new ModuleModel { Title = "Safety extras" };
            empty.Save(author);
            var offer = new EduOfferModel { Title = "Safety programme" };
            offer.ModulesAssigned = new Dictionary<Guid, string> { { module.Id.Value, "Safety basics 2026" }, { empty.Id.Value, "Safety extras" } };
            var staff = new TargetGroupModel { Title = "Staff", Description = "all staff" };
            staff.Save(author);
            offer.TargetGroupsAssigned = new Dictionary<int, string> { { staff.Id.Value, "Staff" } };
            offer.Save(author);
            var loadedOffer = new EduOfferModel { Id = offer.Id };
            loadedOffer.InitPageData(author);
            Assert.Equal("Safety programme", loadedOffer.Title);
            // Ordering by "is empty" puts the filled module first because false sorts before true,
            // so the dictionary's own order does not matter.
            Assert.Equal(new[] { module.Id.Value, empty.Id.Value }, loadedOffer.ModulesAssigned.Keys.OrderBy(k => k == empty.Id.Value));
            Assert.Equal(new[] { "Staff" }, loadedOffer.TargetGroupsAssigned.Values);
            // a module without items finds its education offer too
            var loadedEmpty = new ModuleModel { Id = empty.Id };
            loadedEmpty.InitPageData(author);
            // A module without items still finds its education offer, not only modules that have
            // items.
            Assert.Equal(new[] { offer.Id.Value }, loadedEmpty.EduOfferAssignments.Keys);

            // No target group has id int.MaxValue; saving then throws exactly Exception, because
            // Assert.Throws does not match derived types.
            var unknownGroup = new EduOfferModel { Title = "Safety refresher", TargetGroupsAssigned = new Dictionary<int, string> { { int.MaxValue, "Gone" } } };
            Assert.Throws<Exception>(() => unknownGroup.Save(author));
        }

        [Fact]
        public void ACurriculumModuleOutsideTheCatalogueIsRefused()
        {
            AppUser author = _db.CreateAuthor("Offers", out _, "Administrator");
            var module = new ModuleModel { Title = "Onboarding", IsCurriculum = true };

            List<ValidationResult> errors = module.Validate(new ValidationContext(module), author).ToList();

            // A curriculum module that is not available in the catalogue gets this resource string
            // as a validation error.
            Assert.Contains(errors, e => e.ErrorMessage == author.ResourceString("AdminTool.AdminModuleEdit.Warning.CombiningCurriculumWithoutCatalogAvailability"));
        }

        [Fact]
        public void AModuleItemWaitsForThePreconditionsOfItsModuleUntilTheyArePassed()
        {
            AppUser author = _db.CreateAuthor("Offers", out Mandator mandator, "Administrator");
            int learner = _db.CreateUser(mandator, DatabaseFixture.UniqueName("lena"));
            var intro = new VideoModel { Title = "Intro", PlatformTypeInfo = BOVideos.GetPlatformTypeInfo(VideoPlatformType.Youtube), DurationSeconds = 60, ThresholdPercent = 50 };
            intro.Save(author);
            Guid manual = DatabaseFixture.CreateItem(author, ItemType.Document, "Manual");
            var module = new ModuleModel { Title = "Basics" };
            module.Save(author);
            var designed = new ModuleModel { Id = module.Id };
            designed.InitPageData(author);
            designed.ItemsAssigned = new List<ModuleItem>
            {
                new ModuleItem { ModuleId = module.Id.Value, ItemId = intro.Id.Value, SortOrder = 1, IsPrecondition = 1 },
                new ModuleItem { ModuleId = module.Id.Value, ItemId = manual, SortOrder = 2, DependsOnPreconditions = 1 }
            };
            designed.Save(author);
            // Precondition checks take the module item's id (moduleItem_id), not the item's id.
            Guid manualInModule = (Guid)BOModules.Instance.GetModuleItems(mandator.Id, false, 1033, false, module.Id.Value, learner)
                .Rows.Cast<DataRow>().Single(r => (Guid)r["item_id"] == manual)["moduleItem_id"];

            Assert.True(BOModules.Instance.IsModuleItemBlockedByPrecondition(learner, manualInModule));
            BlockingReasons reasons = BOItems.GetBlockingReasons(learner, manual, module.Id).Value;
            // The manual is blocked only by the item precondition, not by a time restriction of
            // the module.
            Assert.Equal((ItemType.Document, true, false), (reasons.ItemType, reasons.isBlockedByItemPrecondition, reasons.isBlockedByModuleTimeRestriction));

            // the learner watches the video past its threshold: he passed it
            var playback = new VideoPlaybackInfo { UserId = learner, VideoId = intro.Id.Value, PositionSeconds = 0 };
            playback.SegmentId = BOVideos.StartPlayback(playback).Value;
            playback.PositionSeconds = 40;
            Assert.True(BOVideos.EndPlayback(playback).Success);

            Assert.False(BOModules.Instance.IsModuleItemBlockedByPrecondition(learner, manualInModule));
            Assert.False(BOItems.GetBlockingReasons(learner, manual, module.Id).Value.isBlockedByItemPrecondition);
            // An unknown module item yields null, not false.
            Assert.Null(BOModules.Instance.IsModuleItemBlockedByPrecondition(learner, Guid.NewGuid()));
        }
    }
}
