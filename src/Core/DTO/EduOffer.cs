/*
 * Holds an education offer's id, mandator, version, optional sort order and weight, and whether it
 * is mandatory.
 */
using System;

using Veldabex.Core.Enums;


namespace Veldabex.Core.DTO
{
    public class EduOffer
    {
        public Guid Id { get; set; }
        public Guid MandatorId { get; set; }
        public int Version { get; set; }
        public int? SortOrder { get; set; }

        public MandatorySelection IsMandatory { get; set; }

        public int? Weight { get; set; }
    }
}
