/*
 * Supplies the mandator's texts from ResourceBundlesDatabase, looked up by its Id.
 */
using Veldabex.BizObjects.Resources;

namespace Veldabex.BizObjects
{
	public partial class Mandator
	{
		partial void LoadResourceBundles(ref IResourceBundles bundles)
		{
			bundles = ResourceBundlesDatabase.GetResourceBundlesDatabase(Id);
		}
	}
}
