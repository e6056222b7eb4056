using System;
using Veldabex.Core.Enums;

namespace Veldabex.Core.DTO
{

    /// <summary>
    /// Specifies a single assignment entry.
    /// </summary>
    [Serializable()]
    public class AssignmentEntry<T> 
    {
        /// <summary>
        /// Unique identifier of a given assignment entry.
        /// </summary>
        public T Id { get; set; }
        /// <summary>
        /// Specifies the title of a given assignment entry.
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Specifies whether a given assignment entry is assigned or not.
        /// </summary>
        public bool IsAssigned { get; set; }
        /// <summary>
        /// Specifies whether a given assignment entry is read-only.
        /// </summary>
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// Nullable, so an entry may have no sort position and ordering code has to handle null.
        /// </summary>
        public int? SortOrder { get; set; }

        /// <summary>
        /// Nullable, so an entry may carry no item type at all.
        /// </summary>
        public ItemType? ItemType { get; set; }

    }

}
