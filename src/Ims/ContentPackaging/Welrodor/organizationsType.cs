/*
 * Binds an organizations element whose children are tableofcontents entries, each with an ID, a
 * title and nested item elements; default, as an IDREF, names the ID of one element in the
 * document.
 */
using System.Runtime.InteropServices;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Veldabex.Ims.ContentPackaging.Welrodor
{
    [ComVisible(true)]
    public class organizationsType
    {
        [XmlAttribute(DataType = "IDREF")]
        public string @default;

        [XmlElement(Form = XmlSchemaForm.None, ElementName = "tableofcontents")]
        public tableofcontentsType[] tableofcontents;
    }

    [ComVisible(true)]
    public class tableofcontentsType
    {
        [XmlAttribute(DataType = "ID")]
        public string identifier;

        /// <summary>
        /// Here the title is an attribute, not a child element.
        /// </summary>
        [XmlAttribute()]
        public string title;

        [XmlElement(Form = XmlSchemaForm.None, ElementName = "item")]
        public itemType[] item;
    }
}
