/*
 * BoxView whose settings come from its paired XAML, loaded in InitializeComponent.
 */
using Microsoft.Maui.Controls;

namespace Elbenor.Controls;

public partial class HorizontalLine : BoxView
{
    public HorizontalLine()
    {
        InitializeComponent();
    }
}
