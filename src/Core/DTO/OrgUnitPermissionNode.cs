/*
 * Tree node variant whose permission right is optional, plus an authorization-template flag.
 */
using Veldabex.Core.Enums;

namespace Veldabex.Core.DTO
{
    public class OrgUnitPermissionNode : OrgUnitNode
    {   
        public Right? OrganisationUnitPermission { get; set; }
        public bool IsAuthorizationTemplate { get; set; }
    }
}
