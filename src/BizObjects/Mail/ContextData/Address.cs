/*
 * Holds a postal address as four read-only strings: street name, street number, zip code and town.
 */
namespace Veldabex.BizObjects.Mail.ContextData
{
    public class Address : IAddress
    {
        private string _streetName;
        private string _streetNumber;
        private string _zipCode;
        private string _town;

        /// <summary>
        /// The parameterless form sets every part to an empty string, so its getters return ""
        /// rather than null.
        /// </summary>
        public Address()
        {
            _streetName = string.Empty;
            _streetNumber = string.Empty;
            _zipCode = string.Empty;
            _town = string.Empty;
        }

        /// <summary>
        /// Arguments are stored as given, so a null part stays null.
        /// </summary>
        public Address(string streetName, string streetNumber, string zipCode, string town)
        {
            _streetName = streetName;
            _streetNumber = streetNumber;
            _zipCode = zipCode;
            _town = town;
        }

        public string StreetName => _streetName;

        public string StreetNumber => _streetNumber;

        public string ZipCode => _zipCode;

        public string Town => _town;
    }

}
