/*
 * Declares committing a version of the entity with the given id from a list of VersionCommitInfo
 * entries, reported as a Result.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Versioning;
using Veldabex.Core;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface IVersionData
    {
        Result CommitVersion(Guid id, List<VersionCommitInfo> commitInfo);
    }
}
