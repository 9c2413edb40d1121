/*
 * Carries a content item's ID, title, short description, location ID and events flag, read and
 * written under short JSON keys by System.Text.Json.
 */
using System.Text.Json.Serialization;

namespace Elbenor.Dto;

public class BaseContentItemDto
{
    [JsonPropertyName("cId")]
    public int ContentId { get; set; }

    [JsonPropertyName("t")]
    public string Title { get; set; }

    [JsonPropertyName("sd")]
    public string ShortDescription { get; set; }

    [JsonPropertyName("lId")]
    public int LocationId { get; set; }

    [JsonPropertyName("e")]
    public bool HasEvents { get; set; }
}
