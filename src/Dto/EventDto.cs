/*
 * Event that adds a description, under the JSON key "d", to BaseEventDto.
 */
using System.Text.Json.Serialization;

namespace Elbenor.Dto
{
    public class EventDto : BaseEventDto
    {
        [JsonPropertyName("d")]
        public string? Description { get; set; }
    }
}
