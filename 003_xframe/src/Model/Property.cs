using SQLite.Net.Attributes;

namespace xframe.Model
{
	/// <summary>
	/// A stored setting; the name is the key.
	/// </summary>
	public class Property
	{
		[PrimaryKey]
		public string Name { get; set; }
		public string Value { get; set; }
	}
}
