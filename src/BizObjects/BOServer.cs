/*
 * Keeps an in-memory catalogue of server records loaded from the database, so a server can be
 * found by its id or by a string key made of its type and location. The static constructor runs
 * LoadServers once, which reads every stored row, adds a database row for each non-negative server
 * type that lacks one without a location, and then writes each such location-less entry back
 * through UpdateServer. CreateServer and UpdateServer each run one stored procedure, throw
 * DatabaseException on a nonzero result and close their connection in a finally block.
 * GetServerForUser reads the shared tables and never touches the database.
 */
#region Namespaces

using System;
using System.Data;
using System.Collections;
using Veldabex.BizObjects.Exceptions;
using Veldabex.Core.Globals;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Xml.Serialization;

#endregion

namespace Veldabex.BizObjects
{
  /// <summary>
  /// ATTENTION:
  /// If you add public properties or methods to this class please do not forget
  /// to add them to the interface definition in file <see cref="_ComClasses\_BOServer.cs"/>.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(true)]
  public sealed class BOServer
  {
    #region Static Methods

    /// <summary>
    /// Loads the Servers from the database.
    /// </summary>
    /// 
    /// <seealso cref="Veldabex.BizObjects.BOServer"/> 
    /// <seealso cref="Veldabex.Core.Globals.VeldabexServer"/>.
    private static void LoadServers()
    {
      // Returns at once when the tables already exist, so repeated calls do not query again.
      if (_servers != null) return;

      _servers = new Hashtable();
      _serversByTypeAndLocation = new Hashtable();

      String SPCallName;
      DataSet resultSet = null;
      Veldabex.DataAccess.DbAccess databaseAccess = new Veldabex.DataAccess.DbAccess();

      try
      {
        SPCallName = "sp_GetServers";

        int DBResult;
        // sp_GetServers takes no parameters; a nonzero return code is turned into a
        // DatabaseException.
        DBResult = databaseAccess.GetDataSetRows(out resultSet, SPCallName, new List<SqlParameter>());

        if (DBResult != 0)
          throw new DatabaseException(SPCallName, DBResult);

        VeldabexServer server = null;

        //Create servers configured in database
        foreach (DataRow dr in resultSet.Tables[0].Rows)
        {
          Guid id = (Guid)dr["id"];
          VeldabexServer.ServerType type = (VeldabexServer.ServerType)dr["type"];
          // Locations are lowercased so that keys built from them match regardless of stored
          // casing, and DBNull columns become null strings.
          String location = DBNull.Value.Equals(dr["location"]) ? null : dr["location"].ToString().ToLower();
          String url = DBNull.Value.Equals(dr["url"]) ? null : dr["url"].ToString();
          String unc = DBNull.Value.Equals(dr["unc"]) ? null : dr["unc"].ToString();
          String description = DBNull.Value.Equals(dr["description"]) ? null : dr["description"].ToString();
          String uncReplication = DBNull.Value.Equals(dr["uncReplication"]) ? null : dr["uncReplication"].ToString();

          server = new VeldabexServer(id, type, location, url, unc, description, uncReplication);
          // A later row with the same id replaces the earlier entry.
          _servers[id] = server;

          // The key is the type name, an underscore, then the lowercased location; a row with
          // location "MAIN" gets a key ending in "_main", while a null or empty location both give
          // the bare "TYPE_" form, so such rows overwrite each other.
          String key = type.ToString() + "_";
          if (location != null)
            key += location;

          _serversByTypeAndLocation[key] = server;
        }
        //Instantiate each server
        foreach (VeldabexServer.ServerType t in Enum.GetValues(typeof(VeldabexServer.ServerType)))
        {
          String key = t.ToString() + "_";

          //do not create new entry since we want to UNDEFINED server be set for null (when mandator is not specified)
          if (!_serversByTypeAndLocation.Contains(key) && t >= 0)
          {
            server = new VeldabexServer(Guid.Empty, t, "", null, null, "automatically created", null);
            // The generated id returned by sp_CreateServer replaces Guid.Empty before the server
            // is stored, and the row is created with an empty location.
            server.Id = CreateServer(t, "", server.Url, server.Unc, server.Description, server.UncReplication);
            log.DebugFormat("Created new server of type {0}, url: {1}, unc: {2}, description: {3}", t, server.Url, server.Unc, server.Description);

            _servers[server.Id] = server;
            _serversByTypeAndLocation[key] = server;
          }
        }

        // Second pass: every location-less server of a non-negative type, whether loaded or just
        // created, has its url, unc, description and replication path written back to its row.
        foreach (VeldabexServer.ServerType t in Enum.GetValues(typeof(VeldabexServer.ServerType)))
        {
          server = (VeldabexServer)_serversByTypeAndLocation[t.ToString() + "_"];

          if (server != null && t >= 0)
          {
            UpdateServer(server.Id, server.Url, server.Unc, server.Description, server.UncReplication);
            log.DebugFormat("Updated server '{0}' ({1}) with {2}", server.Description, server.Id, server.Url);
          }
        }
      }
      finally
      {
        // The data set and connection are released even when the procedure or a row cast throws.
        if (resultSet != null) resultSet.Dispose();
        databaseAccess.CloseConnection();
      }
    }

    public static Guid CreateServer(
      VeldabexServer.ServerType serverType, string location, string url, string unc, string description, string uncReplication)
    {
      string SPCallName = "sp_CreateServer";
      List<SqlParameter> parameters = new List<SqlParameter>();
      parameters.Add(new SqlParameter("@type", (int)serverType));
      parameters.Add(new SqlParameter("@location", location));
      // A null string becomes an NVarChar parameter with no value set instead of one carrying the
      // string.
      parameters.Add(url != null ? new SqlParameter("@url", url) : new SqlParameter("@url", System.Data.SqlDbType.NVarChar));
      parameters.Add(unc != null ? new SqlParameter("@unc", unc) : new SqlParameter("@unc", System.Data.SqlDbType.NVarChar));
      parameters.Add(description != null ? new SqlParameter("@description", description) : new SqlParameter("@description", System.Data.SqlDbType.NVarChar));
      parameters.Add(uncReplication != null ? new SqlParameter("@uncReplication", uncReplication) : new SqlParameter("@uncReplication", System.Data.SqlDbType.NVarChar));

      DataSet resultSet = null;
      Veldabex.DataAccess.DbAccess databaseAccess = new Veldabex.DataAccess.DbAccess();

      try
      {
        int DBResult = databaseAccess.GetDataSetRows(out resultSet, SPCallName, parameters);

        if (DBResult != 0)
          throw new DatabaseException(SPCallName, DBResult);

        // The new server id is read from the first column of the first result row.
        return (Guid)resultSet.Tables[0].Rows[0][0];
      }
      finally
      {
        if (resultSet != null) resultSet.Dispose();
        if (databaseAccess != null) databaseAccess.CloseConnection();
      }
    }
    /// <summary>
    /// Changes only url, unc, description and replication path; type and location are not passed.
    /// </summary>
    public static void UpdateServer(Guid id, string url, string unc, string description, string uncReplication)
    {
      string SPCallName = "sp_UpdateServer";
      List<SqlParameter> parameters = new List<SqlParameter>();
      parameters.Add(new SqlParameter("@id", id));
      parameters.Add(url != null ? new SqlParameter("@url", url) : new SqlParameter("@url", System.Data.SqlDbType.NVarChar));
      parameters.Add(unc != null ? new SqlParameter("@unc", unc) : new SqlParameter("@unc", System.Data.SqlDbType.NVarChar));
      parameters.Add(description != null ? new SqlParameter("@description", description) : new SqlParameter("@description", System.Data.SqlDbType.NVarChar));
      parameters.Add(uncReplication != null ? new SqlParameter("@uncReplication", uncReplication) : new SqlParameter("@uncReplication", System.Data.SqlDbType.NVarChar));

      DataSet resultSet = null;
      Veldabex.DataAccess.DbAccess databaseAccess = new Veldabex.DataAccess.DbAccess();

      try
      {
        int DBResult = databaseAccess.GetDataSetRows(out resultSet, SPCallName, parameters);

        if (DBResult != 0)
          throw new DatabaseException(SPCallName, DBResult);
      }
      finally
      {
        if (resultSet != null) resultSet.Dispose();
        if (databaseAccess != null) databaseAccess.CloseConnection();
      }
    }

    #endregion

    #region Variables

    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BOServer));

    /// <summary>
    /// Loaded servers.
    /// </summary>
    private static Hashtable _servers = null;
    /// <summary>
    /// Keyed by strings of the form type name plus underscore plus lowercased location.
    /// </summary>
    private static Hashtable _serversByTypeAndLocation = null;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes the BOServer class
    /// </summary>
    /// 
    /// <seealso cref="Veldabex.Core.Globals.VeldabexServer"/> 
    /// <seealso cref="Veldabex.BizObjects.BOServer"/>
    static BOServer()
    {
      // Runs before the first use of any static member, so the first call to GetServerForUser
      // triggers the database load; an exception thrown here surfaces as a
      // TypeInitializationException.
      LoadServers();
    }

    #endregion

    #region Methods

    public static VeldabexServer GetServerForUser(VeldabexServer.ServerType serverType, AppUser appUser)
    {
            
      // UNDEFINED is answered with null before any table lookup.
      if (serverType == VeldabexServer.ServerType.UNDEFINED)
      {
        return null;
      }
      else if (appUser == null)
      {
        // Without a user only the location-less entry for the type is returned, or null when none
        // exists.
        return (VeldabexServer)_serversByTypeAndLocation[serverType.ToString() + "_"];
      }
      else
      {
        string key = serverType.ToString() + "_";

        // Hashtable returns null for a missing key, which is what lets the following null check
        // fall back.
        VeldabexServer returnedServer = (VeldabexServer)_serversByTypeAndLocation[key];

        //if no proper server with location is found -> check if there is a server without specified location. if yes use this one.
        if (returnedServer == null)
        {
          returnedServer = (VeldabexServer)_serversByTypeAndLocation[serverType.ToString() + "_"];
        }

        return returnedServer;
      }
    }

    #endregion
  }
}
