/*
 * Reads, maps, creates or changes, and logically deletes rows of tblObjects through stored
 * procedures, and creates or removes temporary versions of them. GetObject returns a raw DataRow,
 * which MapRowToObject then copies into an ObjectModel. ChangeObject passes the id both in and
 * out, so one call covers both insert and update, and it reports the version that is current
 * afterwards. The two instance methods belong to IObjectData and pass the version handling to
 * DbVersionData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Exceptions;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Simple versioned objects of a mandator that have a title, a title for learners and a description (table tblObjects),
    /// told apart by their <see cref="ObjectType"/>: qualifications, chats, protocol types, agenda contents, ...
    /// </summary>
    [ComVisible(true)]
    public class BOObjects : IObjectData
    {
        /// <summary>
        /// Only GetObject writes to this logger, to warn when a row is missing.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BOObjects));

        /// <summary>
        /// Kind of an object (column objectType).
        /// </summary>
        public enum ObjectType
        {
            /// <summary>
            /// These numbers are what the objectType column holds: ChangeObject sends (int)type and
            /// MapRowToObject casts the stored number back, so renumbering a member would misread
            /// rows that already exist.
            /// </summary>
            Qualification = 1,
            MainFocus = 2,
            ExternalItemCategory = 3,
            ProtocolType = 4,
            TrainingAgendaContent = 5,
            TrainingAgendaLearningTarget = 6,
            TrainingAgendaSkill = 7,
            Chat = 8
        }

        /// <summary>
        /// Column names of tblObjects.
        /// </summary>
        public static class Columns
        {
            /// <summary>
            /// MapRowToObject reads the row through these names, and RemoveTempVersion uses Id as
            /// the key column.
            /// </summary>
            public static readonly string Id = "id";
            public static readonly string Version = "version";
            public static readonly string MandatorId = "mandator_id";
            public static readonly string ObjectType = "objectType";
            public static readonly string Title = "title";
            public static readonly string TitleForLearners = "titleForLearners";
            public static readonly string Description = "description";
            public static readonly string DeletedByUserId = "deletedBy_user_id";
            public static readonly string DeletedBy = "deletedBy";
            public static readonly string DeletedDate = "deleted";
        }

        /// <summary>
        /// The object with the given id in the given version (null: the current one); null when there is none.
        /// </summary>
        public static DataRow GetObject(Guid id, int? version)
        {
            const string sp = "sp_GetObject";
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = id },
                new SqlParameter("@version", SqlDbType.Int) { Value = (object)version ?? DBNull.Value }
            };

            using (var dbAccess = new DbAccess())
            {
                DataSet dataSet;
                // The procedure's return value goes into ExtractDataRows along with the data set.
                int returnValue = dbAccess.GetDataSetRows(out dataSet, sp, parms);
                List<DataRow> rows = dataSet.ExtractDataRows(returnValue);
                // A null list and an empty list are both treated as "no such object".
                if (rows == null || rows.Count == 0)
                {
                    // This only logs a warning and returns null instead of throwing, so callers
                    // must check the result for null.
                    log.WarnFormat("{0} returned no row for object '{1}' (version {2}), return value {3}", sp, id, version, returnValue);
                    return null;
                }
                // If the procedure returns several rows, only the first is used.
                return rows[0];
            }
        }

        /// <summary>
        /// Copies the columns of an object row into <paramref name="model"/> (a new <see cref="ObjectModel"/> when null) and returns it.
        /// </summary>
        public static ObjectModel MapRowToObject(DataRow row, ObjectModel model)
        {
            // Only the row must be given; a null model just makes a new ObjectModel here.
            if (row == null)
            {
                throw new ArgumentNullException(nameof(row));
            }

            var result = model ?? new ObjectModel();
            result.Id = row.GetColumnValue(Columns.Id, Guid.Empty);
            result.Version = row.GetColumnValue<int?>(Columns.Version, null);
            result.MandatorId = row.GetColumnValue(Columns.MandatorId, Guid.Empty);
            // The column is checked for presence and for DBNull before the cast. A row without it
            // leaves Type as the passed model had it, or at the default in a new model.
            // Convert.ToInt32 accepts whichever numeric SQL type the column has.
            if (row.Table.Columns.Contains(Columns.ObjectType) && !row.IsNull(Columns.ObjectType))
            {
                result.Type = (ObjectType)Convert.ToInt32(row[Columns.ObjectType]);
            }
            result.Title = row.GetColumnValue<string>(Columns.Title, null);
            result.TitleForLearners = row.GetColumnValue<string>(Columns.TitleForLearners, null);
            result.Description = row.GetColumnValue<string>(Columns.Description, null);
            // ModifiedData reads its own columns from the whole row.
            result.ModifiedData = new ModifiedData(row);
            result.DeletedByUserId = row.GetColumnValue<int?>(Columns.DeletedByUserId, null);
            result.DeletedBy = row.GetColumnValue<string>(Columns.DeletedBy, null);
            result.DeletedDate = row.GetColumnValue<DateTime?>(Columns.DeletedDate, null);
            return result;
        }

        /// <summary>
        /// Creates (<paramref name="id"/> null: it receives the new id) or changes an object; <paramref name="newVersion"/> receives
        /// the version that is now current.
        /// </summary>
        public static void ChangeObject(ObjectType type, ref Guid? id, Guid mandatorId, string title, string titleForLearners, string description,
            AppUser currentUser, out int newVersion)
        {
            const string sp = "sp_ChangeObject";
            // InputOutput is what lets one call do both jobs: a null id is sent as DBNull and the
            // procedure writes the id of the object it made back into this parameter.
            var idParameter = new SqlParameter("@id", SqlDbType.UniqueIdentifier)
            {
                Value = (object)id ?? DBNull.Value,
                Direction = ParameterDirection.InputOutput
            };
            // Output only: the procedure sets the version, and no value goes in.
            var versionParameter = new SqlParameter("@version", SqlDbType.Int) { Direction = ParameterDirection.Output };
            var parms = new List<SqlParameter>
            {
                idParameter,
                new SqlParameter("@objectType", SqlDbType.Int) { Value = (int)type },
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@title", SqlDbType.NVarChar) { Value = (object)title ?? DBNull.Value },
                new SqlParameter("@titleForLearners", SqlDbType.NVarChar) { Value = (object)titleForLearners ?? DBNull.Value },
                new SqlParameter("@description", SqlDbType.NVarChar) { Value = (object)description ?? DBNull.Value },
                new SqlParameter("@current_user_id", SqlDbType.Int) { Value = currentUser.UserId },
                versionParameter
            };

            using (var dbAccess = new DbAccess())
            {
                int returnValue = dbAccess.Execute(sp, parms);
                // Any return value other than OK throws. The ref id and newVersion are then never
                // written, so the caller's id keeps its old value.
                if (returnValue != (int)SP_RETURN_VALUE.OK)
                {
                    throw new DatabaseException(sp, returnValue);
                }
            }

            // Output values are read after the using block, once the procedure has run. For
            // example, a create with id null that gets back a new Guid and version 1 leaves id
            // holding that Guid and newVersion holding 1. A DBNull version gives 0.
            id = idParameter.Value == DBNull.Value ? (Guid?)null : (Guid)idParameter.Value;
            newVersion = versionParameter.Value == DBNull.Value ? 0 : Convert.ToInt32(versionParameter.Value);
        }

        /// <summary>
        /// Deletes an object (logically: it keeps who deleted it and when); true when it was deleted.
        /// </summary>
        public static bool DeleteObject(Guid id, AppUser deletingUser)
        {
            const string sp = "sp_DeleteObject";
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = id },
                new SqlParameter("@current_user_id", SqlDbType.Int) { Value = deletingUser.UserId }
            };

            // TryExecute reports the outcome as a bool rather than throwing; the third argument
            // describes the object for that call.
            return DbProcedures.TryExecute(sp, parms, string.Format("object '{0}'", id));
        }

        public Result<Core.DTO.Object> CreateTempVersion(Core.DTO.Object obj, int currentUserId)
        {
            // obj.ObjectType is passed as it is, while ChangeObject casts its enum to int.
            var parms = new List<SqlParameter>
            {
                new SqlParameter("id", SqlDbType.UniqueIdentifier) { Value = obj.Id },
                new SqlParameter("mandator_id", SqlDbType.UniqueIdentifier) { Value = obj.MandatorId },
                new SqlParameter("objectType", SqlDbType.Int) { Value = obj.ObjectType },
                new SqlParameter("title", SqlDbType.NVarChar) { Value = (object)obj.Title ?? DBNull.Value },
                new SqlParameter("titleForLearners", SqlDbType.NVarChar) { Value = (object)obj.TitleForLearners ?? DBNull.Value },
                new SqlParameter("description", SqlDbType.NVarChar) { Value = (object)obj.Description ?? DBNull.Value },
                new SqlParameter("current_user_id", SqlDbType.Int) { Value = currentUserId }
            };
            // DbVersionData is given the object's version as it stands. The lambda stores any
            // version it is handed in obj.Version, so the caller's object ends up with the new
            // temporary version number.
            return DbVersionData.CreateTempVersion("sp_CreateObjectTempVersion", parms, obj.Version, obj, version => obj.Version = version);
        }

        public bool RemoveTempVersion(Guid id, int version)
        {
            // The table and the key column name the rows to remove, and only the Success flag of
            // the result is passed on.
            return DbVersionData.DeleteTempVersion(id, version, TableConstants.Objects, Columns.Id).Success;
        }
    }
}
