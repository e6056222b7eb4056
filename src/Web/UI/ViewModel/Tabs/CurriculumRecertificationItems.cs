/*
 * Describes the curriculum tab for recertification items, filed under the certification tab name.
 * Visibility is a static delegate shared by all instances, and Visible throws until one has been
 * assigned.
 */
using System;

namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class CurriculumRecertificationItems : ItemInfoTab
	{
		private static Func<bool> _checkCondition;

		public CurriculumRecertificationItems()
		{
			Caption = "LearnerDesktop.Curriculum.Tabs.Caption.RecertificationItems";
			Control = @"~\LearnerDesktop\Rebrush\Tabs\RecertificationItems.ascx";
			CurriculumTabName = CurriculumTabNames.Certification;
		}

		public static Func<bool> Visible
		{
			get
			{
				if (_checkCondition != null)
				{
					return _checkCondition;
				}

				throw new Exception("Control Dependencies for ItemInfoTab not initialized!");
			}
			set { _checkCondition = value; }
		}
	}
}
