/*
 * Describes the curriculum tab for education time items. Visible returns a static delegate shared
 * by all instances; reading it before any assignment throws, so it must be set before first use.
 */
using System;

namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class CurriculumEducatonTimeItems : ItemInfoTab
	{
		private static Func<bool> _checkCondition;

		public CurriculumEducatonTimeItems()
		{
			Caption = "LearnerDesktop.Curriculum.Tabs.Caption.EducationTimeItems";
			Control = @"~\LearnerDesktop\Rebrush\Tabs\EducationTimeItems.ascx";
			CurriculumTabName = CurriculumTabNames.EducationTime;
		}

		public static Func<bool> Visible
		{
			get
			{
				if (_checkCondition != null)
				{
					return _checkCondition;
				}

				throw new Exception("Control Dependencies for CurriculumEducatonTimeItems not initialized!");
			}
			set { _checkCondition = value; }
		}
	}
}
