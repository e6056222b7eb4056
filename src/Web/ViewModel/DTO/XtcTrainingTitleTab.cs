/*
 * Pairs a training title id with its learner-facing title text.
 */
using System;

namespace Veldabex.Web.ViewModel.DTO
{
    public class XtcTrainingTitleTab
    {
        public Guid TrainingTitleId { get; set; }
        public string TitleForLearnerWithFallback { get; set; }
    }
}
