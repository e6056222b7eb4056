/*
 * Declares creating and removing temporary versions of videos; DbVideoData implements it.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface IVideoData
    {
        Result<Video> CreateTempVersion(Video video);

        bool RemoveTempVersion(Guid id, int version);
    }
}
