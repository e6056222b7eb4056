using System.Data.SqlClient;
using System.Globalization;

namespace Veldabex.Scorm
{
    /// <summary>
    /// cmi.ins.sco_position: the 1-based position of the current SCO among the SCOs of the theme
    /// (0 if the current SCO is not one of them).
    /// </summary>
    internal class ScormValueScoPosition : ScormValueScoList
    {
        internal ScormValueScoPosition(ScormData oData, ScormVariable oVar, string strSCORMVarName) :
            base(oData, oVar, strSCORMVarName)
        {
        }

        internal override void Read(SqlConnection oConnection)
        {
            _strValue = GetPosition(ReadScoRefIds(oConnection)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
