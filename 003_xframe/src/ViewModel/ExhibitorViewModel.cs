/*
 * Holds one fair's exhibitors, categories and routes for a page and keeps a local database copy in
 * step with the backend by version number. LoadModel fetches everything first when no version is
 * stored, fills the collections from the database, then asks in the background for changes newer
 * than the stored version. ApplyUpdates writes received rows, deletes those flagged Deleted,
 * rebuilds exhibitor-category links and route waypoints, and stores the highest version seen under
 * a per-fair key. SelectedFair must be set before loading, since that key, the queries and the
 * fetches all read it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using xframe.Services;
using xframe.Model;

using System.Linq;
using System.Collections.Generic;

namespace xframe.ViewModel
{
	public class ExhibitorViewModel : PageViewModel, IViewModel
	{
		#region private field 
		/// <summary>
		/// Version, VersionIdentifier, ApplyUpdates and LoadFromDatabase all dereference this, so
		/// it has to be assigned before any of them run.
		/// </summary>
		private Fair _SelectedFair;

		public Fair SelectedFair		{
			get { return _SelectedFair; }
			set { 
				_SelectedFair = value; 
				OnPropertyChanged ("SelectedFair");
			}
		}


		private bool _isLoading;

		public bool IsLoading
		{
			get
			{ 
				return _isLoading; 
			}
			private set
			{

				// Notifies only on a real change; IsRefreshing below notifies on every set.
				if (_isLoading != value)
				{
					_isLoading = value;
					OnPropertyChanged ("IsLoading"); 
				}
			}
		}

		private bool _IsRefreshing;

		public bool IsRefreshing
		{
			get
			{ 
				return _IsRefreshing; 
			}
			set
			{

				_IsRefreshing = value;
				OnPropertyChanged ("IsRefreshing"); 

			}
		}

		private ObservableCollection<Category> _Categories;

		public ObservableCollection<Category> Categories
		{
			get
			{ 
				return _Categories; 
			}
			set
			{

				_Categories = value; 
				OnPropertyChanged ("Categories"); 
			}
		}


		private ObservableCollection<Contact> _contacts;

		public ObservableCollection<Contact> Contacts
		{
			get
			{ 
				return _contacts; 
			}
			set
			{

				_contacts = value; 
				OnPropertyChanged ("Contacts"); 
			}
		}



		private ObservableCollection<Exhibitor> _Exhibitors;

		public ObservableCollection<Exhibitor> Exhibitors
		{
			get
			{ 
				return _Exhibitors; 
			}
			set
			{

				_Exhibitors = value; 
				OnPropertyChanged ("Exhibitors"); 
			}
		}


		private ObservableCollection<Route> _Routen;

		public ObservableCollection<Route> Routen
		{
			get
			{ 
				return _Routen; 
			}
			set
			{

				_Routen = value; 
				OnPropertyChanged ("Routen"); 
			}
		}

		#endregion

		/// <summary>
		/// A null dto, as returned offline or on failure, leaves the database untouched. Rows are
		/// written one by one, so an exception midway keeps the rows already written but skips the
		/// version update at the end.
		/// </summary>
		void ApplyUpdates (DtoExhibitors dto)
		{

			if (dto != null)
			{
				try
				{

					// Each row carries its own version V; the largest across categories,
					// exhibitors and routes becomes the stored version, e.g. V values 3, 7 and 5
					// store "7".
					int maxVersionNumber = 0;

					foreach (var cat in dto.Categories)
					{
						maxVersionNumber = Math.Max (cat.V, maxVersionNumber);

						if (cat.Deleted == 1)
						{
							App.Connection.Delete (cat);
						} else
						{
							App.Connection.InsertOrReplace (cat);
						}
					}

					foreach (var ex in dto.Exhibitors)
					{
						maxVersionNumber = Math.Max (ex.V, maxVersionNumber);

						if (ex.Deleted == 1)
						{
							// Contacts go before the exhibitor row itself; null entries in the
							// list are skipped.
							foreach (var contact in ex.Contacts)
							{
								if (contact != null)
								{
									App.Connection.Delete (contact);
								}
							}
							App.Connection.Delete (ex);
						} else
						{
							App.Connection.InsertOrReplace (ex);
							foreach (var contact in ex.Contacts)
							{
								if (contact != null)
								{
									// Ties each contact to its exhibitor, since LoadFromDatabase
									// finds contacts by IdMaster.
									contact.IdMaster = ex.Id;
									App.Connection.InsertOrReplace (contact);	
								}
							}
						}

						// Links are wiped for every received exhibitor and recreated only for live
						// ones, so the link table always matches the latest CategoryIds list and
						// deleted exhibitors keep no links.
						App.Connection.Execute ("delete from ExhibitorCategory where ExhibitorId=?", ex.Id); 
						if (ex.Deleted == 0)
						{
							foreach (int cid in ex.CategoryIds)
							{
								ExhibitorCategory exCat = new ExhibitorCategory{ CategoryId = cid, ExhibitorId = ex.Id };
								App.Connection.InsertOrReplace (exCat);
							}
						}
					}

					// Map data, including the centre coordinates, is taken only when the payload
					// has at least one route.
					if (dto.Map != null && dto.Map.Routen.Count > 0)
					{
						SelectedFair.AnnotationCenterLatitude = dto.Map.AnnotationCenterLatitude;
						SelectedFair.AnnotationCenterLongitude = dto.Map.AnnotationCenterLongitude;
						
						foreach (var r in dto.Map.Routen)
						{
							maxVersionNumber = Math.Max (r.V, maxVersionNumber);

							if (r.Deleted == 1)
							{
								App.Connection.Delete (r);

							} else
							{
								// Routes are later loaded by IdFair, so each is bound to the
								// selected fair here.
								r.IdFair = SelectedFair.Id; 
								App.Connection.InsertOrReplace (r);
							}

							// remove all way points  from this route 
							App.Connection.Execute ("delete from waypoint where IdRoute=?", r.Id);

							if (r.Deleted == 0)
							{
								foreach (var wp in r.Waypoints)
								{
									// Waypoints are copied into fresh objects and inserted, not
									// replaced, which is why the old ones for the route are
									// deleted first.
									var waypoint = new Waypoint{ Name = wp.Name, Description = wp.Description, Type = wp.Type, IdRoute = r.Id, Latitude = wp.Latitude, Longitude = wp.Longitude };
									App.Connection.Insert (waypoint);

								}
							}
						}
					}

					// Zero means nothing with a version came in, so the stored version stays as it
					// was.
					if (maxVersionNumber > 0)
					{
						// Kann mehr als eine Version vorhanden sein, da die Versionsnummer je Aussteller gezählt wird
						// Aussteller, Firmen, Routen, Routenpunkte, Kategorien
						Property version_property = App.Connection.Table<Property> ().Where (o => o.Name.Equals (VersionIdentifier)).SingleOrDefault (); 
						if (version_property != null)
						{
							version_property.Value = maxVersionNumber.ToString (); 
							App.Connection.Update (version_property);
						} else
						{
							version_property = new Property{ Name = VersionIdentifier, Value = maxVersionNumber.ToString () }; 
							App.Connection.Insert (version_property);
						}
					}

				} catch (Exception ex)
				{
					// Database may be locked but shouldn't happen anyway ...
				}
			}

		}

		/// <summary>
		/// One version per fair, e.g. fair 42 uses "version_exhibitors#42".
		/// </summary>
		private string VersionIdentifier
		{
			get
			{
				return "version_exhibitors#" + SelectedFair.Id;
			}
		}

		public int Version
		{

			get
			{
				// Read from the database on each access; zero when no version has been stored for
				// this fair.
				Property version_property = App.Connection.Table<Property> ().Where (o => o.Name.Equals (VersionIdentifier)).FirstOrDefault ();

				if (version_property == null)
					return 0;
				

				return int.Parse (version_property.Value);
			}
		}

		#region IViewModel implementation

		public virtual async Task<bool> LoadModel ()
		{

			// A first load shows the loading indicator; later loads use the pull-to-refresh
			// indicator instead.
			bool initial = (Exhibitors == null);

			if (initial)
			{
				IsLoading = true; 
			} else
			{
				IsRefreshing = true; 
			}
			// Without a stored version the full data is awaited before the collections are filled,
			// so the first screen is not empty.
			if (Version == 0)
			{
				await GetRemoteUpdates (0);
			} 
			LoadFromDatabase ();
			// Version is read again here, so after a first fetch that stored a version a
			// background request for newer changes starts as well; it does not refill the
			// collections.
			if (Version > 0)
			{
				GetRemoteUpdatesAsync (Version); 
			}

			if (initial)
			{
				IsLoading = false; 
			} else
			{
				IsRefreshing = false; 
			}		


			return true;
		}

		public bool LoadModelAsync ()
		{
			return false;
		}

		#endregion

		#region override for view model popped
		public override void Popped ()
		{
			base.Popped ();
			// Leaving the page triggers a background check for changes; results land in the
			// database only.
			GetRemoteUpdatesAsync (Version);
		}
		#endregion


		void LoadFromDatabase ()
		{

			Categories = new ObservableCollection<Category> ();
			// Categories are loaded for all fairs, ordered by ZZZ, not filtered by SelectedFair.
			var dbCats = App.Connection.Table<Category> ().Select (o => o).OrderBy (o => o.ZZZ).ToList ();
			if (dbCats != null)
			{
				foreach (var item in dbCats)
				{

					Categories.Add (item);
				}
			}

			Exhibitors = new ObservableCollection<Exhibitor> ();
			var dbExhibitors = App.Connection.Table<Exhibitor> ().Where (o => o.Deleted == 0 && o.IdFair == SelectedFair.Id).OrderBy (o => o.Name);
			if (dbExhibitors != null)
			{
				foreach (var o in dbExhibitors.ToList ())
				{

					var contactQuery = App.Connection.Table<Contact> ().Where (contact => contact.IdMaster == o.Id && contact.Deleted == 0);
					// Contacts and category ids are added onto the exhibitor objects just read, so
					// they start from whatever the model objects hold after loading.
					o.Contacts.AddRange (contactQuery);

					var exCats = App.Connection.Table <ExhibitorCategory> ().Where (link => link.ExhibitorId == o.Id).Select (link => link.CategoryId).ToList ();
					foreach (var catId in exCats)
					{
						o.CategoryIds.Add (catId);
					}
					Exhibitors.Add (o);
				}
			}

			Routen = new ObservableCollection<Route> ();
			var dbRouten = App.Connection.Table<Route>().Where (o => o.Deleted == 0 && o.IdFair == SelectedFair.Id);
			foreach (var o in dbRouten.ToList ())
			{
				var dbWp = App.Connection.Table<Waypoint> ().Where (wp => wp.IdRoute == o.Id);
				foreach (var wp in dbWp.ToList ())
				{
					o.Waypoints.Add (wp); 
				}
				Routen.Add (o); 
			}
		}

		/// <summary>
		/// Returns false without a selected fair, otherwise true after applying, even when the
		/// request yielded null.
		/// </summary>
		public async Task<bool> GetRemoteUpdates (int lastKnownVersion)
		{
			if (SelectedFair == null)
				return false;
			
			using (ExhibitorService svc = new ExhibitorService ())
			{
				DtoExhibitors dto = await svc.RequestData (SelectedFair.Id, lastKnownVersion);
				ApplyUpdates (dto);
			}

			return true;
		}

		/// <summary>
		/// Returns at once; the continuation applies the result on the main thread, where the
		/// UI-bound state lives. The collections are not refilled, so the new rows show up only on
		/// a later LoadFromDatabase.
		/// </summary>
		public bool GetRemoteUpdatesAsync (int lastKnownVersion)
		{
			if (SelectedFair == null)
				return false;
			
			using (ExhibitorService svc = new ExhibitorService ())
			{
				Task<DtoExhibitors> request = svc.RequestData (SelectedFair.Id, lastKnownVersion); 
				request.ContinueWith ((t) =>
					{
						Xamarin.Forms.Device.BeginInvokeOnMainThread (() =>
							{
								// The continuation runs after the task has finished, so Result
								// does not block here.
								var dto = request.Result;
								ApplyUpdates (dto);
							});
					});
			}

			return true;
		}
	}


}
