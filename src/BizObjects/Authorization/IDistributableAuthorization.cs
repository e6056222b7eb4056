using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Authorization
{
    /// <summary>
    /// A model that other mandators see (distributed items, e.g. training titles of a multi-mandator training):
    /// there it gets the distributed rights instead of its own.
    /// </summary>
    [ComVisible(true)]
    public interface IDistributableAuthorization
    {
        Right DistributedGlobalRight { get; }

        Dictionary<Guid, Right> DistributedOrganisationUnitsRights { get; }

        void SetAuthorizationOfDistributedItem();
    }
}
