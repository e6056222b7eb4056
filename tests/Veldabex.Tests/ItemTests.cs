/*
 * Tests items against the database of DatabaseFixture through the models' Save and InitPageData
 * and the static calls of BOItems, BOObjects, BOUser and BOOrganisationUnits. Each test creates
 * its own author or Organisation, and the list and count assertions are filtered by that mandator,
 * so they expect only the rows the test itself wrote. A round trip always reloads into a new model
 * that has only its Id set, so the assertions read stored state rather than the object that was
 * saved. Tables that these tests cannot write through the library are seeded with raw SQL through
 * _db.Server.Execute.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Veldabex.Web.ViewModel;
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
        /// <summary>
        /// xUnit hands the same fixture instance to every class of the "Database" collection, and
        /// tests in one collection do not run in parallel.
        /// </summary>
        private readonly DatabaseFixture _db;

        public ItemTests(DatabaseFixture db) => _db = db;

        [Fact]
        public void ItemsAreSavedReadBackChangedListedAndDeleted()
        {
            // The mandator comes back with the author and is the filter for the GetItems calls
            // further down.
            AppUser author = _db.CreateAuthor("Items", out Mandator mandator);
            Guid orgUnit = Guid.NewGuid();
            // UniqueName makes the tag unique in the shared database, so a search by this tag can
            // only find this item.
            var first = new ItemModel { ItemType = ItemType.Document, Title = "Fire safety", Tag = DatabaseFixture.UniqueName("FS-"), EducationTime = 30, MaximumParticipants = 10 };
            // The org unit gets read permission here, is checked after reload, and is switched to
            // write before the second save.
            first.Authorization.OrganisationUnitsPermissions = new Dictionary<Guid, Right> { { orgUnit, Right.read } };
            first.ContactInformation = new BOContacts.Contact { Name = "Ines Keller", Email = "ines.keller@example.org" };
            // Save assigns the Id that the reload below depends on.
            first.Save(author);
            var second = new ItemModel { ItemType = ItemType.Link, Title = "First aid", Tag = DatabaseFixture.UniqueName("FA_") };
            second.Save(author);

            // This model carries only the Id, so every field asserted below must come from the
            // database through InitPageData.
            var loaded = new ItemModel { Id = first.Id };
            loaded.InitPageData(author);
            Assert.Equal(ItemType.Document, loaded.ItemType);
            Assert.Equal("Fire safety", loaded.Title);
            Assert.Equal((30, 10), (loaded.EducationTime, loaded.MaximumParticipants));
            Assert.Equal(Right.read, loaded.Authorization.OrganisationUnitsPermissions[orgUnit]);
            Assert.Equal("Ines Keller", loaded.ContactInformation.Name);

            // The loaded model is changed and saved again, and a second fresh model then confirms
            // that both the title and the permission were stored.
            loaded.Title = "Fire safety 2026";
            loaded.Authorization.OrganisationUnitsPermissions = new Dictionary<Guid, Right> { { orgUnit, Right.write } };
            loaded.Save(author);
            var changed = new ItemModel { Id = first.Id };
            changed.InitPageData(author);
            Assert.Equal("Fire safety 2026", changed.Title);
            Assert.Equal(Right.write, changed.Authorization.OrganisationUnitsPermissions[orgUnit]);

            // GetItems sets count through ref to the number of matching items; the returned table
            // holds the rows.
            int count = 0;
            // With empty search text both items match, and sorting by "title" puts "Fire safety …"
            // before "First aid" because "e" sorts before "s" after the common "Fir".
            var items = BOItems.GetItems(mandator.Id, author.UserId, false, ItemType.All, "", null, "title", null, null, ref count, null);
            Assert.Equal(2, count);
            Assert.Equal(new[] { "Fire safety 2026", "First aid" }, items.Rows.Cast<System.Data.DataRow>().Select(r => r["title"].ToString()));
            // the search text's "_" goes to the database escaped as "[_]", and still finds the tag
            items = BOItems.GetItems(mandator.Id, author.UserId, false, ItemType.All, second.Tag, null, "title", null, null, ref count, null);
            Assert.Equal(new[] { "First aid" }, items.Rows.Cast<System.Data.DataRow>().Select(r => r["title"].ToString()));

            // DeleteItem returns true when it deleted the item; only the count is checked after
            // the second listing, and it drops from 2 to 1.
            Assert.True(BOItems.DeleteItem(author, second.Id.Value));
            BOItems.GetItems(mandator.Id, author.UserId, false, ItemType.All, "", null, "title", null, null, ref count, null);
            Assert.Equal(1, count);
        }

        [Fact]
        public void AnObjectIsCreatedAndChangedInVersions()
        {
            AppUser author = _db.CreateAuthor("Items", out Mandator mandator);
            // A null id asks ChangeObject to create the object and receives the new id through
            // ref, so the second call changes that same object.
            Guid? id = null;
            BOObjects.ChangeObject(BOObjects.ObjectType.MainFocus, ref id, mandator.Id, "Safety", "Safety at work", "", author, out int version);
            BOObjects.ChangeObject(BOObjects.ObjectType.MainFocus, ref id, mandator.Id, "Safety", "Safety at work and at home", "", author, out int changedVersion);

            // The create gives version 1 and the change gives version 2.
            Assert.Equal(1, version);
            Assert.Equal(2, changedVersion);
            // Passing null as the version reads the latest version, while passing 1 still returns
            // the first title.
            Assert.Equal("Safety at work and at home", BOObjects.GetObject(id.Value, null)["titleForLearners"]);
            Assert.Equal("Safety at work", BOObjects.GetObject(id.Value, 1)["titleForLearners"]);
        }

        [Fact]
        public void AnItemThatIsDeletedAlreadyIsNotDeletedAgain()
        {
            AppUser author = _db.CreateAuthor("Items", out _);
            var item = new ItemModel { ItemType = ItemType.Document, Title = "Old manual" };
            item.Save(author);

            // The first delete returns true and the second returns false, because the item is
            // deleted already.
            Assert.True(BOItems.DeleteItem(author, item.Id.Value));
            Assert.False(BOItems.DeleteItem(author, item.Id.Value));
        }

        [Fact]
        public void AnItemIsNotifiedWhenANotificationOfTheTypesAskedWentOutForIt()
        {
            AppUser author = _db.CreateAuthor("Items", out _);
            // Both items are created, but only the first one gets a notification row below.
            Guid item = DatabaseFixture.CreateItem(author, ItemType.Document, "Fire safety"), other = DatabaseFixture.CreateItem(author, ItemType.Document, "Hygiene");
            // the year status reset job sent the author its first notification of the item
            _db.Server.Execute($"INSERT INTO tblUserItemNotifications (user_id, item_id, notificationType, sent) VALUES ({author.UserId}, '{item}', " +
                $"{(int)UserNotificationType.YearStatusResetFirstNotification}, getdate())");

            // The item counts as notified when any of the listed types was sent: the first type
            // matches here, although the second was never sent.
            Assert.True(BOItems.IsItemNotified(item, UserNotificationType.YearStatusResetFirstNotification, UserNotificationType.YearStatusResetSecondNotification));
            // Only the final notification type is asked for, and none of that type went out.
            Assert.False(BOItems.IsItemNotified(item, UserNotificationType.YearStatusResetFinalNotification));
            // With no type given, the item that has a row is reported and the item that has none
            // is not.
            Assert.True(BOItems.IsItemNotified(item));
            Assert.False(BOItems.IsItemNotified(other));
        }

        [Fact]
        public void ItemsAreFoundByTagAndTitleWithTheirVersionAndTheirTypesListed()
        {
            AppUser author = _db.CreateAuthor("Items", out Mandator mandator);
            // A unique tag keeps GetItemByTag from matching items saved by other tests.
            string tag = DatabaseFixture.UniqueName("HB-");
            var item = new ItemModel { ItemType = ItemType.Document, Title = "Handbook", Tag = tag };
            item.Save(author);
            // The reloaded item is renamed and saved; the assertions below show that this save
            // changes version 1 and adds no version 2.
            var changed = new ItemModel { Id = item.Id };
            changed.InitPageData(author);
            changed.Title = "Handbook 2026";
            changed.Save(author);
            Guid id = item.Id.Value;

            Assert.Equal(new[] { id }, BOItems.GetItemByTag(mandator.Id, tag));
            Assert.Equal(new[] { id }, BOItems.GetItemByTitle(mandator.Id, "Handbook 2026", ItemType.Document));
            Assert.Empty(BOItems.GetItemByTitle(mandator.Id, "Handbook 2026", ItemType.Link));
            // Both reads return the new title: the read of version 1 and the read without a
            // version.
            Assert.Equal(("Handbook 2026", "Handbook 2026"), (BOItems.GetItemTitle(id, 1), BOItems.GetItemTitle(id)));
            // Version 2 does not exist, so no title comes back for it.
            Assert.Null(BOItems.GetItemTitle(id, 2));
            Assert.Equal(mandator.Id, BOItems.GetItemMandatorId(id));
            // Without a date the last valid version is 1; for a date long before the item was
            // created there is none.
            Assert.Equal(1, BOItems.GetLastValidVersion(id, null));
            Assert.Null(BOItems.GetLastValidVersion(id, new DateTime(2000, 1, 1)));

            // "Poll" is listed among all item types but not among the searchable ones.
            Assert.Contains("Poll", BOItems.SelectItemTypes(false, null, null).Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            Assert.DoesNotContain("Poll", BOItems.SearchableItems().Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            // learning types have no writer in the library: seeded
            _db.Server.Execute("INSERT OR IGNORE INTO tblLearningTypes (id, name, codekey) VALUES (7, 'Blended learning', 'Blended')");
            Assert.Equal("Blended", BOItems.SelectLearningType(7)["codekey"]);
            Assert.Contains(7, BOItems.SelectLearningTypes().Rows.Cast<DataRow>().Select(r => (int)r["id"]));
        }

        [Fact]
        public void TheTutorsOfAnItemAreListedReorderedAndMovedToAPage()
        {
            // The role "Administrator" is passed so the author can manage the item's tutors.
            AppUser admin = _db.CreateAuthor("Tutors", out Mandator mandator, "Administrator");
            int anna = _db.CreateUser(mandator, DatabaseFixture.UniqueName("anna"), lastName: "Adler");
            int ben = _db.CreateUser(mandator, DatabaseFixture.UniqueName("ben"), lastName: "Berg");
            int cleo = _db.CreateUser(mandator, DatabaseFixture.UniqueName("cleo"), lastName: "Claus");
            Guid item = DatabaseFixture.CreateItem(admin, ItemType.Document, "Handbook");
            // the tutors (their writer, BOUser.AssignItem, is the users' part): seeded
            _db.Server.Execute($"INSERT INTO tblItemTutors (item_id, user_id, sortOrder) VALUES ('{item}', {anna}, 0), ('{item}', {ben}, 1), ('{item}', {cleo}, 2)");
            // The delegate reads the table again on each call, so every assertion sees the current
            // sort order.
            Func<IEnumerable<int>> order = () => BOItems.GetItemTutors(admin, item).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["user_id"]));

            // Moving the third tutor to position 0 pushes the other two down, giving third, first,
            // second.
            BOUser.ReorderTutorsOnTheme(new List<int> { cleo }, item, 0);
            Assert.Equal(new[] { cleo, anna, ben }, order());
            // After this move the third tutor ends up behind the other two again.
            BOUser.MoveTutorOnThemeToPage(new List<int> { cleo }, admin, item, null, null, null, 1, 2);
            Assert.Equal(new[] { anna, ben, cleo }, order());

            // Only the second tutor matches the last-name search, and the out total reports that
            // single match.
            DataTable found = BOUser.GetTutorsForItems(admin, item, "Berg", null, null, -1, 10, 0, out int total);
            Assert.Equal((1, ben), (total, Convert.ToInt32(Assert.Single(found.Rows.Cast<DataRow>())["user_id"])));
            // The item comes back among the second tutor's tutored items of type Document.
            DataRow tutored = Assert.Single(BOUser.GetTutorItems(ben, (int)ItemType.Document, 1033, true).Rows.Cast<DataRow>());
            Assert.Equal(item, (Guid)tutored["id"]);
        }

        [Fact]
        public void TheMembersOfAnOffersTargetGroupHaveItsItemsAndMayOpenThem()
        {
            // Organisation creates the mandator with an admin, and this test adds its users and
            // target groups to it.
            var org = new Organisation(_db, "Access");
            int learner = _db.CreateUser(org.Mandator, "lena"), other = _db.CreateUser(org.Mandator, "otto");
            Guid manual = DatabaseFixture.CreateItem(org.Admin, ItemType.Document, "Manual");
            var module = new ModuleModel { Title = "Basics" };
            module.Save(org.Admin);
            var designed = new ModuleModel { Id = module.Id };
            designed.InitPageData(org.Admin);
            // The item reaches the module only through the ItemsAssigned list of the reloaded
            // module and its second save.
            designed.ItemsAssigned = new List<ModuleItem> { new ModuleItem { ModuleId = module.Id.Value, ItemId = manual, SortOrder = 1 } };
            designed.Save(org.Admin);
            int staff = org.CreateTargetGroup("Staff");
            // The learner joins the target group, whose id AssignZielgruppe takes as a string.
            BOUser.AssignZielgruppe(learner, staff.ToString());
            // The offer links the module to the target group, which completes the chain learner,
            // target group, offer, module, item; the other user is outside it.
            var offer = new EduOfferModel { Title = "Onboarding", ModulesAssigned = new Dictionary<Guid, string> { { module.Id.Value, "Basics" } },
                TargetGroupsAssigned = new Dictionary<int, string> { { staff, "Staff" } } };
            offer.Save(org.Admin);

            // The learner is the only user for whom the item is available.
            Assert.Equal(new[] { learner }, BOItems.GetAllUsersIdsAvailableForItem(manual));
            Assert.True(BOItems.CanUserAccessItem(org.Mandator.Id, learner, manual, ItemType.Document, false, ViewModelType.Curriculum));
            Assert.False(BOItems.CanUserAccessItem(org.Mandator.Id, other, manual, ItemType.Document, false, ViewModelType.Curriculum));
            Assert.True(BOItems.IsWbtOrDocumentConnectedAndNotBlockedForUser(learner, manual));
            Assert.False(BOItems.IsWbtOrDocumentConnectedAndNotBlockedForUser(other, manual));
            // Titles come back for the offer, the module and the module's item; they are sorted
            // because GetItemsForTgs returns them in no fixed order.
            Assert.Equal(new[] { "Basics", "Manual", "Onboarding" },
                BOItems.GetItemsForTgs(new List<Guid>(), false, new List<int> { staff }, false, ItemType.All).Values.OrderBy(t => t));

            // Locking returns false while the item is already locked for the user, and true again
            // after an unlock.
            Assert.True(BOItems.LockUserItem(learner, manual));
            Assert.False(BOItems.LockUserItem(learner, manual));
            Assert.True(BOItems.UnlockUserItem(learner, manual));
            Assert.True(BOItems.LockUserItem(learner, manual));
            Assert.True(BOItems.UnlockUserItem(learner, manual));
        }

        [Fact]
        public void AnItemsOrganisationUnitsFormATreeAndANewItemGetsThoseOfItsOwner()
        {
            var org = new Organisation(_db, "ItemUnits");
            // Sales gets head office as its parent, which the tree shows below as ParentId.
            Guid head = org.CreateUnit("Head office", "HO"), sales = org.CreateUnit("Sales", "HO-S", head);
            // The admin becomes an employee of Sales; the default tree below is built from this
            // membership.
            BOOrganisationUnits.AssignUsers2OrganisationUnits(new List<int> { org.Admin.UserId },
                new Dictionary<Guid, OrganisationUnitPosition> { { sales, OrganisationUnitPosition.Employee } });

            // The tree lists the mandator's units, and only the unit in the permission dictionary
            // is marked assigned and carries its right.
            List<OrgUnitPermissionNode> tree = BOItems.GetItemOrgUnitsAndPermissionsTree(new Dictionary<Guid, Right> { { sales, Right.write } }, org.Mandator.Id);
            Assert.Equal(new[] { ("Head office", false, (Right?)null), ("Sales", true, (Right?)Right.write) },
                tree.Select(n => (n.Title, n.IsAssigned, n.OrganisationUnitPermission)));
            Assert.Equal(head, tree.Single(n => n.Id == sales).ParentId);
            // A new item's default tree marks the owner's unit as assigned with the right passed
            // in, here read given as its int value.
            List<OrgUnitPermissionNode> defaults = BOItems.GetDefaultItemOrgUnitsAndPermissionsTree(org.Admin.UserId, (int)Right.read);
            Assert.Equal(new[] { ("Head office", false, (Right?)null), ("Sales", true, (Right?)Right.read) },
                defaults.Select(n => (n.Title, n.IsAssigned, n.OrganisationUnitPermission)));
        }
    }
}
