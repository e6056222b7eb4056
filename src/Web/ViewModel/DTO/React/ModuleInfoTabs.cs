/*
 * Holds the module page's tab captions with one visibility flag for each optional tab, plus
 * tooltip texts, the certificate link and the action panel; DescriptionText has no matching flag.
 */
namespace Veldabex.Web.ViewModel.DTO.React
{
    public class ModuleInfoTabs
    {
        public string DescriptionText { get; set; }

        public string DetailsText { get; set; }

        public string CertificationText { get; set; }

        public string RatingText { get; set; }

        public string DependenciesText { get; set; }
        public string EducationTimeText { get; set; }


        /// <summary>
        /// Each of these bools defaults to false, so an unset flag reads false.
        /// </summary>
        public bool DetailsTabVisible { get; set; }

        public bool CertificationTabVisible { get; set; }

        public bool DependenciesTabVisible { get; set; }

        public bool EducationTimeTabVisible { get; set; }

        public bool RatingTabVisible { get; set; }

        public ModuleActionToolTips moduleActionToolTips { get; set; }
        
        public string CertificateDownloadLink { get; set; }

        public ModuleActions moduleActions { get; set; }

    }

    /// <summary>
    /// Tooltip texts for time restriction, education time and certificate.
    /// </summary>
    public class ModuleActionToolTips
    {
        public string TextTooltipTimeRestriction { get; set; }
        public string TextTooltipEducationTime { get; set; }
        public string TextTooltipCertificate { get; set; }
    }
}
