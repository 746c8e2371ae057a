namespace caldaZo.Common.library.models
{
    /// <summary>
    /// The app head's settings, read from its settings file at start and kept in
    /// App.ApplicationSetting: where the APIs are, and which site and auctioneer this build is
    /// branded for.
    /// </summary>
    public class AppSettings
    {
        public AppEndpointsSettings AppEndpoints { get; set; }
        public AppBrandedSettings AppBranded { get; set; }

        public class AppEndpointsSettings
        {
            /// <summary>
            /// Root of the common API; the paths in resources.Endpoints are appended to it.
            /// </summary>
            public string CommonAPI { get; set; }
            public string AuthAPI { get; set; }
            /// <summary>
            /// Full address that finishes a Facebook, Google or Apple sign-in.
            /// </summary>
            public string AuthAPI_ProviderLogin { get; set; }
            /// <summary>
            /// Full address of the city list for the session list's city picker.
            /// </summary>
            public string AuctionCityFilterUrl { get; set; }
        }

        public class AppBrandedSettings
        {
            public int SiteID { get; set; }
            /// <summary>
            /// The auctioneer that the menu's auctioneer entry opens.
            /// </summary>
            public int AuctioneerID { get; set; }
            /// <summary>
            /// Whether the session list shows the city picker.
            /// </summary>
            public bool AuctionCityFilter { get; set; }
            /// <summary>
            /// Address that the menu's web link opens in the browser.
            /// </summary>
            public string MenuWebsiteUrl { get; set; }
        }
    }
}
