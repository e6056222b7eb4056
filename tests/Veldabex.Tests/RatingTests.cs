/*
 * Runs the rating API end to end against the shared test database. Users rate items overall and
 * per category, and the results are read back through item overviews, per-user views, comment
 * lists and category management calls. Each test builds its own organisation or mandator with
 * names from DatabaseFixture.UniqueName, so tests on the one database do not read each other's
 * rows. A category has to be saved through RatingCategoryModel.Save before a rating can refer to
 * its id. The NewCategory helper at the end wraps that step for the later tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.BizObjects.Ratings;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// The "Database" collection makes xUnit pass every class in it the same DatabaseFixture, and
    /// those classes do not run in parallel with each other.
    /// </summary>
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
            // The item is saved as rateable, and Value unwraps the returned result to the new
            // item's id, which all the ratings below refer to.
            Guid item = BOItems.SaveItem(admin, mandator.Id, null, new Item { Title = "Fire safety", ItemTypeId = (int)ItemType.Document, IsRateable = true }).Value;

            var ratings = new BORating();
            var category = new RatingCategoryModel { IsCommentPossible = true };
            category.LocalizedTitles[1031] = "Verständlichkeit";
            category.LocalizedTitles[1033] = "Clarity";
            category.ItemTypes.Add(ItemType.Document);
            category.Save(org.Admin);
            Guid categoryId = category.Id.Value;
            int categories;
            // The list is filtered to document categories, and the out parameter receives the
            // total count, here 1 for the category just saved.
            var list = ratings.SelectRatingCategories(mandator.Id, false, 1033, 1031, 0, 10, out categories, itemTypeFilter: new[] { ItemType.Document });
            Assert.Equal(1, categories);
            Assert.Equal("Clarity", list.Rows[0]["title"]);

            Assert.True(new UserRatings(anna).Save(item, 4, null, null));
            Assert.True(new UserRatings(ben).Save(item, 1, null, null));
            Assert.True(new UserRatings(ben).Save(item, 2, null, null));
            // A rating that carries a category id is a category rating and stays out of the item's
            // overall average, as the overview below shows.
            Assert.True(new UserRatings(anna).Save(item, 5, categoryId, "Clear and short"));

            int total;
            var overview = ratings.SelectItemRatingOverview(mandator.Id, null, null, null, null, null, null, false, "title", true, 0, 10, out total);
            Assert.Equal(1, total);
            Assert.Equal(item, (Guid)overview.Rows[0]["item_id"]);
            // Traced: (Anna's 4 + Ben's latest 2) / 2 = 3.0. Ben's earlier 1 and Anna's category
            // rating of 5 are not counted.
            Assert.Equal(3.0, Convert.ToDouble(overview.Rows[0]["averageRating"]));
            Assert.Equal(2, (int)overview.Rows[0]["numberOfRatings"]);
            var annasView = new UserRatings(anna).GetUserItemRating(item);
            // Anna's own view reports her overall 4 rather than her category 5, and HasCategories
            // is true because a category applies to the item.
            Assert.Equal(4, annasView.UserRating);
            Assert.True(annasView.HasCategories);

            var read = new RatingCategoryModel { Id = categoryId };
            // InitPageData loads the saved category through the Id set above, so the Save further
            // down updates the same category.
            read.InitPageData(org.Admin);
            Assert.Equal("Verständlichkeit", read.LocalizedTitles[1031]);
            Assert.True(read.IsCommentPossible);
            read.LocalizedTitles[1033] = "Clearness";
            read.IsCommentPossible = false;
            read.Save(org.Admin);
            RatingCategory changed = ratings.GetRatingCategoryNonLocalized(categoryId).Value;
            Assert.False(changed.IsCommentPossible);
            Assert.Equal(mandator.Id, changed.MandatorId);
            // The localized title is stored as resources under LocalizedTitleId, one per language,
            // and the 1033 resource holds the changed text.
            Assert.Equal("Clearness", ratings.GetResources(changed.LocalizedTitleId).Value.Single(r => r.Language_id == 1033).Text);
            Assert.Equal((int)ItemType.Document, (int)Assert.Single(ratings.GetItemTypes(categoryId).Value));
        }

        [Fact]
        public void ARatingOutsideOneToFiveIsNotSaved()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Ratings"));
            int user = _db.CreateUser(mandator, DatabaseFixture.UniqueName("carl"));
            Guid item = BOItems.SaveItem(user, mandator.Id, null, new Item { Title = "Ladders", ItemTypeId = (int)ItemType.Document, IsRateable = true }).Value;

            // 6 lies above the one-to-five range, so Save returns false and nothing is stored;
            // GetUserItemRating then reports 0 for this user.
            Assert.False(new UserRatings(user).Save(item, 6, null, null));
            Assert.Equal(0, new UserRatings(user).GetUserItemRating(item).UserRating);
        }

        [Fact]
        public void RatingCategoriesAreReorderedMovedCheckedAndDeleted()
        {
            var org = new Organisation(_db, "Ratings");
            var ratings = new BORating();
            Guid clarity = NewCategory(org, "Clarity"), length = NewCategory(org, "Length"), examples = NewCategory(org, "Examples");
            // Reads the category titles in list order, with the same filter and languages each
            // time, so the order can be compared after every move.
            Func<string[]> titles = () => ratings.SelectRatingCategories(org.Mandator.Id, false, 1033, 1031, 0, 10, out _).Rows.Cast<DataRow>()
                .Select(r => (string)r["title"]).ToArray();

            // The reorder puts Examples at position 0, and the call returns the moved categories
            // as pairs whose second item is the title.
            Assert.Equal("Examples", ratings.ReorderRatingCategories(new List<Guid> { examples }, 0, org.Mandator.Id, false, 1033, 1031).Value.Single().Item2);
            Assert.Equal(new[] { "Examples", "Clarity", "Length" }, titles());
            // The asserted order after this move puts Examples between Clarity and Length.
            ratings.MoveRatingCategoriesToPage(new List<Guid> { examples }, 1, org.Mandator.Id, false, null, null, 1033, 1031);
            Assert.Equal(new[] { "Clarity", "Examples", "Length" }, titles());
            // With the "Len" filter only Length matches, and Clarity ends up right before Length
            // and behind Examples, not at the top of the whole list.
            ratings.MoveRatingCategoriesToPage(new List<Guid> { clarity }, 0, org.Mandator.Id, false, "Len", null, 1033, 1031);
            Assert.Equal(new[] { "Examples", "Clarity", "Length" }, titles());

            Guid item = BOItems.SaveItem(org.Admin.UserId, org.Mandator.Id, null, new Item { Title = "Ladders", ItemTypeId = (int)ItemType.Document, IsRateable = true }).Value;
            // Only Length receives a rating, and that is what makes it count as used in the check
            // below.
            new UserRatings(org.Admin.UserId).Save(item, 3, length, null);
            var both = new List<Guid> { clarity, length };
            // The check returns the titles of categories that already carry ratings, here just
            // Length. Deletion still goes ahead, because both ids come back from DeleteCategories.
            Assert.Equal(new[] { "Length" }, ratings.CheckCategoriesForDeletion(both, org.Mandator.Id, 1033, 1031).Value);
            Assert.Equal(new[] { clarity, length }, ratings.DeleteCategories(both, org.Admin.UserId, org.Mandator.Id, false, 1033, 1031).Value.Select(c => c.Item1));
            Assert.Equal(new[] { "Examples" }, titles());
            // The used category stays in the table with Deleted set, even though titles() no
            // longer lists it.
            Assert.NotNull(ratings.GetRatingCategoryNonLocalized(length).Value.Deleted);
        }

        [Fact]
        public void AnItemsCategoryRatingsGiveTheirSharesCommentsAndTheLearnersList()
        {
            var org = new Organisation(_db, "Ratings");
            var mandator = org.Mandator;
            int anna = _db.CreateUser(mandator, DatabaseFixture.UniqueName("anna"), firstName: "Anna", lastName: "Albers");
            int ben = _db.CreateUser(mandator, DatabaseFixture.UniqueName("ben"), firstName: "Ben", lastName: "Berg");
            var video = new VideoModel { Title = "Erste Hilfe", PlatformTypeInfo = BOVideos.GetPlatformTypeInfo(VideoPlatformType.Youtube),
                EmbeddingCode = "dQw4w9WgXcQ", DurationSeconds = 60, ThresholdPercent = 50, IsRateable = true };
            video.Save(org.Admin);
            Guid item = video.Id.Value;
            var playback = new VideoPlaybackInfo { UserId = anna, VideoId = item, PositionSeconds = 0 };
            // StartPlayback returns the segment id that EndPlayback needs. Ending at 50 of the 60
            // seconds is about 83 percent, which is above the ThresholdPercent of 50.
            playback.SegmentId = BOVideos.StartPlayback(playback).Value;
            playback.PositionSeconds = 50;
            BOVideos.EndPlayback(playback);
            Guid clarity = NewCategory(org, "Clarity", ItemType.Video);

            var ratings = new BORating();
            new UserRatings(anna).Save(item, 4, null, null);
            new UserRatings(anna).Save(item, 5, clarity, "Clear");
            new UserRatings(ben).Save(item, 3, clarity, "Too long");
            var category = ratings.GetItemRatingCategories(item, 1033).Value.Single();
            // 4 = (5 + 3) / 2 over the two category ratings. Anna's overall 4 is not part of this
            // figure.
            Assert.Equal(("Clarity", true, 4m, 2), (category.CategoryTitle, category.HasComments, category.RatingInfo.AverageRating, category.RatingInfo.TotalRatings));
            // The breakdown gives a percentage for each star value from 1 to 5. One 3 and one 5
            // out of two ratings put 50 in the third and fifth places.
            Assert.Equal(new[] { 0, 0, 50, 0, 50 }, category.RatingInfo.RatingBreakdown.Values);
            var annas = new UserRatings(anna).GetUserItemCategoriesRating(item, 1033, mandator.Id).Value.Single();
            Assert.Equal((5, "Clear", 2), (annas.Rating, annas.Comment, annas.RatingInfo.TotalRatings));

            int total;
            // Searching the author for "Berg" leaves only Ben's comment, so total is 1.
            var comments = ratings.SelectItemRatingComments(item, clarity, null, "Berg", 0, 10, out total, ratingFilter: new List<int>(), mandator_id: mandator.Id, areRatingsAnonymous: false);
            Assert.Equal(("Ben Berg", "Too long", 1), ((string)comments.Rows[0]["AuthorName"], (string)comments.Rows[0]["comment"], total));
            // Only the comment row is deleted and the rating stays, so the overview below still
            // counts 2 ratings but only 1 comment.
            Assert.True(ratings.DeleteItemCategoryComments(new List<Guid> { (Guid)comments.Rows[0]["id"] }, org.Admin.UserId));
            // The key => key translator returns resource keys untranslated, so the anonymised
            // author name comes back as its key. Only Anna's comment is left after the deletion.
            var left = ratings.SelectItemRatingComments(item, clarity, null, null, 0, 10, out total, anna, "s", key => key, onlyNonEmptyComments: true);
            Assert.Equal(("Clear", false, "AdminTool.DefaultValues.DeletedUserSettings.AnonimiziedUserName"), (left.Single().Comment, left.Single().IsVisitor, left.Single().AuthorName));
            var overview = ratings.SelectItemRatingCategoriesOverview(null, null, 1033, 0, 10, out total, mandator.Id);
            Assert.Equal(("Clarity", 4.0, 2, 1), ((string)overview.Rows[0]["title"], (double)overview.Rows[0]["averageRating"], (int)overview.Rows[0]["numberOfRatings"], (int)overview.Rows[0]["numberOfComments"]));

            // Anna played and rated the video, so her list holds it as rated, and notRated is
            // empty for her.
            var listed = new UserRatings(anna).GetUserRatings(UserRatings.RatingType.all).Single();
            Assert.Equal((item, true), (listed.ItemId, listed.HasRating));
            Assert.Empty(new UserRatings(anna).GetUserRatings(UserRatings.RatingType.notRated));
            // Ben rated the video but never played it, and his list is empty.
            Assert.Empty(new UserRatings(ben).GetUserRatings(UserRatings.RatingType.all));
            // The category is marked as assigned because its id is in the list that is passed.
            var choice = ratings.SelectRatingCategoriesForAssignment((int)ItemType.Video, 1033, new List<Guid> { clarity }, mandator.Id).Value.Single();
            Assert.Equal(("Clarity", true), (choice.Title, choice.IsAssigned));
        }

        /// <summary>
        /// Saves a category that allows comments, has an English title and covers one item type,
        /// then returns the id that Save set.
        /// </summary>
        private static Guid NewCategory(Organisation org, string title, ItemType itemType = ItemType.Document)
        {
            var category = new RatingCategoryModel { IsCommentPossible = true };
            category.LocalizedTitles[1033] = title;
            category.ItemTypes.Add(itemType);
            category.Save(org.Admin);
            return category.Id.Value;
        }
    }
}
