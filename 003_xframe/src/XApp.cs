/*
 * Base Xamarin.Forms application that sets up shared app state in its constructor. The constructor
 * loads an XML configuration from an embedded resource and opens a SQLite connection from a
 * dependency service. It then creates the model tables and records the app version and device id
 * in a Property table. Finally it builds the app view model and starts a one-shot location
 * request. Property rows act as a key-value store read by TryGetValue and GetValue and written by
 * SaveKeyValuePair. Location results land in LastGeoPosition and are broadcast through
 * MessagingCenter as "PositionChanged" or "PositionError", while the lifecycle overrides reload
 * view models and stop or restart the geolocator.
 */
using System;
using System.Threading.Tasks;
using SQLite.Net;
using SQLite.Net.Interop;
using System.Xml.Linq;
using System.IO;
using System.Collections.Generic;
using xframe.Model;
using xframe.ViewModel;
using xframe.i18n;

namespace xframe
{
	public abstract class XApp : Xamarin.Forms.Application
	{
		private Model.App _Item = null;
		private XLabs.Platform.Services.Geolocation.IGeolocator _geolocator;
		/// <summary>
		/// Created anew by each GetLocationUpdates call and cancelled in OnSleep; it stays null
		/// until the first request is made.
		/// </summary>
		private System.Threading.CancellationTokenSource _cancelSource;
		private XLabs.Platform.Services.Geolocation.Position _LastGeoPosition;
		private string _DeviceId;

		public AppId Id{ get; set; }

		public string Translate(string key)
		{
			return new Helper().Translate (key);
		}

		public string AssetFolder{
			get {
				// The three arguments are the iOS, Android and Windows Phone values, so only
				// Windows Phone paths get the "Assets\\" prefix.
				return Xamarin.Forms.Device.OnPlatform<string>(string.Empty, string.Empty, "Assets\\");
			}
		}

		// We need to keep the implementation in here
		// because we don't want to expose Xamarin.Forms 
		// to the MVVM Controllers
		public ViewModel.IViewModel AppViewModel{ get; set; }
		public ViewModel.IViewModel RootViewModel{ get; set; }

		public ThemeProperties Theme{ get; set; }
		public ThemeLogic ThemeLogic{ get; set; }

		/// <summary>
		/// Works recursively, so nested JSON objects become nested dictionaries while other values
		/// stay as Json.NET returns them. For example, {"Slack":{"Uri":"u"}} yields "Slack" mapped
		/// to a Dictionary holding "Uri" → "u".
		/// </summary>
		Dictionary<String, Object> DeserializeToDictionary(string jo)
		{
			var values = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(jo);
			var values2 = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> d in values)
			{
				if (d.Value is Newtonsoft.Json.Linq.JObject) {
					values2.Add (d.Key, DeserializeToDictionary (d.Value.ToString ()));
				} else {
					values2.Add (d.Key, d.Value);
				}
			}
			return values2;
		}


		public Model.App Item {
			get {
				return this._Item;
			}
			// The new value is stored before parsing. Any exception from malformed JSON, a null
			// value, a non-object "Slack" entry or a missing "Uri" is swallowed, so Slack stays
			// unset while the change notification is still raised.
			set {
				_Item = value;
				try{
					object social;
					if ((!String.IsNullOrEmpty (value.SocialNetworks)) && DeserializeToDictionary(value.SocialNetworks).TryGetValue ("Slack", out social)) {
						// The cast succeeds because DeserializeToDictionary has turned the nested
						// object into a Dictionary, which implements IDictionary.
						System.Collections.IDictionary slackOd = (System.Collections.IDictionary)social;
						Dictionary<string, string> slackDic = new Dictionary<string, string> ();
						foreach (var k in slackOd.Keys) {
							slackDic.Add (k.ToString (), slackOd [k].ToString ());
						}
						// "Uri" is required, since the indexer throws without it; "Channel" and
						// "Username" are optional.
						_Item.Slack = new Model.Slack { Uri = slackDic ["Uri"] };
						if (slackDic.ContainsKey ("Channel")) {
							_Item.Slack.Channel = slackDic ["Channel"];
						}
						if (slackDic.ContainsKey ("Username")) {
							_Item.Slack.Username = slackDic ["Username"];
						}
					}
				}
				catch(Exception){
				}
				this.OnPropertyChanged ("Item");
			}
		}

		public SQLiteConnection Connection{ get; private set; }

		protected override async void OnStart ()
		{
			base.OnStart ();
			// lets first update the model
			// by calling the view model's LoadModel method
			// it must happen first
			await this.AppViewModel.LoadModel ();
			// RootViewModel starts only after the app model has loaded, and its load is left
			// running without waiting.
			this.RootViewModel.LoadModel ().DoNotAwait ();
		}

		protected override void OnSleep ()
		{
			base.OnSleep ();

			AppViewModel.LoadModelAsync ();
			// cancel the location updates
			if (this._cancelSource != null) {
				// Cancels the token passed to the GetPositionAsync call that GetLocationUpdates
				// made.
				_cancelSource.Cancel (false);
			}

			// stop the geolocator
			if (this._geolocator != null) {
				// The _geolocator field is kept, so OnResume starts listening on it again.
				_geolocator.StopListening ();
			}
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			this.AppViewModel.LoadModel ();
			if (this._geolocator != null) {
				// Uses the same interval and distance arguments as the first start in Geolocator,
				// so keep the two calls in step.
				_geolocator.StartListening (1000, 10);
			}
		}
		public virtual System.Reflection.Assembly SpecificAssembly{ get; private set; }

		#region GeoLocation
		/// <summary>
		/// Resolves the service lazily and hooks the handlers once, on first successful resolution.
		/// If no implementation is registered, it returns null and retries the lookup on the next
		/// access.
		/// </summary>
		private XLabs.Platform.Services.Geolocation.IGeolocator Geolocator {
			get { 
				if (this._geolocator == null) {
					this._geolocator = Xamarin.Forms.DependencyService.Get<XLabs.Platform.Services.Geolocation.IGeolocator> ();
					if (this._geolocator != null) {
						this._geolocator.PositionError += this.OnPositionError;
						this._geolocator.PositionChanged += this.OnPositionChanged;
						this._geolocator.DesiredAccuracy = 50;
						this._geolocator.StartListening (1000, 10);
					}
				}
				return _geolocator;
			}
		}

		// get a single position ASAP
		public async Task GetLocationUpdates ()
		{
			// This first access creates the geolocator, which begins continuous listening as a
			// side effect.
			if (this.Geolocator == null) {
				return;
			}

			this._cancelSource = new System.Threading.CancellationTokenSource ();
			// A fix sends "PositionChanged"; fault and cancel clear the position and send
			// "PositionError", as the geolocator's own errors do.
			await this.Geolocator.GetPositionAsync (10000, this._cancelSource.Token, true).ContinueWith (t => 
				{
					if (t.IsFaulted) {
						this.LastGeoPosition = null;
						Xamarin.Forms.MessagingCenter.Send (new Notification(), "PositionError");
					} else if (t.IsCanceled) {
						this.LastGeoPosition = null;
						Xamarin.Forms.MessagingCenter.Send (new Notification(), "PositionError");
					} else {
						// Only latitude and longitude are copied; t.Result is read only in this
						// success branch.
						this.LastGeoPosition = new XLabs.Platform.Services.Geolocation.Position{ Latitude = t.Result.Latitude, Longitude = t.Result.Longitude };
						Xamarin.Forms.MessagingCenter.Send (new Notification(), "PositionChanged");
					}
				}, _scheduler);
		}

		public XLabs.Platform.Services.Geolocation.Position LastGeoPosition {
			get {
				return this._LastGeoPosition;
			}
			set {
				_LastGeoPosition = value;
				this.OnPropertyChanged ("LastGeoPosition");
			}
		}

		private void OnPositionChanged (object sender, XLabs.Platform.Services.Geolocation.PositionEventArgs e)
		{
			this.LastGeoPosition = new XLabs.Platform.Services.Geolocation.Position{ Latitude = e.Position.Latitude, Longitude = e.Position.Longitude };
			// The continuous-listening path attaches the position as Parameter, while the
			// single-request path sends an empty Notification.
			Xamarin.Forms.MessagingCenter.Send (new Notification{ Parameter = e.Position }, "PositionChanged");
		}

		private void OnPositionError (object sender, XLabs.Platform.Services.Geolocation.PositionErrorEventArgs e)
		{
			this.LastGeoPosition = null;
			Xamarin.Forms.MessagingCenter.Send (new Notification(), "PositionError");
		}
		#endregion

		public string DeviceId {
			get {
				return _DeviceId;
			}
			// On the first run the given id is stored. Later runs ignore the given value and load
			// the stored one, so the id stays the same across launches.
			private set {

				Property p = Connection.Table<Property> ().Where (o => o.Name.Equals ("DeviceId")).FirstOrDefault ();
				if (p == null) {
					p = new Property{ Name = "DeviceId", Value = value };
					Connection.Insert (p);
					this._DeviceId = value;
				} else {
					this._DeviceId = p.Value;
				}
			}
		}

		public int DeviceWidth{ get; set; }

		/// <summary>
		/// A missing key gives false with an empty string; GetValue cannot tell a missing key from
		/// an empty value.
		/// </summary>
		public bool TryGetValue (string key, out string value)
		{
			value = String.Empty;
			Model.Property p = Connection.Table<Property> ().Where (o => o.Name.Equals (key)).FirstOrDefault ();
			if (p != null) {
				value = p.Value;
			}

			return p != null;
		}

		public string GetValue (string key)
		{
			string value = String.Empty;
			Model.Property p = Connection.Table<Property> ().Where (o => o.Name.Equals (key)).FirstOrDefault ();
			if (p != null) {
				value = p.Value;
			}
			return value;
		}

		public bool TableExists<T> () where T: class
		{
			var tableType = typeof(T);
			// Counts sqlite_master entries whose table name equals the class name; the count is
			// read as text, hence the comparison with "0".
			var query = "SELECT count(*) FROM sqlite_master WHERE type='table' AND tbl_name=?";
			var command = Connection.CreateCommand (query, tableType.Name);
			var tableCount = command.ExecuteScalar<string> ();
			return tableCount != "0";
		}

		public async void CreateTableIfNotExist<T> () where T: class
		{
			var tableType = typeof(T);
			if (!this.TableExists<T> ()) {
				this.Connection.CreateTable (tableType, CreateFlags.None);
			}
		}

		protected void LoadConfiguration ()
		{
			// An empty <config/> default keeps TryGetConfigValue working when no resource is
			// found.
			this.Config = XDocument.Parse ("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><config/>");
			if (this.SpecificAssembly != null) {
				// The resource name uses the runtime subclass's namespace: a subclass in namespace
				// Foo loads "Foo.Config.xml". SpecificAssembly is read during the base constructor
				// and its setter is never called here, so only a subclass override can supply it.
				var configStream = this.SpecificAssembly.GetManifestResourceStream (this.GetType ().Namespace + ".Config.xml");
				if (configStream != null) {
					using (var reader = new StreamReader (configStream)) {
						this.Config = XDocument.Parse (reader.ReadToEnd ());
					}
				}
			}
		}

		public XDocument Config {
			get;
			private set;
		}

		/// <summary>
		/// Returns the text of a direct child of &lt;config&gt;; for
		/// &lt;config&gt;&lt;A&gt;x&lt;/A&gt;&lt;/config&gt;, asking for "A" gives "x", and a
		/// missing element gives defaultValue. A resource whose root is not &lt;config&gt; makes
		/// rootElement null.
		/// </summary>
		public string TryGetConfigValue (string elementName, string defaultValue = "")
		{
			var rootElement = Config.Element ("config");
			var element = rootElement.Element (elementName);
			if (element != null)
				return element.Value;
			return defaultValue;
		}
		/// <summary>
		/// Field initializers run before the constructor body, so this captures the constructing
		/// thread's synchronization context. It throws if that thread has none.
		/// </summary>
		readonly TaskScheduler _scheduler = TaskScheduler.FromCurrentSynchronizationContext ();

		protected XApp ()
		{
			LoadConfiguration ();
			Theme = new ThemeProperties ();
			ThemeLogic = new ThemeLogic ();
			var platformService = Xamarin.Forms.DependencyService.Get<IPlatformService> ();
			// create a connection
			// and create the tables if they don't yet exist
			Connection = Xamarin.Forms.DependencyService.Get<ISQLite> ().GetConnection ();
			// CreateTable keeps existing tables and their rows, so this sequence is safe to repeat
			// on every launch.
			Connection.CreateTable<Property> ();
			Connection.CreateTable<Model.App> ();
			Connection.CreateTable<Model.Fair> ();
			Connection.CreateTable<Model.FairsNews> ();
			Connection.CreateTable<Model.Exhibitor> ();
			Connection.CreateTable<Model.Category> ();
			Connection.CreateTable<Model.ExhibitorCategory> ();
			Connection.CreateTable<Model.Event> ();
			Connection.CreateTable<Model.Contact> ();
			Connection.CreateTable<Model.FairsContactsInfo> ();
			Connection.CreateTable<Model.Route> ();
			Connection.CreateTable<Model.Waypoint> ();

			// check the app version and note whether it changed
			bool versionsAreDifferent = false;
			Property stringVersion = Connection.Table<Property> ().Where (o => o.Name.Equals ("AppVersion")).FirstOrDefault ();
			if (stringVersion == null) {
				versionsAreDifferent = true;
				stringVersion = new Property { Name = "AppVersion", Value = platformService.AppVersion };
				Connection.Insert (stringVersion);
			} else {
				if (stringVersion.Value != platformService.AppVersion) {
					versionsAreDifferent = true;
					stringVersion.Value = platformService.AppVersion;
					Connection.Update (stringVersion);
				}
			}
			// if the app version changed, delete the version-specific properties
			if (versionsAreDifferent) {
				// This runs on first install or when the stored version differs from the
				// platform's. Every Property whose name begins with "version_" is removed, leaving
				// it to be recreated.
				Connection.Table<Property>().Delete(o=>o.Name.StartsWith("version_"));
			}
			// Must come after the Property table exists, because the setter queries it.
			DeviceId = platformService.DeviceId;
			DeviceWidth = 320;

			AppViewModel = new AppViewModel ();

			// The result arrives later through the continuation on _scheduler.
			this.GetLocationUpdates ().DoNotAwait ();

			// The view models ask for an action sheet; the choice, or "Abbrechen", goes to OnCompleted.
			Xamarin.Forms.MessagingCenter.Subscribe<Xamarin.Forms.Application, ActionSheetMessage> (this, "ShowActionSheet", async (sender, m) =>
				m.Complete (await MainPage.DisplayActionSheet (m.Title, "Abbrechen", null, m.Buttons.ToArray ())));
		}

		public int Permissions {
			get {
				return 5;
			}
		}

		/// <summary>
		/// A null value deletes the key, while any other value updates the existing row or inserts
		/// a new one. For example, ("k", "v") inserts k=v, and a later ("k", null) removes it.
		/// </summary>
		public void SaveKeyValuePair (string key, string value)
		{
			var s = Connection.Table<Property> ().Where (o => o.Name.Equals (key)).FirstOrDefault ();
			// if the value is null, delete the Property
			// the idea is that the app will eventually reset
			// or encounter a new version and the property
			// will be created
			if (value == null) {
				Connection.Table<Property> ().Delete (o => o.Name.Equals (key));
				return;
			}

			// otherwise, create or update as needed
			if (s != null) {
				s.Value = value;
				Connection.Update (s);
			} else {
				s = new Property{ Name = key, Value = value };
				Connection.Insert (s);
			}
		}

		public ICredentials Credentials {
			get;
			set;
		}
	}
}
