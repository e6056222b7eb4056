/*
 * Represents one learner-desktop room built from an XML room element, holding its flags, URL, menu
 * title and a dictionary of sub-rooms. A room may name another room in inheritFrom. The
 * constructor fetches that parent from the owning Rooms collection and copies its values before
 * applying this element's own attributes. Sub-room lookups first ask Rooms to refresh the
 * sub-rooms, then fall back to the parent room. Titles starting with ':' are treated as resource
 * keys.
 */
using System;
using System.Xml.Linq;
using log4net;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.LearnerDesktop.Navigation
{
	[ComVisible(true)]
	public class Room : RoomBase
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(Room));

		private Rooms _rooms;
		private bool _isDefault = false;
		private bool _isRoomContainer = false;
		private string _inheritFrom = string.Empty;
		private bool _isBranded = false;

		protected string _titleForMenu = null;

		private Dictionary<string, SubRoom> _subRooms = new Dictionary<string, SubRoom>();
		private bool _visible = true;

		internal Room(Rooms rooms, XElement roomElement)
			: base(roomElement)
		{

			_rooms = rooms;

			if (roomElement.Element("name") != null && roomElement.Element("name").Attribute("titleForMenu") != null)
			{
				// display, if title on RoomInfoPage is overwritten
				_titleForMenu = roomElement.Element("name").Attribute("titleForMenu").Value;
			}

			if (roomElement.Attribute("inheritFrom") != null)
			{
				_inheritFrom = roomElement.Attribute("inheritFrom").Value;
			}

			// Inheritance runs before the attributes below are read, so isDefault, visible,
			// isBranded and postEntryCount on this element override the copied values. The
			// inherited URL is replaced only if one of the URL branches below matches.
			if (!String.IsNullOrEmpty(_inheritFrom))
			{
				InheritDataFrom(_inheritFrom);
			}

			if (roomElement.Attribute("isRoomContainer") != null)
			{
				// Convert.ToBoolean accepts only true or false text in any case; other text throws
				// FormatException and aborts construction.
				_isRoomContainer = Convert.ToBoolean(roomElement.Attribute("isRoomContainer").Value);
			}

			if (roomElement.Attribute("isDefault") != null)
			{
				_isDefault = Convert.ToBoolean(roomElement.Attribute("isDefault").Value);
			}

			if (roomElement.Attribute("visible") != null)
			{
				_visible = Convert.ToBoolean(roomElement.Attribute("visible").Value);
			}

			if (roomElement.Attribute("isBranded") != null)
			{
				_isBranded = Convert.ToBoolean(roomElement.Attribute("isBranded").Value);
			}

			if (roomElement.Attribute("postEntryCount") != null)
			{
				_postEntryCount = Convert.ToInt32(roomElement.Attribute("postEntryCount").Value);
			}

			// The URL is chosen in this order: page plus control gives ~/page with room=codekey;
			// otherwise an explicit url attribute is used; otherwise an element with children gets
			// the default page. If none of these match, the URL stays as inherited.
			if (_page != null && _control != null)
			{
				_url = string.Format("~/{0}", _page);
				_urlParams = string.Format("room={0}", Codekey);
			}
			else if (roomElement.Attribute("url") != null)
			{
				_url = roomElement.Attribute("url").Value;
			}
			else if (roomElement.HasElements)
			{
				// if no specific url is specified, use the standard one plus the room code key
				_url = "~/default.aspx";
				_urlParams = "room=" + _codekey;
			}
		}

		#region properties

		internal Rooms Rooms
		{
			get
			{
				return _rooms;
			}
		}

		public bool IsDefault
		{
			get
			{
				return _isDefault;
			}
		}

		public bool IsRoomContainer
		{
			get
			{
				return _isRoomContainer;
			}
		}
		public bool Visible
		{
			get
			{
				return _visible;
			}
		}

		public bool IsBranded
		{
			get
			{
				return _isBranded;
			}
		}
		#endregion

		#region methods

		public bool HasSubRoom(string name)
		{
			_rooms.CheckAndLoadSubRooms();

			var containsSubRoom = !String.IsNullOrEmpty(name) && _subRooms.ContainsKey(name);

			// This checks only the parent's own sub-room dictionary, one level up, whereas
			// GetSubRoom follows the inheritance chain recursively.
			var containsInheritedSubRoom = !string.IsNullOrEmpty(_inheritFrom) && _rooms[_inheritFrom]._subRooms.ContainsKey(name);

			return containsSubRoom || containsInheritedSubRoom;
		}

		public SubRoom GetSubRoom(string name)
		{
			_rooms.CheckAndLoadSubRooms();

			if (_subRooms.ContainsKey(name))
			{
				return _subRooms[name];
			}
			else if (!String.IsNullOrEmpty(_inheritFrom))
			{
				// The lookup recurses through the parent. Example: if A inherits from B and B
				// inherits from C, A finds a sub-room that is defined only on C.
				return _rooms[_inheritFrom].GetSubRoom(name);
			}
			else
			{
				return null;
			}
		}

		public bool IsAccessibleForUser(AppUser appUser)
		{
			return (!appUser.RoomIsExcluded(_codekey));
		}

		public string GetUrl(string urlParams, AppUser appUser)
		{
			return WELRODOR.Utils.LinkBuilder.AddQueryParam(GetUrlWithParameters(_url, urlParams), UrlParams.MandatorId, appUser.MandantId, true);
		}

		public string GetTitleFromDatabase(AppUser appUser)
		{
			if (_title == null)
			{
				return string.Format("title for room {0} not found", _codekey);
			}
			else if (_title.StartsWith(":"))
			{
				// Example: a title of ':abc' is looked up as key 'abc' in the mandator's database
				// bundle, falling back to the user's resources.
				return _rooms.ResourceStringDatabase(appUser, _title.Substring(1));
			}
			else
			{
				return _title;
			}
		}

		public bool HasTitleForMenu
		{
			get
			{
				return _titleForMenu != null;
			}
		}

		/// <summary>
		/// Requires HasTitleForMenu to be true. It strips a leading ':' and returns the raw key,
		/// since there is no user to resolve it for.
		/// </summary>
		public string TitleForMenu
		{
			get
			{
				// no appUser is given: return key itself
				if (_titleForMenu.StartsWith(":"))
				{
					return _titleForMenu.Substring(1);
				}
				else
				{
					return _titleForMenu;
				}
			}
		}

		public string GetTitleForMenu(AppUser appUser)
		{
			if (!HasTitleForMenu)
			{
				return GetTitleFromDatabase(appUser);
			}
			else if (_titleForMenu == null)
			{
				return appUser.ResourceString("L_M0vd");
			}
			else if (_titleForMenu.StartsWith(":"))
			{
				return appUser.ResourceString(_titleForMenu.Substring(1));
			}
			else
			{
				return _titleForMenu;
			}
		}

		#endregion
		#region private

		/// <summary>
		/// The parent must already be in the rooms dictionary, which means it must come earlier in
		/// the config. Otherwise a fatal entry is logged and this room keeps only its own values.
		/// Title, menu title and tooltip are inherited only when this element leaves them unset;
		/// every other copied field comes from the parent unconditionally.
		/// </summary>
		private void InheritDataFrom(string parentRoomID)
		{
			var parentRoom = this._rooms[parentRoomID];

			if (parentRoom == null)
			{
				log.FatalFormat("Room {0}, parent of {1} could not be resolved - make sure that {0} is listed before {1} in LearnerRooms.config", parentRoomID, _codekey);
				return;
			}

			this._title = String.IsNullOrEmpty(this._title) ? parentRoom._title : this._title;
			this._titleForMenu = this._titleForMenu ?? parentRoom._titleForMenu;
			this._tooltip = String.IsNullOrEmpty(this._tooltip) ? parentRoom._tooltip : this._tooltip;
			this._isDefault = parentRoom._isDefault;
			this._visible = parentRoom._visible;
			this._isBranded = parentRoom._isBranded;
			this._isSearchResult = parentRoom._isSearchResult;
			this._target = parentRoom._target;
			this._url = parentRoom._url;
			this._urlParams = parentRoom._urlParams;
			this._roomParams = parentRoom._roomParams;
			this._postEntryCount = parentRoom._postEntryCount;
		}

		#endregion


		#region methods to be called by Rooms class
		internal void AddSubRoom(string name, SubRoom room)
		{
			// Indexer assignment replaces any sub-room with the same name, so later config entries
			// win.
			_subRooms[name] = room;
		}

		internal void RemoveSubRoom(string name)
		{
			if (HasSubRoom(name))
			{
				_subRooms.Remove(name);
			}
		}
		#endregion

	}
}
