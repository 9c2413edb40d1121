/*
 * Gives the page a parameterless constructor that only initializes its components.
 */
using Elbenor.Models;

namespace Elbenor.Views;

public partial class StandardContentPage {
	public StandardContentPage() {
		InitializeComponent();
	}
}
