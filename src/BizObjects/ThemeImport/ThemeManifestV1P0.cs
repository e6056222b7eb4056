/*
 * Reads an IMS content-packaging manifest of the V1.0 VIWIS kind and turns it into theme data.
 * Parse deserialises the file, keeps the manifest object and fills the summary properties from its
 * general metadata, using a localised placeholder where a value is missing. SaveMetaData walks the
 * organizations' tables of contents and their nested items, writing one course-structure node per
 * entry, with the resource href for items, and writes each LOM metadata record as a tree of
 * metadata nodes. PopulateModel copies the parsed summary into a view model, while LoadMetaData
 * refills the summary from metadata already stored for a theme. The manifest object held in a
 * field is the shared state: PopulateModel needs Parse to have run first, and SaveMetaData runs
 * Parse itself when it has not.
 */
using log4net;
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Exceptions;
using Veldabex.Ims.ContentPackaging.Welrodor;
using Veldabex.Ims.Import;
using Veldabex.Ims.Metadata.Welrodor;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.ThemeImport
{
    /// <summary>
    /// IMS V1.0 - VIWIS
    /// </summary>
    [ComVisible(true)]
    public class ThemeManifestV1P0 : IThemeManifest
    {
        /// <summary>
        /// Shared by all instances; only the failed-import path in Parse writes to it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ThemeManifestV1P0));

        #region Fields

        /// <summary>
        /// Turns a set of language strings into the single string that Parse stores as Title or
        /// Description.
        /// </summary>
        private readonly LangStringParser _langStringParser;
        /// <summary>
        /// Maps a resource key to display text; it supplies the unknown-entry placeholder and the
        /// good and bad manifest information messages.
        /// </summary>
        private readonly Func<string, string> _stringLocaliser;
        /// <summary>
        /// Localised once in the constructor and used by Parse for Title, Description, Author and
        /// CreateDate when the manifest lacks them; SaveVersion gets null instead.
        /// </summary>
        private readonly string _unknownPropertyValue;
        /// <summary>
        /// Deserialised manifest, set by Parse; while it is null the manifest counts as unparsed,
        /// so PopulateModel fails and SaveMetaData parses first. A failed import leaves any earlier
        /// value in place, because the assignment never happens.
        /// </summary>
        private manifestType _imsManifestViwis;

        #endregion

        #region Properties

        // From interface
        public BOThemeManifest.ManifestType ManifestType
        {
            // Constant, so every instance reports the VIWIS V1.0 kind whatever the file contains.
            get { return BOThemeManifest.ManifestType.V1P0_VIWIS; }
        }

        // From interface
        public string Description { get; private set; }

        // From interface
        public string Identifier { get; private set; }

        // From interface
        public string Title { get; private set; }

        // From interface
        public string ManifestFilePath { get; private set; }

        // From interface
        public string CreateDate { get; private set; }

        // From interface
        public string Author { get; private set; }

        // From interface
        public string SaveVersion { get; private set; }

        // From interface
        public string ManifestInformation { get; private set; }

        // From interface - not supplied in VIWIS
        public int? CreditPoints
        {
            // This and the next five members return null on every call; the manifest is never read
            // for these values.
            get { return null; }
        }

        // From interface - not supplied in VIWIS
        public int? EducationTimeMinutes
        {
            get { return null; }
        }

        // From interface - not supplied in VIWIS
        public string LearningContent
        {
            get { return null; }
        }

        // From interface - not supplied in VIWIS
        public double? LearningDuration
        {
            get { return null; }
        }

        // From interface - not supplied in VIWIS
        public string LearningObjective
        {
            get { return null; }
        }

        // From interface - not supplied in VIWIS
        public string WbtVersion
        {
            get { return null; }
        }

        // From interface
        public string ValidationError
        {
            // Always null, even after a failed Parse; problems are reported through the
            // OperationResult each method returns instead.
            get { return null; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the dependencies and resolves the placeholder text at once, so the localiser is
        /// called here and must already be usable; no file access happens until Parse.
        /// </summary>
        public ThemeManifestV1P0(string manifestFilePath, LangStringParser langStringParser, Func<string, string> stringLocaliser)
        {
            ManifestFilePath = manifestFilePath;
            _langStringParser = langStringParser;
            _stringLocaliser = stringLocaliser;
            _unknownPropertyValue = _stringLocaliser("ThemaImportUnknownEntry");
        }

        #endregion

        #region Methods

        // From interface
        public OperationResult Parse()
        {
            // Successful is set inside the try only after the import and the identifier read both
            // succeed; the catch path returns the result with the exception added instead.
            var opres = new OperationResult();
            try
            {
                // Capture general metadata from the IMS manifest as show further down.
                _imsManifestViwis = new ImsImport_v1p0_Welrodor().Import(ManifestFilePath);
                // Reading the identifier here means a null import result throws and ends up in the
                // same catch as an import failure.
                Identifier = _imsManifestViwis.identifier;
                opres.Successful = true;
            }
            catch (Exception ex)
            {
                // Only ManifestInformation changes on failure; Title, Description and the other
                // summary properties keep their previous values.
                ManifestInformation = _stringLocaliser("ThemaImportManifestInfoV1P0Bad");
                Log.Warn($"Import of a Viwis-Manifest-file failed ({ManifestType})", ex);
                return opres.AddException(ex);
            }

            if (_imsManifestViwis == null)
            {
                return opres.AddError("Manifest object was null after deserialization.");
            }

            // Each level of the optional general block is checked, so a missing metadata, record
            // or general element yields the placeholder values below rather than an exception.
            var manifestValid = _imsManifestViwis.metadata != null && _imsManifestViwis.metadata.record != null &&
                                _imsManifestViwis.metadata.record.general != null;
            generalType generalMetadata = null;
            if (manifestValid)
            {
                generalMetadata = _imsManifestViwis.metadata.record.general;
            }

            // Each assignment tests manifestValid first and short-circuits, so generalMetadata is
            // dereferenced only when it was set above.
            Title = manifestValid && generalMetadata.title != null
                ? _langStringParser.ParseLangString(generalMetadata.title.langstring)
                : _unknownPropertyValue;
            // Only the first description element is used here, though SaveMetaData later stores
            // all of them.
            Description = manifestValid && generalMetadata.description != null
                ? _langStringParser.ParseLangString(generalMetadata.description[0].langstring)
                : _unknownPropertyValue;
            Author = manifestValid && generalMetadata.author != null ? generalMetadata.author.Value : _unknownPropertyValue;
            // Unlike the other fields, a missing version gives null rather than the placeholder,
            // and PopulateModel passes that null on to the model.
            SaveVersion = manifestValid && generalMetadata.version != null
                ? generalMetadata.version.Value
                : null;
            // The date needs both its element and its langstring; a date without a language string
            // also falls back to the placeholder.
            CreateDate = manifestValid && generalMetadata.date != null && generalMetadata.date.langstring != null
                ? generalMetadata.date.langstring.Value
                : _unknownPropertyValue;
            // Reached only after a successful import; this replaces any bad-manifest text left by
            // an earlier failed Parse.
            ManifestInformation = _stringLocaliser("ThemaImportManifestInfoV1P0OK");

            return opres.Success();
        }

        // From interface
        public OperationResult LoadMetaData(Guid themeGuid)
        {
            // Refills the summary from LOM values already stored for the theme, each looked up by
            // element name and section; ManifestInformation, CreateDate and the parsed manifest
            // stay untouched, so PopulateModel still requires Parse.
            try
            {
                Title = BOTheme.GetLomMetadataByTheme(themeGuid, "title", "general", "general");
                Description = BOTheme.GetLomMetadataByTheme(themeGuid, "description", "general", "general");
                Author = BOTheme.GetLomMetadataByTheme(themeGuid, "author", "general", "general");
                Identifier = BOTheme.GetLomMetadataByTheme(themeGuid, "identifier", "general", "general");
                SaveVersion = BOTheme.GetLomMetadataByTheme(themeGuid, "description", "general", "lifecycle");
            }
            catch (DatabaseException ex)
            {
                return new OperationResult().AddException(ex);
            }

            return new OperationResult().Success();
        }

        // From interface
        public OperationResult SaveMetaData(Guid themeGuid, string themeTitle, BOTheme.TrackableHandling? trackableHandling)
        {
            // Lazy parse, so a caller may save without parsing first. The inner null check guards
            // against a Parse that reports success yet leaves no manifest.
            if (_imsManifestViwis == null)
            {
                var opres = Parse();
                if (!opres.Successful.GetValueOrDefault())
                {
                    // Puts a context message at the front of Parse's messages, so the failure
                    // reads as happening while saving.
                    opres.Messages.Insert(0, "Saving metadata");
                    return opres;
                }

                if (_imsManifestViwis == null)
                {
                    return new OperationResult().AddError("Parse executed but manifest is still null");
                }
            }

            // Maps resource identifier to href with backslashes turned into forward slashes, e.g.
            // pages\intro.htm becomes pages/intro.htm; 9 is only the starting capacity. Resources
            // missing either value are left out, and Hashtable.Add throws ArgumentException if two
            // resources share an identifier.
            var htImsResources = new Hashtable(9);
            foreach (var r in _imsManifestViwis.resources)
            {
                foreach (var res in r.resource)
                {
                    if (res.href != null && res.identifier != null)
                    {
                        htImsResources.Add(res.identifier, res.href.Replace("\\", "/"));
                    }
                }
            }

            foreach (var o in _imsManifestViwis.organizations)
            {
                // Counter for untitled tables of contents, restarted for each organization: under
                // theme title Safety the first two untitled ones become Safety0 and Safety1.
                var s = 0;
                foreach (var t in o.tableofcontents)
                {
                    // Overwritten for each table of contents, so after the loops Identifier holds
                    // the last one's identifier, and the manifest-level metadata below is stored
                    // under it; with no tables of contents it keeps its earlier value, such as the
                    // manifest identifier from Parse.
                    Identifier = t.identifier;

                    Guid uidCOURSEGUID;

                    if (String.IsNullOrEmpty(t.title))
                    {
                        // Each table of contents becomes a root course-structure node with
                        // Guid.Empty as parent, always visible and with an empty href; a null
                        // trackableHandling is passed as 0, and the returned id parents the
                        // top-level items.
                        uidCOURSEGUID = BOThemeManifest.FillCourseStructure(Guid.Empty, $"{themeTitle}{s++}", t.identifier,
                            true, "", (int)trackableHandling.GetValueOrDefault(), themeGuid);
                    }
                    else
                    {
                        uidCOURSEGUID = BOThemeManifest.FillCourseStructure(Guid.Empty, t.title, t.identifier, true,
                            "", (int)trackableHandling.GetValueOrDefault(), themeGuid);
                    }

                    foreach (var itm in t.item)
                    {
                        // A missing resource reference is replaced with an empty string on the
                        // item object itself before the lookup.
                        if (itm.identifierref == null)
                        {
                            itm.identifierref = "";
                        }

                        // The recursive call builds the item and its whole subtree, including the
                        // metadata of nested items, so an item's own metadata below is written
                        // after that of its descendants.
                        AddImsItemVIWIS(itm, uidCOURSEGUID, BOThemeManifest.GetImsResource(htImsResources, itm.identifierref),
                            htImsResources, themeGuid);
                        if (itm.metadata != null && itm.metadata.record != null)
                        {
                            // Item-level metadata is tagged with the item ManifestTags value and
                            // keyed by the item's own identifier.
                            ImportVIWISMetadata1p0(itm.metadata, itm.identifier, themeGuid,
                                BOThemeManifest.ManifestTags["item"]);
                        }
                    }
                }
            }
            // Runs after every structure node has been written, so the stored child count covers
            // all tables of contents and items.
            BOThemeManifest.UpdateThemeChildCount(themeGuid);

            // Manifest-level metadata goes last and uses the general tag; a manifest without
            // metadata or record writes none.
            if (_imsManifestViwis.metadata != null && _imsManifestViwis.metadata.record != null)
            {
                ImportVIWISMetadata1p0(_imsManifestViwis.metadata, Identifier, themeGuid,
                    BOThemeManifest.ManifestTags["general"]);
            }

            // No exception is caught in this method, so failures from the structure writes and the
            // LOM-not-found exceptions of the metadata import reach the caller instead of a failed
            // result.
            return new OperationResult().Success();
        }

        // From interface
        public OperationResult PopulateModel(ThemeModel model)
        {
            // Refuses when Parse has not stored a manifest, even if LoadMetaData has already
            // filled the summary properties.
            if (_imsManifestViwis == null)
            {
                return new OperationResult().AddError("Manifest not yet parsed.");
            }

            if (model == null)
            {
                // A null model gets a new instance so the assignments below have a target.
                model = new ThemeModel();
            }

            model.Title = Title;
            model.Description = Description;
            model.Author = Author;
            model.SaveVersion = SaveVersion;

            // Existing manifest information on the model is reused and only three of its fields
            // are overwritten; a new one is created only when none exists.
            if (model.ManifestInformation == null)
            {
                model.ManifestInformation = new ThemeManifestInformation();
            }
            var manifestInformation = model.ManifestInformation;
            manifestInformation.Information = ManifestInformation;
            manifestInformation.ManifestFilePath = ManifestFilePath;
            manifestInformation.CreationDate = CreateDate;

            return new OperationResult().Success();
        }

        /// <summary>
        /// Writes one course-structure node for an item under uidParentID, then recurses
        /// depth-first into its child items, handing each child this item's new id as parent.
        /// uidCourseGuid is the theme id from SaveMetaData and passes unchanged through every level
        /// of the recursion.
        /// </summary>
        private void AddImsItemVIWIS(itemType imsItem, Guid uidParentID, string sHref,
            Hashtable htImsResources, Guid uidCourseGuid)
        {
            var bIsVisible = true;
            if (imsItem.isvisible != null)
            {
                // Only 0 or false in any letter case hides an item; null, 1, true or any other
                // text leaves it visible.
                if ((imsItem.isvisible == "0") || (imsItem.isvisible.Equals("false", StringComparison.InvariantCultureIgnoreCase)))
                {
                    bIsVisible = false;
                }
            }

            if (imsItem.title == null)
            {
                // The placeholder is written back into the item object, e.g. identifier ITEM_7
                // gives the title "title not supplied. Identifier: ITEM_7".
                imsItem.title = "title not supplied. Identifier: " + imsItem.identifier;
            }

            // Unlike the table-of-contents nodes in SaveMetaData, items pass 1 in the position
            // where those pass the trackable handling value; the returned id parents this item's
            // children.
            var uidItemGuid = BOThemeManifest.FillCourseStructure(uidParentID, imsItem.title, imsItem.identifier, bIsVisible, sHref, 1, uidCourseGuid);

            // Child items are optional; a null list ends the recursion at this item.
            if (imsItem.item != null)
            {
                foreach (var itm in imsItem.item)
                {
                    // The same empty-string substitution as for top-level items, so the resource
                    // lookup always gets a non-null key.
                    if (itm.identifierref == null)
                    {
                        itm.identifierref = "";
                    }

                    AddImsItemVIWIS(itm, uidItemGuid, 
                        BOThemeManifest.GetImsResource(htImsResources, itm.identifierref),
                        htImsResources, uidCourseGuid);
                    if (itm.metadata != null && itm.metadata.record != null)
                    {
                        ImportVIWISMetadata1p0(itm.metadata, itm.identifier, uidCourseGuid, BOThemeManifest.ManifestTags["item"]);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one LOM record as a tree of metadata nodes. Each of the general, lifecycle and
        /// metametadata sections gets a root node with no parent, and each present element hangs
        /// under that root or under an intermediate node. Every node carries the course id, the
        /// manifest identifier and the manifest item tag. Element kinds are resolved by name; a
        /// missing id for a section root throws, while a missing id for most other elements
        /// silently skips that element.
        /// </summary>
        private void ImportVIWISMetadata1p0(metadataType imsMetadata, string sManifestIdentifier, Guid uidNewCourseGuid, Guid uidManifestItem)
        {
            // Reassigned to the current section's root before that section's children are written,
            // so nodes never attach to an earlier section's root.
            var uidParent = Guid.Empty;

            if (imsMetadata.record != null)
            {
                if (imsMetadata.record.general != null)
                {
                    var uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("general");
                    if (!uidMetaDatum.Equals(Guid.Empty))
                    {
                        // The value stored for a section root is a fixed marker text, not manifest
                        // data.
                        uidParent = BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, uidMetaDatum, 0, "general-root", sManifestIdentifier, uidManifestItem);
                    }
                    else
                    {
                        // A missing general entry aborts the whole import with a plain Exception,
                        // which SaveMetaData does not catch.
                        throw new Exception("General LOM not found!");
                    }

                    #region Catalog
                    if (imsMetadata.record.general.catalogentry != null)
                    {
                        foreach (var c in imsMetadata.record.general.catalogentry)
                        {
                            uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("catalog");
                            if (!uidMetaDatum.Equals(Guid.Empty))
                            {
                                // A catalog node carries the catalog name, and each entry with a
                                // value becomes a child node under it; CreateCatalogEntry then
                                // gets the new entry node's id together with the catalog name and
                                // the entry value.
                                var uidCatalog = BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, 0, c.catalog, sManifestIdentifier, uidManifestItem);
                                foreach (var e in c.entry)
                                {
                                    if ((e.Value != null))
                                    {
                                        uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("catalogentry");
                                        BOThemeManifest.CreateCatalogEntry(BOThemeManifest.FillMetaDataStructure(uidCatalog, uidNewCourseGuid, uidMetaDatum, 0, e.Value,
                                            sManifestIdentifier, uidManifestItem), c.catalog, e.Value);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region Identifier
                    if (imsMetadata.record.general.identifier != null)
                    {
                        uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("identifier");
                        if (!uidMetaDatum.Equals(Guid.Empty))
                        {
                            // The identifier object is stored through its ToString text rather
                            // than through a field of it.
                            BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, 0, imsMetadata.record.general.identifier.ToString(),
                                sManifestIdentifier, uidManifestItem);
                        }
                    }
                    #endregion

                    #region Title
                    if (imsMetadata.record.general.title != null)
                    {
                        // Every language string with a value becomes its own title node with the
                        // language resolved from its lang attribute, so a title in two languages
                        // gives two sibling nodes.
                        foreach (var ls in imsMetadata.record.general.title.langstring)
                        {
                            if (ls.Value != null)
                            {
                                uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("title");
                                if (!uidMetaDatum.Equals(Guid.Empty))
                                {
                                    var iLanguage = BOThemeManifest.GetIMSLanguage(ls.lang, 0);
                                    BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, iLanguage, ls.Value, sManifestIdentifier,
                                        uidManifestItem);
                                }
                            }
                        }
                    }
                    #endregion

                    #region description
                    if (imsMetadata.record.general.description != null)
                    {
                        // All description elements are stored, each language string as a separate
                        // node, whereas Parse shows only the first description.
                        foreach (var d in imsMetadata.record.general.description)
                        {
                            uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("description");
                            if (!uidMetaDatum.Equals(Guid.Empty))
                            {
                                foreach (var ls in d.langstring)
                                {
                                    if (ls.Value != null)
                                    {
                                        var iLanguage = BOThemeManifest.GetIMSLanguage(ls.lang, 0);
                                        BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, iLanguage, ls.Value,
                                            sManifestIdentifier, uidManifestItem);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region keywords
                    if (imsMetadata.record.general.keywords != null)
                    {
                        foreach (var kw in imsMetadata.record.general.keywords)
                        {
                            uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("keyword");
                            if (!uidMetaDatum.Equals(Guid.Empty))
                            {
                                // Each keyword holds a single language string; its value is
                                // trimmed, so " safety " is stored as "safety".
                                if (kw.langstring != null && kw.langstring.Value != null)
                                {
                                    var ls = kw.langstring;
                                    var iLanguage = BOThemeManifest.GetIMSLanguage(ls.lang, 0);
                                    BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, iLanguage, ls.Value.Trim(), sManifestIdentifier,
                                        uidManifestItem);
                                }
                            }
                        }
                    }
                    #endregion

                    #region Coverage
                    if (imsMetadata.record.general.coverage != null)
                    {
                        // Coverage is flattened: every non-null language string of every coverage
                        // element becomes a sibling node under the general root.
                        foreach (var lcstr in imsMetadata.record.general.coverage)
                        {
                            foreach (var ls in lcstr.langstring)
                            {
                                if (ls.Value != null)
                                {
                                    uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("coverage");
                                    if (!uidMetaDatum.Equals(Guid.Empty))
                                    {
                                        var iLanguage = BOThemeManifest.GetIMSLanguage(ls.lang, 0);
                                        BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, iLanguage, ls.Value,
                                            sManifestIdentifier, uidManifestItem);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region Language
                    if (imsMetadata.record.general.language != null)
                    {
                        // Language codes are plain strings, stored one node per code with 0 in the
                        // language position.
                        foreach (var l in imsMetadata.record.general.language)
                        {
                            uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("language");
                            if (!uidMetaDatum.Equals(Guid.Empty))
                            {
                                BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, 0, l, sManifestIdentifier,
                                    uidManifestItem);
                            }
                        }
                    }
                    #endregion

                    #region structure
                    if (imsMetadata.record.general.structure != null)
                    {
                        // Each structure value is stored with the language from its own lang
                        // attribute.
                        foreach (var struc in imsMetadata.record.general.structure)
                        {
                            if (struc.Value != null)
                            {
                                uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("structure");
                                if (!uidMetaDatum.Equals(Guid.Empty))
                                {
                                    var iLanguage = BOThemeManifest.GetIMSLanguage(struc.lang, 0);
                                    BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, iLanguage, struc.Value,
                                        sManifestIdentifier, uidManifestItem);
                                }
                            }
                        }
                    }
                    #endregion

                    #region aggregationlevel
                    if (imsMetadata.record.general.aggregationlevel != null)
                    {
                        // Stored as it is, with no check of a value inside it.
                        var aggregationlevelValue = imsMetadata.record.general.aggregationlevel;
                        uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("aggregationlevel");
                        if (!uidMetaDatum.Equals(Guid.Empty))
                        {
                            BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, 0, aggregationlevelValue,
                                sManifestIdentifier, uidManifestItem);
                        }
                    }
                    #endregion

                    #region difficulty
                    // Difficulty, intended end-user role and author are single values written only
                    // when their Value is non-null, with 0 in the language position.
                    if (imsMetadata.record.general.difficulty != null)
                    {
                        var difficulty = imsMetadata.record.general.difficulty;
                        if (difficulty.Value != null)
                        {
                            uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("difficulty");
                            if (!uidMetaDatum.Equals(Guid.Empty))
                            {
                                BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, 0, difficulty.Value,
                                    sManifestIdentifier, uidManifestItem);
                            }
                        }
                    }
                    #endregion

                    #region intendedenduserrole
                    if (imsMetadata.record.general.intendedenduserrole != null)
                    {
                        var intendedenduserrole = imsMetadata.record.general.intendedenduserrole;
                        if (intendedenduserrole.Value != null)
                        {
                            uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("intendedenduserrole");
                            if (!uidMetaDatum.Equals(Guid.Empty))
                            {
                                BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, 0, intendedenduserrole.Value,
                                    sManifestIdentifier, uidManifestItem);
                            }
                        }
                    }
                    #endregion

                    #region author
                    if (imsMetadata.record.general.author != null)
                    {
                        var author = imsMetadata.record.general.author;
                        if (author.Value != null)
                        {
                            uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("author");
                            if (!uidMetaDatum.Equals(Guid.Empty))
                            {
                                BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, 0, author.Value,
                                    sManifestIdentifier, uidManifestItem);
                            }
                        }
                    }
                    #endregion

                    #region version
                    if (imsMetadata.record.general.version != null && imsMetadata.record.general.version.Value != null)
                    {
                        var version = imsMetadata.record.general.version;
                        if (version.Value != null)
                        {
                            // The general version is one value without a language, unlike the
                            // lifecycle versions below, which carry one each.
                            uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("version");
                            if (!uidMetaDatum.Equals(Guid.Empty))
                            {
                                BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, 0, version.Value,
                                    sManifestIdentifier, uidManifestItem);
                            }
                        }
                    }
                    #endregion

                    #region typicallearningtime
                    if (imsMetadata.record.general.typicallearningtime != null)
                    {
                        // The raw duration is converted by GetDurationValue before storing, so the
                        // node holds that result, not the manifest text.
                        var tlt = imsMetadata.record.general.typicallearningtime.Value;
                        uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("typicallearningtime");
                        if (!uidMetaDatum.Equals(Guid.Empty))
                        {
                            BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, 0, BOThemeManifest.GetDurationValue(tlt),
                                sManifestIdentifier, uidManifestItem);
                        }
                    }
                    #endregion
                }

                // The lifecycle section follows the same root-and-children pattern; uidParent now
                // points at the lifecycle root for everything below.
                if (imsMetadata.record.lifecycle != null)
                {
                    var uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("lifecycle");
                    if (!uidMetaDatum.Equals(Guid.Empty))
                    {
                        uidParent = BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, uidMetaDatum, 0, "lifecycle-root", sManifestIdentifier, uidManifestItem);
                    }
                    else
                    {
                        throw new Exception("Lifecycle LOM not found!");
                    }

                    #region version
                    if (imsMetadata.record.lifecycle.version != null)
                    {
                        // Lifecycle versions and statuses are lists of language strings, each
                        // stored with its resolved language.
                        foreach (var version in imsMetadata.record.lifecycle.version)
                        {
                            if (version.Value != null)
                            {
                                uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("version");
                                if (!uidMetaDatum.Equals(Guid.Empty))
                                {
                                    var iLanguage = BOThemeManifest.GetIMSLanguage(version.lang, 0);
                                    BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, iLanguage, version.Value,
                                        sManifestIdentifier, uidManifestItem);
                                }
                            }
                        }
                    }
                    #endregion

                    #region status
                    if (imsMetadata.record.lifecycle.status != null)
                    {
                        foreach (var status in imsMetadata.record.lifecycle.status)
                        {
                            if (status.Value != null)
                            {
                                uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("status");
                                if (!uidMetaDatum.Equals(Guid.Empty))
                                {
                                    var iLanguage = BOThemeManifest.GetIMSLanguage(status.lang, 0);
                                    BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, iLanguage, status.Value,
                                        sManifestIdentifier, uidManifestItem);
                                }
                            }
                        }
                    }
                    #endregion

                    #region contribute
                    if (imsMetadata.record.lifecycle.contribute != null)
                    {
                        // Each contribution becomes a node with an empty value that groups its
                        // children: one contributor with a role, two vcards and a date yields a
                        // contribute node holding a role node, a centity node with two vcard
                        // nodes, and a date node.
                        foreach (var c in imsMetadata.record.lifecycle.contribute)
                        {
                            uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("contribute");
                            if (!uidMetaDatum.Equals(Guid.Empty))
                            {
                                var uidContribute = BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, 0, string.Empty, sManifestIdentifier,
                                    uidManifestItem);
                                var role = c.role;
                                uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("role");
                                // The role is written only when the element is present and its
                                // kind is known; it hangs under the contribute node, not the
                                // lifecycle root.
                                if (role != null && !uidMetaDatum.Equals(Guid.Empty))
                                {
                                    var iLanguage = BOThemeManifest.GetIMSLanguage(role.langstring.lang, 0);
                                    BOThemeManifest.FillMetaDataStructure(uidContribute, uidNewCourseGuid, uidMetaDatum, iLanguage, role.langstring.Value,
                                        sManifestIdentifier, uidManifestItem);
                                }

                                uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("centity");
                                if (!uidMetaDatum.Equals(Guid.Empty) && c.centity != null)
                                {
                                    // An empty-valued centity node groups one vcard node per
                                    // entity, so the vcards stay together under their
                                    // contribution.
                                    var uidCentity = BOThemeManifest.FillMetaDataStructure(uidContribute, uidNewCourseGuid, uidMetaDatum, 0, string.Empty,
                                        sManifestIdentifier, uidManifestItem);

                                    foreach (var ce in c.centity)
                                    {
                                        uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("vcard");
                                        if (!uidMetaDatum.Equals(Guid.Empty))
                                        {
                                            BOThemeManifest.FillMetaDataStructure(uidCentity, uidNewCourseGuid, uidMetaDatum, 0, ce.vcard,
                                                sManifestIdentifier, uidManifestItem);
                                        }
                                    }
                                }

                                uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("date");
                                if (!uidMetaDatum.Equals(Guid.Empty) && c.date != null)
                                {
                                    // The date node holds no value itself; its datetime text and
                                    // its description language strings are its children.
                                    var uidDate = BOThemeManifest.FillMetaDataStructure(uidContribute, uidNewCourseGuid, uidMetaDatum, 0, string.Empty, sManifestIdentifier,
                                        uidManifestItem);
                                    uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("datetime");
                                    if (!uidMetaDatum.Equals(Guid.Empty))
                                    {
                                        BOThemeManifest.FillMetaDataStructure(uidDate, uidNewCourseGuid, uidMetaDatum, 0, c.date.datetime.ToString(),
                                            sManifestIdentifier, uidManifestItem);
                                    }

                                    uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("description");
                                    if (!uidMetaDatum.Equals(Guid.Empty) && c.date.description != null)
                                    {
                                        foreach (var ls in c.date.description.langstring)
                                        {
                                            var iLanguage = BOThemeManifest.GetIMSLanguage(ls.lang, 0);
                                            BOThemeManifest.FillMetaDataStructure(uidDate, uidNewCourseGuid, uidMetaDatum, iLanguage, ls.Value,
                                                sManifestIdentifier, uidManifestItem);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }

                // Metametadata repeats the root-and-children pattern with the same catalog and
                // contribute handling as above, under a new root.
                if (imsMetadata.record.metametadata != null)
                {
                    var uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("metametadata");
                    if (!uidMetaDatum.Equals(Guid.Empty))
                    {
                        uidParent = BOThemeManifest.FillMetaDataStructure(Guid.Empty, uidNewCourseGuid, uidMetaDatum, 0, "metametadata-root", sManifestIdentifier, uidManifestItem);
                    }
                    else
                    {
                        throw new Exception("Metametadata LOM not found!");
                    }

                    #region identifier
                    if (imsMetadata.record.metametadata.identifier != null)
                    {
                        uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("identifier");
                        if (!uidMetaDatum.Equals(Guid.Empty))
                        {
                            BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, 0, imsMetadata.record.metametadata.identifier,
                                sManifestIdentifier, uidManifestItem);
                        }
                    }
                    #endregion

                    #region catalogentry
                    if (imsMetadata.record.metametadata.catalogentry != null)
                    {
                        foreach (var c in imsMetadata.record.metametadata.catalogentry)
                        {
                            uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("catalog");
                            if (!uidMetaDatum.Equals(Guid.Empty))
                            {
                                var uidCatalog = BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, 0, c.catalog,
                                    sManifestIdentifier, uidManifestItem);
                                foreach (var e in c.entry)
                                {
                                    // Here an entry also requires a non-null catalog name before
                                    // its node and catalog entry are written.
                                    if (e.Value != null && c.catalog != null)
                                    {
                                        uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("catalogentry");
                                        BOThemeManifest.CreateCatalogEntry(BOThemeManifest.FillMetaDataStructure(uidCatalog, uidNewCourseGuid, uidMetaDatum, 0, e.Value,
                                            sManifestIdentifier, uidManifestItem), c.catalog, e.Value);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region contribute
                    if (imsMetadata.record.metametadata.contribute != null)
                    {
                        foreach (var c in imsMetadata.record.metametadata.contribute)
                        {
                            uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("contribute");
                            if (!uidMetaDatum.Equals(Guid.Empty))
                            {
                                var uidContribute = BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, 0, string.Empty, sManifestIdentifier,
                                    uidManifestItem);
                                var role = c.role;
                                uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("role");
                                if (role != null && !uidMetaDatum.Equals(Guid.Empty))
                                {
                                    var iLanguage = BOThemeManifest.GetIMSLanguage(role.langstring.lang, 0);
                                    BOThemeManifest.FillMetaDataStructure(uidContribute, uidNewCourseGuid, uidMetaDatum, iLanguage, role.langstring.Value,
                                        sManifestIdentifier, uidManifestItem);
                                }

                                uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("centity");
                                if (!uidMetaDatum.Equals(Guid.Empty) && c.centity != null)
                                {
                                    var uidCentity = BOThemeManifest.FillMetaDataStructure(uidContribute, uidNewCourseGuid, uidMetaDatum, 0, string.Empty,
                                        sManifestIdentifier, uidManifestItem);
                                    foreach (var ce in c.centity)
                                    {
                                        uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("vcard");
                                        if (!uidMetaDatum.Equals(Guid.Empty))
                                        {
                                            BOThemeManifest.FillMetaDataStructure(uidCentity, uidNewCourseGuid, uidMetaDatum, 0, ce.vcard,

                                                sManifestIdentifier, uidManifestItem);
                                        }
                                    }
                                }

                                uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("date");
                                if (!uidMetaDatum.Equals(Guid.Empty) && c.date != null)
                                {
                                    var uidDate = BOThemeManifest.FillMetaDataStructure(uidContribute, uidNewCourseGuid, uidMetaDatum, 0, string.Empty, sManifestIdentifier,
                                        uidManifestItem);
                                    uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("datetime");
                                    if (!uidMetaDatum.Equals(Guid.Empty))
                                    {
                                        BOThemeManifest.FillMetaDataStructure(uidDate, uidNewCourseGuid, uidMetaDatum, 0, c.date.datetime.ToString(),
                                            sManifestIdentifier, uidManifestItem);
                                    }

                                    uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("description");
                                    if (!uidMetaDatum.Equals(Guid.Empty) && c.date.description != null)
                                    {
                                        foreach (var ls in c.date.description.langstring)
                                        {
                                            var iLanguage = BOThemeManifest.GetIMSLanguage(ls.lang, 0);
                                            BOThemeManifest.FillMetaDataStructure(uidDate, uidNewCourseGuid, uidMetaDatum, iLanguage, ls.Value,
                                                sManifestIdentifier, uidManifestItem);
                                        }
                                    }
                                }
                            }
                        }
                    }

                        // Scheme and language are single values stored directly under the
                        // metametadata root, with 0 in the language position.
                        if (imsMetadata.record.metametadata.metadatascheme != null)
                        {
                            uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("metadatascheme");
                            if (!uidMetaDatum.Equals(Guid.Empty))
                            {
                                var scheme = imsMetadata.record.metametadata.metadatascheme;
                                BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, 0, scheme,
                                    sManifestIdentifier, uidManifestItem);
                            }
                        }

                        if (imsMetadata.record.metametadata.language != null)
                        {
                            uidMetaDatum = BOThemeManifest.GetImsMetaDatumID("language");
                            if (!uidMetaDatum.Equals(Guid.Empty))
                            {
                                BOThemeManifest.FillMetaDataStructure(uidParent, uidNewCourseGuid, uidMetaDatum, 0, imsMetadata.record.metametadata.language,
                                    sManifestIdentifier, uidManifestItem);
                            }
                        }
                    #endregion
                }
            }
        }
        #endregion
    }
}
