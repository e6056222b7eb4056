using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using Dapper;
using log4net;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Exceptions;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.DTO;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// Themes (web based trainings imported from IMS content packages): their data, their LOM metadata, the folder of their
	/// material and the versions of their course structure.
	/// </summary>
	[ComVisible(true)]
	public class BOTheme : IThemeStructureData
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(BOTheme));

		/// <summary>Mandator setting naming the folder (UNC path) the material of the mandator's themes is stored in.</summary>
		public const string MaterialFolderSetting = "Themes.MaterialFolder";

		/// <summary>
		/// How a theme is shown in the theme viewer (column themeViewerOptions, stored as a number).
		/// </summary>
		[Flags]
		public enum ThemeViewerOptions
		{
			Default = 0
		}

		/// <summary>
		/// The devices a theme is made for (column targetDevice).
		/// </summary>
		public enum TargetDevice
		{
			All = 0,
			Desktop = 1,
			Mobile = 2
		}

		/// <summary>
		/// How the trackable flags of the course structure are set when a theme is imported.
		/// </summary>
		public enum TrackableHandling
		{
			/// <summary>As the manifest gives them.</summary>
			AsInManifest = 0,
			/// <summary>All nodes are tracked.</summary>
			AllTrackable = 1
		}

		/// <summary>
		/// The data access of the course structures of themes.
		/// </summary>
		public static BOTheme Instance { get; } = new BOTheme();

		/// <summary>
		/// The data of a theme as the user <paramref name="currentUserId"/> sees it; its version <paramref name="version"/>,
		/// the current one when null. Null when there is no such theme.
		/// </summary>
		public static DataRow SelectByID(Guid themeId, int currentUserId, int? version = null)
		{
			const string sp = "sp_GetTheme";
			var parameters = new List<SqlParameter>
			{
				new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = themeId },
				new SqlParameter("@current_user_id", SqlDbType.Int) { Value = currentUserId },
				new SqlParameter("@version", SqlDbType.Int) { Value = version.HasValue ? (object)version.Value : DBNull.Value }
			};

			using (var dbAccess = new DbAccess())
			{
				DataSet ds;
				int result = dbAccess.GetDataSetRows(out ds, sp, parameters);
				if (result != 0)
				{
					throw new DatabaseException(sp, result);
				}
				if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
				{
					log.DebugFormat("No theme {0} (version {1}) for user {2}", themeId, version, currentUserId);
					return null;
				}
				return ds.Tables[0].Rows[0];
			}
		}

		/// <summary>
		/// A metadata value of a theme: the LOM element <paramref name="lomName"/> (e.g. "title") of the category <paramref name="categoryName"/>
		/// (e.g. "general", "lifecycle") given at <paramref name="manifestTag"/> (see <see cref="BOThemeManifest.ManifestTags"/>, e.g. "general"
		/// for the manifest itself). Null when the theme has no such value.
		/// </summary>
		/// <exception cref="DatabaseException">The value could not be read.</exception>
		public static string GetLomMetadataByTheme(Guid themeId, string lomName, string manifestTag, string categoryName)
		{
			const string sp = "sp_GetLOMMetadataByTheme";
			Guid lomId = BOThemeManifest.GetImsMetaDatumID(lomName);
			Guid categoryId = BOThemeManifest.GetImsMetaDatumID(categoryName);
			Guid manifestTagId;
			if (lomId == Guid.Empty || categoryId == Guid.Empty || manifestTag == null || !BOThemeManifest.ManifestTags.TryGetValue(manifestTag, out manifestTagId))
			{
				log.WarnFormat("Unknown LOM element '{0}' / '{1}' or manifest tag '{2}'", lomName, categoryName, manifestTag);
				return null;
			}

			var parameters = new List<SqlParameter>
			{
				new SqlParameter("@theme_id", SqlDbType.UniqueIdentifier) { Value = themeId },
				new SqlParameter("@lom_id", SqlDbType.UniqueIdentifier) { Value = lomId },
				new SqlParameter("@category_lom_id", SqlDbType.UniqueIdentifier) { Value = categoryId },
				new SqlParameter("@manifesttag_id", SqlDbType.UniqueIdentifier) { Value = manifestTagId }
			};

			using (var dbAccess = new DbAccess())
			{
				DataSet ds;
				int result = dbAccess.GetDataSetRows(out ds, sp, parameters);
				if (result != 0)
				{
					throw new DatabaseException(sp, result);
				}
				if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0 || ds.Tables[0].Rows[0].IsNull("data"))
				{
					return null;
				}
				return ds.Tables[0].Rows[0]["data"].ToString();
			}
		}

		/// <summary>
		/// The folder (UNC path) the material of the themes of a mandator is stored in: the mandator setting "Themes.MaterialFolder"
		/// (of the default mandator for Guid.Empty).
		/// </summary>
		/// <exception cref="ConfigurationErrorsException">The setting is missing.</exception>
		public static string GetMaterialFolderAsUnc(Guid mandatorId)
		{
			Mandator mandator = mandatorId == Guid.Empty ? BOMandator.DefaultMandator : BOMandator.GetMandator(mandatorId);
			string folder = mandator.GetSetting(MaterialFolderSetting);
			if (string.IsNullOrWhiteSpace(folder))
			{
				throw new ConfigurationErrorsException(string.Format("The setting '{0}' of mandator '{1}' is missing.", MaterialFolderSetting, mandator.Name));
			}
			return folder.Trim().TrimEnd('/', '\\');
		}

		#region IThemeStructureData

		public ThemeStructure GetThemeStructure(Guid themeId)
		{
			List<ThemeStructureRow> rows;
			using (var connection = Database.CreateConnection())
			{
				rows = connection.Query<ThemeStructureRow>("sp_GetThemeStructure", new { theme_id = themeId },
					commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout).ToList();
			}

			var structure = new ThemeStructure
			{
				Theme_id = themeId,
				Version = rows.Count > 0 ? rows.Max(r => r.Version) : 0,
				Rows = new Dictionary<int, ThemeStructureRow>()
			};
			for (int i = 0; i < rows.Count; i++)
			{
				structure.Rows.Add(i, rows[i]);
			}
			return structure;
		}

		public Result<ThemeStructure> CreateTempVersion(ThemeStructure themeStructure)
		{
			var parameters = new List<SqlParameter>
			{
				new SqlParameter("@theme_id", SqlDbType.UniqueIdentifier) { Value = themeStructure.Theme_id }
			};
			return DbVersionData.CreateTempVersion("sp_CreateThemeStructureTempVersion", parameters, themeStructure.Version, themeStructure,
				version => themeStructure.Version = version);
		}

		public bool RemoveTempVersion(Guid themeId, int version)
		{
			return DbVersionData.DeleteTempVersion(themeId, version, TableConstants.ThemeStructures, "theme_id").Success;
		}

		#endregion
	}
}
