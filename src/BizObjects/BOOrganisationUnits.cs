/*
 * Data access for organisation units (OUs) and their import and export. Static methods call stored
 * procedures or SQL functions with mandator, user and filter parameters, and return the first
 * result table, a single row, a scalar or an affected-row count. Most of them open a fresh
 * DbAccess and close it in a finally block; overloads that take a connection and transaction run
 * inside the caller's transaction instead. The nested OrganisationUnit and Address types load
 * themselves from rows and save through their own procedures, sharing their Connection and
 * Transaction so that nested saves join one transaction. ExportImport serialises the unit list and
 * parent links to XML, and applies an imported file back to the database in one transaction.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Dapper;
using log4net;
using WELRODOR.Utils;
using Veldabex.BizObjects.Import;
using Veldabex.BizObjects.Model.AdminTool.ValidationModels;
using Veldabex.BizObjects.Model.ModelValidator;
using Veldabex.BizObjects.WaitingListAdvancement;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Core.Enums.Validation;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Exposed to COM and holds only static members and nested types, so callers never need an
    /// instance of it. The private static Log declared near the end is also used by the nested
    /// classes.
    /// </summary>
    [ComVisible(true)]
    public class BOOrganisationUnits
    {
        /// <summary>
        /// Select
        /// </summary>	
        /// <param name="user">the current user</param>
        /// <param name="title">title filter</param>
        /// <param name="codeKey">codekey filter</param>
        /// <param name="costCentre">costcentre filter</param>
        /// <returns>datatable</returns>
        public static DataTable Select(AppUser user, string title, string codeKey, string costCentre, string location)
        {
            // Each call gets its own DbAccess, which the finally block closes whether the
            // procedure returns normally, returns null or throws.
            DbAccess db = new DbAccess();
            List<SqlParameter> parms = new List<SqlParameter>();

            // Mandator and user ids are always sent. Each of the four filters below is sent only
            // when it is non-empty, so a null or empty filter is left out of the call instead of
            // being passed as an empty string.
            parms.Add(new SqlParameter("@mandator_id", user.MandantId));
            parms.Add(new SqlParameter("@user_id", user.UserId));

            if (!string.IsNullOrEmpty(title))
            {
                parms.Add(new SqlParameter("@title", title));
            }
            if (!string.IsNullOrEmpty(codeKey))
            {
                parms.Add(new SqlParameter("@codeKey", codeKey));
            }
            if (!string.IsNullOrEmpty(costCentre))
            {
                parms.Add(new SqlParameter("@costCentre", costCentre));
            }
            if (!string.IsNullOrEmpty(location))
            {
                parms.Add(new SqlParameter("@location", location));
            }

            try
            {
                // Only the first table of the returned set is used. A null set or a set with no
                // tables gives null rather than an empty table, so callers must check for null.
                DataSet ds = db.GetDataSetRows("sp_GetOrganisationUnits", parms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    // Replace node type unassigned title
                    DataRow[] rows = ds.Tables[0].Select();
                    if (rows != null)
                    {
                        foreach (DataRow row in rows)
                        {
                            // nodeType is read with a fallback of 0 for DBNull or unparsable
                            // values, and compared with the integer value of the enum, which
                            // GetHashCode returns for an int-backed enum. Rows of the unassigned
                            // node type get their stored title replaced by the localised "not
                            // assigned" text.
                            if (CommonHelper.GetInt(row["nodeType"], 0) == OrgUnitNodeType.unassigned.GetHashCode())
                            {
                                // The replacement changes only the returned in-memory DataTable;
                                // nothing is written back to the database.
                                row["title"] = user.ResourceString("AdminTool.OrganisationUnits.DefaultNode.NotAssigned");
                            }
                        }
                    }
                    // The same table instance that was just edited is returned, so the caller sees
                    // the localised titles.
                    return ds.Tables[0];
                }
                return null;
            }
            finally
            {
                // Runs on every exit path, including the null return and exceptions thrown by the
                // procedure.
                db.CloseConnection();
            }
        }

        /// <summary>
        /// GetOrganisationUnitsWithSubNodesForCodeKey
        /// </summary>
        /// <param name="user">Current user</param>
        /// <param name="codeKey">CodeKey</param>
        /// <param name="includeStartNode">Include start node</param>
        /// <returns>DataTable</returns>
        public static DataTable GetOUAndAllActiveSubOUs(AppUser user, string codeKey,
            bool? includeStartNode = null)
        {
            // Loads the unit with the given code key together with all of its active descendants,
            // using the same connection pattern as Select.
            DbAccess db = new DbAccess();
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@mandator_id", user.MandantId));
            parms.Add(new SqlParameter("@user_id", user.UserId));
            // The code key is always sent, even when null or empty, unlike the optional filters in
            // Select.
            parms.Add(new SqlParameter("@codeKey", codeKey));

            // includeStartNode has three states: null leaves @includeStartNode out of the call
            // entirely, while true and false send 1 and 0. HasManuallyChangedOUChildNodes passes
            // false; the import code passes nothing.
            if (includeStartNode.HasValue)
            {
                parms.Add(new SqlParameter("@includeStartNode", includeStartNode.Value ? 1 : 0));
            }

            try
            {
                DataSet ds = db.GetDataSetRows("sp_GetOUAndAllActiveSubOUs", parms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    // Replace node type unassigned title
                    DataRow[] rows = ds.Tables[0].Select();
                    if (rows != null)
                    {
                        foreach (DataRow row in rows)
                        {
                            // Applies the same unassigned-title substitution as Select, so the
                            // placeholder node looks the same in both result sets.
                            if (CommonHelper.GetInt(row["nodeType"], 0) == OrgUnitNodeType.unassigned.GetHashCode())
                            {
                                row["title"] = user.ResourceString("AdminTool.OrganisationUnits.DefaultNode.NotAssigned");
                            }
                        }
                    }

                    // The first table is returned with its titles already localised; null when the
                    // procedure returned no table.
                    return ds.Tables[0];
                }
                return null;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// GetOrganisationUnitsForUser
        /// </summary>
        /// <param name="user">Current user</param>
        /// <param name="hasFunction">Has user function</param>
        /// <param name="hasMultimandatorFunction">Has multimandator function</param>
        /// <param name="includeNotAssignedOrgUnit">Include org. unit node not assigned</param>
        /// <param name="includeNonManagedOus">Include Org Units from other mandators</param>
        /// <param name="includePath">Do not include path, by default it's not applied during sp execution, used during import</param>
        /// <returns>DataTable</returns>
        public static DataTable GetOrganisationUnitsForUser(AppUser user, bool hasFunction,
          bool hasMultimandatorFunction, bool includeNotAssignedOrgUnit = true,
          bool includeNonManagedOus = false, bool includePath = false)
        {
            // Early exit without touching the database: if every position the user holds is
            // Employee and the user lacks the function, null is returned. All() is true on an
            // empty collection, so a user with no positions at all and no function also gets null.
            if (user.OrganisationUnitsPositions.All(ou => ou.Position == OrganisationUnitPosition.Employee) && !hasFunction)
            {
                return null;
            }

            DbAccess db = new DbAccess();
            List<SqlParameter> parms = new List<SqlParameter>
            {
                new SqlParameter("@user_id", user.UserId)
            };

            // wenn nicht alle Mandantn bearbeitet werden können, 
            // dann werden nur die OEs von einem Mandant selektiert
            parms.Add(new SqlParameter("@hasFunction", hasFunction));
            // Boolean flags are passed straight to SqlParameter, so they reach the procedure as
            // bit values.
            parms.Add(new SqlParameter("@includeNotAssigned", includeNotAssignedOrgUnit));            
            parms.Add(new SqlParameter("@includeNonManagedOUs", includeNonManagedOus));
            parms.Add(new SqlParameter("@includePath", includePath));

            // @mandator_id is added only when access across mandators is not possible, that is,
            // when the mandator is not in TrainingsMultiMandator mode or the caller lacks the
            // multi-mandator function. Example: a multi-mandator mandator and a caller with the
            // function means no mandator id is sent; if either condition is false, the mandator id
            // of the user is sent.
            if (!user.Mandator.TrainingsMultiMandator || !hasMultimandatorFunction)
            {
                parms.Add(new SqlParameter("@mandator_id", user.MandantId));
            }

            try
            {
                // Returns the first table, or null when the procedure gave no data set or no
                // table.
                DataSet ds = db.GetDataSetRows("sp_GetOrganisationUnitsForUser", parms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
                return null;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Loads the subtree below the given root, leaving out the start node, and reports whether
        /// any unit in it other than the root has isManuallyUpdated set.
        /// </summary>
        public static bool HasManuallyChangedOUChildNodes(AppUser user, string selectedRootCodekey)
        {
            var hasManuallyChangedOUNode = false;
            var dataSet = GetOUAndAllActiveSubOUs(user, selectedRootCodekey, false);
            // The scan runs only when more than one row came back. A null table or a single row
            // always gives false.
            if (dataSet != null && dataSet.Rows.Count>1)
            {
                foreach (DataRow dRow in dataSet.Rows)
                {
                    // isManuallyUpdated is turned into a string and parsed with a fallback of 0,
                    // so DBNull or non-numeric values count as unchanged and any non-zero number
                    // counts as changed. Rows whose codeKey equals the root key are skipped using
                    // an ordinal, case-sensitive comparison.
                    if (CommonHelper.GetInt((object)dRow["isManuallyUpdated"].ToString(), 0) != 0 && !selectedRootCodekey.Equals(dRow["codeKey"].ToString()))
                    {
                        hasManuallyChangedOUNode = true;
                        // The first match decides the result, so the loop stops there.
                        break;
                    }
                }                
            }

            return hasManuallyChangedOUNode;
        }

        /// <summary>
        /// GetDirectChildrenOrganisationUnitsForUserAndParent
        /// </summary>
        /// <param name="user">Current user</param>
        /// <param name="parentOuId">Parent organisation unit id</param>
        /// <param name="childPositionFilter">Type position filter</param>
        /// <returns>DataTable</returns>
        public static DataTable GetDirectChildrenOrganisationUnitsForUserAndParent(AppUser user, Guid? parentOuId, List<OrganisationUnitPosition> childPositionFilter = null)
        {
            // Loads only the direct children of the given parent for the given user, returning the
            // first table or null.
            var db = new DbAccess();
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@user_id", user.UserId),
                new SqlParameter("@parentOuId", parentOuId)
            };

            try
            {
                var ds = db.GetDataSetRows("sp_GetDirectChildrenOrganisationUnitsForUserAndParent", parms);
                // Returns the first table, or null when nothing came back.
                return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// GetRootOrganisationUnitsForUser
        /// </summary>
        /// <param name="user">Current user</param>
        /// <param name="hasFunction">Has user function</param>
        /// <param name="includeNotAssignedOrgUnit">Include org. unit node not assigned</param>
        /// <param name="includeNonManagedOus">Include Org Units from other mandators</param>
        /// <returns>DataTable</returns>
        public static DataTable GetRootOrganisationUnitsForUser(AppUser user, bool hasFunction, 
            bool includeNotAssignedOrgUnit = true, bool includeNonManagedOus = false)
        {
            // Same guard as GetOrganisationUnitsForUser: if every position is Employee (or there
            // are no positions) and the user lacks the function, null is returned without a query.
            if (user.OrganisationUnitsPositions.All(ou => ou.Position == OrganisationUnitPosition.Employee) && !hasFunction)
            {
                return null;
            }

            DbAccess db = new DbAccess();
            // Unlike GetOrganisationUnitsForUser, the mandator id is always sent here, with no
            // check of multi-mandator mode, and no @includePath parameter is built.
            List<SqlParameter> parms = new List<SqlParameter>
            {
                new SqlParameter("@user_id", user.UserId),
                new SqlParameter("@hasFunction", hasFunction),
                new SqlParameter("@includeNotAssigned", includeNotAssignedOrgUnit),
                new SqlParameter("@includeNonManagedOUs", includeNonManagedOus),
                new SqlParameter("@mandator_id", user.MandantId)
            };

            try
            {
                DataSet ds = db.GetDataSetRows("sp_GetRootOrganisationUnitsForUser", parms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
                return null;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// GetOrganisationUnitsForTrainingOrganizer, used in Reporting ParamSet Selection Dialog
        /// </summary>
        /// <param name="user">Current user</param>
        /// <param name="hasFunction">Has user function</param>
        /// <param name="hasMultimandatorFunction">Has multimandator function</param>
        /// <param name="includePath">Do not include path, by default it's not applied during sp execution, used during import</param>
        /// <returns>DataTable</returns>
        public static DataTable GetOrganisationUnitsForTrainingOrganizer(AppUser user, bool hasFunction,
          bool hasMultimandatorFunction, bool includePath = false)
        {
            // Calls the same procedure as GetOrganisationUnitsForUser, but without the
            // Employee-only early exit and with @includeNonManagedOUs fixed to true.
            var db = new DbAccess();
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@user_id", user.UserId),
                new SqlParameter("@hasFunction", hasFunction),
                new SqlParameter("@includeNonManagedOUs", true)
            };

            // wenn nicht alle Mandantn bearbeitet werden können, 
            // dann werden nur die OEs von einem Mandant selektiert
            if (!user.Mandator.TrainingsMultiMandator || !hasMultimandatorFunction)
            {
                // The mandator id is added under the same rule as in GetOrganisationUnitsForUser:
                // only when multi-mandator mode or the multi-mandator function is missing.
                parms.Add(new SqlParameter("@mandator_id", user.MandantId));
            }

            try
            {
                var ds = db.GetDataSetRows("sp_GetOrganisationUnitsForUser", parms);
                return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// GetOrganisationUnitsForTraining
        /// </summary>
        /// <param name="mandator_id">ID of the actual aggregate root</param>
        /// <param name="trainingTitle_id">ID of the training title</param>
        /// <returns>DataTable</returns>
        public static DataTable GetOrganisationUnitsTreeForTraining(Guid mandator_id, Guid trainingTitle_id)
        {
            // Needs no user: @hasFunctionForAllMandators and @hasFunctionForAllOrgUnits are both
            // fixed to 1 and no @user_id is sent.
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@mandator_id", mandator_id));
            parms.Add(new SqlParameter("trainingTitle_id", trainingTitle_id));
            parms.Add(new SqlParameter("@hasFunctionForAllMandators", 1));
            parms.Add(new SqlParameter("@hasFunctionForAllOrgUnits", 1));

            // Uses the using form to dispose DbAccess instead of try/finally with CloseConnection.
            using (var db = new DbAccess())
            {
                var ds = db.GetDataSetRows("sp_GetOrganisationUnitsForTraining", parms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
                return null;
            }
        }
        /// <summary>
        /// GetOrganisationUnitsForTraining
        /// </summary>
        /// <param name="user">Current user</param>
        /// <param name="trainingTitle_id">Training title id</param>
        /// <returns>DataTable</returns>
        public static DataTable GetOrganisationUnitsForTraining(AppUser user, Guid trainingTitle_id)
        {
            // Builds the same procedure call as GetOrganisationUnitsTreeForTraining, but the two
            // "for all" flags come from the user's functions instead of being fixed.
            var db = new DbAccess();
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", user.MandantId),
                new SqlParameter("trainingTitle_id", trainingTitle_id)
            };

            if (user != null)
            {
                parms.Add(new SqlParameter("@user_id", user.UserId));
            }
            // The flag is 1 only when the mandator runs in multi-mandator mode and the user has
            // the organiser-for-all-mandators function; otherwise it is 0. Both flags are sent as
            // integers, not as booleans.
            parms.Add(new SqlParameter("@hasFunctionForAllMandators", user != null && user.Mandator.TrainingsMultiMandator && user.HasFunction(Function.FcnIsOrganizerForAllMandators) ? 1 : 0));
            // 1 when the user has the organiser-for-all-org-units function, 0 otherwise,
            // regardless of multi-mandator mode.
            parms.Add(new SqlParameter("@hasFunctionForAllOrgUnits", user != null && user.HasFunction(Function.FcnIsOrganizerForAllOrgUnits) ? 1 : 0));

            try
            {
                var ds = db.GetDataSetRows("sp_GetOrganisationUnitsForTraining", parms);
                return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Loads the root units of the training-actions tree for one training, sending mandator,
        /// multi-mandator mode, user and training, and returns the first table or null.
        /// </summary>
        public static DataTable GetRootOrganisationUnitsForTrainingActions(AppUser user, Guid trainingId)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", user.MandantId),
                new SqlParameter("@multiMandatorMode", user.Mandator.TrainingsMultiMandator),
                new SqlParameter("@user_id", user.UserId),
                new SqlParameter("@training_id", trainingId)
            };

            using (var db = new DbAccess())
            {
                var ds = db.GetDataSetRows("sp_GetRootOrganisationUnitsForTrainingActions", parms);
                return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
            }
        }

        /// <summary>
        /// Loads one level below parentOuId for the same training-actions view, sending the same
        /// four parameters as the roots method plus the parent id.
        /// </summary>
        public static DataTable GetDirectChildrenOrganisationUnitsForTrainingActions(AppUser user, Guid trainingId, Guid parentOuId)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", user.MandantId),
                new SqlParameter("@multiMandatorMode", user.Mandator.TrainingsMultiMandator),
                new SqlParameter("@user_id", user.UserId),
                new SqlParameter("@training_id", trainingId),
                new SqlParameter("@parentOu_id", parentOuId)
            };

            using (var db = new DbAccess())
            {
                var ds = db.GetDataSetRows("sp_GetDirectChildrenOrganisationUnitsForTrainingActions", parms);
                return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
            }
        }

        /// <summary>
        /// GetOrganisationUnitsForTraining
        /// </summary>
        /// <param name="user">current user</param>
        /// <param name="trainingId">training id</param>
        /// <returns>DataTable</returns>
        public static DataTable GetOrganisationUnitsForTrainingActions(AppUser user, Guid trainingId)
        {
            // Sends the same parameter set as the roots and children variants, but calls
            // sp_GetOrganisationUnitsForTrainingActions and closes its DbAccess explicitly in
            // finally.
            var db = new DbAccess();
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", user.MandantId),
                new SqlParameter("@multiMandatorMode", user.Mandator.TrainingsMultiMandator),
                new SqlParameter("@user_id", user.UserId),
                new SqlParameter("@training_id", trainingId)
            };

            try
            {
                var ds = db.GetDataSetRows("sp_GetOrganisationUnitsForTrainingActions", parms);
                return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// GetOrganisationUnit
        /// </summary>
        /// <param name="mandator_id">Mandator id</param>
        /// <param name="id">Organisation unit id</param>
        /// <returns>DataRow</returns>
        public static DataRow GetOrganisationUnit(Guid mandator_id, Guid id)
        {
            // Returns the first row of the first table, or null when there is no data set, no
            // table or no row. Any further rows are ignored.
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@id", id)
            };

            // GetOUSignatureAndSenderMailAddress reads sender, friendly-name and signature
            // columns, plus their parent* fallbacks, straight from the row returned here.
            using (var db = new DbAccess())
            {
                var ds = db.GetDataSetRows("sp_GetOrganisationUnit", parms);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    return ds.Tables[0].Rows[0];
                }
            }
            // Reached when no row was found; the using block has already disposed the DbAccess.
            return null;
        }
        /// <summary>
        /// A null user id returns null without a database call. Otherwise the scalar function's
        /// result is turned into a nullable Guid by GetGuidNullable.
        /// </summary>
        public static Guid? GetFirstUserOUForMailing(int? userId)
        {
            if (userId == null)
            {
                return null;
            }

            Guid? result = null;

            var parms = new List<SqlParameter>
            {
                new SqlParameter("@user_id", userId)
            };

            using (var db = new DbAccess())
            {
                // The DbAccess is disposed at the end of the using block, after the scalar has
                // been converted.
                result = CommonHelper.GetGuidNullable(db.ExecuteScalarFunction("dbo.fn_GetFirstUserOUForMailing", parms));
            }

            return result;
        }

        /// <summary>
        /// Gets the OU mail signature of the manager/delegate else employee also falls back to default one
        /// </summary>
        /// <param name="mandatorId">Mandator id</param>
        /// <param name="organisationUnitId">Organisation unit id. Could be null if the reservation is not done under OU</param>
        /// <param name="defaultMailSender">Default mail sender. Fallback to be used from mandator settings</param>
        /// <param name="defaultMailSenderFriendlyName">Default mail sender friendly name. Fallback to be used from mandator settings</param>
        /// <param name="ResourceString">Resource string function</param>
        /// <param name="currentLanguageId">Id of language</param>
        /// <param name="useDefaultMailSender">On true, will ensure that never custom sender is retrived for specific ou. Only default sender will be used</param>
        /// <param name="useDefaultMailSignature">On true, will ensure that never custom signature is retrived for specific ou. Only default signature will be used</param>
        /// <returns></returns>
        public static OrgUnitMailTemplateProps GetOUSignatureAndSenderMailAddress(Guid mandatorId, Guid? organisationUnitId,
            string defaultMailSender, string defaultMailSenderFriendlyName,
            Func<int, string, string> ResourceString = null, int? currentLanguageId = null, 
            bool useDefaultMailSender = false, bool useDefaultMailSignature = false)
        {
            // senderEmailAddress stays null and mailSignature stays empty until one of the three
            // stages below fills them: values from the unit, the default sender, and the default
            // signature.
            MailAddress senderEmailAddress = null;
            string mailSignature = string.Empty;
            //first check if current user OU has some specific sender Sender/Signature configured
            if (!(useDefaultMailSender && useDefaultMailSignature) && organisationUnitId != null)
            {
                // The unit row is read only when at least one of sender or signature may come from
                // it and a unit id is given. When both defaults are forced, the lookup is skipped.
                // Each value prefers the unit's own column and falls back to the parent column; if
                // both are DBNull it stays empty.
                var mailAddress = string.Empty;
                var mailSenderFriendlyName = string.Empty;
                try
                {
                    // GetOrganisationUnit opens its own connection, so this lookup never joins a
                    // caller's transaction.
                    var ouDataRow = GetOrganisationUnit(mandatorId, organisationUnitId.Value);
                    if (ouDataRow != null)
                    {
                        if (!ouDataRow.IsNull("senderEmail") || !ouDataRow.IsNull("parentSenderEmail"))
                        {
                            // Example: senderEmail is NULL and parentSenderEmail holds a value, so
                            // the parent's value is used as the address.
                            mailAddress = !ouDataRow.IsNull("senderEmail") ? ouDataRow["senderEmail"].ToString() : ouDataRow["parentSenderEmail"].ToString();
                        }
                        if (!ouDataRow.IsNull("senderFriendlyName") || !ouDataRow.IsNull("parentSenderFriendlyName"))
                        {
                            mailSenderFriendlyName = !ouDataRow.IsNull("senderFriendlyName") ? ouDataRow["senderFriendlyName"].ToString() : ouDataRow["parentSenderFriendlyName"].ToString();
                        }
                        if (!ouDataRow.IsNull("mailSignature") || !ouDataRow.IsNull("parentMailSignature"))
                        {
                            mailSignature = !ouDataRow.IsNull("mailSignature") ? ouDataRow["mailSignature"].ToString() : ouDataRow["parentMailSignature"].ToString();
                        }
                        // When no friendly name was found, the address itself serves as the
                        // display name.
                        if (string.IsNullOrWhiteSpace(mailSenderFriendlyName))
                        {
                            mailSenderFriendlyName = mailAddress;
                        }
                        // A MailAddress is built only for a non-blank address. Its constructor
                        // throws FormatException on a malformed address; the catch below logs that
                        // and leaves senderEmailAddress null, so the default sender takes over.
                        if (!string.IsNullOrWhiteSpace(mailAddress))
                        {
                            senderEmailAddress = new MailAddress(mailAddress, mailSenderFriendlyName);
                        }
                    }
                }
                catch
                {
                    // Any failure in this block, including the database lookup, is logged and
                    // swallowed, and the method carries on to the fallbacks.
                    Log.Error($"Error occured during the construct of OU specific mail sender and signature. Mandator id - {mandatorId}, OU id - {organisationUnitId}, mail address - {mailAddress}");
                }
            }

            // The default sender is used when it is forced or when the unit stage produced no
            // sender. A malformed or empty default also throws from MailAddress and is only
            // logged: the result is then null, or the unit's address built above when the default
            // was forced.
            if (useDefaultMailSender || senderEmailAddress == null)
            {
                try
                {
                    senderEmailAddress = new MailAddress(defaultMailSender, defaultMailSenderFriendlyName);
                }
                catch
                {
                    Log.Error($"Error occured during the construct of default mail sender. Mandator id - {mandatorId}, OU id - {organisationUnitId}, mail address - {defaultMailSender}");
                }

            }

            // The default signature is used when it is forced, or when no signature was found and
            // both the resource function and the language id are present. Example: unit and parent
            // have no signature, ResourceString is given and the language is 1, so the
            // "General.MailTemplates.Signature" resource in language 1 is used.
            if (useDefaultMailSignature || (string.IsNullOrWhiteSpace(mailSignature) && ResourceString != null && currentLanguageId != null))
            {
                try
                {
                    // If the default is forced while ResourceString or currentLanguageId is null,
                    // this call throws inside the try; that is only logged, and the signature
                    // found in the unit stage is kept.
                    mailSignature = ResourceString((int)currentLanguageId, "General.MailTemplates.Signature");
                }
                catch
                {
                    Log.Error($"Error occured during the construct of default mail signature. Mandator id - {mandatorId}, OU id - {organisationUnitId}, mail address - {defaultMailSender}");
                }
            }

            // The sender may be null if every stage failed, and the signature may be empty;
            // callers receive both as they are.
            return new OrgUnitMailTemplateProps(senderEmailAddress, mailSignature);
        }

        /// <summary>
        /// Looks up the id of the unit with the given node type in a mandator through a scalar
        /// procedure.
        /// </summary>
        public static Guid GetOrganisationUnitByNodeType(Guid mandator_id, OrgUnitNodeType nodeType)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@nodeType", nodeType)
            };

            var id = Guid.Empty;

            using (var db = new DbAccess())
            {
                // The scalar is unboxed straight to Guid, so the procedure must return a
                // uniqueidentifier; a null or DBNull result throws instead of leaving Guid.Empty.
                id = (Guid)db.ExecuteScalar("sp_GetOrganisationUnitByNodeType", parms);
            }
            return id;
        }

        /// <summary>
        /// Select
        /// </summary>	
        /// <param name="mandator_id">Mandator id</param>
        /// <param name="connection">SqlConnection</param>
        /// <param name="transaction">SqlTransaction</param>
        /// <returns></returns>
        public static DataTable Select(Guid mandator_id, SqlConnection connection, SqlTransaction transaction)
        {
            // Runs on the caller's connection and transaction, so the read sees changes made
            // earlier in that same transaction.
            DbAccess db = new DbAccess(connection, transaction);
            List<SqlParameter> parms = new List<SqlParameter>();

            //load all OEs at first
            parms.Add(new SqlParameter("@mandator_id", mandator_id));
            // A fixed user id of -1 is sent in place of a real user, as in the overload below.
            parms.Add(new SqlParameter("@user_id", -1));

            try
            {
                DataSet ds = db.GetDataSetRows("sp_GetOrganisationUnits", parms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
                return null;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Select
        /// </summary>	
        /// <param name="mandator_id">Mandator id</param>
        /// <returns>DataTable</returns>
        public static DataTable Select(Guid mandator_id)
        {
            // Same query as the transactional overload, but on a DbAccess of its own outside any
            // transaction.
            var db = new DbAccess();
            var parms = new List<SqlParameter>();

            //load all OEs at first
            parms.Add(new SqlParameter("@mandator_id", mandator_id));
            parms.Add(new SqlParameter("@user_id", -1));

            try
            {
                var ds = db.GetDataSetRows("sp_GetOrganisationUnits", parms);
                return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// IsUniqueCodeKey
        /// </summary>
        /// <param name="mandatorId">mandator id</param>
        /// <param name="codeKey">CodeKey string</param>
        /// <param name="id">ID of the OU</param>
        /// <param name="connection">SqlConnection</param>
        /// <param name="transaction">SqlTransaction</param>
        /// <returns>bool</returns>
        public static bool IsUniqueCodeKey(Guid mandatorId, string codeKey, Guid? id, SqlConnection connection = null, SqlTransaction transaction = null)
        {
            // The caller's connection is reused only when both connection and transaction are
            // given. If only one of them is given, a new DbAccess is used outside the transaction.
            DbAccess db;
            if (connection != null && transaction != null)
            {
                db = new DbAccess(connection, transaction);
            }
            else
            {
                db = new DbAccess();
            }
            var parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@mandator_id", mandatorId));
            // A null or empty code key is not sent.
            if (!string.IsNullOrEmpty(codeKey))
            {
                parms.Add(new SqlParameter("@codeKey", codeKey));
            }
            // Only a real, non-empty id is sent. For a new unit (null or Guid.Empty) the procedure
            // receives no @id.
            if (id.HasValue)
            {
                if (!(id == Guid.Empty))
                {
                    parms.Add(new SqlParameter("@id", id.Value));
                }
            }

            try
            {
                var ds = db.GetDataSetRows("sp_GetOrganisationUnitCodeKeyExists", parms);
                // Uniqueness is decided by row count alone: any row in the first table means the
                // key exists and false is returned. No data set, no table or no rows means true.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    return false;
                }
            }
            finally
            {
                db.CloseConnection();
            }
            // Also reached when the procedure returned nothing, so an empty answer counts as
            // unique.
            return true;
        }

        /// <summary>
        /// Asks a scalar SQL function through Dapper whether the code key is used by a TG
        /// assignment rule in the mandator. QueryFirstOrDefault gives false when no row comes back.
        /// </summary>
        public static bool IsCodeKeyUsedByTGAssignemntRule(string codekey, Guid mandator_id)
        {
            using (SqlConnection cn = Database.CreateConnection())
            {
                cn.Open();
                return cn.QueryFirstOrDefault<bool>("SELECT dbo.fn_IsOrgUnitCodekeyUsedInTGAssignmentRule(@codekey, @mandator_id)",
                     new { codekey, mandator_id }, commandTimeout: Database.CommandTimeout);
            }
        }

        /// <summary>
        /// GetAssignedUsers
        /// </summary>
        /// <param name="mandatorId">mandator id</param>
        /// <param name="organisationId">organisation unit id</param>
        /// <returns>DataTable</returns>
        public static DataTable GetAssignedUsers(Guid mandatorId, Guid organisationId)
        {
            // Returns the users assigned to one unit. OrganisationUnit.LoadAssignedUsers reads the
            // fullUsername and position columns from this table.
            DbAccess db = new DbAccess();
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@mandator_id", mandatorId));
            parms.Add(new SqlParameter("@organisationunit_id", organisationId));

            try
            {
                DataSet ds = db.GetDataSetRows("sp_GetOrganisationUnitAssignedUsers", parms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
                return null;
            }
            finally
            {
                db.CloseConnection();
            }
        }
        /// <summary>
        /// Returns the child rows of a unit. OrganisationUnit.AllChildNodes collects their id
        /// column and calls this again on every read of that property.
        /// </summary>
        public static DataTable GetOrganisationUnitChildNodes(Guid mandatorId, Guid organisationId)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@mandator_id", mandatorId));
            parms.Add(new SqlParameter("@id", organisationId));

            try
            {
                DataSet ds = db.GetDataSetRows("sp_GetOrganisationUnitChildren", parms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
                return null;
            }
            finally
            {
                db.CloseConnection();
            }
        }
        /// <summary>
        /// Single-user wrapper: it checks the dictionary for null and forwards to the list overload
        /// with a one-element user list, returning that overload's count.
        /// </summary>
        public static int AssignUser2OrganisationUnits(int userId, Dictionary<Guid, OrganisationUnitPosition> organisationUnitPositions,
          SqlConnection connection, SqlTransaction transaction, bool isManualAssignment = true, bool overrideManualAssignment = true)
        {
            if (organisationUnitPositions == null)
            {
                throw new ArgumentNullException(nameof(organisationUnitPositions));
            }

            // Passes the caller's connection, transaction and both manual-assignment flags through
            // unchanged.
            return AssignUsers2OrganisationUnits(new List<int> { userId }, organisationUnitPositions, connection, transaction, isManualAssignment, overrideManualAssignment);
        }

        /// <summary>
        /// Assign
        /// </summary>
        /// <param name="user_ids">user id</param>
        /// <param name="organisationUnits">dictionary of OU+position mappings (including presumably existing assignments that won't be changed)</param>
        /// <param name="connection">(optional) connection</param>
        /// <param name="transaction">(optional) transaction</param>
        /// <param name="isManualAssignment">true, if the OU update is made via GUI (or import structures)</param>
        /// <param name="overrideManualAssignment">If the change is made via GUI (isManualAssignment = true), check if it's OK to override if FndIsMemberOfOuUseMaster is not set and OU Assignment had been modified manually</param>
        /// <returns>Number of inserted rows</returns>
        public static int AssignUsers2OrganisationUnits(List<int> user_ids, Dictionary<Guid, OrganisationUnitPosition> organisationUnits,
          SqlConnection connection, SqlTransaction transaction, bool isManualAssignment = true, bool overrideManualAssignment = true)
        {
            // Both arguments are required; null throws before any connection is touched, while an
            // empty list or dictionary is passed on as given.
            if (user_ids == null)
            {
                throw new ArgumentNullException(nameof(user_ids));
            }
            if (organisationUnits == null)
            {
                throw new ArgumentNullException(nameof(organisationUnits));
            }

            DbAccess db = null;
            // User ids go in as a list parameter. The unit/position dictionary is flattened into
            // (Guid, int) pairs for the typeGuidIntPairs table type, each position sent as its
            // integer enum value. @replaceExistingAssignments is always true.
            var parms = new List<SqlParameter>
            {
                DbUtil.Param("@user_ids", user_ids),
                DbUtil.Param("@organisationunits", organisationUnits.Select(kvp => new KeyValuePair<Guid, int>(kvp.Key, (int)kvp.Value)).ToList(), "typeGuidIntPairs"),
                new SqlParameter("@replaceExistingAssignments", System.Data.SqlDbType.Bit){Value = true},
                new SqlParameter("@isManualAssignment", System.Data.SqlDbType.Bit){Value = isManualAssignment},
                new SqlParameter("@overrideManualAssignments", System.Data.SqlDbType.Bit){Value = overrideManualAssignment}};

            var affectedRows = 0;

            try
            {
                // Created inside the try on the caller's connection and transaction, so the
                // assignment commits or rolls back together with the caller's work.
                db = new DbAccess(connection, transaction);
                affectedRows = db.Execute("sp_ApplyUsersToOrganisationUnits", parms);
            }
            finally
            {
                db.CloseConnection();
            }
            // The count is whatever db.Execute returned for the procedure.
            return affectedRows;
        }

        public static int AssignUsers2OrganisationUnits(List<int> user_ids,
            Dictionary<Guid, OrganisationUnitPosition> organisationUnits, 
            bool isManualAssignment = true)
        {
            user_ids = user_ids ?? new List<int>();

            var affectedRows = 0;

            string sqlStoredProcedureName = "sp_ApplyUsersToOrganisationUnits";

            using (SqlConnection cn = Database.CreateConnection())
            {
                try
                {
                    DynamicParameters parms = new DynamicParameters();

                    // The anonymous object becomes named parameters: user ids as a one-column
                    // table of dbo.typeIntList, and the dictionary as key/value columns of
                    // dbo.typeGuidIntPairs with positions cast to int.
                    parms.AddDynamicParams(new
                    {
                        user_ids = user_ids.ConvertToDataTable("value").AsTableValuedParameter("dbo.typeIntList"),
                        organisationunits = organisationUnits.ToDictionary(x => x.Key, x => (int)x.Value).ConvertPairsToDataTable("key", "value").AsTableValuedParameter("dbo.typeGuidIntPairs"),
                        replaceExistingAssignments = true,
                        isManualAssignment = isManualAssignment
                    });
                    // A return-value parameter is registered so that the procedure's RETURN code
                    // can be read after the call.
                    parms.Add("@returnValue", dbType: DbType.Int32, direction: ParameterDirection.ReturnValue);

                    // Dapper opens the closed connection itself. The row count Execute reports is
                    // replaced on the next line by the procedure's RETURN value.
                    affectedRows = (int)cn.Execute(sqlStoredProcedureName, param: parms, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout);

                    // The method therefore reports the RETURN code of the procedure, not the
                    // number of rows Dapper counted.
                    affectedRows = parms.Get<int>("@returnValue");
                }
                catch (SqlException sqlEx)
                {
                    string msg = $"SQL Exception occurred when executing '{sqlStoredProcedureName}'";
                    // Only SqlException is caught; any other exception propagates. After a caught
                    // error, affectedRows is still 0.
                    Log.Error(msg, sqlEx);
                }
            }
            return affectedRows;
        }

        /// <summary>
        /// RemoveUsersFromOrganisationUnits
        /// </summary>
        /// <param name="user_ids">user ids</param>
        /// <param name="organisationunit_ids">organisation unit ids</param>
        /// <param name="defaultOrganisationUnit">default organisation unit</param>
        /// <returns>int</returns>
        public static int RemoveUsersFromOrganisationUnits(List<int> user_ids, List<Guid> organisationunit_ids, Guid defaultOrganisationUnit)
        {
            // Removes users from units in one procedure call and returns the count reported by
            // DbAccess.Execute.
            List<SqlParameter> parms = new List<SqlParameter>();
            DbAccess db = null;

            // A null user list is replaced by an empty one; organisationunit_ids is passed as
            // given.
            user_ids = user_ids ?? new List<int>();

            // add user ids as table type parameter
            SqlParameter parm = DbUtil.Param("@user_ids", user_ids);
            parms.Add(parm);

            // add org unit ids as table type parameter.
            parm = DbUtil.Param("@organisationunit_ids", organisationunit_ids);
            parms.Add(parm);

            // The default unit travels with the call as @defaultOrgUnit, for the procedure to use.
            parms.Add(new SqlParameter("@defaultOrgUnit", defaultOrganisationUnit));

            var affectedRows = 0;

            try
            {
                // A new connection is used, so this runs outside any caller transaction.
                db = new DbAccess();
                affectedRows = db.Execute("sp_RemoveUsersFromOrganisationUnits", parms);
            }
            finally
            {
                db.CloseConnection();
            }
            return affectedRows;
        }

        /// <summary>
        /// ExportOrganisationUnits
        /// </summary>
        /// <param name="mandatorId">mandator id</param>
        /// <returns>DataTable</returns>
        public static DataTable ExportOrganisationUnits(Guid mandatorId)
        {
            // Returns the rows that ExportAsXML turns into OrganisationUnit objects. Their column
            // names must match what OrganisationUnit.LoadData reads, such as id, codekey,
            // parent_id and address_id.
            DbAccess db = new DbAccess();
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@mandator_id", mandatorId));

            try
            {
                DataSet ds = db.GetDataSetRows("sp_GetOrganisationUnitsForExport", parms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
                return null;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// OrganisationUnitsLocation
        /// </summary>
        /// <param name="mandatorId">mandator id</param>
        /// <returns>List</returns>
        public static List<string> OrganisationUnitsLocation(Guid mandatorId)
        {
            // Collects distinct town values in first-seen order. The list is empty, never null,
            // when nothing is found.
            List<string> allLocations = new List<string>();

            DbAccess db = new DbAccess();
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@mandator_id", mandatorId));

            try
            {
                DataSet ds = db.GetDataSetRows("sp_GetOrganisationUnitsLocations", parms);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        // Duplicates are removed with a case-sensitive List.Contains. A DBNull
                        // town becomes an empty-string entry, because DBNull.ToString returns an
                        // empty string.
                        if (!allLocations.Contains(row["town"].ToString()))
                            allLocations.Add(row["town"].ToString());
                    }
                }
            }
            finally
            {
                db.CloseConnection();
            }
            return allLocations;
        }

        /// <summary>
        /// CheckIfOrganisationUnitManager
        /// </summary>
        /// <param name="user_ids">user ids</param>
        /// <param name="ou_ids">organization unit ids</param>
        /// <returns>DataTable</returns>
        public static DataTable CheckIfOrganisationUnitManager(List<int> user_ids, List<Guid> ou_ids)
        {
            // Both id lists are passed as table parameters; only the user list is replaced by an
            // empty list when null.
            List<SqlParameter> parms = new List<SqlParameter>();

            user_ids = user_ids ?? new List<int>();

            // add user ids as table type parameter
            SqlParameter parm = DbUtil.Param("@user_ids", user_ids);
            parms.Add(parm);

            // add org unit ids as table type parameter.
            parm = DbUtil.Param("@organisationUnit_ids", ou_ids);
            parms.Add(parm);

            using (var db = new DbAccess())
            {
                // Returns the first table, or null when there is no data set or no table.
                var ds = db.GetDataSetRows("sp_CheckIfOrganisationUnitManager", parms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            return null;
        }

        public static List<int> GetUsersWithoutOrganisationUnits(List<int> user_ids, List<Guid> ou_ids)
        {
            // Returns a new list in every case. A null or empty input list of either kind returns
            // early, before any connection is opened.
            var ou_users = new List<int>();

            if (user_ids == null || user_ids.Count == 0 || ou_ids == null || ou_ids.Count == 0)
            {
                return ou_users;
            }

            DbAccess db = new DbAccess();
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(DbUtil.Param("@user_ids", user_ids));
            parms.Add(DbUtil.Param("@organisationUnit_ids", ou_ids));

            try
            {
                DataSet ds = db.GetDataSetRows("sp_GetUsersWithoutOrgUnits", parms);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        // Convert.ToInt32 throws on a DBNull user_id, so the procedure must return
                        // only non-null ids.
                        ou_users.Add(Convert.ToInt32(row["user_id"]));
                    }
                }
            }
            finally
            {
                db.CloseConnection();
            }
            return ou_users;
        }

        /// <summary>
        /// Localises the placeholder title: the exact text "Not Assigned", compared
        /// case-sensitively under the invariant culture, is replaced by the resource, and any other
        /// title is returned unchanged. Null or empty input gives an empty string. Example: "Not
        /// assigned" with a lower-case a is not replaced.
        /// </summary>
        public static string FormatNotAssignedTitle(string orgUnitTitle, Func<string, string> stringLocaliser)
        {
            var formatedOrgUnitTitle = string.Empty;

            if (!string.IsNullOrEmpty(orgUnitTitle))
            {
                formatedOrgUnitTitle = orgUnitTitle.Equals("Not Assigned", System.StringComparison.InvariantCulture) ?
                    stringLocaliser("AdminTool.OrganisationUnits.DefaultNode.NotAssigned") : orgUnitTitle;
            }
            return formatedOrgUnitTitle;
        }

        /// <summary>
        /// Sends the parent ids as a dbo.typeGuidList table and returns the Guids the procedure
        /// yields. Dapper opens and closes the connection around the query, and ToList materialises
        /// the ids before the connection is disposed.
        /// </summary>
        public static List<Guid> GetExpandedOuTreeValues(List<Guid> parentOuIds)
        {
            using (SqlConnection cn = Database.CreateConnection())
            {
                var param = new
                {
                    parentOuIds = parentOuIds.ConvertToDataTable("value").AsTableValuedParameter("dbo.typeGuidList")
                };

                var values = cn.Query<Guid>("sp_GetExpandedOUs", param: param, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout).ToList();
                return values;
            }
        }

        /// <summary>
        /// One edge of the exported tree: a unit's code key and its parent's code key, both written
        /// as XML attributes. ExportAsXML leaves ParentNode empty when the parent is not among the
        /// exported units.
        /// </summary>
        [Serializable]
        public class OrganisationStructure : OrganisationUnitSerializer
        {
            /// <summary>
            /// CodeKey of the OU
            /// </summary>
            [XmlAttribute("CodeKey")]
            public string Node { get; set; }

            /// <summary>
            /// Parent of the OU
            /// </summary>
            [XmlAttribute("Parent")]
            public string ParentNode { get; set; }
        }

        /// <summary>
        /// Empty abstract base. Its XmlInclude attributes register both derived types with
        /// XmlSerializer, so either can be serialised wherever the base type is declared.
        /// </summary>
        [Serializable]
        [XmlInclude(typeof(OrganisationUnit))]
        [XmlInclude(typeof(OrganisationStructure))]
        public abstract class OrganisationUnitSerializer : ImportBaseClass
        {
        }

        /// <summary>
        /// Address
        /// </summary>
        [Serializable]
        public class Address : ImportBaseClass
        {
            /// <summary>
            /// String fields start as empty strings. The setters of every text property except
            /// Title turn null into empty and trim before storing.
            /// </summary>
            private Guid _id = Guid.Empty;
            private string _title = string.Empty;
            private string _country = string.Empty;
            private string _zipCode = string.Empty;
            private string _town = string.Empty;
            private string _streetName = string.Empty;
            private string _streetNumber = string.Empty;
            /// <summary>
            /// Coordinates are nullable: null means not set, and SaveDataToDatabase leaves them out
            /// of the call.
            /// </summary>
            private double? _latitude;
            private double? _longitude;
            /// <summary>
            /// Set by any setter that actually changes a value, and never reset in this class.
            /// LoadData writes the fields directly, so loading from the database does not set it.
            /// </summary>
            private bool _hasChanged;

            /// <summary>
            /// Id
            /// </summary>
            [XmlIgnore]
            public Guid Id
            {
                get { return _id; }
                set { _id = value; }
            }

            /// <summary>
            /// Title
            /// </summary>
            [XmlIgnore]
            public string Title
            {
                get { return _title; }
                set
                {
                    // Title is compared and stored without trimming or null handling, unlike the
                    // other text properties.
                    if (_title != value)
                    {
                        // Only a different value marks the address as changed; assigning the same
                        // title again does not.
                        ChangeDetected();
                        _title = value;
                    }
                }
            }

            /// <summary>
            /// Country
            /// </summary>
            public string Country
            {
                get { return _country; }
                set
                {
                    // Null and empty both become empty, and other values are trimmed before the
                    // comparison, so assigning " A " over "A" is not a change and does not set
                    // HasChanged.
                    value = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
                    if (_country != value)
                    {
                        ChangeDetected();
                        _country = value;

                    }
                }
            }

            /// <summary>
            /// ZipCode
            /// </summary>
            public string ZipCode
            {
                get { return _zipCode; }
                set
                {
                    // Same normalise-then-compare rule as Country; ZipCode, Town, StreetName and
                    // StreetNumber all behave this way.
                    value = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
                    if (_zipCode != value)
                    {
                        ChangeDetected();
                        _zipCode = value;
                    }
                }
            }

            /// <summary>
            /// Town
            /// </summary>
            public string Town
            {
                get { return _town; }
                set
                {
                    value = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
                    if (_town != value)
                    {
                        ChangeDetected();
                        _town = value;
                    }
                }
            }

            /// <summary>
            /// StreetName
            /// </summary>
            public string StreetName
            {
                get { return _streetName; }
                set
                {
                    value = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
                    if (_streetName != value)
                    {
                        ChangeDetected();
                        _streetName = value;
                    }
                }
            }

            /// <summary>
            /// StreetNumber
            /// </summary>
            public string StreetNumber
            {
                get { return _streetNumber; }
                set
                {
                    value = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
                    if (_streetNumber != value)
                    {
                        ChangeDetected();
                        _streetNumber = value;
                    }
                }
            }

            /// <summary>
            ///  Latitude
            /// </summary>
            public double? Latitude
            {
                get { return _latitude; }
                set
                {
                    // Nullable comparison: null to a value, a value to null, or any numeric
                    // difference counts as a change; null to null does not.
                    if (_latitude != value)
                    {
                        ChangeDetected();
                        _latitude = value;
                    }
                }
            }

            /// <summary>
            ///  Longitude
            /// </summary>
            public double? Longitude
            {
                get { return _longitude; }
                set
                {
                    if (_longitude != value)
                    {
                        ChangeDetected();
                        _longitude = value;
                    }
                }
            }

            /// <summary>
            /// ChangeDetected
            /// </summary>
            protected void ChangeDetected()
            {
                // Only ever sets the flag to true; nothing in this class clears it again.
                _hasChanged = true;
            }

            /// <summary>
            /// IsHasChanged
            /// </summary>
            public bool HasChanged
            {
                get
                {
                    return _hasChanged;
                }
            }

            /// <summary>
            /// The parameterless constructor lets XmlSerializer create addresses; the id stays
            /// Guid.Empty until a save or an explicit assignment.
            /// </summary>
            public Address()
            {

            }
            public Address(Guid id)
            {
                // An address with an id can be loaded through LoadDataFromDatabase.
                _id = id;
            }

            /// <summary>
            /// constructor
            /// </summary>
            public Address(Guid id, SqlConnection connection, SqlTransaction transaction)
                : this(id)
            {
                // With both set, loadData and SaveDataToDatabase reuse the caller's transaction
                // instead of opening a connection.
                Transaction = transaction;
                Connection = connection;
            }

            /// <summary>
            /// copy
            /// </summary>
            /// <param name="address">address</param>
            public void Copy(Address address, AppUser appuser)
            {
                // Assigns through the properties, so trimming and change detection apply, and then
                // saves at once. Id is not copied, so this address keeps its own id, or gets a new
                // one from the save if it had none.
                Title = address.Title;
                Country = address.Country;
                ZipCode = address.ZipCode;
                Town = address.Town;
                StreetName = address.StreetName;
                StreetNumber = address.StreetNumber;
                Latitude = address.Latitude;
                Longitude = address.Longitude;
                SaveDataToDatabase(appuser);
            }

            /// <summary>
            /// LoadDataFromDatabase
            /// </summary>
            public void LoadDataFromDatabase()
            {
                // Nothing happens for an address without an id. If no row is found, loadData
                // returns null and LoadData leaves every field untouched.
                if (_id != Guid.Empty)
                {
                    var row = loadData(_id);
                    LoadData(row);
                }
            }

            /// <summary>
            /// LoadData
            /// </summary>
            /// <param name="row">DataRow</param>
            public void LoadData(DataRow row)
            {
                // Fills fields only from columns that exist and are not DBNull, writing the
                // backing fields directly so HasChanged is not set. Columns that are absent keep
                // their earlier values. Every text field except title is trimmed, matching the
                // setters.
                if (row != null)
                {
                    if (row.Table.Columns.Contains("title") && row["title"] != System.DBNull.Value)
                    {
                        _title = row["title"].ToString();
                    }
                    if (row.Table.Columns.Contains("country") && row["country"] != System.DBNull.Value)
                    {
                        _country = row["country"].ToString().Trim();
                    }
                    if (row.Table.Columns.Contains("zipcode") && row["zipcode"] != System.DBNull.Value)
                    {
                        _zipCode = row["zipcode"].ToString().Trim();
                    }
                    if (row.Table.Columns.Contains("town") && row["town"] != System.DBNull.Value)
                    {
                        _town = row["town"].ToString().Trim();
                    }
                    if (row.Table.Columns.Contains("streetname") && row["streetname"] != System.DBNull.Value)
                    {
                        _streetName = row["streetname"].ToString().Trim();
                    }
                    if (row.Table.Columns.Contains("streetnumber") && row["streetnumber"] != System.DBNull.Value)
                    {
                        _streetNumber = row["streetnumber"].ToString().Trim();
                    }
                    if (row.Table.Columns.Contains("latitude") && row["latitude"] != System.DBNull.Value)
                    {
                        _latitude = CommonHelper.GetDouble(row["latitude"]);
                    }
                    if (row.Table.Columns.Contains("longitude") && row["longitude"] != System.DBNull.Value)
                    {
                        _longitude = CommonHelper.GetDouble(row["longitude"]);
                    }
                }
            }

            /// <summary>
            /// loadData
            /// </summary>
            /// <param name="id">Address id</param>
            /// <returns>DataRow</returns>
            internal DataRow loadData(Guid id)
            {
                // Returns the first row of sp_GetAddresses for the id, or null. It uses the
                // caller's transaction only when both Connection and Transaction are set.
                DataRow row = null;

                List<SqlParameter> parms = new List<SqlParameter>();
                parms.Add(new SqlParameter("@id", id));

                DbAccess db;
                if (Transaction != null && Connection != null)
                {
                    db = new DbAccess(Connection, Transaction);
                }
                else
                {
                    db = new DbAccess();
                }
                try
                {
                    DataSet ds = null;
                    // This DbAccess overload hands the data set back through an out parameter.
                    db.GetDataSetRows(out ds, "sp_GetAddresses", parms);
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        row = ds.Tables[0].Rows[0];
                    }
                }
                finally
                {
                    db.CloseConnection();
                }

                return row;
            }

            /// <summary>
            /// SaveDataToDatabase
            /// </summary>
            /// <param name="currentUser">Current user</param>
            /// <returns></returns>
            public bool SaveDataToDatabase(AppUser currentUser)
            {
                // result starts at -1, so an exception from the procedure call, which is caught
                // and logged below, ends in a false return.
                int result = -1;

                DbAccess db;
                if (Transaction != null && Connection != null)
                {
                    db = new DbAccess(Connection, Transaction);
                }
                else
                {
                    db = new DbAccess();
                }
                List<SqlParameter> parms = new List<SqlParameter>();

                // @address_id is input/output: it is sent without a value for a new address and
                // with the existing id for an update, and is read back after the call.
                SqlParameter parameter = new SqlParameter("@address_id", System.Data.SqlDbType.UniqueIdentifier);
                parameter.Direction = System.Data.ParameterDirection.InputOutput;
                if (_id != Guid.Empty)
                {
                    parameter.Value = _id;
                }
                parms.Add(parameter);

                // Empty text fields and unset coordinates are left out of the call rather than
                // sent as NULL.
                if (!string.IsNullOrEmpty(_title))
                {
                    parms.Add(new SqlParameter("@title", _title));
                }
                if (!string.IsNullOrEmpty(_country))
                {
                    parms.Add(new SqlParameter("@country", _country));
                }
                if (!string.IsNullOrEmpty(_zipCode))
                {
                    parms.Add(new SqlParameter("@zipcode", _zipCode));
                }
                if (!string.IsNullOrEmpty(_town))
                {
                    parms.Add(new SqlParameter("@town", _town));
                }
                if (!string.IsNullOrEmpty(_streetName))
                {
                    parms.Add(new SqlParameter("@streetname", _streetName));
                }
                if (!string.IsNullOrEmpty(_streetNumber))
                {
                    parms.Add(new SqlParameter("@streetnumber", _streetNumber));
                }
                if (_latitude.HasValue)
                {
                    parms.Add(new SqlParameter("@latitude", _latitude.Value));
                }
                if (_longitude.HasValue)
                {
                    parms.Add(new SqlParameter("@longitude", _longitude.Value));
                }

                try
                {
                    // Success means the procedure's result equals 0; any other value makes the
                    // method return false.
                    result = db.Execute("sp_SaveAddress", parms);
                    if (_id == Guid.Empty)
                    {
                        // For a new address, the id the procedure wrote into the output parameter
                        // is kept, so a later save of the same object updates instead of
                        // inserting.
                        _id = new Guid(parameter.Value.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed; result stays -1 and the method returns
                    // false.
                    Log.Error("Error sp_SaveAddress: " + ex);
                }
                finally
                {
                    db.CloseConnection();
                }
                return result == 0;
            }

            /// <summary>
            /// Equals
            /// </summary>
            /// <param name="obj">object</param>
            /// <returns>bool</returns>
            public override bool Equals(object obj)
            {
                // Compares every text field and both coordinates but not Id, so two stored
                // addresses with the same content are equal. Text uses ordinal equality; for the
                // coordinates, null matches only null.
                int result = 1;
                var address = (Address)obj;
                return result > 0
                    && _title.Equals(address.Title)
                    && string.Equals(_country, address.Country)
                    && _zipCode.Equals(address.ZipCode)
                    && _town.Equals(address.Town)
                    && _streetName.Equals(address.StreetName)
                    && _streetNumber.Equals(address.StreetNumber)
                    && _latitude.Equals(address.Latitude)
                    && _longitude.Equals(address.Longitude);
            }

            /// <summary>
            /// GetHashCode
            /// </summary>
            /// <returns>int</returns>
            public override int GetHashCode()
            {
                // Hashes the same eight fields Equals compares and leaves out Id, so equal
                // addresses always get equal hashes.
                return HashUtilities.CombineHashCodes(_title.GetHashCode(), _country.GetHashCode(), _zipCode.GetHashCode(),
                    _town.GetHashCode(), _streetName.GetHashCode(), _streetNumber.GetHashCode(), _latitude.GetHashCode(), _longitude.GetHashCode());
            }

            /// <summary>
            /// Country and coordinates are not checked: an address with only a country, or only
            /// coordinates, still counts as empty.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return string.IsNullOrEmpty(_title) && string.IsNullOrEmpty(_zipCode) && string.IsNullOrEmpty(_streetName) && string.IsNullOrEmpty(_streetNumber) && string.IsNullOrEmpty(_town);
                }
            }
        }

        /// <summary>
        /// OrganisationUnit
        /// </summary>
        [Serializable]
        public class OrganisationUnit : OrganisationUnitSerializer
        {
            public enum EnumImportFields
            {
                /// <summary>
                /// the organisation unit is described
                /// </summary>
                organisationalunit,
                /// <summary>
                /// is a organisation Unit manager
                /// </summary>
                isorganisationalunitmanager,
            }

            /// <summary>
            /// Text fields start empty, not null. Equals and GetHashCode call instance methods on
            /// them directly, so they must stay non-null for comparison and hashing to work.
            /// </summary>
            private string _title = string.Empty;
            private string _description = string.Empty;
            private string _codeKey = string.Empty;
            private string _costCentre = string.Empty;
            private string _email = string.Empty;
            private string _reportLevel = string.Empty;
            /// <summary>
            /// Guid.Empty in _parentId and _id means not set. SaveDataToDatabase inserts when _id
            /// is empty, and LoadData fills both from the row.
            /// </summary>
            private Guid _parentId = Guid.Empty;
            private Guid _id = Guid.Empty;
            private Guid _mandatorId = Guid.Empty;
            /// <summary>
            /// Defaults to normal; only LoadData changes it, since the Type property has no setter.
            /// </summary>
            private OrgUnitNodeType _type = OrgUnitNodeType.normal;
            /// <summary>
            /// LoadData replaces it on every call. The internal parameterless constructor leaves it
            /// null.
            /// </summary>
            private Address _address;
            private ModifiedData _modifyData;
            /// <summary>
            /// Counts filled by LoadData from the directUsers and allChildUsers columns; callers
            /// can only read them.
            /// </summary>
            private int _directUsers;
            private int _allUsers;
            private bool _hasChildNodes = false;
            /// <summary>
            /// Filled only by LoadAssignedUsers, which clears them first.
            /// </summary>
            private List<string> _managers = new List<string>();
            private List<string> _delegates = new List<string>();

            //sending notification email variables
            private string _senderEmail = string.Empty;
            private string _senderFriendlyName = string.Empty;
            private string _groupMailbox = string.Empty;
            private string _mailSignature = string.Empty;
            /// <summary>
            /// Inherited sender settings. LoadData takes them from the row's parent* columns; the
            /// constructor that takes a parent id takes them from the loaded parent.
            /// </summary>
            private string _parentSenderEmail = string.Empty;
            private string _parentSenderFriendlyName = string.Empty;
            private string _parentGroupMailbox = string.Empty;
            private string _parentMailSignature = string.Empty;

            /// <summary>
            /// Leaves _address null and _mandatorId empty; instances made this way get their values
            /// from whoever fills them, such as XML deserialisation.
            /// </summary>
            internal OrganisationUnit() { }

            /// <summary>
            /// Sets both _id and _mandatorId to the mandator id. The other constructors overwrite
            /// _id afterwards, and ExportAsXML relies on LoadData replacing it with the row id.
            /// </summary>
            public OrganisationUnit(Guid mandatorId)
            {
                _id = mandatorId;
                _mandatorId = mandatorId;
                // Starts with an empty Address, so Equals and SaveDataToDatabase find a non-null
                // address on new units.
                _address = new Address();
            }

            public OrganisationUnit(Guid mandatorId, Guid organisationUnit_id) : this(mandatorId)
            {
                _id = organisationUnit_id;
            }

            /// <summary>
            /// Builds a unit under parentId and loads that parent from the database in the
            /// constructor. For sender, friendly name, signature and group mailbox it copies the
            /// parent's own value or, if empty, what the parent itself inherited.
            /// </summary>
            public OrganisationUnit(AppUser user, Guid organisationUnit_id, Guid parentId) : this(user.MandantId)
            {
                _id = organisationUnit_id;
                _parentId = parentId;

                // The parent is loaded through LoadDataFromDatabase with its default includeUsers
                // of true.
                var parentOU = new OrganisationUnit(user.MandantId, parentId);
                parentOU.LoadDataFromDatabase(user);
                if (parentOU != null)
                {
                    // Example: the parent's SenderEmail is empty and its ParentSenderEmail is set,
                    // so the value from one level higher is inherited.
                    _parentSenderEmail = string.IsNullOrEmpty(parentOU.SenderEmail) ? parentOU.ParentSenderEmail : parentOU.SenderEmail;
                    _parentSenderFriendlyName = string.IsNullOrEmpty(parentOU.SenderFriendlyName) ? parentOU.ParentSenderFriendlyName : parentOU.SenderFriendlyName;
                    _parentMailSignature = string.IsNullOrEmpty(parentOU.MailSignature) ? parentOU.ParentMailSignature : parentOU.MailSignature;
                    _parentGroupMailbox = string.IsNullOrEmpty(parentOU.GroupMailbox) ? parentOU.ParentGroupMailbox : parentOU.GroupMailbox;
                }
            }

            public OrganisationUnit(Guid mandatorId, Guid nodeId, SqlConnection connection, SqlTransaction transaction) : this(mandatorId, nodeId)
            {
                // Attaching the caller's connection and transaction makes loads and saves of this
                // instance, and of its address, join that transaction.
                Transaction = transaction;
                Connection = connection;
            }

            /// <summary>
            /// ID
            /// </summary>
            [XmlIgnore]
            public Guid Id
            {
                get { return _id; }
                set { _id = value; }
            }

            /// <summary>
            /// Title of the OU
            /// </summary>
            public string Title
            {
                get { return _title; }
                set { _title = value; }
            }

            /// <summary>
            /// Description
            /// </summary>
            public string Description
            {
                get { return _description; }
                set { _description = value; }
            }

            /// <summary>
            /// CodeKey
            /// </summary>
            public string CodeKey
            {
                get { return _codeKey; }
                set { _codeKey = value; }
            }

            /// <summary>
            /// CostCentre
            /// </summary>
            public string CostCentre
            {
                get { return _costCentre; }
                set { _costCentre = value; }
            }

            /// <summary>
            /// Email of the OU
            /// </summary>
            public string Email
            {
                get { return _email; }
                set { _email = value; }
            }

            public string ReportLevel
            {
                get { return _reportLevel; }
                set { _reportLevel = value; } 
            }

            /// <summary>
            /// Address of OU
            /// </summary>
            public Address Address
            {
                get { return _address; }
                set { _address = value; }
            }

            /// <summary>
            /// ParentNode ID
            /// </summary>
            [XmlIgnore]
            public Guid ParentNode
            {
                // Holds the parent's id rather than its code key, and is left out of the XML, so
                // an import takes the hierarchy from OrganisationStructure entries instead.
                get { return _parentId; }
                set { _parentId = value; }
            }

            /// <summary>
            /// Type of the OU
            /// </summary>
            [XmlIgnore]
            public OrgUnitNodeType Type
            {
                // Read-only; set only from the nodeType column in LoadData.
                get { return _type; }
            }

            /// <summary>
            /// Not serialised, and the setter stores nothing; the value comes only from
            /// LoadDataFromDatabase.
            /// </summary>
            [XmlIgnore]
            [NotViewEquatable]
            public ModifiedData ModifyData
            {
                //due of problems with XSD check of tpyes for the WSDL
                get
                {
                    return _modifyData;
                }
                set
                {

                }
            }

            [XmlIgnore]
            public int DirectAssignedUsers
            {
                get
                {
                    // 0 until LoadData reads the directUsers column.
                    return _directUsers;
                }
            }

            /// <summary>
            /// Number of all assigned Users
            /// </summary>
            [XmlIgnore]
            public int AllAssignedUsers
            {
                get
                {
                    return _allUsers;
                }
            }

            /// <summary>
            /// has child org nodes
            /// </summary>
            [XmlIgnore]
            public bool HasChildren
            {
                get
                {
                    // True only when the row's children column read exactly "1".
                    return _hasChildNodes;
                }
            }

            public string SenderEmail
            {
                get { return _senderEmail; }
                set { _senderEmail = value; }
            }

            public string SenderFriendlyName
            {
                get { return _senderFriendlyName; }
                set { _senderFriendlyName = value; }
            }

            public string GroupMailbox
            {
                get { return _groupMailbox; }
                set { _groupMailbox = value; }
            }

            public string MailSignature
            {
                get { return _mailSignature; }
                set { _mailSignature = value; }
            }

            /// <summary>
            /// Inherited values are read-only and not serialised; they come from LoadData or from
            /// the parent-aware constructor.
            /// </summary>
            [XmlIgnore]
            [NotViewEquatable]
            public string ParentSenderEmail
            {
                get { return _parentSenderEmail; }
            }

            [XmlIgnore]
            [NotViewEquatable]
            public string ParentSenderFriendlyName
            {
                get { return _parentSenderFriendlyName; }
            }

            [XmlIgnore]
            [NotViewEquatable]
            public string ParentGroupMailbox
            {
                get { return _parentGroupMailbox; }
            }

            [XmlIgnore]
            [NotViewEquatable]
            public string ParentMailSignature
            {
                get { return _parentMailSignature; }
            }


            /// <summary>
            /// Managers (User) assigned to this OU
            /// </summary>
            [XmlIgnore]
            [NotViewEquatable]
            public List<string> Managers
            {
                // The list itself is exposed, so callers can change its contents;
                // LoadAssignedUsers rebuilds it.
                get { return _managers; }
            }

            /// <summary>
            /// Delegates (User) who can book for this OU
            /// </summary>
            [XmlIgnore]
            [NotViewEquatable]
            public List<string> Delegates
            {
                get { return _delegates; }
            }

            /// <summary>
            /// Not cached: every read queries sp_GetOrganisationUnitChildren again.
            /// OrgUnitEqualityComparer reads it for both units in Equals and once in GetHashCode,
            /// so each comparison costs two database calls and each hash one.
            /// </summary>
            [XmlIgnore]
            public List<Guid> AllChildNodes
            {
                get
                {
                    List<Guid> ouChildIds = new List<Guid>();
                    var childNodeDataTable = BOOrganisationUnits.GetOrganisationUnitChildNodes(_mandatorId, Id);

                    if (childNodeDataTable != null && childNodeDataTable.Rows.Count > 0)
                    {
                        foreach (DataRow row in childNodeDataTable.Rows)
                        {
                            ouChildIds.Add(CommonHelper.GetGuid(row["id"]));
                        }
                    }
                    // Empty list when the query returned no table or no rows.
                    return ouChildIds;
                }
            }

            /// <summary>
            /// LoadDataFromDatabase
            /// </summary>
            /// <param name="user">Current user</param>     
            /// <param name="includeUsers">Include users in load</param>       
            public void LoadDataFromDatabase(AppUser user, bool includeUsers = true)
            {
                // A unit with an empty id is left untouched.
                if (_id != Guid.Empty)
                {
                    DataRow row = loadData(_mandatorId, _id, includeUsers);
                    if (row != null)
                    {
                        // Fields are copied from the row first, then ModifiedData is built from
                        // the same row, and finally the texts of default node types are replaced.
                        LoadData(row);
                        _modifyData = new ModifiedData(row);

                        //replace default data for node types
                        if (_type == OrgUnitNodeType.root)
                        {
                            // A root keeps its stored title but gets a localised description. An
                            // unassigned node gets both title and description localised. Normal
                            // units keep their stored texts.
                            _description = user.ResourceString("AdminTool.OrganisationUnits.DefaultNode.RootNode.Description");
                        }
                        else if (_type == OrgUnitNodeType.unassigned)
                        {
                            _title = user.ResourceString("AdminTool.OrganisationUnits.DefaultNode.NotAssigned");
                            _description = user.ResourceString("AdminTool.OrganisationUnits.DefaultNode.NotAssigned.Description");
                        }
                    }
                    else
                    {
                        // No row was found, so the id is reset to Guid.Empty and a later
                        // SaveDataToDatabase treats the unit as new.
                        _id = Guid.Empty;
                    }
                }
            }

            /// <summary>
            /// LoadAssignedUsers
            /// </summary>
            public void LoadAssignedUsers()
            {
                // Both lists are cleared first, so repeated calls never duplicate names.
                _managers.Clear();
                _delegates.Clear();

                DataTable dt = BOOrganisationUnits.GetAssignedUsers(_mandatorId, _id);
                if (dt == null)
                {
                    // With no table, both lists stay empty.
                    return;
                }

                foreach (DataRow row in dt.Rows)
                {
                    var userFullName = row["fullUsername"];
                    // Rows with no name or no position are skipped.
                    if (userFullName != DBNull.Value)
                    {
                        var position = row["position"];
                        if (position != DBNull.Value)
                        {
                            // The position is parsed by name or number with Enum.TryParse. At the
                            // first value that cannot be parsed, the method logs and stops,
                            // keeping whatever it had collected up to that row.
                            if (!Enum.TryParse(position.ToString(), out OrganisationUnitPosition parsedPosition))
                            {
                                Log.Error("Error occured during load of administration users (managers, delegates). Unable to map a value for the position column.");
                                return;
                            }

                            // Only Manager and Delegate are collected; other positions, such as
                            // Employee, are ignored.
                            if (parsedPosition == OrganisationUnitPosition.Manager)
                            {
                                _managers.Add(userFullName.ToString());
                            }
                            if (parsedPosition == OrganisationUnitPosition.Delegate)
                            {
                                _delegates.Add(userFullName.ToString());
                            }
                        }
                    }
                }
            }
            #region Equals and GetHashCode

            /// <summary>
            /// Equals
            /// </summary>
            /// <param name="obj">object</param>
            /// <returns>bool</returns>
            public override bool Equals(object obj)
            {
                // null or any other type is unequal.
                if ((obj == null) || !(obj is OrganisationUnit))
                {
                    return false;
                }

                bool result = true;
                OrganisationUnit unit = (OrganisationUnit)obj;

                // Both addresses must be present: if either is null the units are unequal, even
                // when both are null.
                if (Address != null && unit.Address != null)
                {
                    result = Address.Equals(unit.Address);
                }
                else
                {
                    return false;
                }
                // The remaining fields use ordinal string equality, plus Id, ParentNode and Type.
                // User counts, child flags, report level, inherited mail settings and the user
                // lists take no part.
                result = result && CodeKey.Equals(unit.CodeKey);
                result = result && CostCentre.Equals(unit.CostCentre);
                result = result && Description.Equals(unit.Description);
                result = result && Id.Equals(unit.Id);
                result = result && ParentNode.Equals(unit.ParentNode);
                result = result && Title.Equals(unit.Title);
                result = result && Type.Equals(unit.Type);
                result = result && Email.Equals(unit.Email);
                result = result && SenderEmail.Equals(unit.SenderEmail);
                result = result && SenderFriendlyName.Equals(unit.SenderFriendlyName);
                result = result && GroupMailbox.Equals(unit.GroupMailbox);
                result = result && MailSignature.Equals(unit.MailSignature);
                return result;
            }

            /// <summary>
            /// GetHashCode
            /// </summary>
            /// <returns>int</returns>
            public override int GetHashCode()
            {
                // A null Address contributes 0. The other fields match those Equals compares, so
                // equal units hash alike.
                return HashUtilities.CombineHashCodes(Address != null ? Address.GetHashCode() : 0, CodeKey.GetHashCode(), CostCentre.GetHashCode(), Description.GetHashCode(),
                  Id.GetHashCode(), ParentNode.GetHashCode(), Title.GetHashCode(), Type.GetHashCode(), Type.GetHashCode(),
                  Email.GetHashCode(), SenderEmail.GetHashCode(), SenderFriendlyName.GetHashCode(), GroupMailbox.GetHashCode(), MailSignature.GetHashCode());
            }

            #endregion

            #region Private methods

            /// <summary>
            /// LoadData
            /// </summary>
            /// <param name="row">DataRow</param>
            internal void LoadData(DataRow row)
            {
                // Copies each column that exists and is not DBNull into its field. Absent columns
                // keep their earlier values, so a partial row updates only what it contains.
                if (row != null)
                {
                    if (row.Table.Columns.Contains("id") && row["id"] != System.DBNull.Value)
                    {
                        _id = new Guid(row["id"].ToString());
                    }
                    if (row.Table.Columns.Contains("title") && row["title"] != System.DBNull.Value)
                    {
                        _title = row["title"].ToString();
                    }
                    if (row.Table.Columns.Contains("description") && row["description"] != System.DBNull.Value)
                    {
                        _description = row["description"].ToString();
                    }
                    if (row.Table.Columns.Contains("codekey") && row["codekey"] != System.DBNull.Value)
                    {
                        _codeKey = row["codekey"].ToString();
                    }
                    if (row.Table.Columns.Contains("costcentre") && row["costcentre"] != System.DBNull.Value)
                    {
                        _costCentre = row["costcentre"].ToString();
                    }
                    if (row.Table.Columns.Contains("email") && row["email"] != System.DBNull.Value)
                    {
                        _email = row["email"].ToString();
                    }
                    if (row.Table.Columns.Contains("children") && row["children"] != System.DBNull.Value)
                    {
                        // children counts as true only when its text is exactly "1".
                        _hasChildNodes = row["children"].ToString().Equals("1");
                    }
                    // The nodeType text is matched against the integer values of root and normal.
                    // Any other value becomes unassigned, not only the unassigned value itself.
                    if (row.Table.Columns.Contains("nodeType") && row["nodeType"] != System.DBNull.Value)
                    {
                        string nodeType = row["nodeType"].ToString();
                        if (nodeType.Equals(OrgUnitNodeType.root.GetHashCode().ToString()))
                        {
                            _type = OrgUnitNodeType.root;
                        }
                        else if (nodeType.Equals(OrgUnitNodeType.normal.GetHashCode().ToString()))
                        {
                            _type = OrgUnitNodeType.normal;
                        }
                        else
                        {
                            _type = OrgUnitNodeType.unassigned;
                        }
                    }
                    if (row.Table.Columns.Contains("parent_id") && row["parent_id"] != System.DBNull.Value)
                    {
                        _parentId = new Guid(row["parent_id"].ToString());
                    }
                    // The address is always replaced, so a row without address_id leaves the unit
                    // with a new, empty, unsaved Address rather than one loaded earlier.
                    _address = new Address();
                    if (row.Table.Columns.Contains("address_id") && row["address_id"] != System.DBNull.Value)
                    {
                        Guid id = new Guid(row["address_id"].ToString());
                        // With an address id, the address row is loaded at once through a separate
                        // procedure call that shares this unit's connection and transaction, so it
                        // also works inside an import transaction.
                        _address = new Address(id);
                        _address.Connection = Connection;
                        _address.Transaction = Transaction;
                        _address.LoadDataFromDatabase();
                    }

                    if (row.Table.Columns.Contains("directUsers") && row["directUsers"] != System.DBNull.Value)
                    {
                        // The counts are parsed from text with a fallback of 0.
                        _directUsers = CommonHelper.GetInt((object)row["directUsers"].ToString(), 0);
                    }
                    if (row.Table.Columns.Contains("allChildUsers") && row["allChildUsers"] != System.DBNull.Value)
                    {
                        _allUsers = CommonHelper.GetInt((object)row["allChildUsers"].ToString(), 0);
                    }
                    if (row.Table.Columns.Contains("senderEmail") && row["senderEmail"] != System.DBNull.Value)
                    {
                        _senderEmail = row["senderEmail"].ToString();
                    }
                    if (row.Table.Columns.Contains("senderFriendlyName") && row["senderFriendlyName"] != System.DBNull.Value)
                    {
                        _senderFriendlyName = row["senderFriendlyName"].ToString();
                    }
                    if (row.Table.Columns.Contains("groupMailbox") && row["groupMailbox"] != System.DBNull.Value)
                    {
                        _groupMailbox = row["groupMailbox"].ToString();
                    }
                    if (row.Table.Columns.Contains("mailSignature") && row["mailSignature"] != System.DBNull.Value)
                    {
                        _mailSignature = row["mailSignature"].ToString();
                    }

                    // The parent* columns carry values inherited from the parent unit;
                    // GetOUSignatureAndSenderMailAddress reads the same column names directly.
                    if (row.Table.Columns.Contains("parentSenderEmail") && row["parentSenderEmail"] != System.DBNull.Value)
                    {
                        _parentSenderEmail = row["parentSenderEmail"].ToString();
                    }
                    if (row.Table.Columns.Contains("parentSenderFriendlyName") && row["parentSenderFriendlyName"] != System.DBNull.Value)
                    {
                        _parentSenderFriendlyName = row["parentSenderFriendlyName"].ToString();
                    }
                    if (row.Table.Columns.Contains("parentGroupMailbox") && row["parentGroupMailbox"] != System.DBNull.Value)
                    {
                        _parentGroupMailbox = row["parentGroupMailbox"].ToString();
                    }
                    if (row.Table.Columns.Contains("parentMailSignature") && row["parentMailSignature"] != System.DBNull.Value)
                    {
                        _parentMailSignature = row["parentMailSignature"].ToString();
                    }
                    if (row.Table.Columns.Contains("reportLevel") && row["reportLevel"] != System.DBNull.Value)
                    {
                        _reportLevel = row["reportLevel"].ToString();
                    }
                }
            }

            /// <summary>
            /// loadData
            /// </summary>
            /// <param name="mandatorId">Mandator id</param>
            /// <param name="id">Organisation unit id</param>
            /// <param name="includeUsers">Include users option</param>
            /// <returns>DataRow</returns>
            private DataRow loadData(Guid mandatorId, Guid id, bool includeUsers)
            {
                // Returns the first row for the unit, or null. The caller's transaction is used
                // only when both Connection and Transaction are set.
                DataRow row = null;

                List<SqlParameter> parms = new List<SqlParameter>();
                parms.Add(new SqlParameter("@id", id));
                parms.Add(new SqlParameter("@mandator_id", mandatorId));
                // includeUsers is sent as 1 or 0 through bool.GetHashCode, which returns 1 for
                // true and 0 for false.
                parms.Add(new SqlParameter("@includeUsers", includeUsers.GetHashCode()));

                DbAccess db;
                if (Transaction != null && Connection != null)
                {
                    db = new DbAccess(Connection, Transaction);
                }
                else
                {
                    db = new DbAccess();
                }
                try
                {
                    DataSet ds = null;
                    // Same out-parameter overload that Address.loadData uses.
                    db.GetDataSetRows(out ds, "sp_GetOrganisationUnit", parms);
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        row = ds.Tables[0].Rows[0];
                    }
                }
                finally
                {
                    db.CloseConnection();
                }
                return row;
            }
            #endregion

            #region Save and Delete

            /// <summary>
            /// DeleteFromDatabase
            /// </summary>
            /// <param name="currentUser">Current user</param>
            /// <returns>bool</returns>
            public bool DeleteFromDatabase(AppUser currentUser)
            {
                // With no id, nothing is deleted and the method still returns true.
                if (_id != Guid.Empty)
                {
                    DbAccess db;
                    if (Transaction != null && Connection != null)
                    {
                        db = new DbAccess(Connection, Transaction);
                    }
                    else
                    {
                        db = new DbAccess();
                    }
                    // Reloaded first, without users, so the CodeKey and Title in the log message
                    // are those of the stored unit and not whatever the instance held.
                    LoadDataFromDatabase(currentUser, false);

                    List<SqlParameter> parms = new List<SqlParameter>();
                    parms.Add(new SqlParameter("@current_user_id", currentUser.UserId));
                    parms.Add(new SqlParameter("@organisationUnit_id", _id));
                    parms.Add(new SqlParameter("@mandator_id", _mandatorId));
                    // The default unit of the current user's mandator is sent along as
                    // @defaultOrgUnit.
                    parms.Add(new SqlParameter("@defaultOrgUnit", currentUser.Mandator.DefaultOrganisationUnit));

                    try
                    {
                        // The timing covers only the procedure call and goes into the action log.
                        StopWatch watch = new StopWatch();
                        // A non-zero result returns false before anything is logged; the finally
                        // block still closes the connection.
                        int iReturnValue = db.Execute("sp_DeleteOrganisationUnit", parms);
                        if (iReturnValue != 0)
                        {
                            return false;
                        }
                        watch.EndTick();
                        currentUser.LogAction(EnumAction.ActDeleteOrganisationUnit, $"Organisation unit with codekey '{CodeKey}' and title '{Title}' was deleted", watch.TimeTaken, _id);
                    }
                    finally
                    {
                        db.CloseConnection();
                    }
                }
                return true;
            }

            /// <summary>
            /// Deletes a unit during an import through Dapper and returns the dependency rows from
            /// the procedure as validation models wrapped in a Result. Failures come back as a
            /// failed Result rather than an exception.
            /// </summary>
            public Result<IList<OrganisationUnitValidationModel>> DeleteOrganisationUnitOnImport(AppUser currentUser)
            {
                if (_id == Guid.Empty)
                {
                    // An empty id fails at once, without any database call.
                    return Result.Fail<IList<OrganisationUnitValidationModel>>("Can't delete organisation unit due of the empty OU id.");
                }

                var storedProcedure = "sp_DeleteOnImportOrganisationUnitPhysical";

                // The caller's transaction is used only when both Connection and Transaction are
                // set. Otherwise a new connection is opened here and disposed in finally; the
                // caller's connection is never disposed.
                bool transactionModeAllowed = Connection != null && Transaction != null;

                //if running in non-transactional env => create new connection
                var connection = transactionModeAllowed ?
                    Connection : Database.CreateConnection();

                if (!transactionModeAllowed)
                {
                    connection.Open();
                }

                try
                {
                    // The anonymous object maps to procedure parameters by property name. ToList
                    // materialises the rows before a connection created here is disposed.
                    return Result.Ok<IList<OrganisationUnitValidationModel>>(connection.Query<OrganisationUnitValidationModel>(storedProcedure,
                      new { current_user_id = currentUser.UserId, organisationUnit_id = _id, mandator_id = _mandatorId, defaultOrgUnit = currentUser.Mandator.DefaultOrganisationUnit },
                       transaction: transactionModeAllowed ? Transaction : null, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout).ToList());
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and turned into a failed Result; UpdateStructure then
                    // throws, which rolls back the whole import.
                    var msg = $"Exception occurred when executing '{storedProcedure}'";
                    Log.Error(msg, ex);
                    return Result.Fail<IList<OrganisationUnitValidationModel>>(msg);
                }
                finally
                {
                    if (!transactionModeAllowed)
                    {
                        connection.Dispose();
                    }
                }
            }

            /// <summary>
            /// DeleteFromDatabasePhysical
            /// </summary>
            /// <param name="currentUser">Current user</param>
            /// <returns>bool</returns>
            public bool DeleteFromDatabasePhysical(AppUser currentUser, EnumAction actionType)
            {
                // With no id the method returns true and deletes nothing.
                if (_id != Guid.Empty)
                {
                    DbAccess db;
                    if (Transaction != null && Connection != null)
                    {
                        db = new DbAccess(Connection, Transaction);
                    }
                    else
                    {
                        db = new DbAccess();
                    }
                    // Reloaded without users so that CodeKey and Title in the log entry are the
                    // stored ones.
                    LoadDataFromDatabase(currentUser, false);

                    List<SqlParameter> parms = new List<SqlParameter>();
                    parms.Add(new SqlParameter("@current_user_id", currentUser.UserId));
                    parms.Add(new SqlParameter("@organisationUnit_id", _id));
                    parms.Add(new SqlParameter("@mandator_id", _mandatorId));
                    parms.Add(new SqlParameter("@defaultOrgUnit", currentUser.Mandator.DefaultOrganisationUnit));
                    try
                    {
                        StopWatch watch = new StopWatch();
                        // This variant expects a data set back; its first table lists the
                        // dependencies of the deletion and is passed on for logging.
                        var ds = db.GetDataSetRows("sp_DeleteOrganisationUnitPhysical", parms);
                        // Timing stops before the result checks, so it measures only the
                        // procedure.
                        watch.EndTick();
                         
                        // No data set or no table returns false, and nothing is logged.
                        if (ds == null || ds.Tables.Count == 0)
                        {
                            return false;
                        }
                         
                        LoggingOUDeletion(ds.Tables[0], currentUser, watch.TimeTaken, actionType);
                    }
                    finally
                    {
                        db.CloseConnection();
                    }
                }
                return true;
            }

            /// <summary>
            /// With no dependency rows, only a plain action entry is written. Otherwise a
            /// "#"-separated CSV is built and attached to the action log entry: a "sep=#" line that
            /// tells spreadsheet programs the separator, a header line, and one line per
            /// dependency.
            /// </summary>
            private void LoggingOUDeletion(DataTable OUDependencies, AppUser currentUser, int executionQueryTime, EnumAction actionType)
            {
                if (OUDependencies.Rows.Count == 0)
                {
                    AppUser.LogAction(currentUser.MandantId, currentUser.UserId, actionType,
                        $"Organisation unit with codekey '{CodeKey}' and title '{Title}' was deleted", executionQueryTime, _id);
                    return;
                }

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("sep=#");
                sb.AppendLine($"UserMessage# Dependency# ItemType# ItemTitle# OUCodeKey");

                OUDependencies.Rows.Cast<DataRow>().ToList().ForEach(dependencyRow =>
                {
                    // Each row becomes a localised message plus the dependency name, item type,
                    // item title and unit title/code key, in the order of the header.
                    var organisationUnitDependency = (OrganisationUnitDependencies)CommonHelper.GetInt(dependencyRow["organisationUnitDependency"]);
                    var dependentItemType = (ItemType?)CommonHelper.GetInt(dependencyRow["dependentItemType"]);
                    var dependentItemTitle = dependencyRow["dependentItemTitle"].ToString();
                    var organisationUnitTitleCodekey = dependencyRow["organisationUnitTitleCodekey"].ToString();
                    var status = ValidationMessageFactory.GetOnDeleteOUValidationMessage(organisationUnitDependency, dependentItemType, dependentItemTitle, organisationUnitTitleCodekey, currentUser);
                    var line = $"{status}# {organisationUnitDependency.ToString()}# {(dependentItemType != null ? dependentItemType.Value.ToString() : string.Empty)}# {dependentItemTitle}# {organisationUnitTitleCodekey}";

                    sb.AppendLine(line);
                });

                using (var ms = new MemoryStream())
                {
                    try
                    {
                        // The text is encoded with Encoding.Default. A write failure is only
                        // logged, and the entry is still written with whatever the stream holds.
                        ms.Write(Encoding.Default.GetBytes(sb.ToString()), 0, Encoding.Default.GetBytes(sb.ToString()).Length);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Error occured during the writting into the memoryStream inside the LoggingOUDeletion function", ex);
                    }
                    // The stream is disposed only after LogActionAttachCsvFile returns, since it
                    // is handed over while still open.
                    AppUser.LogActionAttachCsvFile(currentUser.MandantId, currentUser.UserId, actionType, "Result_OUDeletion_", $"Organisation unit with codekey '{CodeKey}' and title '{Title}' was deleted",
                        executionQueryTime, logTargetId: _id, attachementMemoryStream: ms);
                }
            }

            /// <summary>
            /// Returns the integer from fn_GetOUDependencies for this unit's id over a new
            /// connection; First requires the query to yield a row.
            /// </summary>
            public int GetOUDependenciesValue()
            {
                using (IDbConnection cn = Database.CreateConnection())
                {
                    cn.Open();
                    return cn.Query<int>("SELECT [dbo].[fn_GetOUDependencies](@organisationUnitId)", new { organisationUnitId = _id }, commandTimeout: Database.CommandTimeout).First();
                }
            }

            /// <summary>
            /// SaveDataToDatabase
            /// </summary>
            /// <param name="currentUser"></param>
            /// <returns></returns>
            public bool SaveDataToDatabase(AppUser currentUser)
            {
                // Success is reported only when the procedure returns 0. Exceptions from the
                // procedure are not caught here and reach the caller.
                int result = -1;

                //do not save this item when it wasn't possible to add this CodeKey for the user's mandator
                if (!BOOrganisationUnits.IsUniqueCodeKey(currentUser.MandantId, CodeKey, _id, Connection, Transaction))
                {
                    // The uniqueness check runs on the same connection and transaction when both
                    // are set, so code keys written earlier in an import transaction are seen.
                    throw new Exception($"Duplicate CodeKey '{CodeKey}' found for Mandator '{currentUser.Mandator.Name}'");
                }

                DbAccess db;
                if (Transaction != null && Connection != null)
                {
                    db = new DbAccess(Connection, Transaction);
                }
                else
                {
                    db = new DbAccess();
                }

                List<SqlParameter> parms = new List<SqlParameter>();

                // Input/output id: empty for a new unit, filled by the procedure and read back
                // after the call.
                SqlParameter parameter = new SqlParameter("@id", System.Data.SqlDbType.UniqueIdentifier);
                parameter.Direction = System.Data.ParameterDirection.InputOutput;
                if (_id != Guid.Empty)
                {
                    parameter.Value = _id;
                }
                parms.Add(parameter);

                // id from GUI would be based on a specific mandator, a master settings should change it to Empty
                if (_mandatorId.Equals(Guid.Empty))
                {
                    // A unit without a mandator id takes the current user's mandator and keeps it
                    // in the field for later calls.
                    _mandatorId = currentUser.MandantId;
                }

                parms.Add(new SqlParameter("@mandator_id", _mandatorId));

                // parent_id is always sent, including Guid.Empty for a unit without a parent.
                parms.Add(new SqlParameter("@parent_id", _parentId));

                // Empty text fields are left out of the call rather than sent as empty strings.
                if (!String.IsNullOrEmpty(_title))
                {
                    parms.Add(new SqlParameter("@title", _title));
                }
                if (!String.IsNullOrEmpty(_description))
                {
                    parms.Add(new SqlParameter("@description", _description));
                }
                if (!String.IsNullOrEmpty(_codeKey))
                {
                    parms.Add(new SqlParameter("@codekey", _codeKey));
                }
                if (!String.IsNullOrEmpty(_costCentre))
                {
                    parms.Add(new SqlParameter("@costcentre", _costCentre));
                }
                if (!String.IsNullOrEmpty(_email))
                {
                    parms.Add(new SqlParameter("@email", _email));
                }

                if (!string.IsNullOrEmpty(_senderEmail))
                {
                    parms.Add(new SqlParameter("@senderEmail", _senderEmail));
                }

                if (!string.IsNullOrEmpty(_senderFriendlyName))
                {
                    parms.Add(new SqlParameter("@senderFriendlyName", _senderFriendlyName));
                }

                if (!string.IsNullOrEmpty(_groupMailbox))
                {
                    parms.Add(new SqlParameter("@groupMailbox", _groupMailbox));
                }

                if (!string.IsNullOrEmpty(_mailSignature))
                {
                    parms.Add(new SqlParameter("@mailSignature", _mailSignature));
                }

                if (!string.IsNullOrEmpty(_reportLevel))
                {
                    parms.Add(new SqlParameter("@reportLevel", _reportLevel));
                }

                // The current user's id is sent as an explicitly typed int parameter.
                parms.Add(new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = currentUser.UserId });

                // The address is saved first, inside the same transaction, and its id is sent only
                // if that save succeeded. If the address save fails, the unit is still saved, just
                // without @address_id.
                if (_address != null)
                {
                    _address.Connection = Connection;
                    _address.Transaction = Transaction;
                    if (_address.SaveDataToDatabase(currentUser))
                    {
                        parms.Add(new SqlParameter("@address_id", _address.Id));
                    }
                }

                try
                {
                    StopWatch watch = new StopWatch();
                    // The timing covers only the unit procedure, not the address save above.
                    result = db.Execute("sp_SaveOrganisationUnit", parms);
                    watch.EndTick();

                    // An empty id before the call marks an insert: the new id is read back and a
                    // "created" action is logged; otherwise an "updated" action is logged.
                    if (_id == Guid.Empty)
                    {
                        _id = new Guid(parameter.Value.ToString());
                        currentUser.LogAction(EnumAction.ActNewOrganisationUnit, $"Organisation unit with codekey '{CodeKey}' and title '{Title}' was created.", watch.TimeTaken, _id);
                    }
                    else
                    {
                        currentUser.LogAction(EnumAction.ActEditOrganisationUnit, $"Organisation unit with codekey '{CodeKey}' and title '{Title}' was updated.", watch.TimeTaken, _id);
                    }
                }
                finally
                {
                    // Runs even when the procedure throws; the exception still reaches the caller.
                    db.CloseConnection();
                }
                return result == 0;
            }
            #endregion
        }

        /// <summary>
        /// ExportImport
        /// </summary>
        [XmlRoot("OrganisationalUnits")]
        public class ExportImport
        {
            /// <summary>
            /// Counters of the inserts, updates and deletions done by UpdateStructure. Nothing
            /// resets them, so reusing an instance keeps adding to them.
            /// </summary>
            private int _updates = 0;
            private int _deletions = 0;
            private int _inserts = 0;
            private Guid _exportFileId = Guid.Empty;
            /// <summary>
            /// Limits where -1 means unlimited and 0 means the action is skipped. The setters raise
            /// anything below -1 to -1.
            /// </summary>
            private int _allowedUpdates = -1;
            private int _allowedDeletions = -1;
            private int _allowedInserts = -1;

            /// <summary>
            /// Number of done updates
            /// </summary>
            [XmlIgnore]
            public int Updates
            {
                get { return _updates; }
            }

            /// <summary>
            /// Number of done Deletions
            /// </summary>
            [XmlIgnore]
            public int Deletions
            {
                get { return _deletions; }
            }

            /// <summary>
            /// Number of done Inserts
            /// </summary>
            [XmlIgnore]
            public int Inserts
            {
                get { return _inserts; }
            }

            [XmlIgnore]
            public int MaxAllowedChanges
            {
                // MaxAllowedChanges reads and writes the update limit.
                get { return _allowedUpdates; }
                set
                {
                    _allowedUpdates = value;
                    // Example: setting -5 stores -1, which means unlimited.
                    if (_allowedUpdates < -1)
                    {
                        _allowedUpdates = -1;
                    }
                }
            }

            [XmlIgnore]
            public int MaxAllowedDeletions
            {
                get { return _allowedDeletions; }
                set
                {
                    _allowedDeletions = value;
                    if (_allowedDeletions < -1)
                    {
                        _allowedDeletions = -1;
                    }
                }
            }

            [XmlIgnore]
            public int MaxAllowedInserts
            {
                get { return _allowedInserts; }
                set
                {
                    _allowedInserts = value;
                    if (_allowedInserts < -1)
                    {
                        _allowedInserts = -1;
                    }
                }
            }

            /// <summary>
            /// The collections are created here, so both new and deserialised instances start with
            /// empty lists; XmlSerializer creates instances through this constructor.
            /// </summary>
            public ExportImport()
            {
                Metadata = new List<OrganisationUnit>();
                Structure = new List<OrganisationStructure>();
                CodeKeys = new Dictionary<Guid, string>();
                ErrorList = new List<OUErrorMessage>();
            }
            /// <summary>
            /// Class-level logger for the import and validation steps; the CSV write error uses the
            /// outer class's Log instead.
            /// </summary>
            private static readonly ILog log = LogManager.GetLogger(typeof(ExportImport));

            /// <summary>
            /// CodeKeys
            /// </summary>
            [XmlIgnore]
            public Dictionary<Guid, string> CodeKeys
            {
                // Maps unit id to code key; ExportAsXML fills it to turn parent ids into parent
                // code keys.
                get;
                set;
            }

            /// <summary>
            /// Export File Id
            /// </summary>
            [XmlIgnore]
            public Guid FileId
            {
                // Id of the uploaded export file; Guid.Empty until ExportAsXML has run.
                get { return _exportFileId; }
            }

            /// <summary>
            /// Structure (Tree nodes)
            /// </summary>
            [XmlArrayItem("OrganisationalUnit")]
            public List<OrganisationStructure> Structure
            {
                // Both lists serialise as arrays of OrganisationalUnit elements under the root
                // element set by XmlRoot.
                get;
                set;
            }

            /// <summary>
            /// Attributes of org. unit (Meta information)
            /// </summary>
            [XmlArrayItem("OrganisationalUnit")]
            public List<OrganisationUnit> Metadata
            {
                get;
                set;
            }

            /// <summary>
            /// Error list
            /// </summary>
            private List<OUErrorMessage> ErrorList { get; set; }

            /// <summary>
            /// Renders each entry collected by the last read of IsValid as one line through the
            /// given resource function (key plus placeholders). Empty if IsValid found nothing or
            /// was never read. ErrorList is private, so XmlSerializer ignores it.
            /// </summary>
            public string GetErrorListMessages(Func<string, object[], string> resourceFunc)
            {
                var errorBuilder = new StringBuilder();
                foreach (var err in ErrorList)
                {
                    errorBuilder.AppendLine(resourceFunc(err.ErrorKey, err.Placeholders));
                }
                return errorBuilder.ToString();
            }

            /// <summary>
            /// ExportAsXML
            /// </summary>
            /// <param name="user">AppUser</param>
            /// <returns></returns>
            public bool ExportAsXML(AppUser user)
            {
                // Loads every unit of the user's mandator, builds Metadata and Structure from
                // them, serialises this object to XML, and stores it as a temporary file whose id
                // becomes FileId.
                bool result = false;
                try
                {
                    DataTable parentsDataTable = BOOrganisationUnits.ExportOrganisationUnits(user.MandantId);
                    if (parentsDataTable != null && parentsDataTable.Rows.Count > 0)
                    {
                        foreach (DataRow row in parentsDataTable.Rows)
                        {
                            // Each row is loaded into a unit whose placeholder id is replaced by
                            // the row id. Because LoadData sees address_id, each unit's address is
                            // fetched with a separate call.
                            var unit = new OrganisationUnit(user.MandantId);
                            unit.LoadData(row);

                            Metadata.Add(unit);
                            // Indexer assignment keeps the last code key if an id appears twice.
                            CodeKeys[unit.Id] = unit.CodeKey;
                        }

                        // Second pass, after all ids are known, so a parent that appears later in
                        // the rows is still found. A parent id that is not among the exported
                        // units, such as Guid.Empty for a top node, leaves ParentNode empty.
                        foreach (var unit in Metadata)
                        {
                            var strct = new OrganisationStructure();
                            strct.Node = unit.CodeKey;
                            strct.ParentNode = string.Empty;
                            if (CodeKeys.ContainsKey(unit.ParentNode))
                            {
                                strct.ParentNode = CodeKeys[unit.ParentNode];
                            }
                            Structure.Add(strct);
                        }
                    }

                    // The name uses local time in yyyyMMdd_HHmmss form after a fixed prefix.
                    string fileNameTemplate = "{0}_{1}.xml";
                    string fileName = "Export_OrganisationalStructure";
                    var time = DateTime.Now;
                    string FullName = string.Format(fileNameTemplate, fileName,
                        time.ToString("yyyyMMdd_HHmmss"));

                    // remove Invalid Characters
                    FullName = Path.GetInvalidFileNameChars().Aggregate(FullName, (current, c) => current.Replace(c.ToString(), string.Empty));
                    // Invalid file-name characters were stripped just above; the serializer covers
                    // the whole ExportImport type.
                    XmlSerializer serializer = new XmlSerializer(typeof(ExportImport));
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // Only public members not marked XmlIgnore, here Structure and Metadata,
                        // reach the XML; counters, CodeKeys and FileId are XmlIgnore.
                        serializer.Serialize(stream, this);
                        stream.Flush();
                        // The serialised bytes are uploaded as a temporary text/xml file for the
                        // user's mandator.
                        _exportFileId = BOFiles.UploadNewFile(user.MandantId, FullName, FullName, null, "text/xml", BOFiles.FileClasses.Temporary, stream.ToArray(), "", user.UserId);
                        result = !_exportFileId.Equals(String.Empty);

                        if (result)
                        {
                            // An export action is logged with the id of the new file.
                            user.LogAction(EnumAction.ActExportOrganisationUnit, $"Exporting organisation units with temporary file '{_exportFileId}'");
                        }
                    }
                }
                catch (Exception ex)
                {
                    //throw the exception up so it's caught upstream and shown to the user
                    throw ex;
                }
                return result;
            }

            /// <summary>
            /// Dry run of the deletion step of UpdateStructure: finds existing units under the root
            /// that are missing from this import and merges their dependencies into one validation
            /// message, without deleting anything.
            /// </summary>
            public string CalculateMarkedForDeletionOUsDependenciesMessage(AppUser currentUser, string selectedRootCodekey)
            {
                var existingUnits = BOOrganisationUnits.GetOUAndAllActiveSubOUs(currentUser, selectedRootCodekey);
                // Starts from _deletions, so deletions counted by an earlier UpdateStructure on
                // this instance count toward the limit.
                var affectedWhileDeletion = _deletions;
                var coungregateRemovalDependencies = new List<OrganisationUnitDependencies>();

                // With no existing subtree, the message for an empty dependency list is returned.
                if (existingUnits == null)
                {
                    return new OrganisationUnitValidator().GetValidationResultsMessage(currentUser, coungregateRemovalDependencies);
                }

                foreach (DataRow row in existingUnits.Rows)
                {
                    // The selected root is never a candidate for deletion.
                    if (selectedRootCodekey.Equals(row["codeKey"].ToString()))
                    {
                        continue;
                    }

                    bool unitRemoved = false;
                    var unit_id = new Guid(row["id"].ToString());
                    var codeKey = row["codeKey"].ToString();

                    // A unit counts as removed when its code key is missing from Metadata or from
                    // Structure. SingleOrDefault throws if a code key occurs twice in a list.
                    if (this.Metadata.SingleOrDefault(x => x.CodeKey.Equals(codeKey)) == null)
                    {
                        unitRemoved = true;
                    }

                    if (this.Structure.SingleOrDefault(x => x.Node.Equals(codeKey)) == null && !unitRemoved)
                    {
                        unitRemoved = true;
                    }

                    if (unitRemoved)
                    {
                        OrganisationUnit unit = new OrganisationUnit(currentUser.MandantId, unit_id);
                        // Loaded without users, only to read its node type and address id.
                        unit.LoadDataFromDatabase(currentUser, false);

                        // Only normal units with a saved address are considered, matching the
                        // deletion filter in UpdateStructure; root and unassigned units and units
                        // without an address are never deleted by an import.
                        if (unit.Type == OrgUnitNodeType.normal)
                        {
                            if (!unit.Address.Id.Equals(Guid.Empty))
                            {
                                // The scan stops once the count exceeds the limit, returning the
                                // dependencies found so far. Example: limit 2 and counter 0, so
                                // three candidates are processed (counter 0, 1, 2) and the fourth
                                // breaks at 3 > 2.
                                if (_allowedDeletions != -1 && affectedWhileDeletion > _allowedDeletions)
                                {
                                    break;
                                }

                                var dependencies = new OrganisationUnitValidator().GetDependencyListOnDeletion(unit);
                                if (dependencies.Any())
                                {
                                    // Union removes duplicates, so each dependency value appears
                                    // once across all units.
                                    coungregateRemovalDependencies = dependencies.Union(coungregateRemovalDependencies).ToList();
                                }

                                affectedWhileDeletion++;
                            }
                        }
                    }
                }

                // A message is produced even when the list is empty; its content for that case is
                // up to the validator.
                return new OrganisationUnitValidator().GetValidationResultsMessage(currentUser, coungregateRemovalDependencies);
            }

            /// <summary>
            /// UpdateStructure
            /// </summary>
            /// <param name="user">AppUser</param>
            /// <param name="connection">SqlConnection</param>
            /// <param name="selectedRootCodekey">Organisation Unit code key which was selected for import</param>
            /// <returns>bool</returns>
            public bool UpdateStructure(AppUser user, SqlConnection connection, string selectedRootCodekey)
            {
                // result stays false unless the transaction commits.
                bool result = false;
                DataTable existingUnits = null;
                Guid? rootUnit_id = null;
                List<ModifiedNodes> movedNodes = new List<ModifiedNodes>();

                //get current structure
                log.InfoFormat("Retrieving existing structure for the Mandator {0}.", user.Mandator.Name);
                // The existing subtree is read before the transaction starts, on its own
                // connection. It serves as the before-picture for ids, addresses, deletions and
                // moves.
                existingUnits = BOOrganisationUnits.GetOUAndAllActiveSubOUs(user, selectedRootCodekey);

                log.InfoFormat("Structure collected for the Mandator {0} and found {1} entries.", user.Mandator.Name, existingUnits == null ? "0" : existingUnits.Rows.Count.ToString());

                StopWatch watch = new StopWatch();
                // A start entry is logged first; its id is referenced by the completion or failure
                // entry.
                Guid actionLogId = user.LogAction(EnumAction.ActImportOrganisationUnit, "Importing organisation units started");

                // create new connection if given
                if (connection != null && connection.State != ConnectionState.Open)
                {
                    // The caller must pass a connection; it is opened if closed and then used for
                    // BeginTransaction.
                    connection.Open();
                }

                // Every write below runs in this one transaction, and any exception rolls all of
                // it back in the catch.
                var transaction = connection.BeginTransaction();
                log.InfoFormat("Transaction started for Updating structure.");

                try
                {
                    //get root node of the current structure
                    if (existingUnits == null)
                    {
                        // Thrown inside the try, so the transaction is rolled back and the method
                        // returns false.
                        throw new Exception($"OU node for the selected codekey {selectedRootCodekey} not found!");
                    }

                    // Finds the id of the selected root among the loaded rows by exact code-key
                    // match.
                    foreach (DataRow row in existingUnits.Rows)
                    {
                        if (selectedRootCodekey.Equals(row["codeKey"].ToString()))
                        {
                            // Direct unboxing, so the id column must be a uniqueidentifier.
                            rootUnit_id = (Guid)row["id"];
                            break;
                        }
                    }

                    if (!rootUnit_id.HasValue)
                    {
                        throw new Exception($"OU node for the selected codekey {selectedRootCodekey} not found!");
                    }

                    // check if data is valid
                    if (!IsValid)
                    {
                        // IsValid has just refilled ErrorList, which GetErrorListMessages can
                        // render after this failure.
                        throw new Exception("The given structure is not valid regarding the given Structure and MetaData.");
                    }

                    var dependencyValidationList = new List<OrganisationUnitValidationModel>();

                    // check if new/existing datas should be overwritten
                    if (existingUnits != null)
                    {
                        // Pass 1: an imported unit that already exists under the root gets its
                        // database id, matched by code key, so pass 2 updates it. Id is not part
                        // of the XML, so unmatched units keep Guid.Empty and are inserted.
                        log.InfoFormat("Updating MetaData CodeKey with existing database ID.");

                        foreach (DataRow row in existingUnits.Rows)
                        {
                            if (selectedRootCodekey.Equals(row["codeKey"].ToString()))
                            {
                                continue;
                            }

                            var dbCodeKey = row["codeKey"].ToString();
                            // SingleOrDefault throws on a duplicate code key in Metadata, which
                            // aborts the import.
                            var metaDataItemToUpdate = Metadata.SingleOrDefault(x => x.CodeKey.Equals(dbCodeKey));
                            if (metaDataItemToUpdate != null)
                            {
                                metaDataItemToUpdate.Id = new Guid(row["id"].ToString());
                                log.InfoFormat("MetaData CodeKey '{0}' update with database ID '{1}'",
                                    dbCodeKey,
                                    row["id"].ToString());

                                // check if Address has already an Id and create a new one
                                if (metaDataItemToUpdate.Address != null)
                                {
                                    // An existing unit with no stored address gets the imported
                                    // address saved now. Otherwise the imported address takes the
                                    // stored address id, so the later unit save updates that
                                    // address in place.
                                    if (row.IsNull("address_id"))
                                    {
                                        metaDataItemToUpdate.Address.SaveDataToDatabase(user);
                                    }
                                    else
                                    {
                                        metaDataItemToUpdate.Address.Id = new Guid(row["address_id"].ToString());
                                    }
                                    log.InfoFormat("MetaData Address ID for CodeKey '{0}' update with database ID '{1}'",
                                      dbCodeKey,
                                      metaDataItemToUpdate.Address.Id);
                                }
                            }
                            else
                            {
                                log.InfoFormat("MetaData CodeKey '{0}' wasn't found in the given Import file. Maybe marked as deleted or removed from the structure.", dbCodeKey);
                            }
                        }
                    }

                    // then update the metadata
                    foreach (OrganisationUnit itemMetaData in this.Metadata)
                    {
                        // Pass 2 saves every imported unit except the entry for the selected root.
                        if (selectedRootCodekey.Equals(itemMetaData.CodeKey))
                        {
                            continue;
                        }

                        bool processInsert = true;
                        string notApplied = string.Empty;
                        // Each unit joins the transaction, and its address picks it up during the
                        // save.
                        itemMetaData.Transaction = transaction;
                        itemMetaData.Connection = connection;
                        // The parent is reset to the root for every unit, including those whose
                        // Structure entry names another parent.
                        itemMetaData.ParentNode = rootUnit_id.Value;
                        if (itemMetaData.Id.Equals(Guid.Empty))
                        {
                            // inserts
                            if (_allowedInserts == 0)
                            {
                                // A limit of 0 skips the save and logs it instead of failing.
                                notApplied = "inserted";
                                processInsert = false;
                            }
                            else
                            {
                                // The limit is checked before counting. With limit 1, the first
                                // insert sees 0 and the second sees 1, both allowed; the third
                                // sees 2 > 1 and aborts the import.
                                if (_allowedInserts != -1 && _inserts > _allowedInserts)
                                    throw new Exception($"There are too many inserts detected '{_inserts}' for this import operation which allows max inserts '{_allowedInserts}'");
                                _inserts++;
                            }
                        }
                        else
                        {
                            // updates
                            if (_allowedUpdates == 0)
                            {
                                // Same rule for updates: 0 skips and logs, a positive limit is
                                // checked before counting.
                                notApplied = "updated";
                                processInsert = false;
                            }
                            else
                            {
                                if (_allowedUpdates != -1 && _updates > _allowedUpdates)
                                    throw new Exception($"There are too many updates detected '{_updates}' for this import operation which allows max updates '{_allowedUpdates}'");
                                _updates++;
                            }
                        }


                        if (processInsert)
                        {
                            // all units are added to the rood unit by default, Structure will update the users unit relations
                            if (!itemMetaData.SaveDataToDatabase(user))
                            {
                                // A false save aborts and rolls back the import; a duplicate code
                                // key thrown by SaveDataToDatabase has the same effect.
                                throw new Exception($"Error saving OrganisationUnit properties to database");
                            }

                            log.InfoFormat("MetaData updated for CodeKey '{0}'. Moved node as subnode of the root node (default).",
                                itemMetaData.CodeKey.ToString());
                        }
                        else
                        {
                            log.InfoFormat("MetaData not {1} for CodeKey '{0}' since configuration is not allowing this action.",
                                itemMetaData.CodeKey.ToString(), notApplied);
                        }
                    }

                    // remove unused nodes
                    if (existingUnits != null)
                    {
                        // Pass 3 deletes existing units that are no longer present in the import.
                        log.InfoFormat($"Checking Units to be removed since not available in the structure.");
                        // Deletions run unless the limit is 0; -1 allows any number.
                        if (_allowedDeletions != 0)
                        {
                            foreach (DataRow row in existingUnits.Rows)
                            {
                                if (selectedRootCodekey.Equals(row["codeKey"].ToString()))
                                {
                                    continue;
                                }

                                bool unitRemoved = false;
                                var unit_id = new Guid(row["id"].ToString());
                                var codeKey = row["codeKey"].ToString();

                                // Same removal rule as the dry run: missing from Metadata or from
                                // Structure.
                                if (Metadata.SingleOrDefault(x => x.CodeKey.Equals(codeKey)) == null)
                                {
                                    log.InfoFormat($"Existing Unit from database with CodeKey '{codeKey}' and id '{unit_id}' will be marked as deleted, since not available in the given MetaData.");
                                    unitRemoved = true;
                                }
                                if (Structure.SingleOrDefault(x => x.Node.Equals(codeKey)) == null && !unitRemoved)
                                {
                                    log.InfoFormat($"Existing Unit from database with CodeKey '{codeKey}' and id '{unit_id}' will be marked as deleted, since not available in the given Structure.");
                                    unitRemoved = true;
                                }

                                if (unitRemoved)
                                {
                                    OrganisationUnit unit = new OrganisationUnit(user.MandantId, unit_id);
                                    unit.Transaction = transaction;
                                    unit.Connection = connection;
                                    // Loaded inside the transaction, so it sees units saved in
                                    // pass 2.
                                    unit.LoadDataFromDatabase(user, false);

                                    // Only normal units with a saved address are deleted; others
                                    // are left as they are.
                                    if (unit.Type == OrgUnitNodeType.normal)
                                    {
                                        if (!unit.Address.Id.Equals(Guid.Empty))
                                        {
                                            // Checked before counting, as for inserts.
                                            if (_allowedDeletions != -1 && _deletions > _allowedDeletions)
                                                throw new Exception($"There are too many deletions detected '{_deletions}' for this import operation which allows max deletions '{_allowedDeletions}'");

                                            // The import variant of delete returns dependency
                                            // rows; they are collected for the CSV written after
                                            // the commit.
                                            var removeUnitResult = unit.DeleteOrganisationUnitOnImport(user);
                                            if (!removeUnitResult.Success)
                                            {
                                                throw new Exception($"Error deleting OrganisationUnit from Structure due of removal during import");
                                            }
                                            dependencyValidationList = dependencyValidationList.Concat(removeUnitResult.Value).ToList();
                                            // Counted only after a successful delete.
                                            _deletions++;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            log.InfoFormat($"Due of Setting '{_allowedDeletions}' no Units will be marked as deleted.");
                        }
                    }

                    // build up the tree structure, only by setting the node with the parent
                    log.InfoFormat($"Updating Structure for the given Units.");
                    // Pass 4: for each Structure entry with a parent, set the child's parent id
                    // and save the child again.
                    foreach (OrganisationStructure structureItem in this.Structure)
                    {
                        if (selectedRootCodekey.Equals(structureItem.Node))
                        {
                            continue;
                        }

                        // nodes with a parentlink
                        if (!string.IsNullOrEmpty(structureItem.ParentNode))
                        {
                            OrganisationUnit childNode = null;
                            OrganisationUnit parentNode = null;

                            // IsValid has checked that every Structure node has metadata, so the
                            // child is found.
                            childNode = this.Metadata.SingleOrDefault(x => x.CodeKey.Equals(structureItem.Node));

                            // Units still without an id here are those skipped while inserts were
                            // disabled; they get no parent link.
                            if (!childNode.Id.Equals(Guid.Empty))
                            {
                                parentNode = this.Metadata.SingleOrDefault(x => x.CodeKey.Equals(structureItem.ParentNode));

                                if (parentNode != null)
                                {
                                    childNode.Transaction = transaction;
                                    childNode.Connection = connection;

                                    // A parent that is the selected root uses the root's database
                                    // id, because pass 1 skipped the root's row and its Metadata
                                    // entry may hold no id.
                                    if (parentNode.CodeKey.Equals(selectedRootCodekey))
                                    {
                                        childNode.ParentNode = rootUnit_id.Value;
                                    }
                                    else
                                    {
                                        childNode.ParentNode = parentNode.Id;
                                    }

                                    // The second save also repeats the code-key check and logs an
                                    // "updated" action for the unit.
                                    if (!childNode.SaveDataToDatabase(user))
                                    {
                                        throw new Exception($"Error saving OrganisationUnit structure hierarchie to database");
                                    }

                                    log.InfoFormat($"Unit with CodeKey '{childNode.CodeKey}' was assigned as sub unit to the parent CodeKey '{parentNode.CodeKey}'.");

                                    // update moved nodes (compare before parent node vs new parent node)
                                    if (existingUnits != null)
                                    {
                                        // The old parent comes from the before-picture. A unit new
                                        // in this import has no row, so the lookups give
                                        // Guid.Empty and no code key, and it is not treated as
                                        // moved. Field<Guid> requires id and parent_id to be
                                        // non-null.
                                        Guid oldParentId = existingUnits.Rows.Cast<DataRow>().Where(r => r.Field<Guid>("id") == childNode.Id).Select(r => r.Field<Guid>("parent_id")).SingleOrDefault();
                                        string oldParentCodeKey = existingUnits.Rows.Cast<DataRow>().Where(r => r.Field<Guid>("id") == oldParentId).Select(r => r.Field<string>("codeKey")).SingleOrDefault();

                                        // A move is recorded only when the old parent's code key
                                        // differs from the new one. Example: old parent A and new
                                        // parent B is recorded; the same key on both sides is not.
                                        if (!string.IsNullOrEmpty(oldParentCodeKey) && oldParentCodeKey != parentNode.CodeKey)
                                        {
                                            // db node parent and import node parent are different => node moved
                                            movedNodes.Add(new ModifiedNodes() { NodeId = childNode.Id, OldParentId = oldParentId });
                                        }
                                    }
                                }
                                else
                                {
                                    throw new Exception($"Error retrieving the parents node information for building up the structure");
                                }
                            }
                        }
                    }

                    // commit the transaction if all have worked well
                    transaction.Commit();
                    log.InfoFormat($"Transaction committed successfully. Structure and MetaData are updated completly.");

                    // The dependency CSV and the completion entry are written only after a
                    // successful commit.
                    watch.EndTick();
                    LoggingOUDeletionsOnImport(dependencyValidationList.ToList(), user, actionLogId, watch);

                    result = true;
                }
                catch (Exception ex)
                {
                    // On any failure, a failure entry referencing the start entry is logged and
                    // then the transaction is rolled back. The counters keep the values reached
                    // before the failure.
                    watch.EndTick();
                    user.LogAction(EnumAction.ActImportOrganisationUnit,
                        $"Importing organisation units failed referening process '{actionLogId}'",
                        watch.TimeTaken,
                        actionLogId);
                    log.ErrorFormat("Erro occured while updating the structure for the organisation units. {0}", ex);
                    transaction.Rollback();
                    result = false;
                }
                finally
                {
                    if (transaction != null)
                    {
                        // Disposed on both paths; result already records success or failure.
                        transaction.Dispose();
                    }
                    transaction = null;
                }


                // continue only after SQL part is completed
                try
                {
                    // advance all the trainings for all users from the parent nodes (in case of users moved to another org unit)
                    foreach (ModifiedNodes node in movedNodes)
                    {
                        // For each moved unit, the waiting list is advanced for every training
                        // returned for the unit and its old parent. This runs outside the
                        // transaction, so a failure here cannot undo the import.
                        foreach (Guid trainingId in BOTraining.GetAllTrainingsIntheFurutreWithSeatsInOU(node.NodeId, node.OldParentId))
                        {
                            WaitingListAdvancementBooking.ExecuteForNewSeats(trainingId, $"Org. Unit structure modified: New parent assigned for OU with id '{node.NodeId}'",
                                user.MandantId, node.NodeId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors here are only logged and do not change the returned result.
                    log.ErrorFormat("Error occured while trying to advance waiting list booking after structure modification. {0}", ex);
                }

                return result;
            }

            /// <summary>
            /// Without dependencies, only the completion entry is written. Otherwise the same
            /// "#"-separated CSV as in LoggingOUDeletion is attached to the completion entry, built
            /// from typed models instead of data rows.
            /// </summary>
            private void LoggingOUDeletionsOnImport(List<OrganisationUnitValidationModel> dependencyValidationList, AppUser currentUser, Guid actionLogId, StopWatch executionTime)
            {
                if (!dependencyValidationList.Any())
                {
                    currentUser.LogAction(EnumAction.ActImportOrganisationUnit, $"Importing organisation units completed referening process '{actionLogId}'",
                         executionTime.TimeTaken,
                         actionLogId);
                    return;
                }

                StringBuilder dependencyBuilder = new StringBuilder();
                dependencyBuilder.AppendLine("sep=#");
                dependencyBuilder.AppendLine($"UserMessage# Dependency# ItemType# ItemTitle# OUCodeKey");

                dependencyValidationList.ForEach(OUDependency =>
                {
                    var status = ValidationMessageFactory.GetOnDeleteOUValidationMessage(OUDependency.OrganisationUnitDependency, OUDependency.DependentItemType,
                       OUDependency.DependentItemTitle, OUDependency.OrganisationUnitTitleCodekey, currentUser);
                    var line = $"{status}# {OUDependency.OrganisationUnitDependency.ToString()}# {(OUDependency.DependentItemType != null ? OUDependency.DependentItemType.Value.ToString() : string.Empty)}# {OUDependency.DependentItemTitle}# {OUDependency.OrganisationUnitTitleCodekey}";

                    dependencyBuilder.AppendLine(line);
                });

                using (var ms = new MemoryStream())
                {
                    try
                    {
                        // Encoded with Encoding.Default; a failure is only logged and the entry is
                        // still written.
                        ms.Write(Encoding.Default.GetBytes(dependencyBuilder.ToString()), 0, Encoding.Default.GetBytes(dependencyBuilder.ToString()).Length);
                    }
                    catch (Exception ex)
                    {
                        BOOrganisationUnits.Log.Error("Error occured during the writting into the memoryStream inside the LoggingOUDeletion function", ex);
                    }
                    // Unlike LoggingOUDeletion, no target id is passed.
                    AppUser.LogActionAttachCsvFile(currentUser.MandantId, currentUser.UserId, EnumAction.ActImportOrganisationUnit, "Result_OUDeletion_", $"Importing organisation units completed referening process '{actionLogId}'",
                        executionTime.TimeTaken, attachementMemoryStream: ms);
                }
            }

            /// <summary>
            /// Load
            /// </summary>
            /// <param name="inputFile">Exisiting XML file</param>
            /// <returns>ExportImport</returns>
            public static ExportImport Load(string inputFile)
            {
                // Checks that the file exists and has the .xml extension, ignoring case through
                // ToLower, before opening it. Both failures throw rather than return an empty
                // object.
                ExportImport export = new ExportImport();
                if (!File.Exists(inputFile))
                {
                    throw new Exception($"Given file '{inputFile}' does not exist. Please recheck the path and the filename");
                }

                if (!Path.GetExtension(inputFile).ToLower().Equals(".xml"))
                {
                    throw new Exception($"Given file '{inputFile}' is not a XML file for importing Organisation Structures. Please check your file and ensure only XML files are used.");
                }

                using (Stream stream = File.OpenRead(inputFile))
                {
                    // The stream overload does the deserialising; the file stream closes when the
                    // using block ends.
                    export = ExportImport.Load(stream);
                }
                return export;
            }

            /// <summary>
            /// Load
            /// </summary>
            /// <param name="inputStream">Input stream</param>
            /// <returns>ExportImport</returns>
            public static ExportImport Load(System.IO.Stream inputStream)
            {
                // A null stream gives a new, empty instance. Otherwise the stream is rewound to 0,
                // so it must be seekable, and deserialised; malformed XML makes XmlSerializer
                // throw InvalidOperationException.
                ExportImport export = new ExportImport();

                if (inputStream != null)
                {
                    inputStream.Position = 0;
                    XmlSerializer serializer = new XmlSerializer(typeof(ExportImport));
                    export = (ExportImport)serializer.Deserialize(inputStream);
                }
                return export;
            }

            /// <summary>
            /// IsValid
            /// </summary>
            public bool IsValid
            {
                //check if the structure and metadata match each other
                get
                {
                    // Every read clears and refills ErrorList, so it must be read before
                    // GetErrorListMessages to get current messages.
                    ErrorList.Clear();
                    if (Structure != null && Metadata != null)
                    {
                        //test if the number of items are equal
                        if (Structure.Count != Metadata.Count)
                        {
                            // A count mismatch is recorded but checking continues, so several
                            // errors can be reported together. Example: 3 Structure items and 2
                            // Metadata items give this error plus one for each node without
                            // metadata.
                            log.Warn("Number of OU Structure items is not identical to the number of MetaData");
                            ErrorList.Add(new OUErrorMessage("AdminMenu.OrganisationUnits.Import.StructureUnequalMetadata", new object[0]));
                        }

                        // check if structure item has MetaData
                        foreach (var structureItem in Structure)
                        {
                            // Every Structure node and every named parent must exist in Metadata;
                            // empty values are skipped. SingleOrDefault throws if Metadata holds a
                            // code key twice.
                            if (!string.IsNullOrEmpty(structureItem.Node))
                            {
                                if (Metadata.SingleOrDefault(x => x.CodeKey.Equals(structureItem.Node)) == null)
                                {
                                    log.WarnFormat("Missing MetaData for the CodeKey '{0}'", structureItem.Node);
                                    ErrorList.Add(new OUErrorMessage("AdminMenu.OrganisationUnits.Import.StructureWithoutMetadata", new[] { structureItem.Node }));
                                }
                            }
                            if (!string.IsNullOrEmpty(structureItem.ParentNode))
                            {
                                if (Metadata.SingleOrDefault(x => x.CodeKey.Equals(structureItem.ParentNode)) == null)
                                {
                                    log.WarnFormat("Missing MetaData for the parent node with the CodeKey '{0}'", structureItem.ParentNode);
                                    ErrorList.Add(new OUErrorMessage("AdminMenu.OrganisationUnits.Import.StructureWithoutParentMetadata", new[] { structureItem.Node, structureItem.ParentNode }));
                                }
                            }
                        }

                        foreach (var unit in Metadata)
                        {
                            // Reverse check: every Metadata unit needs a Structure node.
                            // x.Node.Equals throws if a Structure item has a null Node.
                            if (Structure.SingleOrDefault(x => x.Node.Equals(unit.CodeKey)) == null)
                            {
                                log.WarnFormat("Given Node with the CodeKey '{0}' is not in the structure available", unit.CodeKey);
                                ErrorList.Add(new OUErrorMessage("AdminMenu.OrganisationUnits.Import.MetadataWithoutStructure", new[] { unit.CodeKey }));
                            }
                        }
                    }
                    else
                    {
                        // When either list is null, this is the only error recorded.
                        log.Warn("Structure items or MetaData items does not have values");
                        ErrorList.Add(new OUErrorMessage("AdminMenu.OrganisationUnits.Import.StructureOrMetadataNull", new object[0]));
                    }
                    // Valid means that no errors were collected.
                    return ErrorList.Count == 0;
                }
            }

            /// <summary>
            /// A unit whose parent changed during the import, with its former parent id; used after
            /// the commit to advance waiting lists.
            /// </summary>
            private class ModifiedNodes
            {
                public Guid NodeId { get; set; }

                public Guid OldParentId { get; set; }
            }
        }

        /// <summary>
        /// Comparer for displayed values. Unlike OrganisationUnit.Equals, it compares strings
        /// through ValueEquality, includes user counts, child nodes, HasChildren and ReportLevel,
        /// and compares addresses with AddressViewComparer, which also checks the address id.
        /// </summary>
        private sealed class OrgUnitEqualityComparer : IEqualityComparer<OrganisationUnit>
        {
            public bool Equals(OrganisationUnit x, OrganisationUnit y)
            {
                // The same instance, or two nulls, is equal; exactly one null is not.
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null))
                {
                    return false;
                }
                if (ReferenceEquals(y, null))
                {
                    return false;
                }
                // The exact runtime types must match.
                if (x.GetType() != y.GetType())
                {
                    return false;
                }

                // AllChildNodes queries the database for each unit on every call.
                return AddressViewComparer.Equals(x.Address, y.Address)
                       && x.AllAssignedUsers == y.AllAssignedUsers
                       && ValueEquality.AreListsEqual(x.AllChildNodes, y.AllChildNodes, false)
                       && ValueEquality.AreStringsEqual(x.CodeKey, y.CodeKey)
                       && ValueEquality.AreStringsEqual(x.CostCentre, y.CostCentre)
                       && ValueEquality.AreStringsEqual(x.Description, y.Description)
                       && x.DirectAssignedUsers == y.DirectAssignedUsers
                       && ValueEquality.AreStringsEqual(x.Email, y.Email)
                       && ValueEquality.AreStringsEqual(x.ReportLevel, y.ReportLevel)
                       && ValueEquality.AreStringsEqual(x.SenderEmail, y.SenderEmail)
                       && ValueEquality.AreStringsEqual(x.SenderFriendlyName, y.SenderFriendlyName)
                       && ValueEquality.AreStringsEqual(x.GroupMailbox, y.GroupMailbox)
                       && ValueEquality.AreStringsEqual(x.MailSignature, y.MailSignature)
                       && x.HasChildren == y.HasChildren
                       && x.Id == y.Id
                       && x.ParentNode == y.ParentNode
                       && ValueEquality.AreStringsEqual(x.Title, y.Title)
                       && x.Type == y.Type;
            }

            /// <summary>
            /// A null Address contributes 0. Address.GetHashCode leaves out the address id, which
            /// the view equality checks, so equal units still hash alike.
            /// </summary>
            public int GetHashCode(OrganisationUnit obj)
            {
                return HashUtilities.CombineHashCodes(
                    obj.Address != null ? obj.Address.GetHashCode() : 0,
                    obj.AllAssignedUsers,
                    HashUtilities.HashEnumerableValues(obj.AllChildNodes),
                    HashUtilities.HashString(obj.CodeKey),
                    HashUtilities.HashString(obj.CostCentre),
                    HashUtilities.HashString(obj.Description),
                    obj.DirectAssignedUsers,
                    HashUtilities.HashString(obj.Email),
                    HashUtilities.HashString(obj.ReportLevel),
                    HashUtilities.HashString(obj.SenderEmail),
                    HashUtilities.HashString(obj.SenderFriendlyName),
                    HashUtilities.HashString(obj.GroupMailbox),
                    HashUtilities.HashString(obj.MailSignature),
                    obj.HasChildren.GetHashCode(),
                    obj.Id.GetHashCode(),
                    0,
                    obj.ParentNode.GetHashCode(),
                    HashUtilities.HashString(obj.Title),
                    (int)obj.Type
                );
            }
        }

        /// <summary>
        /// Compares Id, every text field and both coordinates. The hash leaves out the coordinates,
        /// so equal addresses still get equal hashes.
        /// </summary>
        private sealed class AddressEqualityComparer : IEqualityComparer<Address>
        {
            public bool Equals(Address x, Address y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null))
                {
                    return false;
                }
                if (ReferenceEquals(y, null))
                {
                    return false;
                }
                if (x.GetType() != y.GetType())
                {
                    return false;
                }

                return x.Id.Equals(y.Id)
                       && ValueEquality.AreStringsEqual(x.Title, y.Title)
                       && ValueEquality.AreStringsEqual(x.Country, y.Country)
                       && ValueEquality.AreStringsEqual(x.ZipCode, y.ZipCode)
                       && ValueEquality.AreStringsEqual(x.Town, y.Town)
                       && ValueEquality.AreStringsEqual(x.StreetName, y.StreetName)
                       && ValueEquality.AreStringsEqual(x.StreetNumber, y.StreetNumber)
                       && ValueEquality.AreNullableDoublesEqual(x.Latitude, y.Latitude)
                       && ValueEquality.AreNullableDoublesEqual(x.Longitude, y.Longitude);
            }

            public int GetHashCode(Address obj)
            {
                return HashUtilities.CombineHashCodes(
                    obj.Id.GetHashCode(),
                    HashUtilities.HashString(obj.Title),
                    HashUtilities.HashString(obj.Country),
                    HashUtilities.HashString(obj.ZipCode),
                    HashUtilities.HashString(obj.Town),
                    HashUtilities.HashString(obj.StreetName),
                    HashUtilities.HashString(obj.StreetNumber)
                );
            }
        }
        /// <summary>
        /// Shared logger of the outer class, also used by nested types through
        /// BOOrganisationUnits.Log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(BOOrganisationUnits));
        /// <summary>
        /// Single instances returned by the OrgUnitViewComparer and AddressViewComparer properties.
        /// </summary>
        private static readonly IEqualityComparer<OrganisationUnit> OrgUnitComparerInstance = new OrgUnitEqualityComparer();
        private static readonly IEqualityComparer<Address> AddressComparerInstance = new AddressEqualityComparer();

        /// <summary>
        /// A resource key plus format arguments, rendered later by GetErrorListMessages.
        /// </summary>
        public class OUErrorMessage
        {
            public readonly string ErrorKey;
            public readonly object[] Placeholders;

            public OUErrorMessage(string errorKey, object[] errorPlaceholders)
            {
                ErrorKey = errorKey;
                Placeholders = errorPlaceholders;
            }
        }

        public static IEqualityComparer<OrganisationUnit> OrgUnitViewComparer => OrgUnitComparerInstance;

        public static IEqualityComparer<Address> AddressViewComparer => AddressComparerInstance;

        /// <summary>
        /// Loads tree rows for the given ids and replaces the title of the unassigned placeholder
        /// node through resourceLookup, as Select does with the user's resources.
        /// </summary>
        public static DataTable OuTreeDataSourceForIds(List<Guid> ouIds, Func<string, string> resourceLookup)
        {
            var parms = new List<SqlParameter>() { DbUtil.Param("OuIds", ouIds) };
            using (var db = new DbAccess())
            {
                var ds = db.GetDataSetRows("sp_GetPopulatedOUs", parms);
                if(ds != null && ds.Tables.Count > 0)
                {
                    //set resources for node type unassigned
                    foreach (var row in ds.Tables[0].AsEnumerable().Where(row => row.Field<int>("nodeType") == (int)OrgUnitNodeType.unassigned).ToList())
                    {
                        // ToList materialises the matching rows before their titles are written;
                        // Field<int> requires nodeType to be a non-null int column.
                        row["title"] = resourceLookup("AdminTool.OrganisationUnits.DefaultNode.NotAssigned");
                    }

                    return ds.Tables[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Rendering modes for a unit tree: the listed modes take the values 0 to 7, and None is
        /// fixed at 100.
        /// </summary>
        public enum OrganisationUnitRenderingMode
        {
            UserManagement,
            TrainingActions,
            TrainingOrganizer,
            StatsEvaluation,
            ExternalItems,
            UserPropertyManagement,
            ItemBookingApprovals,
            TrainingTitlessReservation,
            None = 100
        }

        /// <summary>
        /// Training-actions variant: sends the ids with mandator, multi-mandator mode, user and
        /// training, and applies the same unassigned-title substitution.
        /// </summary>
        public static DataTable OuTreeDataSourceForIdsInTrainingActions(List<Guid> ouIds, 
            Func<string, string> resourceLookup, AppUser user, Guid trainingId)
        {
            var parms = new List<SqlParameter>
            {
                DbUtil.Param("OuIds", ouIds),
                new SqlParameter("@mandator_id", user.MandantId),
                new SqlParameter("@multiMandatorMode", user.Mandator.TrainingsMultiMandator),
                new SqlParameter("@user_id", user.UserId),
                new SqlParameter("@training_id", trainingId)
            };

            using (var db = new DbAccess())
            {
                var ds = db.GetDataSetRows("sp_GetPopulatedOUsForTrainingActions", parms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    //set resources for node type unassigned
                    foreach (var row in ds.Tables[0].AsEnumerable().Where(row => row.Field<int>("nodeType") == (int)OrgUnitNodeType.unassigned).ToList())
                    {
                        row["title"] = resourceLookup("AdminTool.OrganisationUnits.DefaultNode.NotAssigned");
                    }

                    return ds.Tables[0];
                }
            }

            // Reached only when the procedure returned no data set or no table.
            return null;
        }
    }
}
