/*
 * Holds app-wide settings: the server base address, which comes from an environment variable when
 * one is set, and a shared AutoMapper instance.
 */
using AutoMapper;
using Elbenor.Dto;
using Elbenor.Models;
using Location = Elbenor.Models.Location;
using MenuItem = Elbenor.Models.MenuItem;

namespace Elbenor;

public static class Globals
{
    public static string ServerUrl => Environment.GetEnvironmentVariable("ELBENOR_SERVER_URL") ?? "https://www.pilgrimage-service.example";
    public static IMapper AutoMapper { get; set; }

    public static void ConfigureAutoMapper()
    {
        var autoMapper = new MapperConfiguration(x =>
        {
            x.CreateMap<MenuItemDto, MenuItem>();
            x.CreateMap<ContentItemDto, ContentItem>();
            x.CreateMap<LocationDto, Location>();
            x.CreateMap<BaseEventDto, BaseEvent>();
            x.CreateMap<EventDto, Event>();
        });
        // AutoMapper stays null until this method runs, and MauiProgram calls it after the
        // container is built.
        AutoMapper = autoMapper.CreateMapper();
    }
}
