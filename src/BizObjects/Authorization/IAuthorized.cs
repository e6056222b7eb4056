using System.Runtime.InteropServices;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Authorization
{
    /// <summary>
    /// A model that carries its own rights (owner, global right, organisation unit rights) and the default rights
    /// a new one gets.
    /// </summary>
    [ComVisible(true)]
    public interface IAuthorized
    {
        Authorization Authorization { get; set; }

        Right GlobalRightDefaultValue { get; }

        Right OrgUnitRightDefaultValue { get; }
    }
}
