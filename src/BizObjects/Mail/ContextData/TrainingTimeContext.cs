/*
 * Carries the values for a training time mail: seminar name, start and end dates as formatted
 * strings, buffered start and end strings, a virtual session link, and the item, mandator and
 * executing user IDs. Values are fixed in the constructor, apart from AffectedUserDetails, which
 * callers may set afterwards. The training and the mandator are fetched lazily and cached, so a
 * caller that already holds the training can pass it in and no lookup is needed.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData;

[ComVisible(true)]
public class TrainingTimeContext : ITrainingTimeContext, ICoordinatedMailContext, ITrainingContext
{
    /// <summary>
    /// Null until supplied through trainingData or loaded on first read of Training.
    /// </summary>
    private BOTrainingAction.Training _training;
    private Mandator _mandator;

    /// <summary>
    /// Only the first nine arguments are required.
    /// </summary>
    public TrainingTimeContext(string seminar, string startDate, string endDate, string startDateBuffer,
        string endDateBuffer, string virtualSessionLink, Guid itemId, Guid mandatorId, int executingUserId,
        DateTime? dateToSend = null, Guid? trainingId = null, Guid? organizerId = null,
        BOTrainingAction.Training trainingData = null)
    {
        Seminar = seminar;
        StartDate = startDate;
        EndDate = endDate;
        StartDateBuffer = startDateBuffer;
        EndDateBuffer = endDateBuffer;
        VirtualSessionLink = virtualSessionLink;
        ItemId = itemId;
        MandatorId = mandatorId;
        ExecutingUserId = executingUserId;
        DateToSend = dateToSend;
        TrainingId = trainingId;
        OrganizerId = organizerId;
        // A null trainingData keeps _training null, which the getter later treats as "not loaded
        // yet".
        Training = trainingData;
    }

    public string Seminar { get; private set; }
    public string StartDate { get; private set; }
    public string EndDate { get; private set; }
    public string StartDateBuffer { get; private set; }
    public string EndDateBuffer { get; private set; }
    public string VirtualSessionLink { get; private set; }
    public Guid ItemId { get; private set; }
    public Guid MandatorId { get; private set; }
    public int ExecutingUserId { get; private set; }
    public UserBasicDetails AffectedUserDetails { get; set; }
    public DateTime? DateToSend { get; private set; }
    public Guid? TrainingId { get; private set; }
    public Guid? OrganizerId { get; private set; }

    public BOTrainingAction.Training Training
    {
        get
        {
            if (_training == null)
            {
                // Selects the training by MandatorId and ItemId across all workflow types; once
                // set, it is never reloaded.
                _training = new BOTrainingAction.Training(BOTraining.Select(MandatorId, ItemId),
                    BOTraining.WorkflowType.All);
            }

            return _training;
        }
        private set => _training = value;
    }

    public string ResourceLookup(int languageId, string resourceKey)
    {
        // The first lookup fetches the mandator; later calls reuse it.
        if (_mandator == null)
        {
            _mandator = BOMandator.GetMandator(MandatorId);
        }

        return _mandator.ResourceString(languageId, resourceKey);
    }
}
