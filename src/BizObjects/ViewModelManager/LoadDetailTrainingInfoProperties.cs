/*
 * Fills the training detail tab from a training record, which is looked up by mandator, id,
 * version and user. The title's detail properties are loaded into the same props first. The
 * training's own trainer info, tag, course units and main focus are then written on top of them.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using static Veldabex.Web.UI.ViewModel.Tabs.DetailTrainingInfoTab;

namespace Veldabex.BizObjects.ViewModelManager
{
    [ComVisible(true)]
    public static class LoadDetailTrainingInfoProperties
    {
        internal static class Columns
        {
            /// <summary>
            /// Column names of the training record; trainer info and tag are also read through
            /// literal strings equal to these.
            /// </summary>
            public const string COURSEUNITS = "courseunits";
            public const string MAINFOCUSTITLE = "mainFocusTitle";
            public const string TRAININGTITLE_ID = "trainingTitle_id";
            public const string TRAINERINFO = "trainerInfo";
            public const string TAG = "tag";
        }

        public static void Load(Guid mandator_id, Guid id, int? version, int? userId, Properties props) 
        {
            DataRow training = BOTraining.Select(mandator_id, id, version, userId);

            if (training != null)
            {
                // Title properties are loaded into the same props before the training's own
                // values, so the lines below overwrite any shared ones.
                if (!training.IsNull(Columns.TRAININGTITLE_ID))
                {
                    LoadDetailTrainingTitleInfoProperties.Load(CommonHelper.GetGuid(training[Columns.TRAININGTITLE_ID]), props);
                }

                //workaround for old properties still being used in the Webservice for learner mobile
                props.TrainerInfo.SetValue(string.Empty);
                // Clearing both values discards the trainer info and tag loaded from the title.
                // They stay empty unless the training row has non-empty values.
                props.Tag.SetValue(string.Empty);

                // Empty strings count as missing here, unlike course units and main focus, which
                // only check for null.
                if (!training.IsNull(Columns.TRAINERINFO) && !string.IsNullOrEmpty(training["trainerInfo"].ToString()))
                {
                    props.TrainerInfo.SetValue(training["trainerInfo"].ToString());
                }

                if (!training.IsNull(Columns.TAG) && !string.IsNullOrEmpty(training["tag"].ToString()))
                {
                    props.Tag.SetValue(training["tag"].ToString());
                }

                if (!training.IsNull(Columns.COURSEUNITS))
                {
                    props.CourseUnits.SetValue(training[Columns.COURSEUNITS].ToString());
                }

                if (!training.IsNull(Columns.MAINFOCUSTITLE))
                {
                    props.MainFocus.SetValue(training[Columns.MAINFOCUSTITLE].ToString());
                }
            }
        }
    }
}
