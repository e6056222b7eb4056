/*
 * One row in a user's item rating list; Text renders selected properties as strings.
 */
using Veldabex.Core.Enums;
using Veldabex.Web.ViewModel.Interfaces;
using Newtonsoft.Json;
using System;

namespace Veldabex.Web.ViewModel.DTO
{
    public class UserItemRatingListEntry : IPlainText, ITypeTitle
    {
        /// <summary>
        /// LastStatusFormatted starts empty, not null.
        /// </summary>
        private string _formattedDate = string.Empty;

        public int UserId { get; set; }
        public Guid ItemId { get; set; }
        public DateTime LastStatus { get; set; }
        public bool IsDeleted { get; set; }
        public string LastStatusFormatted { get { return _formattedDate; } set { _formattedDate = value; } }
        public bool HasRating { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Json.NET writes Type as its enum name, not its number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ItemType Type { get; set; }

        /// <summary>
        /// Only LastStatus and HasRating are handled, matched case-sensitively; any other name
        /// returns an empty string. LastStatus uses the current culture's default format.
        /// </summary>
        public string Text(string propertyName)
        {

            switch (propertyName)
            {
                case "LastStatus":
                    return LastStatus.ToString();
                case "HasRating":
                    return HasRating.ToString();
                default:
                    return string.Empty;
            }
        }
    }
}
