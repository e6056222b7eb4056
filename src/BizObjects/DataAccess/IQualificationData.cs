/*
 * Declares three create/remove pairs of temporary versions for a qualification: one for the
 * qualification itself, one for its assigned items and one for its target groups, each created
 * through a Result and removed with a bool.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface IQualificationData
    {
        Result<Qualification> CreateTempVersion(Qualification qualification);

        bool RemoveTempVersion(Guid id, int version);

        Result<QualificationItems> CreateAssignedItemsTempVersion(QualificationItems qualificationItems);

        bool RemoveAssignedItemsTempVersion(Guid id, int version);

        Result<QualificationTargetGroups> CreateTargetGroupsTempVersion(QualificationTargetGroups qualificationTargetGroups);

        bool RemoveTargetGroupsTempVersion(Guid id, int version);
    }
}
