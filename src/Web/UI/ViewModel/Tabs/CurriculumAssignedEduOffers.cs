/*
 * Describes the assigned-offers tab of a curriculum, passing the extended button filter flag to
 * its control as the viewMode parameter.
 */
namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class CurriculumAssignedEduOffers : ItemInfoTab
	{
		public const string CONTROL = @"~\LearnerDesktop\Rebrush\Tabs\AssignedEduOffers.ascx";
		private const string VIEWMODE = "viewMode";

		public CurriculumAssignedEduOffers(bool extendedButtonFilters)
		{
			Caption = "LearnerDesktop.Curriculum.Tabs.Caption.AssignedEduOffers";
			Control = CONTROL;
			CurriculumTabName = CurriculumTabNames.AssignedCourses;

			// An existing viewMode entry is kept rather than overwritten.
			if (!Parameters.ContainsKey(VIEWMODE))
			{
				Parameters.Add(VIEWMODE, extendedButtonFilters);
			}
		}
	}
}
