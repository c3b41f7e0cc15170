// Stand-in for the Xamarin.Forms Android platform head (Forms.Init and the activity): the phone's
// main thread, Device.PlatformServices, system resources and the store of Application.Properties.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
	/// <summary>The main thread: runs posted work in order, with itself as SynchronizationContext.</summary>
	public class MainLoop : SynchronizationContext
	{
		readonly BlockingCollection<Action> _queue = new BlockingCollection<Action> ();
		public readonly Thread Thread;
		public long Done;
		int _busy;

		public MainLoop (Action<Exception> onError)
		{
			Thread = new Thread (() => {
				SetSynchronizationContext (this);
				foreach (var work in _queue.GetConsumingEnumerable ()) {
					_busy = 1;
					try { work (); } catch (Exception e) { onError (e); }
					Interlocked.Increment (ref Done);
					_busy = 0;
				}
			}) { IsBackground = true, Name = "main" };
			Thread.Start ();
		}

		public bool Idle => _queue.Count == 0 && _busy == 0;

		public override void Post (SendOrPostCallback d, object state)
		{
			// After Stop (the app was closed) its late work is dropped, as with a killed process.
			try { _queue.Add (() => d (state)); } catch (InvalidOperationException) { }
		}

		public override void Send (SendOrPostCallback d, object state) => Invoke (() => { d (state); return 0; });

		public override SynchronizationContext CreateCopy () => this;

		public T Invoke<T> (Func<T> f)
		{
			if (Thread.CurrentThread == Thread)
				return f ();
			var done = new TaskCompletionSource<T> (TaskCreationOptions.RunContinuationsAsynchronously);
			Post (_ => { try { done.SetResult (f ()); } catch (Exception e) { done.SetException (e); } }, null);
			return done.Task.GetAwaiter ().GetResult ();
		}

		public void Invoke (Action a) => Invoke (() => { a (); return 0; });

		public void Stop () => _queue.CompleteAdding ();
	}

	class PlatformServices : IPlatformServices
	{
		readonly MainLoop _main;
		readonly Action<string> _log;
		static readonly HttpClient Http = new HttpClient ();

		public PlatformServices (MainLoop main, Action<string> log) { _main = main; _log = log; }

		public bool IsInvokeRequired => Thread.CurrentThread != _main.Thread;
		public string RuntimePlatform => Device.Android;
		/// <summary>
		/// Always Light here, whereas Android reports the system's dark or light setting.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;
		public void BeginInvokeOnMainThread (Action action) => _main.Post (_ => action (), null);
		public void StartTimer (TimeSpan interval, Func<bool> callback) =>
			_main.Post (async _ => { do await Task.Delay (interval); while (callback ()); }, null);
		public Ticker CreateTicker () => new LoopTicker ();
		public Assembly[] GetAssemblies () => AppDomain.CurrentDomain.GetAssemblies ();
		public string GetHash (string input) => GetMD5Hash (input);
		public string GetMD5Hash (string input) => Convert.ToHexString (MD5.HashData (Encoding.UTF8.GetBytes (input))).ToLowerInvariant ();
		public Color GetNamedColor (string name) => Color.Default;
		public double GetNamedSize (NamedSize size, Type targetElementType, bool useOldSizes) =>
			size switch { NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Caption => 12, NamedSize.Title => 24, _ => 14 };
		public Task<Stream> GetStreamAsync (Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync (uri, cancellationToken);
		/// <summary>
		/// This stub throws, whereas Android returns the app's isolated storage, so code that uses
		/// it fails here.
		/// </summary>
		public IIsolatedStorageFile GetUserStoreForApplication () => throw new NotSupportedException ();
		public void OpenUriAction (Uri uri) => _log ("Öffnet im Browser: " + uri);
		public void QuitApplication () => _log ("(Die App beendet sich.)");
		/// <summary>
		/// Every view measures 100 by 20 whatever its text or constraints, unlike Android, which
		/// measures the native control.
		/// </summary>
		public SizeRequest GetNativeSize (VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest (new Size (100, 20));

		class LoopTicker : Ticker
		{
			bool _on;
			protected override void EnableTimer ()
			{
				if (_on) return;
				_on = true;
				Device.BeginInvokeOnMainThread (async () => { while (_on) { SendSignals (-1); await Task.Delay (16); } });
			}
			protected override void DisableTimer () => _on = false;
		}
	}

	class SystemResources : ISystemResourcesProvider
	{
		/// <summary>
		/// Empty here, whereas the Android provider fills it with the Device.Styles entries, so
		/// lookups of those style keys find nothing.
		/// </summary>
		public IResourceDictionary GetSystemResources () => new ResourceDictionary ();
	}

	/// <summary>Application.Properties, kept in the data folder as Android keeps them in the app's files.</summary>
	class PropertiesStore : IDeserializer
	{
		readonly string _file;
		readonly DataContractSerializer _serializer = new DataContractSerializer (typeof (Dictionary<string, object>));
		public PropertiesStore (string dataDir) { _file = Path.Combine (dataDir, "PropertyStore.forms"); }

		public Task<IDictionary<string, object>> DeserializePropertiesAsync ()
		{
			if (!File.Exists (_file))
				return Task.FromResult<IDictionary<string, object>> (new Dictionary<string, object> ());
			using (var s = File.OpenRead (_file))
				return Task.FromResult ((IDictionary<string, object>)_serializer.ReadObject (s));
		}

		public Task SerializePropertiesAsync (IDictionary<string, object> properties)
		{
			using (var s = File.Create (_file))
				_serializer.WriteObject (s, new Dictionary<string, object> (properties));
			return Task.CompletedTask;
		}
	}

	/// <summary>Counts HTTP requests in flight, so the host can wait until the app is idle.</summary>
	class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
	{
		public static int Pending;
		static HttpWatch () => DiagnosticListener.AllListeners.Subscribe (new HttpWatch ());
		public static void Init () { }

		public void OnNext (DiagnosticListener listener)
		{
			if (listener.Name == "HttpHandlerDiagnosticListener")
				listener.Subscribe (this);
		}

		public void OnNext (KeyValuePair<string, object> e)
		{
			if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment (ref Pending);
			else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement (ref Pending);
		}

		public void OnCompleted () { }
		public void OnError (Exception error) { }
	}
}
