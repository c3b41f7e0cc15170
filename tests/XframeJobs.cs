/*
 * Tests the xframe framework through the example's FairApp on a Phone: the settings store, the app
 * record sync, fair, exhibitor and event lists with their stored versions, ratings, the car
 * finder, push registration, downloads, positions and rendered pages. FairPhone restarts the
 * backend only for the first instance, gives each instance a fresh data folder and deletes that
 * folder on Dispose. Requests takes the HTTP lines logged so far, so a test calls it once to drop
 * older lines before the action it checks. App code runs on the phone's main thread through
 * OnMain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FairExample;
using PhoneHost;
using Xamarin.Forms;
using xframe;
using xframe.Controls;
using xframe.Model;
using xframe.Services;
using xframe.ViewModel;
using Xunit;

namespace Tests
{
	/// <summary>The example's FairApp started on a phone with a fresh data folder, against the backend stand-in.</summary>
	sealed class FairPhone : IDisposable
	{
		/// <summary>
		/// This flag is static, so later FairPhones skip the restart and see whatever earlier tests
		/// wrote to the backend.
		/// </summary>
		static bool _backend;
		public readonly Phone Phone;

		public FairPhone ()
		{
			if (!_backend)
				Backend.Restart ();
			_backend = true;
			Phone = new Phone (Directory.CreateTempSubdirectory ("xframe").FullName, () => new FairApp ()) { Quiet = TimeSpan.FromMilliseconds (100) };
			// Drops requests logged before this phone starts, so Requests shows only this app's
			// traffic.
			HttpLog.Take ();
			Phone.Start ();
		}

		public FairApp App => (FairApp) Phone.App;
		public Fair Fair => App.Fairs.Items.First ();
		public string Requests () => string.Join ("\n", HttpLog.Take ());

		/// <summary>As the example: the exhibitor page pushed through the NavigationFrame, then its view model loaded.</summary>
		public FairExhibitors Exhibitors ()
		{
			var ex = new FairExhibitors { SelectedFair = Fair, Title = "Aussteller" };
			Phone.OnMain (async () => {
				await App.Fairs.ViewModelNavigation.PushAsync (ex);
				return await ex.LoadModel ();
			});
			return ex;
		}

		public void Dispose ()
		{
			Phone.Dispose ();
			// The folder is deleted only after Dispose, since the app's database file lies in it.
			Directory.Delete (Phone.DataDir, true);
		}
	}

	public class XframeJobs
	{
		[Fact]
		public void SettingsStoreKeepsValuesAcrossStarts ()
		{
			using var f = new FairPhone ();
			f.Phone.OnMain (() => f.App.SaveKeyValuePair ("LetzteMesse", "1"));
			f.Phone.Run ("restart");
			Assert.True (f.App.TryGetValue ("LetzteMesse", out var last));
			Assert.Equal ("1", last);
			// Saving null removes the key: TryGetValue then fails, and GetValue gives an empty
			// string.
			f.Phone.OnMain (() => f.App.SaveKeyValuePair ("LetzteMesse", null));
			Assert.False (f.App.TryGetValue ("LetzteMesse", out last));
			Assert.Equal ("", f.App.GetValue ("LetzteMesse"));
			// A config key that is missing yields the default passed in.
			Assert.Equal (("Messen", "-"), (f.App.TryGetConfigValue ("app-title"), f.App.TryGetConfigValue ("fehlt", "-")));
			Assert.True (f.App.TableExists<Fair> ());
			// Fair has a table after start, while Slack gets one only on request.
			Assert.False (f.App.TableExists<Slack> ());
			f.App.CreateTableIfNotExist<Slack> ();
			Assert.True (f.App.TableExists<Slack> ());
		}

		[Fact]
		public void AppRecordSyncFillsItemAndIsKept ()
		{
			using var f = new FairPhone ();
			// On first start no version is stored, so the sync posts 0. It stores the returned 3
			// as version_app and posts /3 after the restart.
			Assert.Contains ($"POST https://backend.example/api/xframe/app/1/{f.App.DeviceId}/0 -> OK", f.Requests ());
			var item = f.App.Item;
			Assert.Equal ((3, "Die GalraVel-App in zwei Minuten"), (item.V, item.VideoTitle));
			Assert.Equal ("https://hooks.slack.example/services/T0GALRA/B0VEL/messe", item.Slack.Uri);
			Assert.Equal ("3", f.App.GetValue ("version_app"));
			f.Phone.Run ("restart");
			Assert.Contains ($"/app/1/{f.App.DeviceId}/3 -> OK", f.Requests ());
			Assert.Equal ((3, "#messe"), (f.App.Item.V, f.App.Item.Slack.Channel));
		}

		[Fact]
		public void FairsWithContactsAndNews ()
		{
			using var f = new FairPhone ();
			var fair = Assert.Single (f.App.Fairs.Items);
			Assert.Equal ("Energiemesse Köln 2037", fair.Name);
			Assert.Equal (new[] { "Jana Becker", "Tom Wagner" }, fair.Contacts.Select (c => c.Name));
			Assert.Equal (new[] { 2, 3, 4 }, fair.News.Select (n => n.Id));
			// Each list stores the version the backend sent: 2 for fairs and 4 for news.
			Assert.Equal (("2", "4"), (f.App.GetValue ("version_fairs"), f.App.GetValue ("version_news")));
			var heard = new List<string> ();
			f.Phone.OnMain (() => {
				MessagingCenter.Subscribe<FairViewModel> (heard, "FairCollectionChanged", _ => heard.Add ("collection"));
				MessagingCenter.Subscribe<Notification> (heard, "FairDataChanged", _ => heard.Add ("data"));
			});
			f.Phone.OnMain (f.App.Fairs.LoadModel);
			// Loading announces the collection change before the data change.
			Assert.Equal (new[] { "collection", "data" }, heard);
		}

		[Fact]
		public void ExhibitorsCategoriesAndRoutes ()
		{
			using var f = new FairPhone ();
			var ex = f.Exhibitors ();
			Assert.Equal (new[] { 1, 2, 3 }, ex.Categories.Select (c => c.Id));
			Assert.Equal (new[] { "GalraVel Energie GmbH", "SonnenSpeicher AG", "Wärmewerk Rhein" }, ex.Exhibitors.Select (e => e.Name));
			Assert.Equal (new[] { 1, 3 }, ex.Exhibitors [0].CategoryIds);
			Assert.Equal ("Stand A1", Assert.Single (ex.Exhibitors [0].Contacts).Title);
			Assert.Equal (new[] { "Eingang Süd", "Stand A1", "Stand B12" }, Assert.Single (ex.Routen).Waypoints.Select (w => w.Name));
			// Lists that belong to a fair key their version by name and fair id, here #1.
			Assert.Equal ("4", f.App.GetValue ("version_exhibitors#1"));
		}

		[Fact]
		public void EventsOfTheFairByStart ()
		{
			using var f = new FairPhone ();
			var events = new EventViewModel { SelectedFair = f.Fair };
			f.Phone.OnMain (events.LoadModel);
			Assert.Equal (new[] { "Eröffnung", "Strom vom eigenen Dach", "Tarifberatung" }, events.Events.Select (e => e.Title));
			Assert.Equal ("4", f.App.GetValue ("version_events#1"));
		}

		[Fact]
		public void RatingStoredAndPosted ()
		{
			using var f = new FairPhone ();
			var rated = f.Exhibitors ().Exhibitors [0];
			f.Requests ();
			// SetRating posts the value at the end of the URL path after the device id, and stores
			// the rating in the local Exhibitor row.
			f.Phone.OnMain (() => new ExhibitorService ().SetRating (1, rated.Id, 4));
			Assert.Equal ($"POST https://backend.example/api/xframe/exhibitor/rating/1/1/{rated.Id}/{f.App.DeviceId}/4 -> OK", f.Requests ());
			Assert.Equal (4, f.App.Connection.Table<Exhibitor> ().First (e => e.Id == rated.Id).Rating);
		}

		[Fact]
		public void CarFinderTogglesAndIsRestored ()
		{
			using var f = new FairPhone ();
			f.Phone.OnMain (() => {
				var car = new CarFinderViewModel ();
				Assert.Equal ((false, "parking.png"), (car.IsCarParked, car.ParkingImage));
				// ParkCarCommand toggles the parked state, and the icon changes with it.
				car.ParkCarCommand.Execute (null);
				Assert.Equal ((true, "noparking.png"), (car.IsCarParked, car.ParkingImage));
				car.ParkCarCommand.Execute (null);
				Assert.Equal ((false, "parking.png"), (car.IsCarParked, car.ParkingImage));
				// The stored coordinates are what make a new CarFinderViewModel count the car as
				// parked after the restart.
				f.App.Properties ["CarFinderLatitude"] = 50.9;
				f.App.Properties ["CarFinderLongitude"] = 6.9;
				return f.App.SavePropertiesAsync ();
			});
			f.Phone.Run ("restart");
			f.Phone.OnMain (() => Assert.True (new CarFinderViewModel ().IsCarParked));
		}

		[Fact]
		public void PushRegistration ()
		{
			using var f = new FairPhone ();
			f.Requests ();
			f.Phone.OnMain (() => ApnsService.Register (f.App.Id, DependencyService.Get<IPlatformService> (), "token-1"));
			var request = f.Requests ();
			// Registration is a GET with its fields in the query string, ending with platform=3.
			Assert.StartsWith ("GET https://app-backend.example/messe-framework/apns.php?task=register&appid=1&", request);
			Assert.Contains ($"&deviceuid={f.App.DeviceId}&devicetoken=token-1&", request);
			Assert.EndsWith ("&platform=3 -> OK", request);
		}

		[Fact]
		public void PlanDownloadsWithBothOverloads ()
		{
			using var f = new FairPhone ();
			var platform = DependencyService.Get<IPlatformService> ();
			Document plan = f.Fair.Standplan, map = f.Fair.Map;
			object passed = null;
			// Both DownloadAsync overloads are used: one callback gets only the result, and the
			// other also gets the state object passed last, which must be the same map.
			f.Phone.OnMain (() => DownloadHelper.DownloadAsync (plan, c => { if (c.Bytes != null) platform.WriteAllBytes (plan.LocalFile, c.Bytes); }));
			f.Phone.OnMain (() => DownloadHelper.DownloadAsync (map, (c, p) => { passed = p; if (c.Bytes != null) platform.WriteAllBytes (map.LocalFile, c.Bytes); }, map));
			Assert.StartsWith ("%PDF", File.ReadAllText (Path.Combine (f.Phone.DataDir, "standplan-1.pdf")));
			Assert.Equal (new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes (map.LocalFullFilename).Take (4));
			Assert.Same (map, passed);
		}

		[Fact]
		public void PositionUpdates ()
		{
			using var f = new FairPhone ();
			var heard = new List<double> ();
			f.Phone.OnMain (() => MessagingCenter.Subscribe<Notification> (heard, "PositionChanged", _ => heard.Add (f.App.LastGeoPosition.Latitude)));
			// The typed position reaches the app even before updates are requested.
			f.Phone.Run ("position 50.9468 6.9830");
			Assert.Equal ((50.9468, 6.983), (f.App.LastGeoPosition.Latitude, f.App.LastGeoPosition.Longitude));
			heard.Clear ();
			// GetLocationUpdates reports the last known position at once. Later positions arrive
			// only while the geolocator listens, and the sleep and resume below must keep it
			// listening.
			f.Phone.OnMain (f.App.GetLocationUpdates);
			Assert.Equal (new[] { 50.9468 }, heard);
			heard.Clear ();
			f.Phone.Run ("position 51.5 7.5");
			Assert.Equal (new[] { 51.5 }, heard);
			Assert.Equal (7.5, f.App.LastGeoPosition.Longitude);
			f.Phone.Run ("sleep");
			f.Phone.Run ("resume");
			heard.Clear ();
			f.Phone.Run ("position 52 8");
			Assert.Equal (new[] { 52.0 }, heard);
		}

		[Fact]
		public void PagesThroughNavigationFrameAndFairModels ()
		{
			using var f = new FairPhone ();
			// Settle returns the rendered screen; the fair line shows the name and the date range.
			Assert.Contains ("Energiemesse Köln 2037 | 13. - 15. April 2037", f.Phone.Settle ());
			var ex = f.Exhibitors ();
			ex.Title = "Firmen";
			var screen = f.Phone.Settle ();
			Assert.Contains ("Firmen ==", screen);
			Assert.Contains ("GalraVel Energie GmbH | Stand A1", screen);
			f.Requests ();
			f.Phone.Run ("back");
			// Leaving the exhibitor page posts the exhibitors sync with the stored version 4.
			Assert.Contains ($"POST https://backend.example/api/xframe/exhibitors/1/1/{f.App.DeviceId}/4 -> OK", f.Requests ());
			var fair = f.Fair;
			Assert.Equal (("https://app-backend.example/messe-framework/app1/fairs/1.pdf", "standplan-1.pdf"), (fair.Standplan.RemoteFile, fair.Standplan.LocalFile));
			Assert.Equal (Path.Combine (f.Phone.DataDir, "1-standplan.png"), fair.Map.LocalFullFilename);
			Assert.True (fair.ThumbnailVisible);
			var image = new ListItemImage { Uri = fair.Map.LocalFile };
			// The image has no source while its file is missing. Once the file is written, the
			// source opens a new stream on each call, and both reads start at the first byte.
			Assert.Null (image.Source);
			File.WriteAllBytes (fair.Map.LocalFullFilename, new byte[] { 1 });
			var source = (StreamImageSource) image.Source;
			for (var i = 0; i < 2; i++)
				using (var stream = source.Stream (default).Result)
					Assert.Equal (1, stream.ReadByte ());
			var map = new CustomMap ();
			map.MoveToRegion (50.9, 6.9, 15);
			// The latitude span is 360 divided by 2 to the power of the zoom level, so zoom 15
			// gives 360/32768.
			Assert.Equal ((new Point (50.9, 6.9), 15.0, 360 / 32768.0), (map.MapCenter, map.Zoomlevel, map.VisibleRegion.LatitudeDegrees));
		}
	}
}
