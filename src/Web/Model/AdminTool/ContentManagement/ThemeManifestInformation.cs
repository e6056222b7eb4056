/*
 * Serializable data holder for a theme manifest's information, creation date, file path,
 * validation error and trackable handling, with no behavior.
 */
using System;
using static Veldabex.BizObjects.BOTheme;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    [Serializable]
    public class ThemeManifestInformation
    {
        public string Information { get; set; }
        public string ValidationError { get; set; }
        public string CreationDate { get; set; }
        public string ManifestFilePath { get; set; }
        public TrackableHandling? TrackableHandling { get; set; }
    }
}
