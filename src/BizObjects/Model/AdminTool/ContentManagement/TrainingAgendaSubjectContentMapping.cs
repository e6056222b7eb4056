/*
 * Maps a subject to its content ids, each paired with a mandator id, and lets callers pick out the
 * contents paired with one mandator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingAgendaSubjectContentMapping
    {
        public Guid SubjectId { get; private set; }
        public Dictionary<Guid, Guid> ContentAndMandatorIds { get; set; }

        public TrainingAgendaSubjectContentMapping(Guid subjectId, Dictionary<Guid, Guid> contentAndMandatorIds)
        {
            SubjectId = subjectId;
            ContentAndMandatorIds = contentAndMandatorIds;
        }

        public List<Guid> AllContentsForMandator(Guid mandatorId)
        {
            // Returns an empty list when no entry matches, while a null ContentAndMandatorIds
            // makes the query throw.
            return ContentAndMandatorIds.Where(kvp => kvp.Value == mandatorId).Select(kvp => kvp.Key).ToList();
        }
    }
}
