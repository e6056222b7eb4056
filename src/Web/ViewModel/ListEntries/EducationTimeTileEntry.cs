/*
 * Tile for education time whose texts are built on demand from resource keys looked up through the
 * supplied function. EducationTime and its tooltip pick their format key by whether the item is a
 * training title. The requalification texts appear only when a date was given, and the training
 * count only when a count was given. Nothing is cached, so every property read calls the lookup
 * function again.
 */
using Veldabex.Core.Enums;
using Veldabex.Web.UI.ViewModel.DTO;
using WELRODOR.Utils;
using System;


namespace Veldabex.Web.ViewModel.ListEntries
{
    public class EducationTimeTileEntry : BaseTileEntry<Guid>
    {
        #region private members

        /// <summary>
        /// These are resource keys passed to _resourceString. Most results serve as String.Format
        /// patterns, while the TRAININGS text is appended after the count.
        /// </summary>
        private const string EDUCATIONTIME = "LearnerDesktop.Stats.History.EducationTimeFormat";
        private const string EDUCATIONTIMETOOLTIP = "LearnerDesktop.Stats.History.Caption.EducationTime.ToolTip";
        private const string TRAININGS = "LearnerDesktop.TrainingTitleInfo.TrainingEvents";
        private const string EDUCATIONTIMEFUTURETOOLTIP = "LearnerDesktop.Generic.AvailableCreditPointsNext";
        private const string TRAININGTITLEEDUCATIONTIME = "LearnerDesktop.TrainingTitleInfo.EducationTimeFormat";
        private const string EDUCATIONTIMENOWTOOLTIP = "LearnerDesktop.Generic.AvailableCreditPointsSince";
        /// <summary>
        /// Raw education time as an int; the duration helper and ConvertEducationTime turn it into
        /// display values.
        /// </summary>
        private readonly int _educationTime;
        private readonly DateTime? _reQualificationDate;
        private readonly int? _numOfTrainings;
        private readonly Func<string, string> _resourceString;

        #endregion
        public EducationTimeTileEntry(Func<string, string> resourceString, Guid id, ItemType itemType,
                                      string iconUrl,
                                      string title,
                                      string description,
                                      string linkUrl,
                                      int educationTime,
                                      DateTime? reQualificationDate,
                                      int? numOfTrainings)
            : base(id, itemType, iconUrl, title,
                    description, linkUrl)
        {
            _resourceString = resourceString;
            _educationTime = educationTime;
            _reQualificationDate = reQualificationDate;
            _numOfTrainings = numOfTrainings;
            _imageToolTipInformation.Add(Title);
            _imageToolTipInformation.Add(Description);
        }

        public string EducationTime
        {
            get
            {
                // Training titles use their own format key and every other type uses the general
                // one; both are filled with the same duration string.
                if (Type == ItemType.TrainingTitle)
                    return String.Format(_resourceString(TRAININGTITLEEDUCATIONTIME), CommonHelper.GetDurationString(_educationTime, true));
                else
                    return String.Format(_resourceString(EDUCATIONTIME), CommonHelper.GetDurationString(_educationTime, true));
            }
        }

        public string EducationTimeToolTip
        {

            get
            {
                // The result is split into Hours and Minutes, which fill placeholders 0 and 1 of
                // the chosen format.
                EducationTimeInfo.EducationTimeStructure educationTime = EducationTimeInfo.EducationTimeStructure.ConvertEducationTime(_educationTime);

                string result;
                if (Type == ItemType.TrainingTitle)
                    result = string.Format(_resourceString(TRAININGTITLEEDUCATIONTIME), educationTime.Hours, educationTime.Minutes);
                else
                    result = string.Format(_resourceString(EDUCATIONTIMETOOLTIP), educationTime.Hours, educationTime.Minutes);

                return result;
            }
        }

        public string ReQualificationDate
        {
            get
            {
                if (!_reQualificationDate.HasValue)
                    return String.Empty;

                // The date pattern itself comes from the resources under ShortDateFormatString, so
                // the output follows whatever pattern that entry holds.
                return _reQualificationDate.Value.ToString(_resourceString("ShortDateFormatString"));
            }
        }

        public string ReQualificationDateToolTip
        {
            get
            {
                if (_reQualificationDate.HasValue)
                {
                    // Compares calendar days only, so a requalification date on today's date is
                    // not in the future and takes the since text, not the next one. Every
                    // parenthesis is then removed from the result.
                    if (new DateTime(_reQualificationDate.Value.Year, _reQualificationDate.Value.Month, _reQualificationDate.Value.Day, 0, 0, 0) > new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0))
                        return string.Format(_resourceString(EDUCATIONTIMEFUTURETOOLTIP), ReQualificationDate).Replace("(", "").Replace(")", "");
                    else
                        return string.Format(_resourceString(EDUCATIONTIMENOWTOOLTIP), ReQualificationDate).Replace("(", "").Replace(")", "");
                }

                return string.Empty;
            }
        }

        public string Trainings
        {
            get
            {
                // For example, a count of 3 gives 3, a space and the TRAININGS resource text; a
                // null count gives an empty string.
                return _numOfTrainings.HasValue ? _numOfTrainings.Value.ToString() + " " + _resourceString(TRAININGS) : string.Empty;
            }
        }

        public string TrainingsToolTip
        {
            get
            {
                // Same text as Trainings, so it reads the resource again.
                return Trainings;
            }
        }

        public bool IsTrainingTitle
        {
            get
            {
                return Type == ItemType.TrainingTitle;
            }
        }

        public bool HasReQualification
        {
            get
            {
                // Training titles never report a requalification, even when a date was supplied.
                return _reQualificationDate.HasValue && !IsTrainingTitle;
            }
        }
    }
}
