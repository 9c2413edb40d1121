/*
 * One content entry, tied to a menu item by MenuItemId and, optionally, to a location.
 */
using Elbenor.Enums;
using System.Text.Json.Serialization;

namespace Elbenor.Dto
{
    public class ContentItemDto
    {
        public int ContentId { get; set; }
        public string? Title { get; set; }
        public string? ShortDescription { get; set; }
        public string? Content { get; set; }
        public ContentType ContentType { get; set; }
        public int MenuItemId { get; set; }
        public LocationDto? Location { get; set; }
        /// <summary>
        /// Only this property has a custom JSON name, the short key "e"; the others keep their own
        /// names.
        /// </summary>
        [JsonPropertyName("e")]
        public bool HasEvents { get; set; }
    }
}
