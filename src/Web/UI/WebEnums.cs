/*
 * Declares enumerations for the web layer: the actions offered on an item, the kinds of view
 * model, and the values passed to the React front end for circle, content type, icon and status
 * level.
 */
namespace Veldabex.Web.UI
{
    public enum ActionType
    {
        Book = 0,
        StartOpen = 1,
        Status = 2,
        OpenToBook = 3,
        ExternalOrderLink = 4,
        AllowReservation = 5,
        HasReservation = 6,
        Cancel = 7
    }
}

namespace Veldabex.Web.ViewModel
{
    public enum ViewModelType
    {
        Curriculum = 0,
        EducationCatalog = 1,
        EducationalHistory = 2
    }
}

namespace Veldabex.Web.ViewModel.DTO.React.Enums
{
    public enum CircleType
    {
        NONE = 0,
        FREE = 1,
        WAITLIST = 2,
        FULL = 3
    }

    public enum CurriculumContentType
    {
        AssignedCourses = 0,
        BookedCourses = 1,
        Certification = 2,
        EducationTime = 3,
        FavoriteItems = 4
    }

    public enum SpriteIconName
    {
        AcademicHat = 0,
        CalendarReload = 1,
        Certificate = 2,
        Checklist = 3,
        Reset = 4,
        Favorite = 5,
        Test = 6,
        Module = 7,
        Video = 8,
        Document = 9,
        RequalificationDate = 10,
        TimeRestriction = 11,
        Blocked = 12,
        Participation = 13,
        Duration = 14,
        Costs = 15,
        Information = 16
    }

    public enum StatusLevel
    {
        /// <summary>
        /// StatusLevel repeats ProgressState's 0 to 3 for its first four levels, with Error at 3
        /// where ProgressState has Failed. It then adds the colours Green, Yellow and Red as 4 to
        /// 6.
        /// </summary>
        Untouched = 0,
        InProgress = 1,
        Passed = 2,
        Error = 3,
        Green = 4,
        Yellow = 5,
        Red = 6
    }
}
