/*
 * Checks BOSearch against items saved through BOItems for an Organisation's mandator.
 * SearchSimpleData fills in a search id that is passed in as Guid.Empty, and its return value
 * shows whether an earlier search was reused. SearchResults then pages the stored results of that
 * id, optionally filtered by item type. The tests also cover dropping stored results, a literal
 * percent sign, limited suggestions and the chapters of a theme that match a search.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Xunit;

namespace Veldabex.Tests
{
    [Collection("Database")]
    public class SearchTests
    {
        private readonly DatabaseFixture _db;

        public SearchTests(DatabaseFixture db)
        {
            _db = db;
        }

        private static Guid NewItem(Organisation org, string title, ItemType type)
        {
            // Saved by the organisation's admin and marked available for learners; Value is the
            // new item's id.
            return BOItems.SaveItem(org.Admin.UserId, org.Mandator.Id, null, new Item { Title = title, ItemTypeId = (int)type, IsAvailableForLearners = 1 }).Value;
        }

        private static string[] Found(AppUser user, Guid searchId, List<int> types = null)
        {
            int total;
            // Reads the first page of 10. Total must equal the row count, since no test here has
            // more than 10 hits.
            DataSet found = BOSearch.SearchResults(user, searchId, true, types, BOSearch.SearchContentType.All, 0, 10, out total);
            Assert.Equal(found.Tables[0].Rows.Count, total);
            // Titles are sorted so that the assertions do not depend on the order of the results.
            return found.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["title"]).OrderBy(t => t).ToArray();
        }

        /// <summary>The id of a search of the user for the values, over all item types of the user's mandator.</summary>
        private static Guid Search(AppUser user, params string[] values)
        {
            // Starts from Guid.Empty so that SearchSimpleData assigns the id through the ref, with
            // no type filter.
            Guid searchId = Guid.Empty;
            BOSearch.SearchSimpleData(user, ref searchId, values.ToList(), new List<int>(), false);
            return searchId;
        }

        [Fact]
        public void ASearchFindsTheItemsOfItsValuesAndIsReusedUntilResultsAreDropped()
        {
            var org = new Organisation(_db, "Search");
            var learner = AppUser.Get(_db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("lea")));
            Guid basics = NewItem(org, "Brandschutz Grundlagen", ItemType.Document);
            NewItem(org, "Brandschutz Übung", ItemType.Video);
            NewItem(org, "Erste Hilfe", ItemType.Document);

            Guid searchId = Guid.Empty;
            // A new search returns false; the identical search at the next step returns true and
            // the same id.
            Assert.False(BOSearch.SearchSimpleData(learner, ref searchId, new List<string> { "brandschutz" }, new List<int>(), false));
            Assert.Equal(new[] { "Brandschutz Grundlagen", "Brandschutz Übung" }, Found(learner, searchId));
            // The type filter is applied when reading, on the same stored search.
            Assert.Equal(new[] { "Brandschutz Übung" }, Found(learner, searchId, new List<int> { (int)ItemType.Video }));

            Guid again = Guid.Empty;
            Assert.True(BOSearch.SearchSimpleData(learner, ref again, new List<string> { "brandschutz" }, new List<int>(), false));
            Assert.Equal(searchId, again);

            // Removes only this item's stored results; the same search id then lists the other
            // item alone.
            BOSearch.DeleteSearchResultsPhysical(basics);
            Assert.Equal(new[] { "Brandschutz Übung" }, Found(learner, searchId));

            // all results dropped (as every target group assignment does): the same search is searched again
            BOUser.AssignZielgruppe(learner.UserId, org.CreateTargetGroup("Lager").ToString());
            Guid afterAssignment = Guid.Empty;
            Assert.False(BOSearch.SearchSimpleData(learner, ref afterAssignment, new List<string> { "brandschutz" }, new List<int>(), false));
            Assert.Equal(new[] { "Brandschutz Grundlagen", "Brandschutz Übung" }, Found(learner, afterAssignment));
        }

        [Fact]
        public void APercentSignIsSearchedAsItselfNotAsWildcard()
        {
            var org = new Organisation(_db, "Search");
            var learner = AppUser.Get(_db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("leo")));
            NewItem(org, "Sicher zu 100% im Lager", ItemType.Document);
            NewItem(org, "1000 Tipps zum Lager", ItemType.Document);

            // "1000 Tipps" contains "100" but not "100%", so it would only match if % were a
            // wildcard.
            Assert.Equal(new[] { "Sicher zu 100% im Lager" }, Found(learner, Search(learner, "100%")));
        }

        [Fact]
        public void SuggestionsNameTheBestTitlesAndAFoundThemeShowsItsMatchingChapters()
        {
            var org = new Organisation(_db, "Search");
            var learner = AppUser.Get(_db.CreateUser(org.Mandator, DatabaseFixture.UniqueName("lisa")));
            NewItem(org, "Brandschutz Grundlagen", ItemType.Document);
            NewItem(org, "Brandschutz Übung", ItemType.Video);
            Guid course = NewItem(org, "Brandschutz Kurs", ItemType.Theme);
            NewItem(org, "Erste Hilfe", ItemType.Document);

            Guid suggestions = Guid.Empty;
            // Three titles contain "brandschutz" but the limit is 2. Every row carries the search
            // id that was assigned through the ref.
            DataTable found = BOSearch.SearchSuggestionResult(learner, ref suggestions, new List<string> { "brandschutz" }, new List<int>(), false, 2);
            Assert.Equal(2, found.Rows.Count);
            Assert.All(found.Rows.Cast<DataRow>(), r => Assert.Equal(suggestions, Guid.Parse(r["search_id"].ToString())));
            Assert.NotEqual(Guid.Empty, suggestions);
            Guid more = Guid.Empty;
            // Both values must match: only the course title contains both "brand" and "kurs".
            found = BOSearch.SearchSuggestionResult(learner, ref more, new List<string> { "brand", "kurs" }, new List<int>(), false, 10);
            Assert.Equal(new[] { "Brandschutz Kurs" }, found.Rows.Cast<DataRow>().Select(r => (string)r["title"]));

            // Adds two chapters under the theme; only the first title contains "Brandschutz".
            BOThemeManifest.FillCourseStructure(Guid.Empty, "Brandschutz im Büro", "ch1", true, "office.html", 1, course);
            BOThemeManifest.FillCourseStructure(Guid.Empty, "Erste Hilfe am Herd", "ch2", true, "kitchen.html", 1, course);
            Assert.Equal(new[] { "Brandschutz im Büro" }, BOSearch.GetThemeChildItems(Search(learner, "brandschutz"), course).Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["title"]));
            // No chapters are expected for "hilfe", though the second chapter's title contains it;
            // the course's own title does not.
            Assert.Empty(BOSearch.GetThemeChildItems(Search(learner, "hilfe"), course).Tables[0].Rows.Cast<DataRow>());
        }
    }
}
