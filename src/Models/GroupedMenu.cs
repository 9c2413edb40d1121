/*
 * Observable list of menu items shown under one heading.
 */
using System.Collections.ObjectModel;

namespace Elbenor.Models;

public class GroupedMenu : ObservableCollection<MenuItem>
{
    public string Heading { get; set; }
}
