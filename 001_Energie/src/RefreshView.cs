/*
 * Empty content page; its constructor sets no content or bindings.
 */
using Xamarin.Forms;

namespace Energie
{
	public class RefreshView : ContentPage
	{
		public RefreshView()
		{


		}


	}

}
