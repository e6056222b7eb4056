/*
 * Reconciles a mandator's users against a semicolon-separated list file: users named in the file
 * are taken out of a cleanup target group, and users missing from it are moved into that group.
 * ParseProgramOptions builds the options from the command line and appSettings, which
 * GetAppSettingsOverride can replace, before Main touches the database. Main loads the mandator's
 * users into a lowercased name-to-id dictionary, deletes every name found in the file, and treats
 * what remains as the move list. One SqlParameter list and SQL string are reused, cleared before
 * each query. Optional steps strip other group memberships and set or clear the blocked flag,
 * guarded by a maximum count.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using log4net;

using Veldabex.BizObjects;
using Veldabex.DataAccess;

using WELRODOR.Utils;


namespace CleanupUsers
{
    class Program
    {
        /// <summary>
        /// The logger is named after the declaring type, which is resolved through reflection on
        /// the running method.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Carriage-return plus line-feed pair that joins the lines of the usage text.
        /// </summary>
        private static string _eoln = "\r\n";

        /// <summary>
        /// Builds the help text that ParseProgramOptions prints when help is requested or no
        /// arguments are given.
        /// </summary>
        private static string ShowUsage()
        {
            return string.Empty
            + _eoln
            + "Usage:" + _eoln
            + $"CleanupUsers.exe -c=\\relativepath\\CleanupUsers.config [-m=mandatorName] [-?]" + _eoln
            + _eoln
            + $"Mandatory Arguments:" + _eoln
            + $"\t-c: config file" + _eoln
            + $"Optional Arguments:" + _eoln
            + $"\t-m: mandator name, will override mandator from config file" + _eoln
            + $"\t-o: application configuration override file" + _eoln
            + $"\t-h: shows this help" + _eoln
            + $"\t-?: shows this help" + _eoln
            + _eoln
            ;
        }
        /// <summary>
        /// A null options result means help was shown, so Main returns without any database access.
        /// Any exception after that point is logged by the outer catch, and the stop message is
        /// still written.
        /// </summary>
        static void Main(string[] args)
        {
            log.Info("Program started.");
            log.Info("Version is " + Assembly.GetExecutingAssembly().GetName().Version?.ToString());

            try
            {
                CleanupUsersOptions options = ParseProgramOptions(args);
                if (options == null)
                {
                    return;
                }

                // all users for mandator
                Dictionary<string, int> allUsers = new Dictionary<string, int>();
                // The base query is narrowed by appending optional filters. The parameter list
                // below must match the placeholders added here.
                string selectSql = "select descUserCn, intUserCn from v_Users where mandator_id=@mandatorId";
                if (options.OnlyProcessLearners)
                {
                    // The securityId ceiling is added only when OnlyProcessLearners is set.
                    selectSql = selectSql + " and securityId<=10";
                }
                // An ImporterId of -1, the default set in ParseProgramOptions, means the query is
                // not filtered by importer.
                if (options.ImporterId >= 0)
                {
                    selectSql = selectSql + " and importer_id=@importer_id";
                }
                var parameters = new List<SqlParameter> { new SqlParameter("@mandatorId", options.MandatorId) };
                if (options.ImporterId >= 0)
                {
                    parameters.Add(new SqlParameter("@importer_id", options.ImporterId));
                }
                using (var dbAccessAllUsers = new DbAccess())
                {
                    using (var dataReader = dbAccessAllUsers.GetDataRows(selectSql, parameters, CommandType.Text))
                    {
                        while (dataReader.Read())
                        {
                            // Names are lowercased so that file entries match regardless of case.
                            // If two users share a name after lowercasing, Dictionary.Add throws
                            // and the outer catch ends the run.
                            allUsers.Add((dataReader[0].ToString()).ToLower(), ((int)dataReader[1]));
                        }
                    }
                }
                log.InfoFormat("Number of users taken into account is {0}", allUsers.Count);

                List<int> targetGroupUsers = new List<int>();
                // When no cleanup group name is configured, the id stays 0, so no membership is
                // loaded and targetGroupUsers stays empty.
                if (options.CleanupTargetGroupNameId > 0)
                {
                    parameters.Clear();
                    // The join to v_Users limits the result to group members who also appear in
                    // the user view.
                    selectSql = "select utg.UserCn from tblUsersTargetGroups utg inner join v_Users u on u.intUserCn = utg.UserCn where utg.targetGroup_id=@targetGroup_id";
                    parameters.Add(new SqlParameter("@targetGroup_id", options.CleanupTargetGroupNameId));
                    using (var dbAccessTargetGroupUsers = new DbAccess())
                    {
                        using (var dataReader = dbAccessTargetGroupUsers.GetDataRows(selectSql, parameters, CommandType.Text))
                        {
                            while (dataReader.Read())
                            {
                                targetGroupUsers.Add((int)dataReader[0]);
                            }
                        }
                    }
                }

                // Holds each distinct lowercased name read from the file. Contains is a linear
                // scan, so a large file costs quadratic time here.
                List<string> processedUsers = new List<string>();
                using (var inputStreamReader = new StreamReader(File.OpenRead(options.ListFileName), options.InputFileEncoding))
                {
                    while (!inputStreamReader.EndOfStream)
                    {
                        var line = inputStreamReader.ReadLine();
                        // Only the whole line is trimmed. Each field keeps its own surrounding
                        // spaces, so " bob" will not match "bob".
                        string[] values = line.Trim().Split(';');
                        // Lines with too few fields are skipped. For example, with DescUserCnPos =
                        // 2 a line needs at least 3 fields, so "a;b" is ignored.
                        if (values.GetLength(0) >= (options.DescUserCnPos + 1))
                        {
                            string desc = (values[options.DescUserCnPos]).ToLower();
                            if (!processedUsers.Contains(desc))
                            {
                                processedUsers.Add(desc);
                            }
                            // Names in the file that are not among the loaded users, for example
                            // users of another mandator or importer, are only recorded in
                            // processedUsers.
                            if (allUsers.ContainsKey(desc) == true)
                            {
                                int intUserCn = allUsers[desc];
                                // if already a member of chosen targetgroup, then remove from list of users to be moved
                                if (targetGroupUsers.Contains(intUserCn))
                                {
                                    // is already a member of target group
                                    BOUser.ResignZielgruppe(intUserCn, $"{options.CleanupTargetGroupNameId}");
                                    // The user is dropped from the in-memory member list so that
                                    // later membership checks treat them as no longer in the
                                    // cleanup group.
                                    targetGroupUsers.Remove(intUserCn);
                                    if (options.BlockUnblockUsers == true)
                                    {
                                        parameters.Clear();
                                        parameters.Add(new SqlParameter("@intUserCn", intUserCn));
                                        // A listed user who is taken out of the cleanup group is
                                        // unblocked again, the reverse of the blocking applied to
                                        // moved users below.
                                        selectSql = @"update tableUsers set blocked=0 where intUserCn=@intUserCn";
                                        using (var dbAccess = new DbAccess())
                                        {
                                            dbAccess.ExecuteScalar(selectSql, parameters, CommandType.Text);
                                        }
                                    }
                                }
                                // Removing matched users leaves allUsers holding only the users
                                // who are absent from the file.
                                allUsers.Remove(desc);
                            }
                        }
                    }
                }

                string[] allKeys = new string[allUsers.Count];
                // The loop below works on a copied key array, so it can remove entries from
                // allUsers while iterating.
                allUsers.Keys.CopyTo(allKeys, 0);
                if ((allKeys != null) && (allKeys.Length > 0))
                {
                    // go through all users (mandator, learners(only), (importer)
                    // that are not found in the input file structure
                    for (int i = allKeys.Length - 1; i >= 0; i--)
                    {
                        // Walks the remaining users. Those that are already members of the cleanup
                        // group are dropped from the move list, so they are neither counted,
                        // stripped of other groups nor blocked again.
                        string desc = allKeys[i];
                        if (!processedUsers.Contains(desc))
                        {
                            // this user  -  in the a.m. group - has just not been processed, so mustn't be removed
                            int intUserCn = allUsers[desc];
                            if (targetGroupUsers.Contains(intUserCn))
                            {
                                allUsers.Remove(desc);
                            }
                        }
                    }
                }

                // remove well known mandator administrator(s) from the move list
                if (allUsers.ContainsKey("administrator"))
                {
                    // Because the keys are lowercased, this removes an account named
                    // "administrator" in any casing.
                    allUsers.Remove("administrator");
                }

                log.InfoFormat("Number of users not in the input file is {0}", allUsers.Count);
                int userAlreadyInTargetGroupCounter = 0;
                if (allUsers.Count > 0)
                {
                    if (options.MaxDeleteUsers != null)
                    {
                        log.InfoFormat("Configuration value for maximum allowed moving users: {0}", options.MaxDeleteUsers.Value);
                    }
                    // The limit is strict. With MaxDeleteUsers = 50, up to 49 users are processed,
                    // while 50 or more skip every change and log a fatal message instead.
                    if ((options.MaxDeleteUsers == null) || ((allUsers.Count < options.MaxDeleteUsers.Value) == true))
                    {
                        foreach (string desc in allUsers.Keys)
                        {
                            int intUserCn = allUsers[desc];
                            bool isAlreadyInTargetGroup = targetGroupUsers.Contains(intUserCn);

                            // The user's group ids are first read completely and the reader is
                            // closed, and only then are the resign calls made for each group.
                            if (options.RemoveUsersFromAllTargetGroups == true)
                            {
                                List<int> userTargetGroups = new List<int>();
                                selectSql = "select targetGroup_id from tblUsersTargetGroups where UserCn=@intUserCn";
                                parameters.Clear();
                                parameters.Add(new SqlParameter("@intUserCn", intUserCn));
                                using (var dbAccessUserTargetGroups = new DbAccess())
                                {
                                    using (var dataReader = dbAccessUserTargetGroups.GetDataRows(selectSql, parameters, CommandType.Text))
                                    {
                                        while (dataReader.Read())
                                        {
                                            int targetGroupId = (int)dataReader[0];
                                            // The cleanup group is excluded, so a user who already
                                            // belongs to it keeps that membership.
                                            if (targetGroupId != options.CleanupTargetGroupNameId)
                                            {
                                                userTargetGroups.Add(targetGroupId);
                                            }
                                        }
                                    }
                                }
                                foreach (int targetGroupId in userTargetGroups)
                                {
                                    BOUser.ResignZielgruppe(intUserCn, targetGroupId.ToString());
                                }
                            }
                            // Only users who are not yet members are assigned. Members are counted
                            // in userAlreadyInTargetGroupCounter instead.
                            if (isAlreadyInTargetGroup == false)
                            {
                                log.InfoFormat("Moved '{0}' ({1}) to '{2}'", desc, intUserCn, options.CleanupTargetGroupName);
                                // Move the user to the cleanupTargetGroup
                                BOUser.AssignZielgruppe(intUserCn, $"{options.CleanupTargetGroupNameId}");
                            }
                            else
                            {
                                // make a statistic about this fact, no actual db-move
                                ++userAlreadyInTargetGroupCounter;
                            }

                            if (options.BlockUnblockUsers == true)
                            {
                                // Every user on the move list is blocked, whether or not it needed
                                // the group assignment.
                                selectSql = @"update tableUsers set blocked=1 where intUserCn=@intUserCn";
                                parameters.Clear();
                                parameters.Add(new SqlParameter("@intUserCn", intUserCn));
                                using (var dbAccess = new DbAccess())
                                {
                                    dbAccess.ExecuteScalar(selectSql, parameters, CommandType.Text);
                                }
                            }
                        }
                    }
                    else
                    {
                        // This branch runs only when MaxDeleteUsers is non-null, so reading Value
                        // cannot fail. No user has been changed at this point.
                        log.FatalFormat("The numbers of users #{0} found to be moved / deleted have exceeded the maximum configuration value #{1}", allUsers.Count, options.MaxDeleteUsers.Value);
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            log.Info("Program stopped.");
        }

        private static CleanupUsersOptions ParseProgramOptions(string[] commandLineArgs)
        {
            var clArgs = new WELRODOR.Utils.Arguments(commandLineArgs);
            // Running with no arguments counts as a help request. The prompt then waits for ENTER
            // before returning null.
            if (clArgs["h"] != null || clArgs["?"] != null || commandLineArgs.Length == 0)
            {
                Console.WriteLine(ShowUsage());
                Console.WriteLine("");
                Console.WriteLine("Press ENTER to continue...");
                Console.ReadLine();  // wait for ENTER
                return null;
            }

            CleanupUsersOptions options = new CleanupUsersOptions
            {
                ListFileName = clArgs["c", true]
            };
            // If -c is absent, the first raw argument is used as the list file path.
            if (string.IsNullOrEmpty(options.ListFileName))
            {
                options.ListFileName = commandLineArgs[0];
            }
            if (!File.Exists(options.ListFileName))
            {
                // A missing list file aborts before any configuration is read. The exception
                // reaches Main's catch and is logged.
                throw new Exception(string.Format("Cannot find {0}", options.ListFileName));
            }

            // appSettings gab es vorher, welches durch o. überdeckt wird
            NameValueCollection appSettings = new NameValueCollection(ConfigurationManager.AppSettings);
            // ein ggf. mitgelieferte Server.App.config wird nun gelesen
            string appConfigOverrideFile = clArgs["o", true];
            if (!string.IsNullOrEmpty(appConfigOverrideFile))
            {
                // The override collection replaces appSettings completely rather than merging with
                // it. Keys missing from the override file therefore read as null.
                appSettings = GetAppSettingsOverride(appConfigOverrideFile);
            }

            string mandatorName = clArgs["m", true];
            if (string.IsNullOrEmpty(mandatorName))
            {
                // The -m argument takes precedence, and the appSettings "mandator" value is used
                // only when -m is absent or empty.
                mandatorName = appSettings["mandator"];
            }
            try
            {
                // Any lookup failure is rethrown with the mandator name, and the original
                // exception is not kept.
                options.MandatorId = BOMandator.MandantId(mandatorName);
            }
            catch
            {
                throw new Exception(string.Format("Unable to find mandator {0}", mandatorName));
            }

            log.InfoFormat("Mandator is {0} with id {1}", mandatorName, options.MandatorId);

            options.CleanupTargetGroupName = appSettings["cleanupTargetGroupName"];
            if (!options.CleanupTargetGroupName.Equals(string.Empty))
            {
                try
                {
                    var targetGroup = BOTargetGroup.SelectByName(options.CleanupTargetGroupName, options.MandatorId);
                    // The group's id is read from the "id" field of the row returned for this
                    // mandator.
                    options.CleanupTargetGroupNameId = Convert.ToInt32(targetGroup["id"]);
                }
                catch
                {
                    throw new Exception(string.Format("Unable to find targetgroup {0}", options.CleanupTargetGroupName));
                }
            }

            log.InfoFormat("Destination target group is {0} with id {1}", options.CleanupTargetGroupName, options.CleanupTargetGroupNameId);

            // This is a zero-based field index into each list line. A missing or non-numeric value
            // throws here and aborts the run.
            options.DescUserCnPos = int.Parse(appSettings["descUserCnPos"]);
            options.RemoveUsersFromAllTargetGroups = CommonHelper.SafeParse<bool>(appSettings["removeUsersFromAllTargetGroups"], true);
            log.InfoFormat("removeUserFromAllTargetGroups: {0}", options.RemoveUsersFromAllTargetGroups);

            options.BlockUnblockUsers = CommonHelper.SafeParse<bool>(appSettings["blockUnblockUsers"], false);
            log.InfoFormat("blockUnblockUsers: {0}", options.BlockUnblockUsers);
            options.OnlyProcessLearners = CommonHelper.SafeParse<bool>(appSettings["options.OnlyProcessLearners"], false);
            log.InfoFormat("options.OnlyProcessLearners: {0}", options.OnlyProcessLearners);
            options.ImporterId = CommonHelper.SafeParse<int>(appSettings["importer_id"], -1);
            log.InfoFormat("importer_id: {0}", options.ImporterId);

            options.MaxDeleteUsers = CommonHelper.SafeParseNullable<int?>(appSettings["maxalloweddeletionswithouterror"], null);
            // A configured limit of zero or below is treated as no limit.
            if ((options.MaxDeleteUsers != null) && (options.MaxDeleteUsers <= 0))
            {
                options.MaxDeleteUsers = null;
            }
            log.InfoFormat("maxalloweddeletionswithouterror: {0}", (options.MaxDeleteUsers == null ? "<NULL>" : options.MaxDeleteUsers.ToString()));

            options.InputFileEncoding = Encoding.UTF8;  // default
            try
            {
                string ifileEncod = appSettings["inputFileEncoding"];
                if (!string.IsNullOrEmpty(ifileEncod))
                {
                    try
                    {
                        // A numeric value, such as 850, is first tried as a code page number.
                        // Anything that fails falls through to the name lookup below.
                        int ifileEncodVal = int.Parse(ifileEncod);
                        options.InputFileEncoding = Encoding.GetEncoding(ifileEncodVal);
                    }
                    catch
                    {
                        // The word "default", in any casing, selects Encoding.Default. Any other
                        // text is looked up as an encoding name, for example "utf-16".
                        if (ifileEncod.ToLower() == "default")
                        {
                            options.InputFileEncoding = Encoding.Default;
                        }
                        else
                        {
                            options.InputFileEncoding = Encoding.GetEncoding(ifileEncod);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from the name lookup are wrapped with the original exception as the
                // inner exception.
                throw new Exception("Error parsing inputFileEncoding configuration", ex);
            }

            log.InfoFormat("inputFileEncoding: {0}", options.InputFileEncoding.EncodingName);

            return options;
        }

        /// <summary>
        /// Reads only the appSettings section of the given file as a standalone exe configuration,
        /// and logs each key and value.
        /// </summary>
        private static NameValueCollection GetAppSettingsOverride(string appConfigOverrideFile)
        {
            // dies entspricht wohl nicht 100% protokollier insofern, dass "hoechste Instanz" gewonnen haben sollte, das ist es aber nicht
            // hier jedoch absoluter Verwendungscodepfad
            var prgConfiguration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = appConfigOverrideFile }, ConfigurationUserLevel.None);

            // This notice goes to the console, while the individual settings go to the log.
            Console.WriteLine("Application configuration file has been overridden by '{0}'", appConfigOverrideFile);
            NameValueCollection appSettings = new NameValueCollection();
            foreach (var appSetting in prgConfiguration.AppSettings.Settings.AllKeys)
            {
                string key = appSetting;
                string value = prgConfiguration.AppSettings.Settings[appSetting].Value;
                appSettings.Add(key, value);
                log.InfoFormat("Using Configuration Option \"{0}\"=\"{1}\"", key, value);
            }
            return appSettings;
        }

    }
}
