/*
 * Organisation unit tree node whose position value is optional.
 */
using Veldabex.Core.Enums;

namespace Veldabex.Core.DTO
{
    public class OrgUnitPositionNode : OrgUnitNode
    {   
        public OrganisationUnitPosition? Position { get; set; }
    }
}
