/*
 * Shapes a course for a mobile client, with most fields stored as strings. The main constructor
 * turns each given date into Unix time text through UnixTime.ToUnixTime and leaves missing dates
 * null. It writes the accessibility flag as bool text and copies the zip size only when one is
 * given, leaving 0 otherwise. The parameterless constructor leaves everything unset, including
 * EducationTime.
 */
using System;
using WELRODOR.Utils;

namespace Veldabex.MobileClasses
{
    public class CourseData
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string EduOffer { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string IsAccessible { get; set; }
        public string Url { get; set; }
        public string ImageUrl { get; set; }
        public long ContentZipSize { get; set; }
        /// <summary>
        /// Keeps the raw education time next to its preformatted text.
        /// </summary>
        public class EducationTimeClass
        {
            public int? RawData { get; set; }
            public string Formatted { get; set; }
        }
        public EducationTimeClass EducationTime { get; set; }

        public CourseData(string id, string title, string description, string eduOffer, DateTime? created,
            DateTime? modified, DateTime? startDate, DateTime? endDate, bool isAccessible, string url, string imageUrl,
            long? contentZipSize, int? educationTime, string formatedEducationTime)
        {
            Id = id;
            Title = title;
            Description = description;
            EduOffer = eduOffer;
            if (created != null)
                Created = UnixTime.ToUnixTime(created.Value).ToString();
            if (modified != null)
                Modified = UnixTime.ToUnixTime(modified.Value).ToString();
            if (startDate != null)
                StartDate = UnixTime.ToUnixTime(startDate.Value).ToString();
            if (endDate != null)
                EndDate = UnixTime.ToUnixTime(endDate.Value).ToString();
            // bool.ToString yields the capitalised text "True" or "False".
            IsAccessible = isAccessible.ToString();
            Url = url;
            ImageUrl = imageUrl;
            if (contentZipSize != null)
                ContentZipSize = contentZipSize.Value;
            // EducationTime is always created here, so it is non-null after this constructor even
            // when no time is given; in that case its two fields stay null.
            EducationTime = new EducationTimeClass();
            if (educationTime != null)
            {
                EducationTime.RawData = educationTime;
                EducationTime.Formatted = formatedEducationTime;
            }
        }

        public CourseData() { }
    }
}
