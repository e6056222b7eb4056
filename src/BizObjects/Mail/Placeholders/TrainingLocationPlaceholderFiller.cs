/*
 * Fills the training-location placeholders from a location id and the id of a user whose resource
 * strings and mandator supply the labels and the map base URL. It clears its keys and stops early
 * when either id is missing or the user does not exist. It then reads the location row and, when
 * the row has an address, builds an HTML details block and a map link. Parking text comes from a
 * separate address id on the same row. Any exception is logged as a warning, and the placeholders
 * keep whatever was set before it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using log4net;
using Veldabex.BizObjects.ItemBooking;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Mail.Placeholders
{
    [System.Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingLocationPlaceholderFiller : IPlaceholderFiller
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private readonly Guid? _trainingLocationId;
        private readonly int? _executingUserId;

        private readonly List<string> _placeholdersFilled = new List<string>()
        {
            PlaceHolderKeys.TrainingLocationDetails,
            PlaceHolderKeys.TrainingLocationMapLink,
            PlaceHolderKeys.TrainingLocation,
            PlaceHolderKeys.Location,
            PlaceHolderKeys.TrainingLocationParking
        };

        public List<string> PlaceholdersFilled => _placeholdersFilled;

        /// <summary>
        /// Both ids may be null. The check happens in FillPlaceholders, where a null leaves the
        /// cleared placeholders empty.
        /// </summary>
        public TrainingLocationPlaceholderFiller(Guid? trainingLocationId, int? executingUserId)
        {
            _trainingLocationId = trainingLocationId;
            _executingUserId = executingUserId;
        }

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            try
            {
                // Location is not cleared here; it is written only when a location row is found.
                placeholderValues[PlaceHolderKeys.TrainingLocationDetails] = string.Empty;
                placeholderValues[PlaceHolderKeys.TrainingLocationMapLink] = string.Empty;
                placeholderValues[PlaceHolderKeys.TrainingLocation] = string.Empty;
                placeholderValues[PlaceHolderKeys.TrainingLocationParking] = string.Empty;
                if (_trainingLocationId == null || _executingUserId == null)
                {
                    return;
                }

                // The user is loaded only for its localized labels and its mandator; without it
                // every value stays empty.
                var participant = AppUser.Get(_executingUserId.Value, false);
                if (participant == null)
                {
                    return;
                }

                DataRow row = BOTrainingLocations.GetTrainingLocation(_trainingLocationId.Value);
                if (row != null)
                {
                    // The learner title wins unless it is DBNull or empty, in which case the plain
                    // title is used. Location gets the same text.
                    placeholderValues[PlaceHolderKeys.TrainingLocation] = row.IsNull("titleForLearners") || string.IsNullOrEmpty(row["titleForLearners"].ToString())
                        ? row["title"].ToString()
                        : row["titleForLearners"].ToString();
                    placeholderValues[PlaceHolderKeys.Location] = placeholderValues[PlaceHolderKeys.TrainingLocation];
                    // Without an address id, the details and map link stay empty even though the
                    // title was set.
                    if (!row.IsNull("address_id"))
                    {
                        var FtTraLoc = new BOOrganisationUnits.Address
                        {
                            Id = CommonHelper.GetGuid(row["address_id"])
                        };

                        BOOrganisationUnits.Address address = FtTraLoc;
                        address.LoadDataFromDatabase();
                        var streetName = address.StreetName;
                        var streetNumber = address.StreetNumber;
                        var country = address.Country;
                        var zipCode = address.ZipCode;
                        var town = address.Town;
                        var htmlLineBreak = "<br>";
                        var location = participant.ResourceString("MailTemplate.AdminTool.Placeholder.trainingLocationDetails.Address") + ": ";
                        var address1 = string.Empty;
                        // Example: street "Main", number "5", country empty, zip "12345" and town
                        // "Springfield" give the address label, then "Main 5<br>", then " 12345
                        // Springfield<br>".
                        if (!string.IsNullOrEmpty(streetName) || !string.IsNullOrEmpty(streetNumber))
                        {
                            address1 = location + string.Format("{0} {1}" + htmlLineBreak, streetName, streetNumber);
                        }

                        if (!string.IsNullOrEmpty(country) || !string.IsNullOrEmpty(zipCode) || !string.IsNullOrEmpty(town))
                        {
                            // The label is added only once, whether the address starts with the
                            // street line or only with the country line.
                            if (string.IsNullOrEmpty(address1))
                            {
                                address1 = location;
                            }

                            address1 += string.Format("{0} {1} {2}" + htmlLineBreak, country, zipCode, town);
                        }

                        // Phone, homepage and e-mail each become a "label: value<br>" line only
                        // when the column holds non-empty text; otherwise they add nothing to the
                        // details.
                        var phone = !row.IsNull("phoneNumber") && !string.IsNullOrEmpty(row["phoneNumber"].ToString())
                            ? string.Format("{0}: {1}" + htmlLineBreak, participant.ResourceString("MailTemplate.AdminTool.Placeholder.trainingLocationDetails.Phone"),
                                row["phoneNumber"].ToString())
                            : string.Empty;
                        var homepage = !row.IsNull("homepage") && !string.IsNullOrEmpty(row["homepage"].ToString())
                            ? string.Format("{0}: {1}" + htmlLineBreak, participant.ResourceString("MailTemplate.AdminTool.Placeholder.trainingLocationDetails.HomePage"),
                                row["homepage"].ToString())
                            : string.Empty;
                        var email = !row.IsNull("email") && !string.IsNullOrEmpty(row["email"].ToString())
                            ? string.Format("{0}: {1}" + htmlLineBreak, participant.ResourceString("MailTemplate.AdminTool.Placeholder.trainingLocationDetails.eMail"), row["email"].ToString())
                            : string.Empty;
                        var trainingLocDetails = string.Format("{0}{1}{2}{3}", address1, phone, homepage, email);
                        placeholderValues[PlaceHolderKeys.TrainingLocationDetails] = trainingLocDetails;

                        // The coordinates of the loaded address are passed as strings, together
                        // with the mandator's base URL and 16.
                        var mapLink = BOTrainingAction.GetLocationMapLink(participant.Mandator.BaseVeldabexUrl, address.Latitude.ToString(), address.Longitude.ToString(), 16);

                        // A non-empty link is wrapped in an anchor with localized text; an empty
                        // or null result is stored as returned.
                        if (!string.IsNullOrEmpty(mapLink))
                        {
                            placeholderValues[PlaceHolderKeys.TrainingLocationMapLink] = $"<a href=\"{mapLink}\">{participant.ResourceString("MailTemplate.AdminTool.Placeholder.trainingLocationMapLink")}</a>";
                        }
                        else
                        {
                            placeholderValues[PlaceHolderKeys.TrainingLocationMapLink] = mapLink;
                        }
                    }

                    // Parking does not depend on address_id and uses its own column.
                    if (!row.IsNull("parkingAddress_id"))
                    {
                        placeholderValues[PlaceHolderKeys.TrainingLocationParking] = BOTrainingAction.FillPlaceholderParkingAddress(CommonHelper.GetGuid(row["parkingAddress_id"]));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("Caught exception when trying to set place holder {location}", ex);
            }
        }
    }
}
