/*
 * Describes a link with URL, text and target kind. Target turns the kind into an HTML target value
 * through LinkTargetTypeConverter, and the frame name is used only for the FrameName kind.
 */
using Veldabex.Core.Enums;

namespace Veldabex.Web.UI.ViewModel.DTO.React
{
    public class Link
    {
        private string _url;
        private string _text;
        private LinkTargetType _targetType;
        private string _frameName;

        /// <summary>
        /// The target kind and frame name are fixed at construction, since neither has a setter.
        /// The frame name is ignored unless targetType is FrameName.
        /// </summary>
        public Link(LinkTargetType targetType, string frameName = "")
        {
            _targetType = targetType;
            _frameName = frameName;
        }

        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public LinkTargetType TargetType
        {
            get
            {
                return this._targetType;
            }
        }

        /// <summary>
        /// Computed on each read from the stored kind and frame name.
        /// </summary>
        public string Target
        {
            get
            {
                return LinkTargetTypeConverter.GetLinkTargetString(this._targetType, this._frameName);
            }
        }
    }
    public static class LinkTargetTypeConverter
    {
        static string NONE = "";
        static string BLANK = "_blank";
        static string SELF = "_self";
        static string PARENT = "_parent";
        static string TOP = "_top";

        /// <summary>
        /// None and any value outside the listed cases give an empty string. FrameName returns
        /// frameName exactly as passed, which may itself be empty.
        /// </summary>
        public static string GetLinkTargetString(LinkTargetType targetType, string frameName = "")
        {
            switch (targetType)
            {
                case LinkTargetType.None:
                    return NONE;
                case LinkTargetType.Blank:
                    return BLANK;
                case LinkTargetType.Self:
                    return SELF;
                case LinkTargetType.Parent:
                    return PARENT;
                case LinkTargetType.Top:
                    return TOP;
                case LinkTargetType.FrameName:
                    return frameName;
                default:
                    return NONE;
            }
        }
    }
}
