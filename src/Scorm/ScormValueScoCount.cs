/*
 * Reports the number of non-null SCO ref ids that the theme structure procedure returns, written
 * with invariant-culture digits, so a theme without SCOs gives "0".
 */
using System.Data.SqlClient;
using System.Globalization;

namespace Veldabex.Scorm
{
    /// <summary>
    /// cmi.ins.sco_count: the number of SCOs of the theme.
    /// </summary>
    internal class ScormValueScoCount : ScormValueScoList
    {
        internal ScormValueScoCount(ScormData oData, ScormVariable oVar, string strSCORMVarName) :
            base(oData, oVar, strSCORMVarName)
        {
        }

        internal override void Read(SqlConnection oConnection)
        {
            _strValue = ReadScoRefIds(oConnection).Count.ToString(CultureInfo.InvariantCulture);
        }
    }
}
