/*
 * Turns a training event model into a printable schedule: a header for the event, then one block
 * of formatted agenda entries per active day, with daily totals. Map drives the process and calls
 * the Format helpers and GetTopic/GetContent for every entry. Topic and content titles are fetched
 * from the business layer on first need and cached in two dictionaries for the life of the mapper
 * instance. Resource strings and culture come from the app user given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.BizObjects.Model.PrintModels;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Veldabex.Web.UI;
using WELRODOR.Utils;
using WELRODOR.Utils.DateFormatting;

namespace Veldabex.BizObjects.Mapper.PrintTemplates
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SchedulePrintMapper : IPrintMapper
    {
        /// <summary>
        /// Lazy caches keyed by topic and content id. They are filled on the first lookup that
        /// needs them and never refreshed, so one instance keeps serving the data it loaded first.
        /// </summary>
        Dictionary<Guid, string> _topics;
        Dictionary<Guid, string> _contents;

        public string TemplateCodeName
        {
            get { return "TrainingEventSchedule"; }
        }

        private readonly AppUser _appUser;

        public SchedulePrintMapper(AppUser appUser)
        {
            _appUser = appUser;
        }

        /// <summary>
        /// The method is shown as its localized resource and the media as raw text. "; " is
        /// inserted only when both are non-empty, so media alone prints unchanged and two empty
        /// values give an empty string.
        /// </summary>
        public string FormatMethodAndMedia(string method, string media)
        {
            return string.Format("{0}{1}{2}", 
                !string.IsNullOrEmpty(method) ? _appUser.ResourceString(String.Format("AdminTool.Trainings.TrainingMethods.{0}", method)) : "",
                (!string.IsNullOrEmpty(method) && !string.IsNullOrEmpty(media)) ? "; " : string.Empty,
                media);
        }

        public string FormatDayNumber(int number)
        {
            // Day numbers should have a space at the front since in Word we can align them to the right with a macro
            return string.Format(" {0}:", number);
        }

        /// <summary>
        /// Prefixes the day number like FormatDayNumber, then adds the culture's shortest weekday
        /// name and the short date, giving " 2: " followed by weekday and date.
        /// </summary>
        public string FormatDayText(int number, DateTime day)
        {
            string dayText = String.Format("{0} {1}", _appUser.CultureInfo.DateTimeFormat.GetShortestDayName(day.DayOfWeek), day.ToShortDateString());
            return string.Format(" {0}: {1}", number, dayText);
        }

        /// <summary>
        /// hh\:mm pads hours and minutes to two digits, so 9:05 to 10:30 gives "09:05 - 10:30".
        /// </summary>
        public string FormatTime(TimeSpan startTime, TimeSpan endTime)
        {
            return String.Format("{0} - {1}", startTime.ToString(@"hh\:mm"), endTime.ToString(@"hh\:mm"));
        }

        /// <summary>
        /// Returns null when the source is not a TrainingEventModel, and throws
        /// ArgumentOutOfRangeException when the start or end date is missing. The start date is
        /// needed to date each agenda day.
        /// </summary>
        public object Map<TSource>(TSource source)
        {
            var trainingEventModel = source as TrainingEventModel;
            if (trainingEventModel == null) 
                return null;

            if (!trainingEventModel.StartDate.HasValue)
                throw new ArgumentOutOfRangeException("source", "The training event must have a start date specified");
            if (!trainingEventModel.EndDate.HasValue)
                throw new ArgumentOutOfRangeException("source", "The training event must have an end date specified");

            var printSource = new SchedulePrintModel();
            // The learner-facing title and the location title each fall back to the plain Title
            // and Location when they are empty.
            printSource.Title = String.IsNullOrEmpty(trainingEventModel.TitleForLearners) ? trainingEventModel.Title : trainingEventModel.TitleForLearners;
            printSource.Tag = trainingEventModel.Tag;
            printSource.Date = DateRangeFormatter.FormatDateRange(trainingEventModel.StartDate, trainingEventModel.EndDate, new Localization(_appUser.LanguageId, _appUser.Mandator.ResourceString).ShortDateTimeFormat);
            printSource.TrainingLocationTitle = (string.IsNullOrEmpty(trainingEventModel.TrainingLocationTitle)) ? trainingEventModel.Location : trainingEventModel.TrainingLocationTitle;
            printSource.TrainersNames = trainingEventModel.TrainersNames;

            // Each key is a zero-based day offset from the start date. Key 0 prints as day 1 on
            // the start date, and key 2 as day 3 two days later. Inactive days are skipped without
            // renumbering the days that follow.
            foreach (var day in trainingEventModel.TrainingEventAgendas)
            {
                if (!day.Value.IsActive)
                    continue;

                var scheduleDay = new SchedulePrintDay();
                if (trainingEventModel.StartDate != null)
                    scheduleDay.DayNumber = FormatDayText(day.Key + 1, ((DateTime)trainingEventModel.StartDate).AddDays(day.Key));
                else
                    scheduleDay.DayNumber = FormatDayNumber(day.Key + 1);

                int daySummaryWithUser = 0;
                int daySummaryOfScored = 0;
                foreach (TrainingEventModel.TrainingEventAgendaEntry agendaEntry in day.Value.Agenda.Values)
                {
                    var entry = new SchedulePrintEntry();
                    entry.Time = FormatTime(agendaEntry.StartTime, agendaEntry.EndTime);
                    entry.Subject = GetTopic(agendaEntry, trainingEventModel.TrainingTitleID);
                    entry.Content = GetContent(agendaEntry);
                    entry.LearningTarget = agendaEntry.Target;
                    entry.MethodAndMedia = FormatMethodAndMedia(agendaEntry.Method, agendaEntry.Media);
                    entry.Competency = agendaEntry.Competence;
                    // Course units are rounded to one decimal (2.25 becomes 2.2 or 2.3 by
                    // Math.Round's default rounding), and the cell is empty when none are set.
                    // Education time is shown only for scorable entries.
                    entry.CU = (agendaEntry.CourseUnits != null) ? Math.Round((double) agendaEntry.CourseUnits.Value, 1).ToString() : "";
                    entry.ET = (agendaEntry.IsScorable) ? agendaEntry.Duration.GetDurationString(true) : string.Empty;

                    scheduleDay.AgendaEntries.Add(entry);

                    // Two totals are kept: the printed summary counts only scorable durations,
                    // while the end time adds up every entry, pauses included.
                    daySummaryOfScored += (agendaEntry.IsScorable) ? agendaEntry.Duration : 0;
                    daySummaryWithUser += agendaEntry.Duration;
                }
                scheduleDay.DaySummaryET = daySummaryOfScored.GetDurationString(true);
                scheduleDay.DayEndTime = "";
                // The day's end time is its start time plus all durations taken as minutes: a
                // 09:00 start with 90, 15 and 60 minutes gives 11:45 plus the clock suffix. It
                // stays empty when the day has no start time.
                if (day.Value.StartTime != null)
                {
                    scheduleDay.DayEndTime = String.Format("{0} {1}", ((TimeSpan)day.Value.StartTime).Add(TimeSpan.FromMinutes(daySummaryWithUser)).ToString(@"hh\:mm"), _appUser.ResourceString("TrainingEventSchedule.Clock"));
                }
                
                printSource.ScheduleDays.Add(scheduleDay);
            }

            return printSource;
        }

        /// <summary>
        /// Pause, welcome and farewell entries get fixed localized labels. Entries without a
        /// TopicId return their free-text topic. Other entries are looked up in the topic cache,
        /// which a KeyNotFoundException aborts when the id is absent.
        /// </summary>
        public string GetTopic(TrainingEventModel.TrainingEventAgendaEntry trainingEventAgendaEntry, Guid trainingTitleID)
        {
            if (trainingEventAgendaEntry.Type == TrainingEventModel.TrainingEventAgendaEntry.AgendaType.pause)
            {
                return _appUser.ResourceString("AdminTool.Inhalt.Trainings.TrainingAgenda.Pause");
            }
            if (trainingEventAgendaEntry.Type == TrainingEventModel.TrainingEventAgendaEntry.AgendaType.welcome)
            {
                return _appUser.ResourceString("AdminTool.Inhalt.Trainings.TrainingAgenda.Welcome");
            }
            if (trainingEventAgendaEntry.Type == TrainingEventModel.TrainingEventAgendaEntry.AgendaType.farewell)
            {
                return _appUser.ResourceString("AdminTool.Inhalt.Trainings.TrainingAgenda.Farewell");
            }
            if (trainingEventAgendaEntry.TopicId == null)
            {
                return trainingEventAgendaEntry.Topic;
            }
            if (_topics == null)
            {
                // Built from the subjects of the training title passed on the first call.
                // ToDictionary throws on duplicate ids.
                _topics = BOTraining.GetSubjectsByTrainingTitle(trainingTitleID).ToDictionary(cKey => cKey.RelatedId, cValue => cValue.RelatedTitle);
            }
            return _topics[(Guid) trainingEventAgendaEntry.TopicId];
        }

        /// <summary>
        /// Entries without a ContentId return their free-text content. Otherwise the title comes
        /// from the content cache, and a KeyNotFoundException is thrown for an unknown id.
        /// </summary>
        public string GetContent(TrainingEventModel.TrainingEventAgendaEntry trainingEventAgendaEntry)
        {
            if (trainingEventAgendaEntry.ContentId == null)
            {
                return trainingEventAgendaEntry.Content;
            }
            if (_contents == null)
            {
                // With multi-mandator trainings the lookup passes a null mandator; otherwise it
                // passes the current mandator's id.
                _contents = BOTrainingAgendaContent.SelectForAssignment(_appUser.Mandator.TrainingsMultiMandator ? (Guid?) null : _appUser.MandantId, string.Empty).ToDictionary(cKey => (Guid) cKey.Id, cValue => cValue.Title);
            }
            return _contents[(Guid)trainingEventAgendaEntry.ContentId];
        }
    }

}
