/*
 * View model for a learner desktop page: a title plus a description whose expand and collapse
 * settings live in nested classes.
 */
namespace Veldabex.Web.UI.ViewModel.Pages.LeanerDesktop
{
    public class Page
    {
        public Page()
        {
            // Description is created here and has a private setter, so outside code always finds
            // an instance whose Text it can set.
            this.Description = new TogglingText();
        }

        public string Title { get; set; }

        public TogglingText Description { get; private set; }

        public class TogglingText
        {
            public TogglingText()
            {
                // The defaults are 2 lines of 20 each. MoreText and LessText stay null until
                // assigned.
                this.Toggling = new TogglingAttributes
                {
                    DefaultLines = 2,
                    LineHeight = 20
                };
            }

            public string Text { get; set; }
            public TogglingAttributes Toggling { get; private set; }
        }

        public class TogglingAttributes
        {
            public int LineHeight { get; set; }

            public int DefaultLines { get; set; }

            public string MoreText { get; set; }

            public string LessText { get; set; }
        }

        public enum PageType
        {
            InfoPage,
            TilePage
        }
    }
}
