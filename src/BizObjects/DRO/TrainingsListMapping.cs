using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.DRO
{
    /// <summary>
    /// A row of the training event list (sp_GetTrainingEventsFast) as <see cref="BOTraining.GetAllTrainingsDTO"/> prepares it:
    /// the columns it formats for display are mapped by name (see <see cref="QueryResult{T}"/>).
    /// </summary>
    [ComVisible(true)]
    public class TrainingsListMapping
    {
        public string TrainingType { get; set; }
        public string StatusCodeFormatted { get; set; }
        public string StatusCodeFormattedOrig { get; set; }
        public string StatusCode { get; set; }
        public string FormattedSeatCount { get; set; }
        public string MinimalParticipants { get; set; }
        public string PlainSeatCount { get; set; }
        public string TrainerNames { get; set; }
        public string PlainTrainerNames { get; set; }
    }
}
