/*
 * Holds the state of a user-to-target-group import: the parsed records keyed by a string, the
 * header-row and update-mode options, the result, and integer indexes for tab, new-users window
 * and preview results. New instances start with no records in AppendOnly mode.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class UserTargetGroupImportModel
    {
        public Dictionary<string, UserTargetGroupImportRecord> ImportRecords { get; private set; }
        public bool ContainsHeaderRow { get; set; }
        public TargetGroupUpdateMode UpdateMode { get; set; }
        public UserTargetGroupImportResult ImportResult { get; set; }
        public int TabIndex { get; set; }
        public int NewUsersWindowIndex { get; set; }
        public int PreviewResultsIndex { get; set; }

        public UserTargetGroupImportModel()
        {
            // Default Dictionary comparer, so keys differing only in case are separate entries.
            ImportRecords = new Dictionary<string, UserTargetGroupImportRecord>();
            UpdateMode = TargetGroupUpdateMode.AppendOnly;
        }
    }
}
