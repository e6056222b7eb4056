/*
 * Links one module to one education offer, with two precondition flags and the module's sort
 * position.
 */
using System;

namespace Veldabex.Core.DTO
{
    public class EduOfferModule
    {
        public Guid EduOfferId { get; set; }
        public Guid ModuleId { get; set; }
        public bool IsPrecondition { get; set; }
        public bool DependsOnPreconditions { get; set; }
        public int SortOrder { get; set; }
    }
}
