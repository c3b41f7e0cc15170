using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using xframe.ViewModel;

namespace xframe.Navigation
{
	/// <summary>
	/// Wraps the page registered for a view model ([RegisterViewModel]) in a NavigationPage and
	/// tells the view models when their pages are pushed or popped.
	/// </summary>
	public class NavigationFrame : IViewModelNavigation
	{
		public NavigationFrame (object viewModel, Type pageType)
		{
			Root = new NavigationPage (CreatePage (viewModel, pageType));
			Root.Pushed += (s, e) => (e.Page.BindingContext as INavigatingViewModel)?.Pushed ();
			Root.Popped += (s, e) => (e.Page.BindingContext as INavigatingViewModel)?.Popped ();
		}

		public NavigationPage Root { get; private set; }

		Page CreatePage (object viewModel, Type pageType)
		{
			pageType = pageType ?? viewModel.GetType ().GetTypeInfo ().Assembly.GetTypes ()
				.First (t => t.GetTypeInfo ().GetCustomAttribute<RegisterViewModelAttribute> ()?.ViewModelType == viewModel.GetType ());
			var page = (Page)Activator.CreateInstance (pageType);
			page.BindingContext = viewModel;
			if (viewModel is INavigatingViewModel navigating) {
				navigating.ViewModelNavigation = this;
			}
			return page;
		}

		public Task PushAsync (INavigatingViewModel viewModel)
		{
			return Root.PushAsync (CreatePage (viewModel, null));
		}

		public Task PopAsync ()
		{
			return Root.PopAsync ();
		}
	}
}
