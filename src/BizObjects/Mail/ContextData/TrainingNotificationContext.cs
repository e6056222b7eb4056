/*
 * Carries the values a training notification mail fills in: seminar name, date strings that arrive
 * already formatted, week count, and the item, mandator and executing user IDs. Every property is
 * set once in the constructor, except AffectedUserDetails, which callers may assign later. The
 * training record and the mandator are both loaded on first use and cached, so neither lookup runs
 * unless something reads Training or calls ResourceLookup.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData;

[ComVisible(true)]
public class TrainingNotificationContext : ITrainingNotificationContext, ICoordinatedMailContext, ITrainingContext
{
    /// <summary>
    /// Null until trainingData is passed in or Training is first read.
    /// </summary>
    private BOTrainingAction.Training _training;
    private Mandator _mandator;

    /// <summary>
    /// Only the first ten arguments are required; passing trainingData avoids the lazy load in
    /// Training.
    /// </summary>
    public TrainingNotificationContext(string seminar, string startDate, string endDate, string startDateOnly,
        string endDateOnly, string dateRange, string weekCount, Guid itemId, Guid mandatorId,
        int executingUserId, DateTime? dateToSend = null, Guid? trainingId = null, Guid? organizerId = null, BOTrainingAction.Training trainingData = null, string dateRangeOld = null)
    {
        Seminar = seminar;
        StartDate = startDate;
        EndDate = endDate;
        StartDateOnly = startDateOnly;
        EndDateOnly = endDateOnly;
        DateRange = dateRange;
        WeekCount = weekCount;
        ItemId = itemId;
        MandatorId = mandatorId;
        ExecutingUserId = executingUserId;
        DateToSend = dateToSend;
        TrainingId = trainingId;
        OrganizerId = organizerId;
        // Uses the private setter, so a null trainingData leaves _training null and the getter
        // loads it later.
        Training = trainingData;
        DateRangeOld = dateRangeOld;
    }

    public string Seminar { get; private set; }
    public string StartDate { get; private set; }
    public string EndDate { get; private set; }
    public string StartDateOnly { get; private set; }
    public string EndDateOnly { get; private set; }
    public string DateRange { get; private set; }
    public string DateRangeOld { get; private set; }
    public string WeekCount { get; private set; }
    public Guid ItemId { get; private set; }
    public Guid MandatorId { get; private set; }
    public int ExecutingUserId { get; private set; }
    /// <summary>
    /// The only property with a public setter; it stays null unless a caller assigns it.
    /// </summary>
    public UserBasicDetails AffectedUserDetails { get; set; }
    public DateTime? DateToSend { get; private set; }
    public Guid? TrainingId { get; private set; }
    public Guid? OrganizerId { get; private set; }

    public BOTrainingAction.Training Training
    {
        get
        {
            // Loads the training for ItemId within MandatorId with all workflow types, and keeps
            // the result for later reads.
            if (_training == null)
            {
                _training = new BOTrainingAction.Training(BOTraining.Select(MandatorId, ItemId),
                    BOTraining.WorkflowType.All);
            }

            return _training;
        }
        private set => _training = value;
    }

    public string ResourceLookup(int languageId, string resourceKey)
    {
        // The mandator is fetched once per context and reused for every later resource lookup.
        if (_mandator == null)
        {
            _mandator = BOMandator.GetMandator(MandatorId);
        }

        return _mandator.ResourceString(languageId, resourceKey);
    }
}
