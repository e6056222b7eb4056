using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Linker;
using Veldabex.BizObjects.Linker.Generators;
using Veldabex.BizObjects.Media;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;
using Xunit;

namespace Veldabex.Tests
{
    [Collection("Database")]
    public class LibraryTests
    {
        private readonly DatabaseFixture _db;

        public LibraryTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void LibraryEntryIsImportedFoundByItsFolderAndChanged()
        {
            var org = new Organisation(_db, "Bibliothek", new Dictionary<string, string> { { "Library.MaterialUrl", "https://material.example.org/bibliothek" } });
            Mandator mandator = org.Mandator;
            AppUser admin = org.Admin;
            // the categories and target groups the entry is sorted in (no writer in the library: seeded)
            Guid topic = Category(mandator.Id, 1, "Sicherheit"), otherTopic = Category(mandator.Id, 1, "Brandschutz"), device = Category(mandator.Id, 2, "PDF");
            int staff = org.CreateTargetGroup("Mitarbeiter", admin.UserId), trainees = org.CreateTargetGroup("Azubis", admin.UserId);
            string folder = DatabaseFixture.UniqueName("handbuch");

            var entry = new LibraryEntryModel { Title = "Handbuch", TitleForLearners = "Das Handbuch", Description = "Regeln", FolderName = folder,
                Href = folder + "/index.pdf", SelectedTopicId = topic, SelectedMediaId = device, Weight = 2 };
            entry.AddToAssignedTargetGroupIDsDst(staff);
            entry.Save(admin);

            var loaded = new LibraryEntryModel { FolderName = folder };
            loaded.InitPageData(admin);
            Assert.NotNull(loaded.Id);
            Assert.Equal(("Handbuch", "Das Handbuch", folder + "/index.pdf", 2), (loaded.Title, loaded.TitleForLearners, loaded.Href, loaded.Weight));
            Assert.Equal((topic, device), (loaded.SelectedTopicId.Value, loaded.SelectedMediaId.Value));
            Assert.Equal(new[] { staff }, loaded.AssignedTargetGroupIDsDst);
            Assert.Equal(new[] { trainees }, loaded.AssignedTargetGroupIDsSrc);
            var linkSpec = new LinkSpecification { LinkedObjectId = loaded.Id.Value, LinkedObjectType = LinkedObjectType.Library };
            Assert.Contains($"'https://material.example.org/bibliothek/{folder}/index.pdf'",
                new LibraryLinkGenerator(linkSpec, mandator, admin.UserId, new Uri("https://lms.example.org/Desktop.aspx")).GenerateLink());

            loaded.Title = "Handbuch 2027";
            loaded.SelectedTopicId = otherTopic;
            loaded.AddToAssignedTargetGroupIDsDst(trainees);
            loaded.Save(admin);

            var changed = new LibraryEntryModel { Id = loaded.Id };
            changed.InitPageData(admin);
            Assert.Equal("Handbuch 2027", changed.Title);
            Assert.Equal(otherTopic, changed.SelectedTopicId);
            Assert.Equal(new[] { staff, trainees }.OrderBy(id => id), changed.AssignedTargetGroupIDsDst.OrderBy(id => id));
        }

        [Fact]
        public void MediaFoldersAndFilesAreListedMovedAndDeletedByPath()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Medien"));
            AppUser admin = AppUser.Get(_db.CreateUser(mandator, DatabaseFixture.UniqueName("med"), role: "Administrator"), false);

            BOMedia.CreateMediaItem(admin, "Bilder", Guid.Empty, null, 1, 0, null, null);
            Guid folder = BOMedia.GetChildItems(mandator.Id, "/", "*", null, BOMedia.MediaStructureType.Directory, null, null)
                .Rows.Cast<DataRow>().Single()["id"].GetGuid();
            BOMedia.CreateMediaItem(admin, "logo.png", folder, "image/png", 0, 4, new byte[] { 1, 2, 3, 4 }, BOFiles.FileClasses.Null);
            BOMedia.CreateMediaItem(admin, "titel.png", folder, "image/png", 0, 3, Encoding.ASCII.GetBytes("png"), BOFiles.FileClasses.Temporary);
            BOMedia.CreateMediaItem(admin, "Archiv", folder, null, 1, 0, null, null);

            var files = BOMedia.GetChildItems(mandator.Id, "/Bilder/", "*.png", null, BOMedia.MediaStructureType.File, null, null);
            Assert.Equal(new[] { "logo.png", "titel.png" }, files.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            var temporary = BOMedia.GetChildItems(mandator.Id, "/Bilder/", "*", null, BOMedia.MediaStructureType.Both, BOFiles.FileClasses.Temporary, null);
            DataRow stored = BOFiles.SelectFile(Assert.Single(temporary.Rows.Cast<DataRow>())["file_id"].GetGuid());
            Assert.Equal("png", Encoding.ASCII.GetString((byte[])stored["content"]));
            Assert.Equal(new[] { "Archiv", "logo.png", "titel.png" },
                BOMedia.GetChildItems(mandator.Id, "/Bilder/", "*", null, BOMedia.MediaStructureType.Both, null, null).Rows.Cast<DataRow>().Select(r => (string)r["name"]));

            DataRow logo = BOMedia.GetItemRowFromPath(mandator.Id, "/Bilder/logo.png");
            BOMedia.UpdateMediaItem(logo["id"].GetGuid(), BOMedia.GetItemRowFromPath(mandator.Id, "/Bilder/Archiv/")["id"].GetGuid(), "logo-alt.png");
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, (byte[])BOMedia.GetItemContent(mandator.Id, "/Bilder/Archiv/logo-alt.png")["content"]);
            BOMedia.DeleteMediaItem(mandator.Id, "/Bilder/Archiv/");
            Assert.Equal(new[] { "titel.png" },
                BOMedia.GetChildItems(mandator.Id, "/Bilder/", "*", null, BOMedia.MediaStructureType.Both, null, null).Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            Assert.Null(BOFiles.SelectFile(logo["file_id"].GetGuid()));
        }

        [Fact]
        public void ChangingALibraryEntryThatDoesNotExistIsRefused()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Bibliothek"));

            Assert.ThrowsAny<Exception>(() => BOLibrary.Update(BOLibrary.LibraryType.Library, Guid.NewGuid(), "x/index.pdf", null, "Nichts", null,
                null, null, new System.Collections.Generic.List<Guid>(), "", mandator.Id, 1, null, 1031));
        }

        private Guid Category(Guid mandatorId, int contentType, string title)
        {
            Guid id = Guid.NewGuid();
            _db.Server.Execute(string.Format("INSERT INTO tblCategories (id, mandator_id, categoryType, categoryContentType, language_id, title) VALUES ('{0}', '{1}', 1, {2}, 1031, '{3}')",
                id, mandatorId, contentType, title));
            return id;
        }

        [Fact]
        public void AMediaEntryIsFoundByItsPathAndItsPathByTheEntryOrItsFile()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Medien"));
            AppUser admin = AppUser.Get(_db.CreateUser(mandator, DatabaseFixture.UniqueName("med"), role: "Administrator"), false);
            BOMedia.CreateMediaItem(admin, "Bilder", Guid.Empty, null, 1, 0, null, null);
            Guid folder = BOMedia.GetItemIdFromPath(mandator.Id, "/Bilder/").Value;
            BOMedia.CreateMediaItem(admin, "logo.png", folder, "image/png", 0, 4, new byte[] { 1, 2, 3, 4 }, BOFiles.FileClasses.Null);

            Guid logo = BOMedia.GetItemIdFromPath(mandator.Id, "/Bilder/logo.png").Value;
            Guid file = BOMedia.GetItemRowFromPath(mandator.Id, "/Bilder/logo.png")["file_id"].GetGuid();
            Assert.Null(BOMedia.GetItemIdFromPath(mandator.Id, "/Bilder/titel.png"));
            Assert.Equal("/Bilder/logo.png", BOMedia.GetItemPathFromId(logo, null, '/'));
            Assert.Equal("/Bilder/", BOMedia.GetItemPathFromId(folder, null, '/'));
            Assert.Equal("\\Bilder\\logo.png", BOMedia.GetItemPathFromId(null, file, '\\'));
        }
    }
}
