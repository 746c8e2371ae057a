using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using caldaZo.Common.library.models;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace caldaZo.Common.library.logic
{
    /// <summary>
    /// Calls to the auction site's API. Every request goes through one shared HttpClient and
    /// carries the signed-in user's token when there is one.
    /// </summary>
    public static class Api
    {
        /// <summary>
        /// Outcome of a sign-in.
        /// </summary>
        public enum SigninAuthResponse
        {
            SigninAuthSuccess,
            InvalidCreds,
            Error
        }

        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Sends a request and returns the server's response as it is. For GET the args become
        /// the query string (url?name=value&amp;...; null values are left out); for the other
        /// methods they are sent as a JSON body. The bearer token is added while one is stored.
        /// </summary>
        public static async Task<HttpResponseMessage> SendRequestAsync(HttpMethod method, string url, object args = null)
        {
            if (method == HttpMethod.Get && args != null)
            {
                string query = string.Join("&", JObject.FromObject(args).Properties()
                    .Where(p => p.Value.Type != JTokenType.Null)
                    .Select(p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(Convert.ToString(((JValue)p.Value).Value, CultureInfo.InvariantCulture))));

                if (query.Length > 0)
                {
                    url += (url.Contains("?") ? "&" : "?") + query;
                }
            }

            var request = new HttpRequestMessage(method, url);

            if (!string.IsNullOrWhiteSpace(Settings.AuthToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AuthToken);
            }

            if (method != HttpMethod.Get && args != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(args), Encoding.UTF8, "application/json");
            }

            return await client.SendAsync(request);
        }

        /// <summary>
        /// Signs in at the auth API with the given User/Pass/SiteId, or, called bare, again with
        /// the stored username and password (to renew the token and the transfer token). On
        /// success the token, its expiry, the transfer token, the login ID and the display name
        /// are stored in Settings, and the username that signed in is kept for the sign-in form.
        /// </summary>
        public static async Task<SigninAuthResponse> LoginOrReAuth(Dictionary<string, string> args = null)
        {
            try
            {
                if (args == null)
                {
                    args = new Dictionary<string, string>()
                    {
                        { "User", Settings.LoginUsernameStored },
                        { "Pass", Settings.LoginPassword },
                        { "SiteId", App.ApplicationSetting.AppBranded.SiteID.ToString() }
                    };
                }

                var response = await SendRequestAsync(HttpMethod.Post, App.ApplicationSetting.AppEndpoints.AuthAPI, args);

                if (response.IsSuccessStatusCode)
                {
                    SigninResponse signinResponse = JsonConvert.DeserializeObject<SigninResponse>(await response.Content.ReadAsStringAsync());
                    Settings.AuthToken = signinResponse.AuthToken;
                    Settings.LoginUsername = signinResponse.DisplayName;
                    Settings.AuthTokenExpires = DateTime.UtcNow.AddMilliseconds(signinResponse.RefreshPeriodMS);
                    Settings.LoginID = signinResponse.UniqueId.ToString();
                    Settings.TransferToken = signinResponse.TransferToken;
                    Settings.LoginUsernameStored = args["User"];

                    return SigninAuthResponse.SigninAuthSuccess;
                }

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return SigninAuthResponse.InvalidCreds;
                }

                return SigninAuthResponse.Error;
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                return SigninAuthResponse.Error;
            }
        }

        /// <summary>
        /// Asks the server whether this API version (Constants.Api_Version) is still supported.
        /// When it is, App.MaintenanceMode is set from the answer and true is returned; an
        /// unsupported version or a failed request returns false.
        /// </summary>
        public static async Task<bool> CheckVersion()
        {
            try
            {
                var response = await SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Config_VersionCheck.Replace("{{version}}", Constants.Api_Version));

                if (response.IsSuccessStatusCode)
                {
                    App.MaintenanceMode = JsonConvert.DeserializeObject<MaintenanceMode>(await response.Content.ReadAsStringAsync());
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                return false;
            }
        }
    }
}
