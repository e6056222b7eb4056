using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Authorization
{
    /// <summary>
    /// The rights on an object (item, target group, ...): its owner, the right everybody has (global) and the rights of organisation units.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public partial class Authorization
    {
        private Dictionary<Guid, Core.Enums.Right> _organisationUnitsPermissions = new Dictionary<Guid, Core.Enums.Right>();

        /// <summary>
        /// An authorization without rights: no owner, no global right, no organisation unit rights.
        /// </summary>
        public Authorization()
            : this(false)
        {
        }

        /// <summary>
        /// Creates an authorization without organisation unit rights.
        /// </summary>
        /// <param name="withDefaultRights">true: the defaults of a new item (global write right, no owner yet: -1);
        /// false: no rights (global right none, owner 0).</param>
        public Authorization(bool withDefaultRights)
        {
            if (withDefaultRights)
            {
                Global = Core.Enums.Right.write;
                OwnerId = -1;
            }
            else
            {
                Global = Core.Enums.Right.none;
                OwnerId = 0;
            }
        }

        public Authorization(Core.Enums.Right global, int ownerId, Dictionary<Guid, Core.Enums.Right> organisationUnitsPermissions)
        {
            Global = global;
            OwnerId = ownerId;
            OrganisationUnitsPermissions = organisationUnitsPermissions;
        }

        /// <summary>
        /// A new authorization with the defaults of a new item (see <see cref="Authorization(bool)"/>).
        /// </summary>
        public static Authorization DefaultAuthorization
        {
            get { return new Authorization(true); }
        }

        /// <summary>
        /// The right everybody has.
        /// </summary>
        public Core.Enums.Right Global { get; set; }

        /// <summary>
        /// The owner (user, group or mandator).
        /// </summary>
        public int OwnerId { get; set; }

        /// <summary>
        /// The owner chosen in the editor; 0 while the owner is not changed.
        /// </summary>
        public int NewOwnerId { get; set; }

        /// <summary>
        /// The rights of organisation units, by organisation unit id; never null.
        /// </summary>
        public Dictionary<Guid, Core.Enums.Right> OrganisationUnitsPermissions
        {
            get { return _organisationUnitsPermissions; }
            set { _organisationUnitsPermissions = value ?? new Dictionary<Guid, Core.Enums.Right>(); }
        }

        /// <summary>
        /// The organisation units that both <paramref name="itemRights"/> and <paramref name="relatedItemRights"/> name,
        /// each with the lower of its two rights.
        /// </summary>
        public static Dictionary<Guid, Core.Enums.Right> GetIntersectionOfItemOUsRights(Dictionary<Guid, Core.Enums.Right> itemRights,
            Dictionary<Guid, Core.Enums.Right> relatedItemRights)
        {
            if (itemRights == null || relatedItemRights == null)
            {
                return new Dictionary<Guid, Core.Enums.Right>();
            }

            return itemRights
                .Where(pair => relatedItemRights.ContainsKey(pair.Key))
                .ToDictionary(pair => pair.Key,
                    pair => (Core.Enums.Right)Math.Min((int)pair.Value, (int)relatedItemRights[pair.Key]));
        }
    }
}
