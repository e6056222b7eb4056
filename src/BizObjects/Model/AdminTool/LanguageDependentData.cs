/*
 * Per-language mail template texts: resource name and description, effective subject and body, a
 * custom-contents flag, and the resource subject and body kept beside them.
 */
using System;
using Veldabex.BizObjects.Model.AdminTool;

namespace Veldabex.BizObjects.Model.AdminTool
{
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class LanguageDependentData
	{
		public string Name { get; set; }
		public string Description { get; set;}
		public bool HasCustomContents { get; set; }
		public string Subject { get; set; }
		public string Body { get; set; }
		public string SubjectLangSet { get; set; }
		public string BodyLangSet { get; set; }
	}
}
