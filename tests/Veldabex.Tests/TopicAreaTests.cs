using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Veldabex.Web.ViewModel;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// Topic areas (purpose 12): the catalogue structure with texts per language and the items in it, through
    /// TopicAreaModel and BOTopicArea.
    /// </summary>
    [Collection("Database")]
    public class TopicAreaTests
    {
        private readonly DatabaseFixture _db;

        public TopicAreaTests(DatabaseFixture db) => _db = db;

        [Fact]
        public void ATopicAreaIsCreatedWithItsItemsReadBackChangedListedAndDeleted()
        {
            AppUser author = _db.CreateAuthor("Topics", out Mandator mandator, "Administrator");
            Guid rules = DatabaseFixture.CreateItem(author, ItemType.Document, "Safety rules"), drill = DatabaseFixture.CreateItem(author, ItemType.Document, "Fire drill");
            // Tags must be unique (see the next test), and the database is shared, so every tag is
            // made unique.
            var topicArea = new TopicAreaModel { Tag = DatabaseFixture.UniqueName("safety-") };
            topicArea.LocalizedTitles[1031] = "Arbeitssicherheit";
            topicArea.LocalizedTitles[1033] = "Safety at work";
            topicArea.LocalizedDescriptions[1033] = "All about safety";
            // The int is the sort order. The read-back below orders by it.
            topicArea.ItemsAssigned.Add(new KeyValuePair<Guid, int>(rules, 1));
            topicArea.ItemsAssigned.Add(new KeyValuePair<Guid, int>(drill, 2));
            topicArea.Save(author);

            var loaded = new TopicAreaModel { Id = topicArea.Id };
            loaded.InitPageData(author);
            Assert.Equal("Safety at work", loaded.LocalizedTitles[1033]);
            Assert.Equal("Arbeitssicherheit", loaded.LocalizedTitles[1031]);
            Assert.Equal(new[] { rules, drill }, loaded.ItemsAssigned.OrderBy(i => i.Value).Select(i => i.Key));

            loaded.LocalizedTitles[1033] = "Safety first";
            // Removing the pair and saving drops the item from the topic area.
            loaded.ItemsAssigned.RemoveAll(i => i.Key == rules);
            loaded.Save(author);
            var changed = new TopicAreaModel { Id = topicArea.Id };
            changed.InitPageData(author);
            Assert.Equal("Safety first", changed.LocalizedTitles[1033]);
            Assert.Equal(new[] { drill }, changed.ItemsAssigned.Select(i => i.Key));

            var boTopicArea = new BOTopicArea();
            // Paging starts at 0 with 10 rows. The total is 1 because the mandator is new to this
            // test.
            DataTable list = boTopicArea.SelectTopicAreas(mandator.Id, false, 1033, 1031, 0, 10, out int total);
            Assert.Equal(1, total);
            Assert.Equal("Safety first", list.Rows[0]["title"]);

            var deleted = boTopicArea.DeleteTopicAreas(new List<Guid> { topicArea.Id.Value }, author.UserId, mandator.Id, false, 1033);
            // Each deleted topic area comes back as a pair whose second element is its title.
            Assert.Equal("Safety first", deleted.Value.Single().Item2);
            boTopicArea.SelectTopicAreas(mandator.Id, false, 1033, 1031, 0, 10, out total);
            Assert.Equal(0, total);
        }

        [Fact]
        public void ATopicAreaMayNotTakeTheTagOfAnother()
        {
            AppUser author = _db.CreateAuthor("Topics", out Mandator mandator, "Administrator");
            string tag = DatabaseFixture.UniqueName("first-aid-");
            var first = new TopicAreaModel { Tag = tag };
            first.LocalizedTitles[1033] = "First aid";
            first.Save(author);

            var second = new TopicAreaModel { Tag = tag };
            second.LocalizedTitles[1033] = "First aid again";
            List<ValidationResult> errors = second.Validate(new ValidationContext(second), mandator);

            // Exactly one error: the tag taken by the first topic area. Its text is the mandator's
            // resource.
            Assert.Equal(mandator.ResourceString("AdminTool.General.Message.UniqueTag"), Assert.Single(errors).ErrorMessage);
        }

        private static Guid TopicArea(AppUser author, string title, Guid? item = null, Guid? curriculumOffer = null)
        {
            var topicArea = new TopicAreaModel { Tag = DatabaseFixture.UniqueName("ta-") };
            topicArea.LocalizedTitles[1033] = title;
            if (item.HasValue)
            {
                topicArea.ItemsAssigned.Add(new KeyValuePair<Guid, int>(item.Value, 1));
            }
            if (curriculumOffer.HasValue)
            {
                topicArea.CurriculumEduOffersAssigned.Add(new KeyValuePair<Guid, int>(curriculumOffer.Value, 1));
                // Offer assignments are saved together with the flag marking them as changed.
                topicArea.IsAssignedCurriculumEduOffersChanged = true;
            }
            topicArea.Save(author);
            return topicArea.Id.Value;
        }

        [Fact]
        public void LearnersFindTheTopicAreasOfTheCatalogueAndOfTheirOffers()
        {
            LearnerDesktopTests.DeployLearnerMenu();
            var org = new Organisation(_db, "Topics");
            // Only the first learner is put in the target group of the offer below.
            int learner = _db.CreateUser(org.Mandator, "lena"), other = _db.CreateUser(org.Mandator, "otto");
            // Being available for the education catalogue lets the catalogue topic area show this
            // document to learners.
            var drill = new ItemModel { ItemType = ItemType.Document, Title = "Fire drill", IsAvailableForEduCatalog = true };
            drill.Save(org.Admin);
            int staff = org.CreateTargetGroup("Staff");
            BOUser.AssignZielgruppe(learner, staff.ToString());
            var offer = new EduOfferModel { Title = "Onboarding", TargetGroupsAssigned = new Dictionary<int, string> { { staff, "Staff" } } };
            offer.Save(org.Admin);
            Guid catalogue = TopicArea(org.Admin, "Catalogue", item: drill.Id), curriculum = TopicArea(org.Admin, "Curriculum", curriculumOffer: offer.Id);
            var boTopicArea = new BOTopicArea();
            var request = new Uri("https://safety.example.org/veldabex/Default.aspx");

            // The catalogue area is found through its available item. The curriculum area is found
            // only through the offer of the learner's target group.
            Assert.Equal(new[] { "Catalogue" }, boTopicArea.GetUserTopicAreasforEducationCatalog(learner, 1033, 1031, 0, 10, org.Mandator.Id, "/veldabex", request).Select(t => t.Title));
            Assert.Equal(new[] { "Curriculum" }, BOTopicArea.GetUserTopicAreasForCurriculum(learner, 1033, 1031).Select(t => t.Value));
            Assert.Equal(curriculum, Assert.Single(boTopicArea.GetUserTopicAreasForCurriculum(learner, 1033, 1031, 0, 10, org.Mandator.Id, "/veldabex", request)).Id);
            Assert.True(BOTopicArea.HasUserAnyCurriculumTopicArea(learner));
            Assert.False(BOTopicArea.HasUserAnyCurriculumTopicArea(other));
            Assert.True(boTopicArea.CanUserAccessTopicArea(learner, 1033, 1031, false, catalogue, false, org.Mandator.Id));
            Assert.True(boTopicArea.CanUserAccessTopicArea(learner, 1033, 1031, false, curriculum, true, org.Mandator.Id));
            Assert.False(boTopicArea.CanUserAccessTopicArea(other, 1033, 1031, false, curriculum, true, org.Mandator.Id));
            var leadership = new EduOfferModel { Title = "Leadership" };
            leadership.Save(org.Admin);
            Guid elsewhere = TopicArea(org.Admin, "Leadership", curriculumOffer: leadership.Id);
            // The Leadership offer has no target group, so its curriculum area stays closed to the
            // learner.
            Assert.False(boTopicArea.CanUserAccessTopicArea(learner, 1033, 1031, false, elsewhere, true, org.Mandator.Id));
            Assert.True(BOItems.CanUserAccessItem(org.Mandator.Id, learner, drill.Id.Value, ItemType.Document, false, ViewModelType.EducationCatalog));
            // The document is reached through the catalogue, but not through any curriculum.
            Assert.False(BOItems.CanUserAccessItem(org.Mandator.Id, learner, drill.Id.Value, ItemType.Document, false, ViewModelType.Curriculum));

            DataRow info = BOTopicArea.GetInfoDetails(catalogue, learner);
            Assert.Equal(("Catalogue", 1), ((string)info["title"], (int)info["itemCount"]));
            DataRow item = Assert.Single(BOTopicArea.GetTopicAreaInfoItems(catalogue, learner).Rows.Cast<DataRow>());
            // Available to the learner, but not assigned to them.
            Assert.Equal(("Fire drill", true, false), ((string)item["title"], (bool)item["isAvailable"], (bool)item["isAssigned"]));
            DataRow offered = Assert.Single(BOTopicArea.GetTopicAreaCurriculumEduOffersInfo(curriculum, learner, org.Mandator.Id).Rows.Cast<DataRow>());
            Assert.Equal(("Onboarding", true), ((string)offered["title"], (bool)offered["isAssignedToUser"]));
        }

        [Fact]
        public void TopicAreasAreReorderedMovedToAPageAndCheckedBeforeTheirDeletion()
        {
            AppUser author = _db.CreateAuthor("Topics", out Mandator mandator, "Administrator");
            Guid rules = DatabaseFixture.CreateItem(author, ItemType.Document, "Safety rules");
            var offer = new EduOfferModel { Title = "Onboarding" };
            offer.Save(author);
            Guid first = TopicArea(author, "First", item: rules), second = TopicArea(author, "Second"), third = TopicArea(author, "Third");
            var boTopicArea = new BOTopicArea();
            Func<IEnumerable<string>> order = () => boTopicArea.SelectTopicAreas(mandator.Id, false, 1033, 1031, 0, 10, out _).Rows.Cast<DataRow>().Select(r => (string)r["title"]);

            // Moving Third to position 0 returns the moved titles and gives Third, First, Second.
            Assert.Equal(new[] { "Third" }, boTopicArea.ReorderTopicAreas(new List<Guid> { third }, 0, mandator.Id, false, 1033).Value.Select(t => t.Item2));
            Assert.Equal(new[] { "Third", "First", "Second" }, order());
            // Moving Third to page 1 here yields First, Third, Second.
            boTopicArea.MoveTopicAreasToPage(new List<Guid> { third }, 1, mandator.Id, false, null, null, 1033);
            Assert.Equal(new[] { "First", "Third", "Second" }, order());

            // Only the topic area holding an item is reported; the empty one would be deleted
            // without question.
            Assert.Equal(new[] { "First" }, boTopicArea.CheckTopicAreasForDeletion(new List<Guid> { first, second }, mandator.Id, 1033).Value);
            // The passed offer with sort order 3 comes back as assigned with that sort order and
            // not read-only.
            AssignmentEntry<Guid> entry = Assert.Single(BOTopicArea.SelectEduOffersForCurriculumTopicAreaAssignment(second,
                new List<KeyValuePair<Guid, int>> { new KeyValuePair<Guid, int>(offer.Id.Value, 3) }, mandator.Id, author.UserId, false).Value);
            Assert.Equal(("Onboarding", true, 3, false), (entry.Title, entry.IsAssigned, entry.SortOrder, entry.IsReadOnly));
        }
    }
}
