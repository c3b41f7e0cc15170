// Stand-in for the Toasts plugin (Plugin.Toasts): types only, the phone host implements IToastNotificator.
using System;
using System.Threading.Tasks;

namespace Plugin.Toasts
{
	public enum ToastNotificationType { Info, Success, Error, Warning }

	public interface IToastNotificator
	{
		Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration);
	}
}
