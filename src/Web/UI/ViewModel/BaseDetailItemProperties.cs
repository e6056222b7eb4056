/*
 * Holds the detail fields shared by several detail-tab property sets; the constructor creates each
 * value wrapper, so derived sets never see them null.
 */
using Veldabex.Core.Properties;

namespace Veldabex.Web.UI.ViewModel
{
	public class BaseDetailItemProperties
	{
		public BaseDetailItemProperties()
		{
			TrainerInfo = new MultilinePropertyValue();
			TutorInfo = new StringPropertyValue();
			CodeKey = new StringPropertyValue();
		}

		public MultilinePropertyValue TrainerInfo { get; set; }
		public StringPropertyValue TutorInfo { get; set; }
		public StringPropertyValue CodeKey { get; set; }
	}
}
