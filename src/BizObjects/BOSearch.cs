#region Namespaces

using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Web;
using WELRODOR.Utils;
using Veldabex.Core.Enums;
using Veldabex.Core.Globals;

#endregion

namespace Veldabex.BizObjects {
  /// <summary>
  /// ATTENTION:
  /// If you add public properties or methods to this class please do not forget
  /// to add them to the interface definition in file <see cref="_ComClasses\_BOSearch.cs"/>.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(true)]
  public class BOSearch
  {
    /// <summary>
    /// A null item_id sends no parameters at all, so the procedure decides what to delete. The
    /// connection is closed in the finally block even if the call throws.
    /// </summary>
    public static void DeleteSearchResultsPhysical(Guid? item_id = null)
    {
      List<SqlParameter> parameters = new List<SqlParameter>();
      if (item_id.HasValue)
        parameters.Add(new SqlParameter("@item_id", item_id.Value));

      Veldabex.DataAccess.DbAccess databaseAccess = new Veldabex.DataAccess.DbAccess();
      try
      {
        // The scalar result is ignored. Only a thrown exception shows that the call failed.
        databaseAccess.ExecuteScalar("sp_DeleteSearchResultsPhysical", parameters);
      }
      finally
      {
        databaseAccess.CloseConnection();
      }
    }
    ///This is the escape character glossary for LIKE predicates 
    internal const string ESCAPECHARS = "%_[]^";
    ///Format string for escaping LIKE predicate special chars
    internal const string LIKELITERALESCAPE = @"[{0}]";

    /// <summary>only use with LIKE predicates - unescape special chars for simple LIKE predicates!</summary>
    internal static string CleanUpSearchValue(string searchValue)
    {
      // Null and empty input come back unchanged, so a null element of a search list stays null
      // here.
      if ((searchValue == null) || (searchValue.Length == 0))
        return searchValue;

      //we need to escape % _ [ ] ^ for LIKEs
      StringBuilder sql = new StringBuilder(searchValue.Length);
      // Each special character adds two bytes to the output. For example, "50%_a" becomes
      // "50[%][_]a".
      for (int i = 0; i < searchValue.Length; ++i)
      {
        // Every character from ESCAPECHARS is wrapped in brackets so LIKE matches it literally.
        // Other characters are copied as they are.
        if (ESCAPECHARS.IndexOf(searchValue[i]) >= 0)
        {
          //contains predicate special char -> need to escape
          sql.Append(String.Format(LIKELITERALESCAPE, (char)searchValue[i]));
        }
        else
        {
          sql.Append(searchValue[i]);
        }
      }
      return sql.ToString();
    }

    /// <summary>
    /// Performs a search in the database and returns a DataTable to show suggestions in the suggest textbox
    /// </summary>
    /// <param name="user">the app user to perform the search for</param>
    /// <param name="searchId">search_id identifying the search results in the database</param>
    /// <param name="searchValues">list of strings - one query per search value!</param>
    /// <param name="itemTypes">list of integers representing the item types (reference in datatable epxa_item)</param>
    /// <param name="multiMandator">perform a search over all mandators of the system?</param>
    /// <param name="maxRecords">maximal count of items to return as suggestions</param>
    /// <returns></returns>
    public static DataTable SearchSuggestionResult(AppUser user, ref Guid searchId, List<string> searchValues, List<int> itemTypes, bool multiMandator, int maxRecords)
    {
      DataSet resultSet = null;
      
      // searchId is passed by ref, so the caller gets back the new id when it sent Guid.Empty.
      if (searchId.Equals(Guid.Empty))
        searchId = Guid.NewGuid();

      //Prepare the parameter list for the database stored procedure
      List<SqlParameter> parameters = new List<SqlParameter>();
      parameters.Add(new SqlParameter("@user_id", user.UserId));
      parameters.Add(new SqlParameter("@mandator_id", user.MandantId));
      parameters.Add(new SqlParameter("@multiMandator", multiMandator));
      parameters.Add(Veldabex.DataAccess.DbUtil.Param("@searchTypes", itemTypes));//where are only leaf items returned
      parameters.Add(new SqlParameter("@search_id", searchId));
      parameters.Add(new SqlParameter("@cachingTimeSpan", user.Mandator.SearchRateTime));
      parameters.Add(new SqlParameter("@searchSuggestion", 1));
      parameters.Add(new SqlParameter("@searchSuggestionCount", maxRecords));

      // With a null or empty list the @searchValues parameter is not sent at all.
      if (searchValues != null && searchValues.Count > 0)
      {
        List<string> results = new List<string>();
        foreach (string searchValue in searchValues)
        {
          // Elements must not be null, because Trim is called on the raw value below.
          results.Add(CleanUpSearchValue(searchValue));
          //perform additional "leaniency search" to find results with html codes in eg item titles
          //for example search for "i" must not find this because it is part of "Quiz"
          //but because we need to find also results with html codes such as "&lt;p&gt;Title&lt;/p&gt;" we need this additional search
          //html encode and check if different to original -> searching for explicit coded items
          string encodedSearchValue = HttpUtility.HtmlEncode(searchValue);
          // The encoded variant is added as it is, without the LIKE escaping applied above. It is
          // added only when it differs from the raw value after trimming. For example, "a<b" adds
          // "a&lt;b".
          if (!searchValue.Trim().Equals(encodedSearchValue.Trim()))
            results.Add(encodedSearchValue);
          //search for Umlaute
          encodedSearchValue = HtmlStringTools.HtmlEncodeNamed(searchValue);
          // The two encoded variants are not compared with each other, so the same string can be
          // added twice.
          if (!searchValue.Trim().Equals(encodedSearchValue.Trim()))
            results.Add(encodedSearchValue);
        }

        //note: this will generate a database query with a WHERE clause which is a list of several LIKEs ANDed (['@ItemTitle'#0] LIKE '%searchValue0%' AND ['@ItemTitle'#1] LIKE '%searchValue1%' AND...)
        parameters.Add(Veldabex.DataAccess.DbUtil.Param("@searchValues", results));
      }

      /////Perform database search
      Veldabex.DataAccess.DbAccess databaseAccess = new Veldabex.DataAccess.DbAccess();
      try
      {
        // Any non-zero return yields null rather than an exception, and searchId then keeps the
        // value sent.
        int rowsAffected = databaseAccess.GetDataSetRows(out resultSet, "sp_Search90SimpleData", parameters);
        if (rowsAffected != 0)
          return null;


        // The first table is returned even when it has no rows. searchId is only overwritten when
        // a row exists.
        if (resultSet.Tables.Count > 0)
        {
          if (resultSet.Tables[0].Rows.Count > 0)
          {
            //get BACK search ID that is gererated in the procedure (if stays same actually we sent it!)
            searchId = Guid.Parse(resultSet.Tables[0].Rows[0]["search_id"].ToString());
          }
          return resultSet.Tables[0];
        }
      }
      finally
      {
        databaseAccess.CloseConnection();
      }

      // Reached only when the procedure returned no tables.
      return null;
    }

	
	private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BOSearch));
    /// <summary>
    /// Returns true only when the procedure reports stored results that need no recalculation.
    /// searchId is in/out, as in SearchSuggestionResult.
    /// </summary>
    public static bool SearchSimpleData(AppUser user, ref Guid searchId /*InOut*/, List<string> searchValues, List<int> itemTypes, bool multiMandator)
    {
      bool resultsAlreadyExist = false;
      if (searchId.Equals(Guid.Empty))
        searchId = Guid.NewGuid();

      //Prepare the parameter list for the database stored procedure
      List<SqlParameter> parameters = new List<SqlParameter>();
      parameters.Add(new SqlParameter("@user_id", user.UserId));
      parameters.Add(new SqlParameter("@language_id", user.LanguageId));
      parameters.Add(new SqlParameter("@mandator_id", user.MandantId)); 
      parameters.Add(new SqlParameter("@multiMandator", multiMandator)); 
      parameters.Add(Veldabex.DataAccess.DbUtil.Param("@searchTypes", itemTypes)); //where are only leaf items returned
      parameters.Add(new SqlParameter("@search_id", searchId));
      parameters.Add(new SqlParameter("@cachingTimeSpan", user.Mandator.SearchRateTime));

      if (searchValues != null && searchValues.Count > 0)
      {
        List<string> results = new List<string>();
        foreach (string searchValue in searchValues)
        {
          results.Add(CleanUpSearchValue(searchValue));
          //perform additional "leaniency search" to find results with html codes in eg item titles
          //e.g. for search value "i" must not find this because it is part of "Quiz"
          //but because we need to find also results with html codes such as "&lt;p&gt;Title&lt;/p&gt;" we need this additional search
          //html encode and check if different to original -> searching for explicit coded items

          // HTML Encode
          string encodedSearchValue = HttpUtility.HtmlEncode(searchValue);
          if (!searchValue.Trim().Equals(encodedSearchValue.Trim()))
            results.Add(encodedSearchValue);
          
          // Search for umlaute/here in HTML &quot;(double quote) and &apos; (single qoute)
          encodedSearchValue = HtmlStringTools.HtmlEncodeNamed(searchValue);
          if (!searchValue.Trim().Equals(encodedSearchValue.Trim()))
            results.Add(encodedSearchValue);
        }
        //note: this will generate a database query with a WHERE clause which is a list of several LIKEs ANDed (['@ItemTitle'#0] LIKE '%searchValue0%' AND ['@ItemTitle'#1] LIKE '%searchValue1%' AND...)
        parameters.Add(Veldabex.DataAccess.DbUtil.Param("@searchValues", results));
      }

      // GetHashCode on an int-based enum gives its numeric value, so the flag combination is sent.
      // For example, DATABASE | FILESYSTEM is sent as 3.
      parameters.Add(new SqlParameter("@searchMode", user.Mandator.SearchMechanism.GetHashCode()));

      //Perform database search
      Veldabex.DataAccess.DbAccess databaseAccess = new Veldabex.DataAccess.DbAccess();
      try
      {
        DataSet ds;
        int rowsAffected = databaseAccess.GetDataSetRows(out ds, "sp_Search90", parameters);

        // On a non-zero status or no rows, searchId stays as sent and resultsAlreadyExist stays
        // false.
        if (rowsAffected == 0 && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
        {
          //get BACK search ID that is generated in the procedure (if stays same actually we sent it!)
          searchId = Guid.Parse(ds.Tables[0].Rows[0]["search_id"].ToString());
          // Only the exact string "0" counts as existing results. DBNull or any other value means
          // the search is recalculated.
          resultsAlreadyExist = ds.Tables[0].Rows[0]["recalculateSearch"].ToString() == "0";
        }
        
      }
      finally
      {
        databaseAccess.CloseConnection();
      }

      // Runs after the database connection is closed. The Guid.Empty check covers a procedure that
      // returns an empty search_id.
      if (user.Mandator.SearchMechanism.HasFlag(SearchMechanism.FILESYSTEM) && searchId != Guid.Empty && !resultsAlreadyExist)
      {
        log.InfoFormat("Performing Search via SEARCHSERVICE with search_id '{0}'", searchId.ToString());
        // The raw search values are passed here, not the escaped and encoded list sent to the
        // database.
        BOIndexSearch.GetSearchResult(user, searchId, searchValues, itemTypes);
      }

      return resultsAlreadyExist;
    }

    /// <summary>
    /// Get search result
    /// </summary>
    /// <param name="user"></param>
    /// <param name="searchId"></param>
    /// <returns></returns>
    public static DataSet SearchResults(
      AppUser user, 
      Guid searchId, 
      bool calculateRanking, 
      List<int> filterIconTypes, 
      SearchContentType searchContentType, 
      int? cursorPos, int recordsPerPage, 
      out int recordsInDatabase,
      SearchEducationTimeType searchEducationTimeType = SearchEducationTimeType.All)
    {

      // Set before any return, so a null result leaves recordsInDatabase at 0.
      recordsInDatabase = 0;
      //returns table epxa-itemtype-title-definition-content-TopicId-TopicType
      List<SqlParameter> parameters = new List<SqlParameter>() {
        new SqlParameter("@language_id", user.LanguageId),
        new SqlParameter("@search_id", searchId),
      };

      // A null cursorPos omits the parameter entirely.
      if (cursorPos.HasValue)
        parameters.Add(new SqlParameter("@cursorPos", cursorPos));
      parameters.Add(new SqlParameter("@recordsPerPage", recordsPerPage));
      // Sent as 0 and read back after the call through GetOutParam.
      SqlParameter recordsInDatabaseparam = new SqlParameter("@recordsInDatabase", recordsInDatabase);
      recordsInDatabaseparam.Direction = ParameterDirection.InputOutput;
      parameters.Add(recordsInDatabaseparam);
      if (calculateRanking)
        parameters.Add(new SqlParameter("@calculateRank", 1));
      parameters.Add(new SqlParameter("@contentType", (int)searchContentType));
      parameters.Add(new SqlParameter("@educationTime", (int)searchEducationTimeType));

      //Add Search type symbols for the quick filter (eg. Content, SCORM, Course, Topic, Question, Media, Tests)
      if (filterIconTypes != null && filterIconTypes.Count > 0)
      {
        // The caller's list is passed on directly.
        List<int> results = filterIconTypes;
        parameters.Add(Veldabex.DataAccess.DbUtil.Param("@searchTypes", results));
      }

      //Perform database search
      Veldabex.DataAccess.DbAccess databaseAccess = new Veldabex.DataAccess.DbAccess();
      DataSet ds;
      try
      {
        int rowsAffected = databaseAccess.GetDataSetRows(out ds, "sp_Search90RequestEntries", parameters);
        if (rowsAffected != 0)
          return null;
        // The procedure must set the output value. DBNull turns into an empty string, and
        // Int32.Parse then throws.
        recordsInDatabase = Int32.Parse(databaseAccess.GetOutParam("@recordsInDatabase").ToString());

      }
      finally
      {
        databaseAccess.CloseConnection();
      }
      return ds;
    }

    /// <summary>
    /// Returns null on a non-zero status, like the other search reads.
    /// </summary>
    public static DataSet GetThemeChildItems(Guid searchId, Guid themeId)
    {
      //returns table epxa-itemtype-title-definition-content-TopicId-TopicType
      List<SqlParameter> parameters = new List<SqlParameter>() {
        new SqlParameter("@search_id", searchId),
        new SqlParameter("@item_id", themeId)
      };

      Veldabex.DataAccess.DbAccess databaseAccess = new Veldabex.DataAccess.DbAccess();
      DataSet ds;
      try
      {
        int rowsAffected = databaseAccess.GetDataSetRows(out ds, "sp_Search90RequestChildEntriesThemes", parameters);
        if (rowsAffected != 0)
          return null;
      }
      finally
      {
        databaseAccess.CloseConnection();
      }
      return ds;
    }



    #region inner class SearchCategorie
    public sealed class SearchCategorie
    {
      public SearchCategorie() { }

      /// <summary>
      /// The weights step down by a factor of ten: Title 1000, Description 100, Attribute 10,
      /// Special 1, Index 0.1.
      /// </summary>
      private const double Title = 1000.0;
      private const double Description = 100.0;
      private const double Attribute = 10.0;
      private const double Special = 1.0;
      private const double Index = 0.1;

      /// <summary>
      /// A new dictionary is built on every get, so a caller can change it without affecting
      /// others.
      /// </summary>
      public static Dictionary<string, double> Definition
      {
        get
        {
          return new Dictionary<string, double>()
          {
            { "Title", Title },
            { "Description", Description },
            { "Attribute", Attribute },
            { "Special", Special },
            { "Index", Index }
          };
        }
      }
    }
    #endregion

    #region inner class ResultItem

    public class ResultItem
    {
      /// <summary>
      /// New items start as assigned, with an empty SubItems list and all block conditions false.
      /// </summary>
      public ResultItem()
      {
        SubItems = new List<SubResultItem>();
        IconCSS = "LD_SearchDetails_SearchItems";
        IsAssigned = true;
        Blocked = new BlockConditions();
      }

      public bool HasSubItems { get; set; }

      public Guid Id { get; set; }

      public string TitleForLearner { get; set; }

      public string Type { get; set; }

      public string Description { get; set; }

      public string IconCSS { get; set; }

      public string Link { get; set; }

      public string Icon { get; set; }

      public bool IsAssigned { get; set; }

      public int ResultNumber { get; set; }

      public BlockConditions Blocked { get; set; }

      public string Rank { get; set; }

      public string TimeInfo { get; set; }

      /// <summary>
      /// The setter is private, but the list itself can still be changed.
      /// </summary>
      public List<SubResultItem> SubItems { get; private set; }

      public string IconToolTip { get; set; }

      public class BlockConditions
      {
        public bool TimeRestriction { get; set; }

        public bool LearningRecommendation { get; set; }

        public bool Precondition { get; set; }

        public bool ModuleTimeRestriction { get; set; }

        public bool MaxTestExecutions { get; set; }

        public VoluntaryOverrideTrigger ModuleReadyForVoluntaryOverride { get; set; }

        public bool ModulePrecondition { get; set; }

        public BlockConditions() { }

        public BlockConditions(DataRow searchResultRow)
        {
          // A flag is true only when the column's string form is exactly "1". DBNull and "0" give
          // false.
          Precondition = searchResultRow["blockedPrecondition"].ToString().Equals("1");
          ModuleTimeRestriction = searchResultRow["blockedModuleTimeRestriction"].ToString().Equals("1");
          LearningRecommendation = searchResultRow["blockedLearningRecommendation"].ToString().Equals("1");
          TimeRestriction = searchResultRow["blockedTimeRestriction"].ToString().Equals("1");
          MaxTestExecutions = searchResultRow["blockedMaximumExecutions"].ToString().Equals("1");
          // This is an unboxing cast, so the column must hold a non-null value of the enum's
          // underlying type, or it throws.
          ModuleReadyForVoluntaryOverride = (VoluntaryOverrideTrigger)(searchResultRow["blockedModuleReadyForVoluntaryOverride"]);
          ModulePrecondition = CommonHelper.GetBool(searchResultRow["isBlockedByModulePrecondition"], false);            
        }

        /// <summary>
        /// Check if an item is blocked, but ignore item blocked by test precondition if LR check is turned off for the mandator
        /// </summary>
        /// <param name="Mandator"></param>
        /// <returns></returns>
        public bool IsBlocked(Mandator Mandator)
        {
          // LearningRecommendation blocks only when the mandator has CheckLRbeforeExecution set.
          // Every other flag, and any override trigger other than None, blocks on its own.
          return TimeRestriction || (Mandator.CheckLRbeforeExecution && LearningRecommendation) || Precondition || ModuleTimeRestriction || MaxTestExecutions || ModuleReadyForVoluntaryOverride != VoluntaryOverrideTrigger.None || ModulePrecondition;

        }
      }
    }

    public class SubResultItem
    {
      public string Title { get; set; }

      public string Link { get; set; }

      public string BlockedCSS { get; set; }
    }
    #endregion

    /// <summary>
    /// Sent to the database as (int) in SearchResults, so reordering members changes the values
    /// stored.
    /// </summary>
    public enum SearchContentType
    {
      All,
      AssignedContent,
      BookedContent,
      BookableContent,
    }
    
    /// <summary>
    /// Sent as (int) as well, so member order is the value the procedure receives.
    /// </summary>
    public enum SearchEducationTimeType
    {
      All,
      CanReceive,
      CanNotReceive
    }
    
    /// <summary>
    /// The values are distinct bits, so both mechanisms together give 3. SearchSimpleData tests
    /// FILESYSTEM with HasFlag.
    /// </summary>
    [Flags]
    public enum SearchMechanism
    {
      DATABASE = 1,
      FILESYSTEM = 2
    }
  }
}
