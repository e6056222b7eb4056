/*
 * Synchronises users and group-based roles from a Microsoft Graph directory into the local user
 * store for one mandator. SyncUsers reads role, country and claim mappings from the mandator's
 * AzureSync XML. It fetches changed users through a Graph users delta query and saves each one
 * through SaveAzureUser. It then fetches changed groups through a groups delta query and raises,
 * keeps or revokes roles for members of mapped groups. Delta tokens are stored per mandator in
 * configuration under AzureUsersDeltaToken and AzureGroupsDeltaToken, so each run sees only the
 * changes since the run that stored them.
 */
using log4net;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using Veldabex.BizObjects.Configuration;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.Core.Enums;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.MsTeams.SyncUsers
{
    using User = Microsoft.Graph.User;

    [ComVisible(true)]
    public class AzureManager
    {
        /// <summary>
        /// Keys used in Graph delta requests and responses: the delta link found on the last page's
        /// AdditionalData, its $deltatoken query parameter, the token value used to start tracking
        /// afresh, the member-change list on a group, and the marker on removed entries.
        /// </summary>
        public const string DeltaLinkKey = "@odata.deltaLink";
        public const string DeltaTokenKey = "$deltatoken";
        public const string DeltaTokenLatest = "latest";
        public const string DeltaGroupMembers = "members@delta";
        public const string UserRemovedKey = "@removed";


        /// <summary>
        /// Element and attribute names read from the mandator's AzureSync XML. Each RoleMapping
        /// maps an azureGroup display name to a numeric role id. Each CountryMapping maps an
        /// azureCountry value to a Country enum name. Each ClaimMapping maps a local model property
        /// path to a Graph user property name.
        /// </summary>
        public const string RoleMappingTag = @"RoleMapping";
        public const string ClaimMappingTag = @"ClaimMapping";
        public const string CountryMappingTag = @"CountryMapping";

        public const string VeldabexRoleAttribute = @"veldabexRole";
        public const string VeldabexRoleIdAttribute = @"veldabexRoleId";
        public const string AzureGroupAttribute = @"azureGroup";
        public const string VeldabexClaimAttribute = @"veldabexClaim";
        public const string AzureClaimAttribute = @"azureClaim";
        public const string AzureCountryAttribute = @"azureCountry";
        public const string VeldabexCountryCodeAttribute = @"veldabexCountryCode";

        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Runs a whole sync for one mandator, users first and groups second. Every exception is
        /// caught and logged at the end, so a bad mapping entry or a failed Graph call ends the run
        /// without the caller seeing it. Whatever was saved before that point is kept.
        /// </summary>
        public static void SyncUsers(Guid mandator_id, String clientId)
        {
            try
            {
                var mandatorOfAppRemote = BOMandator.GetMandator(mandator_id);
                log.DebugFormat("Using configuration of mandator {0}, BaseVeldabexUrl={1}", mandatorOfAppRemote.Name, mandatorOfAppRemote.BaseVeldabexUrl);

                var azureSyncConfig = mandatorOfAppRemote.AzureSync;

                // mapping of roles between veldabex and azure
                Dictionary<String, int> roleMapping = new Dictionary<string, int>();
                Dictionary<String, String> countryMapping = new Dictionary<string, String>();

                // Dictionary.Add throws on a repeated azureGroup or azureCountry value, and
                // int.Parse throws on a non-numeric role id; either ends the whole run through the
                // outer catch.
                foreach (XElement maps_el in azureSyncConfig.Root.Elements(RoleMappingTag))
                {
                    roleMapping.Add(maps_el.Attribute(AzureGroupAttribute).Value, int.Parse(maps_el.Attribute(VeldabexRoleIdAttribute).Value));
                }
                foreach (XElement maps_el in azureSyncConfig.Root.Elements(CountryMappingTag))
                {
                    countryMapping.Add(maps_el.Attribute(AzureCountryAttribute).Value, maps_el.Attribute(VeldabexCountryCodeAttribute).Value);
                }

                // Comma-separated $select list for user requests; id is always requested because
                // users are matched by their Graph id.
                string veldabexAzurePropertyList = "id";

                {
                    // mapping of data between veldabex and azure
                    Dictionary<String, String> claimsMapping = new Dictionary<string, string>();
                    foreach (XElement claims_el in azureSyncConfig.Root.Elements(ClaimMappingTag))
                    {
                        // Claims are keyed by local property path, so two ClaimMapping entries for
                        // the same local property make Add throw.
                        claimsMapping.Add(claims_el.Attribute(VeldabexClaimAttribute).Value, claims_el.Attribute(AzureClaimAttribute).Value);

                        var azurePropName = claims_el.Attribute(AzureClaimAttribute).Value;
                        // Graph $select takes camelCase names, so the first letter is lowered:
                        // azureClaim GivenName appends ",givenName", giving "id,givenName". The
                        // PascalCase name stays in claimsMapping for the reflection lookups in
                        // GetAzureObjectPropertyValue.
                        veldabexAzurePropertyList += "," + azurePropName.ToLower()[0] + azurePropName.Substring(1);
                    }

                    //https://docs.microsoft.com/en-us/graph/powershell/get-started enterprise app + cert signing
                    //https://docs.microsoft.com/en-us/graph/powershell/app-only?tabs=azure-portal&view=graph-ps-beta
                    var signingThumbprint = BOConfiguration.Instance.GetConfiguration("AzureSigningCertificate");
                    log.DebugFormat("Thumbprint config loaded {0}", signingThumbprint);

                    //Get tenand id
                    var tenandId = BOConfiguration.Instance.GetConfiguration("AzureTenantId", mandator_id);
                    log.DebugFormat("TenantId config loaded {0}", tenandId);

                    var appSettings = new MSTeamsSettings(mandatorOfAppRemote.GetSetting);

                    //create Graph client instance
                    GraphServiceClient graphClient = GetAppClient(mandatorOfAppRemote.VeldabexSettings.Features.MSTeams);

                    // USER SYNC
                    var users = GetUsers(graphClient, mandatorOfAppRemote.Id, veldabexAzurePropertyList);

                    // save and return users where we need to create membership assicoation
                    System.Console.WriteLine(string.Format("Get users count: {0}", users.Count));
                    log.DebugFormat("Get users count: {0}", users.Count);
                    foreach (User user in users)
                    {
                        SaveAzureUser(mandatorOfAppRemote, user, claimsMapping, countryMapping);
                    }

                    // Checked before GetGroups because GetGroupsAsync stores a fresh groups token;
                    // checking afterwards would find one on every run, including the first.
                    var hasDeltaToken = LoadDeltaToken("AzureGroupsDeltaToken", mandator_id) != null;

                    // GROUP SYNC - sync role-assignemnt by groups
                    var groups = GetGroups(graphClient, mandator_id);
                    System.Console.WriteLine(string.Format("Get groups count: {0}", groups.Count));
                    log.DebugFormat("Get groups count: {0}", groups.Count);
                    // Keeps only groups whose display name is in roleMapping and orders them by
                    // ascending role id. Since AssignUserToVeldabexRole only raises roles, a
                    // member of groups mapped to 2 and 5 ends at 5 whatever order Graph returned
                    // them in.
                    groups = groups.Where(g => !String.IsNullOrEmpty(g.DisplayName) && roleMapping.ContainsKey(g.DisplayName)).OrderBy(g => roleMapping[g.DisplayName]).ToList();
                    foreach (Group group in groups)
                    {
                        var veldabexRoleId = roleMapping[group.DisplayName];

                        // With a stored token, member changes arrive in members@delta and are
                        // applied one by one. Without a token, or when a group has no such entry,
                        // control falls through to the full member listing below.
                        if (hasDeltaToken && group.AdditionalData.ContainsKey(DeltaGroupMembers))
                        {
                            foreach (JObject jAzureUser in group.AdditionalData[DeltaGroupMembers] as JArray)
                            {
                                Guid? azureUserId = CommonHelper.GetGuidNullable(jAzureUser.GetValue("id"));
                                // Looked up before the removal check so that a removed member can
                                // be matched to a local user.
                                var veldabexUserId = BOUser.GetUserIdByExternalId(azureUserId);

                                if (azureUserId.HasValue)
                                {
                                    var jRemoved = jAzureUser.GetValue(UserRemovedKey);

                                    // A member whose @removed carries "deleted" as its first value
                                    // has left the group; anything else, including no @removed at
                                    // all, is treated as added or changed.
                                    if (jRemoved != null && jRemoved.Values().First()?.ToString() == "deleted")
                                    {
                                        if (veldabexUserId.HasValue)
                                        {
                                            var dbUser = BOUser.Select(veldabexUserId.Value);
                                            if (dbUser != null)
                                            {
                                                // Removal from one group must not drop roles granted
                                                // by other groups, so the user's current memberships
                                                // are read from Graph.
                                                var userGroups = GetUserGroups(graphClient, azureUserId.Value);

                                                int keepRoleId = 0;
                                                // Null means the lookup failed (GetUserGroups logs
                                                // and returns null); the continue skips only this
                                                // member.
                                                if (userGroups == null)
                                                {
                                                    log.ErrorFormat("Could not load groups of user '{0}', role and status left unchanged.", veldabexUserId);
                                                    continue;
                                                }
                                                if (userGroups.Count > 0)
                                                {
                                                    // Highest role id among mapped groups the user still
                                                    // belongs to, with 0 for unmapped groups.
                                                    // Memberships mapped to 2 plus an unmapped one give
                                                    // 2; none mapped gives 0. OfType<Group> ignores
                                                    // non-group entries of memberOf.
                                                    keepRoleId = userGroups.OfType<Group>().Select(g => roleMapping.ContainsKey(g.DisplayName) ? roleMapping[g.DisplayName] : 0).DefaultIfEmpty(0).Max();
                                                }

                                                if (keepRoleId > 0)
                                                {
                                                    // AssignRole is called directly rather than through
                                                    // AssignUserToVeldabexRole because the role may have
                                                    // to go down here, for example from 5 to 2 after
                                                    // leaving the group mapped to 5.
                                                    BOUser.AssignRole(veldabexUserId.Value, keepRoleId);

                                                    log.DebugFormat("User '{0}' removed from role '{1}', keep in role {2}", veldabexUserId, dbUser["SecurityID"], keepRoleId);
                                                }
                                                else
                                                {
                                                    // With no mapped group left, the user is resigned,
                                                    // not deleted.
                                                    SetUserStatus(veldabexUserId.Value, AppUser.UserStatus.resign, mandatorOfAppRemote.ScriptUser);

                                                    log.DebugFormat("User '{0}' removed from role '{1}', set to status 'resign'", veldabexUserId, dbUser["SecurityID"]);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // we have to import user because he maybe did not exist before
                                        var azureUser = GetUser(graphClient, azureUserId.Value, veldabexAzurePropertyList);
                                        if (azureUser != null)
                                        {
                                            SaveAzureUser(mandatorOfAppRemote, azureUser, claimsMapping, countryMapping);
                                        }

                                        // A user created by SaveAzureUser just now had no id at
                                        // the earlier lookup, so the lookup is repeated after the
                                        // save.
                                        if (!veldabexUserId.HasValue)
                                        {
                                            veldabexUserId = BOUser.GetUserIdByExternalId(azureUserId);
                                        }

                                        if (veldabexUserId.HasValue)
                                        {
                                            AssignUserToVeldabexRole(veldabexUserId.Value, veldabexRoleId);
                                            log.DebugFormat("Add user ({0}) to role ({1}).", veldabexUserId, veldabexRoleId, jRemoved?.ToString());
                                        }
                                        else
                                        {
                                            log.ErrorFormat("Error during importing of user with azureId '{0}'.", azureUserId);
                                        }
                                    }
                                }
                                else
                                {
                                    log.ErrorFormat("No azureUserId provided in deltaGroupMembers.");
                                }
                            }
                            // Skips the full member listing below for a group already handled from
                            // its delta data.
                            continue;
                        }

                        // Full listing of current members, used on the first run or when the group
                        // entry has no member changes. Non-user members such as nested groups are
                        // dropped by OfType<User>.
                        var users1 = GetGroupMembers(graphClient, group, veldabexAzurePropertyList);
                        foreach (User user in users1.OfType<User>())
                        {
                            // Each member is saved first, so a new user exists locally before the
                            // role lookup and assignment.
                            SaveAzureUser(mandatorOfAppRemote, user, claimsMapping, countryMapping);

                            var veldabexUserId = BOUser.GetUserIdByExternalId(CommonHelper.GetGuidNullable(user.Id));

                            if (veldabexUserId.HasValue)
                            {
                                AssignUserToVeldabexRole(veldabexUserId.Value, veldabexRoleId);
                            }
                            else
                            {
                                log.ErrorFormat("User '{0}' with id '{1}' not imported to veldabex.", user.DisplayName, user.Id);
                            }
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                log.Error(string.Format("Error in SyncUsers for mandatorId = {0}", mandator_id), ex);
            }
        }

        /// <summary>
        /// Reads a Graph object property through reflection by its exact, case-sensitive .NET name,
        /// as given in ClaimMapping. An unknown name makes GetProperty return null, so GetValue
        /// throws NullReferenceException, which the caller's catch logs. A null value gives null; a
        /// List&lt;string&gt; gives its first entry, or null when the list is empty; anything else
        /// gives ToString().
        /// </summary>
        private static String GetAzureObjectPropertyValue(Object azureObject, String azureProperty)
        {
            object objectValue = azureObject.GetType().GetProperty(azureProperty).GetValue(azureObject);

            if (objectValue != null)
            {
                if (objectValue is List<string>)
                {
                    // some azure directory properties are arrays an we have to grab the first one
                    // example: list of emails, phones
                    if ((objectValue as List<string>).Count > 0)
                    {
                        // Example: a list ["a", "b"] yields "a", and later entries are ignored.
                        return (objectValue as List<string>)[0];
                    }
                }
                else
                {
                    return objectValue.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Raises a user's role but never lowers it, comparing numeric role ids: stored SecurityID
        /// 3 with azureRoleId 5 assigns 5, while azureRoleId 2 leaves 3. int.Parse throws when
        /// SecurityID is not a number.
        /// </summary>
        static void AssignUserToVeldabexRole(int userId, int azureRoleId)
        {
            var userDbRow = BOUser.Select(userId);
            if (userDbRow != null)
            {
                int userVeldabexRoleId = int.Parse(userDbRow["SecurityID"].ToString());
                if (azureRoleId > userVeldabexRoleId)
                {
                    BOUser.AssignRole(userId, azureRoleId);
                    log.DebugFormat("Role '{0}' assigned to user '{1}'", azureRoleId, userId);
                }
            }
            else
            {
                log.WarnFormat("Missing user logon '{0}'.", userId);
            }
        }

        /// <summary>
        /// Creates or updates one local user from a Graph user and never throws: errors are logged
        /// and the user is skipped. A Logon entry in claimsMapping is required; without it the
        /// indexer throws KeyNotFoundException and nothing is saved.
        /// </summary>
        static void SaveAzureUser(Mandator mandator, User azureUser, Dictionary<string, string> claimsMapping, Dictionary<string, string> countryMapping)
        {
            try
            {
                //<editor-fold desc="01. Azure-veldabex No Login = No User">

                //72 - can't sync user without Login (eg. failed = notExists)
                var azureUserLogin = GetAzureObjectPropertyValue(azureUser, claimsMapping["Logon"]);

                //73 - is not exists
                var veldabexUserId = BOUser.GetUserIdByExternalId(CommonHelper.GetGuidNullable(azureUser.Id));

                //74 - if azure is deleted - veldabex is shoot down too
                if (string.IsNullOrEmpty(azureUserLogin))
                {
                    // An entry with an empty login is handled as a removal. Only entries marked
                    // @removed with reason changed or deleted resign an existing local user; all
                    // others are just logged.
                    if (azureUser.AdditionalData != null && azureUser.AdditionalData.ContainsKey(UserRemovedKey))
                    {
                        var deleted = azureUser.AdditionalData[UserRemovedKey] as JObject;

                        if (veldabexUserId.HasValue)
                        {
                            // Only Services.BroadMessages 
                            // delete - The Microsoft 365 account corresponding to the user has been deleted.
                            // changed - The account has changed because:
                            // •	A license has been assigned or removed for the account.
                            // •	The username or other directory property(for example, mail) has been updated for the account.
                            var reason = deleted.GetValue("reason");
                            if (reason != null && (reason.ToString() == "changed" || reason.ToString() == "deleted"))
                            {
                                SetUserStatus(veldabexUserId.Value, AppUser.UserStatus.resign, mandator.ScriptUser);
                            }
                        }
                        else
                        {
                            log.WarnFormat("Deleted Azure user ({0}) with no action at veldabex. (not exists in veldabex)", azureUser.Id);
                        }
                    }
                    else
                    {
                        log.WarnFormat("Deleted Azure user ({0}) with no action at veldabex.", azureUser.Id);
                    }
                    // Returning here means an entry without a login is never created or updated.
                    return;
                }
                //</editor-fold>

                UserModel userModel = new UserModel();

                //75 
                //if not exists (azure:azureid <> veldabex:externalid) gets veldabex user id by idn (eg. email)                
                if (!veldabexUserId.HasValue && !string.IsNullOrEmpty(azureUserLogin))
                {
                    // Users not yet linked by Graph id are matched by login within the mandator,
                    // so an existing account gets linked instead of duplicated.
                    veldabexUserId = BOUser.GetUserIdFromUsername(azureUserLogin, mandator.Id);
                }

                //if exists (veldabex:externalid = azure:azureid) only load veldabex user
                if (veldabexUserId.HasValue)
                {
                    // Known users are loaded with their stored data, so fields without a mapping
                    // keep their values. Unknown users start from an empty model and are created
                    // on save.
                    userModel.UserID = veldabexUserId.Value;
                    userModel.InitPageData(mandator.ScriptUser);
                }

                //get UserModel type from User
                Type uTypeUser = userModel.GetType();
                // Types are fetched once for the reflection writes in the mapping loop; the
                // snapshot taken next is compared before saving.
                Type uTypeUserBusinessContact = userModel.BusinessContact.GetType();

                //02. save as is
                UserModel originalUser = userModel.Clone();

                //set azure id
                userModel.AzureId = new Guid(azureUser.Id);

                //03. Maps AzureUser to Veldabex User
                foreach (var claimKeyValuePair in claimsMapping)
                {
                    //get user value
                    string claimValue = GetAzureObjectPropertyValue(azureUser, claimKeyValuePair.Value);

                    // Empty Graph values are skipped, so a field cleared in the directory does not
                    // clear the local value.
                    if (!string.IsNullOrEmpty(claimValue))
                    {
                        try
                        {
                            // Keys such as BusinessContact.Street are split into at most two
                            // parts, ["BusinessContact", "Street"], and written to the nested
                            // contact object; other keys name a UserModel property directly.
                            if (claimKeyValuePair.Key.StartsWith("BusinessContact."))
                            {
                                String[] s = claimKeyValuePair.Key.Split(new[] { '.' }, 2);

                                var p = uTypeUserBusinessContact.GetProperty(s[1]);

                                if (s[1] == "CountryValue")
                                {
                                    // The country is translated through CountryMapping and then
                                    // parsed as a Country enum name. An unmapped value throws
                                    // KeyNotFoundException, caught below, so the remaining claims
                                    // are still applied.
                                    p.SetValue(userModel.BusinessContact, Enum.Parse(typeof(Country), countryMapping[claimValue]));
                                }
                                else
                                {
                                    p.SetValue(userModel.BusinessContact, claimValue);
                                }
                            }
                            else
                            {
                                PropertyInfo p = uTypeUser.GetProperty(claimKeyValuePair.Key);
                                p.SetValue(userModel, claimValue);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing claim is logged and skipped, so one bad mapping does not
                            // keep the user from being saved.
                            log.Error(string.Format("Error in ImportAzureUser mapping azure user property {3}='{2}' from azure for mandatorId = {0} and user {1}", mandator.Id, azureUser.UserPrincipalName, claimValue, claimKeyValuePair.Key), ex);
                        }
                    }
                }

                // Users without any organisation unit get the mandator's default unit with
                // position Employee; existing assignments are left as they are.
                if (userModel.OrganisationUnits.Count == 0)
                {
                    userModel.OrganisationUnits = new Dictionary<Guid, OrganisationUnitPosition> { { mandator.DefaultOrganisationUnit, OrganisationUnitPosition.Employee } };                   
                }

                //04. save only if changes has been made

                if (!BOUser.UserViewComparer.Equals(originalUser, userModel))
                {
                    //04. save as is
                    userModel.TgAssignmentType = TgAssignmentType.AzureUserSync;

                    // Reached only when the comparer sees a difference from the snapshot, so an
                    // unchanged user causes no write and no log entry.
                    userModel.Save(mandator.ScriptUser);

                    // No id from either lookup means this save created a new user, who gets a
                    // password reset link when an email was mapped.
                    if (!veldabexUserId.HasValue)
                    {
                        log.DebugFormat("User {0} successfully imported.", userModel.Logon);
                        if (!string.IsNullOrEmpty(userModel.BusinessContact.EMail))
                        {
                            // NewUserCreated
                            new BizObjects.User.PasswordManager().SendUserPasswordResetLink(userModel, mandator, @"Services.CreateUser.AzureSync");
                        }
                    }
                    else
                    {
                        log.DebugFormat("User {0} successfully updated.", userModel.Logon);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in ImportAzureUser for mandatorId = {0} and user {1}", mandator.Id, azureUser.UserPrincipalName), ex);
            }
        }

        /// <summary>
        /// Moves a user to resign and records the time. When the user is already resigned, nothing
        /// is saved, so UserStatusStart keeps the original resignation time.
        /// </summary>
        static void SetUserStatus(int userId, AppUser.UserStatus status, AppUser currentUser)
        {
            var userModel = new UserModel();
            userModel.UserID = userId;
            userModel.InitPageData(currentUser);

            if (userModel.UserStatus != AppUser.UserStatus.resign)
            {
                userModel.UserStatus = AppUser.UserStatus.resign;
                userModel.UserStatusStart = DateTime.Now;

                userModel.Save(currentUser);
                log.DebugFormat("User {0} set to status resign.", userModel.Logon);
            }
        }

        /// <summary>
        /// Returns null when no token is stored for the mandator; SyncUsers uses that null to tell
        /// a first groups run from later ones.
        /// </summary>
        static QueryOption LoadDeltaToken(string configurationKey, Guid mandator_id)
        {
            string deltaToken = BOConfiguration.Instance.GetConfiguration(configurationKey, mandator_id);
            if (string.IsNullOrEmpty(deltaToken))
            {
                return null;
            }
            return new QueryOption(DeltaTokenKey, deltaToken);
        }

        /// <summary>
        /// Stores only the $deltatoken query value of the delta link: a link ending in
        /// "?$deltatoken=abc" stores "abc". A link without that parameter stores null.
        /// </summary>
        static void SaveDeltaToken(string configurationKey, Uri deltaUri, Guid mandator_id)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(deltaUri.Query);
            BOConfiguration.Instance.SetConfiguration(configurationKey, queryString.Get(DeltaTokenKey), mandator_id);
        }

        /// <summary>
        /// Blocks on the async request. Any failure, wrapped in AggregateException by Result, is
        /// logged and null is returned.
        /// </summary>
        static User GetUser(GraphServiceClient graphClient, Guid id, String azureUserPropertyList)
        {
            User user = null;
            try
            {
                user = Task.Run(async () =>
                {
                    return await graphClient.Users[id.ToString()]
                        .Request().Select(azureUserPropertyList)
                        .GetAsync();
                }).Result;
            }
            catch (Exception ex)
            {
                log.Error("Failed to get user via id=" + id.ToString(), ex);
            }
            return user;
        }

        /// <summary>
        /// Returns the directory objects the user is a member of. It returns null on failure so
        /// that SyncUsers can leave the role unchanged instead of resigning the user.
        /// </summary>
        static List<DirectoryObject> GetUserGroups(GraphServiceClient graphClient, Guid id)
        {
            List<DirectoryObject> users = null;
            try
            {
                users = Task.Run(async () =>
                {
                    return (await graphClient.Users[id.ToString()].MemberOf.Request().GetAsync()).ToList();
                }).Result;
            }
            catch (Exception ex)
            {
                log.Error("Failed to get user via id=" + id.ToString(), ex);
            }
            return users;
        }

        /// <summary>
        /// If the stored token is rejected or any other error occurs, the query is repeated with
        /// DeltaTokenLatest so that a fresh token gets stored. That retry is not guarded, and its
        /// failure reaches the catch in SyncUsers.
        /// </summary>
        static List<User> GetUsers(GraphServiceClient graphClient, Guid mandator_id, String azureUserPropertyList)
        {
            try
            {
                return Task.Run(async () =>
                    {
                        return await GetUsersAsync(graphClient, mandator_id, LoadDeltaToken("AzureUsersDeltaToken", mandator_id), azureUserPropertyList);
                    }).Result;
            }
            catch (Exception ex)
            {
                log.Error("Failed to get users via deltatoken stored in db", ex);

                return Task.Run(async () =>
                {
                    return await GetUsersAsync(graphClient, mandator_id, new QueryOption(DeltaTokenKey, DeltaTokenLatest), azureUserPropertyList);
                }).Result;
            }
        }

        /// <summary>
        /// Collects every page of the users delta by following NextPageRequest. Only the last page
        /// carries the delta link, which is read after the loop and stored before the users are
        /// returned.
        /// </summary>
        static async Task<List<User>> GetUsersAsync(GraphServiceClient graphClient, Guid mandator_id, QueryOption deltaToken, String azureUserPropertyList)
        {
            var firstPage = await graphClient.Users.Delta().Request(deltaToken).Select(azureUserPropertyList).GetAsync();
            var users = firstPage.CurrentPage.ToList();

            var nextPage = firstPage;

            while (nextPage.NextPageRequest != null)
            {
                nextPage = await nextPage.NextPageRequest.GetAsync();
                users.AddRange(nextPage.CurrentPage.ToList());
            }

            //Get new delta
            var deltaTokenUri = new Uri(nextPage.AdditionalData[DeltaLinkKey].ToString());
            SaveDeltaToken("AzureUsersDeltaToken", deltaTokenUri, mandator_id);

            return users;
        }

        /// <summary>
        /// Get Groups (Groups have to be in config and use wit roles)
        /// </summary>
        /// <param name="graphClient"></param>
        /// <returns></returns>
        static List<Group> GetGroups(GraphServiceClient graphClient, Guid mandator_id)
        {
            try
            {
                return Task.Run(async () =>
                {
                    return await GetGroupsAsync(graphClient, mandator_id, LoadDeltaToken("AzureGroupsDeltaToken", mandator_id));
                }).Result;
            }
            catch (Exception ex)
            {
                log.Error("Failed to get groups via deltatoken stored in db", ex);
                return Task.Run(async () =>
                {
                    return await GetGroupsAsync(graphClient, mandator_id, new QueryOption(DeltaTokenKey, DeltaTokenLatest));
                }).Result;
            }
        }

        /// <summary>
        /// Same paging as GetUsersAsync but for groups, without a $select, and stores the result
        /// under the groups token key.
        /// </summary>
        static async Task<List<Group>> GetGroupsAsync(GraphServiceClient graphClient, Guid mandator_id, QueryOption deltaToken)
        {
            //Creates a Delta link to track changes in group membership
            var firstPage = await graphClient.Groups.Delta().Request(deltaToken).GetAsync();
            var groups = firstPage.CurrentPage.ToList();

            var nextPage = firstPage;

            while (nextPage.NextPageRequest != null)
            {
                nextPage = await nextPage.NextPageRequest.GetAsync();
                groups.AddRange(nextPage.CurrentPage.ToList());
            }

            //Get new delta
            var deltaTokenUri = new Uri(nextPage.AdditionalData[DeltaLinkKey].ToString());
            SaveDeltaToken("AzureGroupsDeltaToken", deltaTokenUri, mandator_id);

            return groups;
        }

        /// <summary>
        /// Blocking wrapper; errors are not caught here and end the run through the catch in
        /// SyncUsers.
        /// </summary>
        static List<DirectoryObject> GetGroupMembers(GraphServiceClient graphClient, Group group, String azureUserPropertyList)
        {
            return Task.Run(async () =>
            {
                return await GetGroupMembersAsync(graphClient, group, azureUserPropertyList);
            }).Result;
        }

        /// <summary>
        /// Lists the current members of one group page by page, using the user $select list. No
        /// delta token is involved, so each call returns the full membership.
        /// </summary>
        static async Task<List<DirectoryObject>> GetGroupMembersAsync(GraphServiceClient graphClient, Group group, String azureUserPropertyList)
        {
            var firstPage = Task.Run(async () =>
            {
                return await graphClient.Groups[group.Id].Members.Request().Select(azureUserPropertyList).GetAsync();
            }).Result;
            var usersList = firstPage.CurrentPage.ToList();

            var nextPage = firstPage;

            while (nextPage.NextPageRequest != null)
            {
                nextPage = await nextPage.NextPageRequest.GetAsync();
                usersList.AddRange(nextPage.CurrentPage.ToList());
            }

            return usersList;
        }

        /// <summary>
        /// Blocks on a request for the owners of an application object and returns the received
        /// page as a list.
        /// </summary>
        static List<DirectoryObject> GetAppUsers(GraphServiceClient graphClient, string appId)
        {
            //add users
            appId = "00000000-0000-0000-0000-000000000000";

            var owners = Task.Run(async () =>
            {
                return await graphClient.Applications[appId].Owners.Request().GetAsync();
            }).Result;

            return owners.ToList();
        }

        /// <summary>
        /// Builds the client from the mandator's MS Teams settings through a
        /// GraphServiceClientFactory wrapped in CachedGraphServiceClientFactory.
        /// </summary>
        private static GraphServiceClient GetAppClient(MSTeamsSettings settings)
        {
            var graphServiceClientFactory = new CachedGraphServiceClientFactory(new GraphServiceClientFactory(settings));
            return graphServiceClientFactory.GetGraphServiceClient();
        }

        /// <summary>
        /// Looks up a certificate by thumbprint in the My store of the local machine, then in that
        /// of the current user. When neither has it, the error is logged and null is returned.
        /// validOnly is false, so expired or untrusted certificates are returned too.
        /// </summary>
        static X509Certificate2 GetCertificate(string thumbprint)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);

                // certificate was "Generated" via powershell script: CERT:\LocalMachine\My
                X509Certificate2Collection certificateCollection = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);

                if (certificateCollection.Count == 0)
                {
                    // The machine store is closed before the variable is reassigned, because
                    // finally closes only the store the variable holds at the end.
                    store.Close();
                    store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadOnly);

                    certificateCollection = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                }

                if (certificateCollection.Count == 0)
                {
                    throw new Exception(string.Format("Cert with thumbprint: '{0}' not found in local machine nor current user certificate store.", thumbprint));
                }

                return certificateCollection[0];
            }
            catch (Exception ex)
            {
                log.Error("Error in GetCertificate by thumbprint", ex);
                return null;
            }
            finally
            {
                store.Close();
            }
        }
    }
}
