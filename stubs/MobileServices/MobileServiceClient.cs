// Stand-in for the Azure Mobile Services client (not the real SDK): the "service" is a folder of JSON table files.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceClient
    {
        private readonly TableStore store;

        /// <summary>applicationUrl is the data folder: a plain path or a file:// URL.</summary>
        public MobileServiceClient(string applicationUrl, string applicationKey)
        {
            // applicationKey is ignored here, while the real client sends it with each request to
            // the service at applicationUrl.
            store = new TableStore(TableStore.ResolveFolder(applicationUrl));
        }

        public MobileServiceUser CurrentUser { get; set; }

        public IMobileServiceTable<T> GetTable<T>()
        {
            return new MobileServiceTable<T>(store);
        }

        public Task<T> InvokeApiAsync<T>(string apiName, HttpMethod method, IDictionary<string, string> parameters)
        {
            return TableStore.Run(() => CustomApis.Invoke(store, apiName, parameters).ToObject<T>(TableStore.Serializer));
        }

        /// <summary>The body's fields are read as the API's arguments, beside the parameters.</summary>
        public Task<U> InvokeApiAsync<T, U>(string apiName, T body, HttpMethod method, IDictionary<string, string> parameters)
        {
            return TableStore.Run(() =>
            {
                var args = new Dictionary<string, string>(parameters ?? new Dictionary<string, string>());
                // The real client sends the body as JSON request content; here its fields become
                // arguments, overriding a parameter of the same name, and the HTTP method is
                // ignored in both overloads.
                foreach (JProperty field in JObject.FromObject(body, TableStore.Serializer).Properties())
                {
                    args[field.Name] = (string)field.Value;
                }
                return CustomApis.Invoke(store, apiName, args).ToObject<U>(TableStore.Serializer);
            });
        }

        /// <summary>
        /// Sign-in stand-in: reads TODOXAML_&lt;PROVIDER&gt;_PROFILE (a JSON object with an "id"),
        /// e.g. TODOXAML_FACEBOOK_PROFILE; unset or empty means the user cancelled.
        /// </summary>
        public Task<MobileServiceUser> LoginAsync(MobileServiceAuthenticationProvider provider)
        {
            return TableStore.Run(() =>
            {
                string variable = "TODOXAML_" + provider.ToString().ToUpperInvariant() + "_PROFILE";
                string json = Environment.GetEnvironmentVariable(variable);
                if (string.IsNullOrWhiteSpace(json))
                {
                    throw new InvalidOperationException("Authentication was cancelled by the user.");
                }
                JObject profile = JObject.Parse(json);
                string id = (string)profile["id"];
                if (string.IsNullOrEmpty(id))
                {
                    throw new InvalidOperationException(variable + " has no \"id\".");
                }
                var user = new MobileServiceUser(provider + ":" + id);
                user.MobileServiceAuthenticationToken = (string)profile["token"] ?? Guid.NewGuid().ToString("N");
                CurrentUser = user;
                return user;
            });
        }

        public void Logout()
        {
            CurrentUser = null;
        }
    }

    public class MobileServiceUser
    {
        public MobileServiceUser(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; set; }

        public string MobileServiceAuthenticationToken { get; set; }
    }

    public enum MobileServiceAuthenticationProvider
    {
        MicrosoftAccount,
        Google,
        Twitter,
        Facebook,
        WindowsAzureActiveDirectory
    }

    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message) : base(message)
        {
        }
    }

    public static class CurrentPlatform
    {
        public static void Init()
        {
        }
    }
}
