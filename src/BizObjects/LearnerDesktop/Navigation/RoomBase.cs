/*
 * Loads navigation view items from XML configuration and builds their URLs. ViewItemBase reads the
 * code key, content control, icon class and the name element's texts, and resolves any text
 * starting with ':' as a resource key through AppUser.ResourceString. RoomBase then reads room
 * attributes such as CSS classes, target and visibility flags, plus optional link, params and
 * container elements. Its URL methods start from _url and from the URL parameters that subclasses
 * such as SubRoom set. They add caller parameters, then the parsed room parameters and finally
 * content parameters, and a configured special link replaces the whole result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Veldabex.Web.UI;
using log4net;
using Veldabex.BizObjects.LearnerDesktop;


namespace Veldabex.BizObjects.LearnerDesktop.Navigation
{
    /// <summary>
    /// Base for rooms and subrooms. The constructor runs ViewItemBase first, so _codekey and
    /// _control are already set when the room-specific attributes are read.
    /// </summary>
    [ComVisible(true)]
    public class RoomBase: ViewItemBase
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(RoomBase));

        #region Private fields
        protected string _menuCssClass;
        protected string _roomCssClass;
        protected string _page;
        /// <summary>
        /// Holds the url of a link child element; when set, both URL methods return it unchanged
        /// and ignore every parameter.
        /// </summary>
        protected string _specialUrl;
        protected string _target;
        protected bool   _isSearchResult;
        #endregion

        #region public properties

        public string MenuCssClass{ get {return _menuCssClass;} }
        public string RoomCssClass{ get {return _roomCssClass;} }
        public string Page{ get {return _page;} }
        /// <summary>
        /// True when any room parameters were parsed or a subclass has set non-empty URL
        /// parameters; caller-supplied parameters do not count.
        /// </summary>
        public bool HasUrlParams
        {
            get { return _roomParams.Count > 0 || !String.IsNullOrEmpty(_urlParams); }
        }
        public Dictionary<string, string> RoomParams { get {return _roomParams; }}
        public string Target{ get {return _target;} }

        public bool IsSearchResult{  get{ return _isSearchResult;} }

        public bool IsMenuVisibleInBreadcrumb { get { return _isMenuVisibleInBreadcrumb; } }

        public bool IsViewStateEnabled { get { return _isViewStateEnabled; } }

        public bool IsBreadcrumbVisible { get { return _isBreadcrumbVisible; } }

        public bool RemoveBackAction { get { return _removeBackAction; } }

        public bool IsRoomVisibleInBreadcrumb { get { return _isRoomVisibleInBreadcrumb; } }
        public bool IsRoomVisibleInAdminConfigMenu { get { return _isRoomVisibleInAdminConfigMenu; } }
        public int? PostEntryCount { get { return _postEntryCount; } }
        #endregion

        #region Private properties

        /// <summary>
        /// Stays empty unless a subclass assigns it, and with an empty _url GetUrlWithParameters
        /// returns null.
        /// </summary>
        protected string _url = string.Empty;
        /// <summary>
        /// Never set in this class; SubRoom fills it from its params attribute or with the room and
        /// subroom code keys.
        /// </summary>
        protected string _urlParams = string.Empty;
        protected string _urlContentParams = string.Empty;
        /// <summary>
        /// Filled by ParseRoomParams from the params element's list attribute, and appended to
        /// built URLs after the other parameters.
        /// </summary>
        protected Dictionary<string, string> _roomParams = new Dictionary<string, string>();
        /// <summary>
        /// The visibility and view-state flags default to true and are switched off only by
        /// explicit attributes.
        /// </summary>
        protected bool _isMenuVisibleInBreadcrumb = true;
        protected bool _isViewStateEnabled = true;
        protected bool _isBreadcrumbVisible = true;
        protected bool _isRoomVisibleInBreadcrumb = true;
        protected bool _isRoomVisibleInAdminConfigMenu = true;
        protected bool _removeBackAction;
        protected int? _postEntryCount;

        #endregion

        #region Standard methods

        /// <summary>
        /// Each optional attribute is applied only when present, so absent ones keep the field
        /// defaults. Boolean attributes go through Convert.ToBoolean, which accepts 'true' or
        /// 'false' in any case and throws FormatException otherwise; postEntryCount likewise throws
        /// for non-integer text.
        /// </summary>
        internal RoomBase(XElement roomElement): base(roomElement)
        {

            // menuCssClass is optional here, but ViewItemBase has already required a cssClass
            // attribute whenever an icon element exists.
            if (roomElement.Element("icon") != null && roomElement.Element("icon").Attribute("menuCssClass") != null)
            {
                _menuCssClass = roomElement.Element("icon").Attribute("menuCssClass").Value;
            }

            if (roomElement.Attribute("cssClass") != null)
            {
                _roomCssClass = roomElement.Attribute("cssClass").Value;
            }

            if (roomElement.Attribute("target") != null)
            {
                _target = roomElement.Attribute("target").Value;
            }

            if (roomElement.Attribute("isSearchResult") != null)
            {
                _isSearchResult = Convert.ToBoolean(roomElement.Attribute("isSearchResult").Value);
            }
            
            if (roomElement.Attribute("isViewStateEnabled") != null)
            {
                _isViewStateEnabled = Convert.ToBoolean(roomElement.Attribute("isViewStateEnabled").Value);
            }

            if (roomElement.Attribute("isMenuVisibleInBreadcrumb") != null)
            {
                _isMenuVisibleInBreadcrumb = Convert.ToBoolean(roomElement.Attribute("isMenuVisibleInBreadcrumb").Value);
            }

            if (roomElement.Attribute("isRoomVisibleInBreadcrumb") != null)
            {
                _isRoomVisibleInBreadcrumb = Convert.ToBoolean(roomElement.Attribute("isRoomVisibleInBreadcrumb").Value);
            }

            if (roomElement.Attribute("isRoomVisibleInAdminConfigMenu") != null)
            {
                _isRoomVisibleInAdminConfigMenu = Convert.ToBoolean(roomElement.Attribute("isRoomVisibleInAdminConfigMenu").Value);
            }

            if (roomElement.Attribute("postEntryCount") != null)
            {
                _postEntryCount = Convert.ToInt32(roomElement.Attribute("postEntryCount").Value);
            }

            // A link element must carry a url attribute, otherwise reading its Value throws.
            if(roomElement.Element("link") != null)
            {
                _specialUrl = roomElement.Element("link").Attribute("url").Value;
            }

            // The params element needs a list attribute, whose text is parsed as pairs like
            // 'a=1;b=3' into _roomParams.
            if( roomElement.Element("params") != null)
            {
                ParseRoomParams( roomElement.Element("params").Attribute("list").Value);
            }

            // A container element requires a page attribute and a content child. The content
            // control was already read by ViewItemBase, while the optional params attribute
            // becomes the trimmed content parameters that GetContentUrl appends.
            if (roomElement.Element("container") != null)
            {
                _page = roomElement.Element("container").Attribute("page").Value;

                var content = roomElement.Element("container").Element("content");
                if (content.Attribute("params") != null)
                {
                    _urlContentParams = content.Attribute("params").Value.Trim();
                }
            }

            if (roomElement.Attribute("isBreadcrumbVisible") != null)
            {
                _isBreadcrumbVisible = Convert.ToBoolean(roomElement.Attribute("isBreadcrumbVisible").Value);
            }

            if (roomElement.Attribute("removeBackAction") != null)
            {
                _removeBackAction = Convert.ToBoolean(roomElement.Attribute("removeBackAction").Value);
            }

        }
        
        /// <summary>
        /// Returns the relative content URL which points to the control that is to be loaded.
        /// </summary>
        /// <param name="urlParams"></param>
        /// <returns></returns>
        public string GetContentUrl(string urlParams)
        {
            if (_specialUrl != null)
            {
                return _specialUrl;
            }
            // Builds the room URL with subclass, caller and room-dictionary parameters, then
            // appends content parameters last. Example: _url '~/Room.aspx', _urlParams
            // 'room=A&sub=B', urlParams 'id=5', room params {x: 1} and content params 'mode=2'
            // give '~/Room.aspx?room=A&sub=B&id=5&x=1&mode=2'.
            var url = GetUrlWithParameters(_url, urlParams);
            string theContentParams = _urlContentParams;
            // calculate content parameters
            if (theContentParams != null && !theContentParams.Equals(string.Empty))
            {
                // The separator is '&' when the URL already has a query string, else '?'.
                url +=  (url.Contains("?") ?"&":"?") +theContentParams;
            }

            return url;
        }

        /// <summary>
        /// Returns the special link if configured and null for an empty base URL. Otherwise returns
        /// the URL followed by the subclass parameters, the trimmed caller parameters and the room
        /// parameters, in that order.
        /// </summary>
        protected string GetUrlWithParameters(string url, string urlParams)
        {
            if (_specialUrl != null)
            {
                return _specialUrl;
            }

            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            // A null argument is treated like an empty one, and a whitespace-only argument becomes
            // empty after Trim and adds nothing.
            if(urlParams != null)
            {
                urlParams = urlParams.Trim();
            }
            else
            {
                urlParams = string.Empty; 
            }

            var trailingUrlParams = string.Empty;

            if (!urlParams.Equals(string.Empty))
            {
                if (_urlParams.Equals(string.Empty))
                {
                    trailingUrlParams = (url.Contains("?") ? "&" : "?") + urlParams;
                }
                else
                {
                    // Subclass parameters come before caller parameters, joined by '&'; '?' is
                    // used only when the base URL has no query yet.
                    trailingUrlParams = (url.Contains("?") ? "&" : "?") + _urlParams + "&" + urlParams;
                }
            }
            else if(!_urlParams.Equals(string.Empty))
            {
                trailingUrlParams = (url.Contains("?") ? "&" : "?") + _urlParams;
            }

                if (HasUrlParams && _roomParams.Count > 0)
                {
                    foreach (var key in _roomParams.Keys)
                    {
                        // The separator test looks at the URL built so far. The first pair gets
                        // '?' only when nothing has been appended yet and the base has no query;
                        // later pairs get '&'.
                        trailingUrlParams += ((url + trailingUrlParams).Contains("?") ? "&" : "?") + $"{key}={_roomParams[key]}";
                    }
                }

            return url + trailingUrlParams;
        }

        /// <summary>
        /// Parses a key-value string which is delimitted by semicolon characters as a dictionary, like: a=1;b=3;c=23
        /// </summary>
        /// <param name="roomParams"></param>
        protected void ParseRoomParams(string roomParams)
        {
            // Entries are split on ';' and then on '='. For 'a=1;b=3' the dictionary gets a→1 and
            // b→3, and a repeated key keeps its last value.
            var keyValueElements = roomParams.Split(';');
            foreach (var keyValueElement in keyValueElements)
            {
                var keyValue = keyValueElement.Split('=');
                // Only entries with exactly one '=' are stored. An empty entry from a trailing
                // ';', or a value containing '=', is skipped with a warning that quotes the whole
                // list.
                if (keyValue.Length == 2)
                {
                    _roomParams[keyValue[0]] = keyValue[1];
                }
                else
                {
                    log.WarnFormat("roomParams should be a semicolon separated key-value list (like a=1;b=3;c=23) but was: '{0}' (room: {1})", roomParams, this._codekey);
                }
            }
        }
        #endregion
    }
    
    /// <summary>
    /// Common base for configured view items: it reads identity, control, icon and display texts
    /// from an XML element and resolves those texts for a user.
    /// </summary>
    [Serializable, ComVisible(true)]
    public class ViewItemBase
    {
        protected string       _codekey;
        protected string       _controller;
        protected string       _component;
        protected string       _control;
        protected string       _title;
        protected string       _alternativeTitle;
        protected string       _shortTitle;
        protected string       _roomButtonText;
        protected string       _description;
        protected string       _tooltip;

        public string Codekey   { get { return _codekey; } }
        public string Controller{ get { return _controller; } }
        public string Component{ get { return _component; } }
        public string Control{ get { return _control; } }
        public string IconCssClass { get { return _iconCssClass; } }

        public bool HasTitle
        {
            get
            {
                return _title != null;
            }
        }
        protected string _iconCssClass = string.Empty;

        public string GetTitle(AppUser appUser)
        {
            return GetTitle(appUser, _title, _codekey);
        }

        /// <summary>
        /// A null title yields a 'title for room … not found' text naming the code key. A title
        /// starting with ':' is looked up as a resource key with the colon removed, so ':Menu.Home'
        /// passes 'Menu.Home' to ResourceString. Any other title is returned as literal text.
        /// </summary>
        private string GetTitle(AppUser appUser, string initTitle, string codekey)
        {
            if (initTitle == null)
            {
                return string.Format("title for room {0} not found", codekey);
            }
            else if (initTitle.StartsWith(":"))
            {
                return appUser.ResourceString(initTitle.Substring(1));
            }
            else
            {
                return initTitle;
            }
        }

        /// <summary>
        /// Falls back to the alternative title only when neither a title nor a resourceId was
        /// configured.
        /// </summary>
        public string GetTitleForConfigMenus(AppUser appUser)
        {
            string initTitle = _title == null ? this._alternativeTitle : this._title;
            return GetTitle(appUser, initTitle, this._codekey);
        }

        /// <summary>
        /// Returns the resource key only for ':'-prefixed titles; a literal or missing title yields
        /// the placeholder text instead of a key. The two sibling properties below follow the same
        /// rule.
        /// </summary>
        public string TitleLangSetKey
        {
            get
            {
                if (_title != null && _title.StartsWith(":"))
                {
                    return _title.Substring(1);
                }
                else
                {
                    return string.Format("title for room {0} not found", _codekey);
                }
            }
        }

        public string ShortTitleLangSetKey
        {
            get
            {
                if (_shortTitle != null && _shortTitle.StartsWith(":"))
                {
                    return _shortTitle.Substring(1);
                }
                else
                {
                    return string.Format("title for room {0} not found", _codekey);
                }
            }
        }

        public string RoomButtonTextLangSetKey
        {
            get
            {
                if (_roomButtonText != null && _roomButtonText.StartsWith(":"))
                {
                    return _roomButtonText.Substring(1);
                }
                else
                {
                    return string.Format("title for room {0} not found", _codekey);
                }
            }
        }

        public bool HasDescription
        {
            get
            {
                return _description != null;
            }
        }
        
        /// <summary>
        /// Unlike GetTitle, a missing description returns null rather than placeholder text;
        /// GetTooltip below follows the same pattern.
        /// </summary>
        public string GetDescription(AppUser appUser)
        {
            if(_description == null)
            {
                return null;
            }
            else if (_description.StartsWith(":"))
            {
                return appUser.ResourceString(_description.Substring(1));
            }
            else
            {
                return _description;
            }
        }

        public string GetTooltip(AppUser appUser)
        {
            if (_tooltip == null)
            {
                return null;
            }
            else if (_tooltip.StartsWith(":"))
            {
                return appUser.ResourceString(_tooltip.Substring(1));
            }
            else
            {
                return _tooltip;
            }
        }

        /// <summary>
        /// Reading the container's control and the icon's cssClass assumes those child elements and
        /// attributes exist. A container without a content element or control attribute, or an icon
        /// without cssClass, throws.
        /// </summary>
        internal ViewItemBase(XElement viewItemElement)
        {
            if (viewItemElement.Attribute("codekey") != null)
            {
                _codekey = viewItemElement.Attribute("codekey").Value;
            }

            if (viewItemElement.Element("container") != null)
            {
                _control = viewItemElement.Element("container").Element("content").Attribute("control").Value;
            }

            if (viewItemElement.Element("icon") != null)
            {
                _iconCssClass = viewItemElement.Element("icon").Attribute("cssClass").Value;
            }

            if (viewItemElement.Element("name") != null)
            {
                ParseResources(viewItemElement.Element("name"));
            }
        }

        private void ParseResources(XElement name)
        {            
            if (name.Attribute("title") != null)
            {
                _title = name.Attribute("title").Value;
            }

            if (name.Attribute("description") != null)
            {
                _description = name.Attribute("description").Value;
            }

            if (name.Attribute("tooltip") != null)
            {
                _tooltip = name.Attribute("tooltip").Value;
            }

            // resourceId is read after title, so when both are present resourceId replaces the
            // title.
            if (name.Attribute("resourceId") != null)
            {
                _title = name.Attribute("resourceId").Value;
            }

            if (name.Attribute("alternativeTitle") != null)
            {
                _alternativeTitle = name.Attribute("alternativeTitle").Value;
            }
        }
    }
}
