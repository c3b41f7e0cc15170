using System.Threading.Tasks;
using SQLite.Net;

namespace xframe
{
	/// <summary>
	/// The device side, implemented by the platform head and registered in the DependencyService.
	/// </summary>
	public interface IPlatformService
	{
		string AppVersion { get; }
		string DeviceId { get; }
		string DeviceName { get; }
		string DeviceModel { get; }
		string OSVersion { get; }
		bool IsInternetReachable ();
		bool FileExists (string filename);
		byte[] ReadAllBytes (string filename);
		void WriteAllBytes (string filename, byte[] bytes);
		string GetFullFileName (string filename);
		Task OpenPDF (string filename);
	}

	public interface ISQLite
	{
		SQLiteConnection GetConnection ();
	}
}
