/*
 * A single shared instance holds login data and server DTOs on top of the XApp key-value store.
 * The Anschlussnutzer and Vertraege getters deserialize stored JSON on first access and keep the
 * result; their setters serialize and persist at once, then update the cache. ShowLogin and
 * SavePassword read the store again on every get. ClearDatabase wipes the two DTO entries and
 * their caches. The DTO getters return null when Application.Current is not an xframe.XApp, while
 * the other members use app directly.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using xframe;
using Xamarin.Forms;
using xframe.ViewModel;
using Energie.Model;

namespace Energie.Model
{
	public class StateObject
	{
		private StateObject()
		{
		}

		/// <summary>
		/// Created eagerly, and the private constructor keeps it the only instance.
		/// </summary>
		public static readonly StateObject Instance = new StateObject();

		AnschlussnutzerDto _Anschlussnutzer = null;
		public AnschlussnutzerDto Anschlussnutzer
		{
			get
			{
				// The store is read only while the cache is empty. Once loaded, later changes to
				// the stored JSON are not seen until the setter or ClearDatabase resets the field.
				if (_Anschlussnutzer == null)
				{
					if (app != null)
					{
						var js = app.GetValue(Constants.ANSCHLUSSNUTZER_DTO);
						if (string.IsNullOrEmpty(js) == false)
						{
							_Anschlussnutzer = JsonConvert.DeserializeObject<AnschlussnutzerDto>(js);
						}
						else
						{
							// A missing or empty entry is not cached, so the next get tries the
							// store again.
							return null;
						}

					}
					else
					{
						return null;
					}
				}
				return _Anschlussnutzer;
			}
			set
			{
				// A null value is serialized as the text "null", which the getter later
				// deserializes back to null.
				var js = JsonConvert.SerializeObject(value);
				app.SaveKeyValuePair(Constants.ANSCHLUSSNUTZER_DTO, js);
				_Anschlussnutzer = value;
			}
		}

		/// <summary>
		/// Writes the cached object again after callers have changed it in place. It does nothing
		/// when nothing is cached, even if the store holds data that was never loaded.
		/// </summary>
		public void SaveAnschlussNutzer()
		{
			if (_Anschlussnutzer != null)
			{
				var js = JsonConvert.SerializeObject(_Anschlussnutzer);
				app.SaveKeyValuePair(Constants.ANSCHLUSSNUTZER_DTO, js);
			}
		}

		List<VertragsDto> _Vertraege = null;
		public List<VertragsDto> Vertraege
		{
			get
			{
				if (_Vertraege == null)
				{
					if (app != null)
					{
						var js = app.GetValue(Constants.VERTRAG_DTO);
						if (string.IsNullOrEmpty(js) == false)
						{
							_Vertraege = JsonConvert.DeserializeObject<List<VertragsDto>>(js);
						}
						else
						{
							return null;
						}
					}
					else
					{
						return null;
					}
				}
				return _Vertraege;
			}
			set
			{
				var js = JsonConvert.SerializeObject(value);
				app.SaveKeyValuePair(Constants.VERTRAG_DTO, js);
				_Vertraege = value;
			}
		}

		string _UserAccount = null;
		public string UserAccount
		{
			get
			{
				// An empty cached value counts as missing, so the store is read on each get until
				// a non-empty value turns up.
				if (string.IsNullOrEmpty(_UserAccount))
				{
					_UserAccount = app.GetValue(Constants.USER);
				}
				return _UserAccount;
			}
			set
			{
				app.SaveKeyValuePair(Constants.USER, value);
				_UserAccount = value;
			}
		}

		string _UserPassword = null;
		public string UserPassword
		{
			get
			{
				if (string.IsNullOrEmpty(_UserPassword))
				{
					_UserPassword = app.GetValue(Constants.PASSWORD);
				}
				return _UserPassword;
			}
			set
			{
				app.SaveKeyValuePair(Constants.PASSWORD, value);
				_UserPassword = value;
			}
		}

		bool _ShowLogin = false;
		public bool ShowLogin
		{
			// The result is true unless SavePassword is true and a value is stored. For example,
			// with SavePassword false and "False" stored, it still returns true. bool.Parse
			// accepts the "True"/"False" text written by the setter and throws on anything else.
			get
			{
				var value = app.GetValue(Constants.SHOW_LOGIN);

				var saved = SavePassword;
				_ShowLogin = true;

				if (saved)
				{
					if (string.IsNullOrEmpty(value) == false)
					{
						_ShowLogin = bool.Parse(value);
					}
				}

				return _ShowLogin;
			}
			set
			{
				app.SaveKeyValuePair(Constants.SHOW_LOGIN, value.ToString());
				_ShowLogin = value;
			}
		}

		bool _SavePassword = false;
		public bool SavePassword
		{
			get
			{
				// The field is overwritten on every get, so it never acts as a cache.
				var value = app.GetValue(Constants.SAVE_PASSWORD);
				_SavePassword = false;
				if (string.IsNullOrEmpty(value) == false)
				{
					_SavePassword = Boolean.Parse(value);
				}

				return _SavePassword;
			}
			set
			{
				app.SaveKeyValuePair(Constants.SAVE_PASSWORD, value.ToString());
				_SavePassword = value;
			}
		}

		public void ClearDatabase()
		{
			// Writes null entries, which the DTO getters treat as missing. Account, password and
			// the two flags are left untouched.
			app.SaveKeyValuePair(Constants.ANSCHLUSSNUTZER_DTO, null);
			app.SaveKeyValuePair(Constants.VERTRAG_DTO, null);
			_Anschlussnutzer = null;
			_Vertraege = null;
		}

		xframe.XApp app
		{
			get
			{
				// The as-cast yields null when the current application is not an xframe.XApp.
				return Xamarin.Forms.Application.Current as xframe.XApp;
			}
		}
	}
}
