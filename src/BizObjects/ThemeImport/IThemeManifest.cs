/*
 * Describes a theme manifest as read-only metadata plus four operations: parse it, save its
 * metadata against a theme, copy it into a ThemeModel and load metadata back by theme id. Each
 * operation reports through an OperationResult.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.ThemeImport
{
    [ComVisible(true)]
    public interface IThemeManifest
    {
        /// <summary>
        /// These numbers are nullable, so a missing value can be null rather than zero.
        /// </summary>
        int? CreditPoints { get; }
        int? EducationTimeMinutes { get; }

        string Description { get; }
        string LearningContent { get; }
        double? LearningDuration { get; }
        string LearningObjective { get; }
        string Title { get; }
        string ManifestFilePath { get; }
        BOThemeManifest.ManifestType ManifestType { get; }
        string Identifier { get; }
        string CreateDate { get; }
        string Author { get; }
        string SaveVersion { get; }
        string WbtVersion { get; }
        string ManifestInformation { get; }
        string ValidationError { get; }

        OperationResult Parse();
        /// <summary>
        /// trackableHandling is nullable, so callers may pass null to leave it unspecified.
        /// </summary>
        OperationResult SaveMetaData(Guid themeGuid, string themeTitle, BOTheme.TrackableHandling? trackableHandling);
        OperationResult PopulateModel(ThemeModel model);

        /// <summary>
        /// Loads the metadata of a given theme from the store into this instance. Returns the operation result.
        /// </summary>
        OperationResult LoadMetaData(Guid themeGuid);
    }
}
