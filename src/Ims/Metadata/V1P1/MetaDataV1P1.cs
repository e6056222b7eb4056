/*
 * Classes that XmlSerializer maps to the technical, requirements, type, rights, relation and
 * resource elements of a V1P1 metadata record, built from langstring, location, duration,
 * extension and similar classes. Each public field maps to a child element, and an XmlArrayItem
 * field becomes one wrapper element that holds langstring children. The bool fields marked
 * XmlIgnore follow the serializer's Specified convention: they are never written as XML, but they
 * decide whether their partner field is written, and they are set when that element is read.
 * Several of these class names recur in the V1P2 namespace with a different shape, so code that
 * uses both must qualify them.
 */
namespace Veldabex.Ims.Metadata.V1P1
{
	using System.Xml.Serialization;

	[System.Xml.Serialization.XmlRootAttribute("technical", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class technicalType
	{
		
		/// <summary>
		/// One format element wraps the langstring children that fill this array; in V1P2, format
		/// is instead a run of plain string elements.
		/// </summary>
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
		public langstringType[] format;
		
		/// <summary>
		/// Held as a long. With sizeSpecified true, even 0 is written as a size element of 0; with
		/// it false, nothing is written whatever this holds.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("size", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public long size;
		
		/// <summary>
		/// The serializer sets this when it reads a size element. Code that fills size by hand must
		/// also set it, or the value is dropped on write.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool sizeSpecified;
		
		/// <summary>
		/// Each location element becomes one array entry with no wrapper, and the field stays null
		/// when no location element is present.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("location", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public locationType[] location;
		
		/// <summary>
		/// The element name here is the plural requirements, whereas V1P2 reads a singular
		/// requirement element.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("requirements", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public requirementsType[] requirements;
		
		[System.Xml.Serialization.XmlElementAttribute("installationremarks", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public installationremarksType installationremarks;
		
		[System.Xml.Serialization.XmlElementAttribute("otherplatformrequirements", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public otherplatformrequirementsType otherplatformrequirements;
		
		[System.Xml.Serialization.XmlElementAttribute("duration", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public durationType duration;
		
		[System.Xml.Serialization.XmlElementAttribute("extension", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public extensionType extension;
	}

	[System.Xml.Serialization.XmlRootAttribute("requirements", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class requirementsType
	{
		
		[System.Xml.Serialization.XmlElementAttribute("type", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public typeType type;
		
		[System.Xml.Serialization.XmlElementAttribute("name", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public nameType name;
		
		/// <summary>
		/// Kept as raw text; nothing in this class parses or compares version strings.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("minimumversion", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public string minimumversion;
		
		[System.Xml.Serialization.XmlElementAttribute("maximumversion", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public string maximumversion;
		
		[System.Xml.Serialization.XmlElementAttribute("extension", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public extensionType extension;
	}

	[System.Xml.Serialization.XmlRootAttribute("type", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class typeType
	{
		
		[System.Xml.Serialization.XmlElementAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public langstringType langstring;
	}

	[System.Xml.Serialization.XmlRootAttribute("rights", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class rightsType
	{
		
		[System.Xml.Serialization.XmlElementAttribute("cost", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public costType cost;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool costSpecified;
		
		[System.Xml.Serialization.XmlElementAttribute("copyrightandotherrestrictions", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public copyrightandotherrestrictionsType copyrightandotherrestrictions;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool copyrightandotherrestrictionsSpecified;
		
		[System.Xml.Serialization.XmlElementAttribute("description", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public descriptionType description;
		
		[System.Xml.Serialization.XmlElementAttribute("extension", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public extensionType extension;
	}

	[System.Xml.Serialization.XmlRootAttribute("relation", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class relationType
	{
		
		/// <summary>
		/// kind is a wrapper element of langstrings here, whereas V1P2 models kind as a source and
		/// value pair.
		/// </summary>
		[System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
		public langstringType[] kind;
		
		[System.Xml.Serialization.XmlElementAttribute("resource", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public resourceType resource;
		
		[System.Xml.Serialization.XmlElementAttribute("extension", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public extensionType extension;
	}

	/// <summary>
	/// Here identifier is an identifierType object, while the V1P2 resourceType holds it as a plain
	/// string.
	/// </summary>
	[System.Xml.Serialization.XmlRootAttribute("resource", IsNullable=false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class resourceType
	{
		
		[System.Xml.Serialization.XmlElementAttribute("identifier", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public identifierType identifier;
		
		[System.Xml.Serialization.XmlElementAttribute("description", Form=System.Xml.Schema.XmlSchemaForm.None)]
		public descriptionType description;
	}
}
