/*
 * Base class for the REST services: it stores the credentials it is given and offers shared
 * factories for clients and requests. CreateClient adds HTTP Basic authentication only when
 * AuthenticatorUsername is non-empty. That is separate from the user account sent in query
 * strings.
 */
using System;
using RestSharp.Portable;
using RestSharp.Portable.HttpClient;
using RestSharp.Portable.Authenticators;
using xframe.ViewModel;

namespace Energie
{
    public abstract class EnergieService : ServiceBase
    {
        public EnergieService()
        {
           
        }

        public EnergieService(ICredentials credentials)
        {
            Credentials = credentials;
        }

        public static RestClient CreateClient(ICredentials credentials, Uri url)
        {
            var client = new RestClient(url);
            if (!string.IsNullOrEmpty(credentials.AuthenticatorUsername))
            {
                client.Authenticator = new HttpBasicAuthenticator(credentials.AuthenticatorUsername, credentials.AuthenticatorPassword);
            }
            return client;
        }

        public static RestRequest CreateRequest(Method method)
        {
            return new RestRequest(method);
        }
    }
}
