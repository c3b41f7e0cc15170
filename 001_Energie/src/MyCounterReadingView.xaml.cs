/*
 * Page listing the meter readings of the selected contract, with its layout built in code.
 * SetupGrid runs whenever a MyCounterViewModel becomes the binding context and again each time
 * that model raises SelectedContractChanged. Each run replaces the whole Content with a scrollable
 * grid of title, column headers, divider and one date, channel and value row per reading. A busy
 * layer bound to IsRefreshing and ActivityTitle sits on top of the grid, and any exception while
 * building shows a plain message label instead.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using xframe.Controls;
using Energie.Extensions;
using Energie.Model;
using xframe.View;

namespace Energie
{	
	public partial class MyCounterReadingView : ContentPageBase
	{
		public MyCounterReadingView ()
		{
			InitializeComponent ();

			Device.OnPlatform (
				iOS: () => {
					NavigationPage.SetHasNavigationBar (this, true);
				},
				Android: () => {
					NavigationPage.SetHasNavigationBar (this, true);
				},
				WinPhone: () => {
					NavigationPage.SetHasNavigationBar (this, false);
				}
			);	
		}

		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();
			// The cast yields null for any other context type, and then nothing is subscribed and
			// no grid is built.
			var vm = BindingContext as MyCounterViewModel;
			if (vm != null) {
				vm.SelectedContractChanged += OnSelectedContractChanged;
				SetupGrid ();
			}			
		}

		private void OnSelectedContractChanged(object sender, EventArgs e)
		{
			SetupGrid ();
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			// Only on Android is the refresh flag cleared here, which also hides the busy layer
			// bound to it.
			if (Device.RuntimePlatform == Device.Android) {
				ViewModel.IsRefreshing = false;
			}
		}

		public MyCounterViewModel ViewModel
		{
			get { return BindingContext as MyCounterViewModel; }
		}


		private void SetupGrid()
		{
			// Any exception below, such as one from a null selected contract, lands in the catch
			// and replaces the page with a message.
			try {

				var vertrag = ViewModel.SelectedContract;
				// Without readings the method returns before touching Content, so the previously
				// shown layout stays.
				if (vertrag.Ablesungen == null) {
					return;
				}

				// The three fixed rows hold the title, the headers and the divider, so readings
				// start at row 3.
				var grid = new Grid {
					Margin = new Thickness(10, 10, 10, 10),
					VerticalOptions = LayoutOptions.FillAndExpand,
					RowDefinitions = {
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto }
					},
					ColumnDefinitions = {
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Star }
					}
				};

				var titleLabel = new Label {
					Text = string.Format("Zählerstände vom Vertrag {0}", vertrag.vertragsnummer),
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					Margin = new Thickness(0,0,10,0)
				};

				grid.Children.Add(titleLabel, 0, 0);
				Grid.SetColumnSpan(titleLabel, 3);

				var dateLabel = new Label {
					Text = "Ablesedatum",
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					Margin = new Thickness(0,0,10,0)
				};

				grid.Children.Add(dateLabel, 0, 1);

				var channelLabel = new Label {
					Text = "Obis-Kanal",
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					HorizontalOptions = LayoutOptions.Center
				};

				grid.Children.Add(channelLabel, 1, 1);

				var valueLabel = new Label {
					Text = "Zählerstand",
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					HorizontalOptions = LayoutOptions.EndAndExpand,
					HorizontalTextAlignment = TextAlignment.End
				};

				grid.Children.Add(valueLabel, 2, 1);

				var divider = new BoxView {
					Color = Color.Silver,
					HeightRequest = .5
				};

				grid.Children.Add(divider, 0, 2);
				Grid.SetColumnSpan(divider, 3);

				var anzahlAblesungen = vertrag.Ablesungen.Count;
				int index = 3;
				for (int i=0; i<anzahlAblesungen; i++)
				{
					grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
					grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
					grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

					var ablesung = vertrag.Ablesungen [i];

					// The stored date goes through FromJavaTicksToLocalTime before being written
					// as day.month.year.
					var date = ablesung.ablesedatum.Value.FromJavaTicksToLocalTime ();
					var dateLbl = new Label {
						Text = date.ToString("dd.MM.yyyy"),
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
						Margin = new Thickness(0,0,10,0)
					};
					grid.Children.Add (dateLbl, 0, index);

					var obisLbl = new Label {
						Text = ablesung.obiskanal,
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
						HorizontalOptions = LayoutOptions.Center
					};
					grid.Children.Add (obisLbl, 1, index);

					// The value is rounded to two decimals with F2, parsed back and formatted with
					// n to add the current culture's group separators; 1234.567 becomes 1234.57
					// and, under an English culture, 1,234.57 kWh.
					var energyLbl = new Label {
						Text = decimal.Parse(ablesung.ablesewert.Value.ToString("F2")).ToString("n")+" kWh",
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
						HorizontalOptions = LayoutOptions.EndAndExpand,
						HorizontalTextAlignment = TextAlignment.End
					};
					grid.Children.Add (energyLbl, 2, index);
					// index advances by one per reading, placing reading i at row 3 + i.
					index++;
				}

				var panel = new AbsoluteLayout ();
				var scrollView = new ScrollView {
					Content = grid
				};

				// Proportional bounds (0,0,1,1) with all flags make the scroll view fill the whole
				// panel.
				AbsoluteLayout.SetLayoutBounds (scrollView, new Rectangle (0, 0, 1, 1));
				AbsoluteLayout.SetLayoutFlags (scrollView, AbsoluteLayoutFlags.All);

				panel.Children.Add (scrollView);

				var busyLayer = new BusyLayer ();
				// Both bindings resolve against the page's binding context, which the layer
				// inherits once it sits inside Content.
				busyLayer.SetBinding (IsVisibleProperty, new Binding ("IsRefreshing"));
				busyLayer.SetBinding (BusyLayer.BusyTitleProperty, new Binding ("ActivityTitle"));

				var busyLayerRect = Device.OnPlatform<Rectangle> (
					new Rectangle (0, 0, 1, 1),
					new Rectangle (0, 0, 1, 1),
					new Rectangle (0, 1, 1, 1)
				);

				// The layer is added after the scroll view so it draws on top of the grid.
				AbsoluteLayout.SetLayoutBounds (busyLayer, busyLayerRect);
				AbsoluteLayout.SetLayoutFlags (busyLayer, AbsoluteLayoutFlags.All);

				panel.Children.Add (busyLayer);

				Content = panel;

			} catch (Exception) {
				var label = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, Text = "Leider kann momentan keine Verbrauchsübersicht angezeigt werden"};
				Content = label;
			}
			
		}

	}
}
