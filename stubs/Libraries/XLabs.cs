// Stand-in for XLabs.Platform (geolocation and media picker): types only, the phone host implements them.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace XLabs.Platform.Services.Geolocation
{
	public class Position
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public class PositionEventArgs : EventArgs
	{
		public PositionEventArgs(Position position)
		{
			Position = position;
		}

		public Position Position { get; }
	}

	public enum GeolocationError { PositionUnavailable, Unauthorized }

	public class PositionErrorEventArgs : EventArgs
	{
		public PositionErrorEventArgs(GeolocationError error)
		{
			Error = error;
		}

		public GeolocationError Error { get; }
	}

	public interface IGeolocator
	{
		event EventHandler<PositionErrorEventArgs> PositionError;
		event EventHandler<PositionEventArgs> PositionChanged;
		double DesiredAccuracy { get; set; }
		void StartListening(int minTime, double minDistance);
		void StopListening();
		Task<Position> GetPositionAsync(int timeout, CancellationToken cancelToken, bool includeHeading = false);
	}
}

namespace XLabs.Platform.Services.Media
{
	public enum CameraDevice { Rear, Front }

	public class CameraMediaStorageOptions
	{
		public CameraDevice DefaultCamera { get; set; }
		public int? MaxPixelDimension { get; set; }
		public int? PercentQuality { get; set; }
		public string Directory { get; set; }
		public string Name { get; set; }
	}

	public sealed class MediaFile : IDisposable
	{
		readonly Func<Stream> _streamGetter;

		public MediaFile(string path, Func<Stream> streamGetter)
		{
			Path = path;
			_streamGetter = streamGetter;
		}

		public string Path { get; }

		/// <summary>A new stream on every read.</summary>
		public Stream Source => _streamGetter();

		public void Dispose() { }
	}

	public interface IMediaPicker
	{
		bool IsCameraAvailable { get; }
		Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options);
	}
}
