#region Namespaces

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Veldabex.BizObjects.Exceptions;
using Veldabex.DataAccess;

#endregion

namespace Veldabex.BizObjects
{
  /// <summary>
  /// Full text search in the content files of the items (search mechanism FILESYSTEM).
  /// The hits are stored as search results of the given search, ranked as "Index" hits.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(true)]
  public static class BOIndexSearch
  {
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BOIndexSearch));

    /// <summary>File types whose content is searched as text.</summary>
    private static readonly string[] IndexedExtensions = { ".htm", ".html", ".xhtml", ".xml", ".txt", ".csv", ".json", ".js", ".css" };

    /// <summary>
    /// Searches the content files of the items of the user's mandator for all search values
    /// and adds the items found to the search results of <paramref name="searchId"/>.
    /// </summary>
    /// <returns>count of items found</returns>
    public static int GetSearchResult(AppUser user, Guid searchId, List<string> searchValues, List<int> itemTypes)
    {
      if (user == null)
        throw new ArgumentNullException("user");

      List<string> values = (searchValues ?? new List<string>()).Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v.Trim()).ToList();
      if (values.Count == 0)
        return 0;

      HashSet<Guid> foundItems = new HashSet<Guid>();
      foreach (KeyValuePair<Guid, string> file in GetIndexFiles(user.MandantId, itemTypes))
      {
        if (foundItems.Contains(file.Key))
          continue;

        if (FileContainsAll(file.Value, values))
          foundItems.Add(file.Key);
      }

      if (foundItems.Count > 0)
        SaveSearchResults(user.UserId, searchId, foundItems);

      log.DebugFormat("Index search '{0}' found {1} items", searchId, foundItems.Count);
      return foundItems.Count;
    }

    /// <summary>
    /// Returns the content files (item id, physical path) of the items of the mandator.
    /// </summary>
    private static List<KeyValuePair<Guid, string>> GetIndexFiles(Guid mandatorId, List<int> itemTypes)
    {
      const string sp = "sp_Search90GetIndexFiles";
      List<SqlParameter> parameters = new List<SqlParameter>();
      parameters.Add(new SqlParameter("@mandator_id", mandatorId));
      parameters.Add(DbUtil.Param("@searchTypes", itemTypes ?? new List<int>()));

      List<KeyValuePair<Guid, string>> files = new List<KeyValuePair<Guid, string>>();
      DataSet ds = null;
      DbAccess databaseAccess = new DbAccess();
      try
      {
        int result = databaseAccess.GetDataSetRows(out ds, sp, parameters);
        if (result != 0)
          throw new DatabaseException(sp, result);

        if (ds.Tables.Count > 0)
        {
          foreach (DataRow row in ds.Tables[0].Rows)
          {
            if (row["item_id"] == DBNull.Value || row["filePath"] == DBNull.Value)
              continue;
            files.Add(new KeyValuePair<Guid, string>((Guid)row["item_id"], row["filePath"].ToString()));
          }
        }
      }
      finally
      {
        if (ds != null) ds.Dispose();
        databaseAccess.CloseConnection();
      }
      return files;
    }

    /// <summary>
    /// True if the text file contains every search value (case insensitive), as the database search ANDs its values.
    /// </summary>
    private static bool FileContainsAll(string path, List<string> values)
    {
      if (string.IsNullOrEmpty(path))
        return false;

      string extension = Path.GetExtension(path).ToLowerInvariant();
      if (!IndexedExtensions.Contains(extension))
        return false;

      try
      {
        if (!File.Exists(path))
          return false;

        string content = File.ReadAllText(path);
        string decoded = System.Web.HttpUtility.HtmlDecode(content);
        return values.All(v => content.IndexOf(v, StringComparison.OrdinalIgnoreCase) >= 0
          || decoded.IndexOf(v, StringComparison.OrdinalIgnoreCase) >= 0);
      }
      catch (IOException ex)
      {
        log.WarnFormat("Index search could not read '{0}': {1}", path, ex.Message);
      }
      catch (UnauthorizedAccessException ex)
      {
        log.WarnFormat("Index search could not read '{0}': {1}", path, ex.Message);
      }
      return false;
    }

    private static void SaveSearchResults(int userId, Guid searchId, IEnumerable<Guid> itemIds)
    {
      const string sp = "sp_Search90AddIndexResults";
      List<SqlParameter> parameters = new List<SqlParameter>();
      parameters.Add(new SqlParameter("@user_id", userId));
      parameters.Add(new SqlParameter("@search_id", searchId));
      parameters.Add(DbUtil.Param("@item_ids", itemIds));
      parameters.Add(new SqlParameter("@rank", BOSearch.SearchCategorie.Definition["Index"]));

      DbAccess databaseAccess = new DbAccess();
      try
      {
        int result = databaseAccess.Execute(sp, parameters);
        if (result != 0)
          throw new DatabaseException(sp, result);
      }
      finally
      {
        databaseAccess.CloseConnection();
      }
    }
  }
}
