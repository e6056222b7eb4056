using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Veldabex.Ims.ContentPackaging.V1P1
{
    /// <summary>
    /// Binding of the IMS content package 1.1.x manifest (imscp_v1p1, imscp_rootv1p1p2) with the SCORM 1.2
    /// extensions (adlcp_rootv1p2). The manifest's own namespace is left open: the importer gives it
    /// (the namespace of the root element) to the serializer, so one binding reads every 1.1.x namespace.
    /// </summary>
    [ComVisible(true)]
    [XmlRoot("manifest", IsNullable = false)]
    public class manifestType
    {
        [XmlElement(Form = XmlSchemaForm.None, ElementName = "metadata")]
        public metadataType metadata;

        [XmlElement(Form = XmlSchemaForm.None, ElementName = "organizations")]
        public organizationsType[] organizations;

        [XmlElement(Form = XmlSchemaForm.None, ElementName = "resources")]
        public resourcesType[] resources;

        [XmlElement(Form = XmlSchemaForm.None, ElementName = "manifest")]
        public manifestType[] manifest;

        [XmlAttribute(DataType = "ID")]
        public string identifier;

        [XmlAttribute()]
        public string version;
    }

    [ComVisible(true)]
    public static class ImsNamespaces
    {
        /// <summary>IMS meta-data 1.1 (the "record" binding).</summary>
        public const string MetadataV1P1 = "http://www.imsproject.org/xsd/ims_md_rootv1p1";

        /// <summary>IMS meta-data 1.2.1 as used by SCORM 1.2.</summary>
        public const string MetadataRootV1P2P1 = "http://www.imsglobal.org/xsd/imsmd_rootv1p2p1";

        /// <summary>IMS meta-data 1.2.2 and later.</summary>
        public const string MetadataV1P2 = "http://www.imsglobal.org/xsd/imsmd_v1p2";

        /// <summary>ADL SCORM 1.2 content packaging extensions.</summary>
        public const string AdlcpV1P2 = "http://www.adlnet.org/xsd/adlcp_rootv1p2";

        /// <summary>The maker's extension attributes (trackable).</summary>
        public const string WelrodorV2 = "http://www.welrodor.de/xsd/imscp_extension_v2";

        public const string WelrodorIdd = "http://www.welrodor.de/xsd/idd";
    }

    [ComVisible(true)]
    public class metadataType
    {
        [XmlElement(Form = XmlSchemaForm.None)]
        public string schema;

        [XmlElement(Form = XmlSchemaForm.None)]
        public string schemaversion;

        /// <summary>IMS meta-data 1.1 record.</summary>
        [XmlElement(ElementName = "record", Namespace = ImsNamespaces.MetadataV1P1)]
        public Veldabex.Ims.Metadata.V1P1.recordType record;

        /// <summary>IMS meta-data 1.2 LOM (either namespace: see <see cref="lom_v1p2"/>).</summary>
        [XmlElement(ElementName = "lom", Namespace = ImsNamespaces.MetadataRootV1P2P1)]
        public Veldabex.Ims.Metadata.V1P2.lomType lom;

        /// <summary>A LOM in the imsmd_v1p2 namespace: read into <see cref="lom"/>, written there too.</summary>
        [XmlElement(ElementName = "lom", Namespace = ImsNamespaces.MetadataV1P2)]
        public Veldabex.Ims.Metadata.V1P2.lomType lom_v1p2
        {
            get { return null; }
            set
            {
                if (value != null)
                {
                    lom = value;
                }
            }
        }

        /// <summary>Metadata kept in a file of its own (SCORM 1.2 adlcp:location).</summary>
        [XmlElement(ElementName = "location", Namespace = ImsNamespaces.AdlcpV1P2)]
        public string location;

        /// <summary>Further metadata elements (e.g. the maker's ins:creditpoints).</summary>
        [XmlAnyElement()]
        public XmlElement[] Any;
    }

    [ComVisible(true)]
    public class organizationsType
    {
        [XmlElement(Form = XmlSchemaForm.None, ElementName = "organization")]
        public organizationType[] organization;

        [XmlAttribute(DataType = "IDREF")]
        public string @default;
    }

    [ComVisible(true)]
    public class organizationType
    {
        [XmlElement(Form = XmlSchemaForm.None)]
        public string title;

        [XmlElement(Form = XmlSchemaForm.None, ElementName = "item")]
        public itemType[] item;

        [XmlElement(Form = XmlSchemaForm.None)]
        public metadataType metadata;

        [XmlAttribute(DataType = "ID")]
        public string identifier;

        [XmlAttribute()]
        public string structure;
    }

    [ComVisible(true)]
    public class itemType
    {
        [XmlElement(Form = XmlSchemaForm.None)]
        public string title;

        [XmlElement(Form = XmlSchemaForm.None, ElementName = "item")]
        public itemType[] item;

        [XmlElement(Form = XmlSchemaForm.None)]
        public metadataType metadata;

        [XmlElement(Namespace = ImsNamespaces.AdlcpV1P2)]
        public prerequisitesType prerequisites;

        [XmlElement(Namespace = ImsNamespaces.AdlcpV1P2)]
        public string maxtimeallowed;

        [XmlElement(Namespace = ImsNamespaces.AdlcpV1P2)]
        public string timelimitaction;

        [XmlElement(Namespace = ImsNamespaces.AdlcpV1P2)]
        public string datafromlms;

        [XmlElement(Namespace = ImsNamespaces.AdlcpV1P2)]
        public string masteryscore;

        [XmlAttribute(DataType = "ID")]
        public string identifier;

        [XmlAttribute()]
        public string identifierref;

        [XmlAttribute()]
        public bool isvisible;

        [XmlIgnore()]
        public bool isvisibleSpecified;

        [XmlAttribute()]
        public string parameters;

        /// <summary>trackable="false": the item is not tracked (maker's extension, v1).</summary>
        [XmlAttribute("trackable")]
        public string trackable_v1;

        /// <summary>trackable="false": the item is not tracked (maker's extension, v2).</summary>
        [XmlAttribute("trackable", Namespace = ImsNamespaces.WelrodorV2)]
        public string trackable_v2;

        /// <summary>trackable="false": the item is not tracked (maker's authoring tool IDD).</summary>
        [XmlAttribute("trackable", Namespace = ImsNamespaces.WelrodorIdd)]
        public string trackable_WELRODOR_IDD;
    }

    [ComVisible(true)]
    public class prerequisitesType
    {
        [XmlAttribute()]
        public string type;

        [XmlText()]
        public string Value;
    }

    [ComVisible(true)]
    public class resourcesType
    {
        [XmlElement(Form = XmlSchemaForm.None, ElementName = "resource")]
        public resourceType[] resource;
    }

    [ComVisible(true)]
    public class resourceType
    {
        [XmlElement(Form = XmlSchemaForm.None)]
        public metadataType metadata;

        [XmlElement(Form = XmlSchemaForm.None, ElementName = "file")]
        public fileType[] file;

        [XmlElement(Form = XmlSchemaForm.None, ElementName = "dependency")]
        public dependencyType[] dependency;

        [XmlAttribute(DataType = "ID")]
        public string identifier;

        [XmlAttribute()]
        public string type;

        [XmlAttribute()]
        public string href;

        /// <summary>SCORM 1.2: "sco" or "asset".</summary>
        [XmlAttribute(Namespace = ImsNamespaces.AdlcpV1P2)]
        public string scormtype;
    }

    [ComVisible(true)]
    public class fileType
    {
        [XmlElement(Form = XmlSchemaForm.None)]
        public metadataType metadata;

        [XmlAttribute()]
        public string href;
    }

    [ComVisible(true)]
    public class dependencyType
    {
        [XmlAttribute(DataType = "IDREF")]
        public string identifierref;
    }
}
