/*
 * View modes for assigned courses, each with a Description that holds a resource key string.
 */
using System.ComponentModel;

namespace Veldabex.Core.Enums
{
    /// <summary>
    /// Modes for switching between views.
    /// </summary>
    public enum CurriculumAssignedCoursesViewMode
    {
        /// <summary>
        /// None is -1 with an empty Description, leaving 0 and 1 for the two real views.
        /// </summary>
        [Description("")]
        None = -1,

        [Description("viw_edu_course_assignedcoursesview_field_EduOfferView")]
        EduOfferView = 0,

        [Description("viw_edu_course_assignedcoursesview_field_TopicAreaView")]
        TopicAreaView = 1
    }
}
