using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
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
            var topicArea = new TopicAreaModel { Tag = DatabaseFixture.UniqueName("safety-") };
            topicArea.LocalizedTitles[1031] = "Arbeitssicherheit";
            topicArea.LocalizedTitles[1033] = "Safety at work";
            topicArea.LocalizedDescriptions[1033] = "All about safety";
            topicArea.ItemsAssigned.Add(new KeyValuePair<Guid, int>(rules, 1));
            topicArea.ItemsAssigned.Add(new KeyValuePair<Guid, int>(drill, 2));
            topicArea.Save(author);

            var loaded = new TopicAreaModel { Id = topicArea.Id };
            loaded.InitPageData(author);
            Assert.Equal("Safety at work", loaded.LocalizedTitles[1033]);
            Assert.Equal("Arbeitssicherheit", loaded.LocalizedTitles[1031]);
            Assert.Equal(new[] { rules, drill }, loaded.ItemsAssigned.OrderBy(i => i.Value).Select(i => i.Key));

            loaded.LocalizedTitles[1033] = "Safety first";
            loaded.ItemsAssigned.RemoveAll(i => i.Key == rules);
            loaded.Save(author);
            var changed = new TopicAreaModel { Id = topicArea.Id };
            changed.InitPageData(author);
            Assert.Equal("Safety first", changed.LocalizedTitles[1033]);
            Assert.Equal(new[] { drill }, changed.ItemsAssigned.Select(i => i.Key));

            var boTopicArea = new BOTopicArea();
            DataTable list = boTopicArea.SelectTopicAreas(mandator.Id, false, 1033, 1031, 0, 10, out int total);
            Assert.Equal(1, total);
            Assert.Equal("Safety first", list.Rows[0]["title"]);

            var deleted = boTopicArea.DeleteTopicAreas(new List<Guid> { topicArea.Id.Value }, author.UserId, mandator.Id, false, 1033);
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

            Assert.Equal(mandator.ResourceString("AdminTool.General.Message.UniqueTag"), Assert.Single(errors).ErrorMessage);
        }
    }
}
