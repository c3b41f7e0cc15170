/*
 * Empty content page; its constructor sets no content.
 */
using Xamarin.Forms;

namespace Energie
{
	public class LogoutView : ContentPage
	{
		public LogoutView()
		{


		}


	}

}
