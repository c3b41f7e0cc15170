/*
 * A content view that stacks a running activity indicator above a centred label. The label's text
 * is bound to this view's own BusyTitle, so setting BusyTitle, directly or by binding, changes
 * what is shown.
 */
using Xamarin.Forms;

namespace xframe.Controls
{
	/// <summary>
	/// Covers a page while it waits: an activity indicator and the busy title.
	/// </summary>
	public class BusyLayer : ContentView
	{
		/// <summary>
		/// BusyTitle defaults to an empty string, so the label is blank until a title is set.
		/// </summary>
		public static readonly BindableProperty BusyTitleProperty = BindableProperty.Create (nameof (BusyTitle), typeof (string), typeof (BusyLayer), string.Empty);

		public BusyLayer ()
		{
			var title = new Label { HorizontalTextAlignment = TextAlignment.Center };
			title.SetBinding (Label.TextProperty, new Binding (nameof (BusyTitle), source: this));
			Content = new StackLayout {
				VerticalOptions = LayoutOptions.Center,
				Children = { new ActivityIndicator { IsRunning = true }, title }
			};
		}

		public string BusyTitle {
			get { return (string)GetValue (BusyTitleProperty); }
			set { SetValue (BusyTitleProperty, value); }
		}
	}
}
