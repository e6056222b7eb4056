/*
 * Holds a versioned object's id, mandator and numeric object type, with a title, a separate title
 * for learners and a description.
 */
using System;


namespace Veldabex.Core.DTO
{
    public class Object
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public Guid MandatorId { get; set; }
        public int ObjectType { get; set; }
        public string Title { get; set; }
        public string TitleForLearners { get; set; }
        public string Description { get; set; }
    }
}
