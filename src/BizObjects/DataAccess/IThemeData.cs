/*
 * Declares creating and removing temporary versions of a theme.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface IThemeData
    {
        Result<Theme> CreateTempVersion(Theme theme);

        bool RemoveTempVersion(Guid id, int version);
    }
}
