/*
 * Fills the training's event placeholders: titles, tag, location, notes, description, the current
 * database date, start and end dates with and without buffers, and two date-range forms. All dates
 * are formatted for the recipient's language using the resource strings of the recipient's
 * mandator, which is loaded once per call. Text fields are set first. The date block sits inside a
 * try, so a missing StartDate or EndDate is logged as a warning instead of failing the whole mail.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.PlaceholderFormatters;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Web.UI;
using WELRODOR.Utils;
using WELRODOR.Utils.DateFormatting;

namespace Veldabex.BizObjects.Mail.Placeholders
{
    [System.Serializable()]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingEventPlaceholderFiller : IPlaceholderFiller
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly ITrainingActionContext _context;
        private readonly IActionExecutingUser _executingUser;

        private readonly List<string> _placeholdersFilled = new List<string>()
        {
            "seminar",
            "roomBooking",
            "currentDate",
            "tag",
            "location",
            "startDate",
            "endDate",
            "startDateOnly",
            "endDateOnly",
            "dateRange",
            "participantNotes",
            "organisationalNotes",
            "startdatebuffer",
            "enddatebuffer",
            "description",
            PlaceHolderKeys.DateRangeFormatted
        };

        public List<string> PlaceholdersFilled => _placeholdersFilled;

        /// <summary>
        /// The context must carry TrainingData and a non-empty ItemId; the executing user is stored
        /// without a check.
        /// </summary>
        public TrainingEventPlaceholderFiller(ITrainingActionContext context, IActionExecutingUser executingUser)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (context.TrainingData == null || context.ItemId == Guid.Empty)
            {
                throw new ArgumentException("The training view model or its ID were null in the context.", nameof(context));
            }

            _context = context;
            _executingUser = executingUser;
        }

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            // Loaded on each call from the recipient's MandatorId, so recipients of different
            // mandators get their own formats.
            Mandator mandator = BOMandator.GetMandator(recipient.MandatorId);

            // seminar prefers TitleForLearners, while roomBooking below always takes the plain
            // Title.
            placeholderValues["seminar"] = string.IsNullOrEmpty(_context.TrainingData.TitleForLearners)
                ? _context.TrainingData.Title
                : _context.TrainingData.TitleForLearners;
            placeholderValues["roomBooking"] = _context.TrainingData.Title;
            // Passing null as the end date formats a single date with the short date-only format.
            placeholderValues["currentDate"] = DateRangeFormatter.FormatDateRange(Database.GetDatabaseTime(), null,
                new Localization(recipient.LanguageId, mandator.ResourceString).ShortDateOnlyFormat);

            placeholderValues["tag"] = _context.TrainingData.Tag;
            placeholderValues["location"] = _context.TrainingData.Location;

            // The notes and description keys are written only when non-empty. Otherwise they keep
            // whatever value the dictionary already held, or stay absent.
            if (!string.IsNullOrEmpty(_context.TrainingData.HintsForParticipants))
            {
                placeholderValues["participantNotes"] = _context.TrainingData.HintsForParticipants;
            }

            if (!string.IsNullOrEmpty(_context.TrainingData.OrganizationalInfo))
            {
                placeholderValues["organisationalNotes"] = _context.TrainingData.OrganizationalInfo;
            }

            if (!string.IsNullOrEmpty(_context.TrainingData.Description))
            {
                placeholderValues["description"] = _context.TrainingData.Description;
            }
            try
            {
                // StartDate.Value and EndDate.Value throw when the date is null. The exception
                // ends the block at that point, so keys assigned earlier in the block keep their
                // values and later ones are not written.
                placeholderValues["startDate"] = DateRangeFormatter.FormatDateRange(_context.TrainingData.StartDate.Value, null,
                    new Localization(recipient.LanguageId, mandator.ResourceString).ShortDateOnlyFormat);
                placeholderValues["endDate"] = DateRangeFormatter.FormatDateRange(_context.TrainingData.EndDate.Value, null,
                    new Localization(recipient.LanguageId, mandator.ResourceString).ShortDateOnlyFormat);
                // A missing buffer is written as 0 instead of being left out.
                placeholderValues["startdatebuffer"] = _context.TrainingData.BufferBefore.GetValueOrDefault().ToString();
                placeholderValues["enddatebuffer"] = _context.TrainingData.BufferAfter.GetValueOrDefault().ToString();
                // startDateOnly and endDateOnly format the dates after
                // CommonHelper.GetDateWithBuffer applies BufferBefore with -1 and BufferAfter with
                // 1.
                placeholderValues["startDateOnly"] = DateRangeFormatter.FormatDateRange(
                    CommonHelper.GetDateWithBuffer(_context.TrainingData.StartDate.Value, _context.TrainingData.BufferBefore, -1), null,
                    new Localization(recipient.LanguageId, mandator.ResourceString).ShortDateOnlyFormat);
                placeholderValues["endDateOnly"] = DateRangeFormatter.FormatDateRange(
                    CommonHelper.GetDateWithBuffer(_context.TrainingData.EndDate.Value, _context.TrainingData.BufferAfter, 1), null,
                    new Localization(recipient.LanguageId, mandator.ResourceString).ShortDateOnlyFormat);
                // Unlike the other date keys, dateRange passes both nullable dates and uses the
                // short date-time format.
                placeholderValues["dateRange"] = DateRangeFormatter.FormatDateRange(_context.TrainingData.StartDate,
                        _context.TrainingData.EndDate,
                        new Localization(recipient.LanguageId, mandator.ResourceString).ShortDateTimeFormat);

                // The factory argument selects the formatter type; the result is the single-day or
                // multi-day resource text.
                placeholderValues[PlaceHolderKeys.DateRangeFormatted] = PlaceholderFormatterFactory.GetPlaceholderFormatter(MailPlaceholderFormatterTypes.DateRangePlaceholderFormatter,
                        new ResourceStringFormat(mandator.ResourceStringFormat))
                    .FormatPlaceholderValue(recipient.LanguageId,
                        new object[]
                        {
                            _context.TrainingData.StartDate.Value,
                            _context.TrainingData.EndDate.Value
                        });
            }
            catch (Exception ex)
            {
                log.Warn(
                    "Caught exception when trying to set place holder {startDate}, {endDate}, {startDateOnly}, {endDateOnly}, {startdatebuffer}, {enddatebuffer} or {dateRangeFormatted}", ex);
            }
        }
    }
}
