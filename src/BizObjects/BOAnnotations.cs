using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using log4net;
using WELRODOR.Utils;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Business object of the annotations (attachments with title and description) of items, training locations,
    /// rooms, media and hotels.
    /// </summary>
    [ComVisible(true)]
    public partial class BOAnnotations
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BOAnnotations));

        /// <summary>
        /// Kind of an annotation (column annotationType_id)
        /// </summary>
        public enum AnnotationType
        {
            General = 0,
            Agenda = 1,
            Presentation = 2,
            Welcome = 3
        }

        /// <summary>
        /// The data of one annotation; null when there is none.
        /// </summary>
        /// <param name="annotation_id">Id of the annotation</param>
        public static DataRow GetAnnotation(Guid annotation_id)
        {
            var spParams = new List<SqlParameter> { new SqlParameter("@annotation_id", annotation_id) };
            using (var dbAccess = new DbAccess())
            {
                DataSet results = dbAccess.GetDataSetRows("sp_GetAnnotation", spParams);
                if (results != null && results.Tables.Count > 0 && results.Tables[0].Rows.Count > 0)
                {
                    return results.Tables[0].Rows[0];
                }
            }
            return null;
        }

        /// <summary>
        /// The annotations (id, title, description, annotationType_id, file_id, filename, node_id, created/modified data).
        /// </summary>
        /// <param name="mandator">Only the annotations of this mandator; null: of all mandators</param>
        /// <param name="object_id">Only the annotations applied to this object; null: of all objects</param>
        /// <param name="annotation_id">Only this annotation; null: all</param>
        /// <param name="annotationType">Only annotations of this type; null: of all types</param>
        public static DataTable GetAnnotations(Mandator mandator, Guid? object_id, Guid? annotation_id, AnnotationType? annotationType)
        {
            var spParams = new List<SqlParameter>();
            if (mandator != null)
                spParams.Add(new SqlParameter("@mandator_id", mandator.Id));
            if (object_id.HasValue)
                spParams.Add(new SqlParameter("@object_id", object_id.Value));
            if (annotation_id.HasValue)
                spParams.Add(new SqlParameter("@annotation_id", annotation_id.Value));
            if (annotationType.HasValue)
                spParams.Add(new SqlParameter("@annotationType_id", (int)annotationType.Value));

            using (var dbAccess = new DbAccess())
            {
                DataSet results = dbAccess.GetDataSetRows("sp_GetAnnotations", spParams);
                if (results != null && results.Tables.Count > 0)
                {
                    return results.Tables[0];
                }
            }
            return new DataTable();
        }

        /// <summary>
        /// The annotations of a training a learner may see (Title, File_Id, AnnotationType_id).
        /// </summary>
        /// <param name="mandator">Mandator of the learner</param>
        /// <param name="training_id">Id of the training</param>
        /// <param name="user_id">Id of the learner</param>
        public static DataTable GetTrainingAnnotationsForLearner(Mandator mandator, Guid training_id, int user_id)
        {
            var spParams = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", mandator.Id),
                new SqlParameter("@training_id", training_id),
                new SqlParameter("@user_id", user_id)
            };
            using (var dbAccess = new DbAccess())
            {
                DataSet results = dbAccess.GetDataSetRows("sp_GetTrainingAnnotationsForLearner", spParams);
                if (results != null && results.Tables.Count > 0)
                {
                    return results.Tables[0];
                }
            }
            return new DataTable();
        }

        /// <summary>
        /// Creates or updates an annotation.
        /// </summary>
        /// <param name="currentUser_id">Id of the saving user</param>
        /// <param name="mandator_id">Id of the mandator</param>
        /// <param name="annotation_id">Id of the annotation</param>
        /// <param name="title">Title</param>
        /// <param name="description">Description</param>
        /// <param name="file_id">Id of the attached file; null: none</param>
        /// <param name="annotationType">Kind of the annotation</param>
        /// <param name="node_id">Id of the file in the virtual classroom; null: none</param>
        /// <param name="transaction">The active database transaction; null when there is none</param>
        public static void SaveAnnotation(int currentUser_id, Guid mandator_id, Guid annotation_id, string title, string description,
                                          Guid? file_id, AnnotationType annotationType, int? node_id, SqlTransaction transaction = null)
        {
            var spParams = new List<SqlParameter>
            {
                new SqlParameter("@current_user_id", currentUser_id),
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@annotation_id", annotation_id),
                new SqlParameter("@title", (object)title ?? DBNull.Value),
                new SqlParameter("@description", (object)description ?? DBNull.Value),
                new SqlParameter("@annotationType_id", (int)annotationType),
                new SqlParameter("@file_id", SqlDbType.UniqueIdentifier) { Value = file_id.HasValue ? (object)file_id.Value : DBNull.Value },
                new SqlParameter("@node_id", SqlDbType.Int) { Value = node_id.HasValue ? (object)node_id.Value : DBNull.Value }
            };

            DbAccess dbAccess = transaction != null ? new DbAccess(transaction.Connection, transaction) : new DbAccess();
            try
            {
                int result = dbAccess.Execute("sp_SaveAnnotation", spParams);
                if (result != 0)
                {
                    throw new Exception(string.Format("Problems during saving the annotation {0} (sp_SaveAnnotation returned {1})", annotation_id, result));
                }
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Deletes an annotation.
        /// </summary>
        /// <param name="annotation_id">Id of the annotation</param>
        public static void DeleteAnnotation(Guid annotation_id)
        {
            var spParams = new List<SqlParameter> { new SqlParameter("@annotation_id", annotation_id) };
            using (var dbAccess = new DbAccess())
            {
                int result = dbAccess.Execute("sp_DeleteAnnotation", spParams);
                if (result != 0)
                {
                    log.WarnFormat("sp_DeleteAnnotation returned {0} for annotation {1}", result, annotation_id);
                }
            }
        }

        /// <summary>
        /// Applies an annotation to an object (item, training location, room, ...).
        /// </summary>
        /// <param name="annotation_id">Id of the annotation</param>
        /// <param name="object_id">Id of the object</param>
        public static void ApplyAnnotationToObject(Guid annotation_id, Guid object_id)
        {
            var spParams = new List<SqlParameter>
            {
                new SqlParameter("@annotation_id", annotation_id),
                new SqlParameter("@object_id", object_id)
            };
            using (var dbAccess = new DbAccess())
            {
                int result = dbAccess.Execute("sp_ApplyAnnotationToObject", spParams);
                if (result != 0)
                {
                    throw new Exception(string.Format("Problems during applying the annotation {0} to object {1} (sp_ApplyAnnotationToObject returned {2})", annotation_id, object_id, result));
                }
            }
        }

        /// <summary>
        /// Copies the annotations of an object to another object: each one as a new annotation applied to the target.
        /// </summary>
        /// <param name="mandator">Mandator of the copies</param>
        /// <param name="user_id">Id of the copying user</param>
        /// <param name="sourceObject_id">Id of the object whose annotations are copied</param>
        /// <param name="targetObject_id">Id of the object that gets the copies</param>
        public static void CopyAnnotations(Mandator mandator, int user_id, Guid sourceObject_id, Guid targetObject_id)
        {
            DataTable annotations = GetAnnotations(null, sourceObject_id, null, null);
            foreach (DataRow row in annotations.Rows)
            {
                Guid newAnnotationId = Guid.NewGuid();
                Guid fileId = CommonHelper.GetGuid(row["file_id"]);
                var annotationType = (AnnotationType)Convert.ToInt32(row["annotationType_id"]);
                int? nodeId = row.IsNull("node_id") ? (int?)null : Convert.ToInt32(row["node_id"]);

                SaveAnnotation(user_id, mandator.Id, newAnnotationId, row["title"].ToString(), row["description"].ToString(),
                    fileId == Guid.Empty ? (Guid?)null : fileId, annotationType, nodeId);
                ApplyAnnotationToObject(newAnnotationId, targetObject_id);
            }
            log.DebugFormat("Copied {0} annotations from {1} to {2}", annotations.Rows.Count, sourceObject_id, targetObject_id);
        }
    }
}
