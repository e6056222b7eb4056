/*
 * Organisation unit paired with a required position value.
 */
using Veldabex.Core.Enums;

namespace Veldabex.Core.DTO
{
    public class OrgUnitPosition : OrgUnit
    {   
        public OrganisationUnitPosition Position { get; set; }
    }
}
