// Stand-in for the phone itself: starts the app as the Android head does, delivers appearing, sleep
// and resume, shows the visible page as text and carries out the user's typed taps and entries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Element = Xamarin.Forms.Element;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace PhoneHost
{
	public class PhoneException : Exception
	{
		public PhoneException (string message) : base (message) { }
	}

	/// <summary>
	/// One phone with one app. Xamarin.Forms keeps its state in statics, so one phone at a time per process.
	/// </summary>
	public partial class Phone : IDisposable
	{
		public const string Help = @"Befehle:
  tap <Text>                 Knopf, Leisteneintrag, Listenzeile, Menüeintrag oder Tab antippen
  fill <Feld> = <Wert>       Eingabefeld (Platzhalter, Beschriftung oder Name) ausfüllen
  switch <Feld> on|off       Schalter setzen
  date <Feld> = JJJJ-MM-TT   Datum setzen
  answer <Knopf>             offene Meldung oder Auswahl beantworten
  back                       Zurück-Taste
  photo <Datei>              der Kamera ein Bild geben
  position <Breite> <Länge>  Standort melden
  sleep | resume | restart   App in den Hintergrund, zurückholen, neu starten
  quit                       beenden
  (leere Zeile)              Bild neu zeigen";

		static readonly MethodInfo NameOfMethod = typeof (NameScope).GetMethod ("NameOf", BindingFlags.NonPublic | BindingFlags.Instance);
		public readonly string DataDir;
		public TimeSpan Quiet = TimeSpan.FromMilliseconds (300), BusyWait = TimeSpan.FromSeconds (5), Timeout = TimeSpan.FromSeconds (30);
		readonly Func<Application> _createApp;
		readonly StringBuilder _log = new StringBuilder ();
		readonly List<object> _dialogs = new List<object> ();
		readonly List<(string Kind, string[] Keys, Action<string> Act)> _targets = new List<(string, string[], Action<string>)> ();
		readonly Dictionary<string, Action<string>> _commands;
		List<Page> _shown = new List<Page> ();
		TaskCompletionSource<string> _camera;
		bool _sleeping, _spinning;

		public MainLoop Main { get; private set; }
		public Application App { get; private set; }

		public Phone (string dataDir, Func<Application> createApp)
		{
			DataDir = Path.GetFullPath (dataDir);
			Directory.CreateDirectory (DataDir);
			_createApp = createApp;
			_commands = new Dictionary<string, Action<string>> {
				["help"] = _ => Log (Help),
				["tap"] = a => Find ("tap", a) (null),
				["fill"] = a => Find ("fill", Before (a, '=')) (After (a, '=')),
				["switch"] = a => Find ("switch", Before (a, ' ', true)) (After (a, ' ', true)),
				["date"] = a => Find ("date", Before (a, '=')) (After (a, '=')),
				["answer"] = Answer,
				["photo"] = TakePhoto,
				["back"] = _ => Back (),
				["sleep"] = _ => { _sleeping = true; App.SendSleep (); },
				["resume"] = _ => { _sleeping = false; App.SendResume (); },
			};
		}

		partial void RegisterServices ();

		public void Log (string line) { lock (_log) _log.AppendLine (line); }

		/// <summary>Starts the app as the phone does; returns what the screen shows then.</summary>
		public string Start ()
		{
			HttpWatch.Init ();
			// A German phone: numbers and dates in the German format.
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo ("de-DE");
			Main = new MainLoop (e => Log ("!! Fehler in der App: " + e));
			Device.PlatformServices = new PlatformServices (Main, Log);
			Device.SetIdiom (TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, SystemResources> ();
			DependencyService.RegisterSingleton<IDeserializer> (new PropertiesStore (DataDir));
			RegisterServices ();
			Main.Invoke (() => {
				typeof (MessagingCenter).GetMethod ("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke (MessagingCenter.Instance, null);
				MessagingCenter.Subscribe<Page, AlertArguments> (this, Page.AlertSignalName, (p, a) => _dialogs.Add (a));
				MessagingCenter.Subscribe<Page, ActionSheetArguments> (this, Page.ActionSheetSignalName, (p, a) => _dialogs.Add (a));
				_shown.Clear ();
				_dialogs.Clear ();
				_camera = null;
				_sleeping = false;
				App = _createApp ();
				App.SendStart ();
			});
			return Settle ();
		}

		public void Dispose () => Main?.Stop ();

		/// <summary>Carries out one typed line; returns what happened and the screen after it.</summary>
		public string Run (string line)
		{
			line = line.Trim ();
			int sp = line.IndexOf (' ');
			string cmd = (sp < 0 ? line : line.Substring (0, sp)).ToLowerInvariant (), arg = sp < 0 ? "" : line.Substring (sp + 1).Trim ();
			try {
				if (cmd == "restart") {
					Main.Stop ();
					return Start ();
				}
				if (cmd != "") {
					if (!_commands.TryGetValue (cmd, out var act))
						throw new PhoneException ($"Unbekannter Befehl \"{cmd}\" (help zeigt die Befehle)");
					Main.Invoke (() => act (arg));
				}
			} catch (PhoneException e) {
				Log ("?? " + e.Message);
			} catch (Exception e) {
				Log ("!! Fehler in der App: " + e);
			}
			return Settle ();
		}

		/// <summary>
		/// Waits until the app is idle: main queue empty, no HTTP in flight, appearing delivered, and no
		/// spinner on screen (a spinner is waited for up to BusyWait, as a user would), then shows the screen.
		/// </summary>
		public string Settle ()
		{
			var clock = Stopwatch.StartNew ();
			var quiet = Stopwatch.StartNew ();
			long done = -1;
			while (clock.Elapsed < Timeout) {
				Thread.Sleep (10);
				if (!Main.Idle || HttpWatch.Pending > 0 || Main.Done != done) {
					done = Main.Done;
					quiet.Restart ();
				} else if (quiet.Elapsed >= Quiet) {
					if (Main.Invoke (SyncAppearing)) {
						done = -1;
						continue;
					}
					if (!Main.Invoke (() => { Render (); return _spinning; }) || quiet.Elapsed >= BusyWait)
						break;
					done = Main.Done;
				}
			}
			if (clock.Elapsed >= Timeout)
				Log ($"(Die App ist nach {Timeout.TotalSeconds} s noch beschäftigt.)");
			string screen = Main.Invoke (Render);
			lock (_log) {
				var text = _log + screen;
				_log.Clear ();
				return text;
			}
		}

		/// <summary>The pages on screen, outermost first; for appearing both sides of a MasterDetailPage, as Android keeps both attached.</summary>
		IEnumerable<Page> Visible (bool appearing)
		{
			var root = App?.MainPage;
			return root == null ? Enumerable.Empty<Page> () : Chain (root.Navigation.ModalStack.LastOrDefault () ?? root);

			IEnumerable<Page> Chain (Page p)
			{
				if (p == null)
					return Enumerable.Empty<Page> ();
				var next = p is FlyoutPage f ? (appearing ? Chain (f.Flyout).Concat (Chain (f.Detail)) : Chain (f.IsPresented ? f.Flyout : f.Detail))
					: Chain ((p as IPageContainer<Page>)?.CurrentPage);
				return new[] { p }.Concat (next);
			}
		}

		/// <summary>
		/// Pages get Appearing and Disappearing only when Settle finds the main queue quiet, not at
		/// the moment they are pushed or shown. Disappearing pages are sent first, innermost first.
		/// </summary>
		bool SyncAppearing ()
		{
			var now = Visible (true).ToList ();
			var gone = _shown.Where (p => !now.Contains (p)).Reverse ().ToList ();
			var come = now.Where (p => !_shown.Contains (p)).ToList ();
			_shown = now;
			// A page sends its alerts and action sheets only once a renderer has it.
			come.ForEach (p => p.IsPlatformEnabled = true);
			gone.ForEach (p => p.SendDisappearing ());
			come.ForEach (p => p.SendAppearing ());
			return gone.Count + come.Count > 0;
		}

		string Render ()
		{
			_targets.Clear ();
			_spinning = false;
			var o = new List<string> ();
			var pages = Visible (false).ToList ();
			if (pages.Count == 0)
				return "(kein Bild)\n";
			var back = pages.OfType<NavigationPage> ().Any (n => n.StackDepth > 1) ? "← " : "";
			o.Add ($"== {back}{string.Join (" > ", pages.Select (p => p.Title).Where (t => !string.IsNullOrEmpty (t)).Distinct ())} ==");
			if (_sleeping)
				o.Add ("(App im Hintergrund: resume)");
			var bar = new List<string> ();
			foreach (var p in pages) {
				if (p is FlyoutPage f) {
					bar.Add (f.IsPresented ? "[Menü schließen]" : "[Menü]");
					Target ("tap", _ => f.IsPresented = !f.IsPresented, f.IsPresented ? "Menü schließen" : "Menü");
				}
				foreach (var t in p.ToolbarItems) {
					bar.Add ($"[{t.Text}]");
					Target ("tap", _ => ((IMenuItemController) t).Activate (), t.Text);
				}
				if (p is TabbedPage tp) {
					o.Add ("Tabs: " + string.Join (" | ", tp.Children.Select (c => c == tp.CurrentPage ? $"[{c.Title}]" : c.Title)));
					foreach (var c in tp.Children)
						Target ("tap", _ => tp.CurrentPage = c, c.Title);
				}
				if (p.IsBusy)
					o.Add (Spinner ("(beschäftigt …)"));
			}
			if (bar.Count > 0)
				o.Add ("Leiste: " + string.Join (" ", bar));
			Walk (pages.Last (), o);
			// A closed menu's entries stay reachable by tap, as a user would open it and tap.
			foreach (var f in pages.OfType<FlyoutPage> ().Where (f => !f.IsPresented))
				Walk (f.Flyout, new List<string> ());
			foreach (var d in _dialogs)
				o.Add (d is AlertArguments a ? $">> Meldung: {a.Title}: {a.Message}  {Buttons (a.Accept, a.Cancel)}  (answer …)"
					: d is ActionSheetArguments s ? $">> Auswahl: {s.Title}  {Buttons (s.Buttons.Append (s.Destruction).Append (s.Cancel).ToArray ())}  (answer …)" : "");
			if (_camera != null)
				o.Add (">> Kamera offen: photo <Datei> macht das Bild, back bricht ab");
			return string.Join ("\n", o) + "\n";
		}

		/// <summary>A control's line "caption: value"; its label's own line just before it is taken into it.</summary>
		static void Field (List<string> o, string caption, string value)
		{
			if (o.Count > 0 && o [o.Count - 1] == caption)
				o.RemoveAt (o.Count - 1);
			o.Add ($"{caption}: {value}");
		}

		string Spinner (string text)
		{
			_spinning = true;
			return text;
		}

		static string Buttons (params string[] b) => string.Join (" ", b.Where (x => x != null).Select (x => $"[{x}]"));

		void Walk (Element e, List<string> o)
		{
			if (e == null || e is VisualElement ve && !ve.IsVisible)
				return;
			int start = o.Count;
			string name = NameOf (e), label = LabelOf (e), text = null;
			switch (e) {
			case Label l:
				text = l.FormattedText?.ToString () ?? l.Text;
				if (!string.IsNullOrWhiteSpace (text))
					o.Add (text);
				break;
			case Button b:
				text = b.Text;
				o.Add ($"[{b.Text}]{(b.IsEnabled ? "" : " (inaktiv)")}");
				Target ("tap", _ => Enabled (b).SendClicked (), b.Text, name);
				break;
			case InputView i:
				var value = i is Entry { IsPassword: true } ? new string ('*', i.Text?.Length ?? 0) : i.Text;
				Field (o, i.Placeholder ?? label ?? name, $"„{value}“");
				// Fill sets Text in one assignment, so TextChanged fires once with the whole
				// value, where typing on an Android phone changes it key by key. Completed is not
				// sent.
				Target ("fill", v => Enabled (i).Text = v, i.Placeholder, label, name);
				break;
			case Switch s:
				Field (o, label ?? name, s.IsToggled ? "an" : "aus");
				Target ("switch", v => Enabled (s).IsToggled = OnOff (v), label, name);
				break;
			case DatePicker d:
				Field (o, label ?? name, d.Date.ToString ("yyyy-MM-dd"));
				Target ("date", v => Enabled (d).Date = DateTime.ParseExact (v, "yyyy-MM-dd", CultureInfo.InvariantCulture), label, name);
				break;
			case Picker p:
				Field (o, label ?? p.Title ?? name, p.SelectedItem?.ToString ());
				break;
			case ActivityIndicator a:
				if (a.IsRunning)
					o.Add (Spinner ("(lädt …)"));
				break;
			case ListView lv:
				if (lv.IsRefreshing)
					o.Add (Spinner ("(aktualisiert …)"));
				var items = (ITemplatedItemsList<Cell>) lv.TemplatedItems;
				var groups = lv.IsGroupingEnabled ? Enumerable.Range (0, items.Count).Select (items.GetGroup).ToList () : new List<ITemplatedItemsList<Cell>> { items };
				for (int g = 0; g < groups.Count; g++) {
					if (lv.IsGroupingEnabled)
						o.Add (groups [g].Name);
					for (int r = 0; r < groups [g].Count; r++) {
						int gi = g, ri = r;
						var cell = groups [g] [r];
						Row (cell, () => lv.NotifyRowTapped (gi, ri, cell), o);
					}
				}
				break;
			case TableView tv:
				foreach (var section in tv.Root) {
					if (!string.IsNullOrEmpty (section.Title))
						o.Add (section.Title + ":");
					foreach (var cell in section)
						Row (cell, () => tv.Model.RowSelected (cell), o);
				}
				break;
			case WebView w:
				var doc = (e.GetType ().GetProperty ("Uri")?.GetValue (e) ?? (w.Source as UrlWebViewSource)?.Url ?? (w.Source as HtmlWebViewSource)?.Html)?.ToString ();
				var file = doc == null ? null : Path.Combine (DataDir, doc);
				o.Add ($"Dokument: {doc}{(File.Exists (file) ? $" ({new FileInfo (file).Length} Bytes)" : "")}");
				break;
			default:
				if (e.GetType ().GetProperty ("Model")?.GetValue (e) is PlotModel m)
					o.Add ("Diagramm: " + Chart (m));
				else
					foreach (var c in ((IElementController) e).LogicalChildren)
						Walk (c, o);
				break;
			}
			if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer> ().FirstOrDefault () is TapGestureRecognizer tap) {
				var key = text ?? (o.Count > start ? o [start].Trim () : null) ?? ((e as Image)?.Source as FileImageSource)?.File ?? name;
				if (o.Count == start)
					o.Add ($"[Bild {key}]");
				Target ("tap", _ => tap.SendTapped (v), key, name);
			}
		}

		void Row (Cell cell, Action tap, List<string> o)
		{
			var parts = new List<string> ();
			switch (cell) {
			case TextCell t:
				parts.Add (t.Text);
				parts.Add (t.Detail);
				break;
			case SwitchCell s:
				parts.Add ($"{s.Text}: {(s.On ? "an" : "aus")}");
				Target ("switch", v => s.On = OnOff (v), s.Text);
				break;
			case EntryCell en:
				parts.Add ($"{en.Label}: „{en.Text}“");
				Target ("fill", v => en.Text = v, en.Label, en.Placeholder);
				break;
			case ViewCell vc:
				Walk (vc.View, parts);
				break;
			}
			parts = parts.Where (p => !string.IsNullOrWhiteSpace (p)).Select (p => p.Trim ()).ToList ();
			var row = string.Join (" | ", parts);
			o.Add ("  • " + row);
			Target ("tap", _ => tap (), parts.Append (row).ToArray ());
		}

		static string Chart (PlotModel m)
		{
			var categories = m.Axes.OfType<CategoryAxis> ().FirstOrDefault ();
			bool dates = m.Axes.OfType<DateTimeAxis> ().Any ();
			return string.Join ("; ", m.Series.Select (s => s switch {
				ColumnSeries c => "Säulen " + string.Join (", ", c.Items.Select ((it, i) => $"{categories?.Labels.ElementAtOrDefault (i)}={it.Value}")),
				DataPointSeries d => "Linie " + string.Join (", ", ((d.ItemsSource as IEnumerable<DataPoint>) ?? d.Points)
					.Select (p => $"{(dates ? DateTimeAxis.ToDateTime (p.X).ToString ("yyyy-MM-dd") : p.X.ToString (CultureInfo.InvariantCulture))}={p.Y}")),
				_ => s.GetType ().Name
			}));
		}

		static string NameOf (Element e)
		{
			for (var p = e; p != null; p = p.Parent)
				if (NameScope.GetNameScope (p) is NameScope scope && NameOfMethod.Invoke (scope, new object[] { e }) is string name)
					return name;
			return null;
		}

		/// <summary>The label beside a control: the nearest one before it in its layout (for a switch also after it).</summary>
		static string LabelOf (Element e)
		{
			if (!(e.Parent is Layout<View> layout) || !(e is View view))
				return null;
			var kids = layout.Children;
			int i = kids.IndexOf (view);
			var near = kids.Take (i).Reverse ();
			if (e is Switch)
				near = near.Concat (kids.Skip (i + 1));
			return near.OfType<Label> ().Where (l => l.IsVisible).Select (l => l.Text).FirstOrDefault (t => !string.IsNullOrWhiteSpace (t));
		}

		void Target (string kind, Action<string> act, params string[] keys) =>
			_targets.Add ((kind, keys.Where (k => !string.IsNullOrWhiteSpace (k)).Select (k => k.Trim ()).ToArray (), act));

		Action<string> Find (string kind, string key)
		{
			if (_dialogs.Count > 0 || _camera != null)
				throw new PhoneException ("Erst die offene Meldung beantworten oder die Kamera schließen (answer, photo oder back)");
			Render ();
			var all = _targets.Where (t => t.Kind == kind).ToList ();
			var hit = all.FirstOrDefault (t => t.Keys.Any (k => string.Equals (k, key, StringComparison.OrdinalIgnoreCase)));
			if (hit.Act == null)
				hit = all.FirstOrDefault (t => t.Keys.Any (k => k.IndexOf (key, StringComparison.OrdinalIgnoreCase) >= 0));
			return hit.Act ?? throw new PhoneException ($"Kein \"{key}\" für {kind} auf dem Bild");
		}

		/// <summary>
		/// On a phone a tap or input on a disabled control does nothing. Here the command fails
		/// with a message instead.
		/// </summary>
		static T Enabled<T> (T v) where T : VisualElement => v.IsEnabled ? v : throw new PhoneException ("Das Element ist inaktiv");

		static bool OnOff (string v) => v == "on" || v == "an" ? true : v == "off" || v == "aus" ? false : throw new PhoneException ("on oder off");

		static string Before (string a, char c, bool last = false)
		{
			int i = last ? a.LastIndexOf (c) : a.IndexOf (c);
			return i < 0 ? throw new PhoneException ("Eingabe nicht verstanden (help)") : a.Substring (0, i).Trim ();
		}

		static string After (string a, char c, bool last = false) => a.Substring ((last ? a.LastIndexOf (c) : a.IndexOf (c)) + 1).Trim ();

		void Answer (string button)
		{
			var d = _dialogs.FirstOrDefault () ?? throw new PhoneException ("Keine offene Meldung");
			bool Is (string b) => b != null && string.Equals (b, button, StringComparison.OrdinalIgnoreCase);
			if (d is AlertArguments a) {
				if (!Is (a.Accept) && !Is (a.Cancel))
					throw new PhoneException ("Die Meldung hat diesen Knopf nicht");
				a.SetResult (Is (a.Accept));
			} else {
				var s = (ActionSheetArguments) d;
				s.SetResult (s.Buttons.Append (s.Destruction).Append (s.Cancel).FirstOrDefault (Is) ?? throw new PhoneException ("Die Auswahl hat diesen Knopf nicht"));
			}
			_dialogs.Remove (d);
		}

		/// <summary>The camera app: the picture's file comes from the user's "photo" line.</summary>
		public Task<string> OpenCamera ()
		{
			_camera = new TaskCompletionSource<string> (TaskCreationOptions.RunContinuationsAsynchronously);
			return _camera.Task;
		}

		void TakePhoto (string file)
		{
			if (_camera == null)
				throw new PhoneException ("Die Kamera ist nicht offen");
			if (!File.Exists (file))
				throw new PhoneException ("Keine Datei " + file);
			_camera.SetResult (Path.GetFullPath (file));
			_camera = null;
		}

		void Back ()
		{
			if (_dialogs.Count > 0) {
				if (_dialogs [0] is AlertArguments a)
					a.SetResult (false);
				else
					((ActionSheetArguments) _dialogs [0]).SetResult (((ActionSheetArguments) _dialogs [0]).Cancel);
				_dialogs.RemoveAt (0);
				return;
			}
			if (_camera != null) {
				_camera.TrySetCanceled ();
				_camera = null;
				return;
			}
			var modal = App.MainPage.Navigation.ModalStack.LastOrDefault ();
			if (modal != null) {
				if (!modal.SendBackButtonPressed ())
					App.MainPage.Navigation.PopModalAsync ();
			} else if (!App.MainPage.SendBackButtonPressed ())
				Log ("(Nichts mehr zum Zurückgehen; auf dem Telefon ginge die App in den Hintergrund.)");
		}
	}
}
