using System;
using System.Xml.Serialization;
using log4net;

namespace Veldabex.Ims
{
	/// <summary>
	/// XmlSerializer for the IMS binding classes. The binding classes leave their namespace open, so that
	/// one class serves every namespace a manifest of that version may use: the namespace of the root element
	/// is given here and flows down to the elements that don't name their own.
	/// Nodes the binding does not know are logged and skipped.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class IMSXMLSerializer : XmlSerializer
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(IMSXMLSerializer));

		public IMSXMLSerializer(Type type) : base(type)
		{
			Init();
		}

		public IMSXMLSerializer(Type type, string defaultNamespace) : base(type, string.IsNullOrEmpty(defaultNamespace) ? null : defaultNamespace)
		{
			Init();
		}

		private void Init()
		{
			UnknownAttribute += (sender, e) => Report(IMSSerializationError.UnknownAttribute, e.LineNumber, e.LinePosition, e.Attr != null ? e.Attr.Name : null);
			UnknownElement += (sender, e) => Report(IMSSerializationError.UnknownElement, e.LineNumber, e.LinePosition, e.Element != null ? e.Element.Name : null);
			UnknownNode += (sender, e) => Report(IMSSerializationError.UnknownNode, e.LineNumber, e.LinePosition, e.Name);
			UnreferencedObject += (sender, e) => Report(IMSSerializationError.UnreferencedObject, 0, 0, e.UnreferencedId);
		}

		private static void Report(IMSSerializationError error, int line, int position, string name)
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("{0} '{1}' at line {2}, position {3} ignored", error, name, line, position);
			}
		}
	}
}
