namespace Veldabex.Ims
{
	/// <summary>
	/// Common base of the IMS importers (and exporters): the root element names it looks for.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class ImsImEx
	{
		/// <summary>Root element of an IMS metadata 1.1 record.</summary>
		public const string DBRecord = "record";

		protected ImsImEx()
		{
		}
	}
}
