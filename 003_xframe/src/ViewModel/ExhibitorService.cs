/*
 * Sends exhibitor ratings and fetches exhibitor updates for one fair. SetRating first stores the
 * rating on the matching local row, if one exists, then posts it to the backend when online.
 * RequestData builds a versioned URL plus platform, device model and app version form fields and
 * returns the parsed DtoExhibitors, or null when offline or on any failure.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using xframe.Model;
using xframe.Services;
using RestSharp.Portable;
using RestSharp.Portable.HttpClient;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace xframe.ViewModel
{
	public class ExhibitorService : ServiceBase
	{
		/// <summary>
		/// Being async void, the method hands control back at the first await, so callers cannot
		/// wait for the upload or see its outcome; the local row is already updated by then.
		/// </summary>
		public async void SetRating (int fairId, int exhibitorId, int value)
		{
			var exDb = App.Connection.Table<Exhibitor> ().FirstOrDefault (o => o.IdFair == fairId && o.Id == exhibitorId);

			if (exDb != null)
			{
				exDb.Rating = value;
				App.Connection.Update (exDb);

			}

			// The upload runs even when no local row matched the fair and exhibitor ids.
			if (IsInternetReachable)
			{
				string url = string.Format ("https://backend.example/api/xframe/exhibitor/rating/{0}/{1}/{2}/{3}/{4}", (int)App.Id, fairId, exhibitorId, App.DeviceId, value); 
				try
				{
					// Init REST client 
					var client = new RestClient (url);
					var request = new RestRequest (Method.POST);
					await client.Execute<object> (request);

				} catch(Exception ex1)
				{				
				}
			}
		}

		public async Task<DtoExhibitors> RequestData (int fairId, int lastKnownVersion)
		{
			if (!IsInternetReachable)
				return null;

			try
			{
				var platformService = Xamarin.Forms.DependencyService.Get<IPlatformService> ();

				string url = string.Format ("https://backend.example/api/xframe/exhibitors/{0}/{1}/{2}/{3}", (int)App.Id, fairId, App.DeviceId, lastKnownVersion); 
				var parameters = new Dictionary<string, string>
				{
					{ "platform", Xamarin.Forms.Device.OnPlatform("0", "1", "2") },
					{ "agent", platformService.DeviceModel },
					{ "appversion", platformService.AppVersion }
				}; 

				return await Helper.RequestData<DtoExhibitors> (url, RestSharp.Portable.Method.POST, parameters);
			} catch(Exception exc)
			{
				
			}

			return null;
		}
	}
}
