using Xamarin.Forms;

namespace xframe.View
{
	/// <summary>
	/// Base of the app's pages: takes the background colour of the app's theme.
	/// </summary>
	public class ContentPageBase : ContentPage
	{
		public ContentPageBase ()
		{
			var app = Application.Current as XApp;
			if (app?.Theme != null) {
				BackgroundColor = app.Theme.PageBackgroundColor;
			}
		}
	}
}
