using Xamarin.Forms;

namespace xframe.Model
{
	/// <summary>
	/// A file on the server (RemoteFile) and its copy on the device (LocalFile).
	/// </summary>
	public class Document
	{
		public string RemoteFile { get; set; }
		public string LocalFile { get; set; }
		public int FileSize { get; set; }
		public string LocalFullFilename { get; set; }

		public bool LocalFileExists {
			get { return !string.IsNullOrEmpty (LocalFile) && DependencyService.Get<IPlatformService> ().FileExists (LocalFile); }
		}
	}
}
