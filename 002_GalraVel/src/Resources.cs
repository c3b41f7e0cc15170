namespace GalraVel
{
	/// <summary>
	/// Texts that xframe.i18n.Helper.Translate looks up by key.
	/// </summary>
	public static class Resources
	{
		public static string ONE_MOMENT_PLEASE => "Einen Moment bitte...";
		public static string YOU_ARE_CUSTOMER => "Sie sind jetzt unser Kunde.";
		public static string YOU_ARE_NO_LONGER_CUSTOMER => "Sie sind nicht mehr unser Kunde.";
	}
}
