/*
 * Holds a setting shared by all players, read from an XML attribute; the flag starts as true, so
 * it stays true whenever the attribute is absent.
 */
using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Veldabex.Core.Configuration
{
	[Serializable]
	public class AllWbtPlayers
	{
		private Boolean _confirmParallelScormSessions = true;
	
		[XmlAttribute("confirmParallelScormSessions")]
		public Boolean ConfirmParallelScormSessions
		{
			get
			{
				return this._confirmParallelScormSessions;
			}
			set
			{
				this._confirmParallelScormSessions = value;
			}
		}
	}
}
