using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Dapper;
using Veldabex.ConfigurationSections;
using Veldabex.DataAccess;


using System.Runtime.InteropServices;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.DTO.Filters;
using Veldabex.Core.Enums;
using Veldabex.Core.Enums.Filtering;

namespace Veldabex.DataAccess
{
	[ComVisible(true)]
	public class DatabaseHelper
	{
		/// <summary>
		/// in some jobs we don't want to do a db version check in order to improve performance,
		/// so we define this flag...
		/// </summary>
		public static Boolean DoNotCheckDatabaseVersion;
	}
	
	[ComVisible(true)]
	public class Database
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof (Database));
		private static SqlConnectionStringBuilder _connectionStringBuilder = null;
		private static Int32? _commandTimeOut = null;
		private static Boolean _bolCommandTimeoutChecked = false;
		private static Boolean _isUsingEncryptedConnectionString = false;
		private const int DEFAULTCOMMANDTIMEOUT = 600;

		
		static Database()
		{
			if (!DatabaseHelper.DoNotCheckDatabaseVersion)
			{
				FetchDatabaseVersion();
			}
			Dapper.DefaultTypeMap.MatchNamesWithUnderscores = true;
		}
		
		/// <summary>
		/// Pushes at least parts of the db connection string from the configs - connection string AND command timeout...
		/// </summary>
		/// <param name="connectionString"></param>
		public static void PushConnectionStringToBuild(string connectionString)
		{
			InitializeConnectionString();
			CheckEncryptedConnectionString();
			_connectionStringBuilder.ConnectionString = connectionString;
		}

		public static void SetCryptedConnectionString(string cryptedConnectionString)
		{
			if (_connectionStringBuilder == null)
			{
				_connectionStringBuilder = new SqlConnectionStringBuilder();
			}
			Krypto encrypter = new Krypto();
			encrypter.Key = "YOUR_CONNECTION_STRING_KEY";
			encrypter.Base64 = true;
			encrypter.KryptoServiceProvider = "TripleDES";

			encrypter.Source = cryptedConnectionString;
			encrypter.DecryptStringToString();
			_connectionStringBuilder.ConnectionString = encrypter.DecryptedString;
			encrypter.Dispose();
		}

		public static string GetConnectionStringProperty(string propertyName)
		{
			InitializeConnectionString();
			return _connectionStringBuilder[propertyName].ToString();
		}

		public static void SetConnectionStringProperty(string propertyName, string value)
		{
			InitializeConnectionString();
			CheckEncryptedConnectionString();
			_connectionStringBuilder[propertyName] = value;
		}

		public static Boolean IsUsingEncryptedConnectionString
		{
			get { return _isUsingEncryptedConnectionString; }
		}


		private static void CheckEncryptedConnectionString()
		{
			if (IsUsingEncryptedConnectionString)
			{
				throw  new InvalidOperationException("Application is configured with encrypted connection string - no override / read allowed!");
			}
		}
		
		public static string SqlConnString
		{
			get
			{
				InitializeConnectionString();
				return _connectionStringBuilder.ConnectionString;
			}
		}

		public static int CommandTimeout
		{
			get
			{
				InitializeCommandTimeout();
				return _commandTimeOut.HasValue ? _commandTimeOut.Value : DEFAULTCOMMANDTIMEOUT;
			}
		}

		private static void InitializeCommandTimeout()
		{
			if (!_commandTimeOut.HasValue && !_bolCommandTimeoutChecked)
			{
				_bolCommandTimeoutChecked = true;
				Int32 intCommandTimeout;
				if (System.Configuration.ConfigurationManager.AppSettings != null 
					&& System.Configuration.ConfigurationManager.AppSettings["CommandTimeOut"] != null 
					&& int.TryParse(System.Configuration.ConfigurationManager.AppSettings["CommandTimeOut"].ToString(),out intCommandTimeout ))
				{
					_commandTimeOut = intCommandTimeout;
				}
			}
		}

		private static void InitializeConnectionString()
		{
			InitializeCommandTimeout();
			if (_connectionStringBuilder == null)
			{
				String strConnectionString = null;
				String strFileName = System.Configuration.ConfigurationManager.AppSettings["sqlconnstringfile"];
				if (!String.IsNullOrEmpty(strFileName) && strFileName.Trim() != String.Empty)
				{
					strConnectionString = LoadStringFromFile(strFileName);
					if (!String.IsNullOrEmpty(strConnectionString))
					{
						_connectionStringBuilder = new SqlConnectionStringBuilder();
						_connectionStringBuilder.ConnectionString = strConnectionString;
					}
				}

				if (_connectionStringBuilder == null)
				{
					_connectionStringBuilder = new SqlConnectionStringBuilder();
					try
					{
						strConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DefaultDB"].ConnectionString;
						if (String.IsNullOrEmpty(strConnectionString))
						{
							strConnectionString = VeldabexConfiguration.ConnectionString;
						}
					}
					catch
					{
						try
						{
							strConnectionString = VeldabexConfiguration.ConnectionString;
						}
						catch 
						{
						}
					}

					String strCryptedSqlConnectionString = System.Configuration.ConfigurationManager.AppSettings["cryptedsqlconnstring"]; ;
					if (String.IsNullOrEmpty(strConnectionString) && String.IsNullOrEmpty(strCryptedSqlConnectionString))
					{
						log.Info("Configuration does not have any connection string, or no configuration available!");
						return;
					}

					if (String.IsNullOrEmpty(strCryptedSqlConnectionString) && strConnectionString.ToLower().Contains("server"))
					{
						_connectionStringBuilder.ConnectionString = strConnectionString;
						return;
					}

					if (String.IsNullOrEmpty(strCryptedSqlConnectionString))
					{
						strCryptedSqlConnectionString = strConnectionString;
					}
					SetCryptedConnectionString(strCryptedSqlConnectionString);
					_isUsingEncryptedConnectionString = true;
				}
			}
		}

		public static string LoadStringFromFile(String filename)
		{
			String strResult = null;
			StreamReader tr = null;
			try
			{
				String strPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
				if (strPath.StartsWith("file:\\"))
				{
					strPath = strPath.Remove(0, 6); // drop the file:\ at the front!
				}
				if (!strPath.EndsWith("\\"))
				{
					strPath = strPath + "\\";
				}
				tr = File.OpenText(strPath + filename.Trim());
				String strLine = tr.ReadLine().Trim();
				if (!String.IsNullOrEmpty(strLine))
				{
					strResult = strLine;
				}
				return strResult;
			}
			catch
			{
			}
			finally
			{
				if (tr != null)
				{
					tr.Close();
				}
			}
			return strResult;
		}

		/// <summary>
		/// function used only by test units - default db configuration shouldnt play a role - so we override the connction string here...
		/// </summary>
		/// <param name="testSqlConnString"></param>
		public static void SetSqlConnectionStringForTesting(string testSqlConnString)
		{
			if (_connectionStringBuilder == null)
			{
				_connectionStringBuilder = new SqlConnectionStringBuilder();
			}
			_connectionStringBuilder.ConnectionString = testSqlConnString;
		}

		#region DB Version Check

		/// <summary>
		/// Used for DB version.
		/// DB version.
		/// </summary>
		private static string dbVersion = null;

        private static DateTime? dbUpdatedDate = null;

		/// <summary>
		/// Used for DB version.
		/// Defiens db version is ok.
		/// </summary>
		private static bool dbOK = false;

		/// <summary>
		/// Used for DB version.
		/// Reason of failure.
		/// </summary>
		private static string failureReason = "";


		/// <summary>
		/// Used for DB version.
		/// Checks the DB version in tabel "tblVersion".
		/// </summary>
		public static void FetchDatabaseVersion()
		{
			// create connection and command
			SqlConnection conn = null;
			SqlCommand cmd = null;
			SqlDataReader reader = null;
			if (SqlConnString == "")
			{
				dbOK = true;
				return; // no db connection string => no db check!
			}

			try
			{
				conn = new SqlConnection(SqlConnString);
				conn.Open();
			}
			catch (Exception e)
			{
				failureReason = e.ToString();
				return;
			}


			try
			{
				cmd = new SqlCommand(@";WITH SplitXml
AS
(
    SELECT
        [version]
        ,CAST('<x>' + REPLACE(version, '.', '</x><x>') + '</x>' AS XML) AS Parts
        ,modified
    FROM tblVersion
),
SplitIntegers AS
(
    SELECT
        [version]
        ,modified
        ,CAST(Parts.value(N'/x[1]', 'varchar(10)') AS INT) [Major]
        ,CAST(Parts.value(N'/x[2]', 'varchar(10)') AS INT) AS [Minor]
        ,CAST(Parts.value(N'/x[3]', 'varchar(10)') AS INT) AS [Patch] 
        ,ISNULL(CAST(Parts.value(N'/x[4]', 'varchar(10)') AS INT), 0) AS [SR] 
    FROM
        SplitXml
)
SELECT TOP 1
    [version],
    modified
FROM
    SplitIntegers
ORDER BY
    [Major] DESC,
    [Minor] DESC,
    [Patch] DESC,
    [SR] DESC;", conn);
				reader = cmd.ExecuteReader();
				if (reader.Read())
				{
					dbVersion = reader.GetString(0);
                    dbUpdatedDate = reader.GetDateTime(1);
				}
				else
				{
					failureReason = "In der Tabelle 'tblVersion' ist keine Versionsnummer gespeichert.";
				}
			}
            catch (SqlException se)
            {
                if (se.Number == 208)
                {
                    // its an invalid object name error... 
                    dbVersion = "4.0.0.0";
                }
                else
                {
                    failureReason = se.ToString();
                }
                return;
            }
			catch (Exception e)
			{
				failureReason = e.ToString();
				return;
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
				if (cmd != null)
				{
					cmd.Dispose();
				}
				conn.Close();
			}
		}

		/// <summary>
		/// Used for DB version.
		/// Checks the DB is okay.
		/// </summary>
		/// <param name="compatibleDBVersions"></param>
		/// <returns></returns>
		public static bool Check(String[] compatibleDBVersions)
		{
			if (dbOK)
			{
				return dbOK;
			}

			if (dbVersion != null && !dbVersion.Equals("0.0.0.0"))
			{
				string theVersion = ReformatVersion(dbVersion);
				foreach (string otherVersion in compatibleDBVersions)
				{
					if (ReformatVersion(otherVersion).Equals(theVersion))
					{
						dbOK = true;
						return dbOK;
					}
					else
					{
						failureReason = "Die Version '" + dbVersion + "' der Datenbank ist inkompatibel zur Version der Business Objekte (" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "), welche die Version " + otherVersion + " benötigt.";
					}
				}
			}

			return dbOK;
		}

		/// <summary>
		/// Used for DB version.
		/// Gets whether the database is configured.
		/// </summary>
		public static bool DBPresent
		{
			get
			{
				return SqlConnString != "";
			}
		}

		/// <summary>
		/// Used for DB version.
		/// Gets the version string of the database (or empty if none).
		/// </summary>
		public static string DBVersion
		{
			get
			{
				if (string.IsNullOrEmpty(dbVersion))
				{
					FetchDatabaseVersion();
				}
				return dbVersion;
			}
		}

        /// <summary>
        /// Used for DB version.
        /// Gets the date of latest deployment of the database (DateTime.MinValue if none)
        /// </summary>
        public static DateTime DBUpdatedDate
        {
            get
            {
                if(!dbUpdatedDate.HasValue)
                {
                    FetchDatabaseVersion();
                }
                return dbUpdatedDate ?? DateTime.MinValue;
            }
        }

		/// <summary>
		/// Used for DB version.
		/// Defines DB version is ok.
		/// </summary>
		public static bool DBOk
		{
			get
			{
				return dbOK;
			}
		}

		/// <summary>
		/// Used for DB version.
		/// Gets the reason of a previous failure (empty string if none).
		/// </summary>
		public static string FailureReason
		{
			get
			{
				return failureReason;
			}
		}

		/// <summary>
		/// Used for DB version.
		/// Checks the version string is format accepted.
		/// </summary>
		/// <param name="version"></param>
		/// <returns></returns>
		private static string ReformatVersion(string version)
		{
			if (version == null)
			{
				throw new Exception("the version string is empty");
			}
			try
			{
				string[] versionParts = version.Split('.');
				// definition is that the versions are given with 3 numbers...
				if (versionParts.GetLength(0) < 3)
				{
					throw new Exception();
				}
				foreach (string v in versionParts)
				{
					int.Parse(v);
				}

				return versionParts[0].ToString() + "." + versionParts[1].ToString() + "." + versionParts[2].ToString();
			}
			catch
			{
				throw new Exception(string.Format("'{0}' is an incorrect db version string", version));
			}
		}
		#endregion

		/// <summary>
		/// creates a database connection - throws exception if database not properly configured
		/// </summary>
		/// <returns></returns>
		public static SqlConnection CreateConnection()
		{
			if (!DBPresent)
			{
				throw new Exception("database is not present");
			}
			SqlConnection conn = new SqlConnection(SqlConnString);
			if (VeldabexConfiguration.ServerEnvironment.UseSqlSetOptions.Boolean)
			{
				conn.StateChange += DbAccess.SqlConnection_StateChange;
			}
			return conn;
		}

		public static string GetSearchFilter(String searchTerm)
		{
			if (string.IsNullOrEmpty(searchTerm) || searchTerm.Equals("%"))
			{
				return null;
			}
			else if (searchTerm.Contains("%"))
			{
				return searchTerm;
			}
			else
			{
				return string.Format("%{0}%", searchTerm);
			}
		}


		/// <summary>
		/// Lazy Database Timer Access
		/// </summary>
		private static TimeSpan _iisSqlTimeSpan = new TimeSpan();

		private static DateTime _sqlTime;

		private static DateTime _iisTime;

		private static object _lockedObject = new object();


		public static DateTime GetDatabaseTime()
		{
			// if there is no connectionstring - then use a less expensive call
			if (string.IsNullOrEmpty(SqlConnString))
			{
				return DateTime.Now;
			}

			lock (_lockedObject)
			{
				DateTime now = DateTime.Now;
				if (now.Subtract(_iisTime).TotalSeconds > 60)
				{
					SqlConnection conn = null;
					SqlCommand cmd = null;
					SqlDataReader reader = null;

                    try
                    {
                        conn = new SqlConnection(SqlConnString);
                        conn.Open();
                        cmd = new SqlCommand("SELECT GETDATE()", conn);
                        reader = cmd.ExecuteReader();

                        if (reader.Read())
                        {
                            _sqlTime = reader.GetDateTime(0);
                        }

                        _iisSqlTimeSpan = _sqlTime.Subtract(now);
                        _iisTime = now;
                    }
                    catch (Exception e)
                    {
                        // Not relevant! Only used to reduce extensive use of the reader. Graceffull degradation... :-(
                        log.ErrorFormat("Get database time failed!", e);
                        failureReason = e.ToString();

                    }
					finally
					{
						if (reader != null)
						{
							reader.Close();
						}
						if (cmd != null)
						{
							cmd.Dispose();
						}
						conn.Close();
					}
				}
				return now.Add(_iisSqlTimeSpan);
			}
		}
	}
}
