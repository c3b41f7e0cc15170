using System;
using System.Collections.Generic;

namespace xframe
{
	/// <summary>
	/// Sent with the MessagingCenter messages, e.g. "PositionChanged" or "AppDataChanged".
	/// </summary>
	public class Notification
	{
		public object Parameter { get; set; }
	}

	/// <summary>
	/// Sent as "ShowActionSheet"; XApp shows the sheet and hands the chosen button to OnCompleted.
	/// </summary>
	public class ActionSheetMessage
	{
		public ActionSheetMessage ()
		{
			Buttons = new List<string> ();
		}

		public string Title { get; set; }
		public List<string> Buttons { get; set; }
		public event Action<string> OnCompleted;

		public void Complete (string result)
		{
			OnCompleted?.Invoke (result);
		}
	}
}
