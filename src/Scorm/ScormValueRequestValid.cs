/*
 * Answers whether previous, continue or choice navigation can be followed from the current SCO. It
 * reads the theme's SCO ref ids in structure order and compares the current SCO's 1-based position
 * with that list. The direction is fixed at construction, and Read stores "true" or "false" as the
 * value.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Veldabex.Scorm
{
    /// <summary>
    /// cmi.ins.nav.request_valid.previous / .continue / .choice[.{target=REF_ID}]: "true" if the navigation
    /// request can be followed from the current SCO, else "false".
    /// </summary>
    internal class ScormValueRequestValid : ScormValueScoList
    {
        private const string TargetParameter = "{target=";

        /// <summary>-1: previous, 0: choice, 1: continue.</summary>
        private readonly int _iDirection;

        internal ScormValueRequestValid(ScormData oData, ScormVariable oVar, string strSCORMVarName, int iDirection) :
            base(oData, oVar, strSCORMVarName)
        {
            _iDirection = iDirection;
        }

        internal override void Read(SqlConnection oConnection)
        {
            List<string> refIds = ReadScoRefIds(oConnection);
            int iPosition = GetPosition(refIds);
            bool bValid;

            if (_iDirection < 0)
            {
                // The position is 0 when the SCO is not found. So 0 and 1 give false, and 2 or
                // more give true.
                bValid = iPosition > 1;
            }
            else if (_iDirection > 0)
            {
                // With 3 SCOs, positions 1 and 2 give true, while 3 (last) and 0 (not found) give
                // false.
                bValid = iPosition > 0 && iPosition < refIds.Count;
            }
            else
            {
                string strTarget = GetTarget();
                // Without a target, choice is possible whenever the theme has more than one SCO.
                // With a target, its ref id must appear in the list, compared case-sensitively.
                bValid = strTarget == null ? refIds.Count > 1 : refIds.Contains(strTarget);
            }

            _strValue = bValid ? "true" : "false";
        }

        /// <summary>The target of a choice request: "SCO_2" of "cmi.ins.nav.request_valid.choice.{target=SCO_2}".</summary>
        private string GetTarget()
        {
            // The last "{target=" is used. For "...choice.{target=SCO_2}", iStart moves past the
            // "=" and the substring drops the closing brace, giving "SCO_2". "{target=}" yields an
            // empty string.
            int iStart = Name.LastIndexOf(TargetParameter, System.StringComparison.Ordinal);
            if (-1 == iStart || !Name.EndsWith("}", System.StringComparison.Ordinal))
            {
                return null;
            }
            iStart += TargetParameter.Length;
            return Name.Substring(iStart, Name.Length - 1 - iStart);
        }
    }
}
