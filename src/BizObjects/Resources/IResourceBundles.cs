using System.Collections.Generic;
using System.Runtime.InteropServices;

// ReSharper disable InconsistentNaming

namespace Veldabex.BizObjects.Resources
{
    /// <summary>
    /// This interface provides a language-based resource bundle defined by language ID.
    /// If we allow users to chose a different language to be used on the UI level,
    /// then we would base the language of the target data depending on the language ID.
    /// </summary>
    [ComVisible(true)]
    public interface IResourceBundles
    {
        /// <summary>
        /// Default language ID.
        /// </summary>
        int DefaultLanguageId { get; }
        
        /// <summary>
        /// Fallback language ID.
        /// </summary>
        int FallbackLanguageId { get; }

        /// <summary>
        /// Checks if a resource bundle is already set for a language ID.
        /// </summary>
        /// <returns>True if the language exists and false otherwise.</returns>
        bool HasLanguage(int languageId);

        /// <summary>
        /// Checks if the resource bundle already has a given key for a specific language.
        /// </summary>
        /// <returns>True if the key for specified language exists and false otherwise.</returns>
        bool Contains(int languageId, string key);

        /// <summary>
        /// Returns all the values of the resource bundle of the specified language identifier.
        /// </summary>
        /// <param name="key">The resource bundle key.</param>
        /// <returns>String representing the resource, null if not found.</returns>
        string GetString(int languageId, string key);

        /// <summary>
        /// Gets all active language IDs of the current (portal) user. If no current user,
        /// only the identifier of the default culture is returned.
        /// </summary>
        int[] UserLanguages { get; }

        /// <summary>
        /// Returns all existing keys for one given language.
        /// </summary>
        List<string> GetAllExistingKeys(int languageId);
    }
}
