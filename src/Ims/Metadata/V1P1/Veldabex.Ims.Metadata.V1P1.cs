/*
 * Maps an XML learning-object metadata record onto plain classes that
 * System.Xml.Serialization.XmlSerializer reads and writes. recordType is the document root; its
 * fields hold section classes, which hold smaller nodes down to langstringType, the
 * language-tagged text leaf used almost everywhere. Most nodes also carry an extensionType that
 * keeps any extra child elements as raw XML. The classes have no methods or shared state. Reading
 * fills public fields from matching elements, and writing emits non-null fields back as elements,
 * so a null field or array simply produces no element.
 */
namespace Veldabex.Ims.Metadata.V1P1 {
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Root of a serialized document, named &lt;record&gt;. Single sections such as general or
    /// lifecycle are one child element each. The relation, annotation and classification arrays use
    /// XmlElement, so each item is a repeated sibling directly under &lt;record&gt; with no wrapper
    /// element. For example, two &lt;annotation&gt; children read into an array of length 2.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("record", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class recordType {
        
        /// <summary>
        /// With no name argument the element takes the field's name, so renaming this field changes
        /// the XML it binds to. The fields below that pass an explicit name keep their element name
        /// even if the field is renamed.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public metametadataType metametadata;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public generalType general;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public lifecycleType lifecycle;
        
        [System.Xml.Serialization.XmlElementAttribute("technical", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public technicalType technical;
        
        [System.Xml.Serialization.XmlElementAttribute("educational", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public educationalType educational;
        
        [System.Xml.Serialization.XmlElementAttribute("rights", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public rightsType rights;
        
        /// <summary>
        /// Flat array: every &lt;relation&gt; child of &lt;record&gt; becomes one item, in document
        /// order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("relation", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public relationType[] relation;
        
        [System.Xml.Serialization.XmlElementAttribute("annotation", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public annotationType[] annotation;
        
        [System.Xml.Serialization.XmlElementAttribute("classification", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public classificationType[] classification;
    }
    
    /// <summary>
    /// One remark attached to the record, made up of who (centity), when (date), a description and
    /// extensions. Each part is optional, and a missing child element leaves its field null.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("annotation", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class annotationType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public centityType centity;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public dateType date;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public descriptionType description;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// Identifies a person or body. The vcard element's text is kept verbatim as a string, and
    /// nothing here parses or checks its content.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("centity", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class centityType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string vcard;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// Catch-all node that lets arbitrary extra markup pass through a read and a write without a
    /// mapped class.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("extension", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class extensionType {
        /// <summary>
        /// XmlAnyElement with no name collects every child element of &lt;extension&gt; not bound
        /// to another member as DOM nodes. Since the class has no other members, that means all
        /// child elements. On write the same elements are emitted again. Items is the only place
        /// extension content lives.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Items;
    }
    
    /// <summary>
    /// Leaf text in one language. For example, &lt;langstring
    /// xml:lang="de"&gt;Mathematik&lt;/langstring&gt; reads as lang "de" and Value "Mathematik".
    /// Most multilingual fields in both namespaces are arrays of this type.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("langstring", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class langstringType {
        
        /// <summary>
        /// Bound to the W3C XML namespace, so this maps to the reserved xml:lang attribute, not to
        /// an unprefixed lang attribute. An unprefixed lang= in the input leaves this null. A null
        /// value writes no attribute.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("lang", Namespace="http://www.w3.org/XML/1998/namespace")]
        public string lang;
        
        /// <summary>
        /// XmlText binds the element's character content, so the text sits directly inside
        /// &lt;langstring&gt; with no child element.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }

    /// <summary>
    /// Multilingual free text. Each &lt;langstring&gt; child is one translation, repeated as
    /// siblings with no wrapper, so an English and a German text give an array of two.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("description", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class descriptionType {
        
        [System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType[] langstring;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// Point in time given as a calendar date, as durtime text, or both, optionally with a
    /// description. All parts are independent and may each be absent.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("date", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class dateType {
        
        /// <summary>
        /// DataType "date" makes the serializer read and write only the calendar day in yyyy-MM-dd
        /// form. A time-of-day component set on this value is not written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None, DataType="date")]
        public System.DateTime datetime;

        /// <summary>
        /// XmlSerializer's Specified companion: datetime is written only while this is true, and
        /// reading sets it true only when a &lt;datetime&gt; element was present. DateTime is a
        /// value type and can't be null, so this flag is the only way to tell an absent date from
        /// DateTime.MinValue.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool datetimeSpecified;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public descriptionType description;
        
        /// <summary>
        /// Held as raw text. This class does no parsing or format checking, so callers must
        /// interpret it.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string durtime;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// Pairs a catalogue string with a multilingual entry value; general and metametadata both hold
    /// arrays of these.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("catalogentry", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class catalogentryType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string catalogue;
        
        /// <summary>
        /// XmlArrayItem with no XmlArray creates a wrapper element named after the field. For
        /// example,
        /// &lt;entry&gt;&lt;langstring&gt;a&lt;/langstring&gt;&lt;langstring&gt;b&lt;/langstring&gt;&lt;/entry&gt;
        /// reads into an array of two. Bare &lt;langstring&gt; elements placed directly under
        /// &lt;catalogentry&gt; are not picked up by this member.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
        public langstringType[] entry;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// Places the record in one or more taxonomies for a stated purpose, with optional description
    /// and keywords.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("classification", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class classificationType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public purposeType purpose;
        
        /// <summary>
        /// Flat array: each &lt;taxonpath&gt; sibling is a separate path, in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("taxonpath", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public taxonpathType[] taxonpath;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public descriptionType description;
        
        [System.Xml.Serialization.XmlElementAttribute("keywords", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public keywordsType[] keywords;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// Holds exactly one langstring, so unlike descriptionType it cannot carry several
    /// translations.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("purpose", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class purposeType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType langstring;
    }

    /// <summary>
    /// One path through a classification scheme. source is kept as text, and the taxon steps are
    /// repeated &lt;taxon&gt; siblings whose array order follows document order.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("taxonpath", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class taxonpathType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string source;
        
        [System.Xml.Serialization.XmlElementAttribute("taxon", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public taxonType[] taxon;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// One step of a taxon path: an id as plain text plus a label in one or more languages.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("taxon", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class taxonType {
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string id;
        /// <summary>
        /// Same wrapper pattern as catalogentryType.entry: the langstrings sit inside an
        /// &lt;entry&gt; element, not directly under &lt;taxon&gt;.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
        public langstringType[] entry;     
    }

    /// <summary>
    /// Holds a single langstring. Several keywords are expressed by repeating &lt;keywords&gt;
    /// elements, which generalType and classificationType collect as arrays.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("keywords", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class keywordsType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType langstring;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }
    
    /// <summary>
    /// One contribution: a role, any number of entities sharing that role, and one date for all of
    /// them.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("contribute", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class contributeType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public roleType role;
        
        /// <summary>
        /// Repeated &lt;centity&gt; siblings, so several contributors in the same role share one
        /// role and date.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("centity", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public centityType[] centity;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public dateType date;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// Role as a single language-tagged value, with room for extensions.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("role", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class roleType {
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType langstring;        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }
    
    /// <summary>
    /// Multilingual coverage text, with the same flat-sibling layout as descriptionType.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("coverage", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class coverageType {
        
        [System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType[] langstring;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }
    
    /// <summary>
    /// Same shape as dateType, with the same date-only datetime and Specified flag, but with
    /// durtime placed before description.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("duration", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class durationType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None, DataType="date")]
        public System.DateTime datetime;

        /// <summary>
        /// Same Specified pattern as dateType.datetimeSpecified: without it set to true, datetime
        /// is not written.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool datetimeSpecified;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string durtime;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public descriptionType description;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// Groups teaching-related properties that use three different XML shapes. Some arrays are flat
    /// siblings (learningresourcetype, language), some are arrays wrapped in an element named after
    /// the field (interactivitylevel and similar), and some are integer-typed strings.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("educational", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class educationalType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public interactivitytypeType interactivitytype;
        
        /// <summary>
        /// Flat array: each &lt;learningresourcetype&gt; sibling carries its own set of
        /// langstrings.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("learningresourcetype", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public learningresourcetypeType[] learningresourcetype;
        
        /// <summary>
        /// Wrapped array: the XML is
        /// &lt;interactivitylevel&gt;&lt;langstring&gt;…&lt;/langstring&gt;&lt;/interactivitylevel&gt;,
        /// one wrapper with any number of langstring items.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
        public langstringType[] interactivitylevel;
        
        /// <summary>
        /// Labeled xs:integer but stored as a string, so the text passes through as written. This
        /// class applies no numeric parse or range, and callers must convert it themselves.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None, DataType="integer")]
        public string semanticdensity;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
        public langstringType[] intendedenduserrole;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
        public langstringType[] learningcontext;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
        public langstringType[] typicalagerange;
        
        /// <summary>
        /// Same integer-as-string handling as semanticdensity.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None, DataType="integer")]
        public string difficulty;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public typicallearningtimeType typicallearningtime;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public descriptionType description;
        
        /// <summary>
        /// Flat array of plain text: two &lt;language&gt; children give a two-element string array.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("language", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string[] language;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// Holds one langstring and has no extension field.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("interactivitytype", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class interactivitytypeType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType langstring;
    }

    [System.Xml.Serialization.XmlRootAttribute("learningresourcetype", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class learningresourcetypeType {
        
        [System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType[] langstring;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// Like durationType, but with no extension member, so any &lt;extension&gt; inside
    /// &lt;typicallearningtime&gt; is not bound to a field.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("typicallearningtime", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class typicallearningtimeType {
        
        /// <summary>
        /// Date-only like the other datetime fields: only yyyy-MM-dd is written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None, DataType="date")]
        public System.DateTime datetime;

        /// <summary>
        /// Controls whether datetime is written and records whether it was read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool datetimeSpecified;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string durtime;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public descriptionType description;
    }

    /// <summary>
    /// Holds only langstrings as flat siblings, with no extension.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("format", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class formatType {
        
        [System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType[] langstring;
    }

    /// <summary>
    /// Core descriptive section. Several of its parts repeat as flat siblings (catalogentry,
    /// language, description, keywords, coverage), while structure uses a wrapper element.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("general", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class generalType {
        
        /// <summary>
        /// identifierType has no members, so only the presence of &lt;identifier&gt; is represented
        /// here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public identifierType identifier;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public titleType title;
        
        [System.Xml.Serialization.XmlElementAttribute("catalogentry", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public catalogentryType[] catalogentry;
        
        [System.Xml.Serialization.XmlElementAttribute("language", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string[] language;
        
        [System.Xml.Serialization.XmlElementAttribute("description", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public descriptionType[] description;
        
        [System.Xml.Serialization.XmlElementAttribute("keywords", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public keywordsType[] keywords;
        
        [System.Xml.Serialization.XmlElementAttribute("coverage", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public coverageType[] coverage;
        
        /// <summary>
        /// Wrapped array: the XML is
        /// &lt;structure&gt;&lt;langstring&gt;…&lt;/langstring&gt;&lt;/structure&gt;.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
        public langstringType[] structure;
        
        /// <summary>
        /// Integer-typed text kept as a string with no numeric conversion here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None, DataType="integer")]
        public string aggregationlevel;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }
    
    /// <summary>
    /// Has no members, so reading gives a non-null instance whose inner text and child elements are
    /// not stored. Writing a non-null instance emits an empty &lt;identifier/&gt;.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("identifier", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class identifierType {
    }

    /// <summary>
    /// Title in one or more languages as flat langstring siblings, plus extensions.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("title", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class titleType {
        
        [System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType[] langstring;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// Multilingual remarks as flat langstring siblings, plus extensions.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("installationremarks", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class installationremarksType {
        
        [System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType[] langstring;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// Flat langstring array with no extension.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("kind", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class kindType {
        
        [System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType[] langstring;
    }
    
    /// <summary>
    /// Lifecycle data. version and status are wrapped langstring arrays, and contribute repeats as
    /// flat siblings.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("lifecycle", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class lifecycleType {
        
        /// <summary>
        /// Wrapped array: the XML is
        /// &lt;version&gt;&lt;langstring&gt;…&lt;/langstring&gt;&lt;/version&gt;, not a plain
        /// version string.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
        public langstringType[] version;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
        public langstringType[] status;
        
        [System.Xml.Serialization.XmlElementAttribute("contribute", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public contributeType[] contribute;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }
    
    /// <summary>
    /// Text plus an optional unqualified type attribute. For example, &lt;location
    /// type="URI"&gt;abc&lt;/location&gt; reads as type "URI" and Value "abc". A null type writes
    /// no attribute.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("location", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class locationType {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }

    /// <summary>
    /// Describes the metadata record itself: an identifier, catalog entries, contributors, schemes,
    /// one language and extensions.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("metametadata", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class metametadataType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public identifierType identifier;
        
        [System.Xml.Serialization.XmlElementAttribute("catalogentry", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public catalogentryType[] catalogentry;
        
        [System.Xml.Serialization.XmlElementAttribute("contribute", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public contributeType[] contribute;
        
        /// <summary>
        /// Flat array of plain strings: each &lt;metadatascheme&gt; sibling adds one item.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("metadatascheme", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string[] metadatascheme;
        
        /// <summary>
        /// A single language string, unlike the repeated language arrays in generalType and
        /// educationalType.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string language;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// Holds a single langstring.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("name", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class nameType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType langstring;
    }

    /// <summary>
    /// One langstring plus extensions.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("otherplatformrequirements", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class otherplatformrequirementsType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType langstring;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }
}
