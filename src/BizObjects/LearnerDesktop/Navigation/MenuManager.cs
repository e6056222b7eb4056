/*
 * Builds an in-memory navigation tree from a mandator's LearnerMenu.config and answers menu
 * queries for the learner desktop. MenuManager parses the XML into MenuEntry objects. It keeps
 * them both in a flat dictionary by id and in per-RootType lists of top-level entries, with each
 * entry linked to its parent and children. Lookups such as the indexer and GetFirstLevelByType
 * first call FillMenuManager, which rebuilds everything under a mutex whenever this mandator's
 * config, or the default mandator's, has changed. Entries resolve their Room through the manager's
 * mandator, and the per-user queries filter entries by exclusion, room presence, access and
 * visibility.
 */
using System;
using System.Collections;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using log4net;
using System.Reflection;
using System.Threading;

namespace Veldabex.BizObjects.LearnerDesktop.Navigation
{
    /// <summary>
    /// One menu node from the config, fixed after construction except for its parent and child
    /// links; two entries are equal when their Id values match.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
	public class MenuEntry
	{
		private int _id;

		private string _roomId;

		private string _description;

		/// <summary>
		/// Link target used when the node has no target attribute.
		/// </summary>
		private string _target = "_top";

		private bool _isHome;

		/// <summary>
		/// The visibility flags default to true, so a node is shown unless an attribute sets it to
		/// false.
		/// </summary>
		private bool _isVisible = true;

		private bool _isVisibleInSitemap = true;

		private bool _isMenuVisibleInBreadcrumb = true;

		private string _subContent;

		private string _icon;

		private string _tooltip;

		private string _entryTagFunction;

		private int _postEntryCount = 0;

		private string _cssClass;

		/// <summary>
		/// Manager that created this entry; its mandator's Rooms resolve RoomId.
		/// </summary>
		private MenuManager _menuManager;

        public int Id
        {
            get { return this._id; }
        }

        public string RoomId
        {
            get { return this._roomId; }
        }

        public Room Room
        {
            // Looked up on every access from the mandator's rooms instead of being stored at load
            // time.
            get { return this._menuManager.Mandator.Rooms[this._roomId]; }
        }

        public string Target
        {
            get { return _target; }
        }

        public bool IsHome
        {
            get { return this._isHome; }
        }

        public bool IsVisible
        {
            get { return this._isVisible; }
        }

        public bool IsVisibleInSitemap
        {
            get { return this._isVisibleInSitemap; }
        }

        public bool IsMenuVisibleInBreadcrumb
        {
            get { return _isMenuVisibleInBreadcrumb; }
        }

        public string SubContent
        {
            get { return this._subContent; }
        }

        public string Icon
        {
            get { return this._icon; }
        }

        public string Tooltip
        {
            get { return this._tooltip; }
        }

        public string EntryTagFunction
        {
            get { return this._entryTagFunction; }
        }

        public int PostEntryCount
        {
            get { return this._postEntryCount; }
        }

        public string CssClass
        {
            get { return this._cssClass; }
        }


        /// <summary>
        /// Reads one menu element. The id and roomId attributes are required, so a missing one
        /// throws, and a non-numeric id throws FormatException. Optional string attributes are
        /// trimmed. Boolean ones go through Convert.ToBoolean, which accepts only "true" or "false"
        /// in any case and throws otherwise.
        /// </summary>
        internal MenuEntry(MenuManager menuManager, XElement menuNode)
		{
			this._menuManager = menuManager;
			this._id = int.Parse(menuNode.Attribute("id").Value);
			this._roomId = menuNode.Attribute("roomId").Value;
			if (menuNode.Attribute("description") != null)
			{
				this._description = menuNode.Attribute("description").Value.Trim();
			}
			if (menuNode.Attribute("target") != null)
			{
                this._target = menuNode.Attribute("target").Value.Trim(); 
			}
			if (menuNode.Attribute("isHome") != null)
			{
				this._isHome = Convert.ToBoolean(menuNode.Attribute("isHome").Value);
			}
			if (menuNode.Attribute("visible") != null)
			{
				this._isVisible = Convert.ToBoolean(menuNode.Attribute("visible").Value);
			}
			if (menuNode.Attribute("isVisibleInSitemap") != null)
			{
				this._isVisibleInSitemap = Convert.ToBoolean(menuNode.Attribute("isVisibleInSitemap").Value);
			}
			if (menuNode.Attribute("isMenuVisibleInBreadcrumb") != null)
			{
				this._isMenuVisibleInBreadcrumb = Convert.ToBoolean(menuNode.Attribute("isMenuVisibleInBreadcrumb").Value);
			}
			if (menuNode.Attribute("subContent") != null)
			{
				this._subContent = menuNode.Attribute("subContent").Value.Trim();
			}
			if (menuNode.Attribute("icon") != null)
			{
				this._icon = menuNode.Attribute("icon").Value.Trim();
			}
			if (menuNode.Attribute("tooltip") != null)
			{
				this._tooltip = menuNode.Attribute("tooltip").Value.Trim();
			}
            if (menuNode.Attribute("entryTagFunction") != null)
            {
                this._entryTagFunction = menuNode.Attribute("entryTagFunction").Value.Trim();
            }
            if (menuNode.Attribute("postEntryCount") != null)
            {
                this._postEntryCount = int.Parse(menuNode.Attribute("postEntryCount").Value);
            }
			if (menuNode.Attribute("cssClass") != null)
			{
				this._cssClass = menuNode.Attribute("cssClass").Value.Trim();
			}
		}

        private MenuEntry _parent;
        private List<MenuEntry> _children = null;

        /// <summary>
        /// Links both directions: it sets this entry's parent and appends the entry to the parent's
        /// child list, creating that list on the first child, so children keep document order.
        /// </summary>
        internal void SetParent(MenuEntry parent)
        {
            this._parent = parent;
            if (parent._children == null)
            {
                parent._children = new List<MenuEntry>();
            }
            parent._children.Add(this);
        }

        public MenuEntry Parent
        {
            get { return this._parent; }
        }

        /// <summary>
        /// True as soon as one child has been attached; the child list is only created together
        /// with its first child.
        /// </summary>
        public bool HasChildren
        {
            get { return this._children != null; }
        }

        public List<MenuEntry> Children
        {
            // Returns a fresh copy so callers cannot alter the tree, and null rather than an empty
            // list for a leaf.
            get { return this._children == null ? null : new List<MenuEntry>(this._children); }
        }



        /// <summary>
        /// Returns an optional badge text chosen by the entryTagFunction attribute, or null when
        /// none is configured or the function finds nothing new. An unrecognised name yields a
        /// diagnostic string instead of throwing, e.g. id 7 with "Foo" gives "Unknown
        /// entryTagFunction in 7: Foo".
        /// </summary>
        public string GetEntryTag(AppUser appUser)
        {
            if (_entryTagFunction == null)
            {
                return null;
            }

            switch (_entryTagFunction)
            {
                // Both forum variants share one method, which passes the function name on to
                // BOForums as its first argument.
                case "NewForumTop":
                    return NewForum(appUser);

                case "NewForum":
                    return NewForum(appUser);

                case "NewDataExchange":
                    return NewDataExchange(appUser);

                default:
                    return String.Format("Unknown entryTagFunction in {0}: {1}", _id, _entryTagFunction);
            }
        }

        /// <summary>
        /// Turns an empty forum text into null so callers need only a null check.
        /// </summary>
        private string NewForum(AppUser appUser)
        {
            string result = BOForums.GetNewMessageInfoText(this._entryTagFunction, appUser);
            if (string.IsNullOrEmpty(result))
            {
                return null;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Fills count through the ref argument; any positive count gives the same localized text,
        /// not the number itself.
        /// </summary>
        private string NewDataExchange(AppUser appUser)
        {
            int count = 0;
            BODataExchangeAreas.GetFilesForUserCount(appUser.MandantId, appUser.UserId, ref count, false);
            if (count <= 0)
            {
                return null;
            }
            else
            {
                return appUser.ResourceString("LearnerDesktop.Navigation.DataExchange.New");
            }
        }

        /// <summary>
        /// Identity is the configured id, so separate instances with the same id compare equal;
        /// GetHashCode uses the same id to stay consistent in dictionaries and sets.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is MenuEntry)
            {
                return ((MenuEntry)obj).Id == this.Id;
            }
            else
            {
                return base.Equals(obj);
            }
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }

    /// <summary>
    /// Per-mandator owner of the menu tree; it needs a non-null mandator and is filled lazily by
    /// the first query that calls FillMenuManager.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class MenuManager
	{
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        
		#region Constructors

        private Mandator _mandator;
        internal Mandator Mandator { get { return _mandator; } }

        internal MenuManager(Mandator mandator)
        {
            if (mandator == null) throw new Exception("cannot create a MenuManager for an unknown mandator");
            _mandator = mandator;
		}

		#endregion

		#region Load the XML file

        /// <summary>
        /// Flat index of every entry by Id. It is null until the first fill and is replaced by a
        /// new dictionary on each reload; a later node with a duplicate id overwrites the earlier
        /// one here.
        /// </summary>
        private ConcurrentDictionary<int, MenuEntry> _menuEntries;

        /// <summary>
        /// Top-level entries per root type in document order; a reload replaces the list of each
        /// type found in the config.
        /// </summary>
        private readonly Dictionary<RootType, List<MenuEntry>> _firstLevelByType = new Dictionary<RootType, List<MenuEntry>>();

        public enum RootType { Default, Branded, MetaNaviTop, MetaNaviBottom }

        /// <summary>
        /// Serialises FillMenuManager so only one thread checks for changes or rebuilds at a time.
        /// </summary>
        private readonly Mutex _fillMenuManagerMutex = new Mutex();

        public MenuEntry this[int id]
        {
            get
            {
                FillMenuManager();
                // Returns null rather than throwing for an unknown id.
                return _menuEntries.ContainsKey(id) ? _menuEntries[id] : null;
            }
        }

        /// <summary>
        /// Returns a copy of the top-level list. A type absent from the config hits the catch and
        /// yields an empty list with a debug log.
        /// </summary>
        public List<MenuEntry> GetFirstLevelByType(RootType type)
        {
            FillMenuManager();
            try
            {
                return new List<MenuEntry>(_firstLevelByType[type]);
            }
            catch 
            {
                Log.DebugFormat("Mandator {0} has no RootType {1}; if root type is not default, this should not be a problem", Mandator.Name, type.ToString());
                return new List<MenuEntry>();
            }
        }
        /// <summary>
        /// Picks the first top-level entry flagged isHome, else the first entry; with no entries of
        /// that type the index access throws ArgumentOutOfRangeException.
        /// </summary>
        public MenuEntry GetHomeByType(RootType type)
        {
            FillMenuManager();
            List<MenuEntry> firstLevel = GetFirstLevelByType(type);
            foreach (MenuEntry menuEntry in firstLevel)
            {
                if (menuEntry.IsHome) return menuEntry;
            }
            return firstLevel[0]; // fallback version: first menuentry
        }

        /// <summary>
        /// Finds the entry whose Room is the very same object as parentRoom and that the user may
        /// see, then returns the room of its first child that is not excluded, has an accessible
        /// room and is visible. Throws ApplicationException when no such parent exists, when the
        /// parent has no children, or when no child qualifies.
        /// </summary>
        public Room GetFirstChildRoom(Room parentRoom, AppUser appUser)
        {
            FillMenuManager();
            // get parent menu entry
            MenuEntry parentEntry = null;
            // Values come in dictionary order, which is unspecified, so if several entries share
            // the room, any qualifying one may be picked.
            foreach (MenuEntry menuEntry in this._menuEntries.Values)
            {
                if (object.ReferenceEquals(menuEntry.Room, parentRoom) && !appUser.MenuItemIsExcluded(menuEntry.Id) && menuEntry.Room != null
                    && menuEntry.Room.IsAccessibleForUser(appUser))
                {
                    parentEntry = menuEntry;
                    break;
                }
            }
            if (parentEntry == null)
            {
                throw new ApplicationException(string.Format("Could not find MenuEntry to which room {0} is attached", parentRoom.Codekey));
            }
            if (!parentEntry.HasChildren)
            {
                throw new ApplicationException(string.Format("MenuEntry {1} to which room {0} is attached has no children! Is {0} mistakenly defined as containerRoom?", parentRoom.Codekey, parentEntry.Id));
            }
            // get first child entry room
            foreach (MenuEntry child in parentEntry.Children)
            {
                if (!appUser.MenuItemIsExcluded(child.Id) && child.Room != null
                    && child.Room.IsAccessibleForUser(appUser) && child.IsVisible)
                {
                    return child.Room;
                }
            }
            throw new ApplicationException(string.Format("No room available as child room of {0} for user {1} ({2})", parentRoom.Codekey, appUser.UserId, appUser.SecurityId));
        }

        /// <summary>
        /// A non-default mandator also reloads when the default mandator's LearnerMenu.config
        /// reports a change. Otherwise the method returns early once _menuEntries exists and the
        /// mandator's own config is unchanged.
        /// </summary>
        private void FillMenuManager()
        {
            try
            {
                _fillMenuManagerMutex.WaitOne();
                bool isChanged = false;
                if (!_mandator.IsDefault) isChanged = BOMandator.DefaultMandator.HasChangedXConfig("LearnerMenu.config");
                if ((!isChanged) && (!_mandator.HasChangedXConfig("LearnerMenu.config")) && _menuEntries != null) return;
                _menuEntries = new ConcurrentDictionary<int, MenuEntry>();
                // Expects a structure root element in the menu namespace; without it menuConfig is
                // null and the following Elements call throws, after the index has already been
                // replaced by an empty one.
                XElement menuConfig = _mandator.MenuConfig
                    .Element(XName.Get("structure", "http://www.welrodor.de/xsd/menu")); // root element
                List<XElement> roots =
                    new List<XElement>(menuConfig.Elements(XName.Get("root", "http://www.welrodor.de/xsd/menu")));
                List<XElement> siblings =
                    new List<XElement>(menuConfig.Elements());
                // Counts top-level menu elements by local name, ignoring namespace, to choose
                // between the two supported layouts.
                int menuSiblingCount = 0;
                foreach (var sibling in siblings)
                    if (sibling.Name.LocalName.Equals("menu")) menuSiblingCount++;
                // Layout with root elements: each root's type attribute is parsed
                // case-insensitively into RootType, so "metanavitop" works while an unknown value
                // throws ArgumentException; top-level menu nodes are ignored.
                if (roots.Count > 0)
                {
                    if (menuSiblingCount > 0) Log.DebugFormat("LearnerMenu.config of {0} has mixed root-nodes and menu-nodes in root-level; ignoring menu-nodes of root-level!", _mandator.Name);
                    foreach (var root in roots)
                    {
                        RootType type = (RootType)Enum.Parse(typeof(RootType), root.Attribute("type").Value, true);
                        FillMenuEntries(type, root.Elements());
                    }
                }
                else
                {
                    // Layout without roots: all top-level menus form the Default tree. With
                    // neither layout only a fatal log is written, and the entry index stays empty.
                    if (menuSiblingCount > 0)
                    {
                        RootType type = RootType.Default;
                        FillMenuEntries(type, menuConfig.Elements());
                    }
                    else Log.FatalFormat("LearnerMenu.config of {0} has no menu-entries!", _mandator.Name);
                }
            }
            finally
            {
                // Released in finally so an exception during parsing, such as a bad attribute,
                // does not leave the mutex held by this thread.
                _fillMenuManagerMutex.ReleaseMutex();
            }
        }

        
        /// <summary>
        /// Starts a new list for the root type and adds the entry tree of each child menu element;
        /// other elements are skipped.
        /// </summary>
        private void FillMenuEntries(RootType rootType, IEnumerable<XElement> menuEntries)
        {
            _firstLevelByType[rootType] = new List<MenuEntry>();
            foreach (XElement menuNode in menuEntries)
            {
                // only handle menus
                if (menuNode.Name.LocalName.Equals("menu"))
                {
                    _firstLevelByType[rootType].Add(RecurseIntoMenuTree(null, menuNode));
                }
            }
        }

        /// <summary>
        /// Depth-first build: the entry is registered in the flat index and linked to its parent,
        /// then each nested menu element is built with this entry as parent, so children appear in
        /// document order. The entry is returned so top-level callers can collect it.
        /// </summary>
        private MenuEntry RecurseIntoMenuTree(MenuEntry parent, XElement menuNode)
        {
            MenuEntry menu = new MenuEntry(this, menuNode);
            _menuEntries[menu.Id] = menu;
            if (parent != null) menu.SetParent(parent);
            foreach (XElement element in menuNode.Elements())
            {
                if (element.Name.LocalName.Equals("menu"))
                    RecurseIntoMenuTree(menu, element);
            }
            return menu;
        }

        #endregion

        #region Get items

        /// <summary>
        /// Gets a list of meta-navigation items on upper right
        /// </summary>
        public List<MenuEntry> GetMetaNaviTop(AppUser appUser)
        {
            return GetMenuItems(RootType.MetaNaviTop, false, appUser);
        }
        /// <summary>
        /// Gets a list of meta-navigation items on lower right
        /// </summary>
        public List<MenuEntry> GetMetaNaviBottom(AppUser appUser)
        {
            return GetMenuItems(RootType.MetaNaviBottom, true, appUser);
        }

        /// <summary>
        /// Gets a list of menu items on the first Level.
        /// </summary>
        public List<MenuEntry> GetLevel1Items(AppUser appUser)
        {
            return GetMenuItems(RootType.Default, false, appUser);
        }

        /// <summary>
        /// Shared filter for top-level lists: it keeps entries the user has not excluded whose room
        /// exists, is accessible and is visible. The list is read through the user's own mandator's
        /// MenuManager, not this instance. With invertOrder each kept entry is inserted at the
        /// front, so config order A, B, C comes back as C, B, A.
        /// </summary>
        private List<MenuEntry> GetMenuItems(RootType root, bool invertOrder, AppUser appUser)
        {
            var items = new List<MenuEntry>();
            foreach (var menuEntry in appUser.Mandator.MenuManager.GetFirstLevelByType(root))
            {
                if (!appUser.MenuItemIsExcluded(menuEntry.Id) && menuEntry.Room != null
                    && menuEntry.Room.IsAccessibleForUser(appUser) && menuEntry.IsVisible)
                {
                    if (invertOrder)
                    {
                        items.Insert(0, menuEntry);
                    }
                    else
                    {
                        items.Add(menuEntry);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Returns true if the current user has at least one menu entry on the second level (only children - not sisters).
        /// </summary>
        public bool HasLevel2Items(object level1Entry, AppUser appUser)
        {
            return this.GetLevel2Items(level1Entry, appUser).Count > 0;
        }

        /// <summary>
        /// Gets a list of menu items on the second Level (child items of the current level 1 menu item).
        /// </summary>
        public List<MenuEntry> GetLevel2Items(object level1Entry, AppUser appUser)
        {
            var items = new List<MenuEntry>();
            // Climbs to the top-level ancestor first, so passing any entry of a branch yields the
            // children of that branch's top entry. A child is kept when it is not excluded, has a
            // room and is visible.
            MenuEntry menu = (MenuEntry)level1Entry;
            while (menu.Parent != null)
            {
                menu = menu.Parent;
            }
            var children = menu.Children;
            if (children != null)
            {
                foreach (var item in children)
                {
                    if (!appUser.MenuItemIsExcluded(item.Id) && item.Room != null && item.IsVisible)
                    {
                        items.Add(item);
                    }
                }
            }
            return items;
        }

        #endregion

        #region Get data

        /// <summary>
        /// Gets the text for an item.
        /// </summary>
        public string GetMenuText(object obj, AppUser appUser)
        {
            return ((MenuEntry)obj).Room.GetTitleForMenu(appUser);
        }

        /// <summary>
        /// Gets the index for the item.
        /// </summary>
        public int GetMenuLevel1ViewIndex(object obj)
        {
            // Maps an entry to a view index: 0 for home, even if it has children, 1 for a leaf,
            // and 2 for an entry with children.
            MenuEntry menu = (MenuEntry)obj;
            if (menu.IsHome)
            {
                return 0;
            }
            else if (!menu.HasChildren)
            {
                return 1;
            }
            else
            {
                return 2;
            }
        }

        /// <summary>
        /// Gets the target window.
        /// </summary>
        public string GetLevelTarget(object obj)
        {
            string target = ((MenuEntry)obj).Target;
            if (target == null)
            {
                target = "_top";
            }
            return target;
        }

        /// <summary>
        /// Gets the tooltip for an item.
        /// </summary>
        public string GetLevelTooltip(object obj, AppUser appUser)
        {
            // Uses the room's tooltip and falls back to its database title when there is none.
            // When the mandator shows debug items the room codekey is appended, e.g. tooltip
            // "Help" and codekey "help" give "Help (help)".
            var menu = (MenuEntry)obj;
            var tooltipTemplate = "{0}";
            var tooltip = menu.Room.GetTooltip(appUser);
            if (tooltip == null)
            {
                tooltip = menu.Room.GetTitleFromDatabase(appUser);
            }
            if (this.Mandator.ShowDebugItems)
                tooltipTemplate = "{0} ({1})";
            return string.Format(tooltipTemplate, tooltip, menu.Room.Codekey);
        }

        /// <summary>
        /// Gets the css name for an item.
        /// </summary>
        public string GetLevelCssClass(object obj)
        {
            return ((MenuEntry)obj).CssClass;
        }

        /// <summary>
        /// Gets the navi css name for an item.
        /// </summary>
        public string GetMenuCssClass(object obj)
        {
            var menu = (MenuEntry)obj;
            // Turns a null MenuCssClass into an empty string so callers can render it directly.
            if (menu.Room.MenuCssClass != null)
            {
                return menu.Room.MenuCssClass;
            }
            else
            {
                return string.Empty;
            }
        }

        public MenuEntry GetMenuEntryByRoomCodeKey(string roomCodeKey)
        {
            // Loads only when nothing has been loaded yet, so unlike the other lookups it does not
            // check for changed config files. The loop returns the first entry whose room codekey
            // matches regardless of case, or null.
            if (_menuEntries == null) this.FillMenuManager();
            foreach (MenuEntry menuEntry in _menuEntries.Values)
            {
                if ((menuEntry.Room != null) && (menuEntry.Room.Codekey.Equals(roomCodeKey, StringComparison.InvariantCultureIgnoreCase))) {
                    return menuEntry;
                }
            }
            return null;
        }

        #endregion
	}
}
