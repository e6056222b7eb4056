/*
 * Validates and parses IMS content-package manifests without a database. Each test writes its XML
 * into a temporary folder of its own, which the constructor creates and Dispose removes with its
 * contents. The validator reads its schemas from the Data folder beside the test assembly, and the
 * importer turns the manifest into objects whose LOM title the language parser reads.
 */
using System;
using System.IO;
using Veldabex.BizObjects.ThemeImport;
using Veldabex.Ims.Import;
using Veldabex.Ims.Metadata.V1P2;
using Xunit;

namespace Veldabex.Tests
{
    public class ThemeImportTests : IDisposable
    {
        /// <summary>
        /// The schemaLocation ties the manifest to imscp_v1p1.xsd. The title holds a de and an en
        /// langstring for the parser test.
        /// </summary>
        private const string Manifest = @"<manifest identifier=""MANIFEST-1"" version=""1.0"" xmlns=""http://www.imsglobal.org/xsd/imscp_v1p1""
  xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
  xsi:schemaLocation=""http://www.imsglobal.org/xsd/imscp_v1p1 imscp_v1p1.xsd"">
  <metadata><lom xmlns=""http://www.imsglobal.org/xsd/imsmd_v1p2""><general><title>
    <langstring xml:lang=""de"">Brandschutz</langstring><langstring xml:lang=""en"">Fire safety</langstring>
  </title></general></lom></metadata>
  <organizations default=""ORG-1""><organization identifier=""ORG-1""><title>Fire safety</title>
    <item identifier=""ITEM-1"" identifierref=""RES-1""><title>Lesson 1</title></item></organization></organizations>
  <resources><resource identifier=""RES-1"" type=""webcontent"" href=""index.html""><file href=""index.html""/></resource></resources>
</manifest>";

        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "theme-" + Guid.NewGuid().ToString("N"));

        public ThemeImportTests() => Directory.CreateDirectory(_folder);

        public void Dispose() => Directory.Delete(_folder, true);

        private string Write(string xml)
        {
            // A random file name keeps several writes in one test from overwriting each other.
            string path = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, xml);
            return path;
        }

        private static ImsManifestValidator Validator() =>
            new ImsManifestValidator(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"));

        [Fact]
        public void ValidatorAcceptsAValidThemeManifest()
        {
            var result = Validator().ValidateManifest(Write(Manifest));

            // If validation fails, the collected messages are shown as the assertion's failure
            // text.
            Assert.True(result.Successful, result.GetAllMessages(Environment.NewLine));
        }

        [Fact]
        public void ValidatorReportsWhatIsWrongWithABrokenManifest()
        {
            // Two faults are introduced at once: the organization loses its required identifier,
            // and an unknown chapter element is added. The validator must report both.
            string broken = Manifest
                .Replace(@"<organization identifier=""ORG-1"">", "<organization>")
                .Replace("<resources>", "<chapter/><resources>");

            var result = Validator().ValidateManifest(Write(broken));

            Assert.False(result.Successful);
            string messages = result.GetAllMessages(Environment.NewLine);
            Assert.Contains("'identifier'", messages);
            Assert.Contains("'chapter'", messages);
        }

        [Fact]
        public void LangStringParserReadsAMultiLanguageString()
        {
            langstringType[] title = new ImsImport_v1p1().Import(Write(Manifest)).metadata.lom.general.title;

            // The arguments are the language, the culture and the fallback text, and the en
            // request picks the en string.
            Assert.Equal("Fire safety", new LangStringParser("en", "en-GB", "?").ParseLangString(title));
            Assert.Equal("Brandschutz", new LangStringParser("de", "de-DE", "?").ParseLangString(title));
            // There is no fr entry, yet a string from the list is still returned, here the de one.
            Assert.Equal("Brandschutz", new LangStringParser("fr", "fr-FR", "?").ParseLangString(title));
            // Only an empty list yields the fallback "?".
            Assert.Equal("?", new LangStringParser("fr", "fr-FR", "?").ParseLangString(new langstringType[0]));
        }
    }
}
