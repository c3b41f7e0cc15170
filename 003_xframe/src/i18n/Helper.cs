using System.Reflection;
using Xamarin.Forms;

namespace xframe.i18n
{
	/// <summary>
	/// Looks a text up in the static property named by the key of the type "Resources" in the app's
	/// SpecificAssembly; an unknown key is returned as it is.
	/// </summary>
	public class Helper
	{
		public string Translate (string key)
		{
			var assembly = (Application.Current as XApp)?.SpecificAssembly;
			foreach (var type in assembly?.GetTypes () ?? new System.Type[0]) {
				if (type.Name != "Resources")
					continue;
				var property = type.GetProperty (key, BindingFlags.Public | BindingFlags.Static);
				if (property != null)
					return (string)property.GetValue (null);
			}
			return key;
		}
	}
}
