/*
 * Builds the education-history tiles shown to a user by running a stored procedure and turning
 * each returned row into a tile entry. The mandator is loaded first because its default language
 * and its per-kind display flags for learning programs, tests, trainings, documents and modules go
 * into the query along with user, mandator and page size.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Web.ViewModel.ListEntries;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
    public sealed partial class BOItems : DataAccess.IItemData
    {
        public static List<EducationHistoryTileEntry> GetEducationHistoryItemTileEntries(int userId, Guid mandatorId, int recordsPerPage, Func<string, string> resourceString, string urlRoot)
        {
            Mandator mandator = BOMandator.GetMandator(mandatorId);
            // Dapper turns each anonymous-object member into a parameter named after its property,
            // so the procedure receives names such as @DefaultLanguageId and
            // @EducationCardDisplayHistoryOfTest.
            DynamicParameters parameters = new DynamicParameters(new
            {
                userId,
                mandatorId,
                mandator.DefaultLanguageId,
                recordsPerPage,
                mandator.EducationCardDisplayHistoryOfLearningPrograms,
                mandator.EducationCardDisplayHistoryOfTest,
                mandator.EducationCardDisplayHistoryOfTrainings,
                mandator.EducationCardDisplayHistoryOfDocuments,
                mandator.EducationCardDisplayHistoryOfModules
            });
            string recordsInDatabaseParameter = "@recordsInDatabase";
            parameters.Add(recordsInDatabaseParameter, null, DbType.Int32, ParameterDirection.Output);

            AppUser.Get(userId, false);

            using (IDbConnection connection = Database.CreateConnection())
            {
                connection.Open();
                // ToList runs the row mapping inside the using block, so every row is converted
                // before the connection is disposed.
                return connection.Query("sp_TileEducationCard", parameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure)
                    .Select(x =>
                    {
                        Guid itemId = (Guid)x.item_id;
                        Guid id = (Guid)x.id;
                        // A null version stays null; otherwise the value is read through its
                        // string form.
                        int? version = x.version != null ? CommonHelper.GetInt(x.version.ToString()) : null;
                        // An image URL is built only when the row carries an image file id.
                        string imageUrl = x.image_file_id != null ? BOFiles.GetFileURL(urlRoot, x.image_file_id.ToString(), true) : null;
                        // A missing type becomes ItemType.Unknown, and any other value is cast
                        // from its integer form.
                        ItemType type = x.type != null ? (ItemType)CommonHelper.GetInt(x.type.ToString()) : ItemType.Unknown;
                        return new EducationHistoryTileEntry(id, itemId, type, version, imageUrl, x.titleForLearner.ToString(), x.description);
                    })
                    .ToList();
            }
        }
    }
}
