/*
 * Event record mapped to JSON under short keys; EventDto builds on it by adding a description.
 */
using System;
using System.Text.Json.Serialization;

namespace Elbenor.Dto
{
    public class BaseEventDto
    {
        [JsonPropertyName("id")]
        public int EventId { get; set; }

        [JsonPropertyName("n")]
        public string? Name { get; set; }

        [JsonPropertyName("c")]
        public string? Category { get; set; }

        [JsonPropertyName("cc")]
        public string? CategoryColor { get; set; }

        /// <summary>
        /// Nullable, so an event need not point to any location.
        /// </summary>
        [JsonPropertyName("lId")]
        public int? LocationId { get; set; }

        /// <summary>
        /// If the JSON lacks "s" or "e", Start or End keeps DateTime's default value.
        /// </summary>
        [JsonPropertyName("s")]
        public DateTime Start { get; set; }

        [JsonPropertyName("e")]
        public DateTime End { get; set; }
    }
}
