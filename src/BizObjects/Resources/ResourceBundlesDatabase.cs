using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.Resources
{
    /// <summary>
    /// The texts (resource strings) a mandator keeps in the database, per language.
    /// Holds only the mandator's own texts; falling back to the default mandator's texts is up to the caller
    /// (see <see cref="Mandator.ResourceString(int, string)"/>).
    /// </summary>
    [ComVisible(true)]
    public class ResourceBundlesDatabase : IResourceBundles
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ResourceBundlesDatabase));

        private readonly Guid _mandatorId;

        /// <summary>language id → (key → text)</summary>
        private readonly Dictionary<int, Dictionary<string, string>> _bundles;

        private ResourceBundlesDatabase(Guid mandatorId, Dictionary<int, Dictionary<string, string>> bundles)
        {
            _mandatorId = mandatorId;
            _bundles = bundles;
        }

        /// <summary>
        /// Loads the texts of the mandator with the given id from the database.
        /// </summary>
        public static ResourceBundlesDatabase GetResourceBundlesDatabase(Guid mandatorId)
        {
            var bundles = new Dictionary<int, Dictionary<string, string>>();
            var spParams = new List<SqlParameter> { new SqlParameter("@mandator_id", mandatorId) };
            using (var dbAccess = new DbAccess())
            {
                DataSet ds = dbAccess.GetDataSetRows("sp_GetResourceStrings", spParams);
                if (ds != null && ds.Tables.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        if (row.IsNull("language_id") || row.IsNull("resourceKey"))
                        {
                            continue;
                        }
                        int languageId = Convert.ToInt32(row["language_id"]);
                        Dictionary<string, string> texts;
                        if (!bundles.TryGetValue(languageId, out texts))
                        {
                            texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            bundles.Add(languageId, texts);
                        }
                        texts[row["resourceKey"].ToString()] = row.IsNull("resourceValue") ? string.Empty : row["resourceValue"].ToString();
                    }
                }
            }
            log.DebugFormat("Loaded the texts of mandator {0}: {1} languages", mandatorId, bundles.Count);
            return new ResourceBundlesDatabase(mandatorId, bundles);
        }

        private Mandator Mandator
        {
            get { return BOMandator.GetMandator(_mandatorId); }
        }

        /// <summary>
        /// The mandator's default language.
        /// </summary>
        public int DefaultLanguageId
        {
            get { return Mandator.DefaultLanguageId; }
        }

        /// <summary>
        /// The language whose texts are used when a text is missing in the requested language.
        /// </summary>
        public int FallbackLanguageId
        {
            get { return Mandator.FallbackLanguage; }
        }

        /// <summary>
        /// True when the mandator has texts in the language.
        /// </summary>
        public bool HasLanguage(int languageId)
        {
            return _bundles.ContainsKey(languageId);
        }

        /// <summary>
        /// True when the mandator has a text with the key in the language.
        /// </summary>
        public bool Contains(int languageId, string key)
        {
            Dictionary<string, string> texts;
            return key != null && _bundles.TryGetValue(languageId, out texts) && texts.ContainsKey(key);
        }

        /// <summary>
        /// The text with the key in the language; null when there is none.
        /// </summary>
        public string GetString(int languageId, string key)
        {
            Dictionary<string, string> texts;
            string text;
            if (key != null && _bundles.TryGetValue(languageId, out texts) && texts.TryGetValue(key, out text))
            {
                return text;
            }
            return null;
        }

        /// <summary>
        /// The languages the mandator offers its users; its default language when it names none.
        /// </summary>
        public int[] UserLanguages
        {
            get { return Mandator.Languages.ToArray(); }
        }

        /// <summary>
        /// All keys the mandator has texts for in the language.
        /// </summary>
        public List<string> GetAllExistingKeys(int languageId)
        {
            Dictionary<string, string> texts;
            return _bundles.TryGetValue(languageId, out texts) ? texts.Keys.ToList() : new List<string>();
        }
    }
}
