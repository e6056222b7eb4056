/*
 * One breadcrumb entry; the JsonProperty attributes make Json.NET write lowercase title, linkType
 * and href keys.
 */
using Newtonsoft.Json;

namespace Veldabex.Web.ViewModel.DTO
{
    public class BreadcrumbElement
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("linkType")]
        public string LinkType { get; set; }
        [JsonProperty("href")]
        public string Href { get; set; }
    }
}
