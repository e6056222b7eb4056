namespace Veldabex.BizObjects
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Web;

    using Veldabex.BizObjects.Model.AdminTool;
    using Veldabex.BizObjects.Mail;
    using Veldabex.BizObjects.Mail.Placeholders;
    using Veldabex.BizObjects.Mail.ContextData;
    using Veldabex.BizObjects.ItemBooking;
    using Veldabex.Core.DTO;
    using Veldabex.Core.Enums;
    using Veldabex.DataAccess;

    /// <summary>
    /// summary of BOSelfRegistration.
    /// </summary>
    [ComVisible(true)]
    public class BOSelfRegistration
    {
        #region enums

        /// <summary>
        /// Akzeptierte Sortierwerte.
        /// </summary>
        [Serializable]
        public enum SortSpec
        {
            /// <summary>
            /// Noch nicht definierter oder unbekannter Sortierwert.
            /// </summary>
            Undef = -1,
            
            /// <summary>
            /// Sortierung nach Title aufsteigend.
            /// </summary>
            TitleAsc,
            
            /// <summary>
            /// Sortierung nach Title absteigend.
            /// </summary>
            TitleDesc,
            
            /// <summary>
            /// Sortierung nach Description aufsteigend.
            /// </summary>
            DescriptionAsc,
            
            /// <summary>
            /// Sortierung nach Description absteigend.
            /// </summary>
            DescriptionDesc,

            /// <summary>
            /// Sortierung aufsteigend nach Name des Erstellers.
            /// </summary>
            CreatedByAsc,

            /// <summary>
            /// Sortierung absteigend nach Name des Erstellers.
            /// </summary>
            CreatedByDesc,

            /// <summary>
            /// Sortierung aufsteigend nach Datum der Erstellung.
            /// </summary>
            CreatedDateAsc,

            /// <summary>
            /// Sortierung absteigend nach Datum der Erstellung.
            /// </summary>
            CreatedDateDesc,

            /// <summary>
            /// Sortierung aufsteigend nach Aktivierungsart.
            /// </summary>
            ActivationTypeAsc,

            /// <summary>
            /// Sortierung absteigend nach Aktivierungsart.
            /// </summary>
            ActivationTypeDesc,

            /// <summary>
            /// Sortierung aufsteigend nach Anzahl Nutzer des Selbstregistrierungslinks.
            /// </summary>
            PendingUsersAsc,

            /// <summary>
            /// Sortierung absteigend nach Anzahl Nutzer des Selbstregistrierungslinks.
            /// </summary>
            PendingUsersDesc,

            /// <summary>
            /// Sortierung aufsteigend nach Datum der letzten Bearbeitung des Selbstregistrierungslinks.
            /// </summary>
            ModifiedDateAsc,

            /// <summary>
            /// Sortierung absteigend nach Datum der letzten Bearbeitung des Selbstregistrierungslinks.
            /// </summary>
            ModifiedDateDesc,

            /// <summary>
            /// Sortierung aufsteigend nach Name des letzten Nutzers, der den Selbstregistrierungslink bearbeitet hat.
            /// </summary>
            ModifiedByAsc,

            /// <summary>
            /// Sortierung absteigend nach Name des letzten Nutzers, der den Selbstregistrierungslink bearbeitet hat.
            /// </summary>
            ModifiedByDesc,
        }

        [Serializable]
        public enum SortSpecUsers
        {
            /// <summary>
            /// the enum value for an undefined sort order.
            /// </summary>
            Undef = -1,

            LastnameAsc,
            LastnameDesc,

            FirstnameAsc,
            FirstnameDesc,

            LoginAsc,
            LoginDesc,

            StatusAsc,
            StatusDesc,

            CreatedByAsc,
            CreatedByDesc,

            CreatedDateAsc,
            CreatedDateDesc,
        }

        [Serializable]
        public enum ActivationType
        {
            Automatically,
            Manually,
            MailActivation
        }

        [Serializable]
        public enum ActivationStatus
        {
            Registered,
            Rejected,
            Activated,
            Deleted
        }

        #endregion

        #region Variables

        /// <summary>
        /// This logger is shared by all static methods. It also receives the failures swallowed by
        /// ActivateSelfRegisteredUsersPassword and AssignSelfRegisterTargetGroups.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BOSelfRegistration));

        #endregion

        #region Public Methods

        /// <summary>
        /// converts the passed caption into an enum sort value.
        /// </summary>
        /// <param name="caption">The caption of the clicked column.</param>
        /// <param name="ascDesc">String which indicates a ascending or descending sort order ("desc" if it is for descending,
        /// any other or no value for ascending).</param>
        /// <returns>the corresponding enum value for the sort order.</returns>
        public static SortSpec DetermineSortSpecLinks(string caption, string ascDesc)
        {
            // A null caption returns TitleAsc without looking at ascDesc. An unmatched caption
            // keeps TitleAsc but is still flipped to TitleDesc by "desc".
            SortSpec enumSort = SortSpec.TitleAsc;

            if (caption != null)
            {
                // Matching is on the whole resource key, exact and case-sensitive. The ModifyName
                // and ModifyDate captions select the CreatedBy and CreatedDate sorts.
                switch (caption)
                {
                    case ":AdminTool.AdminSelfRegistrationLinks.Caption.Title":
                        enumSort = SortSpec.TitleAsc;
                        break;
                    case ":AdminTool.General.ModifyName":
                        enumSort = SortSpec.CreatedByAsc;
                        break;
                    case ":AdminTool.General.ModifyDate":
                        enumSort = SortSpec.CreatedDateAsc;
                        break;
                    case ":AdminTool.AdminSelfRegistrationLinks.Caption.ActivationType":
                        enumSort = SortSpec.ActivationTypeAsc;
                        break;
                    case ":AdminTool.AdminSelfRegistrationLinks.Caption.PendingUsers":
                        enumSort = SortSpec.PendingUsersAsc;
                        break;
                }

                // Each Desc member directly follows its Asc member in SortSpec, so adding one
                // flips the direction. For example, TitleAsc (0) becomes TitleDesc (1). The
                // comparison is exact and case-sensitive, so only "desc" gives descending order. A
                // null ascDesc throws here whenever caption is not null.
                if (ascDesc.Equals("desc"))
                {
                    // we have to +1 therefore of the Asc & Desc enum
                    enumSort = enumSort + 1;
                }
            }

            return enumSort;
        }

        public static SortSpecUsers DetermineSortSpecUsers(string caption, string ascDesc)
        {
            // With a null caption the result is FirstnameAsc, whatever ascDesc says. An unmatched
            // caption keeps FirstnameAsc and may still be flipped.
            SortSpecUsers enumSort = SortSpecUsers.FirstnameAsc;

            if (caption != null)
            {
                switch (caption)
                {
                    case ":AdminTool.AdminSelfRegistrationsActivation.Caption.Firstname":
                        enumSort = SortSpecUsers.FirstnameAsc;
                        break;
                    case ":AdminTool.AdminSelfRegistrationsActivation.Caption.Lastname":
                        enumSort = SortSpecUsers.LastnameAsc;
                        break;
                    case ":AdminTool.AdminSelfRegistrationsActivation.Caption.Login":
                        enumSort = SortSpecUsers.LoginAsc;
                        break;
                    case ":AdminTool.AdminSelfRegistrationsActivation.Caption.Status":
                        enumSort = SortSpecUsers.StatusAsc;
                        break;
                }

                // This uses the same rule as for links. Each Desc member of SortSpecUsers follows
                // its Asc member, so LastnameAsc (0) + 1 is LastnameDesc (1). Only the exact text
                // "desc" flips it, and a null ascDesc throws when caption is set.
                if (ascDesc.Equals("desc"))
                {
                    // we have to +1 therefor of the Asc & Desc enum
                    enumSort = enumSort + 1;
                }
            }

            return enumSort;
        }

        /// <summary>
        /// Selects the users which are assigned to a selfregistration link.
        /// </summary>
        /// <param name="linkID">the id of the selfregistration link.</param>
        /// <param name="sortSpec">how the users shall be sorted.</param>
        /// <param name="cursorPos">the position within the list of items.</param>
        /// <param name="maxRecords">the maximum number of records to retrieve.</param>
        /// <param name="maxRecordsInDatabase">total amount of users.</param>
        /// <param name="globalSearchValue">The value to search for in the whole selected row.</param>
        /// <param name="filterStatus">the status to filter for.</param>
        /// <param name="filterModifiedBy">the administrator to filter for.</param>
        /// <returns>the result set with the selected records.</returns>
        public static DataTable SelectSelfRegisteredUsers(Guid linkID, SortSpecUsers sortSpec, int cursorPos, int? maxRecords, ref int maxRecordsInDatabase, string globalSearchValue, string filterStatus, string filterModifiedBy)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameterList = new List<SqlParameter>();

            parameterList.Add(new SqlParameter("@selfRegistrationLink_id", linkID));
            SqlParameter parameter = new SqlParameter("@recordsInDatabase", SqlDbType.Int);
            parameter.Direction = ParameterDirection.Output;
            parameterList.Add(parameter);

            // Null and -1 both leave @recordsPerPage out, so the procedure's own default applies.
            // Any other value, including 0, is sent as the page size.
            if (maxRecords != null)
            {
                if (maxRecords != -1)
                {
                    parameterList.Add(new SqlParameter("@recordsPerPage", maxRecords));
                }
            }

            parameterList.Add(new SqlParameter("@cursorPos", cursorPos));

            // The enum's integer value is what the procedure sees, so this depends on the member
            // order of SortSpecUsers.
            parameterList.Add(new SqlParameter("@sortOrder", (int)sortSpec));

            // An empty search text is passed as a typed parameter with no value rather than as an
            // empty string.
            if (string.IsNullOrEmpty(globalSearchValue))
            {
                parameterList.Add(new SqlParameter("@globalSearch", SqlDbType.NVarChar));
            }
            else
            {
                parameterList.Add(new SqlParameter("@globalSearch", globalSearchValue));
            }

            // filterStatus must be numeric text. Anything else makes Convert.ToInt32 throw a
            // FormatException before the database is reached.
            if (string.IsNullOrEmpty(filterStatus))
            {
                parameterList.Add(new SqlParameter("@filterStatus", SqlDbType.Int));
            }
            else
            {
                parameterList.Add(new SqlParameter("@filterStatus", Convert.ToInt32(filterStatus)));
            }

            if (string.IsNullOrEmpty(filterModifiedBy))
            {
                parameterList.Add(new SqlParameter("@filterModifiedBy", SqlDbType.NVarChar));
            }
            else
            {
                parameterList.Add(new SqlParameter("@filterModifiedBy", filterModifiedBy));
            }

            DataSet retVal = null;
            try
            {
                retVal = db.GetDataSetRows("sp_GetSelfRegisteredUsers", parameterList);

                // The output parameter is filled only once the procedure has run, so it is read
                // after the call and before the result check. The count is set even when null is
                // returned below.
                maxRecordsInDatabase = System.Convert.ToInt32(parameter.Value);

                // A DataSet without tables yields null, not an empty table.
                if (retVal != null && retVal.Tables.Count > 0)
                {
                    // there should be only one result set
                    return retVal.Tables[0];
                }
            }
            finally
            {
                if (retVal != null)
                {
                    retVal.Dispose();
                }

                // The connection is closed in finally, so it is released when the procedure throws
                // as well.
                db.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// Parses a string as ActivationType enum.
        /// </summary>
        /// <param name="activationType">A string containing the activation type.</param>
        /// <returns>The ActivationType enum for the specified string.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If the specified value is not valid.</exception>
        public static BOSelfRegistration.ActivationType ParseActivationType(string activationType)
        {
            // Enum.IsDefined with a string matches member names exactly and case-sensitively. So
            // "manually", or a numeric string such as "1", is rejected here even though Enum.Parse
            // alone would accept it. A null argument makes IsDefined throw ArgumentNullException
            // instead.
            if (!Enum.IsDefined(typeof(BOSelfRegistration.ActivationType), activationType))
            {
                throw new ArgumentOutOfRangeException(string.Format("{0} is not a valid ActivationType", activationType));
            }

            return (BOSelfRegistration.ActivationType)Enum.Parse(typeof(BOSelfRegistration.ActivationType), activationType);
        }

        /// <summary>
        /// Parses a string as ActivationStatus enum.
        /// </summary>
        /// <param name="activationStatus">String containing the activation status.</param>
        /// <returns>The ActivationStatus for the specified string.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If the specififed value is not valid.</exception>
        public static BOSelfRegistration.ActivationStatus ParseActivationStatus(string activationStatus)
        {
            // The same rule as ParseActivationType applies: only exact member names such as
            // "Rejected" pass.
            if (!Enum.IsDefined(typeof(BOSelfRegistration.ActivationStatus), activationStatus))
            {
                throw new ArgumentOutOfRangeException(string.Format("{0} is not a valid ActivationStatus", activationStatus));
            }

            return (BOSelfRegistration.ActivationStatus)Enum.Parse(typeof(BOSelfRegistration.ActivationStatus), activationStatus);
        }

        /// <summary>
        /// marks a self registration link as deleted, so it cannot be seen on any list anymore.
        /// </summary>
        /// <param name="id">the unique ID of the self registration link to delete.</param>
        /// <param name="userID">the unique ID of the user who deletes the self registration link.</param>
        public static void DeleteSelfRegistrationLink(Guid id, int userID)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameterList = new List<SqlParameter>();

            parameterList.Add(new SqlParameter("@selfRegistrationLink_id", id));
            parameterList.Add(new SqlParameter("@user_id", userID));

            try
            {
                db.Execute("sp_DeleteSelfRegistrationLink", parameterList);
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Gets the users assigned to a self registration link.
        /// </summary>
        /// <param name="selfRegistrationLinkID">The ID of which to retrieve users.</param>
        /// <param name="mandatorID">The mandator's ID.</param>
        /// <param name="onlySelectedUsers">flag which indicates that the result shall contain only the selected users for the passed selfregistration link.</param>
        /// <returns>A <see cref="DataTable"/> containing the users.</returns>
        public static DataTable GetSelfRegistrationLinkNotificationUsers(Guid selfRegistrationLinkID, Guid mandatorID, bool onlySelectedUsers)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@mandator_id", mandatorID));
            parameterList.Add(new SqlParameter("@selfRegistrationLink_id", selfRegistrationLinkID));
            // The flag is sent as an int, 1 for true and 0 for false.
            parameterList.Add(new SqlParameter("@onlySelectedUsers", Convert.ToInt32(onlySelectedUsers ? 1 : 0)));

            try
            {
                // Tables[0] is read without a check, so a call that returns no result set throws
                // instead of returning null.
                return db.GetDataSetRows("sp_GetSelfRegistrationUsers", parameterList).Tables[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Gets the target groups which are valid for the accessor's selection within a self registration link.
        /// </summary>
        /// <param name="selfRegistrationLinkID">The selected self registration link ID.</param>
        /// <param name="mandatorID">The mandator's ID.</param>
        /// <param name="onlySelectedTargetGroups">flag which indicates that the result shall contain only the selected target groups for the passed selfregistration link.</param>
        /// <param name="user">The user that has permission for certain Target Groups.</param>
        /// <returns>A <see cref="DataTable"/> containing the target groups.</returns>
        public static DataTable GetSelfRegistrationLinkTargetGroups(Guid selfRegistrationLinkID, Guid mandatorID, bool onlySelectedTargetGroups, AppUser user)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@mandator_id", mandatorID));
            parameterList.Add(new SqlParameter("@selfRegistrationLink_id", selfRegistrationLinkID));
            parameterList.Add(new SqlParameter("@onlySelectedTGs", Convert.ToInt32(onlySelectedTargetGroups ? 1 : 0)));

            // A null user, as passed by AssignSelfRegisterTargetGroups, or a user with
            // FcnIsAuthorizedForAllTGs, sends no @tgm_user_id and so gets no per-user restriction.
            if ((user != null) && (!user.HasFunction(Function.FcnIsAuthorizedForAllTGs)))
            {
                parameterList.Add(new SqlParameter("@tgm_user_id", user.UserId));
            }

            try
            {
                return db.GetDataSetRows("sp_GetSelfRegistrationTargetGroups", parameterList).Tables[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// updates the target groups assigned to the selfregistration link.
        /// </summary>
        /// <param name="selfRegistrationID">the id of the self registration link.</param>
        /// <param name="targetGroupDeleteList">delete target groups from the list (comma separated list of guids).</param>
        /// <param name="targetGroupList">assign target groups from the list (comma separated list of target guids).</param>
        public static void ApplyTargetGroupsToSelfRegistrationLink(
            Guid selfRegistrationID,
            string targetGroupDeleteList,
            string targetGroupList)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameterList = new List<SqlParameter>();

            parameterList.Add(new SqlParameter("@selfRegistrationLink_id", selfRegistrationID));
            // A null list leaves the parameter out altogether, while an empty string is still
            // sent.
            if (targetGroupDeleteList != null)
            {
                parameterList.Add(new SqlParameter("@targetGroupDelete_id_list", targetGroupDeleteList));
            }

            if (targetGroupList != null)
            {
                parameterList.Add(new SqlParameter("@targetGroup_id_list", targetGroupList));
            }

            try
            {
                db.Execute("sp_ApplyTargetGroupsToSelfRegistrationLink", parameterList);
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// updates the users assigned to the selfregistration link.
        /// </summary>
        /// <param name="selfRegistrationID">the id of the self registration link.</param>
        /// <param name="userIdList">list of users to store (comma separated list of users).</param>
        public static void ApplyUsersToSelfRegistrationLink(Guid selfRegistrationID, string userIdList)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameterList = new List<SqlParameter>();

            parameterList.Add(new SqlParameter("@selfRegistrationLink_id", selfRegistrationID));
            // A null list leaves @user_id_list out, while an empty string is still sent.
            if (userIdList != null)
            {
                parameterList.Add(new SqlParameter("@user_id_list", userIdList));
            }

            try
            {
                db.Execute("sp_ApplyUsersToSelfRegistrationLink", parameterList);
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Creates a new selfregistration link in the DB or updates an existing link.
        /// </summary>
        /// <param name="id">The id of the self registration link to change, or null if a new link has to be created.</param>
        /// <param name="mandatorID">The id of the mandator this self registration link belongs to.</param>
        /// <param name="isGlobal">Flag to enable the marking of this link as global link.</param>
        /// <param name="isAnonymousLoginAllowed">Flag to enable anonymous access with this link.</param>
        /// <param name="title">The title of the self registration link.</param>
        /// <param name="description">The description of the self registration link.</param>
        /// <param name="isActive">Flag which indicates that the link is active or not.</param>
        /// <param name="requirePassword">Flag to enable password protection for this link.</param>
        /// <param name="password">The password of this selfregistration link which is needed to activate the link.</param>
        /// <param name="requireIPRange">Flag to enable IP range protection for this link.</param>
        /// <param name="ipRange">The IP range for this selfregistration link (comma separated).</param>
        /// <param name="requirePrivacyConfirm">Flag which indicates that it is compulsory to confirm the privacy agreement.</param>
        /// <param name="requireDataConfirm">Flag which indicates that it is compulsory to confirm the data processing.</param>
        /// <param name="requireLicenseAndTermsConfirm">Flag which indicates that it is compulsory to confirm the license and terms of contract.</param>
        /// <param name="activationType">Type of the activation of the self registered user.</param>
        /// <param name="userID">The unique ID of the changing/adding user.</param>
        /// <returns>The changed or added self registration ID.</returns>
        public static Guid UpdateSelfRegistrationLink(
            Guid? id,
            Guid mandatorID,
            bool isGlobal,
            bool isAnonymousLoginAllowed,
            string title,
            string description,
            bool isActive,
            bool requirePassword,
            string password,
            bool requireIPRange,
            string ipRange,
            bool requirePrivacyConfirm,
            bool requireDataConfirm,
            bool requireLicenseAndTermsConfirm,
            BOSelfRegistration.ActivationType activationType,
            int userID)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameterList = new List<SqlParameter>();
            // A null id is sent without a value, which is how this method creates a link. The
            // procedure returns the created or updated id in column "id" of its first row.
            parameterList.Add(new SqlParameter("@selfRegistrationLink_id", id));
            parameterList.Add(new SqlParameter("@mandator_id", mandatorID));
            parameterList.Add(new SqlParameter("@isGlobal", isGlobal));
            parameterList.Add(new SqlParameter("@isAnonymousLoginAllowed", isAnonymousLoginAllowed));
            parameterList.Add(new SqlParameter("@title", title));
            parameterList.Add(new SqlParameter("@description", description));
            parameterList.Add(new SqlParameter("@isActive", isActive));
            parameterList.Add(new SqlParameter("@requirePassword", requirePassword));
            // The password is passed as given. Unlike CreateSelfRegisteredUser, no one-way
            // encryption is applied here.
            parameterList.Add(new SqlParameter("@password", password));
            parameterList.Add(new SqlParameter("@requireIPRange", requireIPRange));
            parameterList.Add(new SqlParameter("@ipRange", ipRange));
            parameterList.Add(new SqlParameter("@requirePrivacyConfirm", requirePrivacyConfirm));
            parameterList.Add(new SqlParameter("@requireDataConfirm", requireDataConfirm));
            parameterList.Add(new SqlParameter("@requireLicenseAndTermsConfirm", requireLicenseAndTermsConfirm));
            // The activation type is sent as its integer value, so it depends on the member order
            // of ActivationType.
            parameterList.Add(new SqlParameter("@activationType", (int)activationType));
            parameterList.Add(new SqlParameter("@user_id", userID));

            try
            {
                // This throws if the procedure returns no table or no row.
                return (Guid)db.GetDataSetRows("sp_ChangeSelfRegistrationLink", parameterList).Tables[0].Rows[0]["id"];
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Gets the selfregistration link which is marked as global.
        /// </summary>
        /// <param name="mandatorID">The mandator's id the link belongs to.</param>
        /// <returns>DataRow with the link's detail data.</returns>
        public static DataRow GetGlobalSelfRegistration(Guid mandatorID)
        {
            // A null link id together with a mandator id asks the procedure for that mandator's
            // global link.
            return GetSelfRegistrationLink(null, mandatorID);
        }

        /// <summary>
        /// Gets the details for the requested self registration link.
        /// </summary>
        /// <param name="selfRegistrationLinkID">The requested self registration link ID (or null if not set).</param>
        /// <param name="mandatorID">The mandator's id if the selfregistration link to lookup shall be marked as global.</param>
        /// <returns>DataRow with the link's detail data.</returns>
        public static DataRow GetSelfRegistrationLink(Guid? selfRegistrationLinkID, Guid? mandatorID)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameterList = new List<SqlParameter>();

            if (mandatorID != null)
            {
                parameterList.Add(new SqlParameter("@mandator_id", mandatorID));
            }

            if (selfRegistrationLinkID != null)
            {
                parameterList.Add(new SqlParameter("@selfRegistrationLink_id", selfRegistrationLinkID.Value));
            }

            try
            {
                // Tables[0] is unchecked. An empty table gives null below.
                DataTable returnTable = db.GetDataSetRows("sp_GetSelfRegistrationLink", parameterList).Tables[0];
                if (returnTable != null && returnTable.Rows.Count > 0)
                {
                    // More than one row is logged as fatal but is not treated as an error, and the
                    // first row is still returned. The message speaks of global links even when a
                    // link id was given.
                    if (returnTable.Rows.Count > 1)
                    {
                        log.FatalFormat("Mandator {0} has {1} global self-registration links - please fix database!", mandatorID, returnTable.Rows.Count);
                    }

                    return returnTable.Rows[0];
                }
            }
            finally
            {
                db.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// creates result set of selfregistration links.
        /// </summary>
        /// <param name="mandatorID">the mandator with which to select.</param>
        /// <param name="sortSpec">how to sort the result set.</param>
        /// <param name="cursorPos">the position of the cursor.</param>
        /// <param name="maxRecords">null, or -1 (all) or max number of records to be returned.</param>
        /// <param name="maxRecordsInDatabase">lenghth of the returned result set.</param>
        /// <returns>returns the selected result set.</returns>
        public static DataTable GetSelfRegistrationLinks(Guid mandatorID, SortSpec sortSpec, int cursorPos, int? maxRecords, ref int maxRecordsInDatabase)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameterList = new List<SqlParameter>();

            parameterList.Add(new SqlParameter("@mandator_id", mandatorID));
            SqlParameter parameter = new SqlParameter("@recordsInDatabase", SqlDbType.Int);
            parameter.Direction = ParameterDirection.Output;
            parameterList.Add(parameter);

            // Null and -1 both omit @recordsPerPage, so the procedure's default applies.
            if (maxRecords != null)
            {
                if (maxRecords != -1)
                {
                    parameterList.Add(new SqlParameter("@recordsPerPage", maxRecords));
                }
            }

            parameterList.Add(new SqlParameter("@cursorPos", cursorPos));

            parameterList.Add(new SqlParameter("@sortOrder", (int)sortSpec));

            DataSet retVal = null;
            try
            {
                // This is the same procedure as Select, called without @globalSearch and @filter.
                retVal = db.GetDataSetRows("sp_GetSelfRegistrationLinks", parameterList);

                maxRecordsInDatabase = System.Convert.ToInt32(parameter.Value);

                if (retVal != null && retVal.Tables.Count > 0)
                {
                    // there should be only one result set
                    return retVal.Tables[0];
                }
            }
            finally
            {
                if (retVal != null)
                {
                    retVal.Dispose();
                }

                db.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// generate a result set of self registration links.
        /// </summary>
        /// <param name="mandatorId">ID of the mandator.</param>
        /// <param name="sortSpec">how to sort the result set.</param>
        /// <param name="cursorPos">cursor position.</param>
        /// <param name="maxRecords">null, -1 (all) or max number of records to be returned.</param>
        /// <param name="maxRecordsInDatabase">number of returned rows.</param>
        /// <param name="globalSearchValue">The value to search for in the whole selected row.</param>
        /// <param name="filter">filter to apply to the query.</param>
        /// <returns>returns the selected result set.</returns>
        public static DataTable Select(Guid mandatorId, SortSpec sortSpec, int cursorPos, int? maxRecords,
            ref int maxRecordsInDatabase, string globalSearchValue, string filter)
        {
            var parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@sortOrder", (int)sortSpec));
            parameters.Add(new SqlParameter("@cursorPos", cursorPos));
            // Unlike the other list methods, @recordsPerPage is always sent here. Null or -1 sends
            // it typed but without a value.
            if (maxRecords != null && -1 != maxRecords)
            {
                parameters.Add(new SqlParameter("@recordsPerPage", maxRecords));
            }
            else
            {
                parameters.Add(new SqlParameter("@recordsPerPage", SqlDbType.Int));
            }
            // This is InputOutput and is seeded with the caller's current value. The procedure's
            // value replaces it after the call.
            var recordsInDatabaseParam = new SqlParameter("@recordsInDatabase", maxRecordsInDatabase)
                { Direction = ParameterDirection.InputOutput };
            parameters.Add(recordsInDatabaseParam);
            parameters.Add(new SqlParameter("@mandator_id", mandatorId));
            if (string.IsNullOrEmpty(globalSearchValue))
            {
                parameters.Add(new SqlParameter("@globalSearch", SqlDbType.NVarChar));
            }
            else
            {
                parameters.Add(new SqlParameter("@globalSearch", globalSearchValue));
            }

            // filter is numeric text parsed with Convert.ToInt32. Empty text leaves the parameter
            // without a value.
            if (string.IsNullOrEmpty(filter))
            {
                parameters.Add(new SqlParameter("@filter", SqlDbType.Int));
            }
            else
            {
                parameters.Add(new SqlParameter("@filter", Convert.ToInt32(filter)));
            }

            var db = new DbAccess();
            try
            {
                // A non-zero return code is raised as DatabaseException, and maxRecordsInDatabase
                // is then left unchanged.
                int returnValue = db.GetDataSetRows(out var resultDataSet, "sp_GetSelfRegistrationLinks", parameters);
                if (returnValue != 0)
                {
                    throw new Exceptions.DatabaseException("sp_GetSelfRegistrationLinks", returnValue);
                }
                // The procedure must set this output. A null value turns into empty text and
                // int.Parse then throws.
                maxRecordsInDatabase = int.Parse(recordsInDatabaseParam.Value.ToString());
                return resultDataSet.Tables[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// create a new self registration user.
        /// </summary>
        /// <param name="mandator_id">the mandator id to whom this self registration link belongs.</param>
        /// <param name="selfRegistrationLink_id">the id of the self registration link which is used for this self registration request.</param>
        /// <param name="login">the log the user wants to use.</param>
        /// <param name="password">the password the user wants to use.</param>
        /// <param name="title">the title of the user.</param>
        /// <param name="firstname">the users firstname.</param>
        /// <param name="lastname">the users lastname.</param>
        /// <param name="street">the users street name.</param>
        /// <param name="number">the users street number.</param>
        /// <param name="zipcode">the users zip code.</param>
        /// <param name="town">the users town.</param>
        /// <param name="company">the users company.</param>
        /// <param name="department">the users department.</param>
        /// <param name="agency">the users agency.</param>
        /// <param name="phone">the users phone number.</param>
        /// <param name="email">the users email address.</param>
        /// <param name="externalId">the users external id (generated register num).</param>
        /// <returns>the new created, unique id of the self register user.</returns>
        public static Guid CreateSelfRegisteredUser(
            Guid mandator_id,
            Guid selfRegistrationLink_id,
            string login,
            string password,
            string title,
            string firstname,
            string lastname,
            string street,
            string number,
            string zipcode,
            string town,
            string company,
            string department,
            string agency,
            string phone,
            string email,
            string externalId)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameterList = new List<SqlParameter>();

            parameterList.Add(new SqlParameter("@mandator_id", mandator_id));
            parameterList.Add(new SqlParameter("@selfRegistrationLink_id", selfRegistrationLink_id));
            parameterList.Add(new SqlParameter("@login", login));
            // The password is hashed one way before it leaves this method.
            // ActivateSelfRegisteredUser later copies the stored hash with
            // PasswordAlreadyEncrypted set, so it is not hashed a second time.
            parameterList.Add(new SqlParameter("@password", Veldabex.Core.Cryptor.OneWayEncription(password)));
            parameterList.Add(new SqlParameter("@title", title));
            parameterList.Add(new SqlParameter("@firstname", firstname));
            parameterList.Add(new SqlParameter("@lastname", lastname));
            parameterList.Add(new SqlParameter("@streetname", street));
            parameterList.Add(new SqlParameter("@streetnumber", number));
            parameterList.Add(new SqlParameter("@zipcode", zipcode));
            parameterList.Add(new SqlParameter("@town", town));
            parameterList.Add(new SqlParameter("@company", company));
            parameterList.Add(new SqlParameter("@department", department));
            parameterList.Add(new SqlParameter("@agency", agency));
            parameterList.Add(new SqlParameter("@phone", phone));
            parameterList.Add(new SqlParameter("@email", email));
            parameterList.Add(new SqlParameter("@externalId", externalId));

            try
            {
                // The new id is read from column "id" of the first row, and an empty result
                // throws.
                return (Guid)db.GetDataSetRows("sp_CreateSelfRegisteredUser", parameterList).Tables[0].Rows[0]["id"];
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Send a notification message to the organizers.
        /// </summary>
        /// <param name="mandator">The mandator which send the notification.</param>
        /// <param name="selfRegistrationLink_id">The id of the selfregistration link, which was used to register.</param>
        /// <param name="login">The login of the new user.</param>
        /// <param name="firstname">The firstname of the new user.</param>
        /// <param name="lastname">The lastname of the new user.</param>
        /// <param name="link">The link to the administrator tool.</param>
        /// <param name="languageId">Id of the language for notification.</param>
        public static void NotifyUsers(Mandator mandator, Guid selfRegistrationLink_id, string login, string firstname, string lastname, string link, int languageId)
        {
            var mailTemplateId = "Selfregistration.AdminNotification";

            var selfRegistrationContext = new SelfRegistrationContext(firstname, lastname, login, link,
                                                                      new Address(), string.Empty, mandator.Id, null,
                                                                      null, selfRegistrationLink_id, null);
            var placeholderCombiner =
                new MessagePlaceholderCombiner<ISelfRegistrationContext>(selfRegistrationContext, new
                                                                          SelfRegistrationMailFactory(),
                                                                          new ActionExecutingUser());

            var sender = new CoordinatedMailSender(mailTemplateId, selfRegistrationContext,
                                                   placeholderCombiner);
            MailRecipient receiver;
            // Only LanguageId is set on the recipient. No address, name or user id comes from this
            // method.
            receiver = new MailRecipient() { LanguageId = languageId };
            sender.SendEmail(receiver);
        }

        /// <summary>
        /// sends an email with the activation link to the passed user.
        /// </summary>
        /// <param name="mandator">The mandator.</param>
        /// <param name="login">The login.</param>
        /// <param name="title">The users title.</param>
        /// <param name="firstname">The firstname.</param>
        /// <param name="lastname">The lastname.</param>
        /// <param name="email">The email address.</param>
        /// <param name="link">The activation link.</param>
        /// <param name="languageId">Id of the language for notification.</param>
        public static void SendActivationLink(Mandator mandator, string login, string title, string firstname, string lastname, string email, string link, int languageId)
        {
            // The anchor text comes from the mandator's resource for languageId, so its wording
            // follows that language.
            var activationLink = mandator.ResourceString(languageId, "General.MailTemplates.SelfRegistrationActivation");
            // The context carries the full anchor element as its link, not the bare URL.
            var href = "<a href=\"" + link + "\">" + activationLink + "</a>";
            var mailTemplateId = "Selfregistration.UserActivation";

            var selfRegistrationContext = new SelfRegistrationContext(firstname, lastname, login, href,
                                                                      new Address(), string.Empty,
                                                                      mandator.Id, null, null
                                                                      );
            var placeholderCombiner =
                new MessagePlaceholderCombiner<ISelfRegistrationContext>(selfRegistrationContext, new
                                                                          SelfRegistrationMailFactory(),
                                                                          new ActionExecutingUser());

            MailRecipient receiver;
            receiver = new MailRecipient()
                           {
                               LanguageId = languageId,
                               Email = email,
                               Gender = Gender.none,
                               FirstName = firstname,
                               LastName = lastname
            };
            var recipients = new CustomMailRecipients();
            // The same receiver is both added as a To recipient through CustomMailRecipients and
            // passed to SendEmail.
            recipients.AddUniqueRecipients("AdminTool.General.Lists.RecipientType.AdditionalCustomRecipients", MailRecipientType.To, new[] { receiver });
            var sender = new CoordinatedMailSender(mailTemplateId, selfRegistrationContext, placeholderCombiner, null, recipients);
            sender.SendEmail(receiver);
        }

        /// <summary>
        /// Selects the users which are assigned to a selfregistration link.
        /// </summary>
        /// <param name="selfRegistrationLinkID">the id of the selfregistration link.</param>
        /// <param name="sortSpec">how the users shall be sorted.</param>
        /// <param name="cursorPos">the position within the list of items.</param>
        /// <param name="maxRecords">the maximum number of records to retrieve.</param>
        /// <param name="maxRecordsInDatabase">total amount of users.</param>
        /// <returns>the result set with the selected records.</returns>
        public static DataTable GetSelfRegisteredUsers(Guid selfRegistrationLinkID, SortSpecUsers sortSpec, int cursorPos, int? maxRecords, ref int maxRecordsInDatabase)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameterList = new List<SqlParameter>();

            parameterList.Add(new SqlParameter("@selfRegistrationLink_id", selfRegistrationLinkID));
            SqlParameter parameter = new SqlParameter("@recordsInDatabase", SqlDbType.Int);
            parameter.Direction = ParameterDirection.Output;
            parameterList.Add(parameter);

            if (maxRecords != null)
            {
                if (maxRecords != -1)
                {
                    parameterList.Add(new SqlParameter("@recordsPerPage", maxRecords));
                }
            }

            parameterList.Add(new SqlParameter("@cursorPos", cursorPos));

            parameterList.Add(new SqlParameter("@sortOrder", (int)sortSpec));

            DataSet retVal = null;
            try
            {
                // This is the same procedure as SelectSelfRegisteredUsers, called without
                // @globalSearch, @filterStatus and @filterModifiedBy.
                retVal = db.GetDataSetRows("sp_GetSelfRegisteredUsers", parameterList);

                maxRecordsInDatabase = System.Convert.ToInt32(parameter.Value);

                if (retVal != null && retVal.Tables.Count > 0)
                {
                    // there should be only one result set
                    return retVal.Tables[0];
                }
            }
            finally
            {
                if (retVal != null)
                {
                    retVal.Dispose();
                }

                db.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// Gets the details of the requested self registered user.
        /// </summary>
        /// <param name="selfRegistrationUserID">The requested self registered user's ID.</param>
        /// <returns>DataRow with the requested user's data.</returns>
        public static DataRow GetSelfRegisteredUser(Guid selfRegistrationUserID)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameterList = new List<SqlParameter>();

            parameterList.Add(new SqlParameter("@selfRegistrationUser_id", selfRegistrationUserID));

            try
            {
                DataTable returnTable = db.GetDataSetRows("sp_GetSelfRegisteredUser", parameterList).Tables[0];
                // Only exactly one row counts as found. Zero rows and several rows both return
                // null.
                if (returnTable != null && returnTable.Rows.Count == 1)
                {
                    return returnTable.Rows[0];
                }
            }
            finally
            {
                db.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// updates the status of a self registered user.
        /// </summary>
        /// <param name="mandator">The mandator which send the notification.</param>
        /// <param name="id">the unique id of the self registered user.</param>
        /// <param name="user_id">the unique id of the administrator user account (can be null, if not allready activated).</param>
        /// <param name="status">the new status of the self registered user.</param>
        /// <param name="statusReason">the reason for the status change.</param>
        /// <param name="statusModifiedBy">the unique id of administrator which changed the status.</param>
        /// <param name="languageId">Id of the language for notification.</param>
        /// <returns>The unique ID of the persisted selfregistered.</returns>
        public static Guid UpdateSelfRegisteredUser(Mandator mandator, Guid id, int? user_id, ActivationStatus status, string statusReason, int statusModifiedBy, int languageId)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameterList = new List<SqlParameter>();

            parameterList.Add(new SqlParameter("@id", id));
            // A null user_id leaves @user_id out.
            if (user_id != null)
            {
                parameterList.Add(new SqlParameter("@user_id", user_id.Value));
            }

            parameterList.Add(new SqlParameter("@status", (int)status));
            parameterList.Add(new SqlParameter("@statusReason", statusReason));
            parameterList.Add(new SqlParameter("@statusModifiedBy", statusModifiedBy));

            try
            {
                // The status change is stored before any mail is built. If reading the user or
                // sending the mail fails afterwards, the exception escapes, the change stays, and
                // no id is returned.
                DataTable returnTable = db.GetDataSetRows("sp_UpdateSelfRegisteredUser", parameterList).Tables[0];
                if (status == ActivationStatus.Rejected)
                {
                    // The user is read again through a separate connection. If it cannot be found,
                    // this returns null and the field reads below throw.
                    DataRow dr = GetSelfRegisteredUser(id);

                    var mailTemplateId = "Selfregistration.UserDenied";
                    // The link id comes from the update procedure's result row, not from the
                    // re-read user row.
                    var selfRegistrationLinkId = (Guid)returnTable.Rows[0]["selfRegistrationLink_id"];
                    UserBasicDetails recipient = new UserBasicDetails()
                    {
                        FirstName = dr["firstname"].ToString(),
                        LastName = dr["lastname"].ToString(),
                        Logon = dr["login"].ToString(),
                        LanguageId = languageId,
                        Gender = Gender.none,
                        BusinessEmail = dr["email"].ToString()
                    };
                    // An empty or whitespace reason is shown as "n/a" in the rejection mail.
                    var selfRegistrationContext = new SelfRegistrationContext(string.Empty, string.Empty,
                                                                              string.Empty, string.Empty,
                                                                              new Address(), string.IsNullOrWhiteSpace(statusReason) ? "n/a" : statusReason,
                                                                              mandator.Id, recipient,
                                                                              new ExecutingUser(statusModifiedBy), selfRegistrationLinkId);
                    var placeholderCombiner =
                        new MessagePlaceholderCombiner
                            <ISelfRegistrationContext>(selfRegistrationContext, new SelfRegistrationMailFactory(),
                                                       new ActionExecutingUser());

                    var sender = new CoordinatedMailSender(mailTemplateId, selfRegistrationContext,
                                                           placeholderCombiner);
                    MailRecipient receiver;
                    receiver = new MailRecipient() { LanguageId = recipient.LanguageId };
                    sender.SendEmail(receiver, userId: user_id);
                }

                // The same first row supplies the returned id for every status.
                return (Guid)returnTable.Rows[0]["id"];
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// changes the registration status of a selfregistered user to activated or rejected.
        /// </summary>
        /// <param name="selfRegisteredID">the id of the selfregistered user to process.</param>
        /// <param name="currentUserId">The ID of the user which activates self registered user (scriptUser).</param>
        /// <param name="link">the link to the selfregistration site.</param>
        /// <param name="userNotification">flag which indicates that the user shall be notified.</param>
        /// <returns>the id of the new generated sc user.</returns>
        public static int ActivateSelfRegisteredUser(Guid selfRegisteredID, int? currentUserId, string link, bool userNotification)
        {
            // get user details
            DataRow dr = GetSelfRegisteredUser(selfRegisteredID);

            // get mandator details
            Guid mandatorID = (Guid)dr["mandator_id"];
            // If GetSelfRegisteredUser found no single row, dr is null and the read of mandator_id
            // above has already thrown, so nothing has been created yet.
            Mandator mandator = Veldabex.BizObjects.BOMandator.GetMandator(mandatorID);
            string login = dr["login"].ToString();
            Guid selfRegistrationLinkID = (Guid)dr["selfRegistrationLink_id"];

            // now create a sc user out of the self registered user
            UserModel newUser = new UserModel();
            newUser.InitPageData(mandator.ScriptUser);

            newUser.FirstName = dr["firstname"].ToString();
            newUser.LastName = dr["lastname"].ToString();
            newUser.Title = dr["title"].ToString();
            newUser.Division = dr["department"].ToString();
            newUser.Office = dr["agency"].ToString();
            newUser.Logon = login;
            newUser.Role = (int)Role.registereduser; // only inserted if this is a new user within BOUser.Save method
            newUser.Company = dr["company"].ToString();
            newUser.Mandator_Id = mandatorID;
            // This is the hash stored by CreateSelfRegisteredUser. The flag on the next line keeps
            // Save from hashing it again.
            newUser.Password = dr["password"].ToString();
            newUser.PasswordAlreadyEncrypted = true; // because SP takes care of it ...
            newUser.Gender = Gender.none;
            if (!dr.IsNull("registernumber"))
            {
                newUser.ExternalID = dr["registernumber"].ToString();
            }

            // Contact data is copied only when an email is present. Without one, phone and address
            // are not taken over even if the row holds them.
            if ((dr["email"] != DBNull.Value) && (!string.IsNullOrEmpty(dr["email"].ToString())))
            {
                BOUser.ContactData contact = newUser.BusinessContact;
                contact.EMail = dr["email"].ToString();
                contact.Phone = dr["phone"].ToString();
                contact.Street = dr["streetname"].ToString();
                contact.Number = dr["streetnumber"].ToString();
                contact.ZipCode = dr["zipcode"].ToString();
                contact.Town = dr["town"].ToString();
            }
            
            // Save must run before everything that follows, because it assigns newUser.UserID,
            // which every later step uses.
            newUser.Save(mandator.ScriptUser);

            // A failed password activation is only logged. The user is still marked activated and
            // still gets target groups and the confirmation mail.
            if (!ActivateSelfRegisteredUsersPassword(newUser.UserID))
            {
                log.Error($"Password activation of self registered user {newUser.UserID} failed!");
            }

            // now complete the self registered user details
            int? newUserId = new int?(newUser.UserID);
            // Without an acting user, the new account is recorded as its own activator. This id is
            // also the executing user in the confirmation mail.
            if (!currentUserId.HasValue)
            {
                currentUserId = newUserId;
            }

            // 3. update self registered user data
            BOSelfRegistration.UpdateSelfRegisteredUser(mandator, selfRegisteredID, newUserId, BOSelfRegistration.ActivationStatus.Activated, string.Empty, currentUserId.Value, mandator.DefaultLanguageId);

            // 4. add all target groups to new user which are assigned to the selfregistration link
            AssignSelfRegisterTargetGroups(mandator, selfRegistrationLinkID, newUser.UserID, TgAssignmentType.SelfRegistration, newUserId);

            // send a confirmation message to the new user
            if (userNotification && dr["email"].ToString().Contains("@")) // there should be an @ for email address
            {
                // The mail is sent only when notification is requested and the stored email
                // contains an "@". It uses the mandator's default language.
                var mailTemplateId = "Selfregistration.UserConfirmation";
                var address = new Address(dr["streetname"].ToString(), dr["streetnumber"].ToString(),
                                          dr["zipcode"].ToString(), dr["town"].ToString());
                var selfRegistrationContext = new SelfRegistrationContext(string.Empty, string.Empty,
                                                                          login, link,
                                                                          address, string.Empty,
                                                                          mandator.Id, null,
                                                                          new ExecutingUser(currentUserId.Value), selfRegistrationLinkId: selfRegistrationLinkID);
                var placeholderCombiner =
                    new MessagePlaceholderCombiner
                        <ISelfRegistrationContext>(selfRegistrationContext, new SelfRegistrationMailFactory(),
                                                   new ActionExecutingUser());

                var sender = new CoordinatedMailSender(mailTemplateId, selfRegistrationContext,
                                                       placeholderCombiner);
                MailRecipient receiver;
                receiver = new MailRecipient() { UserId = newUserId.Value, LanguageId = mandator.DefaultLanguageId };
                sender.SendEmail(receiver, userId: newUserId);
            }

            // This is the id of the saved account, which is also the user id stored on the
            // self-registered row.
            return newUserId.Value;
        }

        /// <summary>
        /// Adds the selected (or all if 'selected' list is empty) target groups of the self registration link to
        /// a sc user.
        /// </summary>
        /// <param name="mandator">Mandator to find default target group for.</param>
        /// <param name="linkID">id of the link to get groups from.</param>
        /// <param name="intUserCn">the sc user to add the target groups to.</param>
        /// <param name="addingType">The type of target group assignment.</param>
        /// <param name="addingExecutedBy">Id of the actor who assignes the target group.</param>
        public static void AssignSelfRegisterTargetGroups(Mandator mandator, Guid linkID, int intUserCn, TgAssignmentType addingType, int? addingExecutedBy)
        {
            // The groups are loaded with onlySelectedTargetGroups set and no user, so no per-user
            // target group restriction applies.
            DataTable groups = GetSelfRegistrationLinkTargetGroups(linkID, mandator.Id, true, null);
            try
            {
                // The mandator's target group named "default" is assigned first. Any failure here,
                // including a missing group, is logged at debug level only, and the link's groups
                // are still assigned.
                DataRow dr = BOTargetGroup.SelectByName("default", mandator.Id);
                Veldabex.BizObjects.BOUser.AssignZielgruppe(intUserCn, dr["id"].ToString(), addingType, addingExecutedBy);
            }
            catch (Exception ex)
            {
                log.Debug("Cannot resolve default target group", ex);
            }

            foreach (DataRow dr in groups.Rows)
            {
                // Each row's targetGroup_id is assigned in turn. A failure here is not caught and
                // stops the remaining assignments.
                Veldabex.BizObjects.BOUser.AssignZielgruppe(intUserCn, dr["targetGroup_id"].ToString(), addingType, addingExecutedBy);
            }

            // extra processing for ExternalId within qualificationservices
            if (groups.AsEnumerable().Any() && mandator.SelfRegistrationRequiredFields.Contains("externalid"))
            {
                // This runs only when the link returned at least one group and the mandator's
                // required fields contain "externalid". A user who is a member of a qualification
                // then gets BDL set in the GDV attributes.
                var isMember = BOQualifications.UserIsMemberOfQualification(null, intUserCn);
                if (isMember)
                {
                    var gdvAttributes = new Veldabex.BizObjects.BOUser.GDV.UserAttributes(mandator.Id, intUserCn) { BDL = true };
                    gdvAttributes.SaveDataToDatabase(null);
                }
            }
        }

        #endregion

        #region Methods

        private static bool ActivateSelfRegisteredUsersPassword(int userId)
        {
            var parameterList = new List<SqlParameter> { new SqlParameter("@user_id", userId) };

            DbAccess db = new DbAccess();
            try
            {
                // The result is true only when the procedure returns 0.
                return db.Execute("sp_ActivateSelfRegisteredUsersPassword", parameterList) == 0;
            }
            catch (Exception e)
            {
                // Exceptions are logged and reported as false, so callers see a failure only
                // through the return value.
                log.Error("executing 'sp_ActivateSelfRegisteredUsersPassword' failed", e);

            }
            finally
            {
                db.CloseConnection();
            }

            return false;
        }

        #endregion
    }
}
