/*
 * Classes that XmlSerializer maps to a lom metadata record in the V1P2 layout. lomType is the
 * root, each of its fields holds one section class, and the sections nest down to langstringType,
 * which carries the text and its xml:lang. A field with no attribute maps to a child element named
 * after the field. XmlElement on an array gives repeated siblings with no wrapper, while
 * XmlArrayItem gives one wrapper element named after the field with langstring children. Many
 * section classes also carry Any and Text fields, so unknown child elements and loose text are
 * captured on read instead of being lost, and many leaf classes share one source and value shape
 * that differs only in element name.
 */
namespace Veldabex.Ims.Metadata.V1P2
{
	using System.Xml.Serialization;

	/// <summary>
	/// Root of the record. Each single section field is null when its element is absent, and
	/// relation, annotation and classification repeat as sibling elements directly under lom.
	/// </summary>
	[System.Xml.Serialization.XmlRootAttribute("lom", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class lomType
	{
		
		public generalType general;
		
		public lifecycleType lifecycle;
		
		public metametadataType metametadata;
		
		public technicalType technical;
		
		public educationalType educational;
		
		public rightsType rights;
		
		[System.Xml.Serialization.XmlElementAttribute("relation")]
		public relationType[] relation;
		
		[System.Xml.Serialization.XmlElementAttribute("annotation")]
		public annotationType[] annotation;
		
		[System.Xml.Serialization.XmlElementAttribute("classification")]
		public classificationType[] classification;
		
		/// <summary>
		/// Collects attributes on lom that match no field, so they are kept on read and written
		/// back on serialize.
		/// </summary>
		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public System.Xml.XmlAttribute[] AnyAttr;
	}

	/// <summary>
	/// A vocabulary pair in which source names the vocabulary and value holds the chosen term, each
	/// wrapping one langstring; purpose, role, status, structure and the other source and value
	/// classes below have this same shape.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("aggregationlevel", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class aggregationlevelType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("source", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class sourceType
	{
		
		/// <summary>
		/// A single field, so this class holds one langstring, mapped to a child element named
		/// after the field.
		/// </summary>
		public langstringType langstring;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("langstring", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class langstringType
	{
		
		/// <summary>
		/// Bound to the XML namespace, so it reads and writes as xml:lang; when it is null, the
		/// attribute is left out.
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://www.w3.org/XML/1998/namespace")]
		public string lang;
		
		/// <summary>
		/// The element's text content; with XmlText the whole text of the langstring lands in this
		/// one string.
		/// </summary>
		[System.Xml.Serialization.XmlTextAttribute()]
		public string Value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("value", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class valueType
	{
		
		public langstringType langstring;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("annotation", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class annotationType
	{
		
		/// <summary>
		/// The annotating person is kept as a vcard string and is not parsed here.
		/// </summary>
		public personType person;
		
		public dateType date;
		
		/// <summary>
		/// XmlArrayItem makes description one wrapper element whose langstring children fill this
		/// array; the same pattern recurs for every langstringType[] field with XmlArrayItem below.
		/// </summary>
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", IsNullable=false)]
		public langstringType[] description;
		
		/// <summary>
		/// Receives child elements that match none of the named fields, so extension content
		/// survives a read followed by a write.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlNode[] Any;
		
		/// <summary>
		/// Receives text nodes mixed in among the child elements, with one entry for each run of
		/// text.
		/// </summary>
		[System.Xml.Serialization.XmlTextAttribute()]
		public string[] Text;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("person", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class personType
	{
		
		public string vcard;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("date", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class dateType
	{
		
		/// <summary>
		/// Kept as a string, so the serializer neither checks nor converts its date format; callers
		/// must parse it themselves.
		/// </summary>
		public string datetime;
		
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", IsNullable=false)]
		public langstringType[] description;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("catalogentry", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class catalogentryType
	{
		
		/// <summary>
		/// The catalog name is plain text, while entry wraps langstrings, so one entry can hold the
		/// same identifier in several languages.
		/// </summary>
		public string catalog;
		
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", IsNullable=false)]
		public langstringType[] entry;
		
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlNode[] Any;
		
		[System.Xml.Serialization.XmlTextAttribute()]
		public string[] Text;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("centity", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class centityType
	{
		
		/// <summary>
		/// A contributor held as raw vcard text, with the same shape as personType.
		/// </summary>
		public string vcard;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("classification", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class classificationType
	{
		
		public purposeType purpose;
		
		/// <summary>
		/// Each taxonpath repeats as a sibling element, and one classification can list several
		/// paths through its taxonomies.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("taxonpath")]
		public taxonpathType[] taxonpath;
		
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", IsNullable=false)]
		public langstringType[] description;
		
		/// <summary>
		/// Each keyword element holds its own langstrings directly, so two keyword elements give
		/// two array entries.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("keyword", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public keywordType[] keyword;
		
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlNode[] Any;
		
		[System.Xml.Serialization.XmlTextAttribute()]
		public string[] Text;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("purpose", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class purposeType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("taxonpath", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class taxonpathType
	{
		
		/// <summary>
		/// source names the taxonomy, and taxon is the top of a chain that nests one level per
		/// taxon element.
		/// </summary>
		public sourceType source;
		
		public taxonType taxon;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("taxon", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class taxonType
	{
		
		public string id;
		
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", IsNullable=false)]
		public langstringType[] entry;
		
		/// <summary>
		/// Recursive: a taxon with id A that contains a taxon with id B describes the path A then
		/// B, and a null taxon ends the chain; depth follows the XML nesting.
		/// </summary>
		public taxonType taxon;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("context", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class contextType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("contribute", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class contributeType
	{
		
		public roleType role;
		
		/// <summary>
		/// A contribution can name several entities, with one centity element per array entry and
		/// no wrapper.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("centity")]
		public centityType[] centity;
		
		public dateType date;
		
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlNode[] Any;
		
		[System.Xml.Serialization.XmlTextAttribute()]
		public string[] Text;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("role", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class roleType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("copyrightandotherrestrictions", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class copyrightandotherrestrictionsType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("cost", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class costType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlRootAttribute("coverage", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class coverageType
	{
		
		/// <summary>
		/// The langstring elements sit directly inside coverage with no wrapper, the same shape as
		/// keyword, description and typicalagerange.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public langstringType[] langstring;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("difficulty", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class difficultyType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("educational", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class educationalType
	{
		
		public interactivitytypeType interactivitytype;
		
		/// <summary>
		/// Repeated learningresourcetype elements, each a source and value pair, fill this array in
		/// document order.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("learningresourcetype")]
		public learningresourcetypeType[] learningresourcetype;
		
		public interactivitylevelType interactivitylevel;
		
		public semanticdensityType semanticdensity;
		
		[System.Xml.Serialization.XmlElementAttribute("intendedenduserrole")]
		public intendedenduserroleType[] intendedenduserrole;
		
		[System.Xml.Serialization.XmlElementAttribute("context")]
		public contextType[] context;
		
		/// <summary>
		/// typicalagerange is free text in langstrings rather than numbers, so no range is checked
		/// here.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("typicalagerange", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public typicalagerangeType[] typicalagerange;
		
		public difficultyType difficulty;
		
		public typicallearningtimeType typicallearningtime;
		
		/// <summary>
		/// Unlike general, which repeats whole description elements, this maps to a single
		/// description wrapper holding all its langstrings.
		/// </summary>
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", IsNullable=false)]
		public langstringType[] description;
		
		/// <summary>
		/// Each language is a separate element with plain string content, not a langstring.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("language")]
		public string[] language;
		
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlNode[] Any;
		
		[System.Xml.Serialization.XmlTextAttribute()]
		public string[] Text;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("interactivitytype", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class interactivitytypeType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlRootAttribute("typicalagerange", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class typicalagerangeType
	{
		
		[System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public langstringType[] langstring;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("learningresourcetype", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class learningresourcetypeType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("interactivitylevel", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class interactivitylevelType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("semanticdensity", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class semanticdensityType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("intendedenduserrole", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class intendedenduserroleType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("typicallearningtime", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class typicallearningtimeType
	{
		
		/// <summary>
		/// A duration kept as an unparsed string, with an optional langstring description in a
		/// wrapper.
		/// </summary>
		public string datetime;
		
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", IsNullable=false)]
		public langstringType[] description;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("general", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class generalType
	{
		
		/// <summary>
		/// A plain string here, whereas V1P1 resources use an identifierType object.
		/// </summary>
		public string identifier;
		
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", IsNullable=false)]
		public langstringType[] title;
		
		[System.Xml.Serialization.XmlElementAttribute("catalogentry")]
		public catalogentryType[] catalogentry;
		
		[System.Xml.Serialization.XmlElementAttribute("language")]
		public string[] language;
		
		/// <summary>
		/// Each description element becomes a descriptionType holding its own langstrings, so two
		/// description elements give two array entries rather than one merged list.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("description", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public descriptionType[] description;
		
		[System.Xml.Serialization.XmlElementAttribute("keyword", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public keywordType[] keyword;
		
		[System.Xml.Serialization.XmlElementAttribute("coverage", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public coverageType[] coverage;
		
		/// <summary>
		/// structure and aggregationlevel are source and value pairs read as single elements; when
		/// absent, they stay null.
		/// </summary>
		public structureType structure;
		
		public aggregationlevelType aggregationlevel;
		
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlNode[] Any;
		
		[System.Xml.Serialization.XmlTextAttribute()]
		public string[] Text;
	}

	[System.Xml.Serialization.XmlRootAttribute("keyword", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class keywordType
	{
		
		[System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public langstringType[] langstring;
	}

	[System.Xml.Serialization.XmlRootAttribute("description", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class descriptionType
	{
		
		[System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public langstringType[] langstring;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("structure", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class structureType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("kind", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class kindType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("lifecycle", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class lifecycleType
	{
		
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", IsNullable=false)]
		public langstringType[] version;
		
		public statusType status;
		
		/// <summary>
		/// Repeated contribute elements, each with a role, entities and a date, fill this array.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("contribute")]
		public contributeType[] contribute;
		
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlNode[] Any;
		
		[System.Xml.Serialization.XmlTextAttribute()]
		public string[] Text;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("status", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class statusType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("location", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class locationType
	{
		
		/// <summary>
		/// Read and written as an attribute. DefaultValue only lets the serializer omit the
		/// attribute when the field equals URI; it does not assign URI to a new instance or to a
		/// read without the attribute.
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(locationTypeType.URI)]
		public locationTypeType type;
		
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlNode[] Any;
		
		/// <summary>
		/// The location itself arrives as text content, collected here rather than in a named
		/// field.
		/// </summary>
		[System.Xml.Serialization.XmlTextAttribute()]
		public string[] Text;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("metametadata", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class metametadataType
	{
		
		public string identifier;
		
		[System.Xml.Serialization.XmlElementAttribute("catalogentry")]
		public catalogentryType[] catalogentry;
		
		[System.Xml.Serialization.XmlElementAttribute("contribute")]
		public contributeType[] contribute;
		
		/// <summary>
		/// Repeated metadatascheme elements, each a plain string, so a record can declare several
		/// schemes.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("metadatascheme")]
		public string[] metadatascheme;
		
		/// <summary>
		/// A single string here, whereas general and educational take a language array.
		/// </summary>
		public string language;
		
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlNode[] Any;
		
		[System.Xml.Serialization.XmlTextAttribute()]
		public string[] Text;
	}

	/// <summary>
	/// Differs from the V1P1 technicalType: format is a run of plain strings, size is an int, and
	/// requirement elements take the singular name.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("technical", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class technicalType
	{
		
		[System.Xml.Serialization.XmlElementAttribute("format")]
		public string[] format;
		
		/// <summary>
		/// Held as an int rather than the long used in V1P1; with sizeSpecified false, the size
		/// element is neither written nor treated as read.
		/// </summary>
		public int size;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool sizeSpecified;
		
		[System.Xml.Serialization.XmlElementAttribute("location")]
		public locationType[] location;
		
		/// <summary>
		/// Each requirement element becomes one entry with no wrapper, and the field stays null
		/// when none are present.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("requirement")]
		public requirementType[] requirement;
		
		/// <summary>
		/// installationremarks and otherplatformrequirements are each one wrapper element of
		/// langstrings, not separate classes as in V1P1.
		/// </summary>
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", IsNullable=false)]
		public langstringType[] installationremarks;
		
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", IsNullable=false)]
		public langstringType[] otherplatformrequirements;
		
		public durationType duration;
		
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlNode[] Any;
		
		[System.Xml.Serialization.XmlTextAttribute()]
		public string[] Text;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("requirement", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class requirementType
	{
		
		public typeType type;
		
		public nameType name;
		
		/// <summary>
		/// Both version bounds are raw strings; nothing here compares them or checks that the
		/// minimum precedes the maximum.
		/// </summary>
		public string minimumversion;
		
		public string maximumversion;
		
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlNode[] Any;
		
		[System.Xml.Serialization.XmlTextAttribute()]
		public string[] Text;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("type", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class typeType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("name", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class nameType
	{
		
		public sourceType source;
		
		public valueType value;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("duration", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class durationType
	{
		
		/// <summary>
		/// The duration value is an unparsed string, alongside a wrapped langstring description.
		/// </summary>
		public string datetime;
		
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", IsNullable=false)]
		public langstringType[] description;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("rights", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class rightsType
	{
		
		public costType cost;
		
		public copyrightandotherrestrictionsType copyrightandotherrestrictions;
		
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", IsNullable=false)]
		public langstringType[] description;
		
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlNode[] Any;
		
		[System.Xml.Serialization.XmlTextAttribute()]
		public string[] Text;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("relation", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class relationType
	{
		
		/// <summary>
		/// A single kindType pair, whereas V1P1 keeps kind as a wrapper of langstrings.
		/// </summary>
		public kindType kind;
		
		public resourceType resource;
		
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlNode[] Any;
		
		[System.Xml.Serialization.XmlTextAttribute()]
		public string[] Text;
	}

	[System.Xml.Serialization.XmlTypeAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("resource", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class resourceType
	{
		
		/// <summary>
		/// A plain string identifier, unlike the identifierType object of V1P1, and catalogentry
		/// can repeat to add catalogued identifiers.
		/// </summary>
		public string identifier;
		
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", IsNullable=false)]
		public langstringType[] description;
		
		[System.Xml.Serialization.XmlElementAttribute("catalogentry")]
		public catalogentryType[] catalogentry;
		
		/// <summary>
		/// Unknown children of resource are kept here, and mixed text goes to Text below, so
		/// neither is lost when the record is read and written again.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlNode[] Any;
		
		[System.Xml.Serialization.XmlTextAttribute()]
		public string[] Text;
	}
}
