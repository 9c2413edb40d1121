/*
 * Content kinds, read as integers from ContentItem's ContentType column.
 */
namespace Elbenor.Enums
{
    public enum ContentType : int
    {
        Standard = 0,
        Gallery = 1,
        Map = 2,
        Events = 3,
        ModuleSafety = 4
    }
}
