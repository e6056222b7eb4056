/*
 * Base for importers that only subclasses can build, holding a root path, the manifest file name
 * and a per-instance resource table.
 */
using System.Collections;

namespace Veldabex.Ims.Import
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class ImsImport : ImsImEx
	{
		protected string m_sRootPathFiles = null;
		public const string m_csManifestFileName = "imsmanifest.xml";

		protected Hashtable m_rResources = new Hashtable();

		protected ImsImport() : base()
		{
		}
	}
}
