/*
 * A contact person's display data: image source, name, description, email and telephone number,
 * all strings.
 */
namespace Veldabex.Web.ViewModel.DTO.React
{
    public class ContactInfo
    {
        public string ImageSource { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Email { get; set; }
        public string TelephoneNumber { get; set; }
    }
}
