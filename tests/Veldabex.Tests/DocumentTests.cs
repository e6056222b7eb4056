using System;
using System.Collections.Generic;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Xunit;

namespace Veldabex.Tests
{
    [Collection("Database")]
    public class DocumentTests
    {
        private readonly DatabaseFixture _db;

        public DocumentTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void DocumentsLinksAndExternalItemsAreSavedInVersionsReadBackAndChanged()
        {
            // The administrator belongs to a new mandator whose "Documents.MaterialFolder" setting
            // is seeded.
            AppUser admin = Author();
            string folder = DatabaseFixture.UniqueName("richtlinie");

            var document = new DocumentModel { Title = "Richtlinie", Description = "Datenschutz", FolderName = folder, Href = "index.pdf", Weight = 1, ReadConfirmation = true,
                ImportedDate = DateTime.Now, ImportedByUserId = admin.UserId };
            document.Save(admin);
            var link = new LinkModel { Title = "Portal", Url = "https://portal.example.org/", DeleteAfterYears = 5 };
            link.Save(admin);
            var seminar = new ExternalItemModel { Title = "Erste Hilfe extern", Organizer = "Rotes Kreuz", Location = "Kassel", StartDate = new DateTime(2027, 3, 1) };
            seminar.Save(admin);

            // Loading by folder name alone finds the document only because the folder name is
            // unique.
            var loaded = new DocumentModel { FolderName = folder };
            loaded.InitPageData(admin);
            Assert.Equal((document.Id, "Richtlinie", "index.pdf", true), (loaded.Id, loaded.Title, loaded.Href, loaded.ReadConfirmation));
            loaded.Href = "richtlinie-2027.pdf";
            loaded.Title = "Richtlinie 2027";
            loaded.Save(admin);

            var changed = new DocumentModel { Id = document.Id };
            changed.InitPageData(admin);
            Assert.Equal(("Richtlinie 2027", "richtlinie-2027.pdf"), (changed.Title, changed.Href));
            Assert.True(BODocuments.GetDocumentStatusAndReadConfirmationData(admin.UserId, document.Id.Value).ReadConfirmation);
            LinkModel readLink = new BOLinks().GetLink(link.Id.Value, admin);
            Assert.Equal(("Portal", "https://portal.example.org/", 5), (readLink.Title, readLink.Url, readLink.DeleteAfterYears));
            readLink.Url = "https://portal2.example.org/";
            readLink.Save(admin);
            LinkModel savedLink = new BOLinks().GetLink(link.Id.Value, admin);
            Assert.Equal(("https://portal2.example.org/", 5), (savedLink.Url, savedLink.DeleteAfterYears));
            // an earlier version reads the material and URL it had then
            Assert.Equal("https://portal.example.org/", new BOLinks().GetLink(link.Id.Value, 1, admin).Url);
            // Version 1 of the document likewise keeps "index.pdf" after the change.
            Assert.Equal("index.pdf", new BODocuments().GetDocument(document.Id, null, admin.MandantId, admin.UserId, 1).Href);
            var readSeminar = new ExternalItemModel { Id = seminar.Id };
            readSeminar.InitPageData(admin);
            Assert.Equal(("Erste Hilfe extern", "Rotes Kreuz", "Kassel"), (readSeminar.Title, readSeminar.Organizer, readSeminar.Location));
        }

        /// <summary>An administrator of a new mandator whose documents' material is in a folder of its own.</summary>
        private AppUser Author()
        {
            const string setting = "Documents.MaterialFolder";
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Dokumente"), new Dictionary<string, string> { { setting, "/srv/material/documents" } });
            // the folder name of the default mandator's material is the documents' content type folder
            _db.Server.Execute(string.Format("INSERT OR IGNORE INTO tblMandatorSettings (mandator_id, settingKey, settingValue) VALUES ('{0}', '{1}', '/srv/material/documents')",
                _db.DefaultMandator.Id, setting));
            // Called after both settings are seeded, so the mandator settings are read again with
            // the new folder.
            BOMandator.ClearCache();
            return AppUser.Get(_db.CreateUser(mandator, "admin", role: "Administrator"));
        }

        [Fact]
        public void ALinkOfAnotherMandatorIsNotFound()
        {
            var owner = new Organisation(_db, "Dokumente");
            var link = new LinkModel { Title = "Intranet", Url = "https://intranet.example.org/" };
            link.Save(owner.Admin);
            var other = new Organisation(_db, "Fremd");

            AppUser stranger = AppUser.Get(_db.CreateUser(other.Mandator, "leser"));

            Assert.NotNull(new BOLinks().GetLink(link.Id.Value, owner.Admin));
            // A link of another mandator comes back as null rather than as an exception.
            Assert.Null(new BOLinks().GetLink(link.Id.Value, stranger));
        }
    }
}
