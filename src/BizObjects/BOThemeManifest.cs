using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;
using log4net;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Exceptions;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// Stores what a theme manifest (IMS content package) holds: the course structure of a theme (tblThemeStructures) and
	/// the LOM metadata of its manifest, items and resources.
	/// </summary>
	[ComVisible(true)]
	public class BOThemeManifest
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(BOThemeManifest));

		/// <summary>
		/// The manifest formats a theme can be imported from.
		/// </summary>
		public enum ManifestType
		{
			/// <summary>IMS content packaging 1.0 with the VIWIS metadata.</summary>
			V1P0_VIWIS,
			/// <summary>IMS content packaging 1.1 (metadata IMS 1.1 or LOM 1.2).</summary>
			V1P1
		}

		private static readonly object _lock = new object();
		private static IReadOnlyDictionary<string, Guid> _manifestTags;
		private static IReadOnlyDictionary<string, Guid> _lomIds;

		/// <summary>
		/// The ids of the manifest tags ("general", "item", "resource", ...) the metadata of a theme is stored under, by name.
		/// </summary>
		public static IReadOnlyDictionary<string, Guid> ManifestTags
		{
			get
			{
				if (_manifestTags == null)
				{
					lock (_lock)
					{
						if (_manifestTags == null)
						{
							_manifestTags = LoadIdsByName("sp_GetManifestTags");
						}
					}
				}
				return _manifestTags;
			}
		}

		/// <summary>
		/// The ids of the LOM metadata elements ("general", "title", "description", ...), by name.
		/// </summary>
		public static IReadOnlyDictionary<string, Guid> LomIds
		{
			get
			{
				if (_lomIds == null)
				{
					lock (_lock)
					{
						if (_lomIds == null)
						{
							_lomIds = LoadIdsByName("sp_GetLOMIds");
						}
					}
				}
				return _lomIds;
			}
		}

		/// <summary>
		/// The id of a LOM metadata element by its name; Guid.Empty when there is none of that name.
		/// </summary>
		public static Guid GetImsMetaDatumID(string lomName)
		{
			Guid id;
			if (lomName == null || !LomIds.TryGetValue(lomName, out id))
			{
				return Guid.Empty;
			}
			return id;
		}

		/// <summary>
		/// The language id (LCID, e.g. 1031) of a language given in a manifest ("de", "de-DE", "en_US"); <paramref name="defaultLanguageId"/>
		/// when there is none or it is not a known language.
		/// </summary>
		public static int GetIMSLanguage(string lang, int defaultLanguageId)
		{
			if (string.IsNullOrWhiteSpace(lang))
			{
				return defaultLanguageId;
			}
			try
			{
				var culture = CultureInfo.CreateSpecificCulture(lang.Trim().Replace('_', '-'));
				if (culture.LCID == CultureInfo.InvariantCulture.LCID || culture.LCID == 4096)
				{
					return defaultLanguageId;
				}
				return culture.LCID;
			}
			catch (CultureNotFoundException)
			{
				return defaultLanguageId;
			}
			catch (ArgumentException)
			{
				return defaultLanguageId;
			}
		}

		/// <summary>
		/// The href of the resource an item refers to (resources: identifier → href); an empty string when there is none.
		/// </summary>
		public static string GetImsResource(Hashtable imsResources, string identifierref)
		{
			if (imsResources == null || string.IsNullOrEmpty(identifierref))
			{
				return string.Empty;
			}
			return imsResources[identifierref] as string ?? string.Empty;
		}

		/// <summary>
		/// A duration of the metadata (ISO 8601 "PT1H30M" or "01:30:00") as it is stored: ISO 8601. A value that is no duration is kept as it is.
		/// </summary>
		public static string GetDurationValue(string duration)
		{
			if (string.IsNullOrWhiteSpace(duration))
			{
				return string.Empty;
			}
			var timeSpan = ParseDuration(duration);
			return timeSpan.HasValue ? XmlConvert.ToString(timeSpan.Value) : duration.Trim();
		}

		/// <summary>
		/// The minutes (rounded to one decimal) of a stored duration; null when there is none or it is no duration.
		/// </summary>
		public static double? GetTotalMinutesFromMetadataDuration(string duration)
		{
			if (string.IsNullOrWhiteSpace(duration))
			{
				return null;
			}
			var timeSpan = ParseDuration(duration);
			if (!timeSpan.HasValue)
			{
				log.WarnFormat("Metadata duration '{0}' is no valid duration", duration);
				return null;
			}
			return Math.Round(timeSpan.Value.TotalMinutes, 1);
		}

		private static TimeSpan? ParseDuration(string duration)
		{
			var value = duration.Trim();
			try
			{
				return XmlConvert.ToTimeSpan(value);
			}
			catch (FormatException)
			{
			}
			TimeSpan timeSpan;
			if (value.Contains(":") && TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out timeSpan))
			{
				return timeSpan;
			}
			return null;
		}

		/// <summary>
		/// Adds a node (organization or item) to the course structure of a theme and returns its id.
		/// </summary>
		/// <param name="parentId">The parent node; Guid.Empty for a root node.</param>
		/// <param name="trackable">1 when the learning progress of the node is tracked, else 0.</param>
		public static Guid FillCourseStructure(Guid parentId, string title, string identifier, bool visible, string href, int trackable, Guid themeId)
		{
			const string sp = "sp_FillCourseStructure";
			var id = new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Direction = ParameterDirection.Output };
			var parameters = new List<SqlParameter>
			{
				new SqlParameter("@theme_id", SqlDbType.UniqueIdentifier) { Value = themeId },
				new SqlParameter("@parent_id", SqlDbType.UniqueIdentifier) { Value = parentId == Guid.Empty ? (object)DBNull.Value : parentId },
				new SqlParameter("@title", SqlDbType.NVarChar) { Value = (object)title ?? string.Empty },
				new SqlParameter("@identifier", SqlDbType.NVarChar) { Value = (object)identifier ?? string.Empty },
				new SqlParameter("@visible", SqlDbType.Int) { Value = visible ? 1 : 0 },
				new SqlParameter("@href", SqlDbType.NVarChar) { Value = (object)href ?? string.Empty },
				new SqlParameter("@trackable", SqlDbType.Int) { Value = trackable },
				id
			};
			DbProcedures.Execute(sp, parameters);
			return (Guid)id.Value;
		}

		/// <summary>
		/// Stores one metadata value of a theme and returns its id (the parent of the values below it).
		/// </summary>
		/// <param name="parentId">The metadata value it belongs to; Guid.Empty for the root of a LOM category.</param>
		/// <param name="lomId">The LOM element (see <see cref="LomIds"/>).</param>
		/// <param name="languageId">The language of the value (LCID), 0 when it has none.</param>
		/// <param name="manifestIdentifier">The identifier of the manifest, item or resource the metadata is given for.</param>
		/// <param name="manifestTagId">Where in the manifest the metadata is given (see <see cref="ManifestTags"/>).</param>
		public static Guid FillMetaDataStructure(Guid parentId, Guid themeId, Guid lomId, int languageId, string data, string manifestIdentifier, Guid manifestTagId)
		{
			const string sp = "sp_FillMetaDataStructure";
			var id = new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Direction = ParameterDirection.Output };
			var parameters = new List<SqlParameter>
			{
				new SqlParameter("@theme_id", SqlDbType.UniqueIdentifier) { Value = themeId },
				new SqlParameter("@parent_id", SqlDbType.UniqueIdentifier) { Value = parentId == Guid.Empty ? (object)DBNull.Value : parentId },
				new SqlParameter("@lom_id", SqlDbType.UniqueIdentifier) { Value = lomId },
				new SqlParameter("@language_id", SqlDbType.Int) { Value = languageId },
				new SqlParameter("@data", SqlDbType.NVarChar) { Value = (object)data ?? string.Empty },
				new SqlParameter("@manifestIdentifier", SqlDbType.NVarChar) { Value = (object)manifestIdentifier ?? string.Empty },
				new SqlParameter("@manifesttag_id", SqlDbType.UniqueIdentifier) { Value = manifestTagId },
				id
			};
			DbProcedures.Execute(sp, parameters);
			return (Guid)id.Value;
		}

		/// <summary>
		/// Registers a catalog entry (catalog and entry of the metadata value <paramref name="metadataId"/>).
		/// </summary>
		public static void CreateCatalogEntry(Guid metadataId, string catalog, string entry)
		{
			DbProcedures.Execute("sp_CreateCatalogEntry", new List<SqlParameter>
			{
				new SqlParameter("@metadata_id", SqlDbType.UniqueIdentifier) { Value = metadataId },
				new SqlParameter("@catalog", SqlDbType.NVarChar) { Value = (object)catalog ?? string.Empty },
				new SqlParameter("@entry", SqlDbType.NVarChar) { Value = (object)entry ?? string.Empty }
			});
		}

		/// <summary>
		/// Counts the visible children of each node of the course structure of a theme, after it has been filled.
		/// </summary>
		/// <param name="trackableHandling">How the trackable flags of the nodes are to be set; null: as given by the manifest.</param>
		public static void UpdateThemeChildCount(Guid themeId, BOTheme.TrackableHandling? trackableHandling = null)
		{
			DbProcedures.Execute("sp_UpdateThemeChildCount", new List<SqlParameter>
			{
				new SqlParameter("@theme_id", SqlDbType.UniqueIdentifier) { Value = themeId },
				new SqlParameter("@trackableHandling", SqlDbType.Int) { Value = trackableHandling.HasValue ? (object)(int)trackableHandling.Value : DBNull.Value }
			});
		}

		/// <summary>
		/// Sets the mastery score of the node <paramref name="identifier"/> of the course structure of a theme.
		/// </summary>
		public static void UpdateCourseStructure(Guid themeId, string identifier, int masteryScore)
		{
			DbProcedures.Execute("sp_UpdateCourseStructure", new List<SqlParameter>
			{
				new SqlParameter("@theme_id", SqlDbType.UniqueIdentifier) { Value = themeId },
				new SqlParameter("@identifier", SqlDbType.NVarChar) { Value = (object)identifier ?? string.Empty },
				new SqlParameter("@masteryscore", SqlDbType.Int) { Value = masteryScore }
			});
		}

		/// <summary>
		/// Marks the node <paramref name="identifier"/> of the course structure of a theme as exam or exercise when its learning resource type
		/// (LOM vocabulary) is "Exam" or "Exercise"; any other type changes nothing.
		/// </summary>
		public static void ConditionallyUpdateThemeStructure(Guid themeId, string identifier, string learningResourceType)
		{
			var type = learningResourceType == null ? string.Empty : learningResourceType.Trim();
			var isExam = type.Equals("exam", StringComparison.OrdinalIgnoreCase);
			var isExercise = type.Equals("exercise", StringComparison.OrdinalIgnoreCase);
			if (!isExam && !isExercise)
			{
				return;
			}
			DbProcedures.Execute("sp_UpdateThemeStructureItemType", new List<SqlParameter>
			{
				new SqlParameter("@theme_id", SqlDbType.UniqueIdentifier) { Value = themeId },
				new SqlParameter("@identifier", SqlDbType.NVarChar) { Value = (object)identifier ?? string.Empty },
				new SqlParameter("@isExam", SqlDbType.Int) { Value = isExam ? 1 : 0 },
				new SqlParameter("@isExercise", SqlDbType.Int) { Value = isExercise ? 1 : 0 }
			});
		}

		private static IReadOnlyDictionary<string, Guid> LoadIdsByName(string sp)
		{
			var ids = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
			using (var dbAccess = new DbAccess())
			{
				DataSet ds;
				int result = dbAccess.GetDataSetRows(out ds, sp, new List<SqlParameter>());
				if (result != 0)
				{
					throw new DatabaseException(sp, result);
				}
				using (ds)
				{
					foreach (DataRow row in ds.Tables[0].Rows)
					{
						ids[row["name"].ToString()] = (Guid)row["id"];
					}
				}
			}
			return ids;
		}
	}
}
