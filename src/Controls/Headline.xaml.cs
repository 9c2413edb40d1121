/*
 * Label whose settings come from its paired XAML, loaded in InitializeComponent.
 */
using Microsoft.Maui.Controls;

namespace Elbenor.Controls;

public partial class Headline : Label
{
    public Headline()
    {
        InitializeComponent();
    }
}
