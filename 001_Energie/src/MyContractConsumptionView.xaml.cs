/*
 * Builds the consumption screen for the selected contract of a bound MyContractViewModel entirely
 * in code. SetupGrid walks the contract's meter readings in list order, measuring each against the
 * starting reading and date and against the previous reading. From that it builds a table, a
 * cumulative line chart and a bar chart of positive per-interval usage, then places them in the
 * scroll view. The whole view is rebuilt when the binding context gets a view model, when that
 * model reports a new selected contract, and on each size change after the page has first
 * appeared. Any exception during the build replaces the whole page content with a fixed message.
 */
using System;
using System.Collections.Generic;
using Energie.Extensions;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using xframe.Navigation;
using xframe.View;

namespace Energie {
    public partial class MyContractConsumptionView : ContentPageBase {
        /// <summary>
        /// Set in OnAppearing; until then size changes do not rebuild, leaving the first build to
        /// OnBindingContextChanged.
        /// </summary>
        bool _DidAppear;

        public MyContractConsumptionView () {
            InitializeComponent ();

#pragma warning disable CS0618 // Typ oder Element ist veraltet
            Device.OnPlatform (
                iOS: () => NavigationPage.SetHasNavigationBar (this, true),
                Android: () => NavigationPage.SetHasNavigationBar (this, true),
                WinPhone: () => NavigationPage.SetHasNavigationBar (this, false));
#pragma warning restore CS0618 // Typ oder Element ist veraltet

            // Each size change after the page has appeared discards and recreates all rows and
            // charts.
            base.SizeChanged += (sender, e) => {
                if (_DidAppear)
                    this.SetupGrid ();
            };
        }

        protected override void OnAppearing () {
            base.OnAppearing ();

            // Only Android resets the refresh indicator when the page is shown.
            if (Device.OS == TargetPlatform.Android) {
                ViewModel.IsRefreshing = false;
            }

            _DidAppear = true;
        }

        protected override void OnBindingContextChanged () {
            base.OnBindingContextChanged ();
            var vm = this.BindingContext as MyContractViewModel;
            if (vm != null) {
                // Each new view model gets this handler so a change of contract rebuilds the view;
                // the grid is also built at once for the current selection.
                vm.SelectedContractChanged += OnSelectedContractChanged;
                SetupGrid ();
            }
        }

        void OnSelectedContractChanged (object sender, EventArgs e) {
            this.SetupGrid ();
        }

        public MyContractViewModel ViewModel {
            get { return BindingContext as MyContractViewModel; }
        }

        /// <summary>
        /// Reads SelectedContract, AnfangsTag and AnfangsStand from the view model; dates are
        /// millisecond values converted with FromJavaTicksToLocalTime. With no readings list it
        /// returns and leaves the current content in place.
        /// </summary>
        void SetupGrid () {
            try {
                var selectedContract = this.ViewModel.SelectedContract;
                if (selectedContract.Ablesungen == null)
                    return;

                var stack = new StackLayout ();
                List<DataPoint> dataPoints = new List<DataPoint> ();

                // Starts with two rows, header and divider; each reading later appends three more.
                var grid = new Grid {
					Margin = new Thickness(10, 10, 10, 10),
					VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                    }
                };

                grid.Children.Add (new Label { Text = "Ablesedatum", FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)), Margin = new Thickness (0, 0, 10, 0) }, 0, 0);
                grid.Children.Add (new Label { Text = "Zählerstand", FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)), HorizontalOptions = LayoutOptions.Center }, 1, 0);
                grid.Children.Add (new Label { Text = "Verbrauch", FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)), HorizontalOptions = LayoutOptions.EndAndExpand, HorizontalTextAlignment = TextAlignment.End }, 2, 0);

                // Thin silver line below the header, spanning all three columns.
                var divider = new BoxView { Color = Color.Silver, HeightRequest = 0.5 };
                grid.Children.Add (divider, 0, 1);
                Grid.SetColumnSpan (divider, 3);

                var numRows = selectedContract.Ablesungen.Count;
                // Rows 0 and 1 hold the header and divider, so readings start at row 2.
                var gridRow = 2;
                // Running previous date and reading, seeded with the contract start so the first
                // reading is compared with the start value.
                var lastDate = ViewModel.AnfangsTag;
                var lastKwh = ViewModel.AnfangsStand;
                var barDiagramItems = new List<BarDiagramItem>();
                // Each interval is measured against the reading before it in the list, so the
                // results depend on list order.
                for (int i = 0; i < numRows; i++) {
                    grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

                    var row = selectedContract.Ablesungen[ i ];

                    // ablesedatum and ablesewert are read through .Value; a missing one throws and
                    // ends in the catch message.
                    var ablesedatum = row.ablesedatum.Value.FromJavaTicksToLocalTime ();
                    // verbrauch is cumulative since the start value, verbrauchVormonat the change
                    // since the previous reading; start 1000, previous 1200 and current 1350 give
                    // 350 and 150.
                    var verbrauch = row.ablesewert - ViewModel.AnfangsStand;
                    var verbrauchVormonat = row.ablesewert - lastKwh;

                    // Only a positive increase gets a bar, so zero or falling readings add no
                    // column.
                    if( verbrauchVormonat > 0) {
                        barDiagramItems.Add( new BarDiagramItem() {
                            Value = verbrauchVormonat.Value,
                            Label = ablesedatum.ToString( "dd.MM.yyyy" )
                        });
                    }

                    // Line chart point: x is the reading date as an OxyPlot axis double, y the
                    // cumulative consumption.
                    dataPoints.Add (new DataPoint (DateTimeAxis.ToDouble (ablesedatum), verbrauch.Value));

                    // Millisecond difference divided by 86,400,000 ms per day using integer
                    // division, so partial days are dropped: 2,635,200,000 ms gives 30 days.
                    var days = ( row.ablesedatum - lastDate ) / 86400000L;

                    // Stays 0 when both readings fall on the same day, which avoids a division by
                    // zero; 150 kWh over 30 days gives 5.00.
                    double? usagePerDay = 0;
                    if (days != 0)
                        usagePerDay = ( row.ablesewert - lastKwh ) / days;

                    grid.Children.Add (new Label { Text = ablesedatum.ToString ("dd.MM.yyyy"), FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)), Margin = new Thickness (0, 0, 10, 0) }, 0, gridRow);
                    // The value is rounded to two decimals with F2, parsed back to decimal and
                    // formatted with group separators for the current culture; 12345.678 becomes
                    // 12,345.68 under an English culture.
                    grid.Children.Add (new Label { Text = decimal.Parse (row.ablesewert.Value.ToString ("F2")).ToString("n"), FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)), HorizontalOptions = LayoutOptions.Center }, 1, gridRow);
                    grid.Children.Add (new Label { Text = $"{decimal.Parse( verbrauch.Value.ToString( "F2" ) ).ToString( "n" )} kWh", FontSize = Device.GetNamedSize( NamedSize.Small, typeof( Label ) ), HorizontalOptions = LayoutOptions.EndAndExpand, HorizontalTextAlignment = TextAlignment.End }, 2, gridRow);
                    gridRow++;

                    // The per-day line is added only for a positive day count, in the third column
                    // of its own row; otherwise the third row definition stays empty.
                    if (days > 0) {
                        grid.Children.Add (new Label { Text = $"ca. {usagePerDay.Value.ToString( "F2" )} kWh pro Tag ({days} Tage)", FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)), HorizontalOptions = LayoutOptions.EndAndExpand, HorizontalTextAlignment = TextAlignment.End }, 2, gridRow);
                        gridRow++;
                    }

                    // Divider closing this reading's rows, spanning all columns.
                    divider = new BoxView { Color = Color.Silver, HeightRequest = 0.5 };
                    grid.Children.Add (divider, 0, gridRow);
                    Grid.SetColumnSpan (divider, 3);
                    gridRow++;

                    // Advance the running values for the next interval.
                    lastKwh = row.ablesewert.Value;
                    lastDate = row.ablesedatum.Value;
                }

                var plotModel = new PlotModel {
                    PlotType = PlotType.XY,
                };
                // The date axis runs from the contract start to the last reading; with no readings
                // both ends are the start date.
                var minDate = ViewModel.AnfangsTag.FromJavaTicksToLocalTime();
                var maxDate = lastDate.FromJavaTicksToLocalTime();

                plotModel.Axes.Add( new DateTimeAxis { Position = AxisPosition.Bottom, Minimum = DateTimeAxis.ToDouble( minDate ), Maximum = DateTimeAxis.ToDouble( maxDate ) } );
                // AbsoluteMinimum 0 keeps the value axis from going below zero.
                plotModel.Axes.Add( new LinearAxis { Position = AxisPosition.Left, AbsoluteMinimum = 0, Title = "Verbrauch in kWh" } );
                var lineSeries = new OxyPlot.Series.LineSeries { ItemsSource = dataPoints };
                plotModel.Series.Add (lineSeries);

                var plotView = new OxyPlot.Xamarin.Forms.PlotView() { WidthRequest = 300, HeightRequest = 300, BackgroundColor=Color.Transparent };
                plotView.Model = plotModel;

                var plotBarModel = new PlotModel();

                // Bars are labelled inside with their value, which is rounded to whole kWh below.
                var barSeries = new ColumnSeries {
                    StrokeColor = OxyColors.Black,
                    StrokeThickness = 1, 
                    LabelPlacement = LabelPlacement.Inside,
                    LabelFormatString = "{0}"
                };

                var barAxis = new CategoryAxis { Position = AxisPosition.Bottom};

                // Column items and category labels are added in pairs so each bar lines up with
                // its date.
                foreach (var item in barDiagramItems) {
                    barSeries.Items.Add( new ColumnItem { Value = Math.Round( item.Value, 0 ) } );
                    barAxis.Labels.Add (item.Label);
                }
                

                // No bottom padding and 1% top padding, with the axis floored at zero.
                var linearAxisBar = new LinearAxis { Position = AxisPosition.Left, MinimumPadding=0, MaximumPadding=0.01, AbsoluteMinimum = 0, Title = "Verbrauch in kWh" };
                
                plotBarModel.Series.Add (barSeries);
                plotBarModel.Axes.Add (barAxis);
                plotBarModel.Axes.Add (linearAxisBar);

                var plotColumnView = new OxyPlot.Xamarin.Forms.PlotView() { WidthRequest = 300, HeightRequest = 300, BackgroundColor=Color.Transparent };
                plotColumnView.Model = plotBarModel;

                // Windows Phone variant: each plot shares a one-cell grid with a transparent
                // BoxView laid over it, so touches land on the box rather than the plot.
                Action addPlotsWithOverlay = () =>
                {
                    var gridPlotView = new Grid();

                    gridPlotView.Children.Add(plotView, 0, 0);
                    gridPlotView.Children.Add(new BoxView { BackgroundColor = Color.Transparent }, 0, 0);

                    var gridColumnView = new Grid();
                    gridColumnView.Children.Add(plotColumnView, 0, 0);
                    gridColumnView.Children.Add(new BoxView { BackgroundColor = Color.Transparent }, 0, 0);


                    stack.Children.Add(gridPlotView);
                    stack.Children.Add(gridColumnView);
                };

                // iOS and Android variant: the plots are made input-transparent and added
                // directly.
                Action addPlots = () => {
                    plotView.InputTransparent = true;
                    plotColumnView.InputTransparent = true;

                    stack.Children.Add(plotView);
                    stack.Children.Add(plotColumnView);
                };


                // OnPlatform returns the action for the running platform, which is invoked at
                // once, so the charts come before the table in the stack.
                Device.OnPlatform<Action>( Android: addPlots, iOS:addPlots, WinPhone: addPlotsWithOverlay ).Invoke();
                stack.Children.Add (grid);
                // Only the scroll view's content is replaced, so the rest of the page layout stays
                // in place on success.
                this.scrollView.Content = stack;
            } catch (Exception) {
                // On any failure the whole page content, scroll view included, becomes this
                // centred message.
                var label = new Label {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = "Leider kann momentan keine Verbrauchsübersicht angezeigt werden"
                };
                this.Content = label;
            }
        }

        /// <summary>
        /// One bar: the increase since the previous reading, with the reading date as its label.
        /// </summary>
        class BarDiagramItem {
            public string Label { get; set; }
            public double Value { get; set; }
        }
    }
}
