/*
 * Base for the backend services: each service gets the running XApp, an online check through the
 * platform service, an empty Credentials holder created in the constructor, and a shared Helper
 * that sends a RestSharp request and reads a JSON answer into a typed object. Services are used in
 * using blocks, but Dispose releases nothing.
 */
using System;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using xframe.Services;

namespace xframe.ViewModel
{
	public class ServiceBase : IDisposable
	{
		public ServiceBase ()
		{
			Credentials = new xframe.ViewModel.Credentials ();  
		}

		#region Public properties

		public XApp App
		{
			get
			{
				// The as cast gives null when the running application is not an XApp.
				return Xamarin.Forms.Application.Current as  XApp;
			}
		}

		public bool IsInternetReachable
		{
			get
			{
				// The platform service is looked up on each read, so every check reflects the
				// current network state.
				return Xamarin.Forms.DependencyService.Get<IPlatformService> ().IsInternetReachable (); 
			}
		}

		#endregion

		#region Credentails

		public ICredentials Credentials {
			get;
			set;
		}


		#endregion

		#region Request helper

		/// <summary>
		/// Sends the request with the parameters as form fields and the headers, and reads the JSON
		/// answer into T; null when the request fails.
		/// </summary>
		protected static class Helper
		{
			public static async System.Threading.Tasks.Task<T> RequestData<T> (string url, RestSharp.Portable.Method method, System.Collections.Generic.IDictionary<string, string> parameters = null, System.Collections.Generic.IDictionary<string, string> headers = null) where T : class
			{
				try {
					var client = new RestSharp.Portable.HttpClient.RestClient (url);
					var request = new RestSharp.Portable.RestRequest (method);
					// Null parameters or headers become empty dictionaries, so the loops simply
					// add nothing.
					foreach (var p in parameters ?? new System.Collections.Generic.Dictionary<string, string> ()) {
						request.AddParameter (p.Key, p.Value);
					}
					foreach (var h in headers ?? new System.Collections.Generic.Dictionary<string, string> ()) {
						request.AddHeader (h.Key, h.Value);
					}
					var response = await client.Execute<T> (request);
					// Only status 200 yields data; any other status, and any exception, gives
					// null, so callers see the same null as when offline.
					return response.StatusCode == HttpStatusCode.OK ? response.Data : null;
				} catch (Exception) {
					return null;
				}
			}
		}

		#endregion

		#region IDisposable implementation

		public void Dispose ()
		{
		}
		#endregion

	}
}
