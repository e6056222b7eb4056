/*
 * Gives the mobile client a user's first and last name, title, gender and language, together with
 * news, appointment and media counts, all as strings.
 */
namespace Veldabex.MobileClasses
{
    public class InfoData
    {
        public string FirstName { get; set;  }
        public string LastName { get; set;  }
        public string Title { get; set;  }
        public string Gender { get; set;  }
        public string Language { get; set;  }
        public string NewsCount { get; set;  }
        public string AppointmentCount { get; set; }
        public string MediaCount { get; set;  }

        public InfoData(string firstName, string lastName, string title, string gender, string language, string newsCount, string appointmentCount, string mediaCount)
        {
            FirstName = firstName;
            LastName = lastName;
            Title = title;
            Gender = gender;
            Language = language;
            NewsCount = newsCount;
            AppointmentCount = appointmentCount;
            MediaCount = mediaCount;

        }

        /// <summary>
        /// Leaves every field null, so an instance can be built first and filled through the
        /// setters.
        /// </summary>
        public InfoData() { }
    }
}
