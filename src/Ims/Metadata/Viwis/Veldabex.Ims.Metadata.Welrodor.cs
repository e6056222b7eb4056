/*
 * Declares XmlSerializer-mapped classes for a second metadata layout, covering metametadata,
 * technical, rights and relation sections plus a set of single-text nodes. Most classes follow the
 * same conventions as the V1P1 namespace: public fields bound to elements, value-type fields
 * paired with Specified flags, and extensions kept as raw elements. The stringType family adds one
 * thing. Each subclass stores its text in Value and returns from TagName the same element name its
 * XmlRoot declares, so code holding a stringType reference can get the tag without reading
 * attributes. Dates here are language-tagged text rather than DateTime values.
 */
namespace Veldabex.Ims.Metadata.Welrodor {
    using System.Xml.Serialization;
    
    
    [System.Xml.Serialization.XmlRootAttribute("metametadata", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class metametadataType {
        
        /// <summary>
        /// Has no attribute, so it still maps to an &lt;identifier&gt; element with the field's
        /// name, but here its text is kept as a string.
        /// </summary>
        public string identifier;
        
        [System.Xml.Serialization.XmlElementAttribute("catalogentry", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public catalogentryType[] catalogentry;
        
        [System.Xml.Serialization.XmlElementAttribute("contribute", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public contributeType[] contribute;
        
        /// <summary>
        /// A single string even though the element name is explicit, so this class holds only one
        /// metadatascheme value.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("metadatascheme", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string metadatascheme;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string language;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
        
    }

    [System.Xml.Serialization.XmlRootAttribute("name", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class nameType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType langstring;
    }

    [System.Xml.Serialization.XmlRootAttribute("otherplatformrequirements", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class otherplatformrequirementsType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType langstring;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// Technical facts about the resource: formats, size, locations, requirements, remarks and
    /// duration.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("technical", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class technicalType {
        
        /// <summary>
        /// Wrapped array: the XML is
        /// &lt;format&gt;&lt;langstring&gt;…&lt;/langstring&gt;&lt;/format&gt;.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
        public langstringType[] format;
        
        /// <summary>
        /// A long value type, so absence can't be shown by null. The flag below carries that
        /// instead.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public long size;

        /// <summary>
        /// size is written only when this is true, and reading sets it only when &lt;size&gt; was
        /// present. Without the flag, a missing size and a size of 0 would look the same.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sizeSpecified;

        /// <summary>
        /// Flat array: each &lt;location&gt; sibling becomes one locationType, in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("location", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public locationType[] location;
        
        /// <summary>
        /// Flat array: each &lt;requirements&gt; sibling describes one requirement.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("requirements", Form=System.Xml.Schema.XmlSchemaForm.None)]
        public requirementsType[] requirements;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public installationremarksType installationremarks;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public otherplatformrequirementsType otherplatformrequirements;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public durationType duration;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// One requirement: a type, a name, a version range kept as raw text, and extensions.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("requirements", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class requirementsType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public typeType type;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public nameType name;
        
        /// <summary>
        /// The version bounds are compared nowhere here; they are stored exactly as written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string minimumversion;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public string maximumversion;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    [System.Xml.Serialization.XmlRootAttribute("type", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class typeType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType langstring;
    }
    
    [System.Xml.Serialization.XmlRootAttribute("rights", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class rightsType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public costType cost;

        /// <summary>
        /// cost is written only while this is true, and reading sets it true when a &lt;cost&gt;
        /// element is found.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool costSpecified;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public copyrightandotherrestrictionsType copyrightandotherrestrictions;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool copyrightandotherrestrictionsSpecified;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public descriptionType description;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }

    /// <summary>
    /// One relation: a kind as a wrapped langstring array, and the target resource.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("relation", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class relationType {
        
        [System.Xml.Serialization.XmlArrayItemAttribute("langstring", Form=System.Xml.Schema.XmlSchemaForm.None, IsNullable=false)]
        public langstringType[] kind;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public resourceType resource;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public extensionType extension;
    }
    
    /// <summary>
    /// Target of a relation: an identifier and a description.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("resource", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class resourceType {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public identifierType identifier;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public descriptionType description;
    }
    
    /// <summary>
    /// Base for nodes whose whole content is one text value. It has no XmlRoot of its own.
    /// Subclasses add only their root name and a matching TagName.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class stringType {
        
        /// <summary>
        /// The element's character content; it's the only data a stringType or subclass serializes.
        /// </summary>
        [System.Xml.Serialization.XmlText()]
        public string Value;

        /// <summary>
        /// Get-only, so XmlSerializer skips it and it never appears in the XML. The base returns
        /// "unknown" when an instance is not one of the subclasses.
        /// </summary>
        public virtual string TagName {
            get {
                return "unknown";
            }
        }
    }
    
    [System.Xml.Serialization.XmlRootAttribute("intendedenduserrole", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class intendedenduserroleType : stringType {
        
        /// <summary>
        /// Returns the same string as this class's XmlRoot; the two must be kept identical.
        /// </summary>
        public override string TagName {
            get {
                return "intendedenduserrole";
            }
        }
    }
    
    [System.Xml.Serialization.XmlRootAttribute("author", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class authorType : stringType {
        
        public override string TagName {
            get {
                return "author";
            }
        }
    }

    [System.Xml.Serialization.XmlRootAttribute("version", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class versionType : stringType {
        
        public override string TagName {
            get {
                return "version";
            }
        }
    }

    /// <summary>
    /// Shares its root name with V1P1 typicallearningtimeType, but the content here is plain text,
    /// not datetime or durtime children.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("typicallearningtime", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class viwistypicallearningtimeType : stringType {
        
        public override string TagName {
            get {
                return "typicallearningtime";
            }
        }
    }

    [System.Xml.Serialization.XmlRootAttribute("difficulty", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class difficultyType : stringType {
        
        public override string TagName {
            get {
                return "difficulty";
            }
        }
    }

    [System.Xml.Serialization.XmlRootAttribute("entry", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class entryType : stringType {
        
        public override string TagName {
            get {
                return "entry";
            }
        }
    }

    /// <summary>
    /// The element name "learningressourcetype" appears in both the XmlRoot and TagName, and a
    /// change to one must be made in the other.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("learningressourcetype", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class viwislearningressourcetypeType : stringType {
        
        public override string TagName {
            get {
                return "learningressourcetype";
            }
        }
    }

    /// <summary>
    /// A date carried as one langstring, so the value is text and no date format is parsed or
    /// enforced.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("date", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class viwisdateType
    {
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType langstring;
    }

    /// <summary>
    /// Same text-only date shape as viwisdateType, under the root name terminationdate.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("terminationdate", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class terminationdateType
    {
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.None)]
        public langstringType langstring;
    }
}
