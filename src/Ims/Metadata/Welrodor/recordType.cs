/*
 * Maps a metadata record onto plain classes for XmlSerializer: recordType holds one object per
 * section, the sections hold plain strings, nested types and arrays, and text with a language
 * travels as langstringType, an xml:lang attribute plus element text. Apart from that lang
 * attribute no member names a namespace of its own, so every element is read and written in the
 * namespace of the record element. Each section has an extension that keeps child elements raw,
 * and every type carries a root attribute so it can also be serialized on its own.
 */
namespace Veldabex.Ims.Metadata.Welrodor {
    using System.Xml.Serialization;
    
    
    // Binding of the maker's IMS metadata 1.1 record (x-schema:IMS_METADATAv1p1.xdr), the metadata of
    // Welrodor (VIWIS) content packages 1.0. The namespace comes from the element that holds the record.
    [System.Xml.Serialization.XmlRootAttribute("record", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class recordType {
        
        /// <summary>
        /// XmlSerializer writes these fields in their declared order, so moving a field changes the
        /// element order of written records; a section left null is omitted when writing.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public metametadataType metametadata;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public generalType general;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public lifecycleType lifecycle;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public technicalType technical;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public rightsType rights;
        
        /// <summary>
        /// Each relation element becomes one array entry, and the entries are written back as
        /// repeated relation elements with no wrapper.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("relation", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public relationType[] relation;
    }

    /// <summary>
    /// generalType mixes two array styles: fields with XmlElement, such as language or description,
    /// are repeated elements directly inside general, while structure, having only XmlArrayItem, is
    /// one wrapper element with langstring children.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("general", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class generalType {
        
        /// <summary>
        /// identifier is taken as the plain text of the element, as a string rather than as
        /// identifierType.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string identifier;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public titleType title;
        
        [System.Xml.Serialization.XmlElementAttribute("catalogentry", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public catalogentryType[] catalogentry;
        
        /// <summary>
        /// Two language elements such as
        /// &lt;language&gt;de&lt;/language&gt;&lt;language&gt;en&lt;/language&gt; read as the array
        /// { "de", "en" }.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("language", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string[] language;
        
        [System.Xml.Serialization.XmlElementAttribute("description", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public descriptionType[] description;
        
        /// <summary>
        /// Each keywords element holds one langstring, so three keywords in a record appear as
        /// three keywords elements and three entries in this array.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("keywords", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public keywordsType[] keywords;
        
        [System.Xml.Serialization.XmlElementAttribute("coverage", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public coverageType[] coverage;
        
        /// <summary>
        /// The field name becomes the wrapper: &lt;structure&gt;&lt;langstring
        /// xml:lang="en"&gt;Linear&lt;/langstring&gt;&lt;/structure&gt; reads as one langstringType
        /// with lang "en" and Value "Linear"; with IsNullable false, null entries are left out when
        /// writing.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
        public langstringType[] structure;
        
        /// <summary>
        /// aggregationlevel stays element text; nothing checks while reading that it is a number.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string aggregationlevel;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public authorType author;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public versionType version;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public viwisdateType date;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public terminationdateType terminationdate;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public difficultyType difficulty;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public intendedenduserroleType intendedenduserrole;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public viwistypicallearningtimeType typicallearningtime;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public viwislearningressourcetypeType learningressourcetype;
        
        /// <summary>
        /// Any element inside extension is kept unparsed by extensionType, whatever its name.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// A title may carry several langstring children, one per language, each with its own xml:lang.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("title", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class titleType {
        
        [System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType[] langstring;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    [System.Xml.Serialization.XmlRootAttribute("langstring", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class langstringType {
        
        /// <summary>
        /// Placed in the XML namespace, the attribute reads and writes as xml:lang, a prefix that
        /// is bound in every document without a declaration.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://www.w3.org/XML/1998/namespace")]
        public string lang;
        
        /// <summary>
        /// Value takes the element's text: &lt;langstring xml:lang="de"&gt;Intro&lt;/langstring&gt;
        /// gives lang "de" and Value "Intro".
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }

    [System.Xml.Serialization.XmlRootAttribute("extension", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class extensionType {
        /// <summary>
        /// XmlAnyElement collects every child element, whatever its name or namespace, as an
        /// XmlElement in document order; on writing, the elements are emitted in array order.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Items;
    }

    [System.Xml.Serialization.XmlRootAttribute("description", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class descriptionType {
        
        /// <summary>
        /// The langstrings give one description in several languages; several separate descriptions
        /// come as several description elements in generalType.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType[] langstring;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    [System.Xml.Serialization.XmlRootAttribute("catalogentry", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class catalogentryType {
        
        /// <summary>
        /// catalog names the catalog that the entries belong to, kept as text.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string catalog;
        
        [System.Xml.Serialization.XmlElementAttribute("entry", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public entryType[] entry;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    [System.Xml.Serialization.XmlRootAttribute("keywords", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class keywordsType {
        
        /// <summary>
        /// Unlike title and description, keywords maps a single langstring, not an array.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType langstring;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }
    
    [System.Xml.Serialization.XmlRootAttribute("coverage", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class coverageType {
        
        [System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType[] langstring;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    [System.Xml.Serialization.XmlRootAttribute("lifecycle", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class lifecycleType {
        
        /// <summary>
        /// version and status both use the wrapper form: each is one element holding langstring
        /// children, so two language versions of a status are two langstrings inside one status
        /// element.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
        public langstringType[] version;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
        public langstringType[] status;
        
        /// <summary>
        /// Each contribute element is one contribution pairing a role with the entities and the
        /// date it concerns; several contributions are several contribute elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("contribute", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public contributeType[] contribute;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    [System.Xml.Serialization.XmlRootAttribute("contribute", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class contributeType {
        
        /// <summary>
        /// role holds a single langstring, not an array.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public roleType role;
        
        /// <summary>
        /// Each centity element adds one entity to this contribution.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("centity", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public centityType[] centity;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public dateType date;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    [System.Xml.Serialization.XmlRootAttribute("role", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class roleType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType langstring;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    [System.Xml.Serialization.XmlRootAttribute("centity", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class centityType {
        
        /// <summary>
        /// vcard is kept as the element's text; nothing here parses its content.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string vcard;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    [System.Xml.Serialization.XmlRootAttribute("date", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class dateType {
        
        /// <summary>
        /// datetime is kept as element text with no date parsing, so any format in the document
        /// passes through unchanged on reading and writing.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string datetime;
        
        /// <summary>
        /// Both datetime and description are optional; a date may give either, both or neither.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public descriptionType description;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    [System.Xml.Serialization.XmlRootAttribute("identifier", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class identifierType {
        
        /// <summary>
        /// The whole element text becomes Value; identifierType has no attributes or children.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }

    [System.Xml.Serialization.XmlRootAttribute("location", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class locationType {
        
        /// <summary>
        /// type comes from an attribute and Value from the text: &lt;location
        /// type="URI"&gt;a.htm&lt;/location&gt; gives type "URI" and Value "a.htm".
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }

    [System.Xml.Serialization.XmlRootAttribute("installationremarks", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class installationremarksType {
        
        /// <summary>
        /// Remarks may be given in several languages, one langstring each.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType[] langstring;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    [System.Xml.Serialization.XmlRootAttribute("duration", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class durationType {
        
        /// <summary>
        /// datetime and durtime sit side by side as strings; the document decides which one is
        /// present, and neither is parsed while reading.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string datetime;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string durtime;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public descriptionType description;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }
}
