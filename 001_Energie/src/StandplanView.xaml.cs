/*
 * Page code-behind that starts loading its StandplanViewModel's model each time the page appears,
 * without awaiting that load.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using xframe;
using xframe.Navigation;
using xframe.View;
using xframe.ViewModel;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using Energie;

namespace Energie
{
	[RegisterViewModel(typeof(StandplanViewModel))]
	public partial class StandplanView : ContentPageBase
	{
		public StandplanView ()
		{
			InitializeComponent ();

		}
		/// <summary>
		/// Returns null when BindingContext is not a StandplanViewModel, so the call in OnAppearing
		/// needs that binding context set before the page appears.
		/// </summary>
		protected StandplanViewModel ViewModel {
			get { return BindingContext as StandplanViewModel; }
		}
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.LoadModel().DoNotAwait();

        }
    }
}
