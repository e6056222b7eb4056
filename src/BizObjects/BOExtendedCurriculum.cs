using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.DataAccess;
using Veldabex.Web.ViewModel.DTO;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Loads the data of extended curriculum (xt-c) modules.
    /// </summary>
    [ComVisible(true)]
    public class BOExtendedCurriculum
    {
        /// <summary>
        /// Gets the training titles of an extended curriculum module (one tab per training title).
        /// </summary>
        /// <param name="moduleId">id of the xt-c module</param>
        /// <returns>the training titles of the module</returns>
        public List<XtcTrainingTitleTab> GetTrainingTitleTabsForXtcModule(Guid moduleId)
        {
            using (IDbConnection conn = Database.CreateConnection())
            {
                conn.Open();
                return conn.Query<XtcTrainingTitleTab>("sp_GetTrainingTitleTabsForXtcModule", new { module_id = moduleId }, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();
            }
        }
    }
}
