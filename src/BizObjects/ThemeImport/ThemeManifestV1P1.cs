/*
 * Reads an IMS content-packaging manifest whose metadata is a LOM 1.1 record or a LOM 1.2 lom
 * element, exposes a summary of it as properties, and writes the package structure and all
 * metadata into the theme store. Parse runs first, and SaveMetaData calls it when the tree is
 * still unset. Parse rewrites where metadata sits in the XML, imports the result, fills title,
 * author, version and similar properties, and keeps the imported tree in a field. PopulateModel
 * copies those properties into a ThemeModel. SaveMetaData walks resources, organizations and
 * nested items of the same tree, building structure nodes through AddImsItem1p1p2 and metadata
 * trees through the two ImportMetadata methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Veldabex.BizObjects.Exceptions;
using Veldabex.Ims.ContentPackaging.V1P1;
using Veldabex.Ims.Import;
using Veldabex.Ims.Metadata.V1P1;
using Veldabex.Ims.Metadata.V1P2;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using resourceType = Veldabex.Ims.ContentPackaging.V1P1.resourceType;
using LomV1P1 = Veldabex.Ims.Metadata.V1P1;
using LomV1P2 = Veldabex.Ims.Metadata.V1P2;


namespace Veldabex.BizObjects.ThemeImport
{
    #region Version 1.1 and 1.2

    /// <summary>
    /// This class implements IThemeManifest interface for version 1.1.1 and 1.1.2 manifest format.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ThemeManifestV1P1 : IThemeManifest
    {
        #region Constructors

        /// <summary>
        /// Only stores the collaborators and the path; nothing is read from disk until Parse. The
        /// reverse mapping turns the text of a learning-content extension element into the value
        /// put in LearningContent. The localiser is called with resource keys to produce every
        /// user-facing information text this class sets.
        /// </summary>
        public ThemeManifestV1P1(IManifestValidator manifestValidator, string manifestFilePath, LangStringParser langStringParser, Func<string, string> stringLocaliser, Dictionary<string, string> reverseLearningContentMapping)
        {
            _manifestValidator = manifestValidator;
            _langStringParser = langStringParser;
            _stringLocaliser = stringLocaliser;
            _reverseLearningContentMapping = reverseLearningContentMapping;

            ManifestFilePath = manifestFilePath;

            // Resolved once here. Parse puts this text in place of any contributor entity whose
            // vcard is null when it builds Author.
            _unknownEntry = stringLocaliser("ThemaImportUnknownEntry");
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Constant marker telling callers which manifest format this object handles; nothing in
        /// parsing changes it.
        /// </summary>
        public BOThemeManifest.ManifestType ManifestType
        {
            get { return BOThemeManifest.ManifestType.V1P1; }
        }

        public string SaveVersion
        {
            // No save version is reported for this format, so callers always get null.
            get { return null; }
        }

        /// <summary>
        /// Filled from an ins:creditpoints extension element during Parse. PopulateModel converts
        /// it to minutes only when EducationTimeMinutes has no value.
        /// </summary>
        public int? CreditPoints { get; protected set; }
        /// <summary>
        /// Takes precedence over CreditPoints in PopulateModel. Its protected setter means only
        /// this class or a derived class can assign it.
        /// </summary>
        public int? EducationTimeMinutes { get; protected set; }

        // Meta data
        public string Description { get; private set; }
        /// <summary>
        /// Set only when an ins:learningcontent element's text is a key of the reverse mapping;
        /// otherwise it keeps its previous value, null on a new instance.
        /// </summary>
        public string LearningContent { get; private set; }
        /// <summary>
        /// Minutes rounded to one decimal. Parse fills it only from LOM 1.2 typical learning time,
        /// and LoadMetaData fills it from stored metadata.
        /// </summary>
        public double? LearningDuration { get; private set; }
        /// <summary>
        /// Newline-joined classification descriptions, filled only for LOM 1.2 metadata that passes
        /// the educational-objective test in Parse.
        /// </summary>
        public string LearningObjective { get; private set; }
        public string Title { get; private set; }
        /// <summary>
        /// Starts as the manifest identifier from Parse. SaveMetaData overwrites it with each
        /// organization identifier it walks, and the last one is then used as the key for
        /// manifest-level metadata.
        /// </summary>
        public string Identifier { get; private set; }
        /// <summary>
        /// Semicolon-joined vcards of the first contributor only.
        /// </summary>
        public string Author { get; private set; }

        // WBT info
        public string WbtVersion { get; private set; }

        // Manifest info
        public string ManifestFilePath { get; private set; }
        /// <summary>
        /// Two formats end up here: a culture-dependent short date string for LOM 1.1, and the raw
        /// datetime text for LOM 1.2.
        /// </summary>
        public string CreateDate { get; private set; }
        /// <summary>
        /// Localised outcome text. It is set on failure paths and after a successful parse with
        /// metadata, but not when the manifest has no metadata at all.
        /// </summary>
        public string ManifestInformation { get; private set; }
        /// <summary>
        /// Validator messages separated by HTML line breaks, set only when an external metadata
        /// file fails validation in Parse.
        /// </summary>
        public string ValidationError { get; private set; }

        #endregion Public properties

        #region Protected members

        /// <summary>
        /// Collaborators supplied by the constructor. They are protected and readonly so derived
        /// manifest classes can use them but not replace them.
        /// </summary>
        protected readonly LangStringParser _langStringParser;
        protected readonly Func<string, string> _stringLocaliser;
        protected readonly IManifestValidator _manifestValidator;
        /// <summary>
        /// Keyed by the inner text of the learning-content element. Parse checks for the key first,
        /// so an unknown text leaves LearningContent unset instead of throwing.
        /// </summary>
        protected readonly Dictionary<string, string> _reverseLearningContentMapping;

        // Data
        protected manifestType _imsManifest1P1P2;

        #endregion Protected members

        #region Private members

        private readonly string _unknownEntry;

        #endregion Private members

        #region Methods

        /// <summary>
        /// Returns a failure only when the import, the metadata fallback or external-metadata
        /// loading throws, or when validation fails. Every later path, including a manifest without
        /// metadata, yields success. Properties are assigned field by field, so a section missing
        /// from the manifest leaves the matching property at its earlier value.
        /// </summary>
        public virtual OperationResult Parse()
        {
            // The import runs on the path returned by the XML pre-pass below, which is the
            // original file or a rewritten copy. The field is assigned as soon as the import
            // returns, so it can be non-null even when a later step in this block throws.
            // Exceptions from the whole block, such as a null organizations array or an unreadable
            // metadata file, come back as a failed OperationResult rather than being thrown.
            try
            {
                // Parse manifest
                _imsManifest1P1P2 = new ImsImport_v1p1().Import(FixResources(ManifestFilePath));

                // Get data from XML
                if (!string.IsNullOrEmpty(_imsManifest1P1P2.identifier))
                {
                    // Only a non-empty identifier is taken, so an empty attribute leaves
                    // Identifier unchanged.
                    Identifier = _imsManifest1P1P2.identifier;
                }

                // When the manifest has no usable top-level metadata, the first organization's
                // metadata stands in for it. It is assigned back into the tree, so SaveMetaData
                // later stores it as manifest-level general metadata as well as organization
                // metadata.
                if (_imsManifest1P1P2.metadata == null || (_imsManifest1P1P2.metadata.lom == null && _imsManifest1P1P2.metadata.record == null))
                {
                    // Only organizations[0].organization[0] is considered. An empty inner array
                    // throws, and the catch below turns that into a failure.
                    if (_imsManifest1P1P2.organizations.GetLength(0) > 0
                        && _imsManifest1P1P2.organizations[0].organization != null
                        && _imsManifest1P1P2.organizations[0].organization[0] != null)
                    {
                        _imsManifest1P1P2.metadata = _imsManifest1P1P2.organizations[0].organization[0].metadata;
                    }
                }

                if (_imsManifest1P1P2.metadata != null && _imsManifest1P1P2.metadata.location != null)
                {
                    // Builds the metadata file path by removing imsmanifest.xml from the manifest
                    // path and appending the location with forward slashes turned into
                    // backslashes. For example, pkg\imsmanifest.xml with location meta/lom.xml
                    // gives pkg\meta\lom.xml.
                    string manifestFilePath = ManifestFilePath.Replace("imsmanifest.xml", "") + _imsManifest1P1P2.metadata.location.Replace("/", "\\");

                    // Validate manifest
                    var validationResult = _manifestValidator.ValidateManifest(manifestFilePath);
                    // A null Successful counts as failure. The external file is validated before
                    // it is loaded, so an invalid file stops Parse here with the validator's own
                    // result.
                    if (!validationResult.Successful.GetValueOrDefault())
                    {
                        // Object is a manifest and is not valid
                        ManifestInformation = _stringLocaliser("ThemaImportManifestInfoV1P1Bad");
                        // Messages are joined with <br /> for HTML display, while the log line
                        // below joins the same messages with newlines.
                        ValidationError = validationResult.GetAllMessages("<br />");
                        Log.WarnFormat("Exception occured during import (ManifestType.V1P1)\n{0}", validationResult.GetAllMessages("\n"));
                        return validationResult;
                    }
                    // Replaces the record with the external file's content;
                    // GetExternalMetaFileData returns the object unchanged when the file does not
                    // exist.
                    _imsManifest1P1P2.metadata = GetExternalMetaFileData(_imsManifest1P1P2.metadata, ManifestFilePath);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the block above ends here. The tree field may already be set,
                // so PopulateModel will not report it as unparsed afterwards.
                ManifestInformation = _stringLocaliser("ThemaImportManifestInfoV1P1Bad");
                Log.Warn("Exception occured during import (ManifestType.V1P1)", ex);
                return new OperationResult().AddException(ex);
            }

            // With no metadata, the summary properties stay unset and ManifestInformation is not
            // assigned on this path, yet the result is success.
            if (_imsManifest1P1P2.metadata == null)
            {   // no metadata
                return new OperationResult().Success();
            }

            // The record takes precedence: when record and lom are both present, only the LOM 1.1
            // branch runs.
            if (_imsManifest1P1P2.metadata.record != null)
            {   // Version 1.1.1
                var metadataType = _imsManifest1P1P2.metadata.record;

                // General standard
                if (metadataType.general != null)
                {
                    if (metadataType.general.title != null) //      Title --- General/Title
                    {
                        // The 1.1 title wraps its langstring array in a title element, while the
                        // 1.2 branch below passes the title directly to the parser.
                        Title = _langStringParser.ParseLangString(metadataType.general.title.langstring);
                    }

                    if (metadataType.general.description != null)
                    {
                        // Only the first description element's langstrings are parsed here;
                        // SaveMetaData stores every description.
                        Description = _langStringParser.ParseLangString(metadataType.general.description[0].langstring);
                    }
                }

                // Lifecycle standard
                if (metadataType.lifecycle != null)
                {
                    // Only the first contribute entry counts, whatever its role.
                    if (metadataType.lifecycle.contribute != null
                        && metadataType.lifecycle.contribute[0] != null
                        && metadataType.lifecycle.contribute[0].centity != null) //      Author --- Lifecycle/contribute/centity/VCard
                    {
                        var contribute = metadataType.lifecycle.contribute[0];
                        // Each contributor entity adds its vcard, with null vcards replaced by the
                        // localised unknown entry. For example, vcards v1, null and v3 give
                        // v1;<unknown>;v3.
                        Author = String.Join(";", contribute.centity.Select(c => c.vcard ?? _unknownEntry));
                        // The Specified flag tells whether a date was present in the XML, so an
                        // absent date leaves CreateDate unset instead of formatting a default
                        // value. ToShortDateString uses the current culture.
                        if (contribute.date != null && contribute.date.datetimeSpecified)
                            CreateDate = contribute.date.datetime.ToShortDateString();
                    }

                    if (metadataType.lifecycle.version != null) //      Version --- Lifecycle/Version 
                    {
                        // Version langstrings go through the same parser as the title.
                        WbtVersion = _langStringParser.ParseLangString(metadataType.lifecycle.version);
                    }
                }
            }
            else if (_imsManifest1P1P2.metadata.lom != null)
            {   // Version 1.2.1
                var metadataType = _imsManifest1P1P2.metadata.lom;
                
                // General standard
                if (metadataType.general != null)
                {
                    if (metadataType.general.title != null) //      Title --- General/Title
                    {
                        // In LOM 1.2 the title element is itself the langstring collection.
                        Title = _langStringParser.ParseLangString(metadataType.general.title);
                    }

                    // Null checks here cover the first description and its langstring before
                    // parsing.
                    if (metadataType.general.description != null
                        && metadataType.general.description[0] != null
                        && metadataType.general.description[0].langstring != null)
                    {
                        Description = _langStringParser.ParseLangString(metadataType.general.description[0].langstring);
                    }
                }

                // Lifecycle standard
                if (metadataType.lifecycle != null)
                {
                    if (metadataType.lifecycle.contribute != null
                        && metadataType.lifecycle.contribute[0] != null
                        && metadataType.lifecycle.contribute[0].centity != null) //      Author --- Lifecycle/contribute/centity/VCard
                    {
                        var contribute = metadataType.lifecycle.contribute[0];
                        Author = String.Join(";", contribute.centity.Select(c => c.vcard ?? _unknownEntry));
                        // LOM 1.2 keeps the datetime as text, so CreateDate holds it exactly as
                        // written in the file.
                        if (contribute.date != null && contribute.date.datetime != null)
                            CreateDate = metadataType.lifecycle.contribute[0].date.datetime;
                    }

                    if (metadataType.lifecycle.version != null) //      Version --- Lifecycle/Version 
                    {
                        WbtVersion = _langStringParser.ParseLangString(metadataType.lifecycle.version);
                    }
                }

                // Educational standard
                if (metadataType.classification != null
                    && metadataType.classification.Length == 1) //      LearningObjective --- Classification/Description
                {
                    // Only a manifest with exactly one classification is considered; with none or
                    // with two or more, LearningObjective stays unset.
                    var classification = metadataType.classification[0];
                    // The purpose must have source LOMv1.0 and value Educational Objective, both
                    // compared exactly and case-sensitively. Any other purpose, such as a
                    // discipline classification, is ignored.
                    if (classification.description != null
                        && classification.purpose != null
                        && classification.purpose.source != null
                        && classification.purpose.value != null
                        && !string.IsNullOrEmpty(classification.purpose.source.langstring.Value)
                        && !string.IsNullOrEmpty(classification.purpose.value.langstring.Value)
                        && classification.purpose.source.langstring.Value == "LOMv1.0"
                        && classification.purpose.value.langstring.Value == "Educational Objective")
                    {
                        // Null, empty and whitespace-only descriptions are dropped before joining.
                        // For example, texts A, blank and B give A and B on two lines.
                        var descriptions = classification.description
                            .Where(c => c != null && c.Value != null && c.Value.Trim() != string.Empty)
                            .Select(c => c.Value);
                        LearningObjective = string.Join(Environment.NewLine, descriptions);
                    }
                }

                if (metadataType.educational != null && metadataType.educational.typicallearningtime != null)
                {
                    try
                    {
                        // XmlConvert reads an ISO 8601 duration. A malformed value throws
                        // FormatException, which is logged and leaves LearningDuration unset.
                        var typicallearningtime = XmlConvert.ToTimeSpan(metadataType.educational.typicallearningtime.datetime);
                        // TotalMinutes is rounded to one decimal. For example, PT1H20M30S gives
                        // 80.5, and PT10S gives 0.2.
                        LearningDuration = Math.Round(typicallearningtime.TotalMinutes, 1);
                    }
                    catch (FormatException)
                    {
                        Log.WarnFormat("Failed to parse valid learning duration from metadata value '{0}'", metadataType.educational.typicallearningtime.datetime);
                    }
                }
            }

            // DoValidate's answer for the manifest path chooses between the OK text and the
            // no-validation variant.
            ManifestInformation = _stringLocaliser(_manifestValidator.DoValidate(ManifestFilePath) ? "ThemaImportManifestInfoV1P1OK" : "ThemaImportManifestInfoV1P1OK_NoValidation");
            // Extension elements outside the LOM schema are matched by their full qualified name
            // including the prefix, so the same element under another prefix is not found.
            if (_imsManifest1P1P2.metadata.Any != null)
            {
                var anys = _imsManifest1P1P2.metadata.Any;
                var creditPoints = anys.FirstOrDefault(x => x.Name == "ins:creditpoints");
                // An absent element gives null. A present element's inner text goes through the
                // helper, with 0 as its second argument.
                CreditPoints = creditPoints == null ? (int?)null : WELRODOR.Utils.CommonHelper.GetInt(creditPoints.InnerText, 0);

                var learningContent = anys.FirstOrDefault(x => x.Name == "ins:learningcontent");
                if (learningContent != null && !string.IsNullOrEmpty(learningContent.InnerText))
                {
                    // Checking ContainsKey before indexing avoids a KeyNotFoundException for an
                    // unknown content text.
                    if (_reverseLearningContentMapping.ContainsKey(learningContent.InnerText))
                        LearningContent = _reverseLearningContentMapping[learningContent.InnerText];
                }
            }
            return new OperationResult().Success();
        }

        /// <summary>
        /// Copies the parsed summary into the model. It needs the imported tree, so a call before
        /// Parse returns an error result and changes nothing. The properties are assigned
        /// unconditionally, so nulls from missing metadata overwrite what the model held before.
        /// </summary>
        public OperationResult PopulateModel(ThemeModel model)
        {
            if (_imsManifest1P1P2 == null)
                return new OperationResult().AddError("Manifest not yet parsed.");
            if (model == null)
                model = new ThemeModel();

            model.ManifestId = Identifier;
            model.WbtVersion = WbtVersion;
            model.Title = Title;
            model.Description = Description;
            model.Author = Author;
            model.LearningDuration = LearningDuration;
            model.LearningObjective = LearningObjective;
            model.LearningContent = LearningContent;
            var educationTimeSet = false;
            // Education time precedence is explicit minutes first, then credit points. With
            // neither, the model's EducationTime is left as it was.
            if (EducationTimeMinutes.HasValue)
            {
                model.EducationTime = EducationTimeMinutes.Value;
                educationTimeSet = true;
            }
            else if (CreditPoints.HasValue)
            {
                // For example, 3 credit points become 3 * 45 = 135 minutes.
                model.EducationTime = CreditPoints.Value * 45; // one credit point equals 45 minutes of education time
                educationTimeSet = true;
            }

            // The learning type default applies only when this call set an education time and the
            // model had no type yet, so an existing choice is kept.
            if (educationTimeSet && !model.LearningTypeId.HasValue)
                model.LearningTypeId = 5; // 'Selbgesteuerts' as default

            // Creates the nested information object on demand so the four assignments below have a
            // target.
            if (model.ManifestInformation == null)
                model.ManifestInformation = new ThemeManifestInformation();
            model.ManifestInformation.ManifestFilePath = ManifestFilePath;
            model.ManifestInformation.CreationDate = CreateDate;
            model.ManifestInformation.Information = ManifestInformation;
            model.ManifestInformation.ValidationError = ValidationError;

            return new OperationResult().Success();
        }

        /// <summary>
        /// Writes the whole package for the given theme in a fixed order. Resources come first, to
        /// fill the identifier-to-href table the items need. Then organizations and their item
        /// trees are written, then the theme child count is updated, and finally manifest-level
        /// metadata is stored under the general tag. Any failing metadata import returns its result
        /// at once and skips the remaining steps.
        /// </summary>
        public virtual OperationResult SaveMetaData(Guid themeGuid, string themeTitle, BOTheme.TrackableHandling? trackableHandling)
        {
            if (_imsManifest1P1P2 == null)
            {
                // Parses on demand. A failed parse is returned with Saving metadata inserted as
                // its first message.
                var parseResult = Parse();
                if (!(parseResult.Successful ?? false))
                {
                    parseResult.Messages.Insert(0, "Saving metadata");
                    return parseResult;
                }
                // Guards the case where Parse reports success without the tree having been
                // assigned.
                if (_imsManifest1P1P2 == null)
                    return new OperationResult().AddError("Parse executed but manifest is still null");
            }

            // Two lookups are built. The Hashtable maps a resource identifier to its normalised
            // href for item links, and the dictionary maps an identifier to the resource object
            // for the scormtype check in AddImsItem1p1p2.
            var htImsResources = new Hashtable();
            var resourceLookup = new Dictionary<string, resourceType>();

            // Resources
            foreach (resourcesType imsResources in _imsManifest1P1P2.resources)
            {
                foreach (resourceType imsResource in imsResources.resource)
                {
                    // Every resource is indexed here, even one that is skipped below for lacking
                    // an href. A repeated identifier keeps the last resource.
                    resourceLookup[imsResource.identifier] = imsResource;

                    // A resource without both href and identifier gets no metadata, no SCORM data
                    // and no href entry, so items that point at it receive whatever GetImsResource
                    // returns for a key it does not hold.
                    if (imsResource.href != null
                        && imsResource.identifier != null)
                    {
                        if (imsResource.metadata != null)
                        {
                            if (imsResource.metadata.location != null)
                            {
                                // non-renderable asset
                                try
                                {
                                    // Errors while loading a resource's external metadata are
                                    // swallowed, so the resource keeps its inline metadata and the
                                    // import goes on. Item and organization metadata errors below
                                    // are not caught.
                                    imsResource.metadata = GetExternalMetaFileData(imsResource.metadata, ManifestFilePath);
                                }
                                catch { }
                            }

                            // Same precedence as in Parse: a LOM 1.1 record wins over a lom
                            // element.
                            if (imsResource.metadata.record != null)
                            {
                                var importResult = ImportMetadata1p1(imsResource.metadata,
                                    imsResource.identifier,
                                    themeGuid,
                                    BOThemeManifest.ManifestTags["resource"]);
                                // A failed metadata import ends SaveMetaData with that result.
                                if (!importResult.Successful.GetValueOrDefault())
                                    return importResult;
                            }
                            else if (imsResource.metadata.lom != null)
                            {
                                var importResult = ImportMetadata1p2p1(imsResource.metadata,
                                    imsResource.identifier,
                                    themeGuid,
                                    BOThemeManifest.ManifestTags["resource"]);
                                if (!importResult.Successful.GetValueOrDefault())
                                    return importResult;
                            }
                        }

                        // SCORM resource data is written for every resource that passed the href
                        // and identifier check, with or without metadata.
                        ImportScormResourceData(imsResource, imsResource.identifier, themeGuid, BOThemeManifest.ManifestTags["resource"]);

                        // Backslashes become forward slashes, so sco\index.html is stored as
                        // sco/index.html. Hashtable.Add throws on a second resource with the same
                        // identifier.
                        htImsResources.Add(imsResource.identifier, imsResource.href.Replace(@"\", @"/"));
                    }
                }
            }

            // Organization
            foreach (organizationsType imsOrganizations in _imsManifest1P1P2.organizations)
            {
                // The counter resets for each organizations element and only advances when an
                // untitled organization uses it. For example, theme title Basics and two untitled
                // organizations give the roots Basics0 and Basics1.
                int i = 0;
                foreach (organizationType imsOrganization in imsOrganizations.organization)
                {
                    // After the loop, Identifier holds the last organization's identifier, which
                    // keys the manifest-level metadata imported at the end.
                    Identifier = imsOrganization.identifier;

                    // Each organization becomes a root structure node with parent Guid.Empty,
                    // visible, an empty href and tracking status 0. The returned id parents its
                    // items.
                    var uidStructure = string.IsNullOrEmpty(imsOrganization.title) ?
                        BOThemeManifest.FillCourseStructure(Guid.Empty, themeTitle + (i++), imsOrganization.identifier, true, "", 0, themeGuid) :
                        BOThemeManifest.FillCourseStructure(Guid.Empty, imsOrganization.title, imsOrganization.identifier, true, "", 0, themeGuid);
                    foreach (itemType imsItem in imsOrganization.item)
                    {
                        // These defaults are set before AddImsItem1p1p2 runs, so its lookups never
                        // receive null and items without an isvisible attribute count as visible.
                        if (imsItem.identifierref == null)
                            imsItem.identifierref = "";
                        if (! imsItem.isvisibleSpecified)
                            imsItem.isvisible = true;

                        // Builds the item's structure node and its whole subtree first, then
                        // writes the item's SCORM data and metadata, all keyed by the item
                        // identifier.
                        AddImsItem1p1p2(imsItem, resourceLookup, uidStructure, BOThemeManifest.GetImsResource(htImsResources, imsItem.identifierref), htImsResources, themeGuid, ManifestFilePath);
                        ImportScormItemData(imsItem, imsItem.identifier, themeGuid, BOThemeManifest.ManifestTags["item"]);

                        if (imsItem.metadata != null)
                        {
                            // An external metadata file is merged in here. Its exceptions are not
                            // caught and propagate out of SaveMetaData.
                            if (imsItem.metadata.location != null)
                            {
                                // non-renderable asset
                                imsItem.metadata = GetExternalMetaFileData(imsItem.metadata, ManifestFilePath);
                            }

                            if (imsItem.metadata.record != null)
                            {
                                // Item metadata is tagged with the item manifest tag.
                                var importResult = ImportMetadata1p1(imsItem.metadata, imsItem.identifier, themeGuid, BOThemeManifest.ManifestTags["item"]);
                                if (!importResult.Successful.GetValueOrDefault())
                                    return importResult;
                            }
                            else if (imsItem.metadata.lom != null)
                            {
                                var importResult = ImportMetadata1p2p1(imsItem.metadata, imsItem.identifier, themeGuid, BOThemeManifest.ManifestTags["item"]);
                                if (!importResult.Successful.GetValueOrDefault())
                                    return importResult;
                            }
                        }
                    }

                    // Organization metadata is imported after the organization's items and tagged
                    // like item metadata, keyed by the organization identifier.
                    if (imsOrganization.metadata != null)
                    {
                        if (imsOrganization.metadata.location != null)
                        {
                            imsOrganization.metadata = GetExternalMetaFileData(imsOrganization.metadata, ManifestFilePath);
                        }

                        if (imsOrganization.metadata.record != null)
                        {
                            var importResult = ImportMetadata1p1(imsOrganization.metadata, imsOrganization.identifier, themeGuid, BOThemeManifest.ManifestTags["item"]);
                            if (!importResult.Successful.GetValueOrDefault())
                                return importResult;
                        }
                        else if (imsOrganization.metadata.lom != null)
                        {
                            var importResult = ImportMetadata1p2p1(imsOrganization.metadata, imsOrganization.identifier, themeGuid, BOThemeManifest.ManifestTags["item"]);
                            if (!importResult.Successful.GetValueOrDefault())
                                return importResult;
                        }
                    }
                }
            }

            // Runs once all structure nodes exist and before the manifest-level metadata is
            // stored.
            BOThemeManifest.UpdateThemeChildCount(themeGuid, trackableHandling);

            // Manifest-level metadata is stored under the general tag, and this can be the copy
            // taken from the first organization in Parse.
            if (_imsManifest1P1P2.metadata != null)
            {
                if (_imsManifest1P1P2.metadata.record != null)
                {
                    var importResult = ImportMetadata1p1(_imsManifest1P1P2.metadata, Identifier, themeGuid, BOThemeManifest.ManifestTags["general"]);
                    if (!importResult.Successful.GetValueOrDefault())
                        return importResult;
                }
                else if (_imsManifest1P1P2.metadata.lom != null)
                {
                    var importResult = ImportMetadata1p2p1(_imsManifest1P1P2.metadata, Identifier, themeGuid, BOThemeManifest.ManifestTags["general"]);
                    if (!importResult.Successful.GetValueOrDefault())
                        return importResult;
                }
            }

            return new OperationResult().Success();
        }

        /// <summary>
        /// Refills the summary properties from metadata already stored for the theme instead of
        /// from a manifest. Each lookup passes a field name plus two section names. CreateDate,
        /// LearningObjective, LearningContent and CreditPoints are not touched. Only a
        /// DatabaseException is turned into a failed result; other exceptions propagate.
        /// </summary>
        public OperationResult LoadMetaData(Guid themeGuid)
        {
            try
            {
                // Get metadata from DB
                this.Title = BOTheme.GetLomMetadataByTheme(themeGuid, "title", "general", "general");
                this.Description = BOTheme.GetLomMetadataByTheme(themeGuid, "description", "general", "general");
                this.Author = BOTheme.GetLomMetadataByTheme(themeGuid, "author", "general", "general");
                this.Identifier = BOTheme.GetLomMetadataByTheme(themeGuid, "identifier", "general", "general");
                // The stored duration text is converted to total minutes by the manifest helper.
                this.LearningDuration = BOThemeManifest.GetTotalMinutesFromMetadataDuration(BOTheme.GetLomMetadataByTheme(themeGuid, "typicallearningtime", "general", "educational"));
                this.WbtVersion = BOTheme.GetLomMetadataByTheme(themeGuid, "version", "general", "lifecycle");
            }
            catch (DatabaseException ex)
            {
                return new OperationResult().AddException(ex);
            }

            return new OperationResult().Success();
        }

        #region Methods V1.1.1 and 1.2.1

        /// <summary>
        /// Replace the resources node in the manifest with the organization metadata
        /// </summary>
        private static string FixResources(string manifestPath)
        {
            // Works on an in-memory DOM. It returns the path of a rewritten copy only when
            // something changed. Otherwise, or on any exception, it returns the original path, so
            // parsing goes on with the unmodified file.
            bool changeMade = false;

            // Copy organization metadata to resources

            try
            {
                // A load failure such as malformed XML jumps to the catch, which only logs at
                // debug level.
                XmlDocument manifestDoc = new XmlDocument();
                manifestDoc.Load(manifestPath);

                // Only the first organization element in document order is examined for metadata
                // to move up to the manifest.
                XmlNodeList organizationNodeList = manifestDoc.GetElementsByTagName("organization");
                if (organizationNodeList.Count > 0)
                {
                    foreach (XmlNode childNode in organizationNodeList[0].ChildNodes)
                    {
                        if (childNode.Name == "metadata")
                        {
                            // ChildNodes[1] is the document's second top-level node, as when an
                            // XML declaration comes before the root element. Without that layout
                            // nothing is moved.
                            if (manifestDoc.ChildNodes.Count > 1 && manifestDoc.ChildNodes[1].Name == "manifest")
                            {
                                XmlNode manifestNode = manifestDoc.ChildNodes[1];
                                // Existing manifest metadata is removed only when it is the
                                // manifest's first child; metadata elsewhere stays.
                                if (manifestNode.ChildNodes.Count > 0 && manifestNode.ChildNodes[0].Name == "metadata")
                                {
                                    manifestNode.RemoveChild(manifestNode.ChildNodes[0]);
                                }

                                if (manifestNode.ChildNodes.Count > 0)
                                {
                                    // A clone is inserted because a node cannot have two parents,
                                    // so the organization keeps its own metadata. With several
                                    // metadata children, each pass removes the copy made by the
                                    // previous pass and inserts the next one.
                                    manifestNode.InsertBefore(childNode.Clone(), manifestNode.FirstChild);
                                }
                                else
                                {
                                    manifestNode.AppendChild(childNode.Clone());
                                }

                                changeMade = true;
                            }
                        }
                    }
                }

                // Inline inline metadata in resources

                var resources = new Dictionary<string, XmlNode>();
                // Resource elements are indexed by their identifier attribute; a duplicate
                // identifier keeps the last.
                foreach (XmlNode resourceNode in manifestDoc.GetElementsByTagName("resource"))
                {
                    if (resourceNode.Attributes != null && resourceNode.Attributes["identifier"] != null)
                    {
                        resources[resourceNode.Attributes["identifier"].Value] = resourceNode;
                    }
                }

                // Every item, however deeply nested, gets a copy of the metadata of the resource
                // it references.
                foreach (XmlNode itemNode in manifestDoc.GetElementsByTagName("item"))
                {
                    if (itemNode.Attributes != null && itemNode.Attributes["identifierref"] != null)
                    {
                        string identifierRef = itemNode.Attributes["identifierref"].Value;
                        // Items that point at an unknown identifier are skipped.
                        if (!resources.ContainsKey(identifierRef))
                        {
                            continue; // item refers to a non-existing resource.
                        }
                        XmlNode resourceNode = resources[identifierRef];
                        if (resourceNode == null)
                        {
                            continue; // resource not found.
                        }
                        // Only the resource's first metadata child is used; the breaks below stop
                        // after it.
                        foreach (XmlNode childNode in resourceNode.ChildNodes)
                        {
                            if (childNode.Name == "metadata")
                            {
                                // foundByName stays true only if all of the item's existing
                                // children are title or item elements; in that case the copy is
                                // appended at the end.
                                var foundByName = true;
                                // Move metadata node down to after item.title
                                foreach (XmlNode itemChildNode in itemNode.ChildNodes)
                                {
                                    var itemChildName = itemChildNode.Name;
                                    // Title and nested item children are passed over, so the copy
                                    // lands after them.
                                    if (itemChildName == "title" || itemChildName == "item")
                                    {
                                        continue;
                                    }

                                    foundByName = false;
                                    // The first child of any other kind decides the outcome. If it
                                    // is already metadata, nothing is copied; otherwise the copy
                                    // goes before it. For example, an item with title and then a
                                    // prerequisites element gets the metadata between the two.
                                    if (itemChildName != "metadata")
                                    {
                                        itemNode.InsertBefore(childNode.Clone(), itemChildNode);
                                        changeMade = true;
                                    }

                                    // Leaving after the first deciding child keeps the insertion
                                    // to one place and stops iterating a child list that was just
                                    // changed.
                                    break;
                                }

                                // The insert case and the already-present case both end the scan
                                // of this resource here.
                                if (!foundByName)
                                    break;

                                itemNode.AppendChild(childNode.Clone());
                                changeMade = true;
                                break;
                            }
                        }
                    }
                }

                // Only a changed document is written out, so a manifest that needs no rewrite is
                // imported from its original file.
                if (changeMade)
                {
                    Log.Info("FixResources() modified the manifest file during import.");
                    // The rewritten copy is saved next to the original with .new appended,
                    // replacing any earlier copy, and the original file is left unmodified.
                    // Keeping the same folder lets metadata locations still resolve against it.
                    var tempManifestPath = manifestPath + ".new";
                    File.Delete(tempManifestPath);
                    manifestDoc.Save(tempManifestPath);
                    return tempManifestPath;
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, and the method falls through to return the
                // original path.
                Log.Debug("Caught exception:", ex);
            }

            return manifestPath;
        }


        /// <summary>
        /// Stores each langstring that has a value as a child of the given section node, with its
        /// lang attribute converted to a language id and defaultLangId passed as the fallback.
        /// Returns false without writing anything when lomName has no id in LomIds.
        /// </summary>
        private bool FillLangMetaData(string lomName, Guid parentMetadataSectionId, Guid newCourseGuid, string manifestIdentifier, Guid manifestTagId, LomV1P1.langstringType[] langStrings, int defaultLangId)
        {
            if (!BOThemeManifest.LomIds.TryGetValue(lomName, out var metaId))
                return false;
            foreach (var langString in langStrings)
            {
                if (langString.Value != null)
                    BOThemeManifest.FillMetaDataStructure(parentMetadataSectionId, newCourseGuid, metaId, BOThemeManifest.GetIMSLanguage(langString.lang, defaultLangId), langString.Value, manifestIdentifier, manifestTagId);
            }
            return true;
        }

        /// <summary>
        /// Stores a LOM 1.1 record as trees of metadata nodes. Each present section gets a root
        /// node with parent Guid.Empty and a marker value such as general-root, and its fields
        /// become children of that root. General, educational and lifecycle ids come from LomIds,
        /// while metametadata and rights use GetImsMetaDatumID, where Guid.Empty means unknown. A
        /// missing section id returns an error result, but a missing field id only skips that
        /// field. Every node is keyed by the given manifest identifier and manifest tag.
        /// </summary>
        private OperationResult ImportMetadata1p1(metadataType imsMetadata, string sManifestIdentifier, Guid uidNewCourseGuid, Guid uidManifestItem)
        {
            // id stays Guid.Empty unless a general section is present. The metametadata catalog
            // nodes further down also use it as their parent.
            Guid id = Guid.Empty;
            if (imsMetadata.record != null)
            {
                // Language id 0 is used directly, or passed as the fallback when a lang attribute
                // is converted.
                const int DefaultLang = 0;
                // General standard
                // Identifier --- General/Identifier
                if (imsMetadata.record.general != null)
                {   // version 1.1.1
                    // The general root node is created before any general field so that it can
                    // parent them all.
                    if (BOThemeManifest.LomIds.TryGetValue("general", out var generalId))
                        id = BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, generalId, DefaultLang, "general-root", sManifestIdentifier, uidManifestItem);
                    else
                        return new OperationResult().AddError("General LOM not found!");
                    // Both the catalog id and the catalogentry id must exist; otherwise every
                    // catalog entry is skipped.
                    if (imsMetadata.record.general.catalogentry != null
                        && BOThemeManifest.LomIds.TryGetValue("catalog", out var catalogId)
                        && BOThemeManifest.LomIds.TryGetValue("catalogentry", out var catalogEntryId))
                    {
                        foreach (LomV1P1.catalogentryType catalogEntry in imsMetadata.record.general.catalogentry)
                        {
                            // A catalog entry without a catalogue or an entry ends the import with
                            // an error naming the item. Entries handled before it have already
                            // been passed to FillMetaDataStructure.
                            if (catalogEntry.catalogue == null)
                                return new OperationResult().AddError(string.Format("Found a catalogEntry without a catalog in item {0}", sManifestIdentifier));
                            if (catalogEntry.entry == null)
                                return new OperationResult().AddError(string.Format("Found a catalogEntry without a entry in item {0}", sManifestIdentifier));
                            // The catalogue name node parents one node per non-null entry value.
                            // CreateCatalogEntry then receives each new node id together with the
                            // catalogue and the value.
                            var catalogRoot = BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, catalogId, DefaultLang, catalogEntry.catalogue, sManifestIdentifier, uidManifestItem);
                            foreach (var entry in catalogEntry.entry)
                            {
                                if (entry.Value != null)
                                {
                                    // A missing lang attribute uses language 0 directly instead of
                                    // calling GetIMSLanguage.
                                    var languageId = entry.lang != null ? BOThemeManifest.GetIMSLanguage(entry.lang, DefaultLang) : DefaultLang;
                                    BOThemeManifest.CreateCatalogEntry(BOThemeManifest.FillMetaDataStructure(catalogRoot, uidNewCourseGuid, catalogEntryId, languageId, entry.Value, sManifestIdentifier, uidManifestItem), catalogEntry.catalogue, entry.Value);
                                }
                            }
                        }
                    }

                    if (imsMetadata.record.general.identifier != null
                        && BOThemeManifest.LomIds.TryGetValue("identifier", out var identifierId))
                    {
                        // The identifier object is stored through its ToString result.
                        BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, identifierId, DefaultLang, imsMetadata.record.general.identifier.ToString(), sManifestIdentifier, uidManifestItem);
                    }

                    if (imsMetadata.record.general.title != null) //      Title --- General/Title
                    {
                        // The title goes through FillLangMetaData, so a missing title id skips it
                        // without an error.
                        FillLangMetaData("title", id, uidNewCourseGuid, sManifestIdentifier, uidManifestItem, imsMetadata.record.general.title.langstring, DefaultLang);
                    }

                    if (imsMetadata.record.general.description != null
                        && BOThemeManifest.LomIds.TryGetValue("description", out var descriptionId))
                    {
                        foreach (var description in imsMetadata.record.general.description)
                        {
                            foreach (var langString in description.langstring)
                            {
                                if (langString.Value != null)
                                {
                                    var languageId = BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang);
                                    // Bare line feeds become CRLF, so line1\nline2 is stored as
                                    // line1\r\nline2.
                                    string value = langString.Value.Replace("\n", "\r\n");
                                    BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, descriptionId, languageId, value, sManifestIdentifier, uidManifestItem);
                                }
                            }
                        }
                    }

                    if (imsMetadata.record.general.keywords != null
                        && BOThemeManifest.LomIds.TryGetValue("keyword", out var keywordId))
                    {
                        foreach (var keyword in imsMetadata.record.general.keywords)
                        {
                            // Keywords are trimmed before storing. A keyword without a langstring
                            // or a value is skipped.
                            if (keyword.langstring != null && keyword.langstring.Value != null)
                                BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, keywordId, BOThemeManifest.GetIMSLanguage(keyword.langstring.lang, DefaultLang), keyword.langstring.Value.Trim(), sManifestIdentifier, uidManifestItem);
                        }
                    }

                    if (imsMetadata.record.general.coverage != null
                        && BOThemeManifest.LomIds.TryGetValue("coverage", out var coverageId))
                    {
                        foreach (LomV1P1.coverageType coverageType in imsMetadata.record.general.coverage)
                        {
                            foreach (LomV1P1.langstringType langString in coverageType.langstring)
                            {
                                if (langString.Value != null)
                                    BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, coverageId, BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang), langString.Value, sManifestIdentifier, uidManifestItem);
                            }
                        }
                    }

                    if (imsMetadata.record.general.language != null
                        && BOThemeManifest.LomIds.TryGetValue("language", out var languageDatumId))
                    {
                        // Language codes are stored as given, each as its own node with language
                        // 0.
                        foreach (var languageStr in imsMetadata.record.general.language)
                            BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, languageDatumId, DefaultLang, languageStr, sManifestIdentifier, uidManifestItem);
                    }

                    if (imsMetadata.record.general.structure != null
                        && BOThemeManifest.LomIds.TryGetValue("structure", out var structureId))
                    {
                        foreach (var langString in imsMetadata.record.general.structure)
                        {
                            if (langString.Value != null)
                            {
                                var languageId = BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang);
                                BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, structureId, languageId, langString.Value, sManifestIdentifier, uidManifestItem);
                            }
                        }
                    }

                    if (imsMetadata.record.general.aggregationlevel != null)
                    {
                        var obj = imsMetadata.record.general.aggregationlevel;
                        // The aggregation level is stored as a single value under the general
                        // root.
                        if (BOThemeManifest.LomIds.TryGetValue("aggregationlevel", out var aggregationlevelId))
                            BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, aggregationlevelId, DefaultLang, obj, sManifestIdentifier, uidManifestItem);
                    }
                }

                // Educational standard

                if (imsMetadata.record.educational != null)
                {
                    Guid account;
                    // The educational root is created first; it parents difficulty, typical
                    // learning time and resource types.
                    if (BOThemeManifest.LomIds.TryGetValue("educational", out var educationalId))
                        account = BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, educationalId, DefaultLang, "educational-root", sManifestIdentifier, uidManifestItem);
                    else
                        return new OperationResult().AddError("Educational LOM not found!");

                    if (imsMetadata.record.educational.difficulty != null
                        && BOThemeManifest.LomIds.TryGetValue("difficulty", out var difficultyId))
                    {
                        string text = imsMetadata.record.educational.difficulty;
                        BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, difficultyId, DefaultLang, text, sManifestIdentifier, uidManifestItem);
                    }

                    if (imsMetadata.record.educational.typicallearningtime != null
                        && BOThemeManifest.LomIds.TryGetValue("typicallearningtime", out var typicallearningtimeId))
                    {
                        var typicallearningtimeType = imsMetadata.record.educational.typicallearningtime;
                        // Typical learning time is stored in the form GetDurationValue produces
                        // from the 1.1 durtime value.
                        BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, typicallearningtimeId, DefaultLang, BOThemeManifest.GetDurationValue(typicallearningtimeType.durtime), sManifestIdentifier, uidManifestItem);
                    }

                    if (imsMetadata.record.educational.learningresourcetype != null
                        && BOThemeManifest.LomIds.TryGetValue("learningresourcetype", out var learningresourcetypeId))
                    {
                        foreach (LomV1P1.learningresourcetypeType learningresourcetype in imsMetadata.record.educational.learningresourcetype)
                        {
                            foreach (LomV1P1.langstringType langString in learningresourcetype.langstring)
                            {
                                if (langString.Value != null)
                                {
                                    var languageId = BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang);
                                    string value = langString.Value;
                                    BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, learningresourcetypeId, languageId, value, sManifestIdentifier, uidManifestItem);
                                    // Each learning resource type value is also passed to
                                    // ConditionallyUpdateThemeStructure with the course and the
                                    // manifest identifier.
                                    BOThemeManifest.ConditionallyUpdateThemeStructure(uidNewCourseGuid, sManifestIdentifier, value);
                                }
                            }
                        }
                    }
                }

                // Lifecycle standard 
                if (imsMetadata.record.lifecycle != null)
                {
                    Guid account;
                    // The lifecycle root parents version, status and contributors.
                    if (BOThemeManifest.LomIds.TryGetValue("lifecycle", out var lifecycleId))
                        account = BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, lifecycleId, DefaultLang, "lifecycle-root", sManifestIdentifier, uidManifestItem);
                    else
                        return new OperationResult().AddError("Lifecycle LOM not found!");
                    if (imsMetadata.record.lifecycle.version != null
                        && BOThemeManifest.LomIds.TryGetValue("version", out var versionId))
                    {
                        foreach (var langString in imsMetadata.record.lifecycle.version)
                        {
                            if (langString.Value != null)
                            {
                                var languageId = BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang);
                                BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, versionId, languageId, langString.Value, sManifestIdentifier, uidManifestItem);
                            }
                        }
                    }

                    // Status langstrings go through FillLangMetaData under the lifecycle root.
                    if (imsMetadata.record.lifecycle.status != null)
                        FillLangMetaData("status", account, uidNewCourseGuid, sManifestIdentifier, uidManifestItem, imsMetadata.record.lifecycle.status, DefaultLang);

                    if (imsMetadata.record.lifecycle.contribute != null)
                    {
                        // TryGetValue sets the out variable to Guid.Empty when a name is unknown,
                        // so the Equals(Guid.Empty) checks below act as presence tests for each
                        // sub-datum.
                        BOThemeManifest.LomIds.TryGetValue("role", out var roleId);
                        BOThemeManifest.LomIds.TryGetValue("centity", out var centityId);
                        BOThemeManifest.LomIds.TryGetValue("vcard", out var vcardId);
                        BOThemeManifest.LomIds.TryGetValue("date", out var dateId);
                        BOThemeManifest.LomIds.TryGetValue("datetime", out var datetimeId);
                        BOThemeManifest.LomIds.TryGetValue("description", out var descriptionId);

                        // Without a contribute id, the whole contributor list is skipped.
                        if (BOThemeManifest.LomIds.TryGetValue("contribute", out var contributeId))
                        {
                            foreach (var contribute in imsMetadata.record.lifecycle.contribute)
                            {
                                // Each contributor gets its own node with an empty value, and that
                                // node parents its role, entity and date.
                                var importItemid = BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, contributeId, DefaultLang, "", sManifestIdentifier, uidManifestItem);

                                var role = contribute.role;
                                if (role != null && !roleId.Equals(Guid.Empty))
                                {
                                    BOThemeManifest.FillMetaDataStructure(importItemid, uidNewCourseGuid, roleId, BOThemeManifest.GetIMSLanguage(role.langstring.lang, DefaultLang), role.langstring.Value, sManifestIdentifier, uidManifestItem);
                                }

                                // Entity nodes need both the centity id and the vcard id. Each
                                // vcard, null included, becomes a child of one shared entity node.
                                if (!centityId.Equals(Guid.Empty) && contribute.centity != null && !vcardId.Equals(Guid.Empty))
                                {
                                    var imsCentity = BOThemeManifest.FillMetaDataStructure(importItemid, uidNewCourseGuid, centityId, DefaultLang, "", sManifestIdentifier, uidManifestItem);
                                    foreach (var centity in contribute.centity)
                                    {
                                        BOThemeManifest.FillMetaDataStructure(imsCentity, uidNewCourseGuid, vcardId, DefaultLang, centity.vcard, sManifestIdentifier, uidManifestItem);
                                    }
                                }

                                if (contribute.date != null && !dateId.Equals(Guid.Empty))
                                {
                                    var imsDate = BOThemeManifest.FillMetaDataStructure(importItemid, uidNewCourseGuid, dateId, DefaultLang, "", sManifestIdentifier, uidManifestItem);
                                    if (!datetimeId.Equals(Guid.Empty))
                                    {
                                        // The date is stored through the ToString of its datetime
                                        // value.
                                        BOThemeManifest.FillMetaDataStructure(imsDate, uidNewCourseGuid, datetimeId, DefaultLang, contribute.date.datetime.ToString(), sManifestIdentifier, uidManifestItem);
                                    }

                                    if (contribute.date.description != null && !descriptionId.Equals(Guid.Empty))
                                    {
                                        foreach (var langString in contribute.date.description.langstring)
                                        {
                                            BOThemeManifest.FillMetaDataStructure(imsDate, uidNewCourseGuid, descriptionId, BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang), langString.Value, sManifestIdentifier, uidManifestItem);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Metametadata standard
                if (imsMetadata.record.metametadata != null)
                {
                    // From here on, ids come from GetImsMetaDatumID, and a Guid.Empty result is
                    // read as an unknown name.
                    Guid lomDatumId;

                    var metametadataLomDatumId = BOThemeManifest.GetImsMetaDatumID("metametadata");
                    Guid account;
                    if (!metametadataLomDatumId.Equals(Guid.Empty))
                        account = BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, metametadataLomDatumId, DefaultLang, "metametadata-root", sManifestIdentifier, uidManifestItem);
                    else
                        return new OperationResult().AddError("Metametadata LOM not found!");
                    if (imsMetadata.record.metametadata.identifier != null)
                    {
                        var identifiertLomDatumId = BOThemeManifest.GetImsMetaDatumID("identifier");
                        if (!identifiertLomDatumId.Equals(Guid.Empty))
                        {
                            var identifier = imsMetadata.record.metametadata.identifier;
                            BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, identifiertLomDatumId, DefaultLang, identifier.ToString(), sManifestIdentifier, uidManifestItem);
                        }
                    }

                    if (imsMetadata.record.metametadata.catalogentry != null)
                    {
                        foreach (var catalogentry in imsMetadata.record.metametadata.catalogentry)
                        {
                            var metaDatumId = BOThemeManifest.GetImsMetaDatumID("catalog");

                            if (!metaDatumId.Equals(Guid.Empty))
                            {
                                // Catalog nodes here are parented to id, which is this call's
                                // general root, or Guid.Empty when the record had no general
                                // section.
                                var catalog = BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, metaDatumId, DefaultLang, catalogentry.catalogue, sManifestIdentifier, uidManifestItem);
                                foreach (var entry in catalogentry.entry)
                                {
                                    metaDatumId = BOThemeManifest.GetImsMetaDatumID("catalogentry");
                                    var languageId = (entry.lang != null ? BOThemeManifest.GetIMSLanguage(entry.lang, DefaultLang) : DefaultLang);
                                    if (entry.Value != null)
                                        BOThemeManifest.CreateCatalogEntry(BOThemeManifest.FillMetaDataStructure(catalog, uidNewCourseGuid, metaDatumId, languageId, entry.Value, sManifestIdentifier, uidManifestItem), catalogentry.catalogue, entry.Value);

                                }
                            }
                        }
                    }

                    if (imsMetadata.record.metametadata.contribute != null)
                    {
                        foreach (var contribute in imsMetadata.record.metametadata.contribute)
                        {
                            // The datum id variable is reused for each lookup, so every check
                            // tests the id fetched just before it.
                            lomDatumId = BOThemeManifest.GetImsMetaDatumID("contribute");
                            if (!lomDatumId.Equals(Guid.Empty))
                            {
                                var importItemid = BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, lomDatumId, DefaultLang, "", sManifestIdentifier, uidManifestItem);

                                lomDatumId = BOThemeManifest.GetImsMetaDatumID("role");
                                var role = contribute.role;
                                if (role != null && !lomDatumId.Equals(Guid.Empty))
                                {
                                    var languageId = BOThemeManifest.GetIMSLanguage(role.langstring.lang, DefaultLang);
                                    BOThemeManifest.FillMetaDataStructure(importItemid, uidNewCourseGuid, lomDatumId, languageId, role.langstring.Value, sManifestIdentifier, uidManifestItem);
                                }

                                lomDatumId = BOThemeManifest.GetImsMetaDatumID("centity");
                                if (!lomDatumId.Equals(Guid.Empty) && contribute.centity != null)
                                {
                                    var imsCentity = BOThemeManifest.FillMetaDataStructure(importItemid, uidNewCourseGuid, lomDatumId, DefaultLang, "", sManifestIdentifier, uidManifestItem);
                                    foreach (var centity in contribute.centity)
                                    {
                                        lomDatumId = BOThemeManifest.GetImsMetaDatumID("vcard");
                                        if (!lomDatumId.Equals(Guid.Empty))
                                        {
                                            BOThemeManifest.FillMetaDataStructure(imsCentity, uidNewCourseGuid, lomDatumId, DefaultLang, centity.vcard, sManifestIdentifier, uidManifestItem);
                                        }
                                    }
                                }

                                lomDatumId = BOThemeManifest.GetImsMetaDatumID("date");
                                if (!lomDatumId.Equals(Guid.Empty) && contribute.date != null)
                                {
                                    var imsDate = BOThemeManifest.FillMetaDataStructure(importItemid, uidNewCourseGuid, lomDatumId, DefaultLang, "", sManifestIdentifier, uidManifestItem);
                                    lomDatumId = BOThemeManifest.GetImsMetaDatumID("datetime");
                                    if (!lomDatumId.Equals(Guid.Empty))
                                    {
                                        BOThemeManifest.FillMetaDataStructure(imsDate, uidNewCourseGuid, lomDatumId, DefaultLang, contribute.date.datetime.ToString(), sManifestIdentifier, uidManifestItem);
                                    }

                                    lomDatumId = BOThemeManifest.GetImsMetaDatumID("description");
                                    if (!lomDatumId.Equals(Guid.Empty) && contribute.date.description != null)
                                    {
                                        foreach (var langString in contribute.date.description.langstring)
                                        {
                                            var languageId = BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang);
                                            BOThemeManifest.FillMetaDataStructure(imsDate, uidNewCourseGuid, lomDatumId, languageId, langString.Value, sManifestIdentifier, uidManifestItem);
                                        }
                                    }
                                }
                            }
                        }
                    }

                        // Each metadata scheme becomes its own node under the metametadata root.
                        if (imsMetadata.record.metametadata.metadatascheme != null)
                        {
                            lomDatumId = BOThemeManifest.GetImsMetaDatumID("metadatascheme");
                            if (!lomDatumId.Equals(Guid.Empty))
                            {
                                foreach (var metadatascheme in imsMetadata.record.metametadata.metadatascheme)
                                {
                                    BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, lomDatumId, DefaultLang, metadatascheme, sManifestIdentifier, uidManifestItem);
                                }
                            }
                        }

                        if (imsMetadata.record.metametadata.language != null)
                        {
                            lomDatumId = BOThemeManifest.GetImsMetaDatumID("language");
                            if (!lomDatumId.Equals(Guid.Empty))
                            {
                                // A single language value is stored for metametadata.
                                BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, lomDatumId, DefaultLang, imsMetadata.record.metametadata.language, sManifestIdentifier, uidManifestItem);
                            }
                        }
                }

                // Rights standard
                if (imsMetadata.record.rights != null)
                {
                    Guid lomDatumId;
                    // The rights root parents only description langstrings that have a value.
                    lomDatumId = BOThemeManifest.GetImsMetaDatumID("rights");
                    Guid account;
                    if (!lomDatumId.Equals(Guid.Empty))
                        account = BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, lomDatumId, DefaultLang, "rights-root", sManifestIdentifier, uidManifestItem);
                    else
                        return new OperationResult().AddError("rights LOM not found!");
                    if (imsMetadata.record.rights.description != null)
                    {
                        lomDatumId = BOThemeManifest.GetImsMetaDatumID("description");
                        if (!lomDatumId.Equals(Guid.Empty))
                        {
                            foreach (var langString in imsMetadata.record.rights.description.langstring)
                            {
                                if (langString.Value != null)
                                {
                                    var languageId = BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang);
                                    BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, lomDatumId, languageId, langString.Value, sManifestIdentifier, uidManifestItem);
                                }
                            }
                        }
                    }
                }
            }
            // Also reached when the record is null, so metadata without a record still succeeds
            // with nothing stored.
            return new OperationResult().Success();
        }

        /// <summary>
        /// Creates the structure node for one item under uidParentID, then recurses into child
        /// items. Each child's SCORM data and metadata are imported after its own subtree is built.
        /// sHref is the resolved resource link for this item; the parameters and tracking status
        /// are worked out here before the node is written.
        /// </summary>
        private void AddImsItem1p1p2(itemType imsItem, Dictionary<String, resourceType> resourceLookup, Guid uidParentID, string sHref, Hashtable htImsResources, Guid uidCourseGuid, string sManifestPath)
        {
            resourceType resource = null;
            // An empty identifierref finds nothing, so resource stays null and the asset test
            // below does not apply.
            if (resourceLookup.ContainsKey(imsItem.identifierref))
            {
                resource = resourceLookup[imsItem.identifierref];
            }

            // set the default attribute
            bool itemIsVisible = true;
            if (imsItem.isvisible != null && !imsItem.isvisible)
            {
                itemIsVisible = false;
            }

            // check if item title is present
            if (imsItem.title == null)
            {
                // A missing title is replaced in the item itself. For example, identifier ITEM1
                // gives the title title not supplied. Identifier: ITEM1.
                imsItem.title = "title not supplied. Identifier: " + imsItem.identifier;
            }

            // build href with parameters
            if (imsItem.parameters != null && !imsItem.parameters.Trim().Equals(String.Empty))
            {
                // Parameters are trimmed and appended with ? when the href has none yet, otherwise
                // with &. For example, page.html plus a=1 gives page.html?a=1, and page.html?x=2
                // plus a=1 gives page.html?x=2&a=1.
                if (sHref.IndexOf("?", StringComparison.InvariantCulture) < 0)
                {
                    sHref = sHref + "?" + imsItem.parameters.Trim();
                }
                else
                {
                    sHref = sHref + "&" + imsItem.parameters.Trim();
                }
            }

            // parse out tracking attribute in, if present
            // format is trackable="" in itemType node
            int iTrackingStatus = 1;
            // Tracking is on (1) unless one of the three trackable attributes reads false in any
            // letter case, or the referenced resource's scormtype is asset ignoring case; then it
            // is 0. For example, trackable=FALSE and scormtype=Asset each turn tracking off.
            if ((imsItem.trackable_v1 != null && imsItem.trackable_v1.ToLower() == "false")
                || (imsItem.trackable_v2 != null && imsItem.trackable_v2.ToLower() == "false")
                || (imsItem.trackable_WELRODOR_IDD != null && imsItem.trackable_WELRODOR_IDD.ToLower() == "false")
                || (resource != null && resource.scormtype != null && resource.scormtype.Equals("asset", StringComparison.InvariantCultureIgnoreCase)))
            {
                iTrackingStatus = 0;
            }

            // The returned node id becomes the parent of the child items.
            Guid uidNewCourseID = BOThemeManifest.FillCourseStructure(uidParentID, imsItem.title, imsItem.identifier, itemIsVisible, sHref, iTrackingStatus, uidCourseGuid);

            // Check for and parse any child nodes
            if (imsItem.item != null)
            {
                foreach (itemType child in imsItem.item)
                {
                    // Same defaults as for top-level items in SaveMetaData.
                    if (child.identifierref == null)
                        child.identifierref = "";
                    if (! child.isvisibleSpecified)
                        child.isvisible = true;
                    // Depth-first: the child's own subtree is built before its SCORM data and
                    // metadata are written.
                    AddImsItem1p1p2(child, resourceLookup, uidNewCourseID, BOThemeManifest.GetImsResource(htImsResources, child.identifierref), htImsResources, uidCourseGuid, sManifestPath);
                    ImportScormItemData(child, child.identifier, uidCourseGuid, BOThemeManifest.ManifestTags["item"]);
                    if (child.metadata != null)
                    {
                        // External metadata errors propagate out of the recursion to
                        // SaveMetaData's caller.
                        if (child.metadata.location != null)
                        {
                            // non-renderable asset
                            child.metadata = GetExternalMetaFileData(child.metadata, sManifestPath);
                        }
                        if (child.metadata.record != null)
                        {
                            // Child metadata uses the item tag, like top-level items.
                            ImportMetadata1p1(child.metadata, child.identifier, uidCourseGuid, BOThemeManifest.ManifestTags["item"]);
                        }
                        else if (child.metadata.lom != null)
                        {
                            ImportMetadata1p2p1(child.metadata, child.identifier, uidCourseGuid, BOThemeManifest.ManifestTags["item"]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores SCORM item attributes as top-level metadata nodes keyed by the item identifier,
        /// each with language 0, and skips any attribute whose datum name has no id. The mastery
        /// score additionally updates the item's structure node.
        /// </summary>
        private void ImportScormItemData(itemType imsScormItem, string sManifestIdentifier, Guid uidNewCourseGuid, Guid uidManifestItem)
        {
            if (imsScormItem.prerequisites != null)
            {
                // root stays Guid.Empty when prerequisites has no id, and a type node is then
                // stored without a prerequisites parent.
                var root = Guid.Empty;
                Guid itemID = BOThemeManifest.GetImsMetaDatumID("prerequisites");

                if (!itemID.Equals(Guid.Empty))
                {
                    root = BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, itemID, 0, imsScormItem.prerequisites.Value, sManifestIdentifier, uidManifestItem);
                }

                if (imsScormItem.prerequisites.type != null)
                {
                    itemID = BOThemeManifest.GetImsMetaDatumID("scormitemtype");
                    if (!itemID.Equals(Guid.Empty))
                    {
                        BOThemeManifest.FillMetaDataStructure(root, uidNewCourseGuid, itemID, 0, imsScormItem.prerequisites.type, sManifestIdentifier, uidManifestItem);
                    }
                }
            }

            // maxtimeallowed, timelimitaction and datafromlms are stored as their raw attribute
            // text.
            if (imsScormItem.maxtimeallowed != null)
            {
                var itemID = BOThemeManifest.GetImsMetaDatumID("maxtimeallowed");

                if (!itemID.Equals(Guid.Empty))
                {
                    BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, itemID, 0, imsScormItem.maxtimeallowed, sManifestIdentifier, uidManifestItem);
                }
            }

            if (imsScormItem.timelimitaction != null)
            {
                var itemID = BOThemeManifest.GetImsMetaDatumID("timelimitaction");

                if (!itemID.Equals(Guid.Empty))
                {
                    BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, itemID, 0, imsScormItem.timelimitaction, sManifestIdentifier, uidManifestItem);
                }
            }

            if (imsScormItem.datafromlms != null)
            {
                var itemID = BOThemeManifest.GetImsMetaDatumID("datafromlms");

                if (!itemID.Equals(Guid.Empty))
                {
                    BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, itemID, 0, imsScormItem.datafromlms, sManifestIdentifier, uidManifestItem);
                }
            }

            if (imsScormItem.masteryscore != null)
            {
                var itemID = BOThemeManifest.GetImsMetaDatumID("masteryscore");

                if (!itemID.Equals(Guid.Empty))
                {

                    int i_mastery_score;
                    // A non-integer score falls back to 100. For example, 80 stays 80, but 80.5 or
                    // empty text become 100. The same number goes to the metadata and to
                    // UpdateCourseStructure.
                    if (! int.TryParse(imsScormItem.masteryscore, out i_mastery_score))
                       i_mastery_score = 100;

                    BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, itemID, 0, i_mastery_score.ToString(), sManifestIdentifier, uidManifestItem);
                    BOThemeManifest.UpdateCourseStructure(uidNewCourseGuid, sManifestIdentifier, i_mastery_score);
                }
            }
        }

        /// <summary>
        /// Stores a LOM 1.2 lom element in the same tree layout as ImportMetadata1p1, but every
        /// datum id comes from GetImsMetaDatumID, with Guid.Empty read as unknown. Values in 1.2
        /// are wrapped in value and langstring elements, so each level is null-checked and a
        /// missing level skips the field instead of failing the import.
        /// </summary>
        private OperationResult ImportMetadata1p2p1(metadataType imsMetadata, string sManifestIdentifier, Guid uidNewCourseGuid, Guid uidManifestItem)
        {
        	// Holds the general root once a general section exists. The metametadata catalog nodes
        	// further down also use it as their parent.
        	Guid id = Guid.Empty;
            if (imsMetadata.lom != null)
            {
                // This default language id is passed wherever the 1.1 import passes 0.
                const int DefaultLang = 1031;

                // General standard
                    // Identifier --- General/Identifier
                    if (imsMetadata.lom.general != null)
                    {   // version 1.1.2
                        // A missing general id ends the import with an error before any general
                        // field is stored.
                        var itemID = BOThemeManifest.GetImsMetaDatumID("general");
                        if (!itemID.Equals(Guid.Empty))
                            id = BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, itemID, DefaultLang, "general-root", sManifestIdentifier, uidManifestItem);
                        else
                            return new OperationResult().AddError("General LOM not found!");

                        if (imsMetadata.lom.general.catalogentry != null)
                        {
                            foreach (LomV1P2.catalogentryType catalogentry in imsMetadata.lom.general.catalogentry)
                            {
                                // A catalog entry without a catalog name is skipped here, where
                                // the 1.1 import returns an error.
                                if (catalogentry.catalog != null)
                                {
                                    itemID = BOThemeManifest.GetImsMetaDatumID("catalog");

                                    if (!itemID.Equals(Guid.Empty))
                                    {
                                        var catalog =
                                            BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, itemID,
                                                                                  DefaultLang, catalogentry.catalog,
                                                                                  sManifestIdentifier, uidManifestItem);
                                        foreach (LomV1P2.langstringType entry in catalogentry.entry)
                                        {
                                            if (entry.Value != null)
                                            {
                                                itemID =
                                                    BOThemeManifest.GetImsMetaDatumID("catalogentry");
                                                var languageId =
                                                    BOThemeManifest.GetIMSLanguage(entry.lang, DefaultLang);
                                                BOThemeManifest.CreateCatalogEntry(
                                                    BOThemeManifest.FillMetaDataStructure(catalog,
                                                                                          uidNewCourseGuid,
                                                                                          itemID, languageId,
                                                                                          entry.Value,
                                                                                          sManifestIdentifier,
                                                                                          uidManifestItem),
                                                    catalogentry.catalog, entry.Value);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (imsMetadata.lom.general.identifier != null)
                        {
                            itemID = BOThemeManifest.GetImsMetaDatumID("identifier");

                            if (!itemID.Equals(Guid.Empty))
                            {
                                // The 1.2 identifier is already a string and is stored as it is.
                                BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, itemID,
                                                                      DefaultLang,
                                                                      imsMetadata.lom.general.identifier,
                                                                      sManifestIdentifier, uidManifestItem);
                            }
                        }

                        if (imsMetadata.lom.general.title != null)
                        // Title --- General/Title
                        {
                            // Each title langstring that has a value is stored with its own
                            // language.
                            foreach (LomV1P2.langstringType title in imsMetadata.lom.general.title)
                            {
                                if (title.Value != null)
                                {
                                    itemID = BOThemeManifest.GetImsMetaDatumID("title");

                                    if (!itemID.Equals(Guid.Empty))
                                    {
                                        var languageId = BOThemeManifest.GetIMSLanguage(title.lang, DefaultLang);
                                        BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, itemID,
                                                                              languageId, title.Value, sManifestIdentifier, uidManifestItem);
                                    }
                                }
                            }
                        }

                        if (imsMetadata.lom.general.description != null)
                        {
                            itemID = BOThemeManifest.GetImsMetaDatumID("description");

                            if (!itemID.Equals(Guid.Empty))
                            {
                                foreach (LomV1P2.descriptionType description in imsMetadata.lom.general.description)
                                {
                                    if (description.langstring != null)
                                    {
                                        foreach (LomV1P2.langstringType langString in description.langstring)
                                        {
                                            if (langString.Value != null)
                                            {
                                                var languageId = BOThemeManifest.GetIMSLanguage(langString.lang,
                                                                                DefaultLang);
                                                // Same CRLF conversion as in the 1.1 import.
                                                string value = langString.Value.Replace("\n", "\r\n");
                                                BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, itemID,
                                                                                  languageId,
                                                                                  value,
                                                                                  sManifestIdentifier, uidManifestItem);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (imsMetadata.lom.general.keyword != null)
                        {
                            itemID = BOThemeManifest.GetImsMetaDatumID("keyword");

                            if (!itemID.Equals(Guid.Empty))
                            {
                                foreach (LomV1P2.keywordType keyword in imsMetadata.lom.general.keyword)
                                {
                                    if (keyword.langstring != null)
                                    {
                                        foreach (LomV1P2.langstringType langString in keyword.langstring)
                                        {
                                            if (langString.Value != null)
                                            {
                                                var languageId = BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang);
                                                BOThemeManifest.FillMetaDataStructure(id,
                                                                                      uidNewCourseGuid, itemID,
                                                                                      languageId,
                                                                                      langString.Value.Trim(),
                                                                                      sManifestIdentifier,
                                                                                      uidManifestItem);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (imsMetadata.lom.general.coverage != null)
                        {
                            foreach (LomV1P2.coverageType coverageType in imsMetadata.lom.general.coverage)
                            {
                                if (coverageType.langstring != null)
                                {
                                    foreach (LomV1P2.langstringType langString in coverageType.langstring)
                                    {
                                        if (langString.Value != null)
                                        {
                                            itemID = BOThemeManifest.GetImsMetaDatumID("coverage");

                                            if (!itemID.Equals(Guid.Empty))
                                            {
                                                var languageId = BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang);
                                                BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, itemID, languageId, langString.Value, sManifestIdentifier, uidManifestItem);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (imsMetadata.lom.general.language != null)
                        {
                            foreach (string language in imsMetadata.lom.general.language)
                            {
                                itemID = BOThemeManifest.GetImsMetaDatumID("language");

                                if (!itemID.Equals(Guid.Empty))
                                {
                                    BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, itemID,
                                                                      DefaultLang, language, sManifestIdentifier,
                                                                      uidManifestItem);
                                }
                            }
                        }

                        if (imsMetadata.lom.general.structure != null)
                        {
                            // Structure and aggregation level are single vocabulary values; only
                            // the langstring inside value is stored.
                            var structure = imsMetadata.lom.general.structure;
                            if (structure.value != null)
                            {
                                if (structure.value.langstring != null)
                                {
                                    itemID = BOThemeManifest.GetImsMetaDatumID("structure");

                                    if (!itemID.Equals(Guid.Empty))
                                    {
                                        var langString = structure.value.langstring;
                                        if (langString.Value != null)
                                        {
                                            var languageId = BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang);
                                            BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, itemID, languageId, langString.Value, sManifestIdentifier, uidManifestItem);
                                        }
                                    }
                                }
                            }
                        }

                        if (imsMetadata.lom.general.aggregationlevel != null)
                        {
                        	var obj = imsMetadata.lom.general.aggregationlevel;
                            if (obj.value != null)
                            {
                                if (obj.value.langstring != null)
                                {
                                    if (obj.value.langstring.Value != null)
                                    {
                                        itemID = BOThemeManifest.GetImsMetaDatumID("aggregationlevel");

                                        if (!itemID.Equals(Guid.Empty))
                                        {
                                            BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, itemID, DefaultLang, obj.value.langstring.Value, sManifestIdentifier, uidManifestItem);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Educational standard

                    if (imsMetadata.lom.educational != null)
                    {
                        // The educational root is created before any educational field so it can
                        // parent them.
                        var itemID = BOThemeManifest.GetImsMetaDatumID("educational");
                        Guid account;
                        if (!itemID.Equals(Guid.Empty))
                            account = BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, itemID, DefaultLang, "educational-root", sManifestIdentifier, uidManifestItem);
                        else
                            return new OperationResult().AddError("Educational LOM not found!");

                        // Each intended end-user role is stored with the default language, without
                        // reading its lang attribute.
                        if (imsMetadata.lom.educational.intendedenduserrole != null)
                        {
                            itemID = BOThemeManifest.GetImsMetaDatumID("intendedenduserrole");

                            if (!itemID.Equals(Guid.Empty))
                            {
                                foreach (LomV1P2.intendedenduserroleType intendedEndUserRole in imsMetadata.lom.educational.intendedenduserrole)
                                {
                                    if (intendedEndUserRole.value != null && intendedEndUserRole.value.langstring != null && intendedEndUserRole.value.langstring.Value != null)
                                        BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, itemID, DefaultLang, intendedEndUserRole.value.langstring.Value , sManifestIdentifier, uidManifestItem);
                                }
                            }
                        }

                        // Difficulty needs the whole value and langstring chain; any missing link
                        // skips it.
                        if (imsMetadata.lom.educational.difficulty != null
                            && imsMetadata.lom.educational.difficulty.value != null
                            && imsMetadata.lom.educational.difficulty.value.langstring != null
                            && imsMetadata.lom.educational.difficulty.value.langstring.Value != null)
                        {
                            var difficulty = imsMetadata.lom.educational.difficulty;
                            string value = difficulty.value.langstring.Value;

                            itemID = BOThemeManifest.GetImsMetaDatumID("difficulty");
                            if (!itemID.Equals(Guid.Empty))
                            {
                                BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, itemID, DefaultLang, value, sManifestIdentifier, uidManifestItem);
                            }
                        }

                        if (imsMetadata.lom.educational.learningresourcetype != null)
                        {
                            itemID = BOThemeManifest.GetImsMetaDatumID("learningresourcetype");
                            if (!itemID.Equals(Guid.Empty))
                            {
                                foreach (LomV1P2.learningresourcetypeType learningresourcetype in imsMetadata.lom.educational.learningresourcetype)
                                {
                                    if (learningresourcetype.value != null && learningresourcetype.value.langstring != null && learningresourcetype.value.langstring.Value != null)
                                    {
                                        string value = learningresourcetype.value.langstring.Value;
                                        BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, itemID, DefaultLang, value, sManifestIdentifier, uidManifestItem);
                                        // Same structure-update call as in the 1.1 import.
                                        BOThemeManifest.ConditionallyUpdateThemeStructure(uidNewCourseGuid, sManifestIdentifier, value);
                                    }
                                }
                            }
                        }

                        if (imsMetadata.lom.educational.typicallearningtime != null)
                        {
                            // root stays Guid.Empty if typicallearningtime has no id, and the
                            // datetime and description children are then stored without that
                            // parent.
                            Guid root = Guid.Empty;
                            var typicallearningtimeType = imsMetadata.lom.educational.typicallearningtime;
                            var typicalDurationId = BOThemeManifest.GetImsMetaDatumID("typicallearningtime");
                            if (!typicalDurationId.Equals(Guid.Empty))
                            {
                                // The duration is stored twice, as the typicallearningtime node
                                // value and as its datetime child. The first call is made even
                                // when datetime is null.
                                root = BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, typicalDurationId, DefaultLang, BOThemeManifest.GetDurationValue(typicallearningtimeType.datetime), sManifestIdentifier, uidManifestItem);
                            }

                            if (typicallearningtimeType.datetime != null)
                            {
                                var datumId = BOThemeManifest.GetImsMetaDatumID("datetime");
                                if (!datumId.Equals(Guid.Empty))
                                    BOThemeManifest.FillMetaDataStructure(root, uidNewCourseGuid, datumId, DefaultLang, BOThemeManifest.GetDurationValue(typicallearningtimeType.datetime), sManifestIdentifier, uidManifestItem);
                            }

                            if (typicallearningtimeType.description != null)
                            {
                                var datumId = BOThemeManifest.GetImsMetaDatumID("description");
                                if (!datumId.Equals(Guid.Empty))
                                {
                                    foreach (LomV1P2.langstringType langString in typicallearningtimeType.description)
                                    {
                                        if (langString.Value != null)
                                        {
                                            var languageId = BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang);
                                            BOThemeManifest.FillMetaDataStructure(root, uidNewCourseGuid, datumId, languageId, langString.Value, sManifestIdentifier, uidManifestItem);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Lifecycle standard

                    if (imsMetadata.lom.lifecycle != null)
                    {
                        Guid account;
                        // The lifecycle root parents version, status and contributors; a missing
                        // id ends the import with an error.
                        var metaDatumId = BOThemeManifest.GetImsMetaDatumID("lifecycle");
                        if (!metaDatumId.Equals(Guid.Empty))
                            account = BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, metaDatumId,
                                                                              DefaultLang,
                                                                              "lifecycle-root",
                                                                              sManifestIdentifier, uidManifestItem);
                        else
                            return new OperationResult().AddError("Lifecycle LOM not found!");

                        if (imsMetadata.lom.lifecycle.version != null)
                        {
                            foreach (LomV1P2.langstringType langString in imsMetadata.lom.lifecycle.version)
                            {
                                if (langString.Value != null)
                                {
                                    metaDatumId = BOThemeManifest.GetImsMetaDatumID("version");

                                    if (!metaDatumId.Equals(Guid.Empty))
                                    {
                                        var languageId = BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang);
                                        BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, metaDatumId, languageId, langString.Value, sManifestIdentifier, uidManifestItem);
                                    }
                                }
                            }
                        }

                        if (imsMetadata.lom.lifecycle.status != null)
                        {
                            var status = imsMetadata.lom.lifecycle.status;
                            metaDatumId = BOThemeManifest.GetImsMetaDatumID("status");

                            if (!metaDatumId.Equals(Guid.Empty)
                                && status.value != null
                                && status.value.langstring != null
                                && status.value.langstring.Value != null)
                            {
                                var languageId = BOThemeManifest.GetIMSLanguage(status.value.langstring.lang, DefaultLang);
                                BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, metaDatumId, languageId,
                                                                      status.value.langstring.Value, sManifestIdentifier,
                                                                      uidManifestItem);
                            }
                        }

                        if (imsMetadata.lom.lifecycle.contribute != null)
                        {
                            foreach (LomV1P2.contributeType contribute in imsMetadata.lom.lifecycle.contribute)
                            {
                                metaDatumId = BOThemeManifest.GetImsMetaDatumID("contribute");
                                // A contributor without a role is skipped entirely here, including
                                // its entities and date.
                                if (!metaDatumId.Equals(Guid.Empty) && contribute.role != null)
                                {
                                    var importItemid = BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, metaDatumId, DefaultLang, "", sManifestIdentifier, uidManifestItem);

                                    var role = contribute.role;
                                    metaDatumId = BOThemeManifest.GetImsMetaDatumID("role");
                                    if (!metaDatumId.Equals(Guid.Empty) && role.value != null && role.value.langstring != null)
                                    {
                                        var languageId = BOThemeManifest.GetIMSLanguage(role.value.langstring.lang, DefaultLang);
                                        if (role.value.langstring.Value != null)
                                        {
                                            BOThemeManifest.FillMetaDataStructure(importItemid, uidNewCourseGuid,
                                                                                  metaDatumId, languageId,
                                                                                  role.value.langstring.Value,
                                                                                  sManifestIdentifier, uidManifestItem);
                                        }
                                    }

                                    metaDatumId = BOThemeManifest.GetImsMetaDatumID("centity");
                                    if (!metaDatumId.Equals(Guid.Empty) && contribute.centity != null)
                                    {
                                        var importCentity = BOThemeManifest.FillMetaDataStructure(importItemid, uidNewCourseGuid, metaDatumId, DefaultLang, "", sManifestIdentifier, uidManifestItem);
                                        foreach (LomV1P2.centityType centity in contribute.centity)
                                        {
                                            metaDatumId = BOThemeManifest.GetImsMetaDatumID("vcard");
                                            if (!metaDatumId.Equals(Guid.Empty) && centity.vcard != null)
                                            {
                                                BOThemeManifest.FillMetaDataStructure(importCentity, uidNewCourseGuid, metaDatumId, DefaultLang, centity.vcard, sManifestIdentifier, uidManifestItem);
                                            }
                                        }
                                    }

                                    metaDatumId = BOThemeManifest.GetImsMetaDatumID("date");
                                    if (!metaDatumId.Equals(Guid.Empty) && contribute.date != null)
                                    {
                                        var importDate = BOThemeManifest.FillMetaDataStructure(importItemid, uidNewCourseGuid, metaDatumId, DefaultLang, "", sManifestIdentifier, uidManifestItem);
                                        metaDatumId = BOThemeManifest.GetImsMetaDatumID("datetime");
                                        // The 1.2 datetime is already text and is stored
                                        // unchanged.
                                        if (!metaDatumId.Equals(Guid.Empty) && contribute.date.datetime != null)
                                        {
                                            BOThemeManifest.FillMetaDataStructure(importDate, uidNewCourseGuid, metaDatumId, DefaultLang, contribute.date.datetime, sManifestIdentifier, uidManifestItem);
                                        }

                                        metaDatumId = BOThemeManifest.GetImsMetaDatumID("description");
                                        if (!metaDatumId.Equals(Guid.Empty) && contribute.date.description != null)
                                        {
                                            foreach (LomV1P2.langstringType langString in contribute.date.description)
                                            {
                                                var languageId = BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang);


                                                if (langString.Value != null)
                                                {
                                                    BOThemeManifest.FillMetaDataStructure(importDate, uidNewCourseGuid, metaDatumId, languageId, langString.Value, sManifestIdentifier, uidManifestItem);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Metametadata standard
                    if (imsMetadata.lom.metametadata != null)
                    {
                        // The metametadata root must exist; otherwise the import returns an error.
                        var metaDatumId = BOThemeManifest.GetImsMetaDatumID("metametadata");
                        Guid account;
                        if (!metaDatumId.Equals(Guid.Empty))
                            account = BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, metaDatumId,
                                                                              DefaultLang,
                                                                              "metametadata-root",
                                                                              sManifestIdentifier, uidManifestItem);
                        else
                            return new OperationResult().AddError("Metametadata LOM not found!");

                        if (imsMetadata.lom.metametadata.identifier != null)
                        {
                            metaDatumId = BOThemeManifest.GetImsMetaDatumID("identifier");
                            if (!metaDatumId.Equals(Guid.Empty))
                            {
                                BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, metaDatumId,
                                                                      DefaultLang,
                                                                      imsMetadata.lom.metametadata.identifier,
                                                                      sManifestIdentifier,
                                                                      uidManifestItem);
                            }
                        }

                        if (imsMetadata.lom.metametadata.catalogentry != null)
                        {
                            foreach (LomV1P2.catalogentryType catalogentry in imsMetadata.lom.metametadata.catalogentry)
                            {
                                metaDatumId = BOThemeManifest.GetImsMetaDatumID("catalog");

                                if (!metaDatumId.Equals(Guid.Empty))
                                {
                                    // As in the 1.1 import, catalog nodes are parented to id, the
                                    // general root of this call, or Guid.Empty without a general
                                    // section.
                                    var catalog =
                                        BOThemeManifest.FillMetaDataStructure(id, uidNewCourseGuid, metaDatumId,
                                                                              DefaultLang, catalogentry.catalog,
                                                                              sManifestIdentifier,
                                                                              uidManifestItem);
                                    foreach (LomV1P2.langstringType entry in catalogentry.entry)
                                    {
                                        if (entry.Value != null)
                                        {
                                            metaDatumId = BOThemeManifest.GetImsMetaDatumID("catalogentry");

                                            var languageId = BOThemeManifest.GetIMSLanguage(entry.lang, DefaultLang);
                                            BOThemeManifest.CreateCatalogEntry(
                                                BOThemeManifest.FillMetaDataStructure(catalog, uidNewCourseGuid,
                                                                                      metaDatumId, languageId,
                                                                                      entry.Value,
                                                                                      sManifestIdentifier,
                                                                                      uidManifestItem),
                                                catalogentry.catalog, entry.Value);

                                        }
                                    }
                                }
                            }
                        }

                        if (imsMetadata.lom.metametadata.contribute != null)
                        {
                            foreach (LomV1P2.contributeType contribute in imsMetadata.lom.metametadata.contribute)
                            {
                                metaDatumId = BOThemeManifest.GetImsMetaDatumID("contribute");
                                if (!metaDatumId.Equals(Guid.Empty))
                                {
                                    // In metametadata every contributor gets a node, with or
                                    // without a role.
                                    var importItemid = BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, metaDatumId, DefaultLang, "", sManifestIdentifier, uidManifestItem);
                                    if (contribute.role != null)
                                    {
                                        var role = contribute.role;
                                        if (role.value != null && contribute.role.value.langstring != null && role.value.langstring.Value != null)
                                        {
                                            metaDatumId = BOThemeManifest.GetImsMetaDatumID("role");
                                            if (!metaDatumId.Equals(Guid.Empty))
                                            {
                                                var languageId = BOThemeManifest.GetIMSLanguage(role.value.langstring.lang, DefaultLang);
                                                BOThemeManifest.FillMetaDataStructure(importItemid, uidNewCourseGuid,
                                                                                      metaDatumId, languageId,
                                                                                      role.value.langstring.Value,
                                                                                      sManifestIdentifier,
                                                                                      uidManifestItem);
                                            }
                                        }
                                    }

                                    if (contribute.centity != null)
                                    {
                                        metaDatumId = BOThemeManifest.GetImsMetaDatumID("centity");
                                        if (!metaDatumId.Equals(Guid.Empty))
                                        {
                                            var importCentity = BOThemeManifest.FillMetaDataStructure(importItemid, uidNewCourseGuid, metaDatumId, DefaultLang, "", sManifestIdentifier, uidManifestItem);
                                            foreach (LomV1P2.centityType centity in contribute.centity)
                                            {
                                                if (centity.vcard != null)
                                                {
                                                    metaDatumId = BOThemeManifest.GetImsMetaDatumID("vcard");
                                                    if (!metaDatumId.Equals(Guid.Empty))
                                                    {
                                                        BOThemeManifest.FillMetaDataStructure(importCentity, uidNewCourseGuid, metaDatumId, DefaultLang, centity.vcard, sManifestIdentifier, uidManifestItem);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (contribute.date != null)
                                    {
                                        metaDatumId = BOThemeManifest.GetImsMetaDatumID("date");
                                        if (!metaDatumId.Equals(Guid.Empty))
                                        {
                                            var importDate = BOThemeManifest.FillMetaDataStructure(importItemid,
                                                                                                   uidNewCourseGuid,
                                                                                                   metaDatumId,
                                                                                                   DefaultLang, "",
                                                                                                   sManifestIdentifier,
                                                                                                   uidManifestItem);
                                            if (contribute.date.datetime != null)
                                            {
                                                metaDatumId = BOThemeManifest.GetImsMetaDatumID("datetime");
                                                if (!metaDatumId.Equals(Guid.Empty))
                                                {
                                                    BOThemeManifest.FillMetaDataStructure(importDate,
                                                                                          uidNewCourseGuid,
                                                                                          metaDatumId, DefaultLang,
                                                                                          contribute.date.datetime,
                                                                                          sManifestIdentifier,
                                                                                          uidManifestItem);
                                                }

                                                if (contribute.date.description != null)
                                                {
                                                    metaDatumId = BOThemeManifest.GetImsMetaDatumID("description");
                                                    if (!metaDatumId.Equals(Guid.Empty))
                                                    {
                                                        foreach (LomV1P2.langstringType langString in contribute.date.description)
                                                        {
                                                            if (langString.Value != null)
                                                            {
                                                                var languageId = BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang);
                                                                BOThemeManifest.FillMetaDataStructure(importDate, uidNewCourseGuid,
                                                                                                      metaDatumId, languageId,
                                                                                                      langString.Value,
                                                                                                      sManifestIdentifier,
                                                                                                      uidManifestItem);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (imsMetadata.lom.metametadata.metadatascheme != null)
                        {
                            metaDatumId = BOThemeManifest.GetImsMetaDatumID("metadatascheme");

                            if (!metaDatumId.Equals(Guid.Empty))
                            {
                                // Each metadata scheme string becomes its own node under the
                                // metametadata root.
                                foreach (string metadatascheme in imsMetadata.lom.metametadata.metadatascheme)
                                {
                                    BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, metaDatumId,
                                                                          DefaultLang, metadatascheme, sManifestIdentifier,
                                                                          uidManifestItem);
                                }
                            }
                        }

                        if (imsMetadata.lom.metametadata.language != null)
                        {
                            metaDatumId = BOThemeManifest.GetImsMetaDatumID("language");

                            if (!metaDatumId.Equals(Guid.Empty))
                            {
                                BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, metaDatumId,
                                                                      DefaultLang,
                                                                      imsMetadata.lom.metametadata.language,
                                                                      sManifestIdentifier,
                                                                      uidManifestItem);
                            }
                        }

                    }

                    // Rights standard

                if (imsMetadata.lom.rights != null)
                {
                    // The rights root parents description langstrings that have a value.
                    var itemID = BOThemeManifest.GetImsMetaDatumID("rights");
                    Guid account;
                    if (!itemID.Equals(Guid.Empty))
                        account = BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, itemID, DefaultLang, "rights-root", sManifestIdentifier, uidManifestItem);
                    else
                        return new OperationResult().AddError("Rights LOM not found!");

                    if (imsMetadata.lom.rights.description != null)
                    {
                        itemID = BOThemeManifest.GetImsMetaDatumID("description");

                        if (!itemID.Equals(Guid.Empty))
                        {

                            foreach (LomV1P2.langstringType langString in imsMetadata.lom.rights.description)
                            {
                                if (langString.Value != null)
                                {
                                    var languageId = BOThemeManifest.GetIMSLanguage(langString.lang, DefaultLang);
                                    BOThemeManifest.FillMetaDataStructure(account, uidNewCourseGuid, itemID, languageId, langString.Value, sManifestIdentifier, uidManifestItem);
                                }
                            }
                        }
                    }
        }
            }
            // Also reached when lom is null, in which case nothing is stored.
            return new OperationResult().Success();
        }

        /// <summary>
        /// Stores the resource's scormtype as a top-level node under the resource identifier with
        /// language 0. A resource without a scormtype, or an unknown datum name, stores nothing.
        /// </summary>
        private void ImportScormResourceData(resourceType imsResource, string sManifestIdentifier, Guid uidNewCourseGuid, Guid uidManifestItem)
        {
            if (imsResource.scormtype != null)
            {
                var itemID = BOThemeManifest.GetImsMetaDatumID("scormresourcetype");

                if (!itemID.Equals(Guid.Empty))
                {
                    BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, itemID, 0, imsResource.scormtype, sManifestIdentifier, uidManifestItem);
                }
            }
        }

        /// <summary>
        /// Loads the file named by metadata.location relative to the manifest's folder and places
        /// its content on the given metadata object, which is also returned. When no file exists,
        /// the object comes back unchanged, with location still set and nothing added.
        /// </summary>
        private metadataType GetExternalMetaFileData(metadataType metadata, string sManifestPath)
        {
            string sMetaDataFilePath = sManifestPath.Replace("imsmanifest.xml", "") + metadata.location.Replace("/", "\\");
            if (System.IO.File.Exists(sMetaDataFilePath))
            {
                try
                {
                    ImsImport_v1p1 importer = new ImsImport_v1p1();
                    object o = importer.ImportMetadata(sMetaDataFilePath);
                    LomV1P1.recordType mdrt = new LomV1P1.recordType();
                    LomV1P2.lomType lt = new LomV1P2.lomType();
                    // The importer returns an untyped object. Comparing its exact runtime type
                    // with fresh instances picks where it goes; any other type leaves the metadata
                    // unchanged.
                    if (o.GetType() == mdrt.GetType())
                    {
                        // A LOM 1.1 record replaces any inline record.
                        metadata.record = (LomV1P1.recordType)o;
                    }
                    else if (o.GetType() == lt.GetType())
                    {
                        // A LOM 1.2 result is stored in lom_v1p2.
                        metadata.lom_v1p2 = (LomV1P2.lomType)o;
                    }
                }
                catch (Exception exc)
                {
                    // Any loading failure is rethrown with the location and the original message,
                    // and the original exception is kept as the inner one. Parse turns it into a
                    // failed result, while SaveMetaData swallows it only for resources.
                    throw new Exception(string.Format("problems with external metadata file '{0}':\r\n{1}", metadata.location, exc.Message), exc);
                }
            }

            return metadata;
        }
        #endregion

        #endregion Methods

        # region Logging

        /// <summary>
        /// One logger shared by all instances; the static XML pre-pass uses it too.
        /// </summary>
        private static readonly log4net.ILog Log
            = log4net.LogManager.GetLogger(typeof(ThemeManifestV1P1));

        #endregion
    }

    #endregion Version 1.1 and 1.2
}
