/*
 * Organisation unit tree node that can also be marked as disabled.
 */
using Veldabex.Core.Enums;

namespace Veldabex.Core.DTO
{
    public class OrgUnitMailTemplateNode : OrgUnitNode
    {
        public bool IsDisabled { get; set; }
    }
}
