/*
 * Defines the XML shape of the web player configuration: a root element in a fixed namespace that
 * holds one shared settings element and a list of players. Each player is described only by
 * attributes such as url, size, language and start options.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Veldabex.Core.Configuration
{
	[Serializable]
	public class WbtPlayer
	{
        [XmlAttribute("id")]
        public String Id { get; set; }
	
		[XmlAttribute("url")]
		public String Url { get; set; }

        [XmlAttribute("name")]
        public String Name { get; set; }

		[XmlAttribute("isDefault")]
		public Boolean IsDefault { get; set; }

		[XmlAttribute("languageId")]
		public Int32 LanguageId { get; set; }

		[XmlAttribute("width")]
		public Int32 Width { get; set; }

		[XmlAttribute("height")]
		public Int32 Height { get; set; }

        [XmlAttribute("startOptions")]
        public String StartOptions { get; set; }
	}

	[Serializable]
	[XmlRoot(Namespace = "http://www.welrodor.example/xsd/wbtPlayer")]
	public class WbtWebPlayers
	{
		[XmlElement()]
		public AllWbtPlayers AllWbtPlayers
		{
			get;
			set;
		}

		/// <summary>
		/// XmlArray wraps the list in a Players element with one WbtPlayer child element per entry.
		/// </summary>
		[XmlArray()]
		public List<WbtPlayer> Players
		{
			get;
			set;
		}
	}
}
