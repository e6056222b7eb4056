using System.ComponentModel;

namespace Veldabex.Core.Enums
{
    /// <summary>
    /// Exportation action type
    /// </summary>
    public enum ExportActionType
    {
        /// <summary>
        /// Print ation type
        /// </summary>
        [Description("viw_print_actiontype_field_Print")]
        Print = 0,

        /// <summary>
        /// Export action type
        /// </summary>
        [Description("viw_print_actiontype_field_Export")]
        Export,

        /// <summary>
        /// Export for mail action type
        /// </summary>
        [Description("viw_print_actiontype_field_ExportForMail")]
        ExportForMail
    }
}
