/*
 * Contracts between view models and navigation: NavigationFrame pushes or pops a view model's page
 * and reports this back through Pushed and Popped. ICredentials carries URL, key and account
 * fields.
 */
using System.Threading.Tasks;

namespace xframe.ViewModel
{
	public interface IViewModel
	{
		Task<bool> LoadModel ();
		bool LoadModelAsync ();
	}

	/// <summary>
	/// What PageViewModel offers a navigator.
	/// </summary>
	public interface INavigatingViewModel
	{
		/// <summary>
		/// NavigationFrame sets this when it creates the page, so the view model can push further
		/// view models itself.
		/// </summary>
		IViewModelNavigation ViewModelNavigation { get; set; }
		void Pushed ();
		void Popped ();
	}

	public interface IViewModelNavigation
	{
		Task PushAsync (INavigatingViewModel viewModel);
		Task PopAsync ();
	}

	public interface ICredentials
	{
		string Url { get; set; }
		string ApiKey { get; set; }
		string UserAccount { get; set; }
		string UserPassword { get; set; }
		string AuthenticatorUsername { get; set; }
		string AuthenticatorPassword { get; set; }
		string UserId { get; set; }
	}
}
