/*
 * Common base for tile entries: it stores id, icon, title, description, link and a fixed item
 * type, and builds an image tooltip from text that subclasses add.
 */
using System.Collections.Generic;
using Veldabex.Core.Enums;
using WELRODOR.Utils;

namespace Veldabex.Web.ViewModel.ListEntries
{
    public abstract class BaseTileEntry<T>
    {
        private readonly ItemType _itemType;
        /// <summary>
        /// Subclasses fill this in their constructors, so the tooltip keeps the values they had
        /// then; changing Title later does not change ImageToolTip.
        /// </summary>
        protected List<string> _imageToolTipInformation = new List<string>();
        public BaseTileEntry(T id, ItemType itemType, string iconUrl,
                             string title, string description, string linkUrl)
        {
            Id = id;
            IconUrl = iconUrl;
            Title = title;
            LinkUrl = linkUrl;
            Description = description;
            _itemType = itemType;
        }

        public T Id { get; set; }
        public string IconUrl { get; set; }
        public string Title { get; set; }

        public string Description { get; set; }
        public string LinkUrl { get; set; }

        public ItemType Type { get { return _itemType; } }
        public string TypeCss { get { return Type.ToString(); } }
        public string ImageToolTip
        {
            get
            {
                string result = "";
                foreach (string item in _imageToolTipInformation)
                {
                    // A separator goes in only after text is already built, so two entries A and B
                    // give A, CRLF, B, with no leading break.
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += "\r\n";
                    }
                    result += HtmlStringTools.HtmlDecode(HtmlStringTools.RemoveAllTagElements(item));
                }
                return result;
            }
        }
    }
}
