/*
 * Groups SCORM data for the mobile client: a list holds an array of per-course records, and each
 * record has an id, a session id, name/value variable pairs and a date as Unix time text.
 */
using System;
using WELRODOR.Utils;

namespace Veldabex.MobileClasses
{
    public class ScoDataList
    {
        public CourseScormData[] ScormDatas { get; set; }

        public ScoDataList(CourseScormData[] scormDatas)
        {
            ScormDatas = scormDatas; 
        }

        public ScoDataList() { }
    }
    public class CourseScormData
    {
        public string Id { get; set; }
        public string SessionId { get; set; }
        public CourseScormVariable[] ScormVariables { get; set; }
        public string Date { get; set; }

        public CourseScormData(string id, CourseScormVariable[] scormVariables, DateTime? date)
        {
            Id = id;
            ScormVariables = scormVariables;
            // A null date leaves Date null; this constructor never sets SessionId.
            if (date != null)
                Date = UnixTime.ToUnixTime(date.Value).ToString();
        }

        public CourseScormData() { }
    }

    public class CourseScormVariable
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public CourseScormVariable(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public CourseScormVariable() { }
    }
}
