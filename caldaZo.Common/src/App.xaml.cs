/*
 * Holds app-wide static state and starts the app: the constructor builds the UI, resolves the
 * browser and analytics services, and installs one shared MainPage. A positive session or item ID
 * passed to the constructor opens that page through LoadAuctionSessionPage or LoadItemPage. Each
 * loader fetches details from the common API and navigates through the current MainPage. OnStart
 * subscribes to push notifications, and an opened notification carrying an ItemID or SessionID
 * goes through the same two loaders. Both loaders dereference ApplicationSetting, so it must be
 * set before a link or notification reaches them.
 */
using System;
using System.Collections.Generic;
using DLToolkit.Forms.Controls;
using caldaZo.Common.components.interfaces;
using caldaZo.Common.library.models;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.resources;
using caldaZo.Common.pages;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Convert = System.Convert;
using ItemPage = caldaZo.Common.pages.ItemPage;
using caldaZo.Common.library.logic;
using Refractored.XamForms.PullToRefresh;
using Xamarin.Forms.Internals;

namespace caldaZo.Common
{
    public partial class App : Application
    {
        public static bool IsCurrent = true;
        public static INativeBrowserService WebViewService;
        public static MasterPage MasterPage;
        public static Page MainPageDetail;
        /// <summary>
        /// Static, so the page built by the first App instance is reused by any later instance
        /// instead of being rebuilt.
        /// </summary>
        private static MainPage _mainPage;
        public static IFirebaseAnalytics GoogleAnalytics;
        /// <summary>
        /// Stays empty until OnTokenRefresh reports a token.
        /// </summary>
        public static string FirebaseToken = "";
        public static bool VersionChecked = false;
        /// <summary>
        /// Static flag that keeps the push handlers from being attached twice, even when OnStart
        /// runs on a new App instance.
        /// </summary>
        private static bool _pushHandlersAdded;
        /// <summary>
        /// Both auction entries open SessionListPage, and only IsCurrent tells upcoming from past
        /// sessions.
        /// </summary>
        public static List<MasterPageItem> MasterPageAuctionList = new List<MasterPageItem>
        {
            new MasterPageItem
            {
                LabelText = "Upcoming Auctions",
                IconSource = "ic_account_balance.png",
                TargetType = typeof(SessionListPage),
                IsCurrent = true
            },
            new MasterPageItem
            {
                LabelText = "Past Auctions",
                IconSource = "ic_account_balance.png",
                TargetType = typeof(SessionListPage),
                IsCurrent = false
            },
            new MasterPageItem
            {
                LabelText = "Search Items",
                IconSource = "ic_search.png",
                TargetType = typeof(SearchPage)
            },
            new MasterPageItem
            {
                LabelText = "Auctioneer Info",
                IconSource = "ic_info_outline.png",
                TargetType = typeof(AuctioneerPage)
            }
        };
        
        public static List<MasterPageItem> MasterPageAccountList = new List<MasterPageItem>
        { 
            new MasterPageItem
            {
                LabelText = "Sign In",
                IconSource = "ic_account_circle.png",
                TargetType = typeof(SignInPage)                
            },
            new MasterPageItem
            {
                LabelText = "Register",
                IconSource = "ic_account_circle.png",
                TargetType = typeof(RegisterPage)                
            }
        };
        
        public static List<MasterPageItem> MasterPageAboutList = new List<MasterPageItem>
        {
            new MasterPageItem
            {
                LabelText = "Technical Support",
                IconSource = "ic_contact_mail.png",
                TargetType = typeof(ContactUsPage)                
            },
            new MasterPageItem
            {
                LabelText = "Terms And Conditions",
                IconSource = "ic_info_outline.png",
                TargetType = typeof(TermsAndConditonsPage)                
            }
        };
        
        public static AppSettings ApplicationSetting;
        public static MaintenanceMode MaintenanceMode;
       
        /// <summary>
        /// Zero means no link. If both IDs are positive, only the session is opened, because the
        /// session check comes first.
        /// </summary>
        public App(int AuctionSessionID = 0, int ItemID = 0)
        {
            InitializeComponent();
            
            FlowListView.Init();

            WebViewService = DependencyService.Get<INativeBrowserService>();
            GoogleAnalytics = DependencyService.Get<IFirebaseAnalytics>();
            
            // Creates the page only on the first construction and reuses the static instance after
            // that.
            _mainPage = _mainPage ?? new MainPage();

            // Leaves an existing root page alone and only installs the shared page when none is
            // set.
            if (MainPage == null)
            {
                MainPage = _mainPage ?? new MainPage();
            }
            
            if (AuctionSessionID > 0) //Session link
            {
                LoadAuctionSessionPage(AuctionSessionID);
            }
            else if (ItemID > 0) //Item Link
            {
                LoadItemPage(ItemID);
            }
        }

        /// <summary>
        /// The path is built by replacing the placeholder, so session 42 turns "{{sessionID}}" into
        /// "42". The method is async void, so callers cannot await it. A non-success response does
        /// nothing, with no navigation and no message.
        /// </summary>
        public async void LoadAuctionSessionPage(int auctionSessionID)
        {
            var response = await Api.SendRequestAsync(System.Net.Http.HttpMethod.Get, ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Sessions_GetDetails.Replace("{{sessionID}}", auctionSessionID.ToString()));

            if (response.IsSuccessStatusCode)
            {
                var auctionSession = JsonConvert.DeserializeObject<AuctionSessionPublicMinimal>(await response.Content.ReadAsStringAsync());

                ((MainPage)Current.MainPage).NavigateTo(typeof(SessionItemListPage), auctionSession);
            }
        }

        /// <summary>
        /// Works like LoadAuctionSessionPage, but passes the item's ID and title from the response
        /// details to ItemPage.
        /// </summary>
        public async void LoadItemPage(int itemID)
        {
            var response = await Api.SendRequestAsync(System.Net.Http.HttpMethod.Get, ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Items_GetPageDetails.Replace("{{itemID}}", itemID.ToString()));

            if (response.IsSuccessStatusCode)
            {
                var itemResponse = JsonConvert.DeserializeObject<ItemPageResponse>(await response.Content.ReadAsStringAsync());

                ((MainPage)Current.MainPage).NavigateTo(typeof(ItemPage), itemResponse.details.ItemID, itemResponse.details.Title, null);
            }
        }

        /// <summary>
        /// The "general" topic is subscribed on every start, but the handlers below are added only
        /// on the first one.
        /// </summary>
        protected override void OnStart()
        {
            //FB
            CrossFirebasePushNotification.Current.Subscribe("general");
            if (_pushHandlersAdded)
            {
                return;
            }
            _pushHandlersAdded = true;
            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                FirebaseToken = p.Token;
            };

            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                foreach (var data in p.Data)
                {                    
                    // Writes every payload key and value to debug output, which helps when tracing
                    // notification contents.
                    System.Diagnostics.Debug.WriteLine($"{data.Key} : {data.Value}");
                }

                // ItemID wins over SessionID. The return after this block keeps a payload that has
                // both from opening two pages.
                if (p.Data.ContainsKey("ItemID"))
                {
                    // Navigation changes the UI, so the work is moved onto the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            GoogleAnalytics.SendEvent("Push Notification Opened",
                                new Dictionary<string, string>() { { "ItemID", p.Data["ItemID"].ToString()}});
                            // The analytics event is sent before the conversion. A non-numeric
                            // ItemID is therefore still logged, then Convert.ToInt32 throws and
                            // the catch drops the navigation.
                            LoadItemPage(Convert.ToInt32(p.Data["ItemID"]));
                        }
                        catch (Exception ex)
                        {
                            return;
                        }
                    });
                    return;
                }

                if (p.Data.ContainsKey("SessionID"))
                {
                    // Same flow as the ItemID branch: log the event, convert the ID, then open the
                    // session page. Any exception ends the attempt silently.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            GoogleAnalytics.SendEvent("Push Notification Opened",
                                new Dictionary<string, string>() { { "SessionID", p.Data["SessionID"].ToString() } });
                            LoadAuctionSessionPage(Convert.ToInt32(p.Data["SessionID"]));
                        }
                        catch (Exception ex)
                        {
                            return;
                        }
                    });

                }
            };
          
            // Deleted notifications are handled by an empty handler, so dismissing one has no
            // effect.
            CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
            {
            };
        }

        /// <summary>
        /// Sleep and resume hooks do nothing, and push handlers and cached pages persist across
        /// them.
        /// </summary>
        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
