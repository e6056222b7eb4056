/*
 * Reads and writes training agenda days and their entries through stored procedures, and checks
 * whether an agenda covers every day of a date range. Each write builds SqlParameters, runs the
 * procedure through a DbAccess scoped to the call, and throws DatabaseException unless the return
 * code is SP_RETURN_VALUE.OK. Saves then copy the procedure's output id back into the model, so a
 * newly stored record gets its id. Reads fill a DataSet, extract its rows with DbUtil and map each
 * row to a model whose change tracking is reset. Entry saves send removed entries to a private
 * delete instead of the save procedure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Veldabex.BizObjects.Exceptions;
using Veldabex.DataAccess;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using static Veldabex.Web.Model.AdminTool.ContentManagement.TrainingEventModel;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BOTrainingAgenda
    {
        /// <summary>
        /// Decides whether agendaDays fills the range from startDate to endDate. Only the first
        /// entries of the list, as many as the range has days, are checked, so the list has to
        /// start with the days of the range in order; any later days are ignored.
        /// </summary>
        public static bool IsCompleteAgenda(DateTime startDate, DateTime endDate, List<TrainingEventAgendaDay> agendaDays)
        {
            TimeSpan difference = endDate.Date - startDate.Date;
            // Only the dates are used, so the time of day never matters. The +1 makes the range
            // inclusive: the 1st to the 3rd is 2 days apart and needs 3 agenda days.
            int numberOfDays = (int)difference.TotalDays + 1;

            // With fewer days than the range has, at least one day of the range has no agenda at
            // all.
            if (agendaDays.Count < numberOfDays)
            {
                return false;
            }

            List<TrainingEventAgendaDay> clearedDays = agendaDays.Take(numberOfDays).ToList();

            // The days that have at least one agenda value must equal the number of days that are
            // not inactive. Example with 3 days, one of them inactive: exactly 2 of the 3 must
            // have entries, and with none inactive all 3 must. An inactive day that has entries
            // still counts on the left side.
            return clearedDays.Count(day => day.Agenda.Values.Count > 0) == numberOfDays - clearedDays.Count(day => !day.IsActive);
        }

        public class BOTrainingAgendaDay
        {
            /// <summary>
            /// Result-set column names read by MapRowToObject when it turns a day row into a model.
            /// </summary>
            public static class Columns
            {
                public static readonly string IsActive = "active";
                public static readonly string Id = "id";
                public static readonly string TrainingId = "training_id";
                public static readonly string StartTime = "startTime";
                public static readonly string OrderId = "orderId";
            }

            // delete training day
            public static void Delete(Guid id, int userId)
            {
                // Removes the agenda day with the given id, passing userId as the current user.
                // Any return code other than OK raises DatabaseException with the procedure name
                // and the code.
                const string storedName = "sp_DeleteTrainingAgendaDay";
                var parameters = new List<SqlParameter>
                {
                    new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = id },
                    new SqlParameter("@current_user_id", SqlDbType.Int) { Value = userId }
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

            // save training day
            public static void Save(TrainingEventAgendaDay model, int userId)
            {
                const string storedName = "sp_SaveTrainingAgendaDay";

                // InputOutput lets the procedure both receive an existing id and return the id it
                // used. When the model has no id yet, the parameter is left without a value.
                SqlParameter idParam = new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Direction = ParameterDirection.InputOutput };
                if (model.Id.HasValue)
                {
                    idParam.Value = model.Id;
                }

                var parameters = new List<SqlParameter>
                {
                    idParam,
                    new SqlParameter("@training_id", SqlDbType.UniqueIdentifier) { Value = model.TrainingId },
                    new SqlParameter("@isActive", SqlDbType.Bit) { Value = model.IsActive },
                    new SqlParameter("@startTime", SqlDbType.Time) { Value = model.StartTime },
                    new SqlParameter("@current_user_id", SqlDbType.Int) { Value = userId },
                    new SqlParameter("@orderId", SqlDbType.Int) { Value = model.OrderId }
                };

                using (var dbAccess = new DbAccess())
                {
                    var result = dbAccess.Execute(storedName, parameters);
                    if (result != (int)SP_RETURN_VALUE.OK)
                    {
                        throw new DatabaseException(storedName, result);
                    }

                    // Output values can only be read after Execute returns. The value's string
                    // form is parsed back into a Guid and becomes the model's id for later saves.
                    model.Id = new Guid(idParam.Value.ToString());
                }
            }

            // select training days
            public static List<TrainingEventAgendaDay> SelectDays(Guid training_id)
            {
                // Loads all agenda days of one training, one model per returned row, in the order
                // the procedure returns them.
                const string storedName = "sp_GetTrainingAgendaDays";

                var parameters = new List<SqlParameter>
                {
                    new SqlParameter("@training_id", SqlDbType.UniqueIdentifier) { Value = training_id }
                };

                DataSet trainingAgendaDaysDataSet;
                int result;

                using (var dbAccess = new DbAccess())
                {
                    result = dbAccess.GetDataSetRows(out trainingAgendaDaysDataSet, storedName, parameters);
                }

                // A null extraction is treated as a failed read and raises DatabaseException with
                // the procedure's return code.
                var dataTable = DbUtil.ExtractDataRows(trainingAgendaDaysDataSet, result);
                if (dataTable == null)
                {
                    throw new DatabaseException("No row returned", storedName, result);
                }

                return dataTable.Select(r => MapRowToObject(r)).ToList();
            }

            /// <summary>
            /// Loads the entries of one agenda day. It sits with the day methods, but its rows are
            /// mapped by the entry class's MapRowToObject.
            /// </summary>
            public static List<TrainingEventAgendaEntry> SelectAgendaDayEntries(Guid agendaDay_id)
            {
                const string storedName = "sp_GetTrainingAgendaDayEntries";
                
                var parameters = new List<SqlParameter>
                {
                    new SqlParameter("@agendaDay_id", SqlDbType.UniqueIdentifier) { Value = agendaDay_id }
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

                return dataTable.Select(r => BOTrainingAgendaDayEntry.MapRowToObject(r)).ToList();
            }

            /// <summary>
            /// Builds a day from a row, or fills existingModel when one is given; the order id goes
            /// into the constructor only for a new model. The defaults passed to GetColumnValue are
            /// Guid.Empty for both ids, a zero start time and active. ResetChanges runs after every
            /// property has been set.
            /// </summary>
            private static TrainingEventAgendaDay MapRowToObject(DataRow row, TrainingEventAgendaDay existingModel = null)
            {
                var model = existingModel ?? new TrainingEventAgendaDay(DbUtil.GetColumnValue<int>(row, Columns.OrderId, 0));
                model.Id = DbUtil.GetColumnValue(row, Columns.Id, Guid.Empty);
                model.StartTime = DbUtil.GetColumnValue(row, Columns.StartTime, TimeSpan.Zero);
                model.IsActive = DbUtil.GetColumnValue(row, Columns.IsActive, true);
                model.TrainingId = DbUtil.GetColumnValue(row, Columns.TrainingId, Guid.Empty);
                model.ResetChanges();
                return model;
            }
        }

        /// <summary>
        /// Data access for the single entries of an agenda day, following the day methods: a read,
        /// a save that also handles removal, and mapping through the entry model's own row
        /// converter.
        /// </summary>
        public class BOTrainingAgendaDayEntry
        {
            /// <summary>
            /// Returns a list even though it looks up one id; each returned row becomes one entry.
            /// </summary>
            public static List<TrainingEventAgendaEntry> SelectAgendaEntry(Guid id)
            {
                const string storedName = "sp_GetTrainingAgendaDayEntry";

                var parameters = new List<SqlParameter>
                {
                    new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = id }
                };

                DataSet trainingAgendaEntryDataSet;
                int result;

                using (var dbAccess = new DbAccess())
                {
                    result = dbAccess.GetDataSetRows(out trainingAgendaEntryDataSet, storedName, parameters);
                }

                var dataTable = DbUtil.ExtractDataRows(trainingAgendaEntryDataSet, result);
                if (dataTable == null)
                {
                    throw new DatabaseException("No row returned", storedName, result);
                }

                return dataTable.Select(r => MapRowToObject(r)).ToList();

            }

            // delete training agenda entry
            private static void Delete(TrainingEventAgendaEntry model, int userId)
            {
                const string storedName = "sp_DeleteTrainingAgendaDayEntry";

                // Does nothing unless the model exists, has an id and is marked Removed, so an
                // entry that was never stored is not sent to the database.
                if (model != null && model.Id != null && model.Removed)
                {
                    var parameters = new List<SqlParameter>
                    {
                        new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = model.Id },
                        new SqlParameter("@current_user_id", SqlDbType.Int) { Value = userId }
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
            }

            // save training agenda day entry
            public static void Save(TrainingEventAgendaEntry model, int userId)
            {
                const string storedName = "sp_SaveTrainingAgendaDayEntry";

                // A removed entry is deleted, and the method returns without calling the save
                // procedure or changing model.Id.
                if (model.Removed)
                {
                    Delete(model, userId);
                    return;
                }

                // Uses the same id exchange as the day save: the id is sent when known and
                // returned by the procedure afterwards.
                SqlParameter idParam = new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Direction = ParameterDirection.InputOutput };
                if (model.Id != null)
                {
                    idParam.Value = model.Id;
                }
                
                var parameters = new List<SqlParameter>
                {
                    idParam,
                    new SqlParameter("@agendaDay_id", SqlDbType.UniqueIdentifier) { Value = model.AgendaId },
                    new SqlParameter("@orderId", SqlDbType.Int) { Value = model.OrderId },
                    new SqlParameter("@duration", SqlDbType.Int) { Value = model.Duration },
                    new SqlParameter("@type", SqlDbType.Int) { Value = model.Type },
                    new SqlParameter("@topic", SqlDbType.NVarChar) { Value = model.Topic },
                    new SqlParameter("@content", SqlDbType.NVarChar) { Value = model.Content },
                    new SqlParameter("@target", SqlDbType.NVarChar) { Value = model.Target },
                    new SqlParameter("@method", SqlDbType.NVarChar) { Value = model.Method },
                    new SqlParameter("@competence", SqlDbType.NVarChar) { Value = model.Competence },
                    new SqlParameter("@media", SqlDbType.NVarChar) { Value = model.Media },
                    new SqlParameter("@isScoreable", SqlDbType.Int) { Value = model.IsScorable },
                    new SqlParameter("@current_user_id", SqlDbType.Int) { Value = userId } 
                };

                // Only template entries pass @topic_id and @content_id; for other types these
                // parameters are not sent at all. Both sides are cast to int, so the numeric
                // values of the types are compared.
                if ((int)model.Type == (int)TrainingEventAgendaEntry.AgendaType.template)
                {
                    parameters.Add(new SqlParameter("@topic_id", SqlDbType.UniqueIdentifier) { Value = model.TopicId });
                    parameters.Add(new SqlParameter("@content_id", SqlDbType.UniqueIdentifier) { Value = model.ContentId });
                }

                using (var dbAccess = new DbAccess())
                {
                    var result = dbAccess.Execute(storedName, parameters);
                    if (result != (int)SP_RETURN_VALUE.OK)
                    {
                        throw new DatabaseException(storedName, result);
                    }

                    // Read after Execute so that the output id set by the procedure is available;
                    // it is parsed from its string form.
                    model.Id = new Guid(idParam.Value.ToString());
                }
            }


            /// <summary>
            /// Conversion is left to the entry model's ConvertFromDataRow, and ResetChanges runs on
            /// the converted entry before it is returned.
            /// </summary>
            internal static TrainingEventAgendaEntry MapRowToObject(DataRow row, TrainingEventAgendaEntry existingModel = null)
            {
                var model = TrainingEventAgendaEntry.ConvertFromDataRow(row);
                model.ResetChanges();
                return model;
            }
        }

    }
}
