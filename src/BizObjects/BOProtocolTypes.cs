/*
 * Reads and writes protocol types through stored procedures, each call opening a DbAccess in a
 * using block, passing SqlParameters and turning the return code and result rows into data or a
 * DatabaseException. Lookups hand back raw DataRows or id/title pairs, while Create and Save send
 * a ProtocolTypeModel's flags and pattern and write the version number the database returns into
 * the model. MapDataRowToObject turns a row back into a model using the Columns names, and
 * ViewComparer decides whether two models differ in the fields it compares. The return code means
 * different things per method: most treat non-zero as failure, but IsMandatoryMainFocusForTraining
 * reads it as the answer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using static Veldabex.BizObjects.Comparers.ObjectComparer;
using Veldabex.BizObjects.Exceptions;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.DataAccess;
using WELRODOR.Utils;
using Veldabex.BizObjects.Model;

namespace Veldabex.BizObjects
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class BOProtocolTypes
    {

        /// <summary>
        /// Result column names read by MapDataRowToObject; Create and Save send parameters with the
        /// same names, so renaming a column in a procedure means updating both places.
        /// </summary>
        public static class Columns
        {
            public static readonly string DisplayCompetencies = "displayCompetencies";
            public static readonly string MethodEntryRequired = "methodEntryRequired";
            public static readonly string MediaEntryRequired = "mediaEntryRequired";
            public static readonly string ManualAgendaPointScorable = "manualAgendaPointScorable";
            public static readonly string MandatoryMainFocus = "mandatoryMainFocus";
            public static readonly string Pattern = "pattern";
            public static readonly string AgendaRequired = "agendaRequired";
        }

        /// <summary>
        /// mainVersion null is passed through as the parameter value and isDeleted defaults to
        /// false. A failed extraction or zero rows throws DatabaseException, and more than one row
        /// makes Single throw InvalidOperationException.
        /// </summary>
        public static DataRow Get(
            Guid id,
            int? mainVersion = null,
            bool isDeleted = false)
        {
            const string sp = "sp_GetProtocolTypeById";

            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = id },
                new SqlParameter("@mainVersion", SqlDbType.Int) { Value = mainVersion },
                new SqlParameter("@isDeleted", SqlDbType.Bit) { Value = isDeleted },
            };

            DataSet dataSet;
            int returnValue;
            using (var dbAccess = new DbAccess())
            {
                // A DataSet holds its rows in memory, so it can still be read after the connection
                // is disposed at the end of the using block.
                returnValue = dbAccess.GetDataSetRows(out dataSet, sp, parameters);
            }

            var dataRows = dataSet.ExtractDataRows(returnValue);

            if (dataRows == null || dataRows.Count == 0)
            {
                throw new DatabaseException("No row returned", sp, returnValue);
            }

            return dataRows.Single();
        }

        /// <summary>
        /// The model is changed only when the procedure returns 0; any other code throws before
        /// MainVersion is touched.
        /// </summary>
        public static void Create(
            ProtocolTypeModel model,
            int userId)
        {
            const string sp = "sp_CreateProtocolType";

            var mainVersion = new SqlParameter("@mainVersion", SqlDbType.Int) { Direction = ParameterDirection.Output };
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@Id", SqlDbType.UniqueIdentifier) { Value = model.Id },
                new SqlParameter("@displayCompetencies", SqlDbType.Bit) { Value = model.DisplayCompetencies },
                new SqlParameter("@methodEntryRequired", SqlDbType.Bit) { Value = model.MethodEntryRequired },
                new SqlParameter("@mediaEntryRequired", SqlDbType.Bit) { Value = model.MediaEntryRequired },
                new SqlParameter("@manualAgendaPointScorable", SqlDbType.Bit) { Value = model.ManualAgendaPointScorable },
                new SqlParameter("@mandatoryMainFocus", SqlDbType.Bit) { Value = model.MandatoryMainFocus },
                new SqlParameter("@pattern", SqlDbType.NVarChar) { Value = model.Pattern },
                new SqlParameter("@agendaRequired", SqlDbType.Bit) { Value = model.AgendaRequired },
                new SqlParameter("@userId", SqlDbType.Int) { Value = userId },
                mainVersion
            };

            using (var dbAccess = new DbAccess())
            {
                var returnValue = dbAccess.Execute(sp, parameters);
                if (returnValue != 0)
                {
                    throw new DatabaseException(sp, returnValue);
                }

                // The unboxing cast needs the procedure to set @mainVersion on success; DBNull
                // there throws InvalidCastException after the insert has run.
                model.MainVersion = (int)mainVersion.Value;
            }
        }

        /// <summary>
        /// Sends the same parameter list as Create to a different procedure, so a new model field
        /// has to be added to both lists.
        /// </summary>
        public static void Save(
            ProtocolTypeModel model,
            int userId)
        {
            const string sp = "sp_SaveProtocolType";

            var mainVersion = new SqlParameter("@mainVersion", SqlDbType.Int) { Direction = ParameterDirection.Output };
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@Id", SqlDbType.UniqueIdentifier) { Value = model.Id },
                new SqlParameter("@displayCompetencies", SqlDbType.Bit) { Value = model.DisplayCompetencies },
                new SqlParameter("@methodEntryRequired", SqlDbType.Bit) { Value = model.MethodEntryRequired },
                new SqlParameter("@mediaEntryRequired", SqlDbType.Bit) { Value = model.MediaEntryRequired },
                new SqlParameter("@manualAgendaPointScorable", SqlDbType.Bit) { Value = model.ManualAgendaPointScorable },
                new SqlParameter("@mandatoryMainFocus", SqlDbType.Bit) { Value = model.MandatoryMainFocus },
                new SqlParameter("@pattern", SqlDbType.NVarChar) { Value = model.Pattern },
                new SqlParameter("@agendaRequired", SqlDbType.Bit) { Value = model.AgendaRequired },
                new SqlParameter("@userId", SqlDbType.Int) { Value = userId },
                mainVersion
            };

            using (var dbAccess = new DbAccess())
            {
                var returnValue = dbAccess.Execute(sp, parameters);
                if (returnValue != 0)
                {
                    throw new DatabaseException(sp, returnValue);
                }

                model.MainVersion = (int)mainVersion.Value;
            }
        }

        /// <summary>
        /// Text filters go through DbUtil.WildcardSearch before reaching the procedure; sort field,
        /// direction and paging values are passed as given.
        /// </summary>
        public static DataTable Select(
            Guid? mandatorId,
            string globalSearch,
            string lastModifiedByFilter,
            string sortField,
            bool isSortAscending,
            int pageIndex,
            int recordsPerpage,
            out int totalRecords)
        {
            const string sp = "sp_SelectProtocolTypes";

            var totalRecordsParam = new SqlParameter("@totalRecords", SqlDbType.Int) { Direction = ParameterDirection.Output };
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@mandatorId", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@globalSearch", SqlDbType.NVarChar) { Value = DbUtil.WildcardSearch(globalSearch) },
                new SqlParameter("@lastModifiedByFilter", SqlDbType.NVarChar) { Value = DbUtil.WildcardSearch(lastModifiedByFilter) },
                new SqlParameter("@sortField", SqlDbType.NVarChar) { Value = sortField },
                new SqlParameter("@sortAsc", SqlDbType.Bit) { Value = isSortAscending },
                new SqlParameter("@pageIndex", SqlDbType.Int) { Value = pageIndex },
                new SqlParameter("@recordsPerPage", SqlDbType.Int) { Value = recordsPerpage },
                totalRecordsParam
            };

            using (var dbAccess = new DbAccess())
            {
                DataSet dataSet;
                var returnValue = dbAccess.GetDataSetRows(out dataSet, sp, parameters);
                // The count is unboxed before the return code is checked, so the procedure must
                // set @totalRecords on every path or the cast throws instead of DatabaseException.
                totalRecords = (int)totalRecordsParam.Value;

                // A non-zero return code, a null DataSet or no tables all throw; an empty first
                // table is returned as an empty page.
                if (returnValue != 0 || dataSet == null || dataSet.Tables.Count == 0)
                {
                    throw new DatabaseException(sp, returnValue);
                }

                return dataSet.Tables[0];
            }
        }

        /// <summary>
        /// Builds the pairs in row order, passing Guid.Empty and null as the column defaults. A
        /// failed extraction throws, while zero rows returns an empty list.
        /// </summary>
        public static List<KeyValuePair<Guid, string>> SelectIdAndTitles(Guid? mandatorId)
        {
            const string sp = "sp_SelectProtocolTypesIdAndTitles";

            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@mandatorId", SqlDbType.UniqueIdentifier) { Value = mandatorId }
            };

            DataSet dataSet;
            int returnValue;
            using (var dbAccess = new DbAccess())
            {
                returnValue = dbAccess.GetDataSetRows(out dataSet, sp, parameters);
            }

            var dataRows = dataSet.ExtractDataRows(returnValue);

            if (dataRows == null)
            {
                throw new DatabaseException(sp, returnValue);
            }

            List<KeyValuePair<Guid, string>> idAndTitles = new List<KeyValuePair<Guid, string>>();
            foreach (DataRow row in dataRows)
            {
                idAndTitles.Add(new KeyValuePair<Guid, string>(
                    row.GetColumnValue(BOObjects.Columns.Id, default(Guid)),
                    row.GetColumnValue(BOObjects.Columns.Title, default(string))));
            }

            return idAndTitles;
        }

        /// <summary>
        /// Same extraction and pair building as SelectIdAndTitles; the ids go to the procedure as
        /// one parameter built by DbUtil.Param, and the order and any repeats come straight from
        /// the result rows.
        /// </summary>
        public static List<KeyValuePair<Guid, string>> GetProtocolTypesAssignedToTrainingTitles(List<Guid> protocolTypeIds)
        {
            const string sp = "sp_SelectProtocolTypesAssignedToTrainingTitles";

            var param = new List<SqlParameter> {
                DbUtil.Param("@protocolTypeIds", protocolTypeIds)};

            DataSet dataSet;
            int returnValue;
            using (var dbAccess = new DbAccess())
            {
                returnValue = dbAccess.GetDataSetRows(out dataSet, sp, param);
            }

            var dataRows = dataSet.ExtractDataRows(returnValue);

            if (dataRows == null)
            {
                throw new DatabaseException(sp, returnValue);
            }

            var idAndTitles = new List<KeyValuePair<Guid, string>>();

            foreach (var row in dataRows)
            {
                idAndTitles.Add(new KeyValuePair<Guid, string>(
                    row.GetColumnValue(BOObjects.Columns.Id, default(Guid)),
                    row.GetColumnValue(BOObjects.Columns.Title, default(string))));
            }

            return idAndTitles;
        }

        /// <summary>
        /// The procedure's return code is the answer: 1 gives true and any other value, error codes
        /// included, gives false, so a failed call can't be told apart from a plain no.
        /// </summary>
        public static bool IsMandatoryMainFocusForTraining(Guid trainingTitleId)
        {
            const string sp = "sp_IsMandatoryMainFocusForTraining";

            bool isMandatoryMainFocus = false;
            int returnValue;
            using (var dbAccess = new DbAccess())
            {
                returnValue = dbAccess.Execute(sp, new List<SqlParameter>
                {
                    new SqlParameter("@trainingTitleId", SqlDbType.UniqueIdentifier) { Value = trainingTitleId }
                });
            }

            if (returnValue == 1)
            {
                isMandatoryMainFocus = true;
            }

            return isMandatoryMainFocus;
        }

        /// <summary>
        /// Unlike Get, no row or a failed extraction returns null instead of throwing; several rows
        /// still make Single throw.
        /// </summary>
        public static DataRow GetAssignedProtocolType(Guid trainingTitleId)
        {
            const string sp = "sp_GetAssignedProtocolType";

            DataSet dataSet;
            int returnValue;
            using (var dbAccess = new DbAccess())
            {
                returnValue = dbAccess.GetDataSetRows(out dataSet, sp, new List<SqlParameter>
                {
                    new SqlParameter("@trainingTitleId", SqlDbType.UniqueIdentifier) { Value = trainingTitleId }
                });
            }

            var dataRows = dataSet.ExtractDataRows(returnValue);

            if (dataRows == null || dataRows.Count == 0)
            {
                return null;
            }

            return dataRows.Single();
        }

        /// <summary>
        /// Runs the delete for the listed ids with the acting user and turns the returned rows into
        /// id/title entries; only a failed extraction throws.
        /// </summary>
        public static Dictionary<Guid, string> DeleteUnassignedProtocolTypes(List<Guid> protocolTypeIds, int userIdPerformingDelete)
        {
            const string sp = "sp_DeleteProtocolTypesNotAssignedToTrainingTitles";

            var param = new List<SqlParameter>
            {
                DbUtil.Param("@protocolTypeIds", protocolTypeIds),
                new SqlParameter("@userIdPerformingDelete", SqlDbType.Int) { Value = userIdPerformingDelete }
            };

            DataSet dataSet;
            int returnValue;
            List<DataRow> dataRows;
            using (var dbAccess = new DbAccess())
            {
                returnValue = dbAccess.GetDataSetRows(out dataSet, sp, param);
                dataRows = dataSet.ExtractDataRows(returnValue);

                if (dataRows == null)
                {
                    throw new DatabaseException(sp, returnValue);
                }
            }

            //+ Dictionary that contains the idTitelToProtocolType
            return dataRows.ToDictionary(keyRow => keyRow.GetColumnValue(BOObjects.Columns.Id, default(Guid)),
                                         valRow => valRow.GetColumnValue(BOObjects.Columns.Title, default(string)));
        }


        /// <summary>
        /// The procedure must return exactly one row; zero rows, several rows or a failed
        /// extraction all throw DatabaseException.
        /// </summary>
        public static EmptyProtocolTypeRelations GetEmptyProtocolTypeRelations(Guid protocolTypeId)
        {
            const string sp = "sp_CheckTrainingAgendaForProtocolTypeValidation";

            var param = new List<SqlParameter> {
                new SqlParameter("@protocolTypeId", SqlDbType.UniqueIdentifier) { Value = protocolTypeId } };
            
            DataSet dataSet;
            int returnValue;
            List<DataRow> dataRows;
            using (var dbAccess = new DbAccess())
            {
                returnValue = dbAccess.GetDataSetRows(out dataSet, sp, param);
                dataRows = dataSet.ExtractDataRows(returnValue);                
                if (dataRows == null || dataRows.Count != 1)
                {
                    throw new DatabaseException(sp, returnValue);
                }
            }

            // Each flag is true only when its column reads 1, and the default of 0 makes absent
            // values false. The names are looked up exactly as written here, so they must match
            // the result set.
            return new EmptyProtocolTypeRelations
            {
                HasEmptyMethod = dataRows[0].GetColumnValue("hasEmtpyMethod", 0) == 1,
                HasEmptyMedia = dataRows[0].GetColumnValue("hasEmtpyMedia", 0) == 1,
                HasEmptyTarget = dataRows[0].GetColumnValue("hasEmtpyTarget", 0) == 1
            };
        }

        /// <summary>
        /// Fills existingModel in place and returns that same instance when one is given, otherwise
        /// a new model. Absent values fall back to false and an empty pattern, and
        /// BOObjects.MapRowToObject then maps the shared object columns onto the same model.
        /// </summary>
        public static ProtocolTypeModel MapDataRowToObject(DataRow row, ProtocolTypeModel existingModel=null)
        {
            var model = existingModel ?? new ProtocolTypeModel();

            model.DisplayCompetencies = row.GetColumnValue(Columns.DisplayCompetencies, false);
            model.ManualAgendaPointScorable = row.GetColumnValue(Columns.ManualAgendaPointScorable, false);
            model.MediaEntryRequired = row.GetColumnValue(Columns.MediaEntryRequired, false);
            model.MethodEntryRequired = row.GetColumnValue(Columns.MethodEntryRequired, false);
            model.MandatoryMainFocus = row.GetColumnValue(Columns.MandatoryMainFocus, false);
            model.Pattern = row.GetColumnValue(Columns.Pattern, string.Empty);
            model.AgendaRequired = row.GetColumnValue(Columns.AgendaRequired, false);

            BOObjects.MapRowToObject(row, model);

            return model;
        }

        /// <summary>
        /// One comparer instance is shared by every caller of ViewComparer.
        /// </summary>
        private static readonly IEqualityComparer<ProtocolTypeModel> ViewModelComparerInstance = new ProtocolTypeModelViewComparer();
        public static IEqualityComparer<ProtocolTypeModel> ViewComparer
        {
            get { return ViewModelComparerInstance; }
        }


        private sealed class ProtocolTypeModelViewComparer : IEqualityComparer<ProtocolTypeModel>
        {
            /// <summary>
            /// Two nulls or the same reference are equal; one null, or different runtime types such
            /// as a subclass against the base model, are unequal. Otherwise the title comparison
            /// and all seven protocol-specific properties must match, with Pattern compared through
            /// ValueEquality.AreStringsEqual.
            /// </summary>
            public bool Equals(ProtocolTypeModel x, ProtocolTypeModel y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (x == null)
                {
                    return false;
                }

                if (y == null)
                {
                    return false;
                }

                if (x.GetType() != y.GetType())
                {
                    return false;
                }

                return ObjectModelTitleViewComparer.Equals(x, y)
                    && x.DisplayCompetencies == y.DisplayCompetencies
                    && x.MethodEntryRequired == y.MethodEntryRequired
                    && x.MediaEntryRequired == y.MediaEntryRequired
                    && x.ManualAgendaPointScorable == y.ManualAgendaPointScorable
                    && x.AgendaRequired == y.AgendaRequired
                    && x.MandatoryMainFocus == y.MandatoryMainFocus
                    && ValueEquality.AreStringsEqual(x.Pattern, y.Pattern);
            }

            /// <summary>
            /// Hashes the same fields Equals compares, so equal models hash alike; a field added to
            /// Equals has to be added here too.
            /// </summary>
            public int GetHashCode(ProtocolTypeModel obj)
            {
                return HashUtilities.CombineHashCodes(
                    ObjectModelTitleViewComparer.GetHashCode(obj),
                    obj.DisplayCompetencies,
                    obj.MethodEntryRequired,
                    obj.MediaEntryRequired,
                    obj.ManualAgendaPointScorable,
                    obj.AgendaRequired,
                    obj.MandatoryMainFocus,
                    HashUtilities.HashString(obj.Pattern));
            }
        }
    }
}
