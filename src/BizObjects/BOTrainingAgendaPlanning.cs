/*
 * Reads and writes the training agenda's relationships through stored procedures: learning targets
 * paired with skills, subjects mapped to contents, and contents mapped to learning targets, each
 * scoped by a mandator. Each read method opens a DbAccess, runs one procedure, passes the return
 * code and DataSet through ExtractDataRows, and throws a logged DatabaseException when that yields
 * null; it then maps each row into tuples, dictionaries or ObjectModels. The write and delete
 * methods run procedures inside a TransactionScope, so a thrown exception or a false result leaves
 * Complete uncalled and the scope is rolled back on dispose. The two comparers are built once and
 * exposed through static properties for callers that compare ObjectModels by their view fields.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using System.Transactions;
using WELRODOR.Utils;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.Exceptions;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Makes the class visible to COM callers; it has only static members plus the nested types.
    /// </summary>
    [ComVisible(true)]
    public class BOTrainingAgendaPlanning
    {
        /// <summary>
        /// One logger shared by all methods; the read and save methods log each failure before
        /// rethrowing it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(BOTrainingAgendaPlanning));

        /// <summary>
        /// Column names read from the procedures' result rows. The first read method takes its
        /// mandator column from BOObjects.Columns instead of MandatorId here.
        /// </summary>
        public static class Columns
        {
            public static readonly string LearningTargetId = "learningTarget_id";
            public static readonly string LearningTargetTitle = "learningTargetTitle";
            public static readonly string SkillId = "skill_id";
            public static readonly string SkillTitle = "skillTitle";
            public static readonly string SubjectId = "subject_id";
            public static readonly string ContentId = "content_id";
            public static readonly string MandatorId = "mandator_id";
        }

        /// <summary>
        /// The comparers have no fields, so a single instance of each can be shared across threads
        /// and calls.
        /// </summary>
        private static readonly IEqualityComparer<ObjectModel> LearningTargetAndSkillViewComparerInstance = new TrainingAgendaLearningTargetAndSkillViewComparer();
        private static readonly IEqualityComparer<ObjectModel> SubjectViewComparerInstance = new TrainingAgendaSubjectViewComparer();

        public static IEqualityComparer<ObjectModel> LearningTargetAndSkillViewComparer
        {
            get { return LearningTargetAndSkillViewComparerInstance; }
        }

        public static IEqualityComparer<ObjectModel> SubjectViewComparer
        {
            get { return SubjectViewComparerInstance; }
        }

        #region Training agenda read methods

        /// <summary>
        /// Returns any LearningTarget-Skill [Tuple] pairs which have a LearningTarget or Skill title
        /// that match the given title filter or all pairs if the filter is null or empty.
        /// The LearningTarget and Skill will be contained in the first and second tuple items respectively.
        /// </summary>
        public static List<Tuple<ObjectModel, ObjectModel>> GetLearningTargetsWithSkillsForAssignment(Guid? mandatorId, string titleFilter)
        {
            // Every row yields one learning target and one skill built from the same row, so a
            // learning target linked to several skills appears once per skill.
            string sprocName = "sp_SelectTrainingAgendaLearningTargetsAndSkillsForAssignment";

            List<Tuple<ObjectModel, ObjectModel>> results = new List<Tuple<ObjectModel, ObjectModel>>();
            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@mandatorId", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@titleFilter", SqlDbType.NVarChar) { Value = DbUtil.WildcardSearch(titleFilter, true, true, true) }
            };
            DataSet data;
            int rc;
            // The connection is disposed before the rows are read, because the DataSet is already
            // filled.
            using (DbAccess cnn = new DbAccess())
            {
                rc = cnn.GetDataSetRows(out data, sprocName, parameters);
            }
            var rows = ExtractDataRows(rc, data);
            // Null here means a nonzero return code, a null DataSet or no tables; an empty first
            // table gives an empty list and an empty result instead.
            if (rows == null)
            {
                var exc = new DatabaseException("No row returned", sprocName, rc);
                Log.Error(string.Format("Call to '{0}' failed.", sprocName), exc);
                throw exc;
            }

            foreach (var resultRow in rows)
            {
                results.Add(new Tuple<ObjectModel, ObjectModel>(
                    new ObjectModel()
                    {
                        Id = DbUtil.GetColumnValue(resultRow, Columns.LearningTargetId, Guid.Empty),
                        Title = DbUtil.GetColumnValue<string>(resultRow, Columns.LearningTargetTitle, null),
                        Type = BOObjects.ObjectType.TrainingAgendaLearningTarget,
                        MandatorId = DbUtil.GetColumnValue(resultRow, BOObjects.Columns.MandatorId, Guid.Empty)
                    },
                    new ObjectModel()
                    {
                        Id = DbUtil.GetColumnValue(resultRow, Columns.SkillId, Guid.Empty),
                        Title = DbUtil.GetColumnValue<string>(resultRow, Columns.SkillTitle, null),
                        Type = BOObjects.ObjectType.TrainingAgendaSkill,
                        MandatorId = DbUtil.GetColumnValue(resultRow, BOObjects.Columns.MandatorId, Guid.Empty)
                    })
                );
            }
            return results;
        }

        /// <summary>
        /// Returns a map from content IDs to Tuples containing String representations of both the learning target and
        /// skill associated with a particular training title.
        /// </summary>
        public static Dictionary<Guid, Tuple<string, string>> GetContentMappedToLearningTargetsWithSkillsForTrainingTitle(Guid trainingTitleId)
        {
            string sprocName = "sp_SelectTrainingAgendaLearningTargetsAndSkillsForTrainingTitle";

            Dictionary<Guid, Tuple<string, string>> results = new Dictionary<Guid, Tuple<string, string>>();
            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@trainingTitleId", SqlDbType.UniqueIdentifier) { Value = trainingTitleId }
            };
            DataSet data;
            int rc;
            using (DbAccess cnn = new DbAccess())
            {
                // A nonzero rc or missing tables are caught by the null check below.
                rc = cnn.GetDataSetRows(out data, sprocName, parameters);
            }
            var rows = ExtractDataRows(rc, data);
            if (rows == null)
            {
                var exc = new DatabaseException("No row returned", sprocName, rc);
                Log.Error(string.Format("Call to '{0}' failed.", sprocName), exc);
                throw exc;
            }

            foreach (var resultRow in rows)
            {
                var contentId = DbUtil.GetColumnValue(resultRow, Columns.ContentId, Guid.Empty);
                // Dictionary.Add throws ArgumentException on a repeated key, so two rows with the
                // same content_id make the whole call fail. With Guid.Empty as the default, two
                // rows missing content_id collide the same way.
                results.Add(contentId, new Tuple<string, string>(
                    DbUtil.GetColumnValue<string>(resultRow, Columns.LearningTargetTitle, null),
                    DbUtil.GetColumnValue<string>(resultRow, Columns.SkillTitle, null)
                    )
                 );
            }

            return results;
        }

        /// <summary>
        /// Returns the AgendaSkill [ObjectModel] associated with the given LearningTarget or null in case
        /// the relationship does not exist.
        /// </summary>
        public static ObjectModel GetSkillForLearningTarget(Guid learningTargetId)
        {
            string sprocName = "sp_SelectTrainingAgendaSkillForLearningTarget";

            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@learningTargetId", SqlDbType.UniqueIdentifier) { Value = learningTargetId }
            };
            DataSet data;
            int rc;
            using (DbAccess cnn = new DbAccess())
            {
                rc = cnn.GetDataSetRows(out data, sprocName, parameters);
            }
            var rows = ExtractDataRows(rc, data);
            // A failed call throws, while a successful call with no matching row falls through to
            // the null return below.
            if (rows == null)
            {
                var exc = new DatabaseException("Error retrieving skill for learning target", sprocName, rc);
                Log.Error(string.Format("Call to '{0}' failed.", sprocName), exc);
                throw exc;
            }
            else if (rows.Count == 1)
            {
                // BOObjects.MapRowToObject builds the ObjectModel from the whole row, so the
                // procedure's columns must match what that mapper reads.
                return BOObjects.MapRowToObject(rows[0], null);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Retrieve subject-to-content mappings for a given mandator.
        /// </summary>
        public static Dictionary<Guid, TrainingAgendaSubjectContentMapping> GetSubjectContentMappingsForMandator(Guid? mandatorId)
        {
            string sprocName = "sp_SelectTrainingAgendaSubjectContentMappingByMandator";

            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@mandatorId", SqlDbType.UniqueIdentifier) { Value = mandatorId }
            };
            DataSet data;
            int rc;
            using (DbAccess cnn = new DbAccess())
            {
                rc = cnn.GetDataSetRows(out data, sprocName, parameters);
            }
            var rows = ExtractDataRows(rc, data);
            if (rows == null)
            {
                // This overload receives no message text, unlike the earlier read methods.
                var exc = new DatabaseException(sprocName, rc);
                Log.Error(string.Format("Call to '{0}' failed.", sprocName), exc);
                throw exc;
            }

            Dictionary<Guid, TrainingAgendaSubjectContentMapping> map = new Dictionary<Guid, TrainingAgendaSubjectContentMapping>();
            // Rows are grouped by subject: rows (s1,c1,m1), (s1,c2,m1), (s2,c1,m2) become s1 →
            // {c1:m1, c2:m1} and s2 → {c1:m2}.
            foreach (DataRow row in rows)
            {
                Guid subjectId = DbUtil.GetColumnValue(row, Columns.SubjectId, Guid.Empty);
                Guid contentId = DbUtil.GetColumnValue(row, Columns.ContentId, Guid.Empty);
                Guid mandator = DbUtil.GetColumnValue(row, Columns.MandatorId, Guid.Empty);

                // The first row for a subject creates its mapping with a one-entry content
                // dictionary, and later rows add to that dictionary.
                if (!map.ContainsKey(subjectId))
                {
                    map.Add(subjectId, new TrainingAgendaSubjectContentMapping(subjectId, new Dictionary<Guid, Guid>()
                    {
                        { contentId, mandator }
                    }));
                }
                else
                {
                    // A second row with the same subject and content makes Dictionary.Add throw,
                    // so the procedure must not return such duplicates.
                    map[subjectId].ContentAndMandatorIds.Add(contentId, mandator);
                }
            }

            return map;
        }

        /// <summary>
        /// Unlike the other reads, this method neither logs nor throws: it returns the raw table or
        /// null, and the caller must handle null.
        /// </summary>
        public static DataTable GetSubjectContentMappingsForTrainingTitle(Guid trainingTitle_id)
        {
            string sprocName = "sp_SelectTrainingAgendaSubjectContentMappingByTrainingTitle";

            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@trainingTitle_id", SqlDbType.UniqueIdentifier) { Value = trainingTitle_id }
            };

            using (DbAccess cnn = new DbAccess())
            {
                DataSet data;
                int rc = cnn.GetDataSetRows(out data, sprocName, parameters);
                // This check is stricter than ExtractDataRows: it requires exactly one table, so a
                // result with two tables also returns null.
                if (rc == 0 && data != null && data.Tables.Count == 1)
                {
                    // The returned table still belongs to the DataSet, which is not disposed here.
                    return data.Tables[0];
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Retrieves all learning target-content mappings for a given mandator.
        /// </summary>
        public static Dictionary<Guid, Tuple<Guid, Guid>> GetContentLearningTargetMappingsForMandator(Guid? mandatorId)
        {
            string sprocName = "sp_SelectTrainingAgendaContentLearningTargetMappingByMandator";

            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@mandatorId", SqlDbType.UniqueIdentifier) { Value = mandatorId }
            };
            DataSet data;
            int rc;
            using (DbAccess cnn = new DbAccess())
            {
                rc = cnn.GetDataSetRows(out data, sprocName, parameters);
            }
            var rows = ExtractDataRows(rc, data);
            if (rows == null)
            {
                var exc = new DatabaseException(sprocName, rc);
                Log.Error(string.Format("Call to '{0}' failed.", sprocName), exc);
                throw exc;
            }

            // ToDictionary throws on a repeated content_id, so each content may map to one
            // learning target only. Each value pairs the learning target id (Item1) with the
            // mandator id (Item2). This is the shape SaveContentLearningTargetMappings expects.
            return rows.ToDictionary(row => DbUtil.GetColumnValue(row, Columns.ContentId, Guid.Empty),
                                     row => new Tuple<Guid, Guid>(
                                         DbUtil.GetColumnValue(row, Columns.LearningTargetId, Guid.Empty),
                                         DbUtil.GetColumnValue(row, Columns.MandatorId, Guid.Empty)));
        }
        #endregion

        #region Training agenda write methods

        /// <summary>
        /// Saves or updates the given learning target and skill and assigns the skill to the learning target.
        /// Throws [ArgumentNullException] for missing arguments and [ArgumentOutOfRangeException] if an Id is still missing after saving.
        /// </summary>
        public static void SaveLearningTargetAndSkill(ObjectModel learningTargetModel, ObjectModel skillModel, AppUser currentUser)
        {
            // All three checks run before the transaction opens, so a missing argument never
            // starts any database work.
            if (learningTargetModel == null)
            {
                throw new ArgumentNullException("learningTargetModel");
            }
            if (skillModel == null)
            {
                throw new ArgumentNullException("skillModel");
            }
            if (currentUser == null)
            {
                throw new ArgumentNullException("currentUser");
            }

            string sprocName = "sp_CreateTrainingAgendaLearningTargetAndSkillRelationship";

            // Save the objects that have no Id yet, update the existing ones.
            using (TransactionScope transaction = new TransactionScope())
            {
                // The error code that ChangeObject reports is not checked; only the Id check and
                // the procedure's return code below can stop the transaction.
                int changeErr;
                if (!learningTargetModel.Id.HasValue)
                {
                    // A model with no Id is inserted. The check after both saves relies on Save
                    // having set Id on the model.
                    learningTargetModel.Save(currentUser);
                }
                else
                {
                    // ChangeObject takes the Id by ref, so a local copy is passed; any change it
                    // makes to that copy does not reach learningTargetModel.Id.
                    var lid = learningTargetModel.Id;
                    BOObjects.ChangeObject(learningTargetModel.Type,
                                           ref lid,
                                           learningTargetModel.MandatorId,
                                           string.Empty,
                                           null,
                                           learningTargetModel.Description,
                                           currentUser,
                                           out changeErr);
                }
                // Same insert-or-update choice as for the learning target, applied to the skill.
                if (!skillModel.Id.HasValue)
                {
                    skillModel.Save(currentUser);
                }
                else
                {
                    var sid = skillModel.Id;
                    BOObjects.ChangeObject(skillModel.Type,
                                           ref sid,
                                           skillModel.MandatorId,
                                           string.Empty,
                                           null,
                                           skillModel.Description,
                                           currentUser,
                                           out changeErr);
                }
                // Throwing here, before Complete, rolls back both saves done earlier in this
                // scope.
                if (!learningTargetModel.Id.HasValue || !skillModel.Id.HasValue)
                {
                    throw new ArgumentOutOfRangeException(string.Empty, "The Id for both the learningtarget and skill must be present when calling SaveLearningTargetAndSkill()");
                }

                List<SqlParameter> parameters = new List<SqlParameter>()
                {
                    new SqlParameter("@learningTargetId", SqlDbType.UniqueIdentifier) { Value = learningTargetModel.Id.Value },
                    new SqlParameter("@skillId", SqlDbType.UniqueIdentifier) { Value = skillModel.Id.Value }
                };
                int rc;
                using (DbAccess cnn = new DbAccess())
                {
                    // The relationship is created inside the same scope, so its failure also
                    // undoes both saves.
                    rc = cnn.Execute(sprocName, parameters);
                }
                if (rc != 0)
                {
                    var exc = new DatabaseException(sprocName, rc);
                    Log.Error(string.Format("Call to '{0}' failed.", sprocName), exc);
                    throw exc;
                }
                // Complete is called only after both saves and the relationship call succeed;
                // without it, disposing the scope rolls everything back.
                transaction.Complete();
            }
        }

        /// <summary>
        /// Saves the mapping between a subject and the the set of contents which are mapped to that subject.
        /// </summary>
        public static void SaveSubjectContentMappings(Dictionary<Guid, TrainingAgendaSubjectContentMapping> subjectContentMapping, Guid mandatorId)
        {
            string sprocName = "sp_UpdateTrainingAgendaSubjectContentMapping";

            // All subjects are written in one scope, so a failure for any subject undoes the
            // subjects already written. An empty dictionary runs no procedure and completes an
            // empty scope.
            using (TransactionScope transaction = new TransactionScope())
            {
                foreach (Guid subjectId in subjectContentMapping.Keys)
                {
                    List<SqlParameter> parameters = new List<SqlParameter>()
                    {
                        new SqlParameter("@subjectId", SqlDbType.UniqueIdentifier) { Value = subjectId },
                        DbUtil.Param("@relatedContents", subjectContentMapping[subjectId].AllContentsForMandator(mandatorId)),
                        new SqlParameter("@mandatorId", SqlDbType.UniqueIdentifier) { Value = mandatorId }
                    };
                    // A new DbAccess is opened for each subject. Each one joins the surrounding
                    // scope if its connection takes part in the ambient transaction.
                    using (DbAccess cnn = new DbAccess())
                    {
                        int rc = cnn.Execute(sprocName, parameters);
                        if (rc != 0)
                        {
                            var exc = new DatabaseException(sprocName, rc);
                            Log.Error(string.Format("Call to '{0}' failed.", sprocName), exc);
                            throw exc;
                        }
                    }
                }

                transaction.Complete();
            }
        }

        /// <summary>
        /// Inserts or updates the Learning Content To Learning Target Mapping table in the DB for the given mandator.
        /// </summary>
        public static void SaveContentLearningTargetMappings(Dictionary<Guid, Tuple<Guid, Guid>> contentLearningTargetMapping,
                                                             Guid mandatorId)
        {
            string sprocName = "sp_UpdateTrainingAgendaContentLearningTargetMapping";

            // Entries are filtered by mandator and reduced to content → learning target. For
            // example, {c1:(lt1,m1), c2:(lt2,m2)} with mandatorId m1 sends {c1:lt1}. Entries for
            // other mandators are left out, not deleted.
            var contentLearningTargets = contentLearningTargetMapping.Where(kvp => kvp.Value.Item2 == mandatorId)
                                                                     .ToDictionary(mapKey => mapKey.Key, mapVal => mapVal.Value.Item1);
            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                DbUtil.Param("@contentLearningTargets", contentLearningTargets),
                new SqlParameter("@mandatorId", SqlDbType.UniqueIdentifier) { Value = mandatorId }
            };

            // A single procedure call carries the whole map, so no TransactionScope is opened
            // here; atomicity depends on the procedure.
            using (DbAccess cnn = new DbAccess())
            {
                int rc = cnn.Execute(sprocName, parameters);
                if (rc != 0)
                {
                    var exc = new DatabaseException(sprocName, rc);
                    Log.Error(string.Format("Call to '{0}' failed.", sprocName), exc);
                    throw exc;
                }
            }
        }
        #endregion

        #region Training agenda delete methods

        /// <summary>
        /// Deletes the relationships of the given subject.
        /// </summary>
        public static void DeleteSubjectRelationships(Guid subjectId)
        {
            string sprocName = "sp_DeleteTrainingAgendaSubjectRelationships";

            List<SqlParameter> parameters = new List<SqlParameter>()
                {
                    new SqlParameter("@subjectId", SqlDbType.UniqueIdentifier) { Value = subjectId }
                };
            // Failures are thrown without logging, so the caller is responsible for logging or
            // handling them.
            using (DbAccess cnn = new DbAccess())
            {
                int rc = cnn.Execute(sprocName, parameters);
                if (rc != 0)
                {
                    throw new DatabaseException(sprocName, rc);
                }
            }
        }

        /// <summary>
        /// Deletes the relationships of the given subject and the subject itself.
        /// </summary>
        public static bool DeleteSubject(Guid subjectId, AppUser deletingUser)
        {
            // The relationships must go before the object itself, and both steps share one scope
            // so neither is kept without the other.
            using (TransactionScope transaction = new TransactionScope())
            {
                DeleteSubjectRelationships(subjectId);
                var result = BOObjects.DeleteObject(subjectId, deletingUser);

                // A false result from DeleteObject leaves Complete uncalled, which also rolls back
                // the relationship deletion. The false value is still returned to the caller.
                if (result)
                {
                    transaction.Complete();
                }
                return result;
            }
        }

        /// <summary>
        /// Deletes the relationships of the given learning target.
        /// </summary>
        public static void DeleteLearningTargetRelationships(Guid learningTargetId)
        {
            string sprocName = "sp_DeleteTrainingAgendaLearningTargetRelationships";

            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@learningTargetId", SqlDbType.UniqueIdentifier) { Value = learningTargetId }
            };
            using (DbAccess cnn = new DbAccess())
            {
                int rc = cnn.Execute(sprocName, parameters);
                if (rc != 0)
                {
                    throw new DatabaseException(sprocName, rc);
                }
            }
        }

        /// <summary>
        /// Deletes the given learning target-skill relation and the according objects and returns true if both objects
        /// were deleted, false otherwise. Nothing is committed in case the learning target has no skill.
        /// </summary>
        public static bool DeleteLearningTargetAndSkill(Guid learningTargetId, AppUser deletingUser)
        {
            // The lookup and all deletions run in one scope, so a partial delete is never
            // committed.
            using (TransactionScope transaction = new TransactionScope())
            {
                // The skill is read before DeleteLearningTargetRelationships runs, so the lookup
                // still sees the relationships as they were before this call.
                var skill = GetSkillForLearningTarget(learningTargetId);

                DeleteLearningTargetRelationships(learningTargetId);

                bool result;
                // The conditions short-circuit: the learning target is deleted only after the
                // skill exists, has an Id and was deleted. With no skill, nothing but the
                // relationship deletion has run, and that is rolled back because the result is
                // false.
                if (skill != null && skill.Id.HasValue
                    && BOObjects.DeleteObject(skill.Id.Value, deletingUser)
                    && BOObjects.DeleteObject(learningTargetId, deletingUser))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }

                // Completing only on true makes the method all-or-nothing: either the
                // relationships, the skill and the learning target are all deleted, or none of
                // them are.
                if (result)
                {
                    transaction.Complete();
                }
                return result;
            }
        }
        #endregion

        /// <summary>
        /// Indicates whether or not the given sproc execution and data set result indicates success and returns
        /// a list with the DataRow of the result set. It returns null in case the call has not been succesful
        /// (e.g. the sproc's return code has been indicating orher than success or the dataset is null or empty).
        /// </summary>
        private static List<DataRow> ExtractDataRows(int returnCode, DataSet data)
        {
            // Only the first table is used; any further tables are ignored. A successful call
            // whose first table is empty returns an empty list, not null, so callers see it as
            // success with no rows.
            if (returnCode == 0 && data != null && data.Tables.Count > 0)
            {
                // AsEnumerable().ToList() copies the row references into a list, so callers can
                // index them (rows[0]) and use Count.
                return data.Tables[0].AsEnumerable().ToList();
            }
            return null;
        }

        #region Comparers

        /// <summary>
        /// Compares ObjectModels through ObjectModelDescriptionViewComparer, after the shared
        /// reference, null and runtime-type checks.
        /// </summary>
        private sealed class TrainingAgendaLearningTargetAndSkillViewComparer : IEqualityComparer<ObjectModel>
        {
            public bool Equals(ObjectModel x, ObjectModel y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                // The exact runtime type must match, so an ObjectModel and an instance of a
                // subclass are never equal, even when the delegate would say they are.
                if (x.GetType() != y.GetType()) return false;
                return ObjectComparer.ObjectModelDescriptionViewComparer.Equals(x, y);
            }

            public int GetHashCode(ObjectModel obj)
            {
                // Wrapping one hash in CombineHashCodes keeps the hash derived from the same
                // delegate that Equals uses. Objects that the delegate considers equal therefore
                // get equal hashes, which Distinct and HashSet rely on.
                return WELRODOR.Utils.HashUtilities.CombineHashCodes(new[] {
                    ObjectComparer.ObjectModelDescriptionViewComparer.GetHashCode(obj)
                });
            }
        }

        /// <summary>
        /// For an ObjectModel of type "TrainingAgendaSubject", we want to compare on the title only.
        /// </summary>
        private sealed class TrainingAgendaSubjectViewComparer : IEqualityComparer<ObjectModel>
        {
            /// <summary>
            /// Same guard sequence as the comparer above, but the final check goes to
            /// ObjectModelTitleViewComparer.
            /// </summary>
            public bool Equals(ObjectModel x, ObjectModel y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;
                return ObjectComparer.ObjectModelTitleViewComparer.Equals(x, y);
            }

            public int GetHashCode(ObjectModel obj)
            {
                // The hash comes from the title comparer, matching Equals, so objects treated as
                // equal by title land in the same hash bucket.
                return WELRODOR.Utils.HashUtilities.CombineHashCodes(new[] {
                    ObjectComparer.ObjectModelTitleViewComparer.GetHashCode(obj)
                });
            }
        }
        #endregion

    }
}
