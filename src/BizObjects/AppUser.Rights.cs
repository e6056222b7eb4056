using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;
using Veldabex.DataAccess;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// The user's roles and what they allow: functions, rooms and menu items (roles and rights as <see cref="BORole"/> reads them).
	/// </summary>
	public partial class AppUser : IAppUser
	{
		private readonly object _rightsLock = new object();
		private List<int> _roleIds;
		private HashSet<Function> _functions;
		private HashSet<string> _excludedRooms;
		private HashSet<int> _excludedMenuItems;

		/// <summary>Ids of the user's roles.</summary>
		public List<int> RoleIds
		{
			get
			{
				LoadRights();
				return _roleIds;
			}
		}

		partial void LoadRights()
		{
			if (_functions != null)
			{
				return;
			}
			lock (_rightsLock)
			{
				if (_functions != null)
				{
					return;
				}
				List<int> roleIds = BORole.Select(UserId, MandantId).AsEnumerable()
					.Select(role => CommonHelper.GetInt(role["id"], BORole.ROLE_ID_ANONYMOUS))
					.Distinct()
					.ToList();

				// sp_GetRolesFunctions lists the functions granted to each role of the mandator
				var functions = new HashSet<Function>();
				foreach (DataRow right in BORole.GetRolesFunctions(MandantId).Rows)
				{
					if (roleIds.Contains(CommonHelper.GetInt(right["role_id"], BORole.ROLE_ID_ANONYMOUS)))
					{
						functions.Add((Function)CommonHelper.GetInt(right["function_id"], 0));
					}
				}

				// a room is excluded for the user when all of the user's roles exclude it
				HashSet<string> excludedRooms = null;
				foreach (int roleId in roleIds)
				{
					HashSet<string> roleRooms = BORole.ExcludedRooms(roleId, MandantId);
					if (excludedRooms == null)
					{
						excludedRooms = new HashSet<string>(roleRooms, StringComparer.OrdinalIgnoreCase);
					}
					else
					{
						excludedRooms.IntersectWith(roleRooms);
					}
				}

				_roleIds = roleIds;
				_excludedRooms = excludedRooms ?? new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				_functions = functions;
			}
		}

		/// <summary>
		/// Whether one of the user's roles grants the function.
		/// </summary>
		public bool HasFunction(Function functionToCheck)
		{
			LoadRights();
			return _functions.Contains(functionToCheck);
		}

		/// <summary>
		/// Whether the user's roles keep the user out of the room with the given code key.
		/// </summary>
		public bool RoomIsExcluded(string roomCodekey)
		{
			LoadRights();
			return !string.IsNullOrEmpty(roomCodekey) && _excludedRooms.Contains(roomCodekey);
		}

		/// <summary>
		/// Whether the user's roles hide the menu entry with the given id.
		/// </summary>
		public bool MenuItemIsExcluded(int menuEntryId)
		{
			if (_excludedMenuItems == null)
			{
				var parms = new List<SqlParameter>
				{
					new SqlParameter("@intUserCn", UserId),
					new SqlParameter("@mandator_id", MandantId)
				};
				var excluded = new HashSet<int>();
				using (var dbAccess = new DbAccess())
				{
					DataSet ds = dbAccess.GetDataSetRows("sp_GetUserExcludedMenuItems", parms);
					if (ds != null && ds.Tables.Count > 0)
					{
						foreach (DataRow row in ds.Tables[0].Rows)
						{
							excluded.Add(CommonHelper.GetInt(row["menuItem_id"], 0));
						}
					}
				}
				_excludedMenuItems = excluded;
			}
			return _excludedMenuItems.Contains(menuEntryId);
		}
	}
}
