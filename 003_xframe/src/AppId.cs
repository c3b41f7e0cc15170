namespace xframe
{
	/// <summary>
	/// The apps built on xframe; the number goes into the backend URLs.
	/// </summary>
	public enum AppId
	{
		GalraVel = 1
	}
}
