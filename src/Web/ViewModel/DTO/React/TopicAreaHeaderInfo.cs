/*
 * Holds a topic area header: back, contact, more-information and close texts, an image, title and
 * description, and one contact's image, name, description, email and phone number.
 */
namespace Veldabex.Web.ViewModel.DTO.React
{
    public class TopicAreaContactInfo
    {
        public string ImageSource { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Email { get; set; }
        public string TelephoneNumber { get; set; }
    }
    public class TopicAreaHeaderInfo
    {
        public string TextBackButton { get; set; }
        public string ImageSource { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string TextContact { get; set; }
        public string TextMoreInformation { get; set; }
        public string TextClose { get; set; }

        /// <summary>
        /// Null until assigned, since nothing here creates it.
        /// </summary>
        public TopicAreaContactInfo TopicAreaContactInfo { get; set; }
    }
}
