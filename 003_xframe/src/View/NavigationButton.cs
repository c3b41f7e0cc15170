/*
 * Button subclass with an empty constructor and no added behavior.
 */
using Xamarin.Forms;

namespace xframe.View
{
	public class NavigationButton : Button
	{
        public NavigationButton()
        {
        }
	}
}
