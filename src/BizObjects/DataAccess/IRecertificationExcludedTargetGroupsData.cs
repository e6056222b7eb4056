/*
 * Declares creating and removing temporary versions of the target groups excluded from
 * recertification.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface IRecertificationExcludedTargetGroupsData
    {
        Result<RecertificationExcludedTargetGroups> CreateTempVersion(RecertificationExcludedTargetGroups excludedTGs);

        bool RemoveTempVersion(Guid id, int version);
    }
}
