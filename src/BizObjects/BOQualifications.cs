/*
 * Reads and writes qualification records and their links to target groups, items, exchangers and
 * notification mail templates, mostly by calling stored procedures and returning DataTable or
 * DataRow results. Most static methods build a SqlParameter list, run one procedure through a new
 * DbAccess and close it in a finally or using block, while the notification readers and
 * GetQualification use Dapper on a connection from Database.CreateConnection. Save and
 * SetQualificationCodeKey first run QualificationCodeKeyExists so a code key stays unique per
 * mandator, and Save then records an audit entry through LogAction. The instance members follow a
 * versioned flow: read a DTO, create a temporary version whose number comes back in the last
 * procedure parameter, and remove that temporary version by id and version. Status and percentage
 * helpers are pure calculations over education time and mandator thresholds.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;
using Veldabex.DataAccess;
using Veldabex.Web.ViewModel.DTO.React.Enums;
using WELRODOR.Utils;
using QualificationDTO = Veldabex.Core.DTO.Qualification;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Implements IQualificationData and is exposed to COM; its instance members work with DTOs and
    /// Result values, while the static members return raw DataTable and DataRow data.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BOQualifications : IQualificationData
    {
        /// <summary>
        /// Logger for this class; in the shown code only SaveNotifications writes to it, just
        /// before rethrowing a SqlException.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BOQualifications));

        /// <summary>
        /// Traffic-light status returned as int by CalculateUserQualificationStatus: Grey when the
        /// inputs do not allow an evaluation, then Green, Yellow or Red by how much of the required
        /// time was reached; All (-1) lies outside what that method can return.
        /// </summary>
        public enum QualificationStatus
        {
            All = -1,
            Grey = 0,
            Green = 1,
            Yellow = 2,
            Red = 3
        }

        /// <summary>
        /// How a qualification period starts; sent to sp_SaveQualification as periodBeginning and,
        /// together with SaveEducationTimeFromTransitionalYear, checked by
        /// IsGutBeratenQualificationPeriod.
        /// </summary>
        public enum QualificationPeriodBeginning
        {
            Immediately = 0,
            FollowingYear = 1
        }

        /// <summary>
        /// Selects which items sp_GetScoreableItems returns; SelectAvailableScoreableItems sends
        /// the numeric value, 0 for NotAssigned and 1 for Assigned.
        /// </summary>
        public enum QualificationItems
        {
            NotAssigned = 0,
            Assigned
        }

        public static Guid Create(Guid mandatorId, int languageId, string title, string titleForLearners, string description, int minTime, int minTimeYearly, int periodDurationMonths, int periodStepMonths, QualificationPeriodBeginning periodBeginning, bool saveEducationTimeFromTransitionalYear, string codekey, int currentUserId)
        {
            return Save((Guid?) null, mandatorId, languageId, title, titleForLearners, description, minTime, minTimeYearly, periodDurationMonths, periodStepMonths, periodBeginning, saveEducationTimeFromTransitionalYear, codekey, currentUserId);
        }

        /// <summary>
        /// Updates an existing qualification through Save; passing the id lets the code-key check
        /// ignore this qualification's own key and makes the audit entry an edit. The Guid that
        /// Save returns is dropped.
        /// </summary>
        public static void Update(Guid qualificationId, Guid mandatorId, int languageId, string title, string titleForLearners, string description, int minTime, int minTimeYearly, int periodDurationMonths, int periodStepMonths, QualificationPeriodBeginning periodBeginning, bool saveEducationTimeFromTransitionalYear, string codekey, int currentUserId)
        {
            Save(qualificationId, mandatorId, languageId, title, titleForLearners, description, minTime, minTimeYearly, periodDurationMonths, periodStepMonths, periodBeginning, saveEducationTimeFromTransitionalYear, codekey, currentUserId);
        }

        private static Guid Save(Guid? qualificationId, Guid mandatorId, int languageId, string title, string titleForLearners, string description, int minTime, int minTimeYearly, int periodDurationMonths, int periodStepMonths, QualificationPeriodBeginning periodBeginning, bool saveEducationTimeFromTransitionalYear, string codekey, int currentUserId)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            // On create @id is left out of the list entirely rather than sent as null.
            if (qualificationId.HasValue)
                prms.Add(new SqlParameter("@" + "id", qualificationId.Value));
            prms.Add(new SqlParameter("@" + "mandator_id", mandatorId));
            prms.Add(new SqlParameter("@" + "language_id", languageId));
            prms.Add(new SqlParameter("@" + "title", title));
            prms.Add(new SqlParameter("@" + "titleForLearners", titleForLearners));
            prms.Add(new SqlParameter("@" + "description", description));
            prms.Add(new SqlParameter("@" + "minTime", minTime));
            prms.Add(new SqlParameter("@" + "minTimeYearly", minTimeYearly));
            prms.Add(new SqlParameter("@" + "periodDurationMonths", periodDurationMonths));
            prms.Add(new SqlParameter("@" + "periodStepMonths", periodStepMonths));
            prms.Add(new SqlParameter("@" + "periodBeginning", periodBeginning));
            prms.Add(new SqlParameter("@" + "saveEducationTimeFromTransitionalYear", saveEducationTimeFromTransitionalYear));
            prms.Add(new SqlParameter("@" + "referenceKey", codekey));
            prms.Add(new SqlParameter("@" + "current_user_id", currentUserId));

            // Passing qualificationId lets an update keep its own unchanged code key without
            // tripping this check; on create any existing match for the mandator throws.
            if (QualificationCodeKeyExists(codekey, mandatorId, qualificationId))
            {
                throw new Exception(string.Format("Given codekey {0} allready exists for a given qualification", codekey));
            }

            try
            {
                // The new or updated id is read from the first column of the first row of the
                // first result table.
                DataSet ds = dbAccess.GetDataSetRows("sp_SaveQualification", prms);
                Guid id = Guid.Empty;
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    id = CommonHelper.GetGuid(ds.Tables[0].Rows[0][0]);
                }
                // An empty id means the procedure returned no usable row; throwing here also means
                // no audit entry is written for it.
                if (id == Guid.Empty)
                    throw new Exception("Problems creating a new Qualification");


                // Edits are logged against the id that was passed in, creations against the id
                // just returned by the procedure.
                if (qualificationId != null)
                    AppUser.LogAction(CommonHelper.GetGuid(mandatorId), currentUserId, EnumAction.ActEditQualification, String.Format("Qualification '{0}' changed.", title), 0, qualificationId.Value);
                else
                    AppUser.LogAction(CommonHelper.GetGuid(mandatorId), currentUserId, EnumAction.ActNewQualification, String.Format("Qualification '{0}' created.", title), 0, id);


                return id;
            }
            finally
            {
                // Runs on success and on every exception from the procedure call or the logging,
                // so the connection is closed once the try block has been entered.
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Checks if a given codeKey exists as a code key of a qualification for with a given mandatorId.
        /// If qualificationId is provided, the given codekey referenceKey of given qualification id will be not considered
        /// as existing, so it returns false, even if the referenceKey exists. This is useful with update calls where it's
        /// allowed to update other things than the codeKey.
        /// </summary>
        /// <param name="codekey"></param>
        /// <param name="mandatorId"></param>
        /// <param name="qualificationid">Provide if a qualification is updated to exclude that qualificationId analysed, to suppress this check of CodeKeyExist if you want an update code keeping the existing codekey</param>
        /// <returns></returns>
        public static bool QualificationCodeKeyExists(string codekey, Guid mandatorId, Guid? qualificationid)
        {
            // Starts as true, so if the procedure yields no result table the key counts as taken
            // and Save or SetQualificationCodeKey throw.
            bool ret = true;
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@" + "mandator_id", mandatorId));
            prms.Add(new SqlParameter("@" + "referenceKey", codekey));
            if (qualificationid != null)
                prms.Add(new SqlParameter("@" + "qualification_id", qualificationid));

            try
            {
                DataSet ds = dbAccess.GetDataSetRows("sp_QualificationReferenceKeyExists", prms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    // Existence is decided purely by row count: one or more rows in the first
                    // table gives true, zero rows gives false.
                    ret = ds.Tables[0].Rows.Count > 0;
                }
                return ret;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        public static DataRow Select(Guid qualificationId, int? mainVersion = null)
        {
            List<SqlParameter> prms = new List<SqlParameter>()
            {
                new SqlParameter("@id", qualificationId),
                new SqlParameter("@version", mainVersion)
            };
            // The using block disposes DbAccess here, in place of the explicit CloseConnection
            // used by many other methods.
            using (var dbAccess = new DbAccess())
            {
                var ds = dbAccess.GetDataSetRows("sp_GetQualification", prms);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // Only the first row is returned; any further rows are ignored.
                    return ds.Tables[0].Rows[0];
                }

            }

            return null;
        }
        /// <summary>
        /// The three public selectors all funnel into the private Select overload, each fixing
        /// which optional filter is set: none, an item, or a target group.
        /// </summary>
        public static DataTable SelectAll(Guid mandatorId)
        {
            return Select(mandatorId, null, null);
        }
        public static DataTable SelectByItem(Guid mandatorId, Guid itemId)
        {
            return Select(mandatorId, itemId, null);
        }
        public static DataTable SelectByTargetGroup(Guid mandatorId, int tgId)
        {
            return Select(mandatorId, null, tgId);
        }
        /// <summary>
        /// Both filters are always added, with null for the one not used, so one procedure serves
        /// all three callers. The first result table is returned directly, with no check for a
        /// missing DataSet or table.
        /// </summary>
        private static DataTable Select(Guid mandatorId, Guid? itemId, int? tgId)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@" + "mandator_id", mandatorId));
            prms.Add(new SqlParameter("@" + "item_id", itemId));
            prms.Add(new SqlParameter("@" + "tg_id", tgId));

            try
            {
                DataSet ds = dbAccess.GetDataSetRows("sp_GetQualifications", prms);
                return ds.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }
        public static bool DeleteQualification(Guid id, AppUser currentUser)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@" + "id", id));

            if (currentUser != null)
            {
                prms.Add(new SqlParameter("@" + "current_user_id", currentUser.UserId));
            }

            try
            {
                return (dbAccess.Execute("sp_DeleteQualification", prms) != 1);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Sets the Code Key of a given Qualification Id. NOTE: The stored procedure for this check if the codeKey does not exist already
        /// for the system, so it wil only return true (Success) if the codeKey can be set. Throw an exception when the codekey exists already
        /// </summary>
        /// <param name="id">Id of the qualification whose key shall be set</param>
        /// <param name="codekey">New code key</param>
        /// <returns>True if setting of codeKey was a success, false if not</returns>
        public static bool SetQualificationCodeKey(Guid id, Guid mandatorId, string codekey)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@" + "id", id));
            prms.Add(new SqlParameter("@" + "referenceKey", codekey));

            // Checked here before the call, passing this qualification's id so setting its own
            // current key again does not throw; mandatorId is used only for this check and is not
            // sent to sp_SetQualificationCodeKey.
            if (QualificationCodeKeyExists(codekey, mandatorId, id))
            {
                throw new Exception(string.Format("Given codekey {0} allready exists for a given qualification", codekey));
            }

            try
            {
                return (dbAccess.Execute("sp_SetQualificationCodeKey", prms) != 1);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /************************* TargetGroup Assignment******************/
        public static DataTable SelectTargetGroups(Guid qualificationId)
        {
            // Returns the first result table, or null when the procedure produced none;
            // GetQualificationTargetGroups relies on that null to return null itself.
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@" + "id", qualificationId));

            try
            {
                DataSet ds = dbAccess.GetDataSetRows("sp_GetQualificationTargetGroups", prms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
                return null;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Links one target group to a qualification; success is a return value of 0 from Execute,
        /// and any other value gives false.
        /// </summary>
        public static bool AssignTargetGroupToQualification(Guid qualificationId, int tgId)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@" + "id", qualificationId));
            prms.Add(new SqlParameter("@" + "targetGroupId", tgId));

            try
            {
                int ret = dbAccess.Execute("sp_AssignTargetGroupToQualification", prms);
                return ret == 0;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Counterpart of AssignTargetGroupToQualification with the same parameters and the same
        /// rule that only 0 from Execute means success.
        /// </summary>
        public static bool RemoveTargetGroupFromQualification(Guid qualificationId, int tgId)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@" + "id", qualificationId));
            prms.Add(new SqlParameter("@" + "targetGroupId", tgId));
            try
            {
                int ret = dbAccess.Execute("sp_RemoveTargetGroupFromQualification", prms);
                return ret == 0;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Bumps the target-group version of a qualification; UpdateTargetGroups calls it once per
        /// change set, not once per target group.
        /// </summary>
        public static bool UpdateQualificationTargetGroupsVersion(Guid qualificationId)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@" + "id", qualificationId));
            try
            {
                return dbAccess.Execute("sp_UpdateQualificationTargetGroupsVersion", prms) == 0;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// qualification_id is omitted when null, so the check then runs with the user id alone.
        /// The answer is true only when the out-parameter overload of GetDataSetRows returns
        /// exactly 1; the filled DataSet itself is not read.
        /// </summary>
        public static bool UserIsMemberOfQualification(Guid? qualificationId, int user_id)
        {
            bool result = false;
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();

            if (qualificationId != null)
            {
                prms.Add(new SqlParameter("@" + "qualification_id", qualificationId.Value));
            }
            prms.Add(new SqlParameter("@" + "user_id", user_id));


            try
            {
                DataSet ds;
                result = dbAccess.GetDataSetRows(out ds, "sp_UserIsQualificationAssigned", prms) == 1;
                return result;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Applies a target-group selection as a difference between previous and current ids: ids
        /// only in previous are removed, ids only in current are assigned, ids in both are left
        /// alone. Example: previous {1,2,3} and current {2,3,4} removes 1, assigns 4 and then bumps
        /// the version once. A null previous collection means nothing is removed and every current
        /// id is assigned.
        /// </summary>
        public static void UpdateTargetGroups(AppUser updatingUser, Guid qualificationId, string qualificationTitle, ICollection<int> currentTargetGroups, ICollection<int> previousTargetGroups)
        {
            // Id-to-title map of the mandator's target groups, used only to build readable log
            // text; an id missing from it makes the dictionary indexer throw before that id is
            // removed or assigned.
            var allTargetGroups = BOTargetGroup.Select(true, updatingUser.MandantId, updatingUser).AsEnumerable().ToDictionary(row => row.GetColumnValue("id", 0), row => row.GetColumnValue<string>("title", null));
            string removedTargetGroups = "";
            if (previousTargetGroups != null)
            {
                var forDelete = previousTargetGroups.Where(id => !currentTargetGroups.Contains(id));
                foreach (int id in forDelete)
                {
                    removedTargetGroups += (removedTargetGroups != "" ? ", " : "") + allTargetGroups[id];
                    RemoveTargetGroupFromQualification(qualificationId, id);
                }
            }
            string assignedTargetGroups = "";
            // Starts from a copy of the current ids so the unchanged ones can be taken out without
            // altering the caller's collection; currentTargetGroups must not be null.
            var forSave = new List<int>(currentTargetGroups);
            if (previousTargetGroups != null)
            {
                var forExist = currentTargetGroups.Where(id => previousTargetGroups.Contains(id));
                foreach (int id in forExist)
                {
                    forSave.Remove(id);
                }
            }
            foreach (int id in forSave)
            {
                assignedTargetGroups += (assignedTargetGroups != "" ? "," : "") + allTargetGroups[id];
                AssignTargetGroupToQualification(qualificationId, id);
            }



            // Nothing is written when the selection did not change: no version bump and no log
            // entry.
            if (removedTargetGroups != "" || assignedTargetGroups != "")
            {
                UpdateQualificationTargetGroupsVersion(qualificationId);

                // Assignments and removals are logged as separate actions, each with its own
                // action type and list of titles.
                if (!string.IsNullOrEmpty(assignedTargetGroups))
                {
                    updatingUser.LogAction(EnumAction.ActAssignTargetGroupToQualification,
                        String.Format((assignedTargetGroups != "" ? "Assigned target group(s): {0}. " : "") +
                        "In qualification {1}.", assignedTargetGroups, qualificationTitle), 0, qualificationId);
                };
                if (!string.IsNullOrEmpty(removedTargetGroups))
                {
                    updatingUser.LogAction(EnumAction.ActRemoveTargetGroupFromQualification,
                        String.Format((removedTargetGroups != "" ? "Removed target group(s): {0}. " : "") +
                        "In qualification {1}.", removedTargetGroups, qualificationTitle), 0, qualificationId);
                }
            }
        }
        /************************* Items Assignment***************************/
        public static DataTable SelectAvailableScoreableItems(Guid mandatorId, int multiMandator, ItemType itemType, string searchFilter, QualificationItems mode, List<Guid> onlyAssignedItems)
        {
            // mode.GetHashCode() on an enum yields its underlying int, so @assignedMode receives 0
            // or 1.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", mandatorId),
                new SqlParameter("@multiMandator", multiMandator),
                new SqlParameter("@itemType", itemType),
                new SqlParameter("@searchFilter", searchFilter),
                new SqlParameter("@assignedMode", mode.GetHashCode())
            };

            // @assignedItems is only sent for a non-empty list; null and an empty list both leave
            // the parameter out.
            if (onlyAssignedItems != null && onlyAssignedItems.Count > 0)
            {
                parameters.Add(DbUtil.Param("@assignedItems", onlyAssignedItems));
            }

            using (var dbAccess = new DbAccess())
            {
                DataSet ds = dbAccess.GetDataSetRows("sp_GetScoreableItems", parameters);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }

            return null;
        }


        /// <summary>
        /// Reads one item in the context of a user; returns null when no row is found.
        /// </summary>
        public static DataRow SelectItem(Guid item_id, int user_id)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@" + "item_id", item_id));
            prms.Add(new SqlParameter("@" + "user_id", user_id));
            try
            {
                DataSet ds = dbAccess.GetDataSetRows("sp_GetQualificationItem", prms);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    return ds.Tables[0].Rows[0];
                }
                return null;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }
        /// <summary>
        /// All items of a qualification, or null without a result table;
        /// GetQualificationAssignedItems reads the id column of this table.
        /// </summary>
        public static DataTable SelectItems(Guid qualificationId)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@" + "id", qualificationId));

            try
            {
                DataSet ds = dbAccess.GetDataSetRows("sp_GetQualificationItems", prms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
                return null;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// A null user_id is sent explicitly as DBNull and the three flags as 1 or 0; the first
        /// table is returned without a null check.
        /// </summary>
        public static DataTable GetUserQualifications(int? user_id, Guid mandator_id, bool includeDeleted, bool onlyWithScores, bool includeUnassigned)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();

            prms.Add(new SqlParameter("@user_id", user_id ?? (object)DBNull.Value));
            prms.Add(new SqlParameter("@mandator_id", mandator_id));
            prms.Add(new SqlParameter("@includeDeleted", includeDeleted ? 1 : 0));
            prms.Add(new SqlParameter("@onlyWithScores", onlyWithScores ? 1 : 0));
            prms.Add(new SqlParameter("@includeUnassigned", includeUnassigned ? 1 : 0));

            try
            {
                return dbAccess.GetDataSetRows("sp_GetUserQualifications", prms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Details of one user's qualification for the interval from intervalStart to intervalEnd,
        /// both passed through as given.
        /// </summary>
        public static DataTable GetUserQualificationDetails(int user_id, Guid qualification_id, DateTime intervalStart, DateTime intervalEnd)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();

            prms.Add(new SqlParameter("@user_id", user_id));
            prms.Add(new SqlParameter("@qualification_id", qualification_id));
            prms.Add(new SqlParameter("@intervalStart", intervalStart));
            prms.Add(new SqlParameter("@intervalEnd", intervalEnd));

            try
            {
                return dbAccess.GetDataSetRows("sp_GetUserQualificationDetails", prms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Grey unless the start date has passed and both the yearly minimum and the period length
        /// are positive. Then Green when the minimum is reached, Yellow when at least the
        /// mandator's lower-yellow percentage of it is reached, otherwise Red.
        /// </summary>
        public static int CalculateUserQualificationStatus(DateTime startDate, int periodDurationMonths, int acquiredEducationTime, double minEducationTimePerYear, AppUser appUser)
        {
            int result = (int)QualificationStatus.Grey;
            if (startDate <= DateTime.Now && minEducationTimePerYear > 0 && periodDurationMonths > 0)
            {
                // Periods longer than 12 months use the mandator's multi-year percentage, 12
                // months or fewer the single one. Example: 24 months, minimum 40 and multi
                // percentage 50 give a yellow bound of 40 / 100.0 * 50 = 20, so 30 acquired is
                // Yellow, 40 is Green and 19 is Red.
                int lowerYellowLimitPercent = periodDurationMonths > 12 ? appUser.Mandator.CreditPointsLowerYellowStatusMulti : appUser.Mandator.CreditPointsLowerYellowStatusSingle;
                // Dividing by 100.0 keeps the bound fractional: with minimum 25 and 50 percent the
                // bound is 12.5, so 12 acquired is already Red.
                result = acquiredEducationTime >= minEducationTimePerYear ? (int)QualificationStatus.Green : acquiredEducationTime >= (minEducationTimePerYear / 100.0) * lowerYellowLimitPercent ? (int)QualificationStatus.Yellow : (int)QualificationStatus.Red;
            }
            return result;
        }

        /// <summary>
        /// Same rules as CalculateUserQualificationStatus, but returns StatusLevel, with Untouched
        /// where that method returns Grey, and compares against the required time passed in.
        /// </summary>
        public static StatusLevel CalculateUserQualificationStatusLevel(DateTime startDate, int periodDurationMonths, int acquiredEducationTime, double requiredEducationTime, AppUser appUser)
        {
            StatusLevel result = StatusLevel.Untouched;
            if (startDate <= DateTime.Now && requiredEducationTime > 0 && periodDurationMonths > 0)
            {
                int lowerYellowLimitPercent = periodDurationMonths > 12 ? appUser.Mandator.CreditPointsLowerYellowStatusMulti : appUser.Mandator.CreditPointsLowerYellowStatusSingle;
                result = acquiredEducationTime >= requiredEducationTime ? StatusLevel.Green : acquiredEducationTime >= (requiredEducationTime / 100.0) * lowerYellowLimitPercent ? StatusLevel.Yellow : StatusLevel.Red;
            }
            return result;
        }

        /// <summary>
        /// Share of required time reached, capped at 100 and rounded to a whole percent. Zero or
        /// negative acquired time gives 0; a required time of 0 with any positive acquired time
        /// gives 100.
        /// </summary>
        public static int CalculateUserQualificationPercentage(int acquiredEducationTime, int requiredEducationTime)
        {
            decimal fullfilment = 0;
            if (acquiredEducationTime > 0)
            {
                if (requiredEducationTime == 0 || acquiredEducationTime > requiredEducationTime)
                {
                    fullfilment = 100;
                }
                else
                {
                    // Example: 3 of 8 gives 37.5; Decimal.Round rounds half to even, so 37.5
                    // becomes 38 while 1 of 8, which is 12.5, becomes 12.
                    fullfilment = (decimal)acquiredEducationTime / (decimal)requiredEducationTime * 100;
                }
            }
            return (int)Decimal.Round(fullfilment);
        }
        public static bool AssignItemToQualification(Guid qualificationId, Guid itemId, int? sortOrder)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@" + "id", qualificationId));
            prms.Add(new SqlParameter("@" + "itemId", itemId));
            if (sortOrder != null)
                prms.Add(new SqlParameter("@" + "sortOrder", sortOrder.Value));
            try
            {
                int ret = dbAccess.Execute("sp_AssignItemToQualification", prms);
                return ret == 0;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Bumps the item relation version of a qualification, with 0 from Execute meaning success.
        /// </summary>
        public static bool UpdateQualificationItemsVersion(Guid qualificationId)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@" + "id", qualificationId));
            try
            {
                return dbAccess.Execute("sp_UpdateQualificationItemsVersion", prms) == 0;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }
        /// <summary>
        /// Pages through users of a qualification with optional filters, returns the page as the
        /// first result table and writes the total match count into maxRecordsInDatabase.
        /// </summary>
        public static DataTable GetUsersForQualification(Guid mandator_id, Guid qualification_id, string globalSearch, string filterLogin, string filterDivision, string filterRegNumber, int filterYear, int? targetGroup_id, BOUser.SortSpec sortSpec, int cursorPos, int? maxRecords, ref int maxRecordsInDatabase)
        {
            // Splits the free-text search into two patterns, which are always sent as @pattern1
            // and @pattern2.
            var searchPatterns = DbUtil.SplitSeachPattern(globalSearch, true);

            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();

            prms.Add(new SqlParameter("@" + "mandator_id", mandator_id));
            prms.Add(new SqlParameter("@" + "qualification_id", qualification_id));
            prms.Add(new SqlParameter("@" + "pattern1", searchPatterns.Item1));
            prms.Add(new SqlParameter("@" + "pattern2", searchPatterns.Item2));

            // Each filter is only added when set, so an empty login, division or registration
            // number, a year of 0, and a target group of null or 0 and below all mean no filter.
            if (!String.IsNullOrEmpty(filterLogin))
                prms.Add(new SqlParameter("@" + "filterLogin", filterLogin));

            if (!String.IsNullOrEmpty(filterDivision))
                prms.Add(new SqlParameter("@" + "filterDivision", filterDivision));

            if (!String.IsNullOrEmpty(filterRegNumber))
                prms.Add(new SqlParameter("@" + "filterRegNumber", filterRegNumber));

            if (filterYear != 0)
                prms.Add(new SqlParameter("@" + "filterYear", filterYear));

            if (targetGroup_id != null && targetGroup_id > 0)
                prms.Add(new SqlParameter("@" + "targetGroup_id", targetGroup_id.Value));

            prms.Add(new SqlParameter("@" + "sortOrder", (int)sortSpec));

            // -1 marks no cursor position and leaves @cursorPos out; a maxRecords of null or 0 and
            // below leaves @maxRecords out.
            if (cursorPos != -1)
                prms.Add(new SqlParameter("@" + "cursorPos", cursorPos));

            if (maxRecords != null && maxRecords > 0)
                prms.Add(new SqlParameter("@" + "maxRecords", maxRecords.Value));

            // Output parameter for the total count; its Value is read right after the call inside
            // the try, so it reflects this execution.
            SqlParameter output = new SqlParameter("@" + "maxRecordsInDatabase", SqlDbType.Int);
            output.Direction = ParameterDirection.Output;
            prms.Add(output);

            DataSet ds = null;

            try
            {
                ds = dbAccess.GetDataSetRows("sp_GetUsersForQualification", prms);
                maxRecordsInDatabase = Convert.ToInt32(output.Value);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            finally
            {
                if (ds != null) ds.Dispose();

                dbAccess.CloseConnection();

            }

            return null;
        }

        /// <summary>
        /// Changes the year of one qualification period and sends the acting user's id; true when
        /// Execute returns 0.
        /// </summary>
        public static bool UpdateQualificationPeriod(Guid qualificationPeriodId, int year, AppUser user)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@" + "qualificationPeriod_id", qualificationPeriodId));
            prms.Add(new SqlParameter("@" + "year", year));
            prms.Add(new SqlParameter("@" + "user_id", user.UserId));

            try
            {
                return dbAccess.Execute("sp_UpdateQualificationPeriod", prms) == 0;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Period years for a qualification with no user filter; the first table is returned
        /// unchecked.
        /// </summary>
        public static DataTable GetUserQualificationPeriodYears(Guid qualification_id)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();

            prms.Add(new SqlParameter("@" + "qualification_id", qualification_id));

            try
            {
                return dbAccess.GetDataSetRows("sp_GetUserQualificationPeriodYears", prms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Reads sp_GetUserQualificationPeriodsYears; user_id is only sent when given, otherwise
        /// the procedure runs with the qualification id alone.
        /// </summary>
        public static DataTable GetUserQualificationPeriodsYears(Guid qualification_id, int? user_id = null)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();

            if (user_id != null)
                prms.Add(new SqlParameter("@" + "user_id", user_id));

            prms.Add(new SqlParameter("@" + "qualification_id", qualification_id));

            try
            {
                return dbAccess.GetDataSetRows("sp_GetUserQualificationPeriodsYears", prms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Reads the period length from a scalar SQL function instead of a procedure; the parameter
        /// is typed UniqueIdentifier explicitly and the raw result goes through
        /// CommonHelper.SafeParse with a default of 0.
        /// </summary>
        public static int GetQualificationPeriodDuration(Guid qualification_id)
        {
            var sqlParams = new List<SqlParameter>() {
                new SqlParameter("@qualification_id", System.Data.SqlDbType.UniqueIdentifier){
                    Value = qualification_id
                }
            };

            using (var dbAccess = new DbAccess())
            {
                var result = dbAccess.ExecuteScalarFunction("dbo.fn_GetQualificationPeriodDuration", sqlParams);

                return CommonHelper.SafeParse(result, defaultValue: 0); ;
            }
        }

        /// <summary>
        /// Returns when period statuses were last calculated, taken from column
        /// statusLastCalculated of the first row, or null when no row comes back.
        /// </summary>
        public static DateTime? GetQualificationPeriodStatusLastCalculation()
        {
            DateTime? lastCalculation = default;
            using (DbAccess dbAccess = new DbAccess())
            {
                List<SqlParameter> prms = new List<SqlParameter>();
                DataSet ds = dbAccess.GetDataSetRows("sp_StatsGetQualificationPeriodStatusLastCalculation", prms);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    lastCalculation = CommonHelper.GetDate(ds.Tables[0].Rows[0]["statusLastCalculated"]);
                }
            }

            return lastCalculation;
        }
        /// <summary>
        /// Dapper's Query buffers rows by default, so the returned sequence is fully read before
        /// the using block closes the connection.
        /// </summary>
        public static IEnumerable<QualificationNotification> GetNotifications(Guid qualificationId, DateTime qualificationEndDate)
        {
            using (IDbConnection connection = Database.CreateConnection())
            {
                connection.Open();

                IEnumerable<QualificationNotification> result = connection.Query<QualificationNotification>("sp_GetQualificationsMailTemplates",
                    new
                    {
                        qualificationId,
                        qualificationEndDate
                    },
                    commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure);

                // Falls back to an empty sequence so callers can enumerate without a null check.
                return result ?? Enumerable.Empty<QualificationNotification>();
            }
        }

        /// <summary>
        /// Ids of notifications due for mailing for a mandator relative to the time the job
        /// started, read in the same buffered way as GetNotifications.
        /// </summary>
        public static IEnumerable<Guid> GetQualificationNotificationsForMailing(Guid mandatorId, DateTime jobStartedTime)
        {
            using (IDbConnection connection = Database.CreateConnection())
            {
                connection.Open();

                IEnumerable<Guid> result = connection.Query<Guid>("sp_GetQualificationNotificationsForMailing", new
                {
                    mandatorId,
                    jobStartedTime
                },
                    commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure);

                return result ?? Enumerable.Empty<Guid>();
            }
        }

        /// <summary>
        /// Recipients for one notification, filtered by user status and lock state and optionally
        /// by managers of higher units; returns an empty DataTable, not null, when no table comes
        /// back.
        /// </summary>
        public static DataTable GetQualificationNotificationUsersToNotify(Guid mandatorId,
            Guid qualificationNotificationsId, bool? managersOfHigherOu,
            List<AppUser.UserStatus> includedUserStatuses, bool excludeLockedUsers)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();

            prms.Add(new SqlParameter("@" + "mandatorId", mandatorId));
            prms.Add(new SqlParameter("@" + "qualificationNotificationsId", qualificationNotificationsId));

            // The status enum list is cast to ints for the list parameter; a null list throws
            // here, before any database call.
            prms.Add(DbUtil.Param("@" + "includedUserStatuses", includedUserStatuses.Cast<int>().ToList()));
            prms.Add(new SqlParameter("@" + "excludeLockedUsers", excludeLockedUsers));

            // Left out when null; true and false are sent as 1 and 0.
            if (managersOfHigherOu != null)
                prms.Add(new SqlParameter("@" + "managersOfHigherOu", managersOfHigherOu.Value ? 1 : 0));

            DataSet ds = null;

            try
            {
                ds = dbAccess.GetDataSetRows("sp_GetQualificationNotificationUsersToNotify", prms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }

            }
            finally
            {
                if (ds != null)
                    ds.Dispose();

                dbAccess.CloseConnection();
            }

            return new DataTable();
        }
        /// <summary>
        /// Mark given user's notification with current date and time.
        /// </summary>
        /// <param name="notificationId">User's notification id to mark</param>
        public static void UserQualificationNotificationHandled(int userId, Guid notificationId)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@" + "userId", userId));
            prms.Add(new SqlParameter("@" + "notificationId", notificationId));
            try
            {
                // The Execute return value is ignored, so this method reports no outcome; failures
                // surface only as exceptions.
                dbAccess.Execute("sp_UserQualificationNotificationHandled", prms);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Maps id to title for the qualifications linked to a notification; returns null when no
        /// table comes back, and a duplicate id in the result makes ToDictionary throw.
        /// </summary>
        public static Dictionary<Guid, string> GetQualificationsForMailTemplate(Guid notificationId)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@" + "notificationId", notificationId));
            try
            {
                using (DbAccess db = new DbAccess())
                {
                    var dataSet = db.GetDataSetRows("sp_GetQualificationsForMailTemplate", prms);
                    if (dataSet != null && dataSet.Tables.Count > 0)
                    {
                        return dataSet.Tables[0].AsEnumerable().ToDictionary(
                            row => row.GetColumnValue<Guid>("id"),
                            row => row.GetColumnValue<string>("title")
                        );
                    }
                }
            }
            finally
            {
                dbAccess.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// Passes an optional qualification id and two id lists to
        /// sp_CheckActionCausesQualificationEnd and returns its first table, or null when none
        /// comes back.
        /// </summary>
        public static DataTable CheckUnAssignmentClosingPeriods(Guid? qualificationId, List<int> targetGroups, List<int> users)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();


            // Typed as UniqueIdentifier up front, so the parameter keeps its SQL type even when
            // qualificationId is null.
            SqlParameter param = new SqlParameter("@qualification_id", SqlDbType.UniqueIdentifier);
            param.Value = qualificationId;
            prms.Add(param);
            param = null;

            param = DbUtil.Param("@targetGroups", targetGroups);
            prms.Add(param);
            param = null;

            param = DbUtil.Param("@users", users);
            prms.Add(param);

            DataSet ds = null;

            try
            {
                ds = dbAccess.GetDataSetRows("sp_CheckActionCausesQualificationEnd", prms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }

            }
            finally
            {
                if (ds != null)
                    ds.Dispose();

                dbAccess.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// Writes the active flag of every exchanger available to the mandator, then logs only real
        /// changes. Flags come from the exchangers dictionary by code key; a code key absent from
        /// it counts as inactive.
        /// </summary>
        public static void UpdateExchangers(AppUser currentUser, Guid qualificationId, QualificationPeriodBeginning qualificationType,
            IDictionary<string, bool> exchangers)
        {
            // Current flags per code key as stored, used only to decide what to log; a duplicate
            // code key in that result makes ToDictionary throw.
            var dbExchangers = BOExchanger.GetExchangers(currentUser.Mandator, qualificationId, qualificationType)
                .AsEnumerable()
                .ToDictionary(rowKey => rowKey.GetColumnValue<string>("codeKey", null),
                    rowValue => rowValue.GetColumnValue<bool>("isActive", false));

            foreach (var exchanger in currentUser.Mandator.ExchangeManager.AvailableExchangers.Values)
            {
                bool isActive = exchangers.ContainsKey(exchanger.Codekey) && exchangers[exchanger.Codekey];
                // AssignQualification is called for each available exchanger, whether its flag
                // changed or not.
                BOExchanger.AssignQualification(qualificationId, exchanger.Codekey, isActive);
                // Logs when the exchanger had no stored entry or its stored flag differs. Example:
                // stored A=true and B missing, input A=false and B=false gives a deactivation
                // entry for A and one for B, since B has no stored entry.
                if (!dbExchangers.ContainsKey(exchanger.Codekey) || dbExchangers[exchanger.Codekey] != isActive)
                {
                    if (isActive)
                        currentUser.LogAction(EnumAction.ActExchangerActivated, string.Format("Exchanger ({0}) was added to qualification {1} ", exchanger.Codekey, qualificationId), 0, qualificationId);
                    else
                        currentUser.LogAction(EnumAction.ActExchangerDeactivated, string.Format("Exchanger ({0}) was removed from qualification {1} ", exchanger.Codekey, qualificationId), 0, qualificationId);
                }
            }
        }
        /// <summary>
        /// True only for a period that starts in the following year and also saves education time
        /// from the transitional year; either flag alone gives false.
        /// </summary>
        public static bool IsGutBeratenQualificationPeriod(QualificationModel qualification)
        {
            return qualification.QualificationPeriodBeginning == QualificationPeriodBeginning.FollowingYear &&
                  qualification.SaveEducationTimeFromTransitionalYear;
        }

        /// <summary>
        /// Reads one qualification DTO of the given version through Dapper; QueryFirstOrDefault
        /// gives null when the procedure returns no row.
        /// </summary>
        public QualificationDTO GetQualification(Guid id, IAppUser appUser, int? version)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                return connection.QueryFirstOrDefault<QualificationDTO>("sp_GetQualification",
                     new
                     {
                         id,
                         version = version
                     },
                     commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Sends the editable fields of a qualification to create a temporary version, writes the
        /// version reported back into the same DTO and returns that DTO in Result.Ok.
        /// </summary>
        public Result<QualificationDTO> CreateTempVersion(QualificationDTO qualification)
        {
            string spName = "sp_CreateQualificationTempVersion";

            // @version must stay the last entry: after the call it is read back by position as
            // prms[prms.Count - 1].
            List<SqlParameter> prms = new List<SqlParameter>
            {
                // SqlDbType.UniqueIdentifier
                new SqlParameter("@id", SqlDbType.UniqueIdentifier){
                    Value = qualification.Id
                },
                new SqlParameter("@minTime", qualification.MinTime),
                new SqlParameter("@minTimeYearly", qualification.MinTimeYearly),
                new SqlParameter("@periodDurationMonths", qualification.QualificationPeriodMonths),
                new SqlParameter("@periodStepMonths", qualification.RollingPeriodMonths),
                new SqlParameter("@periodBeginning", qualification.QualificationPeriodBeginning),
                new SqlParameter("@saveEducationTimeFromTransitionalYear", qualification.SaveEducationTimeFromTransitionalYear),
                new SqlParameter("@referenceKey", qualification.CodeKey),
                new SqlParameter("@version", SqlDbType.Int){
                    Value=qualification.Version,
                    Direction = ParameterDirection.InputOutput
                }
            };

            using (DbAccess dbAccess = new DbAccess())
            {
                int returnValue;
                try
                {
                    returnValue = dbAccess.Execute(spName, prms);
                }
                catch (SqlException e)
                {
                    return Result.Fail<QualificationDTO>(string.Format("SqlException occurred calling {0}, check the log for details." + e, spName));
                }

                // Any non-zero procedure result is reported through Result.Fail rather than an
                // exception.
                if (returnValue != 0)
                {
                    return Result.Fail<QualificationDTO>(string.Format("Call to {0} failed with return value {1}", spName, returnValue));
                }

                // With InputOutput, a DBNull answer leaves the DTO at the version it was sent with
                // and the call still succeeds.
                if (prms[prms.Count - 1].Value != DBNull.Value)
                {
                    qualification.Version = int.Parse(prms[prms.Count - 1].Value.ToString());
                }

                return Result.Ok<QualificationDTO>(qualification);
            }
        }

        /// <summary>
        /// Inserts, updates and deletes notification mail templates in a single procedure call,
        /// passing each list as a table-valued parameter, the delete list as ids only. All three
        /// lists must be non-null, and a SqlException is logged and rethrown with its stack trace
        /// intact.
        /// </summary>
        public static void SaveNotifications(IAppUser appUser, List<QualificationNotificationModel> notificationsForInsert,
           List<QualificationNotificationModel> notificationsForUpdate, List<QualificationNotificationModel> notificationsForDelete)
        {
            string spName = "sp_SaveQualificationMailTemplates";
            using (SqlConnection connection = Database.CreateConnection())
            {
                connection.Open();
                try
                {
                    connection.Execute(spName,
                         new
                         {
                             userId = appUser.UserId,
                             qualificationsMailTemplateForInsert = MapNotificationsToCustomTableType(notificationsForInsert).AsTableValuedParameter("dbo.typeQualificationMailTemplate"),
                             qualificationsMailTemplateForUpdate = MapNotificationsToCustomTableType(notificationsForUpdate).AsTableValuedParameter("dbo.typeQualificationMailTemplate"),
                             qualificationsMailTemplateForDelete = DbUtil.ConvertToDataTable(notificationsForDelete.Select(n => n.Id), "value").AsTableValuedParameter("dbo.typeGuidList")
                         },
                        commandTimeout: Database.CommandTimeout,
                        commandType: CommandType.StoredProcedure);


                }
                catch (SqlException ex)
                {
                    log.Error($"SQL Exception occurred when executing '{spName}'", ex);
                    throw;
                }
            }

        }
        /// <summary>
        /// Builds rows for dbo.typeQualificationMailTemplate; table-valued parameters match columns
        /// by position, so the column order here must follow the table type.
        /// </summary>
        private static DataTable MapNotificationsToCustomTableType(List<QualificationNotificationModel> notifications)
        {
            var table = new DataTable();
            table.Columns.Add("id", typeof(Guid));
            table.Columns.Add("qualification_id", typeof(Guid));
            table.Columns.Add("mailTemplate_id", typeof(Guid));
            table.Columns.Add("lastModifiedBy", typeof(int));
            table.Columns.Add("lastModified", typeof(DateTime));
            table.Columns.Add("notificationType", typeof(int));
            table.Columns.Add("notificationReccuringDate", typeof(DateTime));
            table.Columns.Add("notificationWeeks", typeof(int));

            foreach (var notification in notifications)
            {
                var notificationFormDb = QualificationNotificationMapper.MapViewToDto(notification).Value;
                var row = table.NewRow();
                row["id"] = notificationFormDb.Id;
                row["qualification_id"] = notificationFormDb.QualificationId;
                row["mailTemplate_id"] = notificationFormDb.MailTemplateId;
                row["notificationType"] = notificationFormDb.NotificationType;
                // A null recurring date or week count is stored as DBNull.Value, the DataRow form
                // of a missing value.
                row["notificationReccuringDate"] = notificationFormDb.NotificationReccuringDate != null ? notificationFormDb.NotificationReccuringDate : (object)DBNull.Value;
                row["notificationWeeks"] = notificationFormDb.NotificationWeeks != null ? notificationFormDb.NotificationWeeks : (object)DBNull.Value;

                table.Rows.Add(row);
            }
            return table;
        }
        /// <summary>
        /// Deletes a temporary qualification version through DbVersionData, keyed on the
        /// Qualifications table's id column; true when that call reports success.
        /// </summary>
        public bool RemoveTempVersion(Guid id, int version)
        {
            return DbVersionData.DeleteTempVersion(id, version, TableConstants.Qualifications, "id").Success;
        }

        /// <summary>
        /// Wraps the ids of the assigned items in a DTO; null when SelectItems returns null, an
        /// empty list when it returns an empty table.
        /// </summary>
        public Veldabex.Core.DTO.QualificationItems GetQualificationAssignedItems(Guid id)
        {
            var dataTable = BOQualifications.SelectItems(id);
            if (dataTable != null)
            {
                var items = dataTable.AsEnumerable().Select(x => x.Field<Guid>("id")).ToList();
                return new Veldabex.Core.DTO.QualificationItems()
                {
                    QualificationId = id,
                    AssignedItems = items
                };
            }

            return null;
        }

        public Result<Veldabex.Core.DTO.QualificationItems> CreateAssignedItemsTempVersion(Veldabex.Core.DTO.QualificationItems qualificationItems)
        {
            string spName = "sp_CreateQualificationItemsTempVersion";

            List<SqlParameter> prms = new List<SqlParameter>
            {
                new SqlParameter("@qualification_id", SqlDbType.UniqueIdentifier){
                    Value = qualificationItems.QualificationId
                },
                DbUtil.Param("@assignedItems", qualificationItems.AssignedItems),
                new SqlParameter("@version", SqlDbType.Int){
                    Direction = ParameterDirection.Output
                }
            };

            using (DbAccess dbAccess = new DbAccess())
            {
                int returnValue;

                try
                {
                    returnValue = dbAccess.Execute(spName, prms);
                }
                catch (SqlException e)
                {
                    return Result.Fail<Veldabex.Core.DTO.QualificationItems>(string.Format("SqlException occurred calling {0}, check the log for details." + e, spName));
                }

                if (returnValue != 0)
                {
                    return Result.Fail<Veldabex.Core.DTO.QualificationItems>(string.Format("Call to {0} failed with return value {1}", spName, returnValue));
                }

                // Read by position, so @version must stay last in the list above.
                if (prms[prms.Count - 1].Value != DBNull.Value)
                {
                    qualificationItems.Version = int.Parse(prms[prms.Count - 1].Value.ToString());
                }
                else
                {
                    return Result.Fail<Veldabex.Core.DTO.QualificationItems>("Cannot parse new qualificaton items relation version");
                }

                return Result.Ok<Veldabex.Core.DTO.QualificationItems>(qualificationItems);
            }
        }

        /// <summary>
        /// Same as RemoveTempVersion but on the item relation table, keyed on qualification_id.
        /// </summary>
        public bool RemoveAssignedItemsTempVersion(Guid id, int version)
        {
            return DbVersionData.DeleteTempVersion(id, version, TableConstants.QualificationItems, "qualification_id").Success;
        }

        /// <summary>
        /// Target-group counterpart of GetQualificationAssignedItems, reading the int id column;
        /// null when SelectTargetGroups returns null.
        /// </summary>
        public QualificationTargetGroups GetQualificationTargetGroups(Guid id)
        {
            var dataTable = BOQualifications.SelectTargetGroups(id);
            if (dataTable != null)
            {
                var items = dataTable.AsEnumerable().Select(row => row.Field<int>("id")).ToList();
                return new QualificationTargetGroups()
                {
                    QualificationId = id,
                    TargetGroups = items
                };
            }

            return null;
        }

        /// <summary>
        /// Mirrors CreateAssignedItemsTempVersion for target groups: a non-zero return or a DBNull
        /// version fails, otherwise the DTO comes back carrying the new version.
        /// </summary>
        public Result<QualificationTargetGroups> CreateTargetGroupsTempVersion(QualificationTargetGroups qualificationTargetGroups)
        {
            string spName = "sp_CreateQualificationTargetGroupsTempVersion";

            List<SqlParameter> prms = new List<SqlParameter>
            {
                new SqlParameter("@qualification_id", SqlDbType.UniqueIdentifier){
                    Value = qualificationTargetGroups.QualificationId
                },
                DbUtil.Param("@targetGroups", qualificationTargetGroups.TargetGroups),
                new SqlParameter("@version", SqlDbType.Int){
                    Direction = ParameterDirection.Output
                }
            };

            using (DbAccess dbAccess = new DbAccess())
            {
                int returnValue;

                try
                {
                    returnValue = dbAccess.Execute(spName, prms);
                }
                catch (SqlException e)
                {
                    return Result.Fail<QualificationTargetGroups>(string.Format("SqlException occurred calling {0}, check the log for details." + e, spName));
                }

                if (returnValue != 0)
                {
                    return Result.Fail<QualificationTargetGroups>(string.Format("Call to {0} failed with return value {1}", spName, returnValue));
                }

                // Position-based read again, so @version has to remain the last parameter.
                if (prms[prms.Count - 1].Value != DBNull.Value)
                {
                    qualificationTargetGroups.Version = int.Parse(prms[prms.Count - 1].Value.ToString());
                }
                else
                {
                    return Result.Fail<QualificationTargetGroups>("Cannot parse new qualificaton target groups relation version");
                }

                return Result.Ok<QualificationTargetGroups>(qualificationTargetGroups);
            }
        }

        /// <summary>
        /// Target-group relation counterpart of RemoveTempVersion, keyed on qualification_id.
        /// </summary>
        public bool RemoveTargetGroupsTempVersion(Guid id, int version)
        {
            return DbVersionData.DeleteTempVersion(id, version, TableConstants.QualificationTargetGroups, "qualification_id").Success;
        }
    }
}
