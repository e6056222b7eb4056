using System;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// Stand-in for Veldabex's wrapper over the ABCpdf HTML-to-PDF renderer, a commercial library that can't be had here.
	/// It reports the renderer as not available, so that its callers leave the PDF out (as they do on a server without it).
	/// </summary>
	public class AbcPdf
	{
		/// <summary>Whether a PDF renderer is installed: never, here.</summary>
		public bool Available
		{
			get { return false; }
		}

		public bool Landscape { get; set; }

		public void WriteHTML(string html)
		{
			throw new InvalidOperationException("No PDF renderer is available.");
		}

		public Guid GetFileId(AppUser appUser, string fileName)
		{
			throw new InvalidOperationException("No PDF renderer is available.");
		}
	}
}
