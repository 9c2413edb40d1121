/*
 * Event category with an id, name, description and colour, mapped to the JSON keys "id", "n", "d"
 * and "c".
 */
using System.Text.Json.Serialization;

namespace Elbenor.Dto
{
    public class EventCategoryDto
    {
        [JsonPropertyName("id")]
        public int CategoryId { get; set; }

        [JsonPropertyName("n")]
        public string? Name { get; set; }

        [JsonPropertyName("d")]
        public string? Description { get; set; }

        [JsonPropertyName("c")]
        public string? Color { get; set; }
    }
}
