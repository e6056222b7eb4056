/*
 * Tree node with an id, an optional parent id linking it into a hierarchy, a title, an assignment
 * flag and a node type.
 */
using System;
using Veldabex.Core.Enums;

namespace Veldabex.Core.DTO
{
    public class OrgUnitNode
    {
        public Guid Id { get; set; }
        public Guid? ParentId { get; set; }
        public string Title { get; set; }
        public bool IsAssigned { get; set; }
        public OrgUnitNodeType NodeType { get; set; }
    }
}
