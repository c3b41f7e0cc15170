// Stand-in for RestSharp.Portable (+ RestSharp.Portable.HttpClient, RestSharp.Portable.Authenticators): real HTTP
// through System.Net.Http; bodies as JSON with Newtonsoft.Json; a non-2xx status is returned, not thrown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RestSharp.Portable
{
	/// <summary>
	/// Only four verbs exist here, whereas RestSharp's Method enum also has others, such as HEAD
	/// and PATCH.
	/// </summary>
	public enum Method { GET, POST, PUT, DELETE }

	public interface IAuthenticator
	{
		void Authenticate(HttpRequestMessage message);
	}

	public interface IRestResponse
	{
		HttpStatusCode StatusCode { get; }
		string Content { get; }
		byte[] RawBytes { get; }
	}

	public interface IRestResponse<T> : IRestResponse
	{
		T Data { get; }
	}

	public class RestResponse<T> : IRestResponse<T>
	{
		public HttpStatusCode StatusCode { get; set; }
		public string Content { get; set; }
		public byte[] RawBytes { get; set; }
		public T Data { get; set; }
	}

	public class RestRequest
	{
		public RestRequest(Method method)
		{
			Method = method;
		}

		public Method Method { get; }
		public string Body { get; private set; }
		public List<KeyValuePair<string, string>> Parameters { get; } = new List<KeyValuePair<string, string>>();
		public List<KeyValuePair<string, string>> Headers { get; } = new List<KeyValuePair<string, string>>();

		public RestRequest AddBody(object obj)
		{
			Body = JsonConvert.SerializeObject(obj);
			return this;
		}

		public RestRequest AddJsonBody(object obj) => AddBody(obj);

		/// <summary>A query parameter on GET, a form field otherwise.</summary>
		public RestRequest AddParameter(string name, object value)
		{
			Parameters.Add(new KeyValuePair<string, string>(name, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));
			return this;
		}

		public RestRequest AddHeader(string name, string value)
		{
			Headers.Add(new KeyValuePair<string, string>(name, value));
			return this;
		}
	}
}

namespace RestSharp.Portable.Authenticators
{
	public class HttpBasicAuthenticator : IAuthenticator
	{
		readonly string _user, _password;

		public HttpBasicAuthenticator(string username, string password)
		{
			_user = username;
			_password = password;
		}

		public void Authenticate(HttpRequestMessage message)
		{
			message.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(_user + ":" + _password)));
		}
	}
}

namespace RestSharp.Portable.HttpClient
{
	public class RestClient
	{
		static readonly System.Net.Http.HttpClient Http = new System.Net.Http.HttpClient();

		public RestClient(Uri baseUrl)
		{
			BaseUrl = baseUrl;
		}

		public RestClient(string baseUrl) : this(new Uri(baseUrl)) { }

		public Uri BaseUrl { get; }
		public IAuthenticator Authenticator { get; set; }

		public async Task<IRestResponse> Execute(RestRequest request) => await Send<object>(request, false);

		public async Task<IRestResponse<T>> Execute<T>(RestRequest request) => await Send<T>(request, true);

		async Task<RestResponse<T>> Send<T>(RestRequest request, bool deserialize)
		{
			var url = BaseUrl;
			var isGet = request.Method == Method.GET;
			if (isGet && request.Parameters.Count > 0)
				url = new Uri(url.AbsoluteUri + (url.Query.Length > 0 ? "&" : "?") + string.Join("&", request.Parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? ""))));
			using (var message = new HttpRequestMessage(new HttpMethod(request.Method.ToString()), url))
			{
				if (request.Body != null)
					message.Content = new StringContent(request.Body, Encoding.UTF8, "application/json");
				else if (!isGet && request.Parameters.Count > 0)
					message.Content = new FormUrlEncodedContent(request.Parameters);
				foreach (var h in request.Headers)
					message.Headers.TryAddWithoutValidation(h.Key, h.Value);
				Authenticator?.Authenticate(message);
				using (var response = await Http.SendAsync(message).ConfigureAwait(false))
				{
					var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					var result = new RestResponse<T> { StatusCode = response.StatusCode, RawBytes = bytes, Content = Encoding.UTF8.GetString(bytes) };
					if (deserialize && result.Content.Length > 0)
					{
						// A body that is not JSON of T (e.g. a PDF) leaves Data at its default.
						try { result.Data = JsonConvert.DeserializeObject<T>(result.Content); }
						catch (JsonException) { }
					}
					return result;
				}
			}
		}
	}
}
