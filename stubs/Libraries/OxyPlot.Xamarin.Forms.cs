// Stand-in for OxyPlot.Xamarin.Forms: a PlotView that holds its PlotModel (no platform renderer draws it here).
using Xamarin.Forms;

namespace OxyPlot.Xamarin.Forms
{
	public class PlotView : View
	{
		public static readonly BindableProperty ModelProperty =
			BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView));

		public PlotModel Model
		{
			get { return (PlotModel)GetValue(ModelProperty); }
			set { SetValue(ModelProperty, value); }
		}
	}
}
