/*
 * Bundles the menu, content, location, event and slider image lists; any list may be null, and so
 * may single image entries.
 */
using System.Collections.Generic;

namespace Elbenor.Dto
{
    public class ContentDto
    {
        public List<MenuItemDto>? MenuItems { get; set; }
        public List<ContentItemDto>? ContentItems { get; set; }
        public List<LocationDto>? Locations { get; set; }
        public List<EventDto>? Events { get; set; }
        public List<string?>? SliderImages { get; set; }
    }
}
