/*
 * Holds the list of fairs and keeps them, their contacts and their news in step with the backend
 * by two stored versions, one for fairs and one for news. LoadModel fetches synchronously when no
 * fair version exists, otherwise shows the database contents and refreshes in the background. Each
 * fetch asks for the fair list, then for each returned fair asks for news and merges it into one
 * DtoFairs before ApplyUpdates writes it. LoadFromDatabase also deletes fairs whose display period
 * has run out before filling Items.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using xframe.Services;
using xframe.Model;
using SQLite.Net;
using System.Linq;
using System.Collections.Generic;

namespace xframe.ViewModel
{
	public class FairViewModel : PageViewModel, IViewModel
	{

		public FairViewModel ()
		{
		}


		#region Public properties

		private ObservableCollection<Fair> items;

		public ObservableCollection<Fair> Items
		{

			get { return items; }
			set
			{

				items = value;

				OnPropertyChanged ("Items");
			}

		}


		/// <summary>
		/// Zero when no fair version is stored yet, which LoadModel treats as a first run.
		/// </summary>
		public int Version
		{

			get
			{

				Property version_property = App.Connection.Table<Property> ().Where (o => o.Name.Equals ("version_fairs")).FirstOrDefault ();

				if (version_property == null)
					return 0;

				return int.Parse (version_property.Value);
			}
		}
		/// <summary>
		/// News is versioned apart from fairs, so news can be fetched incrementally even on a first
		/// fair fetch.
		/// </summary>
		public int NewsVersion
		{

			get
			{

				Property version_property = App.Connection.Table<Property> ().Where (o => o.Name.Equals ("version_news")).FirstOrDefault ();

				if (version_property == null)
					return 0;

				return int.Parse (version_property.Value);
			}
		}

		#endregion

		/// <summary>
		/// Always returns true, also when the fair request yields null; in that case no news is
		/// fetched and nothing is written. News is fetched only for fairs present in this answer.
		/// </summary>
		public async Task<bool> GetRemoteUpdates (int lastKnownVersion, int lastKnownNewsVersion)
		{
			using (FairService svc = new FairService ())
			{
				DtoFairs dto = await svc.RequestData (lastKnownVersion);

				if (dto == null)
					return true;

				using (var newsSvc = new NewsService ())
				{
					foreach (var fair in dto.Fairs)
					{
						DtoNews dtoNews = await newsSvc.RequestData (fair.Id, lastKnownNewsVersion); 
						if (dtoNews != null)
						{
                            if (dto.News == null)
                                dto.News = new List<FairsNews>();
							dto.News.AddRange (dtoNews.News);
						}
					}
				}

				ApplyUpdates (dto);
			}

			return true;
		}

		public void GetRemoteUpdatesAsync (int lastKnownVersion, int lastKnownNewsVersion)
		{
			using (FairService svc = new FairService ())
			{
				Task<DtoFairs> request = svc.RequestData (lastKnownVersion);
				request.ContinueWith ((t) =>
					{
						// The lambda is async because the news requests are awaited on the main
						// thread; it then applies, reloads Items and sends FairDataChanged, also
						// when dto was null.
						Device.BeginInvokeOnMainThread (async () =>
							{
								var dto = request.Result;
								if (dto != null)
								{
									using (var newsSvc = new NewsService ())
									{
										foreach (var fair in dto.Fairs)
										{
											var dtoNews = await newsSvc.RequestData (fair.Id, lastKnownNewsVersion); 
											if (dtoNews != null)
											{
												if (dto.News == null)
													dto.News = new List<FairsNews>();
												dto.News.AddRange (dtoNews.News);
											}
										}
									}
								}
								ApplyUpdates (dto);

								LoadFromDatabase ();

								MessagingCenter.Send (new Notification (), "FairDataChanged");
							});
					});
			}
		}
		#region implemented abstract members of PageViewModel

		public override void Popped ()
		{
			base.Popped ();
		}

		#endregion
		#region IViewModel implementation

		public async Task<bool> LoadModel ()
		{
			bool initial = (Items == null);

			if (initial)
			{
				IsLoading = true; 
			}

			// Both versions are read once here so the fetch and the check use the same values.
			int lastKnownVersion = Version;
			int lastKnownNewsVersion = NewsVersion;

			// On a first run the data must be in the database before LoadFromDatabase; otherwise
			// the stored data is shown at once and the refresh follows.
			if (lastKnownVersion == 0)
			{
				await GetRemoteUpdates (0, lastKnownNewsVersion); 
				LoadFromDatabase ();
			} else
			{
				LoadFromDatabase ();
				GetRemoteUpdatesAsync (lastKnownVersion, lastKnownNewsVersion); 
			}

			if (initial)
			{
				IsLoading = false; 
			}

			// Sent after Items is filled in both branches, though in the second one the background
			// update may still replace it.
			MessagingCenter.Send (this, "FairCollectionChanged");

			return true;
		}

		public bool LoadModelAsync ()
		{
			return false;
		}

		#endregion


		#region Command behaviour 

		protected override void OnItemSelected (object parameter)
		{


		}

		#endregion

		#region Database Management

		/// <summary>
		/// Fairs and their contacts are written first and the fair version stored, then news and
		/// the news version, each set keeping the highest V it saw, e.g. fairs with V 4 and 9 store
		/// "9" as version_fairs.
		/// </summary>
		private void ApplyUpdates (DtoFairs dto)
		{
			if (dto == null)
				return;
			try
			{

				int maxVersionNumber = 0;

				foreach (var fair in dto.Fairs)
				{
					maxVersionNumber = Math.Max (fair.V, maxVersionNumber);

					App.Connection.InsertOrReplace (fair);
					foreach (var contact in fair.Contacts)
					{
						// Contacts are read back by IdFair, so each is stamped with its fair's id.
						contact.IdFair = fair.Id; 
						App.Connection.InsertOrReplace (contact);
					}
				}

				if (maxVersionNumber > 0)
				{
					Property version_property = App.Connection.Table<Property> ().Where (o => o.Name.Equals ("version_fairs")).FirstOrDefault (); 
					if (version_property == null)
						version_property = new Property{ Name = "version_fairs" };
					version_property.Value = maxVersionNumber.ToString (); 
					App.Connection.InsertOrReplace (version_property);
				}

				maxVersionNumber = 0;
				foreach (var news in dto.News)
				{
					maxVersionNumber = Math.Max (news.V, maxVersionNumber);
					App.Connection.InsertOrReplace (news);
				}

				if (maxVersionNumber > 0)
				{
					Property version_property = App.Connection.Table<Property> ().Where (o => o.Name.Equals ("version_news")).FirstOrDefault (); 
					if (version_property == null)
						version_property = new Property{ Name = "version_news" };
					version_property.Value = maxVersionNumber.ToString (); 
					App.Connection.InsertOrReplace (version_property);
				}


			} catch (Exception ex)
			{
				// Database is locked but shouldn't happen anyway ...
			}
		}

		private void LoadFromDatabase ()
		{
			// Aussortieren, was nicht mehr angezeigt werden sollte 
			var fairs = App.Connection.Table<Fair> ().Where (o => o.Deleted == 0 && o.RemoveAfter > 0).ToList ();
			if (fairs != null)
			{
				// Seconds since the Unix epoch in UTC, the same unit the comparison expects for
				// DateTo.
				TimeSpan ts = DateTime.UtcNow - new DateTime (1970, 1, 1, 0, 0, 0);
				int secondsSinceUnix = (int)ts.TotalSeconds;
				foreach (var fair in fairs)
				{
					// RemoveAfter counts days past DateTo; e.g. DateTo 1,000,000 with RemoveAfter
					// 2 is removed once the clock passes 1,172,800 seconds. Fairs with RemoveAfter
					// 0 are never selected, so they are kept.
					if (fair.DateTo + (86400 * fair.RemoveAfter) < secondsSinceUnix)
					{
						// Delete it
						App.Connection.Delete (fair);


					}
				}
			}

			// Queried again after the purge so deleted fairs are gone; contacts and news replace
			// the lists on each fair object.
			var dbFairs = App.Connection.Table<Fair> ().Where (o => o.Deleted == 0).OrderBy (o => o.Date).ToList ();
			Items = new ObservableCollection<Fair> ();
			foreach (var fair in dbFairs)
			{
				var contacts = App.Connection.Table<FairsContactsInfo> ().Where (f => f.IdFair == fair.Id);
				fair.Contacts = new List<FairsContactsInfo> (contacts);

				var news = App.Connection.Table<FairsNews> ().Where (f => f.IdFair == fair.Id);
				fair.News = new List<FairsNews> (news);

				this.Items.Add (fair);
			}
		}
		#endregion

	}

}
