using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Authorization
{
    /// <summary>
    /// A model whose rights come from a related item (e.g. a training event from its training title).
    /// </summary>
    [ComVisible(true)]
    public interface IRelatedAuthorization
    {
        ItemType RelatedItemType { get; }

        Right GetRelatedGlobalRight(AppUser appUser);

        Dictionary<Guid, Right> GetRelatedOrganisationUnitsRights(AppUser appUser);

        void TakeAuthorizationOfRelatedItem(AppUser appUser);
    }
}
