/*
 * Imports an IMS content package manifest, or a standalone metadata file, and normalizes its LOM
 * metadata against the vocabulary lists in LOM1_0CatalogValues. GetManifestTagNamespace first
 * inspects the root element to pick the namespace and metadata version. The file is then
 * deserialized with that namespace, and ValidateLOMCatalogValues walks the LOM sections.
 * Vocabulary entries with a foreign source are removed, arrays that lose entries are compacted or
 * set to null, and malformed entries or unknown values raise exceptions. Errors, warnings and
 * progress go to an optional IValidationView, and the reporting helpers do nothing when no view
 * was given.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Veldabex.Ims.ContentPackaging;
using Veldabex.Ims.Metadata;
using System.Runtime.InteropServices;
using V1P1 = Veldabex.Ims.ContentPackaging.V1P1;
using V1P2 = Veldabex.Ims.Metadata.V1P2;

namespace Veldabex.Ims.Import
{
    [ComVisible(true)]
    public class ImsImport_v1p1 : ImsImport
    {
        /// <summary>
        /// Set by the two-argument Import as soon as deserialization returns, before validation
        /// runs; WriteManifestToFile serializes it.
        /// </summary>
        protected Veldabex.Ims.ContentPackaging.V1P1.manifestType m_rManifest;
        /// <summary>
        /// Null when the parameterless constructor was used, in which case nothing is reported
        /// anywhere.
        /// </summary>
        protected IValidationView view;

		public ImsImport_v1p1()
        {
        }

        public ImsImport_v1p1(IValidationView view)
        {
            this.view = view;
        }


        public V1P1.manifestType Import(string sPath)
        {
            string sPathManifest = sPath;
            // Derives the package folder by removing "\imsmanifest.xml", so
            // "C:\pkg\imsmanifest.xml" becomes "C:\pkg"; the match is exact and case-sensitive.
            string sPathFiles = sPath.Replace("\\imsmanifest.xml", "");
            return Import(sPathManifest, sPathFiles);
        }

        /// <summary>
        /// Opens the file only to look at its root element, returns that element's namespace URI,
        /// and closes the reader before the real deserialization opens the file again. The out
        /// parameter reports v1p1 for a manifest or DBRecord root and v1p2 for anything else.
        /// </summary>
        private string GetManifestTagNamespace(string manifestPath, out MetaVersion metadataversion)
        {
            Stream streamManifest = null;
            XmlTextReader r = null;

            // Stays v1p1 for manifest and DBRecord roots, and for errors raised before the root is
            // inspected.
            metadataversion = MetaVersion.v1p1;
            string sNamespace = "";
            try
            {
                streamManifest = File.Open(manifestPath, FileMode.Open, FileAccess.Read);
                r = new XmlTextReader(streamManifest);
                r.WhitespaceHandling = WhitespaceHandling.None;
                r.Namespaces = true;                
                // IsStartElement skips the XML declaration and comments to the first element and
                // compares its qualified Name, so a prefixed root tag does not match these plain
                // names.
                if (!r.IsStartElement("manifest") && !r.IsStartElement(DBRecord))
                {
                    // The version is set before the lom test, so any unrecognized root also leaves
                    // the version at v1p2 while an empty namespace is returned.
                    metadataversion = MetaVersion.v1p2;
                    if (!r.IsStartElement("lom"))
                         return sNamespace;
                }
                r.MoveToContent();
                // Returns the namespace of the root element, such as a default xmlns declared on
                // it; this is empty when the root declares none.
                return r.NamespaceURI;
            }
            catch (Exception e)
            {
                // Open and parse errors are reported to the view and swallowed, so callers receive
                // an empty namespace instead of an exception.
                AppendError(e);
                return "";
            }
            finally
            {
                if (r != null)
                    r.Close();
                if (streamManifest != null)
                    streamManifest.Close();
            }
        }


        public Veldabex.Ims.ContentPackaging.V1P1.manifestType Import(string sPathFullManifest, string sRootPathManifestFiles)
        {
            MetaVersion mdversion = MetaVersion.v1p1;
            // Four steps are reported: root inspection, serializer creation, deserialization and
            // LOM validation. The early returns below stop after three of them.
            ProgressValue = 0;
            ProgressMax = 4;
            // A failure inside this call is only reported, so ns is empty and the file is still
            // opened below, where a missing file then throws.
            string ns = GetManifestTagNamespace(sPathFullManifest, out mdversion);
            Progressed();

            Encoding enc = TextEncoding.GetEncoding(sPathFullManifest);
            // These are opened outside the try, so a failure while opening propagates without
            // being reported to the view.
            Stream stream = File.Open(sPathFullManifest, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(stream, enc);
            try {
                IMSXMLSerializer serializer = new IMSXMLSerializer(typeof(V1P1.manifestType), ns);
                Progressed();
                V1P1.manifestType manifest = serializer.Deserialize(sr) as V1P1.manifestType;
                m_rManifest = manifest;
                Progressed();
                // A null result becomes a warning rather than an exception, and m_rManifest stays
                // null.
                if (manifest == null) {
                    AppendWarning(string.Format("{0} could not be loaded...", sPathFullManifest));
                    return manifest;
                }

                // Without metadata there is nothing to validate, so the manifest is still returned
                // as imported.
                if (manifest.metadata == null) {
                    AppendWarning(string.Format("{0} has no metadata!", sPathFullManifest));
                    return manifest;
                }

                // If a catalog check throws, the exception leaves this method after m_rManifest
                // was already set. A manifest whose LOM was only partly normalized then stays
                // stored.
                ValidateLOMCatalogValues(manifest.metadata.lom);
                Progressed();

                return manifest;
            }
            finally {
                sr.Close();
                stream.Close();
            }
        }

        /// <summary>
        /// Reads a file that holds only metadata. It returns either a V1P1 recordType or a V1P2
        /// lomType, chosen from the root element, so the caller has to test the type of the
        /// returned object.
        /// </summary>
        public object ImportMetadata(string sPathFullMetadata)
        {
            object oRreturn = null;
            MetaVersion mdversion = MetaVersion.v1p1;
            string ns = GetManifestTagNamespace(sPathFullMetadata, out mdversion);
            Encoding enc = TextEncoding.GetEncoding(sPathFullMetadata);
            Stream stream = File.Open(sPathFullMetadata, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(stream, enc);
            try
            {
                // An unrecognized root reaches the v1p2 case with an empty namespace, because
                // GetManifestTagNamespace sets v1p2 before it tests for lom.
                switch (mdversion)
                {
                    case MetaVersion.v1p1:
                        IMSXMLSerializer serializer = new IMSXMLSerializer(typeof(Veldabex.Ims.Metadata.V1P1.recordType), ns);
                        oRreturn = serializer.Deserialize(sr) as Veldabex.Ims.Metadata.V1P1.recordType;
                        break;
                    case MetaVersion.v1p2:
                        IMSXMLSerializer serializer2 = new IMSXMLSerializer(typeof(V1P2.lomType), ns);
                        oRreturn = serializer2.Deserialize(sr) as V1P2.lomType;
                        // A null from the as cast is allowed here, because
                        // ValidateLOMCatalogValues returns at once on null.
                        ValidateLOMCatalogValues((V1P2.lomType)oRreturn);
                        break;
                }
            }
            catch (Exception e)
            {
                // Deserialization and catalog errors are reported to the view and then thrown
                // again to the caller; errors while opening the file happen before the try and
                // skip this.
                if (view != null)
                    view.AppendError(e);
                throw e;
            }
            finally
            {
                sr.Close();
                stream.Close();
            }
            return oRreturn;
        }

        /// <summary>
        /// Normalizes a LOM record in place, section by section. A single vocabulary field is set
        /// to null when its source is not the catalog source. For repeating entries, the survivor
        /// count iReal decides the result. Zero survivors set the array to null, and fewer
        /// survivors than the array length build a new array of the survivors in their original
        /// order. When every entry survives, the array is left untouched. For example, three
        /// contribute entries whose middle role is dropped become a two-element array holding the
        /// first and the third. Malformed entries throw and end the walk part-way.
        /// </summary>
        private void ValidateLOMCatalogValues(V1P2.lomType lom)
        {
            if (lom == null)
                return;
            if (lom.general != null)
            {
                ValidateGeneralStructure(ref lom.general.structure);
                ValidateGeneralAggregationLevel(ref lom.general.aggregationlevel);
            }
            if (lom.lifecycle != null)
            {
                ValidateLifecyleStatus(ref lom.lifecycle.status);
                if (lom.lifecycle.contribute != null)
                {
                    // A contribute entry survives only if its role is still set after validation;
                    // the role is nulled through the ref argument on the entry itself.
                    int iReal = 0;
                    foreach (V1P2.contributeType rCont in lom.lifecycle.contribute)
                    {
                        ValidateLifecyleContributeRole(ref rCont.role);
                        if (rCont.role != null)
                            iReal++;
                    }
                    if (iReal == 0)
                        lom.lifecycle.contribute = null;
                    else if (iReal != lom.lifecycle.contribute.Length)
                    {
                        V1P2.contributeType[] cnew = new Veldabex.Ims.Metadata.V1P2.contributeType[iReal];
                        int j = 0;
                        for (int i = 0; i < lom.lifecycle.contribute.Length; i++)
                            if (lom.lifecycle.contribute[i].role != null)
                                cnew[j++] = lom.lifecycle.contribute[i];
                        lom.lifecycle.contribute = cnew;
                    }
                }
            }
            if (lom.metametadata != null)
            {
                if (lom.metametadata.contribute != null)
                {
                    int iReal = 0;
                    foreach (V1P2.contributeType rCont in lom.metametadata.contribute)
                    {
                        ValidateMetametadataContributeRole(ref rCont.role);
                        if (rCont.role != null)
                            iReal++;
                    }
                    if (iReal == 0)
                        lom.metametadata.contribute = null;
                    else if (iReal != lom.metametadata.contribute.Length)
                    {
                        V1P2.contributeType[] cnew = new Veldabex.Ims.Metadata.V1P2.contributeType[iReal];
                        int j = 0;
                        for (int i = 0; i < lom.metametadata.contribute.Length; i++)
                            if (lom.metametadata.contribute[i].role != null)
                                cnew[j++] = lom.metametadata.contribute[i];
                        lom.metametadata.contribute = cnew;
                    }
                }
            }
            if (lom.technical != null && lom.technical.requirement != null)
            {
                int iReal = 0;
                foreach (V1P2.requirementType rTechn in lom.technical.requirement)
                {
                    ValidateTechnicalRequirementType(ref rTechn.type);
                    ValidateTechnicalRequirementName(ref rTechn.name);
                    // A requirement is kept if either its type or its name survives, and it is
                    // removed only when both are dropped.
                    if (rTechn.type != null || rTechn.name != null)
                        iReal++;
                }
                if (iReal == 0)
                    lom.technical.requirement = null;
                else if (iReal != lom.technical.requirement.Length)
                {
                    V1P2.requirementType[] cnew = new Veldabex.Ims.Metadata.V1P2.requirementType[iReal];
                    int j = 0;
                    for (int i = 0; i < lom.technical.requirement.Length; i++)
                        if (lom.technical.requirement[i].type != null || lom.technical.requirement[i].name != null)
                            cnew[j++] = lom.technical.requirement[i];
                    lom.technical.requirement = cnew;
                }
            }
            if (lom.educational != null)
            {
                // Single educational fields are nulled in place, while the three arrays below are
                // filtered slot by slot.
                ValidateEducationalInteractivitytype(ref lom.educational.interactivitytype);
                if (lom.educational.learningresourcetype != null)
                {
                    int iReal = 0;
                    for (int i = 0; i < lom.educational.learningresourcetype.Length; i++)
                    {
                        // Here the array slot itself is passed by ref, so a rejected value leaves
                        // a null slot that the compaction below removes.
                        ValidateEducationalLearningresourcetype(ref lom.educational.learningresourcetype[i]);
                        if (lom.educational.learningresourcetype[i] != null)
                            iReal++;
                    }
                    if (iReal == 0)
                        lom.educational.learningresourcetype = null;
                    else if (iReal != lom.educational.learningresourcetype.Length)
                    {
                        V1P2.learningresourcetypeType[] cnew = new Veldabex.Ims.Metadata.V1P2.learningresourcetypeType[iReal];
                        int j = 0;
                        for (int i = 0; i < lom.educational.learningresourcetype.Length; i++)
                            if (lom.educational.learningresourcetype[i] != null)
                                cnew[j++] = lom.educational.learningresourcetype[i];
                        lom.educational.learningresourcetype = cnew;
                    }
                }
                ValidateEducationalInteractivitylevel(ref lom.educational.interactivitylevel);
                ValidateEducationalSemanticdensity(ref lom.educational.semanticdensity);
                if (lom.educational.intendedenduserrole != null)
                {
                    int iReal = 0;
                    for (int i = 0; i < lom.educational.intendedenduserrole.Length; i++)
                    {
                        ValidateEducationalIntendedenduserrole(ref lom.educational.intendedenduserrole[i]);
                        if (lom.educational.intendedenduserrole[i] != null)
                            iReal++;
                    }
                    if (iReal == 0)
                        lom.educational.intendedenduserrole = null;
                    else if (iReal != lom.educational.intendedenduserrole.Length)
                    {
                        V1P2.intendedenduserroleType[] cnew = new Veldabex.Ims.Metadata.V1P2.intendedenduserroleType[iReal];
                        int j = 0;
                        for (int i = 0; i < lom.educational.intendedenduserrole.Length; i++)
                            if (lom.educational.intendedenduserrole[i] != null)
                                cnew[j++] = lom.educational.intendedenduserrole[i];
                        lom.educational.intendedenduserrole = cnew;
                    }
                }
                if (lom.educational.context != null)
                {
                    int iReal = 0;
                    for (int i = 0; i < lom.educational.context.Length; i++)
                    {
                        ValidateEducationalContext(ref lom.educational.context[i]);
                        if (lom.educational.context[i] != null)
                            iReal++;
                    }
                    if (iReal == 0)
                        lom.educational.context = null;
                    else if (iReal != lom.educational.context.Length)
                    {
                        V1P2.contextType[] cnew = new Veldabex.Ims.Metadata.V1P2.contextType[iReal];
                        int j = 0;
                        for (int i = 0; i < lom.educational.context.Length; i++)
                            if (lom.educational.context[i] != null)
                                cnew[j++] = lom.educational.context[i];
                        lom.educational.context = cnew;
                    }
                }
                ValidateEducationalDifficulty(ref lom.educational.difficulty);
            }
            if (lom.rights != null)
            {
                ValidateRightsCost(ref lom.rights.cost);
                ValidateRightsCopyrightandotherrestrictions(ref lom.rights.copyrightandotherrestrictions);
            }
            if (lom.relation != null)
            {
                int iReal = 0;
                foreach (V1P2.relationType rRel in lom.relation)
                {
                    // Relations, and classifications below, are kept only while their kind or
                    // purpose survives.
                    ValidateRelationKind(ref rRel.kind);
                    if (rRel.kind != null)
                        iReal++;
                }
                if (iReal == 0)
                    lom.relation = null;
                else if (iReal != lom.relation.Length)
                {
                    V1P2.relationType[] cnew = new Veldabex.Ims.Metadata.V1P2.relationType[iReal];
                    int j = 0;
                    for (int i = 0; i < lom.relation.Length; i++)
                        if (lom.relation[i].kind != null)
                            cnew[j++] = lom.relation[i];
                    lom.relation = cnew;
                }
            }
            if (lom.classification != null)
            {
                int iReal = 0;
                foreach (V1P2.classificationType rClas in lom.classification)
                {
                    ValidateClassificationPurpose(ref rClas.purpose);
                    if (rClas.purpose != null)
                        iReal++;
                }
                if (iReal == 0)
                    lom.classification = null;
                else if (iReal != lom.classification.Length)
                {
                    V1P2.classificationType[] cnew = new Veldabex.Ims.Metadata.V1P2.classificationType[iReal];
                    int j = 0;
                    for (int i = 0; i < lom.classification.Length; i++)
                        if (lom.classification[i].purpose != null)
                            cnew[j++] = lom.classification[i];
                    lom.classification = cnew;
                }
            }
        }

        /// <summary>
        /// Missing source, langstring, lang id or text throws, with the context path in the
        /// message. Otherwise the result is true only when the text exactly matches
        /// LOM1_0CatalogValues.Source, case included. A false result makes the caller drop the
        /// entry without checking its value.
        /// </summary>
        private bool ValidateSource(V1P2.sourceType source, string context)
        {
            if (source == null || source.langstring == null)
                throw new Exception(string.Format("missing source langstring <{0}>", context));
            if (source.langstring.lang == null || source.langstring.lang.Equals(string.Empty))
                throw new Exception(string.Format("missing source langstring lang id <{0}>", context));
            if (source.langstring.Value == null)
                throw new Exception(string.Format("illegal source (catalog) for <{0}>", context));
            return source.langstring.Value.Equals(LOM1_0CatalogValues.Source);
        }
        /// <summary>
        /// Matches the value against allowedValues ignoring case and, on a match, rewrites it to
        /// the catalog spelling. For example, if the list held "linear", an input of "LINEAR" would
        /// be stored as "linear" and true returned. A missing langstring or lang id throws, a null
        /// text returns false so the caller drops the entry, and any text not in the list throws.
        /// </summary>
        private bool ValidateValue(V1P2.valueType value, string[] allowedValues, string context)
        {
            if (value == null || value.langstring == null)
                throw new Exception(string.Format("missing <langstring> in <value> for <{0}>", context));
            if (value.langstring.lang == null || value.langstring.lang.Equals(string.Empty))
                throw new Exception(string.Format("missing langstring lang id <{0}>", context));

            if (value.langstring.Value == null)
                return false;
            // ToLower uses the current culture on both sides, so the match follows that culture's
            // case rules.
            string s = value.langstring.Value.ToLower();
            foreach (string chk in allowedValues)
            {
                if (chk.ToLower().Equals(s))
                {
                    //correct the case of the value to match that of the catalog
                    value.langstring.Value = chk;
                    return true;
                }
            }
            throw new Exception(string.Format("illegal <value> for <{0}>", context));
        }
        private void ValidateGeneralStructure(ref V1P2.structureType structure)
        {
            if (structure == null)
                return;
            // Each ValidateXxx helper follows this pattern. A null field is left alone, and the ||
            // short-circuits so the value is checked only after the source matched. A false from
            // either check sets the caller's field to null through the ref parameter.
            if (!ValidateSource(structure.source, "general/structure") || !ValidateValue(structure.value, LOM1_0CatalogValues.GeneralStructure, "general/structure"))
                structure = null;
        }
        private void ValidateGeneralAggregationLevel(ref V1P2.aggregationlevelType aggregationlevel)
        {
            if (aggregationlevel == null)
                return;
            if (!ValidateSource(aggregationlevel.source, "general/aggregationlevel") || !ValidateValue(aggregationlevel.value, LOM1_0CatalogValues.GeneralAggregationlevel, "general/aggregationlevel"))
                aggregationlevel = null;
        }
        private void ValidateLifecyleStatus(ref V1P2.statusType status)
        {
            if (status == null)
                return;
            if (!ValidateSource(status.source, "lifecyle/status") || !ValidateValue(status.value, LOM1_0CatalogValues.LifecycleStatus, "lifecyle/status"))
                status = null;
        }
        /// <summary>
        /// Lifecycle and metametadata roles share roleType but are checked against different lists,
        /// LifecycleContributeRole and MetametadataContributeRole.
        /// </summary>
        private void ValidateLifecyleContributeRole(ref V1P2.roleType role)
        {
            if (role == null)
                return;
            if (!ValidateSource(role.source, "lifecyle/role") || !ValidateValue(role.value, LOM1_0CatalogValues.LifecycleContributeRole, "lifecyle/role"))
                role = null;
        }
        private void ValidateMetametadataContributeRole(ref V1P2.roleType role)
        {
            if (role == null)
                return;
            if (!ValidateSource(role.source, "metametadata/role") || !ValidateValue(role.value, LOM1_0CatalogValues.MetametadataContributeRole, "metametadata/role"))
                role = null;
        }
        private void ValidateTechnicalRequirementType(ref V1P2.typeType type)
        {
            if (type == null)
                return;
            if (!ValidateSource(type.source, "technical/requirement/type") || !ValidateValue(type.value, LOM1_0CatalogValues.TechnicalRequirementType, "technical/requirement/type"))
                type = null;
        }
        private void ValidateTechnicalRequirementName(ref V1P2.nameType name)
        {
            if (name == null)
                return;
            if (!ValidateSource(name.source, "technical/requirement/name") || !ValidateValue(name.value, LOM1_0CatalogValues.TechnicalRequirementName, "technical/requirement/name"))
                name = null;
        }
        private void ValidateEducationalInteractivitytype(ref V1P2.interactivitytypeType interactivitytype)
        {
            if (interactivitytype == null)
                return;
            if (!ValidateSource(interactivitytype.source, "educational/interactivitytype") || !ValidateValue(interactivitytype.value, LOM1_0CatalogValues.EducationalInteractivitytype, "educational/interactivitytype"))
                interactivitytype = null;
        }
        private void ValidateEducationalLearningresourcetype(ref V1P2.learningresourcetypeType learningresourcetype)
        {
            if (learningresourcetype == null)
                return;
            if (!ValidateSource(learningresourcetype.source, "educational/learningresourcetype") || !ValidateValue(learningresourcetype.value, LOM1_0CatalogValues.EducationalLearningresourcetype, "educational/learningresourcetype"))
                learningresourcetype = null;
        }
        private void ValidateEducationalInteractivitylevel(ref V1P2.interactivitylevelType interactivitylevel)
        {
            if (interactivitylevel == null)
                return;
            if (!ValidateSource(interactivitylevel.source, "educational/interactivitylevel") || !ValidateValue(interactivitylevel.value, LOM1_0CatalogValues.EducationalInteractivitylevel, "educational/interactivitylevel"))
                interactivitylevel = null;
        }
        private void ValidateEducationalSemanticdensity(ref V1P2.semanticdensityType semanticdensity)
        {
            if (semanticdensity == null)
                return;
            if (!ValidateSource(semanticdensity.source, "educational/semanticdensity") || !ValidateValue(semanticdensity.value, LOM1_0CatalogValues.EducationalSemanticdensity, "educational/semanticdensity"))
                semanticdensity = null;
        }
        private void ValidateEducationalIntendedenduserrole(ref V1P2.intendedenduserroleType intendedenduserrole)
        {
            if (intendedenduserrole == null)
                return;
            if (!ValidateSource(intendedenduserrole.source, "educational/intendedenduserrole") || !ValidateValue(intendedenduserrole.value, LOM1_0CatalogValues.EducationalIntendedenduserrole, "educational/intendedenduserrole"))
                intendedenduserrole = null;
        }
        private void ValidateEducationalContext(ref V1P2.contextType context)
        {
            if (context == null)
                return;
            if (!ValidateSource(context.source, "educational/context") || !ValidateValue(context.value, LOM1_0CatalogValues.EducationalContext, "educational/context"))
                context = null;
        }
        private void ValidateEducationalDifficulty(ref V1P2.difficultyType difficulty)
        {
            if (difficulty == null)
                return;
            if (!ValidateSource(difficulty.source, "educational/difficulty") || !ValidateValue(difficulty.value, LOM1_0CatalogValues.EducationalDifficulty, "educational/difficulty"))
                difficulty = null;
        }
        private void ValidateRightsCost(ref V1P2.costType cost)
        {
            if (cost == null)
                return;
            if (!ValidateSource(cost.source, "rights/cost") || !ValidateValue(cost.value, LOM1_0CatalogValues.RightsCost, "rights/cost"))
                cost = null;
        }
        private void ValidateRightsCopyrightandotherrestrictions(ref V1P2.copyrightandotherrestrictionsType copyrightandotherrestrictions)
        {
            if (copyrightandotherrestrictions == null)
                return;
            if (!ValidateSource(copyrightandotherrestrictions.source, "rights/copyrightandotherrestrictions") || !ValidateValue(copyrightandotherrestrictions.value, LOM1_0CatalogValues.RightsCopyrightandotherrestrictions, "rights/copyrightandotherrestrictions"))
                copyrightandotherrestrictions = null;
        }
        private void ValidateRelationKind(ref V1P2.kindType kind)
        {
            if (kind == null)
                return;
            if (!ValidateSource(kind.source, "relation/kind") || !ValidateValue(kind.value, LOM1_0CatalogValues.RelationKind, "relation/kind"))
                kind = null;
        }
        private void ValidateClassificationPurpose(ref V1P2.purposeType purpose)
        {
            if (purpose == null)
                return;
            if (!ValidateSource(purpose.source, "classification/purpose") || !ValidateValue(purpose.value, LOM1_0CatalogValues.ClassificationPurpose, "classification/purpose"))
                purpose = null;
        }

        /// <summary>
        /// These reporting helpers forward to the view only when one was supplied; otherwise
        /// errors, warnings and progress are discarded.
        /// </summary>
        protected void AppendError(Exception exc)
        {
            if (view != null)
                view.AppendError(exc);
        }

        protected void AppendWarning(string warning)
        {
            if (view != null)
                view.AppendWarning(warning);
        }

        protected void Progressed()
        {
            if (view != null)
                view.Progressed();
        }

        /// <summary>
        /// Write-only; the value goes straight to the view and is not kept in this class.
        /// </summary>
        protected int ProgressMax
        {
            set
            {
                if (view != null)
                    view.ProgressMax = value;
            }
        }

        protected int ProgressValue
        {
            set
            {
                if (view != null)
                    view.ProgressValue = value;
            }
        }

        /// <summary>
        /// Serializes the manifest kept by the last Import, including any normalization done to its
        /// LOM, to a new or overwritten file. Returns false if nothing has been imported.
        /// </summary>
        public bool WriteManifestToFile(string sPathFullDestination)
        {
            if (m_rManifest != null)
            {
                IMSXMLSerializer serializer = new IMSXMLSerializer(typeof(V1P1.manifestType));
                StreamWriter streamw = File.CreateText(sPathFullDestination);
                StringWriter strw = new StringWriter();
                serializer.Serialize(strw, m_rManifest);
                streamw.Write(strw.ToString());
                streamw.Close();
                return true;
            }
            return false;
        }
    }
}
