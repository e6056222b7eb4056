using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.Exceptions;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Configuration values stored in the database (e.g. the Azure settings of a mandator): global ones, or per mandator.
    /// </summary>
    [ComVisible(true)]
    public class BOConfiguration
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BOConfiguration));

        private static readonly BOConfiguration _instance = new BOConfiguration();

        public static BOConfiguration Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The value stored under <paramref name="key"/> for the mandator (null: the global value); null when there is none.
        /// </summary>
        public string GetConfiguration(string key, Guid? mandatorId = null)
        {
            const string sp = "sp_GetConfiguration";
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@configKey", SqlDbType.NVarChar) { Value = key },
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = (object)mandatorId ?? DBNull.Value }
            };

            using (var dbAccess = new DbAccess())
            {
                object value = dbAccess.ExecuteScalar(sp, parms);
                return value == null || value == DBNull.Value ? null : value.ToString();
            }
        }

        /// <summary>
        /// Stores <paramref name="value"/> (as text; null removes the value) under <paramref name="key"/> for the mandator (null: globally).
        /// </summary>
        public void SetConfiguration(string key, object value, Guid? mandatorId = null)
        {
            const string sp = "sp_SetConfiguration";
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@configKey", SqlDbType.NVarChar) { Value = key },
                new SqlParameter("@configValue", SqlDbType.NVarChar) { Value = value == null ? DBNull.Value : (object)value.ToString() },
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = (object)mandatorId ?? DBNull.Value }
            };

            using (var dbAccess = new DbAccess())
            {
                int returnValue = dbAccess.Execute(sp, parms);
                if (returnValue != (int)SP_RETURN_VALUE.OK)
                {
                    log.ErrorFormat("{0} returned {1} for key '{2}'", sp, returnValue, key);
                    throw new DatabaseException(sp, returnValue);
                }
            }
        }
    }
}
