/*
 * Fills the theme detail tab with the base item properties and then, when the theme record for
 * this user and version has one, its learning objective.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using static Veldabex.Web.UI.ViewModel.Tabs.DetailThemeInfoTab;

namespace Veldabex.BizObjects.ViewModelManager
{
    [ComVisible(true)]
    public static class LoadDetailThemeInfoProperties
    {
        public static void Load(Guid itemId, int current_user_id, int? version, Properties props)
        {
            LoadBaseDetailItemProperties.Load(itemId, version, props);

            // A null row leaves the learning objective unset, after the base properties have
            // already been filled.
            DataRow theme = BOTheme.SelectByID(itemId, current_user_id, version);

            if (theme != null)
            {
                if (!theme.IsNull(Columns.LEARNINGOBJECTIVE))
                {
                    props.LearningObjective.SetValue(theme["learningObjective"].ToString());
                }
            }
        }

        internal static class Columns
        {
            public const string LEARNINGOBJECTIVE = "learningObjective";
        }
    }
}
