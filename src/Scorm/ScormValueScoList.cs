using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Veldabex.Scorm
{
    /// <summary>
    /// Base of the read-only navigation values (cmi.ins.*) that are worked out from the SCOs of the
    /// theme, in the order of the theme structure.
    /// </summary>
    internal abstract class ScormValueScoList : ScormValue
    {
        internal ScormValueScoList(ScormData oData, ScormVariable oVar, string strSCORMVarName) :
            base(oData, oVar, strSCORMVarName)
        {
        }

        /// <summary>The ref ids of the theme's SCOs, in the order of the theme structure.</summary>
        protected List<string> ReadScoRefIds(SqlConnection oConnection)
        {
            List<string> refIds = new List<string>();

            SqlCommand oCommand = new SqlCommand("sp_StatisticsGetThemeStructure", oConnection);
            oCommand.CommandType = CommandType.StoredProcedure;

            oCommand.Parameters.Add(new SqlParameter("@theme_id", SqlDbType.UniqueIdentifier));
            oCommand.Parameters["@theme_id"].Value = Data.CourseID;

            SqlDataReader oReader = null;
            try
            {
                oReader = oCommand.ExecuteReader();
                int iRefId = oReader.GetOrdinal("ref_id");
                while (oReader.Read())
                {
                    if (!oReader.IsDBNull(iRefId))
                    {
                        refIds.Add(oReader.GetString(iRefId));
                    }
                }
            }
            finally
            {
                if (null != oReader)
                {
                    oReader.Close();
                }
            }

            return refIds;
        }

        /// <summary>1-based position of the current SCO among the theme's SCOs, 0 if it is not one of them.</summary>
        protected int GetPosition(List<string> refIds)
        {
            return refIds.FindIndex(refId => string.Equals(refId, Data.RefID, StringComparison.Ordinal)) + 1;
        }
    }
}
