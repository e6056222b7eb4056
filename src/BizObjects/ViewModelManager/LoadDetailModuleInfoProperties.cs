/*
 * Fills the module detail tab with the shared base item properties, then with the module's target,
 * participants, course units and trainers text, each only when not null.
 */
using System;
using System.Runtime.InteropServices;
using static Veldabex.Web.UI.ViewModel.Tabs.DetailModuleInfoTab;

namespace Veldabex.BizObjects.ViewModelManager
{
    [ComVisible(true)]
    public static class LoadDetailModuleInfoProperties
    {
        public static void Load(Guid itemId, int? version, Properties props)
        {
            // Base properties are loaded even when no module record is found.
            LoadBaseDetailItemProperties.Load(itemId, version, props);

            // The version is passed as GetModule's date argument; a null module leaves the module
            // texts unset.
            var module = BOModules.Instance.GetModule(itemId.ToString(), date: version);
            if (module != null)
            {
                if (module["target"] != DBNull.Value)
                {
                    props.LearningTarget.SetValue(module["target"].ToString());
                }

                if (module["participants"] != DBNull.Value)
                {
                    props.Participants.SetValue(module["participants"].ToString());
                }

                if (module["courseUnits"] != DBNull.Value)
                {
                    props.CourseUnits.SetValue(module["courseUnits"].ToString());
                }

                if (module["trainers"] != DBNull.Value)
                {
                    props.Trainers.SetValue(module["trainers"].ToString());
                }
            }
        }

        /// <summary>
        /// Column names of the module record.
        /// </summary>
        internal static class Columns
        {
            public const string TARGET = "target";
            public const string PARTICIPANTS = "participants";
            public const string TRAINERS = "trainers";
            public const string COURSEUNITS = "courseUnits";
        }
    }
}
