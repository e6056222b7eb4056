using System;
using System.IO;
using System.Xml;
using Veldabex.Ims.Import;
using Xunit;

namespace Veldabex.Tests
{
    public class ImsImportTests : IDisposable
    {
        private const string V1p1 = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<manifest identifier=""MANIFEST-1"" version=""1.0"" xmlns=""http://www.imsglobal.org/xsd/imscp_v1p1"">
  <metadata>
    <schema>IMS Content</schema>
    <lom xmlns=""http://www.imsglobal.org/xsd/imsmd_v1p2"">
      <general><title><langstring xml:lang=""en"">Sample course</langstring></title></general>
    </lom>
  </metadata>
  <organizations default=""ORG-1"">
    <organization identifier=""ORG-1"">
      <title>Sample course</title>
      <item identifier=""ITEM-1"" identifierref=""RES-1""><title>Lesson 1</title></item>
    </organization>
  </organizations>
  <resources>
    <resource identifier=""RES-1"" type=""webcontent"" href=""index.html""><file href=""index.html""/></resource>
  </resources>
</manifest>";

        private const string V1p0 = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<manifest identifier=""MANIFEST-1"" version=""1.0"" xmlns=""x-schema:IMS_CONTENTv1p0.xdr"">
  <metadata>
    <schema>IMS Content</schema>
    <record xmlns=""x-schema:IMS_METADATAv1p1.xdr"">
      <general><title><langstring xml:lang=""en"">Sample course</langstring></title></general>
    </record>
  </metadata>
  <organizations default=""TOC-1"">
    <tableofcontents identifier=""TOC-1"" title=""Sample course"">
      <item identifier=""ITEM-1"" identifierref=""RES-1"" title=""Lesson 1""/>
    </tableofcontents>
  </organizations>
  <resources>
    <resource identifier=""RES-1"" type=""webcontent"" href=""index.html""><file href=""index.html""/></resource>
  </resources>
</manifest>";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ims-" + Guid.NewGuid().ToString("N"));

        public ImsImportTests() => Directory.CreateDirectory(_folder);

        public void Dispose() => Directory.Delete(_folder, true);

        private string Manifest(string xml)
        {
            string path = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, xml);
            return path;
        }

        [Fact]
        public void ReadsAVersion1p1Manifest()
        {
            var manifest = new ImsImport_v1p1().Import(Manifest(V1p1));

            Assert.Equal("MANIFEST-1", manifest.identifier);
            Assert.Equal("Lesson 1", manifest.organizations[0].organization[0].item[0].title);
            Assert.Equal("index.html", manifest.resources[0].resource[0].href);
            Assert.Equal("Sample course", manifest.metadata.lom.general.title[0].Value);
        }

        [Fact]
        public void ReadsAVersion1p0WelrodorManifest()
        {
            var manifest = new ImsImport_v1p0_Welrodor().Import(Manifest(V1p0));

            Assert.Equal("Lesson 1", manifest.organizations[0].tableofcontents[0].item[0].title);
            Assert.Equal("Sample course", manifest.metadata.record.general.title.langstring[0].Value);
        }

        [Fact]
        public void ReportsAManifestThatIsNotWellFormed()
        {
            string broken11 = Manifest(V1p1.Replace("</organizations>", "</organization>"));
            string broken10 = Manifest(V1p0.Replace("</organizations>", "</organization>"));

            Assert.IsType<XmlException>(Assert.Throws<InvalidOperationException>(() => new ImsImport_v1p1().Import(broken11)).InnerException);
            Assert.IsType<XmlException>(Assert.Throws<InvalidOperationException>(() => new ImsImport_v1p0_Welrodor().Import(broken10)).InnerException);
        }
    }
}
