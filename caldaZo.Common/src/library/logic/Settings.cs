using System;
using System.Threading.Tasks;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace caldaZo.Common.library.logic
{
    /// <summary>
    /// The app's stored values (sign-in, preferences), kept on the device through the settings
    /// plugin so they last between runs.
    /// </summary>
    public static class Settings
    {
        private static ISettings AppSettings => CrossSettings.Current;

        #region Setting Constants

        private const string LoginUsernameKey = "login_username";
        private const string LoginUsernameStoredKey = "login_username_stored";
        private const string LoginPasswordKey = "login_password";
        private const string LoginIDKey = "login_id";
        private const string AuthTokenKey = "auth_token";
        private const string AuthTokenExpiresKey = "auth_token_expires";
        private const string TransferTokenKey = "transfer_token";
        private const string ItemSortOrderKey = "item_sort_order";
        private const string EnablePreemtiveBiddingKey = "enable_preemtive_bidding";
        private const string IsFirstLaunchKey = "is_first_launch";

        private const string UrlRootDefault = "https://www.auctionsite.example";
        private const string UrlMediaDefault = "https://media.auctionsite.example";

        #endregion

        /// <summary>
        /// The signed-in user's display name (the name bids are shown under); empty when signed
        /// out.
        /// </summary>
        public static string LoginUsername
        {
            get => AppSettings.GetValueOrDefault(LoginUsernameKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(LoginUsernameKey, value);
        }

        /// <summary>
        /// The username or email last used to sign in. Kept after signing out so the sign-in form
        /// can be filled in again, and used to sign in again when the token runs out.
        /// </summary>
        public static string LoginUsernameStored
        {
            get => AppSettings.GetValueOrDefault(LoginUsernameStoredKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(LoginUsernameStoredKey, value);
        }

        /// <summary>
        /// The remembered password ("Remember Me"); empty when the user chose not to be
        /// remembered.
        /// </summary>
        public static string LoginPassword
        {
            get => AppSettings.GetValueOrDefault(LoginPasswordKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(LoginPasswordKey, value);
        }

        /// <summary>
        /// The signed-in registrant's ID.
        /// </summary>
        public static string LoginID
        {
            get => AppSettings.GetValueOrDefault(LoginIDKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(LoginIDKey, value);
        }

        public static string AuthToken
        {
            get => AppSettings.GetValueOrDefault(AuthTokenKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(AuthTokenKey, value);
        }

        /// <summary>
        /// When the auth token runs out, in UTC.
        /// </summary>
        public static DateTime AuthTokenExpires
        {
            get => AppSettings.GetValueOrDefault(AuthTokenExpiresKey, DateTime.MinValue);
            set => AppSettings.AddOrUpdateValue(AuthTokenExpiresKey, value);
        }

        /// <summary>
        /// One-time token that signs the user in on the website (live bidding link).
        /// </summary>
        public static string TransferToken
        {
            get => AppSettings.GetValueOrDefault(TransferTokenKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(TransferTokenKey, value);
        }

        /// <summary>
        /// The chosen item list sort order (an ItemsListSortOrder value); -1 while none has been
        /// chosen.
        /// </summary>
        public static int ItemSortOrder
        {
            get => AppSettings.GetValueOrDefault(ItemSortOrderKey, -1);
            set => AppSettings.AddOrUpdateValue(ItemSortOrderKey, value);
        }

        /// <summary>
        /// The user's last choice for preemptive max bids: 1 on, 0 off, -1 never chosen.
        /// </summary>
        public static int EnablePreemtiveBidding
        {
            get => AppSettings.GetValueOrDefault(EnablePreemtiveBiddingKey, -1);
            set => AppSettings.AddOrUpdateValue(EnablePreemtiveBiddingKey, value);
        }

        /// <summary>
        /// "yes" until the first sign-in has turned on the default push notifications, then "no".
        /// </summary>
        public static string IsFirstLaunch
        {
            get => AppSettings.GetValueOrDefault(IsFirstLaunchKey, "yes");
            set => AppSettings.AddOrUpdateValue(IsFirstLaunchKey, value);
        }

        /// <summary>
        /// The auction website's root address, without a trailing slash.
        /// </summary>
        public static string UrlRoot => UrlRootDefault;

        /// <summary>
        /// The address images and other media are served from, without a trailing slash.
        /// </summary>
        public static string UrlMedia => UrlMediaDefault;

        /// <summary>
        /// Whether the Facebook sign-in button is offered.
        /// </summary>
        public static bool FacebookLoginEnabled => false;

        /// <summary>
        /// True while a token is stored and has not run out. When it has run out the user is
        /// signed in again with the stored credentials, and the result of that decides.
        /// </summary>
        public static async Task<bool> IsLoggedIn()
        {
            if (string.IsNullOrWhiteSpace(AuthToken))
            {
                return false;
            }

            if (AuthTokenExpires > DateTime.UtcNow)
            {
                return true;
            }

            return await Api.LoginOrReAuth() == Api.SigninAuthResponse.SigninAuthSuccess;
        }

        /// <summary>
        /// Signs the user out on this device: forgets the token, its expiry, the transfer token,
        /// the login ID and the display name. The remembered username and password stay for the
        /// sign-in form.
        /// </summary>
        public static void ClearLoginCredentials()
        {
            AppSettings.Remove(AuthTokenKey);
            AppSettings.Remove(AuthTokenExpiresKey);
            AppSettings.Remove(TransferTokenKey);
            AppSettings.Remove(LoginIDKey);
            AppSettings.Remove(LoginUsernameKey);
        }
    }
}
