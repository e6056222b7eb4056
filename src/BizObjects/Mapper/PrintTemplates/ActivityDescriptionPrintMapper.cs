/*
 * Builds the print model for a training event's detail printout from a TrainingEventModel. Map
 * checks the dates, then walks the agenda day by day to build time lines and agenda rows and to
 * sum course units. It then fills in location, participants, learning type, contact persons and
 * notes, fetching title, contact and learning-type rows from the business layer. Captions come
 * from the current user's resource strings. Agenda content and topic titles are loaded once and
 * cached in two dictionaries on the instance, so a mapper keeps state across calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.BizObjects.Model.PrintModels;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using static Veldabex.Web.Model.AdminTool.ContentManagement.TrainingEventModel;

namespace Veldabex.BizObjects.Mapper.PrintTemplates
{
    [ComVisible(true)]
    public class ActivityDescriptionPrintMapper :  IPrintMapper
    {
        private readonly AppUser _appUser;

        /// <summary>
        /// This cache maps agenda content id to title. It is filled on the first GetContent call
        /// and then reused for the life of the instance.
        /// </summary>
        private Dictionary<Guid, string> _contents;
        /// <summary>
        /// This cache maps topic id to topic title. It is filled on the first GetTopic call that
        /// needs a lookup, using the training title passed in at that time.
        /// </summary>
        private Dictionary<Guid, string> _topics;

        public string TemplateCodeName
        {
            get { return "TrainingEventDetail"; }
        }

        public ActivityDescriptionPrintMapper(AppUser appUser)
        {
            _appUser = appUser;
        }

        /// <summary>
        /// Prefixes the localized "day" caption. TimeTemplate passes the literal "{0}" through
        /// here, so the result can carry a format placeholder.
        /// </summary>
        public string FormatDayNumber(string number)
        {
            return String.Format("{0} {1}", _appUser.ResourceString("TrainingEventDetail.Day"), number);
        }

        /// <summary>
        /// Produces one time line per agenda day. For an active day, a set StartTime replaces the
        /// time of day on startDate, and the end is that start plus dayDuration minutes. For
        /// example, StartTime 09:00 with duration 90 gives 09:00 and 10:30.
        /// </summary>
        public string FormatTrainingTime(int counter, TrainingEventAgendaDay day, DateTime startDate, int dayDuration)
        {

            if (day.IsActive)
            {
                if (day.StartTime != null)
                {
                    startDate = startDate.Date + day.StartTime.Value;
                }

                return String.Format(TimeTemplate, counter, startDate.ToString("HH:mm"), startDate.AddMinutes(dayDuration).ToString("HH:mm"));
            }

            // Inactive days show only the day label followed by a dash, with no times.
            return String.Format("{0}:   -", FormatDayNumber(counter.ToString()));
        }

        /// <summary>
        /// Both parts use the culture's short date format. The "TimespanEnd" word between them
        /// appears only when both dates are present, and a missing date leaves its slot empty while
        /// keeping the spacing.
        /// </summary>
        public string FormatDate(DateTime? startDate, DateTime? endDate)
        {
            string result = "{0}   {1}   {2}";
            return String.Format(
                          result,
                          startDate == null ? "" : ((DateTime) startDate).Date.ToString("d"),
                          startDate != null && endDate != null ? _appUser.ResourceString("AdminTool.General.TimespanEnd") : "",
                          endDate == null ? "" : ((DateTime) endDate).Date.ToString("d")
                    );
        }

        /// <summary>
        /// Returns an empty string when no title row exists for the id; otherwise returns the row's
        /// participants column as text.
        /// </summary>
        public string GetParticipants(Guid trainingTitleID)
        {
            DataRow rowTitle = BOTraining.SelectTitle(trainingTitleID);

            if (rowTitle == null)
            {
                return "";
            }

            return rowTitle["participants"].ToString();
        }

        /// <summary>
        /// Writes one block per contact person: the name, then phone, email, address and country,
        /// each only if non-blank after trimming. Each block is followed by an empty line. When the
        /// event has no Id, or no rows yield any text, it falls back to the model's ContactPersons
        /// values joined with "; ".
        /// </summary>
        public string GetContactPersons(TrainingEventModel trainingEventModel)
        {
            string contact = String.Empty;

            if (trainingEventModel.Id.HasValue)
            {
                DataTable contactPersons = BOTraining.GetContactPersons(trainingEventModel.Id.Value);

                foreach (DataRow contactPersonRow in contactPersons.Rows)
                {

                    // The extra newline before each following person, together with the newline
                    // that ends the previous block, leaves a blank line between people.
                    if (!String.IsNullOrEmpty(contact))
                    {
                        contact += Environment.NewLine;
                    }

                    contact += String.Format("{0}{1}", contactPersonRow["fullName"], Environment.NewLine);

                    if (!String.IsNullOrEmpty(contactPersonRow["phone"].ToString().Trim()))
                    {
                        contact += String.Format(
                            "{0}: {1}{2}",
                            _appUser.ResourceString("AdminTool.General.Caption.Phone"),
                            contactPersonRow["phone"],
                            Environment.NewLine);
                    }

                    if (!String.IsNullOrEmpty(contactPersonRow["email"].ToString().Trim()))
                    {
                        contact += String.Format(
                            "{0}: {1}{2}",
                            _appUser.ResourceString("AdminTool.General.Caption.User.Email"),
                            contactPersonRow["email"],
                            Environment.NewLine);
                    }

                    if (!String.IsNullOrEmpty(contactPersonRow["Address"].ToString().Trim()))
                    {
                        contact += String.Format(
                            "{0}{1}",
                            contactPersonRow["Address"],
                            Environment.NewLine);
                    }

                    if (!String.IsNullOrEmpty(contactPersonRow["Country"].ToString().Trim()))
                    {
                        contact += String.Format(
                            "{0}{1}",
                            contactPersonRow["Country"],
                            Environment.NewLine);
                    }
                }
            }
            
            if (!String.IsNullOrEmpty(contact))
            {
                return contact;
            }          

            return string.Join("; ", trainingEventModel.ContactPersons.Values);
        }

        /// <summary>
        /// Builds a composite format string in two passes. The inner Format inserts resource words
        /// and the literal placeholders "{0}", "{1}" and "{2}", which FormatTrainingTime then fills
        /// with the day counter, start time and end time.
        /// </summary>
        public string TimeTemplate
        {
            get
            {
                return
                    string.Format("{0}:   {1} {2}   {3}   {4} {5}",
                                  FormatDayNumber("{0}"), "{1}", _appUser.ResourceString("LearnerDesktop.ToggleControl.Text.OClock"),
                                  _appUser.ResourceString("AdminTool.General.TimespanEnd"), "{2}",
                                  _appUser.ResourceString("LearnerDesktop.ToggleControl.Text.OClock"));
            }
        }

        /// <summary>
        /// Returns null for any source that is not a TrainingEventModel. It throws
        /// ArgumentOutOfRangeException when either date is missing, because the agenda dates are
        /// counted from StartDate and the header needs both dates.
        /// </summary>
        public object Map<TSource>(TSource source)
        {
            var model = source as TrainingEventModel;
            if (model == null)
            {
                return null;
            }

            if (model.StartDate == null)
            {
                throw new ArgumentOutOfRangeException("source", "The training event must have a start date specified");
            }

            if (model.EndDate == null)
            {
                throw new ArgumentOutOfRangeException("source", "The training event must have an end date specified");
            }

            var printModel = new TrainingEventPrintModel
                                 {
                                     Title = String.IsNullOrEmpty(model.TitleForLearners) ? model.Title : model.TitleForLearners,
                                     Tag = model.Tag,
                                     Date = FormatDate(model.StartDate, model.EndDate)
                                 };
            
            // Course units are summed as float across all active entries and rounded only once at
            // the end.
            var totalCourseUnits = 0f;
            var dayCounter = 1;
            var agendaDate = (DateTime)model.StartDate;

            // dayCounter and agendaDate advance for every day, active or not. Day numbers and
            // dates therefore match the day's position in the agenda, not the count of active
            // days.
            foreach (var day in model.TrainingEventAgendas.Values)
            {
                var entryCounter = 1;
                int duration = 0;

                var agendaDay = new TrainingEventPrintModel.AgendaDay();

                if (day.IsActive)
                {

                    // Only active days add duration and course units; an inactive day is passed a
                    // duration of 0.
                    foreach (var entry in day.Agenda.Values)
                    {
                        duration += entry.Duration;
                        totalCourseUnits += entry.CourseUnits ?? 0;

                        var agendaItem = new TrainingEventPrintModel.AgendaItem
                                             {
                                                 Day = entryCounter == 1 ? FormatDayNumber(dayCounter.ToString()) : "",
                                             };

                        if (entry.Type == TrainingEventModel.TrainingEventAgendaEntry.AgendaType.pause)
                        {
                            agendaItem.Content = _appUser.ResourceString("AdminTool.Inhalt.Trainings.TrainingAgenda.Pause");
                        }
                        else if (entry.Type == TrainingEventModel.TrainingEventAgendaEntry.AgendaType.welcome)
                        {
                            agendaItem.Content = _appUser.ResourceString("AdminTool.Inhalt.Trainings.TrainingAgenda.Welcome");
                        }
                        else if (entry.Type == TrainingEventModel.TrainingEventAgendaEntry.AgendaType.farewell)
                        {
                            agendaItem.Content = _appUser.ResourceString("AdminTool.Inhalt.Trainings.TrainingAgenda.Farewell");
                        }
                        else
                        {
                            // For ordinary entries, linked content is shown by its cached title,
                            // and free-text content is shown as typed.
                            agendaItem.Content = entry.ContentId != null ? GetContent((Guid)entry.ContentId) : entry.Content;
                        }
                        
                        agendaItem.Target = entry.Target;
                        agendaItem.Topic = GetTopic(entry, model.TrainingTitleID);

                        agendaDay.AgendaItems.Add(agendaItem);

                        entryCounter++;
                    }
                }
                
                agendaDay.TrainingTime = FormatTrainingTime(dayCounter, day, agendaDate, duration);

                // An active day with no entries still gets one row with the day label, so it
                // appears in the agenda table.
                if (agendaDay.AgendaItems.Count == 0 && day.IsActive)
                {
                    agendaDay.AgendaItems.Add(new TrainingEventPrintModel.AgendaItem
                    {
                        Day = FormatDayNumber(dayCounter.ToString()),
                        Content = "",
                        Target = ""
                    });

                }
                // DayTimes lists every day, including inactive ones with a dash, while AgendaDays
                // holds only active days.
                printModel.DayTimes.Add(agendaDay);
                if (day.IsActive)
                {
                    printModel.AgendaDays.Add(agendaDay);
                }

                agendaDate = agendaDate.AddDays(1);

                dayCounter++;
            }

            printModel.TrainingLocationTitle = String.IsNullOrEmpty(model.TrainingLocationTitle) ? model.Location : model.TrainingLocationTitle;
            printModel.TrainersNames = model.TrainersNames;
            printModel.Participants = GetParticipants(model.TrainingTitleID);

            if (model.LearningTypeId != null)
            {
                DataRow rowLearningType = BOItems.SelectLearningType((int)model.LearningTypeId);
                if (rowLearningType != null)
                {
                    // The learning type's codekey is appended to a fixed resource-key prefix to
                    // get the localized name. Nothing is set if no row is found.
                    printModel.LearningType = _appUser.ResourceString(String.Format("AdminTool.General.Lists.LearningType.{0}", rowLearningType["codekey"]));
                }
            }

            if (!String.IsNullOrEmpty(model.LearningContent))
            {
                printModel.LearningContent = _appUser.ResourceString(String.Format("AdminTool.General.Lists.LearningContent.{0}", model.LearningContent));
            }
            printModel.EducationTime = CommonHelper.GetDurationString(model.EducationTime, true);

            // Convert.ToInt32 rounds to the nearest whole number, with ties going to the even one:
            // 2.5 gives "2" and 3.5 gives "4".
            printModel.CourseUnits = Convert.ToInt32(totalCourseUnits).ToString();

            printModel.ContactPerson = GetContactPersons(model);
            printModel.HintsForParticipants = model.HintsForParticipants;

            printModel.ProtocolCreator = model.CreatedBy;

            return printModel;
        }

        /// <summary>
        /// On first use, this loads all assignable agenda contents, for every mandator when the
        /// mandator allows multi-mandator trainings and otherwise only for the user's own. An
        /// unknown id returns an empty string.
        /// </summary>
        private string GetContent(Guid id)
        {
            if (_contents == null)
            {
                _contents = BOTrainingAgendaContent.SelectForAssignment(_appUser.Mandator.TrainingsMultiMandator ? null : (Guid?)_appUser.MandantId, String.Empty)
                    .ToDictionary(cKey => cKey.Id.Value, cValue => cValue.Title);
            }

            return _contents == null || !_contents.ContainsKey(id) ? "" : _contents[id];
        }

        /// <summary>
        /// Pause, welcome and farewell entries get fixed localized captions, and entries without
        /// TopicId return their free-text Topic.
        /// </summary>
        public string GetTopic(
            TrainingEventModel.TrainingEventAgendaEntry trainingEventAgendaEntry, 
            Guid trainingTitleID
         ) {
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

            // The topic dictionary is built only once, so later calls with a different
            // trainingTitleID reuse the first title's topics.
            if (_topics == null)
            {
                _topics = BOTraining.GetSubjectsByTrainingTitle(trainingTitleID)
                   .ToDictionary(cKey => cKey.RelatedId, cValue => cValue.RelatedTitle);
            }

            // A TopicId missing from the dictionary raises KeyNotFoundException here.
            return this._topics[(Guid)trainingEventAgendaEntry.TopicId];
        }
    }
}
