// The example of the xframe library: a small trade-fair app (FairApp) runs on the phone host's stand-in platform
// and calls xframe's fair parts as a fair app would, against the backend stand-in, printing what each call did.
// Backend first: dotnet stubs/Backend/bin/Debug/net10.0/Backend.dll --xframe-https
// Run: dotnet run --project stubs/FairExample [-- --data DIR]   (without --data on a fresh folder)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using FairExample;
using PhoneHost;
using Xamarin.Forms;
using xframe;
using xframe.Controls;
using xframe.Model;
using xframe.Navigation;
using xframe.Services;
using xframe.View;
using xframe.ViewModel;

var data = args.Length == 2 && args [0] == "--data" ? args [1] : Directory.CreateTempSubdirectory ("fair-example-").FullName;
HttpLog.Take ();
using var phone = new Phone (data, () => new FairApp ());
void Step (string title, Action call)
{
	Console.WriteLine ("== " + title);
	call ();
	HttpLog.Take ().ForEach (l => Console.WriteLine ("   " + l));
}

Step ("Start: OnStart lädt den App-Datensatz (AppViewModel) und die Messen (FairViewModel)", () => Console.Write (phone.Start ()));
var app = (FairApp) phone.App;
var platform = DependencyService.Get<IPlatformService> ();
var item = app.Item;
Console.WriteLine ($"Einstellungen: Gerät {app.DeviceId}, App-Version {app.GetValue ("AppVersion")}, Titel aus Config.xml „{app.TryGetConfigValue ("app-title")}“");
Console.WriteLine ($"App-Datensatz V{item.V}: Video „{item.VideoTitle}“ {item.VideoUrl}; Slack {item.Slack?.Uri} {item.Slack?.Channel} als {item.Slack?.Username}");
foreach (var f in app.Fairs.Items)
	Console.WriteLine ($"Messe {f.Id}: {f.Name}, {f.FormattedDate}, {f.Location}; Kontakte: {string.Join (", ", f.Contacts.Select (c => $"{c.Title} {c.Name}"))}; News: {string.Join (" | ", f.News.Select (n => n.HeadLine))}");
var fair = app.TryGetValue ("LetzteMesse", out var last) ? app.Fairs.Items.First (f => f.Id.ToString () == last) : app.Fairs.Items.First ();
phone.OnMain (() => app.SaveKeyValuePair ("LetzteMesse", fair.Id.ToString ()));
var exhibitors = new FairExhibitors { SelectedFair = fair, Title = "Aussteller" };
Step ($"Aussteller der Messe {fair.Id}: Seite über NavigationFrame, ExhibitorViewModel.LoadModel", () => phone.OnMain (async () => {
	await app.Fairs.ViewModelNavigation.PushAsync (exhibitors);
	return await exhibitors.LoadModel ();
}));
Console.WriteLine ("Kategorien: " + string.Join (", ", exhibitors.Categories.Select (c => c.Id)));
foreach (var e in exhibitors.Exhibitors)
	Console.WriteLine ($"Aussteller {e.Id}: {e.Name}, Kategorien {string.Join ("/", e.CategoryIds)}; {string.Join (", ", e.Contacts.Select (c => $"{c.Title}: {c.Name} {c.Fon}"))}");
foreach (var r in exhibitors.Routen)
	Console.WriteLine ($"Route {r.Id}: {string.Join (" → ", r.Waypoints.Select (w => w.Name))}");
Step ("Zurück: Popped holt die Änderungen im Hintergrund", () => phone.Run ("back"));
var events = new EventViewModel { SelectedFair = fair };
Step ("Programm: EventViewModel.LoadModel", () => phone.OnMain (events.LoadModel));
foreach (var e in events.Events)
	Console.WriteLine ($"{e.FormattedDateTime}: {e.Title} ({e.Speaker}, {e.Location})");
var rated = exhibitors.Exhibitors.First ();
Step ($"Bewertung 4 für {rated.Name}: ExhibitorService.SetRating", () => phone.OnMain (() => new ExhibitorService ().SetRating (fair.Id, rated.Id, 4)));
Console.WriteLine ($"lokal gespeichert: {app.Connection.Table<Exhibitor> ().First (e => e.Id == rated.Id).Rating}");
phone.OnMain (() => MessagingCenter.Subscribe<Notification> (phone, "PositionChanged", n => Console.WriteLine ($"PositionChanged: {app.LastGeoPosition?.Latitude}, {app.LastGeoPosition?.Longitude}")));
Step ("Standort 50.9468 6.9830 vom Telefon (XApp hört zu)", () => phone.Run ("position 50.9468 6.9830"));
Step ("XApp.GetLocationUpdates", () => phone.OnMain (app.GetLocationUpdates));
Step ("Parkplatz: CarFinderViewModel.ParkCarCommand", () => phone.OnMain (() => {
	var car = new CarFinderViewModel ();
	Console.WriteLine ($"vorher: geparkt {car.IsCarParked}, Bild {car.ParkingImage}");
	car.ParkCarCommand.Execute (null);
	Console.WriteLine ($"nachher: geparkt {car.IsCarParked}, Bild {car.ParkingImage}");
	var carMap = new CustomMap { IsCarParked = car.IsCarParked };
	carMap.MoveToRegion (app.LastGeoPosition.Latitude, app.LastGeoPosition.Longitude, 17);
	Console.WriteLine ($"Karte (CustomMap.MoveToRegion): Mitte {carMap.MapCenter}, Ausschnitt {carMap.VisibleRegion.LatitudeDegrees:0.0000}°");
	// The app keeps the parking place in Application.Properties; the view model restores its state from them.
	foreach (var (key, value) in new[] { ("CarFinderLatitude", app.LastGeoPosition.Latitude), ("CarFinderLongitude", app.LastGeoPosition.Longitude) })
		if (car.IsCarParked) app.Properties [key] = value; else app.Properties.Remove (key);
	return app.SavePropertiesAsync ();
}));
Step ("Push-Registrierung: ApnsService.Register", () => phone.OnMain (() => ApnsService.Register (app.Id, platform, "token-" + app.DeviceId)));
var read = new List<double> ();
Action<DownloadHelper.Content> progress = c => { read.Add (c.TotalRead); if (c.Bytes != null) platform.WriteAllBytes (c.Document.LocalFile, c.Bytes); };
var plan = fair.Standplan;
Step ($"Standplan -> {plan.LocalFile}: DownloadHelper.DownloadAsync", () => phone.OnMain (() => DownloadHelper.DownloadAsync (plan, progress)));
Console.WriteLine ($"Fortschritt (Bytes gelesen): {string.Join (" → ", read)}; gespeichert: {plan.LocalFileExists}");
var map = fair.Map;
read.Clear ();
Step ($"Hallenplan -> {map.LocalFile}: DownloadHelper.DownloadAsync mit Parameter", () => phone.OnMain (() => DownloadHelper.DownloadAsync (map, (c, p) => progress (c), map)));
Console.WriteLine ($"Fortschritt (Bytes gelesen): {string.Join (" → ", read)}; {map.LocalFullFilename}, Bild für Listen: {new ListItemImage { Uri = map.LocalFile }.Source?.GetType ().Name}");
if (args.Length == 0)
	Directory.Delete (data, true);

namespace FairExample
{
	/// <summary>The trade-fair app: its root is the fair list, shown through xframe's NavigationFrame.</summary>
	public class FairApp : XApp
	{
		public FairApp ()
		{
			Id = AppId.GalraVel;
			RootViewModel = Fairs = new FairViewModel { Title = TryGetConfigValue ("app-title", "Messen") };
			MainPage = new NavigationFrame (Fairs, typeof (FairsPage)).Root;
		}

		public FairViewModel Fairs { get; }
		public override Assembly SpecificAssembly => typeof (FairApp).Assembly;
	}

	/// <summary>The exhibitors of the chosen fair; [RegisterViewModel] pairs it with its page.</summary>
	public class FairExhibitors : ExhibitorViewModel { }

	public class FairsPage : ListPage { public FairsPage () : base ("Items", "FormattedDate") { } }

	[RegisterViewModel (typeof (FairExhibitors))]
	public class ExhibitorsPage : ListPage { public ExhibitorsPage () : base ("Exhibitors", "Contacts[0].Title") { } }

	/// <summary>A page with the view model's title and one row per item: its name and one detail.</summary>
	public class ListPage : ContentPageBase
	{
		public ListPage (string items, string detail)
		{
			this.SetBinding (TitleProperty, "Title");
			var row = new DataTemplate (typeof (TextCell));
			row.SetBinding (TextCell.TextProperty, new Binding ("Name"));
			row.SetBinding (TextCell.DetailProperty, new Binding (detail));
			var list = new ListView { ItemTemplate = row };
			list.SetBinding (ListView.ItemsSourceProperty, items);
			Content = list;
		}
	}

	public static class MainThread
	{
		/// <summary>Runs f on the phone's main thread, as the app's own code runs, and waits for it, then until the app is idle.</summary>
		public static T OnMain<T> (this Phone phone, Func<Task<T>> f)
		{
			var result = phone.Main.Invoke (f).GetAwaiter ().GetResult ();
			var log = phone.Settle ();
			return log.Contains ("!! ") ? throw new Exception (log) : result;
		}
		public static void OnMain (this Phone phone, Func<Task> f) => phone.OnMain (async () => { await f (); return 0; });
		public static void OnMain (this Phone phone, Action a) => phone.OnMain (() => { a (); return Task.FromResult (0); });
	}

	/// <summary>The HTTP requests made in this process, each with its answer's status.</summary>
	public class HttpLog : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
	{
		static readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string> ();
		static HttpLog () => DiagnosticListener.AllListeners.Subscribe (new HttpLog ());
		public static List<string> Take () { var taken = new List<string> (); while (Lines.TryDequeue (out var l)) taken.Add (l); return taken; }

		public void OnNext (DiagnosticListener listener)
		{
			if (listener.Name == "HttpHandlerDiagnosticListener")
				listener.Subscribe (this);
		}

		public void OnNext (KeyValuePair<string, object> e)
		{
			if (e.Key == "System.Net.Http.HttpRequestOut.Stop" && e.Value.GetType ().GetProperty ("Request")?.GetValue (e.Value) is HttpRequestMessage request)
				Lines.Enqueue ($"{request.Method} {request.RequestUri} -> {(e.Value.GetType ().GetProperty ("Response").GetValue (e.Value) as HttpResponseMessage)?.StatusCode.ToString () ?? "keine Antwort"}");
		}

		public void OnCompleted () { }
		public void OnError (Exception error) { }
	}
}
