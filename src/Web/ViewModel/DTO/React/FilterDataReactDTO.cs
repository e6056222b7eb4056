/*
 * Defines two shapes of dropdown filter. The basic one has a key/value list and a default entry,
 * and the extended one also names its id and value columns and adds a default message.
 */
using System.Collections.Generic;
using Veldabex.Web.ViewModel.DTO.React;

namespace Veldabex.Web.ViewModel.DTO.React
{
    /// <summary>
    /// Filter container object for the use in react (Dropdown list)
    /// </summary>
    public class DropdownFilterData
    {
        public string filterId { get; set; }
        public List<KeyValuePair<string, string>> data { get; set; }
        /// <summary>
        /// KeyValuePair is a struct, so an unset default item is not null; it is a pair whose Key
        /// and Value are both null.
        /// </summary>
        public KeyValuePair<string, string> defaultItem { get; set; }
        public string labelText { get; set; }
    }

    public class DropdownFilterExtendedData
    {
        public string idColumn { get; set; }
        public string valueColumn { get; set; }
        public string defaultMessage { get; set; }

        public string filterId { get; set; }
        public List<KeyValuePair<string, string>> dataList { get; set; }
        public KeyValuePair<string, string> defaultItem { get; set; }
        public string labelText { get; set; }
    }
}
