namespace Veldabex.Core.Constants
{
    /// <summary>
    /// Field/column names used by table/query valued functions of searching within the portal.
    /// </summary>
    public static class SearchResultFields
    {
        // general fields
        /// <summary>
        /// Item's Id is usually a GUID
        /// </summary>
        public const string ID = "id";
        public const string TYPE = "type";
        /// <summary>
        /// Snake case like image_id, while most other names here are camelCase. Keep each name
        /// exactly as the functions return it.
        /// </summary>
        public const string LINKTYPE = "linktype_id";
        /// <summary>
        /// The only name here that starts with a capital letter.
        /// </summary>
        public const string ROWNUMBER = "RowNumber";

        // valid for most types of results
        /// <summary>
        /// Usually holding title of a result.
        /// </summary>
        public const string TITLE = "title";
        /// <summary>
        /// DESCRIPTION reads the column "info", not "description".
        /// </summary>
        public const string DESCRIPTION = "info";

        // valid for most types of results
        public const string COSTS = "costs";
        /// <summary>
        /// EDUCATIONTIME reads the column "potentialUserEducationTime".
        /// </summary>
        public const string EDUCATIONTIME = "potentialUserEducationTime";

        public const string DURATION = "duration";
        public const string MINUTES = "minutes";
        public const string SECONDS = "seconds";

        public const string AVAILABLEFROM = "availableFrom";
        public const string AVAILABLETO = "availableTo";

        /// <summary>
        /// Min value = 0, Max value = 1
        /// </summary>
        public const string TRAININGCOUNT = "trainingCount";
        /// <summary>
        /// VIRTUALTRAININGCOUNT and HYBRIDTRAININGCOUNT carry no stated range, unlike
        /// TRAININGCOUNT.
        /// </summary>
        public const string VIRTUALTRAININGCOUNT = "virtualTrainingCount";
        public const string HYBRIDTRAININGCOUNT = "hybridTrainingCount";

        /// <summary>
        /// Min value = 0, Max value = 1
        /// </summary>
        public const string ISGROUPTEST = "isGroupTest";
        /// <summary>
        /// ISVIRTUAL and ISHYBRID carry no stated range, unlike ISGROUPTEST.
        /// </summary>
        public const string ISVIRTUAL = "isVirtual";
        public const string ISHYBRID = "isHybrid";

        /// <summary>
        /// Min value = 0, Max value = 1
        /// </summary>
        public const string ISASSIGNED = "isAssigned";

        /// <summary>
        /// Min value = 0, Max value = 1
        /// </summary>
        public const string INCATALOG = "inCatalog";
        public const string LINKURL = "linkUrl";
        public const string TRAININGTITLEID = "trainingTitleId";
        /// <summary>
        /// DATEINFO reads the column "date".
        /// </summary>
        public const string DATEINFO = "date";
        public const string IMAGEID = "image_id";
        public const string ALLOWRESERVATION = "allowReservation";
        public const string HASRESERVATION = "hasReservation";
    }
}
