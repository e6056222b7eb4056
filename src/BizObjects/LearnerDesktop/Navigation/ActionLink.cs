/*
 * Describes one clickable action on the learner desktop: its title, description, target URL,
 * browser target, action kind and CSS display class. A caller sets the text and ActionType, then
 * either assigns ActionURL directly or calls SetTargetRoom. SetTargetRoom asks the navigation
 * provider for the URL and, for a sub-room target, whether the link opens in a lightbox. Target
 * and DisplayClass fall back to derived values when left blank, and ParseLinkType turns numeric or
 * named text into a LinkType.
 */
using System;
using System.Collections.Generic;
using Veldabex.BizObjects.LearnerDesktop.Navigation;
using System.Data.Common;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.LearnerDesktop.Navigation
{
    public class ActionLink
    {
        /// <summary>
        /// Fixed integer codes that ParseLinkType accepts as text. The codes are not contiguous
        /// (there is no 14, and there are groups at 60, 70, 80 and 90), and Unknown is -1.
        /// </summary>
        public enum LinkType
        {
            Bookmark = 9,
            Appointment = 10,
            EducationHistory = 11,
            Announcement = 12,
            News = 13,
            Feedbacks = 15,
            LearningRecommendation = 16,
            PlatformUpdate = 17,
            UserProfile = 18,
            LearningPath = 19,
            EduOfferLibrary = 20,

            OrderTheme = 70,
            OrderTraining = 71,

            CreditPointsHistory = 60,
            ScoreBookingInfo = 61,

            RoomBooking = 80,

            AdminLink = 90,
            
            Unknown = -1
        };

        /// <summary>
        /// Members are numbered implicitly from 0, so an unset ActionType reads as Info.
        /// </summary>
        public enum Action
        {
            Info,
            Result,
            LearningPath,
            LearningStatus,
            Tutors,
            Goto,
            Create,
            Edit,
            Delete,
            Order,
            Bookmark,
            Certificate,
            UserProfile,
            Responsible
        };

        public ActionLink()
        {
        }

        /// <summary>
        /// Accepts either a number or an exact member name. "13" gives News, and "14" gives an
        /// unnamed value 14 because the cast is not checked. "News" passes IsDefined and is parsed,
        /// while "news" or "Foo" throws ArgumentOutOfRangeException.
        /// </summary>
        public static ActionLink.LinkType ParseLinkType(string linkType)
        {
            // Any Int32.Parse failure, such as non-numeric text or overflow, is swallowed and
            // falls through to the name check.
            try
            {
                return (ActionLink.LinkType)Int32.Parse(linkType);
            }
            catch 
            {
            }

            if (!Enum.IsDefined(typeof(ActionLink.LinkType), linkType))
            {
                throw new ArgumentOutOfRangeException(String.Format("{0} is not a valid LinkType", linkType));
            }

            return (ActionLink.LinkType)Enum.Parse(typeof(ActionLink.LinkType), linkType);
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public string ActionURL
        {
            get { return _actionURL; }
            set { _actionURL = value; }
        }

        /// <summary>
        /// With roomName, this targets that room's sub-room and returns early, leaving
        /// ForceLightBox unchanged. Without it, only the sub-room name goes to the provider, and
        /// that sub-room's IsLightbox flag is copied into ForceLightBox.
        /// </summary>
        public void SetTargetRoom(ILearnerDesktopNavigationProvider page, string subRoomName, System.Collections.Generic.Dictionary<string, object> urlParams, string roomName = null)
        {
            if (roomName != null)
            {
                this._actionURL = page.ForwardLinkContentOnly(roomName, subRoomName, urlParams, true);
                return;
            }

            this._actionURL = page.ForwardLinkContentOnly(subRoomName, urlParams, true);

            SubRoom subRoom = page.FindSubRoom(subRoomName);
            this._forceLightBox = subRoom.IsLightbox;
        }
        public string Target
        {
            get
            {
                // Null or empty falls back to "_self", but a whitespace-only value is returned as
                // is.
                if (String.IsNullOrEmpty(_target))
                {
                    return "_self";
                }
                else
                {
                    return _target;
                }
            }
            set { _target = value; }
        }
        public ActionLink.Action ActionType
        {
            get { return _actionType; }
            set { _actionType = value; }
        }

        /// <summary>
        /// Read-only. Only SetTargetRoom changes it, so it stays false otherwise.
        /// </summary>
        public bool ForceLightBox
        {
            get { return _forceLightBox; }
        }

        public string DisplayClass
        {
            get 
            {
                // The explicit class wins unless it is null or whitespace-only. For example, "  "
                // with ActionType Edit reads as LD_Sprite_Button_Edit, and the stored value is
                // left untouched.
                string _displayClass = this._displayClass;
                if (_displayClass == null || this._displayClass.Trim().Equals(string.Empty))
                {
                    _displayClass = GetDisplayClass(this._actionType);
                }
                return _displayClass; 
            
            }
            set { _displayClass = value; }
        }

        /// <summary>
        /// Create and Goto share LD_Icon_Go, and Tutors and UserProfile share
        /// LD_Sprite_Button_Tutor. Every named Action has a case, so default only catches undefined
        /// integers cast to Action.
        /// </summary>
        public static string GetDisplayClass(ActionLink.Action action)
        {
            string d = string.Empty;
            switch (action)
            {
                case ActionLink.Action.LearningStatus:
                    d = "LD_Sprite_Button_LearningStatus";
                    break;
                case ActionLink.Action.Tutors:
                    d = "LD_Sprite_Button_Tutor";
                    break;
                case ActionLink.Action.Result:
                    d = "LD_Sprite_Button_TestResults";
                    break;
                case ActionLink.Action.LearningPath:
                    d = "LD_Sprite_Button_LearningRecommendation";
                    break;
                case ActionLink.Action.Bookmark:
                    d = "LD_Sprite_Button_Bookmarks";
                    break;
                case ActionLink.Action.Order:
                    d = "LD_Sprite_Button_Booking";
                    break;
                case ActionLink.Action.Info:
                    d = "LD_Sprite_Button_Information";
                    break;
                case ActionLink.Action.Edit:
                    d = "LD_Sprite_Button_Edit";
                    break;
                case ActionLink.Action.Create:
                    d = "LD_Icon_Go";
                    break;
                case ActionLink.Action.Delete:
                    d = "LD_Icon_Delete";
                    break;
                case ActionLink.Action.Goto:
                    d = "LD_Icon_Go";
                    break;
                case ActionLink.Action.Certificate:
                    d = "LD_Sprite_Button_Certificate";
                    break;
                case ActionLink.Action.UserProfile:
                    d = "LD_Sprite_Button_Tutor";
                    break;
                case ActionLink.Action.Responsible:
                    d = "LD_Sprite_Button_Responsible";
                    break;
                default:
                    d = "LD_Icon_Go";
                    break;
            }

            return d;
        }

        private string _title;
        private string _description;
        private string _actionURL;
        private string _target;
        private ActionLink.Action _actionType;
        private bool _forceLightBox = false;
        private string _displayClass;
    }
}
