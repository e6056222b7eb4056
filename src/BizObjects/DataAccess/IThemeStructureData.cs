/*
 * Declares reading a theme's structure by theme id, and creating or removing its temporary
 * versions, also keyed by theme id.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface IThemeStructureData
    {
        ThemeStructure GetThemeStructure(Guid themeId);

        Result<ThemeStructure> CreateTempVersion(ThemeStructure themeStructure);

        bool RemoveTempVersion(Guid themeId, int version);
    }
}
