/*
 * Validates a manifest file against XML schemas and reports the outcome as an OperationResult
 * instead of throwing. ValidateManifest opens the file with a detected encoding and wraps it in a
 * validating reader whose schema lookups go through the nested resolver. It then reads to the end
 * so that every validation event reaches ImsValidateHandler. The handler appends to per-instance
 * error fields that ValidateManifest resets on each call, so one instance must not validate two
 * manifests at the same time. DoValidate is separate and only reports whether a marker file opts
 * the manifest's folder out of validation.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Schema;
using log4net;
using WELRODOR.Utils;
using Veldabex.Ims;

namespace Veldabex.BizObjects.ThemeImport
{
    [ComVisible(true)]
    public class ImsManifestValidator : IManifestValidator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImsManifestValidator));
        /// <summary>
        /// Folder that must hold an "IMS Schemas" subfolder; the resolver looks there first for
        /// every requested schema file name.
        /// </summary>
        private readonly string _schemaParentPath;

        #region Private Fields

        private string _validationErrors;
        private int _validationErrorCount;

        #endregion


        #region Constructor

        public ImsManifestValidator(string schemaParentPath)
        {
            _schemaParentPath = schemaParentPath;
        }

        #endregion

        #region Public Methods

        public OperationResult ValidateManifest(string sManifestPath)
        {
            // The handler accumulates into these fields, so leftover text from an earlier call
            // would make a valid manifest fail.
            _validationErrors = "";
            _validationErrorCount = 0;

            FileStream fs = null;
            StreamReader sr = null;
            XmlTextReader xmlRead = null;
            XmlReader xmlReader = null;

            try
            {
                var encod = TextEncoding.GetEncoding(sManifestPath);

                //load the manifest file
                fs = File.Open(sManifestPath, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs, encod);
                xmlRead = new XmlTextReader(sr);
                // The raw text reader resolves nothing itself; schema files are fetched only
                // through the resolver set on the validating settings below.
                xmlRead.XmlResolver = null;

                //ready and validate the manifest file
                var xmlReadSettings = new XmlReaderSettings();
                xmlReadSettings.ValidationType = ValidationType.Schema;
                xmlReadSettings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
                xmlReadSettings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
                xmlReadSettings.ValidationFlags |= XmlSchemaValidationFlags.ProcessIdentityConstraints;
                xmlReadSettings.ValidationFlags |= XmlSchemaValidationFlags.AllowXmlAttributes;
                xmlReadSettings.ValidationEventHandler += ImsValidateHandler;

                var resolver = new ImsSchemaXmlResolver();
                // Both base URIs end with a backslash so that relative resolution keeps the last
                // folder, and so that the resolver's LocalPath plus file name forms a valid path,
                // e.g. C:\app\IMS Schemas\a.xsd.
                resolver.BaseURI = new Uri(_schemaParentPath + @"\IMS Schemas\");
                resolver.OriginalURI = new Uri(Path.GetDirectoryName(sManifestPath) + @"\");
                xmlReadSettings.XmlResolver = resolver;

                // Registers the schema for the xml: namespace from whichever folder the resolver
                // finds IMS_xml.xsd in first, the schema folder before the manifest folder.
                xmlReadSettings.Schemas.Add(@"http://www.w3.org/XML/1998/namespace", resolver.ResolveUri(null, "IMS_xml.xsd").LocalPath);
                Log.Info("Successfully resolved URI");

                xmlReader = XmlReader.Create(xmlRead, xmlReadSettings);

                //Read the xml
                var sw = new StopWatch();

                while (xmlReader.Read()) ;
                
                sw.EndTick(Log, "Reading in manifest file "+ sManifestPath + " took:", 5000);


                if (!_validationErrors.Equals(""))
                {
                    // Messages with no source name read "An error occurred at ,"; inserting the
                    // file name turns that into e.g. "An error occurred at imsmanifest.xml,".
                    _validationErrors = _validationErrors.Replace("An error occurred at ,", "An error occurred at " + Path.GetFileName(sManifestPath) + ",");
                    return new OperationResult().AddError(_validationErrors);
                }
                
                Log.InfoFormat("Successfully validated schema '{0}'", sManifestPath);
                return new OperationResult().Success();
            }
            catch (Exception ex)
            {
                return new OperationResult().AddException(ex);
            }
            finally
            {
                // The outer reader is closed first, then the layers beneath it; each null check
                // covers a failure that happened before that object existed.
                if (xmlReader != null) xmlReader.Close();
                if (xmlRead != null) xmlRead.Close();
                if (sr != null) sr.Close();
                if (fs != null) fs.Close();
            }


        }

        public bool DoValidate(string manifestFilePath)
        {
            // Returns false when NoValidation.tag sits beside the manifest, e.g.
            // C:\pkg\imsmanifest.xml leads to a check for C:\pkg\NoValidation.tag.
            return !File.Exists(Path.GetDirectoryName(manifestFilePath) + @"\NoValidation.tag");
        }

        #endregion

        #region Private Methods

        private void ImsValidateHandler(object sender, ValidationEventArgs e)
        {
            // Each event adds one line, exception type name then message, and counts toward the
            // limit whatever its severity.
            _validationErrors += e.Exception.GetType().Name + ": " + e.Message + "\r\n";
            _validationErrorCount++;

            // The 21st event throws with the full text, which aborts reading; ValidateManifest
            // then returns it through AddException rather than AddError.
            if (_validationErrorCount > 20)
            {
                throw new Exception(_validationErrors);
            }
        }

        private class ImsSchemaXmlResolver : XmlUrlResolver
        {
            public Uri BaseURI { get; set; }
            public Uri OriginalURI { get; set; }

            public override Uri ResolveUri(Uri baseUri, string relativeUri)
            {
                Uri resolvedUri;

                // Is requested schema within predefinied base dir, this requires no further internet access
                if (File.Exists(BaseURI.LocalPath + Path.GetFileName(relativeUri)))
                {
                    resolvedUri = base.ResolveUri(BaseURI, Path.GetFileName(relativeUri));
                }
                // is it was available in extracted IMS package, this requires no further internet access
                else if (File.Exists(OriginalURI.LocalPath + Path.GetFileName(relativeUri)))
                {
                    resolvedUri = base.ResolveUri(OriginalURI, Path.GetFileName(relativeUri));
                }
                // When neither of the provided dirs keeps the required schema then resolve within the extracted package dir. 
                // This requires no further internet access
                else
                {
                    Log.Info($"Resolving not existing uri: {(baseUri != null ? baseUri.OriginalString : "null URI")}, {relativeUri}");
                    resolvedUri = base.ResolveUri(OriginalURI, relativeUri);
                    // A result that isn't a file or lies outside the manifest folder, such as
                    // "../a.xsd" or an http address, is replaced by the bare file name under the
                    // manifest folder.
                    if (!resolvedUri.IsFile || !resolvedUri.LocalPath.StartsWith(OriginalURI.LocalPath, StringComparison.OrdinalIgnoreCase))
                    {
                        resolvedUri = base.ResolveUri(OriginalURI, Path.GetFileName(relativeUri));
                    }
                }

                return resolvedUri;
            }
        }

        #endregion
    }
}
