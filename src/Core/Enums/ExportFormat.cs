using System.ComponentModel;
using Veldabex.Core.Resources;

namespace Veldabex.Core.Enums
{
    /// <summary>
    /// Export format
    /// </summary>
    public enum ExportFormat
    {
        /// <summary>
        /// Microsoft Excel
        /// </summary>
        [Description(ResourceWrapper.ResourceValueExportFormatMicrosoftExcel)]
        EXCEL = 0,

        /// <summary>
        /// Comma seperated format
        /// </summary>
        [Description(ResourceWrapper.ResourceValueExportFormatCommaSeperatedData)]
        CSV,

        /// <summary>
        /// PDF format
        /// </summary>
        [Description(ResourceWrapper.ResourceValueExportFormatAdobePdf)]
        PDF,

        /// <summary>
        /// XML format
        /// </summary>
        [Description(ResourceWrapper.ResourceValueExportFormatMicrosoftWordDocument)]
        XML,

        /// <summary>
        /// PDF format
        /// </summary>
        [Description(ResourceWrapper.ResourceValueExportFormatAdobePdf)]
        EXCEL_PDF
    }
}
