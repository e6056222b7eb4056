/*
 * Represents a protocol-type object on top of ObjectModel, adding seven settings whose setters all
 * pass _hasProtocolChanged by reference to TrackChange, so these settings are tracked apart from
 * the base object's own change state. HasChanged reports a change when either source has one.
 * Loading requires Id and hands the row fetched for Id and MainVersion to the protocol-type
 * mapper. Saving first persists the base object when it changed. It then creates the protocol-type
 * record for a new object, or saves an existing one only when its own settings changed, and logs
 * each write with its elapsed milliseconds.
 */
using System;
using System.Diagnostics;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ProtocolTypeModel : ObjectModel
    {
        /// <summary>
        /// Set through TrackChange by the settings below, and read by HasChanged and by
        /// SaveDataToDatabase to decide whether an existing object's protocol record is written.
        /// </summary>
        private bool _hasProtocolChanged = false;

        private bool _displayCompetencies;
        private bool _methodEntryRequired;
        private bool _mediaEntryRequired;
        private bool _manualAgendaPointScorable;
        private bool _mandatoryMainFocus;
        private string _pattern;
        private bool _agendaRequired;

        public ProtocolTypeModel()
        {
            Type = BOObjects.ObjectType.ProtocolType;
        }

        public bool DisplayCompetencies
        {
            get => _displayCompetencies;
            set => _displayCompetencies = TrackChange(value, _displayCompetencies, ref _hasProtocolChanged);
        }

        public bool MethodEntryRequired
        {
            get => _methodEntryRequired;
            set => _methodEntryRequired = TrackChange(value, _methodEntryRequired, ref _hasProtocolChanged);
        }

        public bool MediaEntryRequired
        {
            get => _mediaEntryRequired;
            set => _mediaEntryRequired = TrackChange(value, _mediaEntryRequired, ref _hasProtocolChanged);
        }

        public bool ManualAgendaPointScorable
        {
            get => _manualAgendaPointScorable;
            set => _manualAgendaPointScorable = TrackChange(value, _manualAgendaPointScorable, ref _hasProtocolChanged);
        }

        public bool MandatoryMainFocus
        {
            get => _mandatoryMainFocus;
            set => _mandatoryMainFocus = TrackChange(value, _mandatoryMainFocus, ref _hasProtocolChanged);
        }

        public string Pattern
        {
            get => _pattern;
            set => _pattern = TrackChange(value, _pattern, ref _hasProtocolChanged);
        }

        public bool AgendaRequired
        {
            get => _agendaRequired;
            set => _agendaRequired = TrackChange(value, _agendaRequired, ref _hasProtocolChanged);
        }

        /// <summary>
        /// The property is hidden with new, so the throw applies only when the object is used
        /// through a ProtocolTypeModel reference; code holding it as ObjectModel still reaches the
        /// base property.
        /// </summary>
        [NotViewEquatable]
        public new string Description
        {
            get => throw new InvalidOperationException("Description property is not supported for ProtocolType objects.");
            set => throw new InvalidOperationException("Description property is not supported for ProtocolType objects.");
        }

        [NotViewEquatable]
        public new string TitleForLearners
        {
            get => throw new InvalidOperationException("TitleForLearners property is not supported for ProtocolType objects.");
            set => throw new InvalidOperationException("TitleForLearners property is not supported for ProtocolType objects.");
        }

        [NotViewEquatable]
        public int? MainVersion { get; set; }

        public override bool HasChanged => base.HasChanged || _hasProtocolChanged;

        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            if (!Id.HasValue)
            {
                throw new InvalidOperationException("The Id property must be set before calling LoadDataFromDatabase");
            }

            BOProtocolTypes.MapDataRowToObject(BOProtocolTypes.Get(Id.Value, MainVersion, false), this);
        }

        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            // Captured before the base save runs, so the create-or-save choice below follows
            // whether Id was set when the method was entered.
            bool isNew = !Id.HasValue;

            // Started before the base save, so the logged duration covers that save as well as the
            // protocol-type write; an existing object with no protocol changes gets no log entry.
            var runTimeMessages = Stopwatch.StartNew();

            if (base.HasChanged)
            {
                base.SaveDataToDatabase(currentUser);
            }

            if (isNew)
            {
                BOProtocolTypes.Create(this, currentUser.UserId);

                runTimeMessages.Stop();
                currentUser.LogAction(EnumAction.ActNewProtocolType, $"New protocol type '{Title}' created.", (int)runTimeMessages.ElapsedMilliseconds);
            }
            else
            {
                if (_hasProtocolChanged)
                {
                    BOProtocolTypes.Save(this, currentUser.UserId);

                    runTimeMessages.Stop();
                    currentUser.LogAction(EnumAction.ActEditProtocolType, $"Protocol type '{Title}' edited.", (int)runTimeMessages.ElapsedMilliseconds);
                }
            }
        }
    }
}
