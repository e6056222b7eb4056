/*
 * Drives WBT themes through the database. NewAuthor creates a mandator whose material folder
 * setting points to this test's temporary folder, along with an administrator. ManifestFile writes
 * imsmanifest.xml there, optionally pointing to an external metadata file, and wraps it in
 * ThemeManifestV1P1. An import runs in this order: Parse, then PopulateModel, then saving the
 * first version through the versioning coordinator, then SaveMetaData. After that, the theme,
 * structure and LOM readers can see the theme.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Linker;
using Veldabex.BizObjects.ThemeImport;
using Veldabex.BizObjects.Versioning;
using Veldabex.BizObjects.Versioning.Themes;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// WBT themes (purpose 14): a theme imported from its manifest (course structure and LOM metadata), loaded,
    /// changed as a new version, its info link, its course structure and metadata changed, through ThemeModel, the theme versioning,
    /// ThemeManifestV1P1, BOThemeManifest and BOLom.
    /// </summary>
    [Collection("Database")]
    public class ThemeTests : IDisposable
    {
        /// <summary>
        /// {0} takes the optional location element. Both items refer to the same resource, so the
        /// course structure has two children under the organization.
        /// </summary>
        private const string Manifest = @"<manifest identifier=""MANIFEST-1"" version=""1.0"" xmlns=""http://www.imsglobal.org/xsd/imscp_v1p1"">
  <metadata>{0}<lom xmlns=""http://www.imsglobal.org/xsd/imsmd_v1p2""><general><title>
    <langstring xml:lang=""de"">Brandschutz</langstring><langstring xml:lang=""en"">Fire safety</langstring>
  </title><language>en</language></general></lom></metadata>
  <organizations default=""ORG-1""><organization identifier=""ORG-1""><title>Fire safety</title>
    <item identifier=""ITEM-1"" identifierref=""RES-1""><title>Lesson 1</title></item>
    <item identifier=""ITEM-2"" identifierref=""RES-1""><title>Lesson 2</title></item></organization></organizations>
  <resources><resource identifier=""RES-1"" type=""webcontent"" href=""index.html""><file href=""index.html""/></resource></resources>
</manifest>";

        private readonly DatabaseFixture _db;
        /// <summary>
        /// The folder is also the mandator's material folder, so manifest and metadata files
        /// written here are where the theme code looks for them.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "theme-" + Guid.NewGuid().ToString("N"));

        public ThemeTests(DatabaseFixture db)
        {
            _db = db;
            Directory.CreateDirectory(_folder);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private AppUser NewAuthor(out Mandator mandator)
        {
            mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Themes"),
                new Dictionary<string, string> { { BOTheme.MaterialFolderSetting, _folder } });
            return AppUser.Get(_db.CreateUser(mandator, DatabaseFixture.UniqueName("author"), role: "Administrator"), false);
        }

        private ThemeManifestV1P1 ManifestFile(string metadataLocation, AppUser author)
        {
            string path = Path.Combine(_folder, "imsmanifest.xml");
            // A null location produces a manifest with inline metadata only. Otherwise an adlcp
            // location element names a file written into the same folder.
            File.WriteAllText(path, string.Format(Manifest, metadataLocation == null ? "" : "<location xmlns=\"http://www.adlnet.org/xsd/adlcp_rootv1p2\">" + metadataLocation + "</location>"));
            // English is the parser's language, which is why the English title becomes the theme
            // title.
            return new ThemeManifestV1P1(new ImsManifestValidator(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data")), path,
                new LangStringParser("en", "en-GB"), author.ResourceString, new Dictionary<string, string>());
        }

        /// <summary>
        /// The coordinator is wired with database-backed implementations, so saving a version
        /// writes real rows.
        /// </summary>
        private static ThemeVersioningCoordinator Versioning() =>
            new ThemeVersioningCoordinator(new DbThemeData(), new BOItems(), new BOItemContents(), BOTheme.Instance,
                new BORecertificationExcludedTargetGroups(), new DbAuthorizationData(), new VersionCommitManager(new DbVersionData()));

        [Fact]
        public void AThemeIsImportedFromItsManifestReadBackAndChanged()
        {
            AppUser author = NewAuthor(out Mandator mandator);
            ThemeManifestV1P1 manifest = ManifestFile(null, author);
            Assert.True(manifest.Parse().Successful);
            // Id, folder and import time are set beforehand because the manifest supplies only the
            // title and structure.
            var theme = new ThemeModel { Id = Guid.NewGuid(), FolderName = "fire-safety", Imported = DateTime.Now };
            manifest.PopulateModel(theme);
            // The version must be saved before SaveMetaData, which stores metadata under the
            // theme's id.
            Assert.True(Versioning().SaveVersion(null, theme, mandator.Id, author.UserId).Value);
            Assert.True(manifest.SaveMetaData(theme.Id.Value, theme.Title, null).Successful);

            var loaded = new ThemeModel { Id = theme.Id };
            loaded.InitPageData(author);
            Assert.Equal("Fire safety", loaded.Title);
            Assert.Equal("fire-safety", loaded.FolderName);
            // The root row has no parent_id, so only the two manifest items remain, in manifest
            // order.
            Assert.Equal(new[] { "ITEM-1", "ITEM-2" }, BOTheme.Instance.GetThemeStructure(theme.Id.Value).Rows.Values
                .Where(r => r.parent_id != null).Select(r => r.identifier));
            // The learner menu must be in place before an info link can be generated.
            LearnerDesktopTests.DeployLearnerMenu();
            string infoLink = LinkerFactory.CreateGenerator(new LinkSpecification(ItemLinkType.Info) { LinkedObjectId = theme.Id.Value, LinkedObjectType = LinkedObjectType.Theme },
                mandator, author, new Uri("https://safety.example.org/veldabex/Default.aspx"), "/veldabex").GenerateLink();
            Assert.Contains("LearningProgramInfo", infoLink);

            loaded.Title = "Fire safety 2026";
            loaded.LearningObjective = "Put out a small fire";
            // Saving a loaded theme creates a new version rather than overwriting, so two versions
            // exist afterwards.
            loaded.Save(author);
            var changed = new ThemeModel { Id = theme.Id };
            changed.InitPageData(author);
            Assert.Equal("Fire safety 2026", changed.Title);
            Assert.Equal("Put out a small fire", changed.LearningObjective);
            Assert.Equal(2, BOItems.GetItemVersions(theme.Id.Value).Rows.Count);

            // The mastery score of 80 is set on ITEM-2 alone and read back from its structure row.
            BOThemeManifest.UpdateCourseStructure(theme.Id.Value, "ITEM-2", 80);
            Assert.Equal(80, BOTheme.Instance.GetThemeStructure(theme.Id.Value).Rows.Values.Single(r => r.identifier == "ITEM-2").masteryscore);
            // Metadata entries are addressed by element and parent element ids, here "title" under
            // "general".
            Assert.True(BOLom.SetMetadataForTheme(theme.Id.Value, Guid.Empty, BOThemeManifest.GetImsMetaDatumID("title"),
                BOThemeManifest.GetImsMetaDatumID("general"), "Feuer und Flamme"));
            Assert.Equal("Feuer und Flamme", BOTheme.GetLomMetadataByTheme(theme.Id.Value, "title", "general", "general"));
        }

        [Fact]
        public void AManifestWithInvalidExternalMetadataIsRefusedAndNothingIsImported()
        {
            AppUser author = NewAuthor(out _);
            // The external metadata file carries an unknown chapter element and so fails schema
            // validation.
            File.WriteAllText(Path.Combine(_folder, "metadata.xml"), @"<manifest identifier=""META"" xmlns=""http://www.imsglobal.org/xsd/imscp_v1p1""
  xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://www.imsglobal.org/xsd/imscp_v1p1 imscp_v1p1.xsd""><chapter/></manifest>");
            ThemeManifestV1P1 manifest = ManifestFile("metadata.xml", author);
            Guid themeId = Guid.NewGuid();

            // The failure surfaces from SaveMetaData, which sets ValidationError, and no structure
            // rows are written for the unsaved theme id.
            Assert.False(manifest.SaveMetaData(themeId, "Fire safety", null).Successful);
            Assert.False(string.IsNullOrEmpty(manifest.ValidationError));
            Assert.Empty(BOTheme.Instance.GetThemeStructure(themeId).Rows);
        }

        [Fact]
        public void TheTitleOfAManifestIsReadFromItsExternalMetadataFile()
        {
            // The external file's title, "Fire safety for beginners", wins over the inline "Fire
            // safety" of the template.
            File.WriteAllText(Path.Combine(_folder, "metadata.xml"), @"<lom xmlns=""http://www.imsglobal.org/xsd/imsmd_v1p2""><general><title>
  <langstring xml:lang=""en"">Fire safety for beginners</langstring></title></general></lom>");
            ThemeManifestV1P1 manifest = ManifestFile("metadata.xml", NewAuthor(out _));
            Assert.True(manifest.Parse().Successful);
            Assert.Equal("Fire safety for beginners", manifest.Title);
        }

        [Fact]
        public void TheLomMetadataOfAThemeIsReadByElementLanguageAndLearner()
        {
            AppUser author = NewAuthor(out Mandator mandator);
            ThemeManifestV1P1 manifest = ManifestFile(null, author);
            Assert.True(manifest.Parse().Successful);
            var theme = new ThemeModel { Id = Guid.NewGuid(), FolderName = "lom", Imported = DateTime.Now };
            manifest.PopulateModel(theme);
            Assert.True(Versioning().SaveVersion(null, theme, mandator.Id, author.UserId).Value);
            Assert.True(manifest.SaveMetaData(theme.Id.Value, theme.Title, null).Successful);
            int learner = _db.CreateUser(mandator, DatabaseFixture.UniqueName("lena"));
            // The direct assignment is what lets the learner-based LOM query find this theme.
            BOUserItemAssignment.CreateDirectAssignment(learner, theme.Id.Value);
            Guid title = BOThemeManifest.GetImsMetaDatumID("title");

            // Language 1033 selects the English langstring of the title.
            BOLom.DoGetLOMMetaData(null, theme.Id.Value, 1033, "title", out string englishTitle, out _);
            Assert.Equal("Fire safety", englishTitle);
            Assert.Equal("1033", BOLom.GetLanguageId(null, theme.Id.Value, 1033));
            // For the title element, one of the two stored langstrings is returned; the assertion
            // accepts either.
            Assert.Contains(BOLom.GetLOMMetadataForTheme(theme.Id.Value, title, BOThemeManifest.GetImsMetaDatumID("general")), new[] { "Brandschutz", "Fire safety" });
            // For the learner and language 1033, only the English title is returned.
            Assert.Equal(new[] { "Fire safety" }, BOLom.SelectLOMDataFromThemes(title, learner, 1033).Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => (string)r["data"]));
            // Without a learner or language, the de title also appears among the stored title
            // data.
            Assert.Contains("Brandschutz", BOLom.SelectLOMData(title).Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => (string)r["data"]));
        }
    }
}
