using System;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.BizObjects.Ratings;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Xunit;

namespace Veldabex.Tests
{
    [Collection("Database")]
    public class RatingTests
    {
        private readonly DatabaseFixture _db;

        public RatingTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void TwoUsersRatingsMakeTheItemsOverviewAndTheCategoryChanges()
        {
            var org = new Organisation(_db, "Ratings");
            var mandator = org.Mandator;
            int admin = org.Admin.UserId;
            int anna = _db.CreateUser(mandator, DatabaseFixture.UniqueName("anna"));
            int ben = _db.CreateUser(mandator, DatabaseFixture.UniqueName("ben"));
            Guid item = BOItems.SaveItem(admin, mandator.Id, null, new Item { Title = "Fire safety", ItemTypeId = (int)ItemType.Document, IsRateable = true }).Value;

            var ratings = new BORating();
            var category = new RatingCategoryModel { IsCommentPossible = true };
            category.LocalizedTitles[1031] = "Verständlichkeit";
            category.LocalizedTitles[1033] = "Clarity";
            category.ItemTypes.Add(ItemType.Document);
            category.Save(org.Admin);
            Guid categoryId = category.Id.Value;
            int categories;
            var list = ratings.SelectRatingCategories(mandator.Id, false, 1033, 1031, 0, 10, out categories, itemTypeFilter: new[] { ItemType.Document });
            Assert.Equal(1, categories);
            Assert.Equal("Clarity", list.Rows[0]["title"]);

            Assert.True(new UserRatings(anna).Save(item, 4, null, null));
            Assert.True(new UserRatings(ben).Save(item, 1, null, null));
            Assert.True(new UserRatings(ben).Save(item, 2, null, null));
            Assert.True(new UserRatings(anna).Save(item, 5, categoryId, "Clear and short"));

            int total;
            var overview = ratings.SelectItemRatingOverview(mandator.Id, null, null, null, null, null, null, false, "title", true, 0, 10, out total);
            Assert.Equal(1, total);
            Assert.Equal(item, (Guid)overview.Rows[0]["item_id"]);
            Assert.Equal(3.0, Convert.ToDouble(overview.Rows[0]["averageRating"]));
            Assert.Equal(2, (int)overview.Rows[0]["numberOfRatings"]);
            var annasView = new UserRatings(anna).GetUserItemRating(item);
            Assert.Equal(4, annasView.UserRating);
            Assert.True(annasView.HasCategories);

            var read = new RatingCategoryModel { Id = categoryId };
            read.InitPageData(org.Admin);
            Assert.Equal("Verständlichkeit", read.LocalizedTitles[1031]);
            Assert.True(read.IsCommentPossible);
            read.LocalizedTitles[1033] = "Clearness";
            read.IsCommentPossible = false;
            read.Save(org.Admin);
            RatingCategory changed = ratings.GetRatingCategoryNonLocalized(categoryId).Value;
            Assert.False(changed.IsCommentPossible);
            Assert.Equal(mandator.Id, changed.MandatorId);
            Assert.Equal("Clearness", ratings.GetResources(changed.LocalizedTitleId).Value.Single(r => r.Language_id == 1033).Text);
            Assert.Equal((int)ItemType.Document, (int)Assert.Single(ratings.GetItemTypes(categoryId).Value));
        }

        [Fact]
        public void ARatingOutsideOneToFiveIsNotSaved()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Ratings"));
            int user = _db.CreateUser(mandator, DatabaseFixture.UniqueName("carl"));
            Guid item = BOItems.SaveItem(user, mandator.Id, null, new Item { Title = "Ladders", ItemTypeId = (int)ItemType.Document, IsRateable = true }).Value;

            Assert.False(new UserRatings(user).Save(item, 6, null, null));
            Assert.Equal(0, new UserRatings(user).GetUserItemRating(item).UserRating);
        }
    }
}
