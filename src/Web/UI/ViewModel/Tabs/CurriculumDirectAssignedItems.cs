/*
 * Describes the curriculum tab for direct assignments, filed under the booked-courses tab name.
 * Its visibility delegate is static and must be assigned before Visible is read, since the getter
 * throws while it is unset.
 */
using System;

namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class CurriculumDirectAssignedItems : ItemInfoTab
	{

		private static Func<bool> _checkCondition;

		public CurriculumDirectAssignedItems()
		{
			Caption = "LearnerDesktop.Curriculum.Tabs.Caption.DirectAssignments";
			Control = @"~\LearnerDesktop\Rebrush\Tabs\DirectAssignedItems.ascx";
			CurriculumTabName = CurriculumTabNames.BookedCourses;
		}

		public static Func<bool> Visible
		{
			get
			{
				if (_checkCondition != null)
				{
					return _checkCondition;
				}

				throw new Exception("Control Dependencies for CurriculumDirectAssignedItems not initialized!");
			}
			set { _checkCondition = value; }
		}
	}
}
