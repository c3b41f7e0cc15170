/*
 * WebView subclass that adds a string Uri property, null by default, stored through UriProperty so
 * data binding can set it.
 */
using Xamarin.Forms;

namespace xframe.View
{
    public class DocumentView : WebView
    {

        public string Uri
        {
            get { return (string) GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public static readonly BindableProperty UriProperty =
                        BindableProperty.Create("Uri",
                        typeof(string),
                        typeof(DocumentView),
                        default(string));
    }
}
