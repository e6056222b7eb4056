using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Runtime.InteropServices;

using log4net;
using Veldabex.DataAccess;
using Veldabex.BizObjects.ThemeImport;
using Exceptions = Veldabex.BizObjects.Exceptions;

namespace Veldabex.BizObjects
{

	[ComVisible( true )]
	public class BOLom
	{
		private static readonly ILog log = LogManager.GetLogger( typeof( BOLom ) );

		public static readonly Guid LOM_ID_DESCRIPTION = new Guid( "D08B4039-76D3-4661-AF0F-03551B2CD07B" );
		public static readonly Guid LOM_ID_GENERAL = new Guid( "213A4ABD-0E00-4671-82C1-EF915B034204" );

		public static void DoGetLOMMetaData( string LGTitle, Guid theme_id, Int32 language_id , string strLOMTag, out string strData, out string strLOMID )
		{
			DbAccess dbAccess = new DbAccess();

			// The outputs are set before the try because the catch swallows every failure; callers
			// then get empty strings, never null.
			strData = string.Empty;
			strLOMID = string.Empty;

			try
			{
				strData = string.Empty;
				strLOMID = string.Empty;

				List<SqlParameter> paramList = new List<SqlParameter>();
				paramList.Add( new SqlParameter( "@LGTitel", LGTitle ) );
				paramList.Add( new SqlParameter( "@KSGUID", theme_id ) );
				paramList.Add( new SqlParameter( "@LOMTag", strLOMTag ) );
				paramList.Add( new SqlParameter( "@LanguageID", language_id ) );
				paramList.Add( new SqlParameter( "@ManifesttagId", BOThemeManifest.ManifestTags["general"] ) );

				DataSet ds = null;
				dbAccess.GetDataSetRows( out ds, "sp_GetLOMMetaData", paramList );
				if ( ds != null )
				{
					if ( ds.Tables.Count > 0 )
					{
						DataTable table = ds.Tables[0];

						if ( table != null && table.Rows.Count > 0 )
						{
							DataRow row = table.Rows[0];
							strData = row["Data"].ToString();
							strLOMID = row["LOMID"].ToString();
						}
					}
				}
			}
			catch
			{

			}
			finally
			{
				// Runs on success and on a swallowed exception alike.
				dbAccess.CloseConnection();
			}
		}

		/// <summary>
		/// Get the LOM meta data for the theme
		/// </summary>
		/// <param name="theme_id"></param>
		/// <param name="lom_id"></param>
		/// <param name="parent_lom_id"></param>
		/// <returns></returns>
		public static string GetLOMMetadataForTheme( Guid theme_id, Guid lom_id, Guid parent_lom_id )
		{
			//Prepare parameters
			List<SqlParameter> paramList = new List<SqlParameter>();

			//Required
			paramList.Add( new SqlParameter( "@theme_id", theme_id ) );
			paramList.Add( new SqlParameter( "@lom_id", lom_id ) );

			//Optional
			if ( !parent_lom_id.Equals( Guid.Empty ) )
			{
				paramList.Add( new SqlParameter( "@parent_lom_id", parent_lom_id ) );
			}
			else
			{
				// Guid.Empty is sent as a typed parameter with no value instead of the empty GUID.
				paramList.Add( new SqlParameter( "@parent_lom_id", SqlDbType.UniqueIdentifier ) );
			}

			//Execute Stored Procedure
			DbAccess dbAccess = new DbAccess();
			try
			{
				DataSet ds;
				int result = dbAccess.GetDataSetRows( out ds, "sp_GetLOMMetadataForTheme", paramList );
				// Any non-zero return code from the procedure is raised as a DatabaseException
				// rather than treated as no data.
				if ( 0 != result )
				{
					throw new Exceptions.DatabaseException( "sp_GetLOMMetadataForTheme", result );
				}

				//Get LOM data info
				if ( null == ds || null == ds.Tables || null == ds.Tables[0].Rows || ds.Tables[0].Rows.Count == 0 )
				{
					//No records
					return null;
				}

				//Return the data field
				return ds.Tables[0].Rows[0]["data"].ToString();
			}
			finally
			{
				dbAccess.CloseConnection();
			}
		}

		/// <summary>
		/// Assigns the given metadata specified to the assigned content identifiers. Also sets LOM for certain structures.
		/// </summary>
		/// <param name="theme_id"></param>
		/// <param name="themestructure_id"></param>
		/// <param name="lom_id"></param>
		/// <param name="parent_lom_id"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public static bool SetMetadataForTheme( Guid theme_id, Guid themestructure_id, Guid lom_id, Guid parent_lom_id, string data )
		{
			//set up the stored procedure
			string sp_name = "sp_UpdateLOMMetadata";

			//Prepare parameters
			var paramList = new List<SqlParameter>();

			//Required
			paramList.Add( new SqlParameter( "@theme_id", theme_id ) );

			//Optional
			if ( !themestructure_id.Equals( Guid.Empty ) )
			{
				paramList.Add( new SqlParameter( "@themestructure_id", themestructure_id ) );
			}
			else
			{
				paramList.Add( new SqlParameter( "@themestructure_id", SqlDbType.UniqueIdentifier ) );
			}

			paramList.Add( new SqlParameter( "@lom_id", lom_id ) );

			if ( !parent_lom_id.Equals( Guid.Empty ) )
			{
				paramList.Add( new SqlParameter( "@parent_lom_id", parent_lom_id ) );
			}
			else
			{
				paramList.Add( new SqlParameter( "@parent_lom_id", SqlDbType.UniqueIdentifier ) );
			}

			paramList.Add( new SqlParameter( "@data", data ) );

			DataSet ds = null;
			var dbAccess = new DbAccess();
			try
			{
				int rc = dbAccess.GetDataSetRows( out ds, sp_name, paramList );
				// Success depends only on the return code; the result set is discarded and
				// disposed.
				return (rc == 0);
			}
			finally
			{
				if ( ds != null )
				{
					ds.Dispose();
				}

				dbAccess.CloseConnection();
			}
		}


		public static String GetLanguageId( String LGTitle, Guid theme_id,Int32 language_id)
		{
			String data = String.Empty;
			String strLOMID = String.Empty;

			// A missing or failed lookup leaves data empty, so the IMS query then runs with an
			// empty string.
			DoGetLOMMetaData( LGTitle, theme_id, language_id , "language", out data, out strLOMID);
			DoMapToLanguageIMS( ref data );

			DbAccess dbAccess = new DbAccess();
			String strRet = String.Empty;

			List<SqlParameter> paramList = new List<SqlParameter>();
			paramList.Add( new SqlParameter( "@IMS", data ) );

			try
			{

				DataSet ds = null;
				dbAccess.GetDataSetRows( out ds, "sp_GetLanguageIDFromIMS", paramList );
				if ( ds != null )
				{
					if ( 0 < ds.Tables.Count )
					{
						DataTable table = ds.Tables[0];

						if ( table != null && 0 < table.Rows.Count )
						{
							// Only the first row is used when several languages match.
							return table.Rows[0]["Language_ID"].ToString();
						}
					}

				}
			}
			finally
			{
				dbAccess.CloseConnection();
			}

			// Empty means no language matched; database exceptions here are not caught and reach
			// the caller.
			return String.Empty;

		}

		/// <summary>
		/// This method maps the three letter language from the windows specific CultureInfo type to the two letter language code from the IMS model
		/// -
		///  the language code determined is set as refference to ( ref ) strLanguageID
		///  
		///  If no convertion possible the language is not changed.
		/// </summary>
		/// <param name="strLanguageID"></param>
		private static void DoMapToLanguageIMS( ref string strLanguageID )
		{
			// Filter to 3 letters since we assume its a windows tree language name like ENU
			if ( strLanguageID.Length == 3 )
			{
				// Get all cultures and look for the language name that matches the LOM file names
				foreach ( CultureInfo cultures in CultureInfo.GetCultures( CultureTypes.AllCultures ) )
				{
					// Neutral cultures are skipped so the result carries a region, e.g. "ENU"
					// becomes "en-US"; the first match in enumeration order wins and returns
					// before the IMS map is consulted.
					if ( !cultures.IsNeutralCulture )
					{
						// Windows three-letter names are uppercase, so the input is uppercased
						// before comparing.
						if ( cultures.ThreeLetterWindowsLanguageName.Equals( strLanguageID.ToUpper() ) )
						{
							strLanguageID = cultures.Name;
							return;
						}
					}
				}
			}

			// Filter for 4 letters with the _ between like EN_US
			if ( strLanguageID.Length > 3 )
			{
				// Only an underscore at index 2 is rewritten: "EN_US" becomes "EN-US", and any
				// characters after the fifth are dropped.
				if ( '_' == strLanguageID[2] )
				{
					strLanguageID = strLanguageID.Substring( 0, 2 ) + "-" + strLanguageID.Substring( 3, 2 );
				}
			}

            
			// Map the language ID to the RFC 3066 IMS compliant
			String strLanguageIMSCompliant = (String)BOLom.LanguageIMSMap[strLanguageID.ToLower()];
            // A null lookup means no mapping, so the value is kept; an empty or unmatched input
            // comes back unchanged.
            strLanguageID = strLanguageIMSCompliant == null ? strLanguageID : strLanguageIMSCompliant;
		}


		private static Hashtable m_tMapLanguageIMS = null;

		/// <summary>
		/// Maps two letter language codes to RFC 3066 IMS compliant language codes
		/// </summary>
		private static Hashtable LanguageIMSMap
		{
			get
			{
				// The map is built once, on first access; a duplicate key in the table would make
				// Hashtable.Add throw.
				if ( BOLom.m_tMapLanguageIMS == null )
				{
					// Keys must be lowercase because lookups lowercase the input; "en" maps to
					// "en-GB", while "en-us" has no entry and stays as is.
					String[,] data = { { "de", "de-DE" }, { "en", "en-GB" }, { "fr", "fr-FR" }, { "es", "es-ES" }, { "it", "it-IT" }, { "zh", "zh-CN" }, { "ar", "ar-SA" } };

					BOLom.m_tMapLanguageIMS = new Hashtable();
					for ( Int32 i = 0; i <= data.GetUpperBound( 0 ); i++ )
					{
						BOLom.m_tMapLanguageIMS.Add( data[i, 0], data[i, 1] );
					}
				}
				return BOLom.m_tMapLanguageIMS;
			}
		}

		public static DataSet SelectLOMData( Guid lom_id )
		{
			DbAccess dbAccess = null;
			DataSet ds = null;
			try
			{
				List<SqlParameter> paramList = new List<SqlParameter>();
				paramList.Add( new SqlParameter( "@lom_id", lom_id ) );

				dbAccess = new DbAccess();
				ds = dbAccess.GetDataSetRows( "sp_GetLOMValues", paramList );
			}
			catch
			{
				// Any failure yields null, which callers must tell apart from an empty DataSet.
				ds = null;
			}
			finally
			{
				// dbAccess stays null if the constructor threw, so there is no connection to
				// close.
				if ( dbAccess != null )
				{
					dbAccess.CloseConnection();
				}
			}

			return ds;
		}

		public static DataSet SelectLOMDataFromThemes( Guid lom_id, Int32 userId , Int32 language_id )
		{
			DbAccess dbAccess = null;
			DataSet ds = null;
			try
			{
				List<SqlParameter> paramList = new List<SqlParameter>();
				paramList.Add( new SqlParameter( "@lom_id", lom_id ) );
				paramList.Add( new SqlParameter( "@user_id", userId ) );
				paramList.Add( new SqlParameter( "@language_id", language_id ) );

				dbAccess = new DbAccess();
				ds = dbAccess.GetDataSetRows( "sp_GetLOMValuesFromThemesByUser", paramList );
			}
			catch
			{
				// Any failure yields null rather than an exception.
				ds = null;
			}
			finally
			{
				if ( dbAccess != null )
				{
					dbAccess.CloseConnection();
				}
			}

			return ds;
		}

	}
}
