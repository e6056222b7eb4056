/*
 * Defines a title/content pair and two list wrappers around it, one of which adds a text for when
 * the list is empty.
 */
using System.Collections.Generic;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class StandardInfo
    {
        public string title { get; set; }
        public string content { get; set; }
    }

    public class StandardInfos
    {
        public List<StandardInfo> standardInfos { get; set; }
    }

    public class ExtendedStandardInfos
    {
        public List<StandardInfo> standardInfos { get; set; }
        public string emptyText { get; set; }
    }
}
