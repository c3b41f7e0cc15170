/*
 * Small item types for lists and menus: a group divider marker, an image item that reads a local
 * file through the platform service, menu entries with a title, a line-break mode and an optional
 * view model, a titled observable collection for grouped lists, and a plain credentials holder.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace xframe.ViewModel
{
	#region ListItemGroupDivider

	public class ListItemGroupDivider
	{
		public ListItemGroupDivider ()
		{

		}

	}

	#endregion

	#region ListItemImage

	public class ListItemImage
	{
		private string _Uri;

		public string Uri
		{
			get
			{
				return _Uri; 
			}
			set
			{
				_Uri = value; 
			}
		}

		private System.IO.MemoryStream _Stream;

		/// <summary>
		/// Each read goes to the platform service and loads the whole file again; null when Uri is
		/// empty or the file does not exist.
		/// </summary>
		public ImageSource Source
		{
			get
			{
				if (!string.IsNullOrEmpty (Uri))
				{
					var platformService = Xamarin.Forms.DependencyService.Get<IPlatformService> ();

					if (platformService.FileExists (Uri))
					{
						byte[] data = platformService.ReadAllBytes (Uri); 
						_Stream = new System.IO.MemoryStream (data);

						// The factory hands out a fresh stream over the data on each call, so the
						// image can be loaded again.
						return Xamarin.Forms.ImageSource.FromStream (() => { return new System.IO.MemoryStream (data); });
					}

					return null;
				}
				return null;
			}
		}
	}

	#endregion

	#region ListItemMenu

	public class ListItemMenu
	{
		private string _Title;

		public PageViewModel ViewModel
		{
			get;
			set;
		}

		public string Title
		{
			get
			{
				return _Title; 
			}
			set
			{
				_Title = value; 
			}
		}

		private LineBreakMode _LineBreakMode;

		public LineBreakMode LineBreakMode
		{
			get
			{
				return _LineBreakMode; 
			}
			set
			{
				_LineBreakMode = value; 
			}

		}

		public ListItemMenu (string title)
		{
			Title = title; 

			// Titles default to a single line; ListItemHyperMenu inherits this through the base
			// constructor.
			LineBreakMode = LineBreakMode.NoWrap; 
		}
	}

	#endregion

	#region ListItemHyperMenu

	public class ListItemHyperMenu : ListItemMenu
	{
		public ListItemHyperMenu (string title)
			: base (title)
		{

		}
	}

	#endregion

	#region ListItemCollection

	public class ListItemCollection : ObservableCollection<Object>
	{
		public string Title
		{
			get;
			private set;
		}

		/// <summary>
		/// Gives the same value as Title under a second name.
		/// </summary>
		public string GroupTitle
		{
			get{ return this.Title; }
		}

		/// <summary>
		/// Title can only be set here, so a collection keeps the title it was created with.
		/// </summary>
		public ListItemCollection (string title = null)
		{
			Title = title;
		}

	}
	#endregion
	#region Credentials Model
	public class Credentials : xframe.ViewModel.ICredentials
	{
		public string Url { get; set; }

		public string ApiKey { get; set; }

		public string UserAccount { get; set; }

		public string UserPassword { get; set; }

		public string AuthenticatorUsername { get; set; }

		public string AuthenticatorPassword { get; set; }

		public string UserId { get; set; }
	}
	#endregion

}
