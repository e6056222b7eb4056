using System;
using System.Linq;
using WELRODOR.Utils;
using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.Model;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
	/// <summary>
	/// Data Transfer Object for one module item (item + module specific properties)
	/// </summary>
	[Serializable()]
	public class ModuleItem : System.IEquatable<ModuleItem>
    {

        #region Properties

        /// <summary>
        /// Id of item (table ModuleItems)
        /// </summary>
        [NotViewEquatable]
        public Guid? Id { get; set; }

        /// <summary>
        /// Version of ModuleItem when edited
        /// </summary>
        [NotViewEquatable]
        public int Version { get; set; }

        /// <summary>
        /// Id of module
        /// </summary>
        public Guid ModuleId { get; set; }

		/// <summary>
		/// Is item excluded/hidden on module overview page
		/// </summary>
        public int Hidden { get; set; }

		/// <summary>
		/// Is item started manually by learner
		/// </summary>
        public int ManualStart { get; set; }

		/// <summary>
		/// Item available from date
		/// </summary>
        public DateTime? AvailableFrom { get; set; }

		/// <summary>
		/// Item available util date
		/// </summary>
        public DateTime? AvailableTo { get; set; }

		/// <summary>
		/// Item is visible in the appointment calendar
		/// </summary>
        public int ShowInAppointments { get; set; }

		public int SortOrder { get; set; }

		/// <summary>
		/// Item to be completed before learner can access the module item
		/// </summary>
		public Int32? IsPrecondition { get; set; }

        /// <summary>
        /// Module item is based on training, assessment or document
        /// </summary>
        public Int32? DependsOnPreconditions { get; set; }

		/// <summary>
		/// ItemId is id of item (table Items)
		/// </summary>
		public Guid ItemId { get; set; }

		/// <summary>
		/// Is learner allowed to skip the item
		/// </summary>
		public Int32? IsOptional { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Equality and hashing both go through ModuleItemComparer.DataComparer. Keep them on the
        /// same comparer so equal items hash alike in sets and dictionaries.
        /// </summary>
        public bool Equals(ModuleItem other)
		{   
			return ModuleItemComparer.DataComparer.Equals( this, other );
		}

        public override bool Equals(object obj)
		{   
			// An object that is not a ModuleItem reaches the comparer as null.
			return ModuleItemComparer.DataComparer.Equals( this, obj as ModuleItem );
		}

        public override int GetHashCode()
		{   
			// The hash depends on the data the comparer uses, so an item changed while held in a
			// HashSet or as a dictionary key may no longer be found.
			return ModuleItemComparer.DataComparer.GetHashCode( this );
		}

        #endregion
    }
}
