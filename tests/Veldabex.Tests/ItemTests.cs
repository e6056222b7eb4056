using System;
using System.Collections.Generic;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// Items (purpose 9): the common part of all learning objects, saved and loaded through the item base of the
    /// content models (ItemModel), listed and deleted through BOItems; objects through BOObjects.
    /// </summary>
    [Collection("Database")]
    public class ItemTests
    {
        private readonly DatabaseFixture _db;

        public ItemTests(DatabaseFixture db) => _db = db;

        [Fact]
        public void ItemsAreSavedReadBackChangedListedAndDeleted()
        {
            AppUser author = _db.CreateAuthor("Items", out Mandator mandator);
            Guid orgUnit = Guid.NewGuid();
            var first = new ItemModel { ItemType = ItemType.Document, Title = "Fire safety", Tag = DatabaseFixture.UniqueName("FS-"), EducationTime = 30, MaximumParticipants = 10 };
            first.Authorization.OrganisationUnitsPermissions = new Dictionary<Guid, Right> { { orgUnit, Right.read } };
            first.ContactInformation = new BOContacts.Contact { Name = "Ines Keller", Email = "ines.keller@example.org" };
            first.Save(author);
            var second = new ItemModel { ItemType = ItemType.Link, Title = "First aid", Tag = DatabaseFixture.UniqueName("FA_") };
            second.Save(author);

            var loaded = new ItemModel { Id = first.Id };
            loaded.InitPageData(author);
            Assert.Equal(ItemType.Document, loaded.ItemType);
            Assert.Equal("Fire safety", loaded.Title);
            Assert.Equal((30, 10), (loaded.EducationTime, loaded.MaximumParticipants));
            Assert.Equal(Right.read, loaded.Authorization.OrganisationUnitsPermissions[orgUnit]);
            Assert.Equal("Ines Keller", loaded.ContactInformation.Name);

            loaded.Title = "Fire safety 2026";
            loaded.Authorization.OrganisationUnitsPermissions = new Dictionary<Guid, Right> { { orgUnit, Right.write } };
            loaded.Save(author);
            var changed = new ItemModel { Id = first.Id };
            changed.InitPageData(author);
            Assert.Equal("Fire safety 2026", changed.Title);
            Assert.Equal(Right.write, changed.Authorization.OrganisationUnitsPermissions[orgUnit]);

            int count = 0;
            var items = BOItems.GetItems(mandator.Id, author.UserId, false, ItemType.All, "", null, "title", null, null, ref count, null);
            Assert.Equal(2, count);
            Assert.Equal(new[] { "Fire safety 2026", "First aid" }, items.Rows.Cast<System.Data.DataRow>().Select(r => r["title"].ToString()));
            // the search text's "_" goes to the database escaped as "[_]", and still finds the tag
            items = BOItems.GetItems(mandator.Id, author.UserId, false, ItemType.All, second.Tag, null, "title", null, null, ref count, null);
            Assert.Equal(new[] { "First aid" }, items.Rows.Cast<System.Data.DataRow>().Select(r => r["title"].ToString()));

            Assert.True(BOItems.DeleteItem(author, second.Id.Value));
            BOItems.GetItems(mandator.Id, author.UserId, false, ItemType.All, "", null, "title", null, null, ref count, null);
            Assert.Equal(1, count);
        }

        [Fact]
        public void AnObjectIsCreatedAndChangedInVersions()
        {
            AppUser author = _db.CreateAuthor("Items", out Mandator mandator);
            Guid? id = null;
            BOObjects.ChangeObject(BOObjects.ObjectType.MainFocus, ref id, mandator.Id, "Safety", "Safety at work", "", author, out int version);
            BOObjects.ChangeObject(BOObjects.ObjectType.MainFocus, ref id, mandator.Id, "Safety", "Safety at work and at home", "", author, out int changedVersion);

            Assert.Equal(1, version);
            Assert.Equal(2, changedVersion);
            Assert.Equal("Safety at work and at home", BOObjects.GetObject(id.Value, null)["titleForLearners"]);
            Assert.Equal("Safety at work", BOObjects.GetObject(id.Value, 1)["titleForLearners"]);
        }

        [Fact]
        public void AnItemThatIsDeletedAlreadyIsNotDeletedAgain()
        {
            AppUser author = _db.CreateAuthor("Items", out _);
            var item = new ItemModel { ItemType = ItemType.Document, Title = "Old manual" };
            item.Save(author);

            Assert.True(BOItems.DeleteItem(author, item.Id.Value));
            Assert.False(BOItems.DeleteItem(author, item.Id.Value));
        }
    }
}
