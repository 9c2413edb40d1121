/*
 * Observable list of licence entries shown under one heading.
 */
using System.Collections.ObjectModel;

namespace Elbenor.Models;

public class LicenseGroup : ObservableCollection<License>
{
    public string Heading { get; set; }
}
