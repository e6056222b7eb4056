/*
 * Defines the string keys that mail templates use as placeholder names, each held in a public
 * static readonly field so code can refer to a key by field rather than by literal. Only the
 * string value matters when a key is matched. The field name is just the handle in code, and the
 * two do not always agree in case, as with EducationTime holding educationtime. The fields are
 * static readonly rather than const, so their values are read at run time and callers in other
 * assemblies see a changed value without being recompiled. The fields are roughly grouped by
 * initial letter in blocks separated by blank lines.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// This class provides the keys that may be used as placeholder in mail templates. Most of them are also defined as names in the database.
    /// </summary>
    [ComVisible(true)]
    public static class PlaceHolderKeys
    {
        /// <summary>
        /// Values keep their own casing: activationLink is camelCase, while the appointment keys
        /// below are PascalCase. Where keys are matched by plain string equality, as the Intersect
        /// in TrainingBookingMailFactory does, a template writing appointmentTitle would not match
        /// AppointmentTitle.
        /// </summary>
        public static readonly string ActivationLink = "activationLink";
        public static readonly string ActualYearlyStatus = "actualYearlyStatus";
        public static readonly string AdminFirstname = "adminFirstname";
        public static readonly string AdminLastname = "adminLastname";
        public static readonly string AdminLogin = "adminLogin";
        public static readonly string AppointmentTitle = "AppointmentTitle";
        public static readonly string AppointmentStart = "AppointmentStart";
        public static readonly string AppointmentEnd = "AppointmentEnd";
        public static readonly string AppointmentDescription = "AppointmentDescription";
        public static readonly string AppointmentLocation = "AppointmentLocation";
        public static readonly string AppointmentUrl = "AppointmentUrl";
        /// <summary>
        /// AppointmentStarterURL ends in upper-case URL and AppointmentUrl does not, so the two
        /// values are distinct keys even though they look alike.
        /// </summary>
        public static readonly string AppointmentStarterURL = "AppointmentStarterURL";
        public static readonly string AreaLink = "areaLink";
        public static readonly string AreaLinkExternal = "areaLinkExternal";
        public static readonly string AreaTitle = "areaTitle";
        public static readonly string AttachmentCertificationUserList = "attachmentCertificationUserList";
        public static readonly string Author = "author";
        /// <summary>
        /// AuthorMail and AuthorPhone hold fully lower-case values, authormail and authorphone,
        /// although their field names are PascalCase.
        /// </summary>
        public static readonly string AuthorMail = "authormail";
        public static readonly string AuthorPhone = "authorphone";

        public static readonly string Benefit = "benefit";
        public static readonly string Body = "body";

        public static readonly string ConfirmationLink = "confirmationLink";
        public static readonly string ContactPersons = "contactPersons";
        public static readonly string Contents = "contents";
        public static readonly string CreatorFirstname = "creatorFirstname";
        public static readonly string CreatorLastname = "creatorLastname";
        public static readonly string Creditpoints = "creditpoints";
        public static readonly string CurrentDate = "currentDate";
        public static readonly string CurrentYear = "currentYear";
        public static readonly string Date = "date";
        public static readonly string DateRange = "dateRange";
        public static readonly string DateRangeFormatted = "dateRangeFormatted";
        public static readonly string DayBeforeOverrideDate = "dayBeforeOverrideDate";
        public static readonly string DeltaEducationTime = "deltaEducationTime";
        public static readonly string Details = "details";

        /// <summary>
        /// EducationTime, Enddatebuffer and several neighbours hold all lower-case values, while
        /// endDate and endDateOnly are camelCase; copy the value, not the field name, into a
        /// template.
        /// </summary>
        public static readonly string EducationTime = "educationtime";
        public static readonly string EndDate = "endDate";
        public static readonly string Enddatebuffer = "enddatebuffer";
        public static readonly string EndDateOnly = "endDateOnly";
        public static readonly string EndOfCertification = "endOfCertification";
        /// <summary>
        /// EntryLinkExternal holds entrylinkExternal, with link in lower case but a capital E in
        /// External, which differs from the postingLinkExternal pattern used for
        /// PostingLinkExternal.
        /// </summary>
        public static readonly string EntryLinkExternal = "entrylinkExternal";
        public static readonly string EntrySubject = "entrysubject";
        public static readonly string EntryText = "entrytext";
        public static readonly string ExpirationTimeDays = "expirationTimeDays";
        public static readonly string ExpirationTimeWeeks = "expirationTimeWeeks";

        /// <summary>
        /// FEEDBACK is the only field named in capitals; its value is the ordinary lower-case
        /// feedback.
        /// </summary>
        public static readonly string FEEDBACK = "feedback";
        public static readonly string Firstname = "firstname";
        public static readonly string FollowingYear = "followingYear";
        public static readonly string Forumname = "forumname";
        public static readonly string ForumnameExternal = "forumnameExternal";

        public static readonly string Headline = "headline";
        public static readonly string Hotel = "hotel";
        public static readonly string Hoteldetails = "hoteldetails";
        /// <summary>
        /// HotelParking keeps a capital first letter in its value, unlike trainingLocationParking
        /// further down.
        /// </summary>
        public static readonly string HotelParking = "HotelParking";

        public static readonly string InternalID = "internalID";
        public static readonly string ItemAvailableFrom = "itemAvailableFrom";
        public static readonly string ItemAvailableTo = "itemAvailableTo";
        public static readonly string ItemInfoLink = "itemInfoLink";
        public static readonly string ItemLink = "itemLink";
        public static readonly string ItemRatingLink = "itemRatingLink";
        public static readonly string ItemName = "itemName";
        public static readonly string ItemType = "itemType";

        public static readonly string Lastname = "lastname";
        public static readonly string Location = "location";
        public static readonly string LoginLink = "loginLink";
        public static readonly string LogonName = "logonname";
        public static readonly string LinkCertificationOverviews = "linkCertificationOverviews";

        public static readonly string Manager = "manager";
        /// <summary>
        /// Mandator.Name is the only value here that contains a dot, so a template must include the
        /// dot for this key to match.
        /// </summary>
        public static readonly string MandatorName = "Mandator.Name";
        public static readonly string Mediatype = "mediatype";
        public static readonly string ModifiedEntries = "modifiedentries";
        public static readonly string Module = "module";
        public static readonly string ModuleItemsStatusList = "moduleItemsStatusList";
        public static readonly string ModuleItems = "moduleitems";

        public static readonly string NewEntries = "newentries";
        public static readonly string NotificationUserList = "notificationUserList";

        public static readonly string OrganisationalNotes = "organisationalNotes";
        public static readonly string OverallRatingStars = "overallRatingStars";
        public static readonly string Overnightstay = "overnightstay";
        public static readonly string OverrideDate = "overrideDate";

        /// <summary>
        /// Password and SetPassword hold separate values, password and setpassword, so a template
        /// naming one does not bring in the other.
        /// </summary>
        public static readonly string Password = "password";
        public static readonly string ParticipantsList = "participantsList";
        public static readonly string ParticipantNotes = "participantNotes";

        public static readonly string Participants = "participants";
        public static readonly string PostingLink = "postingLink";
        public static readonly string PostingLinkExternal = "postingLinkExternal";
        public static readonly string PostingTitle = "postingTitle";
        public static readonly string Preconditions = "preconditions";
        public static readonly string Qualification = "qualification";
        public static readonly string QualificationCurrentMinTime = "qualificationCurrentMinTime";

        public static readonly string Reason = "reason";
        public static readonly string RequalificationDate = "requalificationdate";
        public static readonly string Room = "room";
        public static readonly string RoomBooking = "roomBooking";

        public static readonly string Seminar = "seminar";
        public static readonly string Salutation = "salutation";
        public static readonly string SetPassword = "setpassword";
        public static readonly string Signature = "signature";
        public static readonly string StartDate = "startDate";
        /// <summary>
        /// Startdatebuffer matches Enddatebuffer in spelling: both are all lower case, unlike
        /// startDate and startDateOnly.
        /// </summary>
        public static readonly string Startdatebuffer = "startdatebuffer";
        public static readonly string StartDateOnly = "startDateOnly";
        public static readonly string StartOfCertification = "startOfCertification";
        public static readonly string StreetName = "streetName";
        public static readonly string StreetNumber = "streetNumber";

        public static readonly string Tag = "tag";
        public static readonly string Target = "target";
        public static readonly string TargetYearlyStatus = "targetYearlyStatus";
        public static readonly string Timestamp = "timestamp";
        public static readonly string Title = "title";
        /// <summary>
        /// Today and CurrentDate (currentDate) are separate keys with separate values, so a
        /// template using one is not matched by a filler that lists only the other.
        /// </summary>
        public static readonly string Today = "today";
        /// <summary>
        /// Token and TokenLifetime are distinct values, token and tokenlifetime, and the latter is
        /// all lower case.
        /// </summary>
        public static readonly string Token = "token";
        public static readonly string TokenLifetime = "tokenlifetime";
        public static readonly string Town = "town";
        public static readonly string Trainer = "trainer";
        public static readonly string TrainingLocation = "trainingLocation";
        public static readonly string TrainingLocationDetails = "trainingLocationDetails";
        public static readonly string TrainingLocationMapLink = "trainingLocationMapLink";
        public static readonly string TrainingLocationParking = "trainingLocationParking";
        public static readonly string Trainersnames = "trainersnames";

        public static readonly string Url = "url";
        public static readonly string User = "user";
        public static readonly string UserExpectations = "userExpectations";
        public static readonly string UserFirstname = "userFirstname";
        public static readonly string UserItemRatingCategories = "userItemRatingCategories";
        public static readonly string UserLastname = "userLastname";
        /// <summary>
        /// Username and UserName differ only in the case of one letter. Their values, username and
        /// userName, are separate keys under ordinal comparison, so use exactly the one a given
        /// filler lists.
        /// </summary>
        public static readonly string Username = "username";
        public static readonly string UserName = "userName";
        public static readonly string VirtualSessionLink = "virtualSessionLink";

        public static readonly string WbtUpdateInfo = "wbtUpdateInfo";
        public static readonly string Webinarlink = "webinarlink";
        public static readonly string WeekCount = "weekCount";
        public static readonly string ZipCode = "zipcode";
        /// <summary>
        /// Description, TransferURL and ActionType sit after the Z block rather than in their
        /// alphabetical places. Search the whole class before adding a key, so that no second field
        /// gets the same value; at present no two fields share a value.
        /// </summary>
        public static readonly string Description = "description";
        public static readonly string TransferURL = "transferURL";
        public static readonly string ActionType = "actionType";

    }
}
