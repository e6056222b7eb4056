/*
 * Describes a curriculum tab that shares the assigned-offers caption and tab name but renders
 * through the topic-area control.
 */
namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class CurriculumAssignedTopicAreas : ItemInfoTab
	{
		public const string CONTROL = @"~\LearnerDesktop\Rebrush\Tabs\CurriculumTopicAreas.ascx";

		public CurriculumAssignedTopicAreas()
		{
			Caption = "LearnerDesktop.Curriculum.Tabs.Caption.AssignedEduOffers";
			Control = CONTROL;
			CurriculumTabName = CurriculumTabNames.AssignedCourses;
		}
	}
}
