// Stand-in for Xamarin.Forms.Maps: Map, MapSpan and Position; with no map renderer, MoveToRegion sets VisibleRegion.
using System;

namespace Xamarin.Forms.Maps
{
	public struct Position
	{
		public Position(double latitude, double longitude)
		{
			// Values are stored as given, whereas the Xamarin.Forms Position clamps latitude to
			// -90…90 and longitude to -180…180.
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }
		public double Longitude { get; }
	}

	public sealed class MapSpan
	{
		public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
		{
			Center = center;
			LatitudeDegrees = Math.Min(latitudeDegrees, 90.0);
			LongitudeDegrees = Math.Min(longitudeDegrees, 180.0);
		}

		public Position Center { get; }
		public double LatitudeDegrees { get; }
		public double LongitudeDegrees { get; }
	}

	public class Map : View
	{
		MapSpan _visibleRegion;

		public MapSpan VisibleRegion
		{
			get { return _visibleRegion; }
			private set { _visibleRegion = value; OnPropertyChanged(); }
		}

		public void MoveToRegion(MapSpan mapSpan)
		{
			VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
		}
	}
}
