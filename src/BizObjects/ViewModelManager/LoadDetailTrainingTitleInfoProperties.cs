/*
 * Copies the text columns of a training title record, and its training type id, into the detail
 * tab properties. Each property is set only when its column is not null, so a missing record or
 * column leaves whatever props already held. The training detail loader calls this on its own
 * props before applying the training's values.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using static Veldabex.Web.UI.ViewModel.Tabs.DetailTrainingTitleInfoTab;

namespace Veldabex.BizObjects.ViewModelManager
{
    [ComVisible(true)]
    public static class LoadDetailTrainingTitleInfoProperties
    {
        /// <summary>
        /// Fills props in place; a null record changes nothing.
        /// </summary>
        public static void Load(Guid id, Properties props)
        {
            DataRow trainingTitle = BOTraining.SelectTitle(id);

            if (trainingTitle != null)
            {
                if (!trainingTitle.IsNull(Columns.TARGETBENEFIT))
                {
                    // TARGETBENEFIT reads the objective column.
                    props.TargetBenefit.SetValue(trainingTitle[Columns.TARGETBENEFIT].ToString());
                }

                if (!trainingTitle.IsNull(Columns.CONTENTS))
                {
                    props.Contents.SetValue(trainingTitle[Columns.CONTENTS].ToString());
                }

                if (!trainingTitle.IsNull(Columns.TARGET))
                {
                    props.Target.SetValue(trainingTitle[Columns.TARGET].ToString());
                }

                if (!trainingTitle.IsNull(Columns.REFERENTEN))
                {
                    // REFERENTEN reads the trainers column into Referents.
                    props.Referents.SetValue(trainingTitle[Columns.REFERENTEN].ToString());
                }

                if (!trainingTitle.IsNull(Columns.CANCELLATIONPOLICY))
                {
                    // Cancellation policy and requirements are stored as text here, while the
                    // title-list loader reads columns of the same names as booleans.
                    props.CancellationPolicy.SetValue(trainingTitle[Columns.CANCELLATIONPOLICY].ToString());
                }

                if (!trainingTitle.IsNull(Columns.REQUIREMENTS))
                {
                    props.Requirements.SetValue(trainingTitle[Columns.REQUIREMENTS].ToString());
                }

                if (!trainingTitle.IsNull(Columns.TRAINERINFO))
                {
                    props.TrainerInfo.SetValue(trainingTitle[Columns.TRAINERINFO].ToString());
                }

                if (!trainingTitle.IsNull(Columns.TAG))
                {
                    props.Tag.SetValue(trainingTitle[Columns.TAG].ToString());
                }

                if (!trainingTitle.IsNull(Columns.PARTICIPANTS))
                {
                    props.Participants.SetValue(trainingTitle[Columns.PARTICIPANTS].ToString());
                }

                if (!trainingTitle.IsNull(Columns.PARTICIPANTCOUNT))
                {
                    // The participant count is stored as text through ToString, not as a number.
                    props.ParticipantCount.SetValue(trainingTitle[Columns.PARTICIPANTCOUNT].ToString());
                }

                if (!trainingTitle.IsNull(Columns.APPROACH))
                {
                    props.Approach.SetValue(trainingTitle[Columns.APPROACH].ToString());
                }

                if (!trainingTitle.IsNull(Columns.TRAININGTYPE))
                {
                    // The value is unboxed directly to int, so the column must hold a boxed int; a
                    // value of another numeric type throws InvalidCastException.
                    props.TrainingType.SetValue((int)trainingTitle[Columns.TRAININGTYPE]);
                }
            }
        }

        internal static class Columns
        {
            /// <summary>
            /// Column names of the training title record; several differ from their constant names.
            /// </summary>
            public const string TARGETBENEFIT = "objective";
            public const string CONTENTS = "contents";
            public const string REFERENTEN = "trainers";
            public const string TARGET = "target";
            public const string CANCELLATIONPOLICY = "cancellationPolicy";
            public const string REQUIREMENTS = "requirements";
            public const string TRAINERINFO = "trainerInfo";
            public const string TAG = "tag";
            public const string PARTICIPANTS = "participants";
            public const string PARTICIPANTCOUNT = "participantCount";
            public const string APPROACH = "approach";
            public const string TRAININGTYPE = "trainingType_id";
        }
    }
}
