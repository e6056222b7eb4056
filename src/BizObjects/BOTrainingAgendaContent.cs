/*
 * Stores and loads training agenda content records and their assignments through stored procedures
 * and Dapper. Create and Save send the same id, scorable flag and user, and both copy the
 * procedure's @mainVersion output into the model. Reads either return the raw DataRow or map rows
 * by setting IsScorable and passing the rest to BOObjects.MapRowToObject. Delete removes the
 * relationships and then the object inside one TransactionScope, so the scope is completed only
 * when both steps succeed. ViewComparer compares models by the shared title view comparison plus
 * the version.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Transactions;
using static Veldabex.BizObjects.Comparers.ObjectComparer;
using WELRODOR.Utils;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.BizObjects.Exceptions;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Saves and loads information of type TrainingAgendaContentModel in the database.
    /// </summary>
    [ComVisible(true)]
    public class BOTrainingAgendaContent
    {
        /// <summary>
        /// Column names specific to this content; the common object columns are mapped by
        /// BOObjects.
        /// </summary>
        public static class Columns
        {
            public static readonly string IsScorable = "isScorable";
        }

        public static void Create(TrainingAgendaContentModel model, int userId)
        {
            const string storedName = "sp_CreateTrainingAgendaContent";

            var mainVersionParameter = new SqlParameter("@mainVersion", SqlDbType.Int)
            {
                Direction = ParameterDirection.Output
            };

            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@Id", SqlDbType.UniqueIdentifier) { Value = model.Id },
                new SqlParameter("@isScorable", SqlDbType.Bit) { Value = model.IsScorable },
                new SqlParameter("@userId", SqlDbType.Int) { Value = userId },
                mainVersionParameter
            };

            using (var dbAccess = new DbAccess())
            {
                var result = dbAccess.Execute(storedName, parameters);
                if (result != (int)SP_RETURN_VALUE.OK)
                {
                    throw new DatabaseException(storedName, result);
                }

                // Set new value for instance object
                model.MainVersion = (int)mainVersionParameter.Value;
            }
        }

        /// <summary>
        /// Returns the raw row so that callers can map it themselves. mainVersion and isDeleted are
        /// passed to the procedure as filters.
        /// </summary>
        public static DataRow Get(Guid id, int? mainVersion = null, bool isDeleted = false)
        {
            const string storedName = "sp_GetTrainingAgendaContentById";

            DataSet result;
            int returnValue;

            using (var dbAccess = new DbAccess())
            {
                returnValue = dbAccess.GetDataSetRows(out result, storedName, new List<SqlParameter>
                {
                    new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = id },
                    new SqlParameter("@mainVersion", SqlDbType.Int) { Value = mainVersion },
                    new SqlParameter("@isDeleted", SqlDbType.Bit) { Value = isDeleted }
                });
            }

            var dataTable = DbUtil.ExtractDataRows(result, returnValue);

            // Zero rows and a null extraction both raise DatabaseException. Single then throws
            // when more than one row comes back, so exactly one row is required.
            if (dataTable == null || dataTable.Count == 0)
                throw new DatabaseException("No row returned", storedName, returnValue);

            return dataTable.Single();
        }

        /// <summary>
        /// Updates the content through its own procedure, with the same parameters as Create, and
        /// refreshes MainVersion from the output.
        /// </summary>
        public static void Save(TrainingAgendaContentModel model, int userId)
        {
            const string storedName = "sp_SaveTrainingAgendaContent";

            var mainVersionParameter = new SqlParameter("@mainVersion", SqlDbType.Int)
            {
                Direction = ParameterDirection.Output
            };

            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@Id", SqlDbType.UniqueIdentifier) { Value = model.Id },
                new SqlParameter("@isScorable", SqlDbType.Bit) { Value = model.IsScorable },
                new SqlParameter("@userId", SqlDbType.Int) { Value = userId },
                mainVersionParameter
            };

            using (var dbAccess = new DbAccess())
            {
                var result = dbAccess.Execute(storedName, parameters);
                if (result != (int)SP_RETURN_VALUE.OK)
                {
                    throw new DatabaseException(storedName, result);
                }

                // Set new value for instance object
                model.MainVersion = (int)mainVersionParameter.Value;
            }
        }

        /// <summary>
        /// Lists content that can be assigned, optionally limited to one mandator. The title filter
        /// goes through DbUtil.WildcardSearch before it reaches the procedure.
        /// </summary>
        public static List<TrainingAgendaContentModel> SelectForAssignment(Guid? mandatorId, string titleFilter)
        {
            const string storedName = "sp_SelectTrainingAgendaContentsForAssignment";

            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@mandatorId", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@titleFilter", SqlDbType.NVarChar) { Value = DbUtil.WildcardSearch(titleFilter) }
            };

            DataSet trainingAgendaDaysDataSet;
            int result;

            using (var dbAccess = new DbAccess())
            {
                result = dbAccess.GetDataSetRows(out trainingAgendaDaysDataSet, storedName, parameters);
            }

            var dataTable = DbUtil.ExtractDataRows(trainingAgendaDaysDataSet, result);
            if (dataTable == null)
            {
                throw new DatabaseException("No row returned", storedName, result);
            }

            return dataTable.Select(r => MapRowToObject(r)).ToList();
        }

        public static bool CheckIfAssigned(Guid contentId)
        {
            int result = 0;
            string procedureName = "sp_CheckTrainingAgendaContent";

            List<SqlParameter> parameters = new List<SqlParameter> {
                 new SqlParameter("@contentId", SqlDbType.UniqueIdentifier) { Value = contentId}
            };

            using (var dbAccess = new DbAccess())
            {
                // The scalar is cast to int, so the procedure must return an integer. Any nonzero
                // value means the content is assigned.
                result = (int)dbAccess.ExecuteScalar(procedureName, parameters);
            }

            return result != 0;

        }

        /// <summary>
        /// Removes the links between this content and other records without deleting the content
        /// itself; Delete calls it first.
        /// </summary>
        public static void DeleteRelationships(Guid contentId)
        {
            const string storedName = "sp_DeleteTrainingAgendaContentRelationships";

            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@contentId", SqlDbType.UniqueIdentifier) { Value = contentId }
            };

            using (var dbAccess = new DbAccess())
            {
                var result = dbAccess.Execute(storedName, parameters);
                if (result != (int)SP_RETURN_VALUE.OK)
                {
                    throw new DatabaseException(storedName, result);
                }
            }
        }

        public static bool Delete(Guid contentId, AppUser deletingUser)
        {
            var success = false;

            // If DeleteObject returns false, or either step throws, Complete is never called, and
            // disposing the scope rolls back the work enlisted in it.
            using (var scope = new TransactionScope())
            {
                DeleteRelationships(contentId);
                success = BOObjects.DeleteObject(contentId, deletingUser);

                if (success)
                {
                    scope.Complete();
                }
            }

            return success;
        }

        public static List<TrainingAgendaLearningTarget> GetTrainingAgendaLearningTargets(Guid training_id)
        {
            try
            {
                using (IDbConnection conn = Database.CreateConnection())
                {
                    conn.Open();
                    return conn.Query<TrainingAgendaLearningTarget>("sp_GetTrainingAgendaLearningTargets", new { training_id }, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();
                }
            }
            catch (SqlException)
            {
                // A database error is absorbed here and shows up as an empty list, the same result
                // as a training that has no learning targets.
                return new List<TrainingAgendaLearningTarget>();
            }
        }

        /// <summary>
        /// IsScorable defaults to true in the GetColumnValue call. BOObjects then fills the shared
        /// object fields on the same model, which is returned.
        /// </summary>
        public static TrainingAgendaContentModel MapRowToObject(DataRow row, TrainingAgendaContentModel existingModel = null)
        {
            var model = existingModel ?? new TrainingAgendaContentModel();

            model.IsScorable = DbUtil.GetColumnValue<bool>(row, Columns.IsScorable, true);

            BOObjects.MapRowToObject(row, model);

            return model;
        }


        /// <summary>
        /// Returns the single static comparer instance. Equality covers only what
        /// ObjectModelTitleViewComparer checks, plus Version.
        /// </summary>
        public static IEqualityComparer<TrainingAgendaContentModel> ViewComparer
        {
            get { return ViewModelComparerInstance; }
        }

        private static readonly IEqualityComparer<TrainingAgendaContentModel> ViewModelComparerInstance = new TrainingAgendaContentModelViewComparer();

        private sealed class TrainingAgendaContentModelViewComparer : IEqualityComparer<TrainingAgendaContentModel>
        {


            public bool Equals(TrainingAgendaContentModel x, TrainingAgendaContentModel y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                // The exact runtime types must match, so a subclass instance never equals a base
                // instance.
                if (x.GetType() != y.GetType()) return false;
                return ObjectModelTitleViewComparer.Equals(x, y) && ValueEquality.AreNullableIntsEqual(x.Version, y.Version);
            }

            public int GetHashCode(TrainingAgendaContentModel obj)
            {
                // Combines the title view hash with the version hash, so models that compare equal
                // also hash alike.
                return HashUtilities.CombineHashCodes(ObjectModelTitleViewComparer.GetHashCode(obj), obj.Version.GetHashCode());
            }
        }
    }
}
