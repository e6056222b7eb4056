/*
 * Fills a theme model with defaults taken from the current app user's mandator and settings,
 * optionally after another importer has run first. With an inner importer, its result gates the
 * rest: a false return stops here without touching the model. Otherwise the defaults overwrite
 * whatever the inner importer set for those fields.
 */
using System;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.Authorization;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.ThemeImport
{
    [ComVisible(true)]
    public class ThemeImporterDefaultValues : IThemeImporter
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ThemeImporterDefaultValues));
        private readonly IThemeImporter _innerImporter;
        private readonly AppUser _appUser;
        private readonly string _importPath;

        /// <summary>
        /// Without an inner importer, only the defaults below are applied.
        /// </summary>
        public ThemeImporterDefaultValues(AppUser appUser, string importPath) : this(null, appUser, importPath)
        {
            
        }
        public ThemeImporterDefaultValues(IThemeImporter innerImporter, AppUser appUser, string importPath)
        {
            _innerImporter = innerImporter;
            _appUser = appUser;
            _importPath = importPath;
        }

        #region Public Methods

        public bool ImportManifest(ThemeModel themeModel)
        {
            // A null model is rejected before the inner importer is called.
            if (themeModel == null)
            {
                throw new ArgumentNullException("themeModel");
            }

            if (_innerImporter != null)
            {
                if (!_innerImporter.ImportManifest(themeModel))
                {
                    log.Warn("Inner importer failed when attempting to import theme manifest, no further import actions taken.");
                    return false;
                }
            }

            // Overwritten unconditionally with the path given at construction.
            themeModel.FolderName = _importPath;
            
            themeModel.IsAvailableForEduCatalog = _appUser.Mandator.IsNewWbtReadable;
            
            themeModel.ThemeMustBeComplete = _appUser.Mandator.ThemeImportDefaultCalcStatusIncludeCompleted;

            themeModel.ThemeViewerOptions = _appUser.Mandator.DefaultThemeViewerOptions;

            themeModel.RatingReminderWeeks = _appUser.VeldabexSettings.AdminTool.DefaultValues.RatingReminderWeeks;

            // The Authorization value read here gets the user as owner. After
            // SetInitialAuthorizationValues runs on the model, this same captured value is
            // assigned back to the model.
            var authorization = themeModel.Authorization;
            authorization.OwnerId = _appUser.UserId;
            Authorization.Authorization.SetInitialAuthorizationValues(themeModel, _appUser);
            themeModel.Authorization = authorization;
            
            return true;
        }

        #endregion
    }
}
