/*
 * Tests mandator administration against the shared test database. They create, find, page and edit
 * mandators through MandatorModel and BOMandator, refuse a second mandator of the same name, store
 * texts per language with BOText, and create and update server rows with BOServer. Each test
 * builds its own uniquely named mandators and administrator, so tests sharing the database do not
 * see each other's rows.
 */
using System;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Exceptions;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.Core.Globals;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// Tests in this xUnit collection run one after another and share one DatabaseFixture instance.
    /// </summary>
    [Collection("Database")]
    public class MandatorTests
    {
        private readonly DatabaseFixture _db;

        public MandatorTests(DatabaseFixture db)
        {
            _db = db;
        }

        /// <summary>
        /// Each call creates a new, uniquely named home mandator and returns a platform
        /// administrator of it.
        /// </summary>
        private AppUser Administrator()
        {
            Mandator home = _db.CreateMandator(DatabaseFixture.UniqueName("Zentrale"));
            return AppUser.Get(_db.CreateUser(home, "admin", role: "Platform administrator"));
        }

        [Fact]
        public void CreatesMandatorsFindsThemAndChangesOne()
        {
            AppUser admin = Administrator();
            string prefix = DatabaseFixture.UniqueName("Kunde");
            var nord = new MandatorModel { Name = prefix + "Nord", Description = "Norden", Host = "nord.example.org", AzureDomain = "nord.onmicrosoft.com" };
            nord.Save(admin);
            var sued = new MandatorModel { Name = prefix + "Sued", Description = "Süden", Host = "sued.example.org" };
            sued.Save(admin);

            // The lookup ignores case: the mandator was saved with the suffix Nord and is found by
            // the lowercase form.
            Assert.Equal(nord.Id, BOMandator.MandantId(prefix + "nord"));
            int count = 0;
            // Searching by the unique prefix on the first page of ten matches only the two new
            // mandators, and the total comes back through ref as 2.
            DataTable found = BOMandator.Select(BOMandator.SortOrder.NameDesc, admin.UserId, false, 1, 10, ref count, prefix, false, null, true);
            // In descending name order the Sued mandator comes first, because S sorts after N.
            Assert.Equal(new[] { prefix + "Sued", prefix + "Nord" }, found.AsEnumerable().Select(r => (string)r["name"]));
            Assert.Equal(2, count);
            // With an id list in place of a search text, exactly those two mandators come back, in
            // ascending name order: the admin's home mandator and the second new one.
            DataTable chosen = BOMandator.Select(BOMandator.SortOrder.NameAsc, admin.UserId, false, 1, 10, ref count, null, false, new[] { sued.Id.Value, admin.MandantId }, false);
            Assert.Equal(new[] { admin.Mandator.Name, prefix + "Sued" }.OrderBy(n => n), chosen.AsEnumerable().Select(r => (string)r["name"]));

            // A model that holds only the id is filled from storage by InitPageData.
            var loaded = new MandatorModel { Id = nord.Id };
            loaded.InitPageData(admin);
            Assert.Equal(("Norden", "nord.example.org", "nord.onmicrosoft.com"), (loaded.Description, loaded.Host, loaded.AzureDomain));
            loaded.Description = "Norden und Osten";
            loaded.AzureDomain = "nordost.onmicrosoft.com";
            loaded.Save(admin);

            var changed = new MandatorModel { Id = nord.Id };
            changed.InitPageData(admin);
            Assert.Equal(("Norden und Osten", "nordost.onmicrosoft.com"), (changed.Description, changed.AzureDomain));
            // The business object reads the saved description, so the model's Save reached
            // storage.
            Assert.Equal("Norden und Osten", BOMandator.GetMandator(nord.Id.Value).Description);

            const string site = "https://nord.example.org/";
            BOText.SaveText(BOText.TextType.HomePageGreeting, nord.Id.Value, 1031, "Willkommen", site);
            BOText.SaveText(BOText.TextType.HomePageGreeting, nord.Id.Value, 1033, "Welcome", site);
            // A save for the same mandator, type and language replaces the earlier greeting.
            BOText.SaveText(BOText.TextType.HomePageGreeting, nord.Id.Value, 1031, "Moin <img src=\"" + site + "moin.png\">", site);
            // The site given on saving is replaced by the base given on reading, so the image
            // source comes back under the reading base.
            Assert.Equal("Moin <img src=\"https://test/moin.png\">", BOText.GetText(BOText.TextType.HomePageGreeting, nord.Id.Value, 1031, "https://test/"));
            Assert.Equal("Welcome", BOText.GetText(BOText.TextType.HomePageGreeting, nord.Id.Value, 1033, site));
            // A mandator with no text of this type gives an empty string, not null.
            Assert.Equal("", BOText.GetText(BOText.TextType.HomePageGreeting, sued.Id.Value, 1031, site));
        }

        [Fact]
        public void RefusesASecondMandatorOfTheSameName()
        {
            AppUser admin = Administrator();
            string name = DatabaseFixture.UniqueName("Doppelt");
            new MandatorModel { Name = name, Description = "erster" }.Save(admin);

            // This name differs from the first only in case and is still refused.
            var second = new MandatorModel { Name = name.ToUpperInvariant(), Description = "zweiter" };
            // Assert.Throws passes only for exactly System.Exception, not for a derived type.
            Exception refused = Assert.Throws<Exception>(() => second.Save(admin));

            // The exception carries error code 1 in its Data, under the model's key.
            Assert.Equal(1, refused.Data[MandatorModel.CREATEMANDATORERRORCODE]);
            // The refused save leaves the first mandator's description unchanged.
            Assert.Equal("erster", BOMandator.GetMandator(BOMandator.MandantId(name)).Description);
        }

        [Fact]
        public void KeepsServersAndDeletesATextOfAMandator()
        {
            var type = (VeldabexServer.ServerType)7;
            Guid media = BOServer.CreateServer(type, "hamburg", "https://media.example.org/", @"\\media\share", "Medien", null);
            BOServer.UpdateServer(media, "https://media2.example.org/", @"\\media2\share", "Medien neu", @"\\backup\share");

            // The row is read back with '|' between the fields: the location is the one from
            // creation, and url, description and replication path are the update's values.
            Assert.Equal(@"hamburg|https://media2.example.org/|Medien neu|\\backup\share",
                _db.Server.Scalar($"SELECT location || '|' || url || '|' || description || '|' || uncReplication FROM tblServers WHERE id = '{media}' AND type = 7"));
            // Updating an id that has no server row throws DatabaseException.
            Assert.Throws<DatabaseException>(() => BOServer.UpdateServer(Guid.NewGuid(), "https://none.example.org/", null, null, null));

            Mandator mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Text"));
            BOText.SaveText(BOText.TextType.EducationCatalogText, mandator.Id, 1031, "Katalog", "https://lms/");
            BOText.SaveText(BOText.TextType.EducationCatalogText, mandator.Id, 1033, "Catalogue", "https://lms/");
            // Only the language 1031 text is deleted. The other language's text stays, and the
            // deleted one reads back as an empty string.
            BOText.DeleteTextPhysical(BOText.TextType.EducationCatalogText, mandator.Id, 1031);
            Assert.Equal(("", "Catalogue"), (BOText.GetText(BOText.TextType.EducationCatalogText, mandator.Id, 1031, "https://lms/"),
                BOText.GetText(BOText.TextType.EducationCatalogText, mandator.Id, 1033, "https://lms/")));
        }
    }
}
