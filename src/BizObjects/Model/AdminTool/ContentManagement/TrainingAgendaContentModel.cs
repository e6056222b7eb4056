/*
 * Models a training-agenda content object with one tracked setting, IsScorable, whose setter
 * passes _hasModelChanged to TrackChange so it is tracked apart from the base object's change
 * state. Loading requires Id and maps the non-deleted row for Id and MainVersion. Saving persists
 * base changes first. It then creates the record for a new object, or saves an existing one only
 * when its own flag changed, and logs the elapsed milliseconds.
 */
using System;
using System.Diagnostics;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingAgendaContentModel : ObjectModel
    {
        private bool _hasModelChanged = false;
        private bool _isScorable;

        public TrainingAgendaContentModel()
        {
            Type = BOObjects.ObjectType.TrainingAgendaContent;
        }

        public bool IsScorable
        {
            get => _isScorable;
            set => _isScorable = TrackChange(value, _isScorable, ref _hasModelChanged);
        }

        /// <summary>
        /// The property is hidden with new, so the throw applies only through a
        /// TrainingAgendaContentModel reference; through ObjectModel the base property is used.
        /// </summary>
        public new string Description
        {
            get => throw new InvalidOperationException("Description property is not supported for TrainingAgendaContentModel objects.");
            set => throw new InvalidOperationException("Description property is not supported for TrainingAgendaContentModel objects.");
        }

        public new string TitleForLearners
        {
            get => throw new InvalidOperationException("TitleForLearners property is not supported for TrainingAgendaContentModel objects.");
            set => throw new InvalidOperationException("TitleForLearners property is not supported for TrainingAgendaContentModel objects.");
        }

        public int? MainVersion { get; set; }

        public override bool HasChanged => base.HasChanged || _hasModelChanged;

        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            if (!Id.HasValue)
            {
                throw new InvalidOperationException("The Id property must be set before calling LoadDataFromDatabase");
            }

            var row = BOTrainingAgendaContent.Get(Id.Value, MainVersion, isDeleted: false);
            BOTrainingAgendaContent.MapRowToObject(row, this);
        }

        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            // Taken before the base save, so the create-or-save branch follows the Id state on
            // entry; the stopwatch below also times the base save.
            bool isNew = !Id.HasValue;

            var runTimeMessages = Stopwatch.StartNew();

            if (base.HasChanged)
            {
                base.SaveDataToDatabase(currentUser);
            }

            if (isNew)
            {
                BOTrainingAgendaContent.Create(this, currentUser.UserId);

                runTimeMessages.Stop();
                currentUser.LogAction(EnumAction.ActNewTrainingAgendaContent, $"New protocol type '{Title}' created.", (int)runTimeMessages.ElapsedMilliseconds);
            }
            else
            {
                // An existing object whose only changes are base-level is saved by the base call
                // above but gets no content write and no log entry.
                if (_hasModelChanged)
                {
                    BOTrainingAgendaContent.Save(this, currentUser.UserId);

                    runTimeMessages.Stop();
                    currentUser.LogAction(EnumAction.ActEditTrainingAgendaContent, $"Protocol type '{Title}' edited.", (int)runTimeMessages.ElapsedMilliseconds);
                }
            }
        }
    }
}
