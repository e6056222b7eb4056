/*
 * Provides the account-level user operations: blocking, deleting, bulk import, password and status
 * checks, sort-key mapping and a few lookups. Each database method builds a list of named
 * SqlParameters, opens its own DbAccess, calls one stored procedure and closes the connection in a
 * finally block or a using block. The many Import overloads all funnel into the widest one, which
 * turns null or out-of-range inputs into typed parameters with no value. Both Delete overloads
 * share DeleteUser and then run the waiting-list step for the deleted user. Some methods catch and
 * log errors via log and return a fallback value, while others let exceptions reach the caller.
 */
using log4net;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using WELRODOR.Utils;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.WaitingListAdvancement;


namespace Veldabex.BizObjects
{
    public partial class BOUser : IApiUserData
    {
        #region Public Methods

        /// <summary>
        /// Returns true only when sp_BlockUser yields a non-null scalar. An empty mandator Guid or
        /// a null logon returns false before any database work, and a thrown exception is logged
        /// and also gives false.
        /// </summary>
        public static bool BlockUser(Guid mandator_id, string logon)
        {
            if (mandator_id.Equals(Guid.Empty) || logon == null)
                return false;

            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@mandator_id", mandator_id));
            sqlParams.Add(new SqlParameter("@logon", logon));

            DbAccess dataAccess = new DbAccess();

            try
            {
                var result = dataAccess.ExecuteScalar("sp_BlockUser", sqlParams);
                // A null scalar counts as failure; any non-null value is success, whatever it
                // holds.
                if (result != null)
                    return true;

                // BOMandator.MandantName adds the readable mandator name so the log line
                // identifies the account without the Guid.
                log.Info(string.Format("user '{0}/{1}' failed to block", BOMandator.MandantName(mandator_id), logon));
                return false;
            }
            catch (Exception exception)
            {
                log.Error("executing 'sp_BlockUser' failed", exception);
                return false;
            }
            finally
            {
                // Runs on every path, including the early returns inside try and the catch branch.
                dataAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Unlike BlockUser there is no catch here, so exceptions from sp_DeleteUserPhysical reach
        /// the caller after the connection is closed. The result is whatever GetDataSetRows
        /// returns; the filled DataSet is discarded.
        /// </summary>
        public static int DeleteUserPhysical(int userId, int? currentUserId)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@intUser", userId));
            // A null current user still sends @current_user_id, as a typed Int parameter with no
            // value, so the parameter list has the same shape either way.
            if (currentUserId != null)
                sqlParams.Add(new SqlParameter("@current_user_id", currentUserId));
            else
                sqlParams.Add(new SqlParameter("@current_user_id", SqlDbType.Int));

            DbAccess dataAccess = new DbAccess();

            try
            {
                int returnValue = 0;
                DataSet ds;
                returnValue = dataAccess.GetDataSetRows(out ds, "sp_DeleteUserPhysical", sqlParams);
                return returnValue;
            }
            finally
            {
                dataAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Deletion and the waiting-list step run in sequence: a non-zero code from DeleteUser
        /// stops here with a failed Result, and only a zero code goes on to
        /// WaitingListAdvancementBooking for the current user's mandant.
        /// </summary>
        public Result Delete(int userId, int currentUserId)
        {
            // Passing null for the feature flag makes DeleteUser send
            // @trainerTeamsLinkFeatureEnabled as a typed parameter with no value.
            int returnValue = BOUser.DeleteUser(userId, currentUserId, null);
            if (returnValue != 0)
                return Result.Fail("Non-zero return value {0} when deleting.", returnValue);

            // The acting user is loaded only to get MandantId for the waiting-list call; the
            // deleted user's own record is not read here.
            var currentUser = AppUser.Get(currentUserId, false);

            return WaitingListAdvancementBooking.ExecuteForDeletedUser(userId, currentUser.MandantId);
        }

        /// <summary>
        /// Shared by both public Delete overloads. It returns the integer from Execute on
        /// sp_DeleteUser, and the -1 start value is replaced whenever Execute returns normally.
        /// Exceptions propagate after the finally block closes the connection.
        /// </summary>
        private static int DeleteUser(int userId, int? currentUserId, bool? trainerTeamsLinkFeatureEnabled = null)
        {
            int returnValue = -1;

            List<SqlParameter> sqlParams = new List<SqlParameter>
            {
                new SqlParameter("@user_id", userId)
            };
            if (currentUserId != null)
                sqlParams.Add(new SqlParameter("@current_user_id", currentUserId));
            else
                sqlParams.Add(new SqlParameter("@current_user_id", SqlDbType.Int));

            // A true flag is sent as 1 and false as 0; null gives a BigInt-typed parameter with no
            // value.
            if (trainerTeamsLinkFeatureEnabled != null)
                sqlParams.Add(new SqlParameter("@trainerTeamsLinkFeatureEnabled", trainerTeamsLinkFeatureEnabled.Value ? 1 : 0));
            else
                sqlParams.Add(new SqlParameter("@trainerTeamsLinkFeatureEnabled", SqlDbType.BigInt));

            DbAccess dataAccess = new DbAccess();
            try
            {
                returnValue = dataAccess.Execute("sp_DeleteUser", sqlParams);
            }
            finally
            {
                dataAccess.CloseConnection();
            }
            return returnValue;
        }

        /// <summary>
        /// Same flow as the two-argument Delete, but the caller's trainer Teams-link flag is
        /// forwarded to sp_DeleteUser instead of being left without a value.
        /// </summary>
        public Result Delete(int userId, int currentUserId, bool trainerTeamsLinkEnabled)
        {
            int returnValue = BOUser.DeleteUser(userId, currentUserId, trainerTeamsLinkEnabled);
            if (returnValue != 0)
                return Result.Fail("Non-zero return value {0} when deleting.", returnValue);

            var currentUser = AppUser.Get(currentUserId, false);

            return WaitingListAdvancementBooking.ExecuteForDeletedUser(userId, currentUser.MandantId);
        }

        /// <summary>
        /// Fills rResultTable with the first table from sp_GetAllUserDataForExport and returns
        /// GetDataSetRows' integer. rResultTable stays null when no DataSet or no table comes back.
        /// </summary>
        public static int GetAllForExport(out DataTable rResultTable)
        {
            int returnValue = -99;
            rResultTable = null;

            // Bestimmen der Daten...
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            
            // The parameter list above stays empty; the procedure is called without arguments.
            DbAccess dataAccess = new DbAccess();
            DataSet ds;
            try
            {
                returnValue = dataAccess.GetDataSetRows(out ds, "sp_GetAllUserDataForExport", sqlParams);
            }
            finally
            {
                dataAccess.CloseConnection();
            }

            // This check runs after the connection is closed; the DataSet has already been filled
            // by then.
            if ((ds != null) && (ds.Tables.Count > 0))
            {
                rResultTable = ds.Tables[0];
            }
            return returnValue;
        }

        /// <summary>
        /// Narrowest import: no creator, no target id, no pre-encrypted password, area, birthday or
        /// employee id, gender Gender.none and status unknown. The Guid widens to Guid? for the
        /// overload below.
        /// </summary>
        public static int Import(string sLogin, string sPassword, string sFirstName, string sLastName, string sTitle, string sDivision, string sPostalCode, string sOffice, string sLanguage, string sRole, string sCompanyAD, Guid mandator_id, bool isBlocked)
        {
            return Import(sLogin, sPassword, sFirstName, sLastName, sTitle, sDivision, sPostalCode, sOffice, sLanguage, sRole, sCompanyAD, mandator_id, null, null, isBlocked, null, null, null, (int)Gender.none, null, null, null, Veldabex.BizObjects.AppUser.UserStatus.unknown, null);
        }

        /// <summary>
        /// Adds gender, birthday and employee id to the narrow import; every other optional field
        /// is passed as null or unknown.
        /// </summary>
        public static int Import(string sLogin, string sPassword, string sFirstName, string sLastName, string sTitle, string sDivision, string sPostalCode, string sOffice, string sLanguage, string sRole, string sCompanyAD, Guid mandator_id, bool isBlocked, int gender, DateTime? birthday, string employeeId)
        {
            return Import(sLogin, sPassword, sFirstName, sLastName, sTitle, sDivision, sPostalCode, sOffice, sLanguage, sRole, sCompanyAD, mandator_id, null, null, isBlocked, null, null, birthday, gender, employeeId, null, null, Veldabex.BizObjects.AppUser.UserStatus.unknown, null);
        }

        public static int Import(string sLogin, string sPassword, string sFirstName, string sLastName, string sTitle, string sDivision, string sPostalCode, string sOffice, string sLanguage, string sRole, string sCompanyAD, Guid? mandator_id, int? createdByUserID, int? idForUser, bool isBlocked)
        {
            return Import(sLogin, sPassword, sFirstName, sLastName, sTitle, sDivision, sPostalCode, sOffice, sLanguage, sRole, sCompanyAD, mandator_id, createdByUserID, idForUser, isBlocked, null, null, null, (int)Gender.none, null, null, null, Veldabex.BizObjects.AppUser.UserStatus.unknown, null);
        }

        // for all cases where we handle the encryption and don't need out param
        public static int Import(string sLogin, string sPassword, string sFirstName, string sLastName, string sTitle, string sDivision, string sPostalCode, string sOffice, string sLanguage, string sRole, string sCompanyAD, Guid? mandator_id, int? currentUserId, int? idForUser, bool isBlocked, string encryptedPW, string area, DateTime? birthday, int gender, string employeeId = null, string registernumber = null, string region = null, Veldabex.BizObjects.AppUser.UserStatus userStatus = AppUser.UserStatus.unknown, DateTime? userStatusStart = null, string teamsLink = null, string instanceLink = null)
        {
            // The new id is read and discarded. teamsLink and instanceLink are moved ahead of
            // employeeId here because the full overload declares them as required parameters
            // before its optional ones.
            int? newUserId = default;
            return Import(sLogin, sPassword, out newUserId, sFirstName, sLastName, sTitle, sDivision, sPostalCode, sOffice, sLanguage, sRole, sCompanyAD, mandator_id, currentUserId, idForUser, isBlocked, encryptedPW, area, birthday, gender, teamsLink, instanceLink, employeeId, registernumber, region, userStatus, userStatusStart);
        }

        public static int Import(string sLogin, string sPassword, out int? newUserId, string sFirstName, string sLastName, string sTitle, string sDivision, string sPostalCode, string sOffice, string sLanguage, string sRole, string sCompanyAD, Guid? mandator_id, int? currentUserId, int? idForUser, bool isBlocked, string encryptedPW, string area, DateTime? birthday, int gender, string teamsLink, string instanceLink, string employeeId = null, string registernumber = null, string region = null, Veldabex.BizObjects.AppUser.UserStatus userStatus = AppUser.UserStatus.unknown, DateTime? userStatusStart = null, bool reset_importer_id = false, bool isQualifiedTrainer = false, string ssoId = null)
        {
            // Assigned first because C# requires an out parameter to be set before the method can
            // return or throw.
            newUserId = default;

            List<SqlParameter> sqlParams = new List<SqlParameter>();
            
            if (sLogin != null)
                sqlParams.Add(new SqlParameter("@vchLogon", sLogin));
            else
                sqlParams.Add(new SqlParameter("@vchLogon", SqlDbType.VarChar));
            
            SqlParameter paramPassword;
            // A plain password is hashed one way with Cryptor before storage; null gives a VarChar
            // parameter with no value.
            if (sPassword != null)
                paramPassword = new SqlParameter("@vchPassword", Cryptor.OneWayEncription(sPassword)); //Passwort wird nun verschlüsselt wenn erstellt/geändert
            else
                paramPassword = new SqlParameter("@vchPassword", SqlDbType.VarChar);
            // A non-empty encryptedPW replaces whatever the step above built. When both are given,
            // encryptedPW is stored and sPassword is ignored; an empty string does not count.
            if (!String.IsNullOrEmpty(encryptedPW))
                paramPassword = new SqlParameter("@vchPassword", encryptedPW);
            sqlParams.Add(paramPassword);

            if (sFirstName != null)
                sqlParams.Add(new SqlParameter("@vchFirstName", sFirstName));
            else
                sqlParams.Add(new SqlParameter("@vchFirstName", SqlDbType.VarChar));

            if (sLastName != null)
                sqlParams.Add(new SqlParameter("@vchLastName", sLastName));
            else
                sqlParams.Add(new SqlParameter("@vchLastName", SqlDbType.VarChar));

            if (sTitle != null)
                sqlParams.Add(new SqlParameter("@vchTitle", sTitle));
            else
                sqlParams.Add(new SqlParameter("@vchTitle", SqlDbType.VarChar));

            if (sDivision != null)
                sqlParams.Add(new SqlParameter("@vchDivision", sDivision));
            else
                sqlParams.Add(new SqlParameter("@vchDivision", SqlDbType.VarChar));

            if (sPostalCode != null)
                sqlParams.Add(new SqlParameter("@vchPostalCode", sPostalCode));
            else
                sqlParams.Add(new SqlParameter("@vchPostalCode", SqlDbType.VarChar));

            if (sOffice != null)
                sqlParams.Add(new SqlParameter("@vchOffice", sOffice));
            else
                sqlParams.Add(new SqlParameter("@vchOffice", SqlDbType.VarChar));

            if (sLanguage != null)
                sqlParams.Add(new SqlParameter("@vchLanguage", sLanguage));
            else
                sqlParams.Add(new SqlParameter("@vchLanguage", SqlDbType.VarChar));

            if (sRole != null)
                sqlParams.Add(new SqlParameter("@vchRole", sRole));
            else
                sqlParams.Add(new SqlParameter("@vchRole", SqlDbType.VarChar));

            if (sCompanyAD != null)
                sqlParams.Add(new SqlParameter("@vchCompanyAD", sCompanyAD));
            else
                sqlParams.Add(new SqlParameter("@vchCompanyAD", SqlDbType.VarChar));

            // Guid.Empty is treated like null here, so the mandant parameter then carries only its
            // UniqueIdentifier type.
            if (mandator_id != null && !mandator_id.Equals(Guid.Empty))
                sqlParams.Add(new SqlParameter("@uidMandantId", (Guid)mandator_id));
            else
                sqlParams.Add(new SqlParameter("@uidMandantId", SqlDbType.UniqueIdentifier));

            if (idForUser != null)
                sqlParams.Add(new SqlParameter("@idForUser", idForUser));
            else
                sqlParams.Add(new SqlParameter("@idForUser", SqlDbType.Int));

            sqlParams.Add(new SqlParameter("@isBlocked", isBlocked ? (byte)1 : (byte)0));

            if (area != null)
                sqlParams.Add(new SqlParameter("@nvchArea", area));
            else
                sqlParams.Add(new SqlParameter("@nvchArea", SqlDbType.NVarChar));

            if (currentUserId != null)
                sqlParams.Add(new SqlParameter("@current_user_id", currentUserId));
            else
                sqlParams.Add(new SqlParameter("@current_user_id", SqlDbType.Int));

            // Ticks of 0 is default(DateTime), so an uninitialised date is sent with no value
            // instead of as a real date.
            if (birthday.HasValue && birthday.Value.Ticks != 0)
                sqlParams.Add(new SqlParameter("@birthday", birthday.Value));
            else
                sqlParams.Add(new SqlParameter("@birthday", SqlDbType.DateTime));

            // Only 0 to 3 inclusive are forwarded. For example, gender 5 or -1 sends an Int
            // parameter with no value.
            if (gender >= 0 && gender <= 3)
                sqlParams.Add(new SqlParameter("@gender", gender));
            else
                sqlParams.Add(new SqlParameter("@gender", SqlDbType.Int));

            if (employeeId != null)
                sqlParams.Add(new SqlParameter("@employeeId", employeeId));
            else
                sqlParams.Add(new SqlParameter("@employeeId", SqlDbType.NVarChar));

            if (registernumber != null)
                sqlParams.Add(new SqlParameter("@registernumber", registernumber));
            else
                sqlParams.Add(new SqlParameter("@registernumber", SqlDbType.NVarChar));

            if (ssoId != null)
                sqlParams.Add(new SqlParameter("@ssoId", ssoId));
            else
                sqlParams.Add(new SqlParameter("@ssoId", SqlDbType.NVarChar));

            if (region != null)
                sqlParams.Add(new SqlParameter("@region", region));
            else
                sqlParams.Add(new SqlParameter("@region", SqlDbType.NVarChar));

            // Sent as the enum value itself, with no null mapping, because the parameter type is
            // not nullable.
            sqlParams.Add(new SqlParameter("@userStatus", userStatus));

            // Same zero-tick rule as birthday: default(DateTime) means no start date.
            if (userStatusStart.HasValue && userStatusStart.Value.Ticks != 0)
                sqlParams.Add(new SqlParameter("@userStatusStart", userStatusStart.Value));
            else
                sqlParams.Add(new SqlParameter("@userStatusStart", SqlDbType.DateTime));

            if (teamsLink != null)
                sqlParams.Add(new SqlParameter("@teamsLink", teamsLink));
            else
                sqlParams.Add(new SqlParameter("@teamsLink", SqlDbType.NVarChar));

            if (instanceLink != null)
                sqlParams.Add(new SqlParameter("@instanceLink", instanceLink));
            else
                sqlParams.Add(new SqlParameter("@instanceLink", SqlDbType.NVarChar));

            // Out param.
            SqlParameter paramNewUserId = new SqlParameter("@newUserId", SqlDbType.Int)
            {
                Direction = ParameterDirection.Output
            };
            // Added to the list so the procedure can write the new id; its Value is read back
            // after the call.
            sqlParams.Add(paramNewUserId);

            // This lookup checks only HasValue, unlike the @uidMandantId step, which also treats
            // Guid.Empty as absent.
            var mandator = mandator_id.HasValue ? BOMandator.GetMandator(mandator_id.Value) : null;
            // The cast to object lets the null-coalescing fall back to DBNull.Value when no
            // mandator was found or given.
            sqlParams.Add(new SqlParameter("@viewDoorpage", (object)mandator?.ViewDoorpage ?? DBNull.Value));
            // Added only when true; with false the parameter is left out of the call entirely.
            if (reset_importer_id)
            {
                sqlParams.Add(new SqlParameter("@reset_importer_id", reset_importer_id));
            }
            sqlParams.Add(new SqlParameter("@isQualifiedTrainer", isQualifiedTrainer ? 1 : 0));

            DataSet ds;
            int returnValue;
            using (DbAccess dataAccess = new DbAccess())
            {
                returnValue = dataAccess.GetDataSetRows(out ds, "sp_UserImport", sqlParams);
                // The output is read before DbAccess is disposed. The as cast yields null when the
                // procedure leaves the value as DBNull, so a missing id reaches the caller as
                // null.
                newUserId = paramNewUserId.Value as int?;
            }
            return returnValue;
        }

        
        /// <summary>
        /// Reads the stored hash for mandator and logon, then checks the given password against it
        /// with Cryptor.VerifyPassword. An empty mandator, null username or null password returns
        /// false with no query.
        /// </summary>
        static public bool DoesUserPasswordMatch(Guid mandator_id, string username, string password)
        {
            if (mandator_id.Equals(Guid.Empty) || username == null || password == null)
                return false;

            var sqlParams = new List<SqlParameter>(3);
            sqlParams.Add(new SqlParameter("@mandator_id", mandator_id));
            sqlParams.Add(new SqlParameter("@logon", username));

            DbAccess dataAccess = new DbAccess();
            try
            {
                object result = dataAccess.ExecuteScalar("sp_GetUserPasswordHash", sqlParams);
                // No hash means no such login for this mandator, which counts as a mismatch
                // without logging.
                if (result == null)
                    return false;
                
                if (Cryptor.VerifyPassword(result.ToString(), password, false))
                    return true;

                // Only a wrong password is logged at Info; unknown users return false silently
                // above.
                log.Info(string.Format("user '{0}/{1}' failed to authenticate", BOMandator.MandantName(mandator_id), username));
                return false;
            }
            catch (Exception exception)
            {
                // Database errors are logged and reported as a mismatch, so callers cannot tell
                // them apart from a wrong password.
                log.Error("executing 'sp_GetUserPasswordHash' failed", exception);
                return false;
            }
            finally
            {
                dataAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Returns an integer code. An empty mandator or null logon gives 2 without a query, an
        /// exception gives 4 after logging, and otherwise the integer from Execute on
        /// sp_IsUserBlocked is returned unchanged.
        /// </summary>
        public static int IsUserBlockedOrAccountExpired(Guid mandatorId, string logon)
        {
            if (mandatorId.Equals(Guid.Empty) || logon == null)
                return 2;

            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@mandator_id", mandatorId));
            sqlParams.Add(new SqlParameter("@logon", logon));

            DbAccess dataAccess = new DbAccess();

            try
            {
                return dataAccess.Execute("sp_IsUserBlocked", sqlParams);
            }
            catch (Exception exception)
            {
                log.Error("executing 'sp_IsUserBlocked' failed", exception);
                return 4;
            }
            finally
            {
                dataAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Maps Execute's integer: exactly 1 is Trainer, any other value is User, and an exception
        /// is logged and becomes Unknown.
        /// </summary>
        public static UserTrainerStatus IsUserTrainer(int userId)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@user_id", userId));

            DbAccess dataAccess = new DbAccess();

            try
            {
                return dataAccess.Execute("sp_IsUserTrainer", sqlParams) == 1 ? UserTrainerStatus.Trainer : UserTrainerStatus.User;
            }
            catch (Exception exception)
            {
                log.Error("executing 'sp_IsUserTrainer' failed", exception);
                return UserTrainerStatus.Unknown;
            }
            finally
            {
                dataAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Same three-way mapping as IsUserTrainer: 1 is LoggedIn, any other value is LoggedOut,
        /// and an exception is Unknown.
        /// </summary>
        public static UserLoginStatus IsUserOnline(int userId)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@user_id", userId));

            DbAccess dataAccess = new DbAccess();

            try
            {
                return dataAccess.Execute("sp_IsUserOnline", sqlParams) == 1 ? UserLoginStatus.LoggedIn : UserLoginStatus.LoggedOut;
            }
            catch (Exception exception)
            {
                log.Error("executing 'sp_IsUserOnline' failed", exception);
                return UserLoginStatus.Unknown;
            }
            finally
            {
                dataAccess.CloseConnection();
            }
        }

        /// <summary>
        /// The order of checks matters. PasswordExpiryDays 0 ends before any lookup, a missing
        /// change date counts as expired even when the setting is -1, and -1 then means never
        /// expire.
        /// </summary>
        public static bool PasswordExpired(Mandator mandator, string username, DateTime? passwordChanged = null)
        {
            if (mandator.PasswordExpiryDays == 0)
                return false;
            log.DebugFormat("Testing password expiry for {0}, {1}", mandator.Name, username);

            // A date from the caller saves the extra query; otherwise it is read from
            // sp_GetUserPasswordChanged.
            if (!passwordChanged.HasValue)
                passwordChanged = BOUser.GetUserPasswordChanged(mandator.Id, username);            
            
            if (!passwordChanged.HasValue)
            {
                log.DebugFormat("passwordChanged was null => returning true");
                return true;
            }

            if (mandator.PasswordExpiryDays == -1)
            {
                log.DebugFormat("mandator.PasswordExpiryDays == -1 => returning false");
                return false;
            }

            // Example: with 90 expiry days, a password changed at time T is expired once the
            // database clock passes T plus 90 days. The database time is used instead of the local
            // clock.
            passwordChanged = passwordChanged.Value.AddDays(mandator.PasswordExpiryDays);
            log.DebugFormat(@"passwordChanged = {0} < {1} = DatabaseTime", passwordChanged, Database.GetDatabaseTime());
            return passwordChanged < Database.GetDatabaseTime();
        }

        /// <summary>
        /// Converts the scalar from sp_GetUserPasswordChanged with CommonHelper.GetSqlDate. There
        /// is no catch, so database errors reach the caller, including PasswordExpired.
        /// </summary>
        public static DateTime? GetUserPasswordChanged(Guid mandatorId, string userName)
        {
            var sqlParams = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", mandatorId),
                new SqlParameter("@logon", userName),
            };

            using (var dataAccess = new DbAccess())
            {
                var result = dataAccess.ExecuteScalar("sp_GetUserPasswordChanged", sqlParams);
                return CommonHelper.GetSqlDate(result);
            }
        }

        public static bool UserExists(string login, Guid mandatorID, int? user_id = null)
        {
            DbAccess dataAccess = new DbAccess();
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@mandator_id", mandatorID));
            sqlParams.Add(new SqlParameter("@login", login));
            if (user_id.HasValue)
                sqlParams.Add(new SqlParameter("@user_id", user_id.Value));
            try
            {
                DataSet dataSet = dataAccess.GetDataSetRows("sp_CheckUserExists", sqlParams);
                if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0] != null)
                    return true;
                else
                    return false;
            }
            finally
            {
                dataAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Maps a column caption to a SortSpec, defaulting to LastNameAsc. Matching is
        /// case-sensitive, so an unmatched caption keeps the default. A null caption returns
        /// LastNameAsc and ascDesc is not looked at.
        /// </summary>
        public static SortSpec DetermineSortSpecTraining(string caption, string ascDesc)
        {
            SortSpec sortSpec = SortSpec.LastNameAsc;
            if (caption != null)
            {
                switch (caption)
                {
                    case "lastname":
                        sortSpec = SortSpec.LastNameAsc;
                        break;
                    case "firstname":
                        sortSpec = SortSpec.FirstNameAsc;
                        break;
                    case "logon":
                        sortSpec = SortSpec.CodeNameAsc;
                        break;
                    case "mandator":
                        sortSpec = SortSpec.MandatorAsc;
                        break;
                    case "email":
                        sortSpec = SortSpec.EmailAsc;
                        break;
                    case "statusCode":
                        sortSpec = SortSpec.StatusCodeAsc;
                        break;
                    case "statusDate":
                        sortSpec = SortSpec.StatusDateAsc;
                        break;
                    case "data1":
                        sortSpec = SortSpec.Data1Asc;
                        break;
                    case "division":
                        sortSpec = SortSpec.DivisionAsc;
                        break;
                    case "office":
                        sortSpec = SortSpec.OfficeAsc;
                        break;
                }
                // The descending variant is taken as the enum value right after the ascending one.
                // For example, "firstname" with "desc" gives FirstNameAsc + 1.
                if (ascDesc.Equals("desc"))
                    sortSpec += 1;
            }
            return sortSpec;
        }

        /// <summary>
        /// Same scheme with the statistics grid's captions, but the default is Undef. Unmatched
        /// captions keep Undef, and the desc step below still applies to it.
        /// </summary>
        public static SortSpec DetermineSortSpecStatistics(string caption, string ascDesc)
        {
            SortSpec sortSpec = SortSpec.Undef;
            if (caption != null)
            {
                switch (caption)
                {
                    case "Nachname":
                        sortSpec = SortSpec.LastNameAsc;
                        break;
                    case "Vorname":
                        sortSpec = SortSpec.FirstNameAsc;
                        break;
                    case "descUserCn":
                        sortSpec = SortSpec.CodeNameAsc;
                        break;
                }
                if (ascDesc.Equals("desc"))
                    sortSpec += 1;
            }
            return sortSpec;
        }

        /// <summary>
        /// Die Methode sucht das Datum, an dem sich der User zum letzten Mal erfolgreich angemeldet hat.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static DateTime? GetUserLastLoginDate(int userId)
        {
            // CommonHelper.GetDate converts the scalar from sp_GetUserLastLoginDate; exceptions
            // are not caught here.
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@user_id", userId));

            DbAccess dataAccess = new DbAccess();
            try
            {
                return CommonHelper.GetDate(dataAccess.ExecuteScalar("sp_GetUserLastLoginDate", sqlParams));
            }
            finally
            {
                dataAccess.CloseConnection();
            }
        }
        
        /// <summary>
        /// Die Methode überprüft, ob der User schon einen Exchanger hat.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static bool SelectHasExchanger(int userId)
        {
            // The scalar is turned into a string and then parsed by CommonHelper.GetBool. A null
            // parse result falls through to the final false.
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@user_id", userId));

            DbAccess dataAccess = new DbAccess();
            try
            {
                bool? returnValue = CommonHelper.GetBool(dataAccess.ExecuteScalar("sp_GetUserHasExchanger", sqlParams).ToString());
                // This return still passes through the finally block, so the connection is closed
                // before the value leaves.
                if (returnValue != null)
                    return (bool)returnValue;
            }
            finally
            {
                dataAccess.CloseConnection();
            }
            return false;
        }

        public static DataTable GetDivisions(Guid? mandatorId)
        {
            if (mandatorId != null && Guid.Empty.Equals(mandatorId.Value)) mandatorId = null;

            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@mandator_id", mandatorId));

            DbAccess dataAccess = new DbAccess();

            try
            {
                DataSet ds = null;
                dataAccess.GetDataSetRows(out ds, "sp_GetDivisions", sqlParams);
                if ((ds != null) && (ds.Tables.Count > 0))
                {
                    return ds.Tables[0];
                }
                return null;
            }
            finally
            {
                dataAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Returns the whole DataSet from sp_GetUserSCORMResults when it has at least one table,
        /// and null otherwise. Exceptions propagate after the connection closes.
        /// </summary>
        public static DataSet SelectSCORMResults(Guid mandator_id)
        {
            DbAccess dataAccess = new DbAccess();
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@mandator_id", mandator_id));
            try
            {
                DataSet dataSet = dataAccess.GetDataSetRows("sp_GetUserSCORMResults", sqlParams);
                if (dataSet != null && dataSet.Tables.Count > 0)
                {
                    return dataSet;
                }
            }
            finally
            {
                dataAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Liefert die Anzahl der angemeldeten User
        /// </summary>
        /// <returns></returns>
        public static int GetCountLoggedOnUsers(Guid mandator_id)
        {
            // The scalar is unboxed straight to int. A null result or a non-int value throws, and
            // the bare catch turns that, like any database error, into -1 without logging.
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@mandator_id", mandator_id));

            DbAccess dataAccess = new DbAccess();
            try
            {
                return (int)dataAccess.ExecuteScalar("sp_GetCountLoggedOnUsers", sqlParams);
            }
            catch
            {
                return -1;
            }
            finally
            {
                dataAccess.CloseConnection();
            }
        }
        #endregion
    }
}
