/*
 * Plain pair of an image URL and its title.
 */
namespace Elbenor.Models;

public class Photo
{
    public string URL { set; get; }
    public string Title { set; get; }
}
