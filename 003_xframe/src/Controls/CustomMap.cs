/*
 * Extends the map with bindable center, zoom level and parked-car properties. Its MoveToRegion
 * helper records the requested center and zoom in those properties, then turns the zoom into a
 * square span for the base map.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace xframe.Controls
{
    public class CustomMap : Map
    {
        public static readonly BindableProperty MapCenterProperty =
            BindableProperty.Create(propertyName: "MapCenter",
                                   returnType: typeof(Point),
                                   declaringType: typeof(CustomMap),
                                   defaultValue: new Point());

        public Point MapCenter
        {
            get { return (Point)GetValue(MapCenterProperty); }
            set { SetValue(MapCenterProperty, value); }
        }

        public static readonly BindableProperty ZoomlevelProperty =
            BindableProperty.Create(propertyName: "Zoomlevel",
                                   returnType: typeof(double),
                                   declaringType: typeof(CustomMap),
                                   defaultValue: 15.0);

        public double Zoomlevel
        {
            get { return (double)GetValue(ZoomlevelProperty); }
            set { SetValue(ZoomlevelProperty, value); }
        }

        public static readonly BindableProperty IsCarParkedProperty =
		BindableProperty.Create (propertyName: "IsCarParked",
			returnType: typeof(bool),
			declaringType: typeof(CustomMap),
			defaultValue: false);

		public bool IsCarParked {
			get { return (bool)GetValue (IsCarParkedProperty); }
			set { SetValue (IsCarParkedProperty, value); }
		}

        /// <summary>
        /// Each zoom step halves the span in degrees, and the same span is used for latitude and
        /// longitude. At the default 15, 360 / 2^15 = 360 / 32768 ≈ 0.011 degrees; zoom 0 gives the
        /// full 360.
        /// </summary>
        public void MoveToRegion (double lat, double lon, double zoom)
        {
            // The Point stores latitude in X and longitude in Y.
            MapCenter = new Point (lat, lon);
            Zoomlevel = zoom;

            var span = 360 / Math.Pow (2, zoom);

            // Calls the base Map overload that takes a MapSpan, not this method.
            MoveToRegion (new MapSpan (new Position (lat, lon), span, span));
        }
    }
}
