using System;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using xframe.Services;

namespace xframe.ViewModel
{
	/// <summary>
	/// Base for service classes: gives access to the running app and the network state. Dispose
	/// does nothing, so the using blocks release nothing.
	/// </summary>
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
				// Null when the current application is not an XApp.
				return Xamarin.Forms.Application.Current as  XApp;
			}
		}

		public bool IsInternetReachable
		{
			get
			{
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

		#region IDisposable implementation

		public void Dispose ()
		{
		}
		#endregion

	}
}
