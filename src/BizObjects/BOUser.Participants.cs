/*
 * Reads one page of participants for a mandator and education offer from the sp_GetParticipants
 * stored procedure and turns each row into a UserViewData. The name filter is split into first and
 * last name parts, and these go to the procedure with the paging, sorting and online filter
 * values. Any failure is logged and yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Dapper;
using Veldabex.DataAccess;
using System.Data.SqlClient;
using Veldabex.Web.ViewModel;
using Veldabex.Web.ViewModel.DTO;
using Veldabex.BizObjects.DataAccess;
using System.ComponentModel.DataAnnotations;
using System.Net.Mail;
using System.Data.OleDb;

namespace Veldabex.BizObjects
{
    public partial class BOUser : IApiUserData
    {
        #region User Data

        public static List<UserViewData> SelectParticipants(
            Guid mandator_id, Guid eduOffer_id,
            string fullNameFilter,
            bool? onlineFilter,
            string sortColumnName, bool? isAscending,
            int pageIndex, int recordsPerPage, int pageUserId, string sessionId)
        {
            var pattern = DbUtil.SplitSeachPattern(fullNameFilter, true);

            // Property names become the stored procedure's parameter names, so they must match it;
            // a null onlineFilter or isAscending is sent as a database null.
            var DataParameters = new DynamicParameters(new
            {
                mandator_id = mandator_id,
                eduoffer_id = eduOffer_id,
                sortColumnName = sortColumnName,
                isAscending = isAscending,
                onlineFilter = onlineFilter,
                firstname = pattern.Item1,
                lastname = pattern.Item2,
                pageIndex = pageIndex,
                recordsPerPage = recordsPerPage

            });

            try
            {
                using (IDbConnection con = Database.CreateConnection())
                {
                    con.Open();

                    // The rows are dynamic. IsOnline is true only when isOnline equals 1.
                    // IsVisitor is true for every row except the one whose user_id equals
                    // pageUserId.
                    var result = con.Query(
                            "sp_GetParticipants", DataParameters,null, true, Database.CommandTimeout, CommandType.StoredProcedure)
                        .Select(x => new UserViewData
                        {
                            Id = x.user_id,
                            FullName = !string.IsNullOrEmpty(x.fullName) ? x.fullName.ToString() : string.Empty,
                            Email = !string.IsNullOrEmpty(x.eMail) ? x.eMail.ToString() : string.Empty,
                            IsOnline = x.isOnline == 1,
                            EncryptedId = BOUtil.GetEncryptedId(x.user_id, sessionId),
                            IsVisitor = x.user_id != pageUserId

                        });

                    // ToList runs the lazy Select mapping while the connection is still open,
                    // before the using block disposes it.
                    return result.ToList();
                }

            }
            catch (Exception ex)
            {
                log.Error("BOUser.SelectParticipants can not be executed. See message below:\n" + ex.Message);
            }
            // Returned only after an exception, so callers must handle null as well as an empty
            // list.
            return null;
        }

        #endregion
    }
}
