// Stand-in for the Android head's device services, registered in DependencyService as the head
// registers them, and for its start of GalraVel.App.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Toasts;
using SQLite.Net;
using xframe;
using XLabs.Platform.Services.Geolocation;
using XLabs.Platform.Services.Media;
using Xamarin.Forms;

namespace PhoneHost
{
	public partial class Phone
	{
		public Phone (string dataDir) : this (dataDir, () => new GalraVel.App ()) { }

		partial void RegisterServices ()
		{
			var gps = new Geolocator ();
			DependencyService.RegisterSingleton<IPlatformService> (new PlatformService (this));
			DependencyService.RegisterSingleton<ISQLite> (new Database (Path.Combine (DataDir, "app.db3")));
			DependencyService.RegisterSingleton<IToastNotificator> (new Toasts (this));
			DependencyService.RegisterSingleton<IMediaPicker> (new Camera (this));
			DependencyService.RegisterSingleton<IGeolocator> (gps);
			_commands ["position"] = a => {
				var ll = a.Split (' ', StringSplitOptions.RemoveEmptyEntries);
				if (ll.Length != 2 || !double.TryParse (ll [0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) || !double.TryParse (ll [1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
					throw new PhoneException ("position <Breite> <Länge>, z. B. position 52.52 13.40");
				gps.Report (new Position { Latitude = lat, Longitude = lon });
			};
		}

		class PlatformService : IPlatformService
		{
			readonly Phone _phone;
			public PlatformService (Phone phone) { _phone = phone; }

			public string AppVersion => typeof (GalraVel.App).Assembly.GetName ().Version.ToString ();
			public string DeviceId => Environment.MachineName;
			public string DeviceName => Environment.MachineName;
			public string DeviceModel => RuntimeInformation.OSDescription;
			public string OSVersion => Environment.OSVersion.VersionString;
			public bool IsInternetReachable () => true;
			public bool FileExists (string filename) => File.Exists (GetFullFileName (filename));
			public byte[] ReadAllBytes (string filename) => File.ReadAllBytes (GetFullFileName (filename));
			public void WriteAllBytes (string filename, byte[] bytes) => File.WriteAllBytes (GetFullFileName (filename), bytes);
			public string GetFullFileName (string filename) => Path.Combine (_phone.DataDir, filename);

			public Task OpenPDF (string filename)
			{
				var file = GetFullFileName (filename);
				_phone.Log ($"PDF geöffnet: {file} ({(File.Exists (file) ? new FileInfo (file).Length + " Bytes" : "fehlt")})");
				return Task.CompletedTask;
			}
		}

		class Database : ISQLite
		{
			readonly string _file;
			public Database (string file) { _file = file; }
			public SQLiteConnection GetConnection () => new SQLiteConnection (_file);
		}

		class Toasts : IToastNotificator
		{
			readonly Phone _phone;
			public Toasts (Phone phone) { _phone = phone; }

			public Task<bool> Notify (ToastNotificationType type, string title, string description, TimeSpan duration)
			{
				_phone.Log ($"Toast ({type}): {title}: {description}");
				return Task.FromResult (true);
			}
		}

		class Camera : IMediaPicker
		{
			readonly Phone _phone;
			public Camera (Phone phone) { _phone = phone; }
			public bool IsCameraAvailable => true;

			public async Task<MediaFile> TakePhotoAsync (CameraMediaStorageOptions options)
			{
				var file = await _phone.OpenCamera ();
				return new MediaFile (file, () => File.OpenRead (file));
			}
		}

		/// <summary>The GPS: knows only the positions the user types.</summary>
		class Geolocator : IGeolocator
		{
			readonly List<TaskCompletionSource<Position>> _waiting = new List<TaskCompletionSource<Position>> ();
			Position _last;
			bool _listening;

			public event EventHandler<PositionErrorEventArgs> PositionError;
			public event EventHandler<PositionEventArgs> PositionChanged;
			public double DesiredAccuracy { get; set; }
			public void StartListening (int minTime, double minDistance) => _listening = true;
			public void StopListening () => _listening = false;

			public Task<Position> GetPositionAsync (int timeout, CancellationToken cancelToken, bool includeHeading = false)
			{
				if (_last != null)
					return Task.FromResult (_last);
				var wait = new TaskCompletionSource<Position> ();
				lock (_waiting)
					_waiting.Add (wait);
				cancelToken.Register (() => wait.TrySetCanceled ());
				Task.Delay (timeout).ContinueWith (_ => wait.TrySetCanceled ());
				return wait.Task;
			}

			public void Report (Position position)
			{
				_last = position;
				lock (_waiting) {
					_waiting.ForEach (w => w.TrySetResult (position));
					_waiting.Clear ();
				}
				if (_listening)
					PositionChanged?.Invoke (this, new PositionEventArgs (position));
			}
		}
	}
}
