using System;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using log4net;
using Veldabex.DataAccess;
using Veldabex.BizObjects.LearnerDesktop;

namespace Veldabex.BizObjects.LearnerDesktop.Navigation
{
    /// <summary>
    /// A subRoom is a part of a room. 
    /// To view a subroom it is necessary to describe the parent room first, using the current selected view 
    /// (see UserSelectedView or DefaultSelectedView in the UI namespace).
    /// Additionally the subroom has its own url that should point to a content page that is visible within the parent view.
    /// </summary>
    [ComVisible(true)]
    public class SubRoom: RoomBase
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(SubRoom));

        private Room           _parent;
        private string         _pageParamNames;
        private bool           _isLightbox;
        private bool _isSubRoomVisibleInBreadcrumb = true;

        #region properties
        public Room            Parent{ get {return _parent;} }
        public bool            IsLightbox{ get {return _isLightbox;} }

        public bool IsSubRoomVisibleInBreadcrumb { get { return _isSubRoomVisibleInBreadcrumb; } }

        #endregion

        /// <summary>
        /// The base constructors run first, so the container page and control are known before the
        /// URL rules below are applied.
        /// </summary>
        internal SubRoom(Room parent, XElement roomElement): base(roomElement)
        {
            this._parent = parent;
            if(roomElement.Attribute("params") != null)
            {
                this._urlParams = roomElement.Attribute("params").Value.Trim();
            }

            if (roomElement.Attribute("isLightbox") != null)
            {
                this._isLightbox = Convert.ToBoolean(roomElement.Attribute("isLightbox").Value);
            }


            if (roomElement.Attribute("isSubRoomVisibleInBreadcrumb") != null)
            {
                this._isSubRoomVisibleInBreadcrumb = Convert.ToBoolean(roomElement.Attribute("isSubRoomVisibleInBreadcrumb").Value);
            }

            if (roomElement.Attribute("pageParamNames") != null)
            {
                this._pageParamNames = roomElement.Attribute("pageParamNames").Value;
            }
            if(roomElement.Attribute("src") != null )
            {
                this._url = roomElement.Attribute("src").Value;
            }
            // url is read after src, so url wins when both are given.
            if(roomElement.Attribute("url") != null )
            {
                this._url = roomElement.Attribute("url").Value;
            }

            // A container with a control replaces both src/url and the params attribute. The page
            // is then reached with the parent and subroom code keys. For example, parent
            // "Curriculum" and subroom "EduOfferInfo" give "room=Curriculum&" followed by the
            // subroom parameter name set to "EduOfferInfo". The parent must be non-null here.
            if (this._page != null && this._control != null)
            {
                this._url = string.Format("~/{0}", _page);
                this._urlParams = string.Format("room={0}&{2}={1}", Parent.Codekey, Codekey, UrlParams.SubRoom);
            }
        }
        /// <summary>
        /// Returns the url of a subroom. urlParams will be appended.
        /// </summary>
        /// <param name="urlParams"></param>
        /// <returns></returns>
        public string GetUrl(string urlParams)
        {
            return GetUrlWithParameters(_url, urlParams);
        }

        /// <summary>
        /// Checks if the subroom can be accessed for the current, logged in user.
        /// </summary>
        /// <param name="appUser">Current logged in user.</param>
        /// <returns></returns>          
        public bool IsAccessibleForUser(AppUser appUser)
        {
            return true;
        }
    }
}
