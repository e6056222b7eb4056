/*
 * Base record for an organisation unit: id, node type, title and path text.
 */
using System;
using Veldabex.Core.Enums;

namespace Veldabex.Core.DTO
{
    public class OrgUnit
    {   
        public Guid OrganisationUnitId { get; set; }
        public OrgUnitNodeType NodeType { get; set; }
        public string Title { get; set; }
        public string OrgUnitPath { get; set; }
    }
}
