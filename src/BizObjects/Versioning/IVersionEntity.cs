/*
 * Exposes commit information and a save whose outcome is a Result wrapping a bool.
 */
using System.Runtime.InteropServices;
using Veldabex.Core;

namespace Veldabex.BizObjects.Versioning
{
    [ComVisible(true)]
    public interface IVersionEntity
    {
        VersionCommitInfo CommitInfo { get; }

        Result<bool> SaveVersionIfModified();
    }
}
