/*
 * Describes the curriculum tab for favorite items by caption key, control path and tab name.
 */
namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class CurriculumFavoriteItems : ItemInfoTab
	{
		public CurriculumFavoriteItems()
		{
			Caption = "LearnerDesktop.Curriculum.Tabs.Caption.FavoriteItems";
			Control = @"~\LearnerDesktop\Rebrush\Tabs\FavoriteItems.ascx";
			CurriculumTabName = CurriculumTabNames.FavoriteItems;
		}
	}
}
