/*
 * Declares education offer access: reading one for an application user, optionally at a given
 * version, and creating or removing its temporary versions.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Interfaces;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface IEduOfferData
    {
        EduOffer GetEduOffer(Guid id, IAppUser appUser, int? version);

        Result<EduOffer> CreateTempVersion(EduOffer eduOffer);

        bool RemoveTempVersion(Guid id, int version);
    }
}
