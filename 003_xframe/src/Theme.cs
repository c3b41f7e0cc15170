/*
 * Plain theme settings: owner and title texts, and the page and list-header background colours.
 */
using Xamarin.Forms;

namespace xframe
{
	public class ThemeProperties
	{
		public string AppOwner { get; set; }
		public string AppTitle { get; set; }
		public Color PageBackgroundColor { get; set; }
		public Color ListHeaderBackgroundColor { get; set; }
	}

	public class ThemeLogic
	{
	}
}
