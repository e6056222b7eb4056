/*
 * Adds one entry for each training annotation of the requested type returned for a learner, each
 * with its title and file id when those are not null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using static Veldabex.Web.UI.ViewModel.Tabs.TrainingMaterialsTab;

namespace Veldabex.BizObjects.ViewModelManager
{
    [ComVisible(true)]
    public static class LoadTrainingMaterialsProperties
    {
        internal static class Columns
        {
            public const string Title = "Title";
            public const string FileId = "File_Id";
            public const string AnnotationTypeId = "AnnotationType_id";
        }

        public static void Load(Mandator mandator, Guid id, BOAnnotations.AnnotationType type, int user_id, List<Properties> props)
        {
            var annotations = BOAnnotations.GetTrainingAnnotationsForLearner(mandator, id, user_id);
            // Rows with a null type are dropped first, because Field with the non-nullable enum
            // type throws on DBNull; the type column is read directly as the enum.
            var annotationRows = annotations.AsEnumerable().Where(r => r[Columns.AnnotationTypeId] != DBNull.Value && r.Field<BOAnnotations.AnnotationType>(Columns.AnnotationTypeId) == type);
            foreach (DataRow row in annotationRows)
            {
                Properties p = new Properties();
                if (row[Columns.Title] != DBNull.Value)
                {
                    p.Title.SetValue(row[Columns.Title].ToString());
                }
                if (row[Columns.FileId] != DBNull.Value)
                {
                    p.FileId.SetValue(row[Columns.FileId].ToString());
                }
                // Entries are appended to the caller's list in the order the rows come back.
                props.Add(p);
            }
        }
    }
}
