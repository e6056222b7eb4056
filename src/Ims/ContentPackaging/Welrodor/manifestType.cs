/*
 * Declares the classes that XmlSerializer maps to and from an IMS content package manifest in the
 * "x-schema:IMS_CONTENTv1p0.xdr" namespace. A manifestType is the root: it holds metadata,
 * organizations, resources and child manifests, each resource lists the files it uses, and items
 * nest to form a tree. Attributes typed ID name an element, and attributes typed IDREF point back
 * to one of those names.
 */
using System.Runtime.InteropServices;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Veldabex.Ims.ContentPackaging.Welrodor
{
    /// <summary>
    /// ComVisible lets COM clients use these classes. The XmlRoot below sets the root element name
    /// and namespace used when a manifest is read or written, and the XmlType namespace applies to
    /// this class's own elements.
    /// </summary>
    [ComVisible(true)]
    [XmlRoot("manifest", Namespace = "x-schema:IMS_CONTENTv1p0.xdr", IsNullable = false),
     XmlType(Namespace = "x-schema:IMS_CONTENTv1p0.xdr")]
    public class manifestType
    {
        [XmlElement(Form = XmlSchemaForm.None, ElementName = "metadata")]
        public metadataType metadata;

        [XmlElement(Form = XmlSchemaForm.None, ElementName = "organizations")]
        public organizationsType[] organizations;

        [XmlElement(Form = XmlSchemaForm.None, ElementName = "resources")]
        public resourcesType[] resources;

        [XmlAttribute(DataType = "ID")]
        public string identifier;

        [XmlAttribute()]
        public string version;

        /// <summary>
        /// Child manifests reuse this same class, so packages can nest to any depth.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.None, ElementName = "manifest")]
        public manifestType[] manifest;
    }

    [ComVisible(true)]
    public class metadataType
    {
        /// <summary>
        /// These two fields have no attribute, so XmlSerializer reads them as child elements rather
        /// than as XML attributes.
        /// </summary>
        public string schema;

        public string schemaversion;

        /// <summary>
        /// The record element is read in the metadata schema namespace, not in the content
        /// namespace of the enclosing manifest.
        /// </summary>
        [XmlElement(Namespace = "x-schema:IMS_METADATAv1p1.xdr", ElementName = "record")]
        public Veldabex.Ims.Metadata.Welrodor.recordType record;
    }

    [ComVisible(true)]
    public class manifestrefType
    {
        [XmlAttribute(DataType = "IDREF")]
        public string identifierref;
    }

    [ComVisible(true)]
    public class fileType
    {
        [XmlAttribute()]
        public string href;
    }

    [ComVisible(true)]
    public class resourceType
    {
        [XmlElement(ElementName = "file")]
        public fileType[] file;

        [XmlAttribute(DataType = "ID")]
        public string identifier;

        [XmlAttribute()]
        public string type;

        [XmlAttribute()]
        public string href;
    }

    [ComVisible(true)]
    public class resourcesType
    {
        [XmlElement(Form = XmlSchemaForm.None, ElementName = "resource")]
        public resourceType[] resource;

        [XmlElement(Form = XmlSchemaForm.None, ElementName = "manifestref")]
        public manifestrefType[] manifestref;
    }

    [ComVisible(true)]
    public class itemType
    {
        [XmlAttribute(DataType = "ID")]
        public string identifier;

        [XmlAttribute(DataType = "IDREF")]
        public string identifierref;

        [XmlElement(Form = XmlSchemaForm.None, ElementName = "metadata")]
        public metadataType metadata;

        [XmlAttribute()]
        public string title;

        [XmlAttribute()]
        public string isvisible;

        [XmlAttribute()]
        public string parameters;

        /// <summary>
        /// Items nest recursively, and the tree display code walks this array one indent level
        /// deeper at each step.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.None, ElementName = "item")]
        public itemType[] item;
    }
}
