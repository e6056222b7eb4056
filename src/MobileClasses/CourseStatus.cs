/*
 * Reports a course's status, status text and percentage to the mobile client as strings, set by
 * the main constructor or left null by the parameterless one.
 */
namespace Veldabex.MobileClasses
{
    public class CourseStatus
    {
        public string Status { get; set; }
        public string StatusText { get; set; }
        public string Percentage { get; set; }

        public CourseStatus(string status, string statusText, string percentage)
        {
            Status = status;
            StatusText = statusText;
            Percentage = percentage;
        }

        public CourseStatus() { }
    }
}
