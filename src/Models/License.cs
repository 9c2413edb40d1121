/*
 * Plain record of a name, an author and a licence file value.
 */
namespace Elbenor.Models;

public class License
{
    public string Name { get; set; }

    public string Author { get; set; }

    public string LicenseFile { get; set; }
}
