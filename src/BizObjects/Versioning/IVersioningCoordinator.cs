/*
 * Generic COM-visible contract that saves a version from an original and a modified model of
 * reference type T, for a mandator and a user.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;

namespace Veldabex.BizObjects.Versioning
{
    [ComVisible(true)]
    public interface IVersioningCoordinator<T> where T : class
    {
        Result<bool> SaveVersion(T originalModel,
                               T modifiedModel,
                               Guid mandatorId,
                               int currentUserId,
                               bool countAllTrainingTitlesForStatus = false
                               );
    }
}
