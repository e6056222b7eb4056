/*
 * Fills the video detail tab with the base item properties, the video's learning objective and
 * threshold, and the user's viewing progress when one is reported. Progress is capped at 100
 * percent and also turned into a watched-time clock string.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core.Interfaces;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using static Veldabex.Web.UI.ViewModel.Tabs.DetailVideoInfoTab;

namespace Veldabex.BizObjects.ViewModelManager
{
    [ComVisible(true)]
    public static class LoadDetailVideoInfoProperties
    {
        internal static class Columns
        {
            public const string LEARNINGOBJECTIVE = "learningObjective";
            public const string THRESHOLDPERCENTAGE = "threSholdPercentage";
            public const string CURRENTSTATUSPERCENTAGE = "currentStatusPercentage";
        }

        public static void Load(Guid itemId, int? version, IAppUser appUser, Properties props)
        {
            LoadBaseDetailItemProperties.Load(itemId, version, props);

            double? percentStatus = null;
            // GetVideoWithUser returns the video and reports the user's progress percentage
            // through percentStatus; a null result leaves all video properties unset.
            VideoModel result = BOVideos.GetVideoWithUser(itemId, version, appUser, out percentStatus);

            if (result != null)
            {
                if (!string.IsNullOrEmpty(result.LearningObjective))
                {
                    props.LearningObjective.SetValue(result.LearningObjective);
                }

                // The threshold is set on every found video, while an empty learning objective is
                // skipped.
                props.ThresholdPercentage.SetValue((double)result.ThresholdPercent);
                if (percentStatus.HasValue)
                {
                    // Progress above 100 is capped, so neither the percentage nor the watched time
                    // can exceed the whole video.
                    percentStatus = (percentStatus.Value > 100) ? 100 : percentStatus;
                    props.CurrentStatusPercentage.SetValue(percentStatus.Value);
                    
                    //calculate currently seen time
                    TimeSpan watched = TimeSpan.FromSeconds(result.DurationSeconds * percentStatus.Value / 100d);
                    // Watched time is duration times progress over 100; for example, a 600-second
                    // video at 25 percent gives 150 seconds, shown as 2:30. Whole hours give
                    // H:MM:SS, 10 to 59 minutes give MM:SS, and under 10 minutes give M:SS.
                    if (watched.Hours > 0)
                    {
                        props.VideoSeenTime.SetValue(string.Format("{0}:{1:D2}:{2:D2}", watched.Hours, watched.Minutes, watched.Seconds));                        
                    }
                    else if (watched.Minutes > 9)
                    {
                        props.VideoSeenTime.SetValue(string.Format("{0:D2}:{1:D2}", watched.Minutes, watched.Seconds));
                    }
                    else
                    {
                        props.VideoSeenTime.SetValue(string.Format("{0:D1}:{1:D2}", watched.Minutes, watched.Seconds));
                    }
                }
            }
        }
    }
}
