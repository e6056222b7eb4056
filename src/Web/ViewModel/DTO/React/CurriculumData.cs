/*
 * Setup for a curriculum view: tab descriptors with title, tooltip and content type, texts and a
 * link for the empty state, a topic-area flag and the initial view mode.
 */
using Veldabex.Core.Enums;
using Veldabex.Web.ViewModel.DTO.React.Enums;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class CurriculumTabData
    {
        public string title { get; set; }
        public string tooltip { get; set; }
        public CurriculumContentType contentType { get; set; }
    }
    
    public class CurriculumData
    {
        public CurriculumTabData[] tabItems { get; set; }
        public string emptyTitle { get; set; }
        public string emptyDescription { get; set; }
        public string link { get; set; }
        public bool userHasTopicAreas { get; set; }
        public CurriculumAssignedCoursesViewMode initialView { get; set; }
    }
}
