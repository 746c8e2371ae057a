/*
 * Builds the app's root page, resolves the browser and analytics services, and can open a session
 * or item page at launch when it is given a positive ID. Both loaders fill the matching URL
 * template with the ID, call the common API, deserialize the JSON reply and navigate through the
 * root page. OnStart subscribes to the "general" push topic and wires handlers that store
 * refreshed tokens and open the same pages from tapped notifications. Static fields hold state
 * shared across the app, including the three side-menu lists.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using caldaZo.components.interfaces;
using caldaZo.pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using caldaZo.library.logic;
using caldaZo.library.models;
using caldaZo.library.models.pub;
using caldaZo.resources;

namespace caldaZo
{
	public partial class App : Application
	{
        public static bool IsCurrent = true;
        public static string FirebaseToken = "";
        public static INativeBrowserService WebViewService;
        public static AppSettings ApplicationSetting = new AppSettings();
		/// <summary>
		/// AuctionSessionID wins over ItemID, so with both positive only the session page loads;
		/// zero or negative values load neither.
		/// </summary>
		public App(int AuctionSessionID = 0, int ItemID = 0)
		{
			InitializeComponent();

            DLToolkit.Forms.Controls.FlowListView.Init();
            WebViewService = DependencyService.Get<INativeBrowserService>();
            GoogleAnalytics = DependencyService.Get<IFirebaseAnalytics>();

            // The static field lets a later App instance reuse the page built by an earlier one
            // instead of creating another.
            _mainPage = _mainPage ?? new MainPage();
            // The root page is assigned only when none exists yet.
            if (MainPage == null)
            {
                MainPage = _mainPage ?? new MainPage();
            }

            // The loaders cast Current.MainPage to MainPage when they navigate, so the root page
            // must be set before this point.
            if (AuctionSessionID > 0)
            {
                LoadAuctionSessionPage(AuctionSessionID);
            }
            else if (ItemID > 0)
            {
                LoadItemPage(ItemID);
            }
		}

        public static bool VersionChecked = false;
        public static MasterPage MasterPage;
        public static Page MainPageDetail;

        /// <summary>
        /// Callers cannot await this method, so the try blocks in OnStart catch only errors raised
        /// before its first await.
        /// </summary>
        public async void LoadAuctionSessionPage(int auctionSessionID)
        {
            // For ID 42 the "{{sessionID}}" placeholder becomes "42" and is appended to the common
            // API base; a non-success status leaves the current page unchanged.
            HttpResponseMessage response = await Api.SendRequestAsync(HttpMethod.Get, ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Sessions_GetDetails.Replace("{{sessionID}}", auctionSessionID.ToString()));
            if (response.IsSuccessStatusCode)
            {
                AuctionSessionPublicMinimal session = JsonConvert.DeserializeObject<AuctionSessionPublicMinimal>(await response.Content.ReadAsStringAsync());

                ((MainPage)Current.MainPage).NavigateTo(typeof(SessionItemListPage), session);
            }
        }
        public async void LoadItemPage(int itemID)
        {
            HttpResponseMessage response = await Api.SendRequestAsync(HttpMethod.Get, ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Items_GetPageDetails.Replace("{{itemID}}", itemID.ToString()));
            if (response.IsSuccessStatusCode)
            {
                // Only the item's ID and title from details are passed on to ItemPage, not the
                // whole response.
                ItemPageResponse itemPageResponse = JsonConvert.DeserializeObject<ItemPageResponse>(await response.Content.ReadAsStringAsync());


                ((MainPage)Current.MainPage).NavigateTo(typeof(ItemPage), itemPageResponse.details.ItemID, itemPageResponse.details.Title);
            }
        }

        public static IFirebaseAnalytics GoogleAnalytics;

        protected override void OnStart()
        {
            CrossFirebasePushNotification.Current.Subscribe("general");

            // Handle when your app starts
            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                // Each refresh replaces the stored token, which stays an empty string until the
                // first refresh arrives.
                App.FirebaseToken = p.Token;   
            };
            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                foreach (var data in p.Data)
                {
                }

                // ItemID is checked first, so a notification that carries both keys opens only the
                // item page.
                if (p.Data.ContainsKey("ItemID"))
                {
                    // Loading and navigation run on the main thread; a value that Convert.ToInt32
                    // cannot parse throws, the empty catch swallows it, and no page opens.
                    Device.BeginInvokeOnMainThread(() => {
                        try
                        {
                            GoogleAnalytics.SendEvent("Push Notification Opened", new Dictionary<string, string>() { { "ItemID", p.Data["ItemID"].ToString() } });
                            LoadItemPage(Convert.ToInt32(p.Data["ItemID"]));
                        }
                        catch (Exception ex) { }
                    });
                }
                else if (p.Data.ContainsKey("SessionID"))
                {
                    // Same path as the item case, keyed by SessionID and leading to the session
                    // page.
                    Device.BeginInvokeOnMainThread(() => {
                        try
                        {
                            GoogleAnalytics.SendEvent("Push Notification Opened", new Dictionary<string, string>() { { "SessionID", p.Data["SessionID"].ToString() } });
                            LoadAuctionSessionPage(Convert.ToInt32(p.Data["SessionID"]));
                        }
                        catch (Exception ex) { }
                    });
                }
            };
            CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
            {
                
            };
        }
        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }
        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        /// <summary>
        /// Both auction entries target SessionListPage and differ only in label and IsCurrent, true
        /// for upcoming and false for past.
        /// </summary>
        public static List<MasterPageItem> MasterPageAuctionList = new List<MasterPageItem>()
            {
                new MasterPageItem { LabelText = "Upcoming Auctions", IconSource = "ic_account_balance.png", TargetType = typeof(SessionListPage), IsCurrent = true},
                new MasterPageItem { LabelText = "Past Auctions", IconSource = "ic_account_balance.png", TargetType = typeof(SessionListPage), IsCurrent = false},
                new MasterPageItem { LabelText = "Search Items", IconSource = "ic_search.png", TargetType = typeof(SearchPage)},
                new MasterPageItem { LabelText = "Auctioneer Info", IconSource = "ic_info_outline.png", TargetType = typeof(AuctioneerPage)}
            };
        public static List<MasterPageItem> MasterPageAccountList = new List<MasterPageItem>()
                {
                    new MasterPageItem { LabelText = "Sign In", IconSource = "ic_account_circle.png", TargetType = typeof(SignInPage)},
                    new MasterPageItem { LabelText = "Register", IconSource = "ic_account_circle.png", TargetType = typeof(RegisterPage)}
                };
        public static List<MasterPageItem> MasterPageAboutList = new List<MasterPageItem>()
                {
                    new MasterPageItem { LabelText = "Technical Support", IconSource = "ic_contact_mail.png", TargetType = typeof(ContactUsPage)},
                    new MasterPageItem { LabelText = "Terms And Conditions", IconSource = "ic_info_outline.png", TargetType = typeof(TermsAndConditonsPage)}
                };
        /// <summary>
        /// Static backing field that the constructor fills once and then reuses.
        /// </summary>
        private static MainPage _mainPage;
    }
}
