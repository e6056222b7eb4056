/*
 * Fills two trainer placeholders for the training item from one BOTrainers query. "trainer" lists
 * each name as first name then last name, and "trainersnames" lists it as last name then first
 * name. Both keep the table's row order, and with no rows both become empty strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using Veldabex.BizObjects.TrainingActions;

namespace Veldabex.BizObjects.Mail.Placeholders
{
    [System.Serializable()]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainerPlaceholderFiller : IPlaceholderFiller
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly ITrainingActionContext _context;
        private readonly List<string> _placeholdersFilled = new List<string>()
        {
            "trainer",
            "trainersnames"
        };

        public List<string> PlaceholdersFilled => _placeholdersFilled;

        public TrainerPlaceholderFiller(ITrainingActionContext context)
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
        }

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            // Example: rows (Anna, Berg) and (Carl, Dahl) give "Anna Berg, Carl Dahl".
            string trainerNames = "";
            DataTable dtTrainers = BOTrainers.SelectForTraining(_context.ItemId, null, null);
            foreach (DataRow row in dtTrainers.Rows)
            {
                if (trainerNames.Length > 0) trainerNames += ", ";
                trainerNames = trainerNames + row["firstname"].ToString() + " " + row["lastname"]?.ToString();
            }
            placeholderValues["trainer"] = trainerNames;
            // The same rows give "Berg, Anna; Dahl, Carl". A trainer with an empty first name
            // appears as the last name alone.
            placeholderValues["trainersnames"] = string.Join("; ",
                dtTrainers.AsEnumerable().Select(trainer => trainer.Field<string>("lastName") + (!string.IsNullOrEmpty(trainer.Field<string>("FirstName")) ? ", " + trainer.Field<string>("FirstName") : string.Empty)));
        }
    }
}
