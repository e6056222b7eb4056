/*
 * Fills the room placeholder with the comma-separated names of all rooms booked for the training,
 * found through ITrainingContext's TrainingId. Each room shows its learner title when that is set
 * and non-empty, and otherwise its title. Errors are logged as warnings and leave the room value
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Mail.Placeholders
{
    [System.Serializable()]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingRoomPlaceholderFiller : IPlaceholderFiller
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly ITrainingContext _context;

        private readonly List<string> _placeholdersFilled = new List<string>()
        {
            PlaceHolderKeys.Room
        };

        public List<string> PlaceholdersFilled => _placeholdersFilled;

        public TrainingRoomPlaceholderFiller(ITrainingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Only TrainingId is validated, so a null id fails here instead of at Value in
            // FillPlaceholders.
            if (context.TrainingId == null)
            {
                throw new ArgumentException("The training view model or its ID were null in the context.", nameof(context));
            }

            _context = context;
        }

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            try
            {
                placeholderValues[PlaceHolderKeys.Room] = string.Empty;
                var trainingId = _context.TrainingId;
                var dtRoom = BOTrainingLocations.GetRoomsForTraining(trainingId.Value);
                // A null table leaves Room empty; an empty table gives an empty joined string.
                if (dtRoom != null)
                {
                    // The same text is also written to PlaceHolderKeys.RoomBooking, which is not
                    // listed in PlaceholdersFilled. Example: room "R1" with learner title "Hall A"
                    // and room "R2" with no learner title give "Hall A, R2".
                    placeholderValues[PlaceHolderKeys.Room] = placeholderValues[PlaceHolderKeys.RoomBooking] = string.Format("{0}",
                        string.Join(", ", dtRoom.AsEnumerable().Select(room => room.IsNull("titleForLearners") || string.IsNullOrEmpty(room["titleForLearners"].ToString())
                            ? room["title"].ToString()
                            : room["titleForLearners"].ToString())));
                }
            }
            catch (Exception ex)
            {
                log.Warn("Caught exception when trying to set place holder {room}", ex);
            }
        }
    }
}
