/*
 * Organisation unit with a required permission right and an authorization-template flag.
 */
using Veldabex.Core.Enums;

namespace Veldabex.Core.DTO
{
    public class OrgUnitPermission : OrgUnit
    {   
        public Right OrganisationUnitPermission { get; set; }
        public bool IsAuthorizationTemplate { get; set; }
    }
}
