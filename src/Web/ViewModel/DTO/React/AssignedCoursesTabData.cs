/*
 * Texts for an assigned-courses tab: a list title and two default filter values, all strings.
 */
namespace Veldabex.Web.ViewModel.DTO.React
{
    public class AssignedCoursesTabData
    {
        public string topicAreaListTitle { get; set; }
        public string defaultMandatorCoursesFilter { get; set; }
        public string defaultMandatorCurriculumStatusFilter { get; set; }
    }
}
