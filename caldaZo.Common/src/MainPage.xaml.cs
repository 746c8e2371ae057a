/*
 * Runs the app's root flyout page: a menu on the side and a navigation stack as the detail, with
 * the menu's account section kept in step with the login state. Taps on any of the three menu
 * lists go to one handler, which either pushes a page onto the current detail stack, replaces the
 * detail with a new stack, signs the user out, or opens the branded website.
 * UpdateMasterDetailList rewrites the shared App.MasterPageAccountList in place and then rebuilds
 * the menu page so its list views pick up the change. It runs at construction, on appearing,
 * whenever the flyout opens or closes, and after sign-out.
 */
using System;
using System.Collections.Generic;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using caldaZo.Common.components.interfaces;
using caldaZo.Common.library.logic;
using caldaZo.Common.pages;
using caldaZo.Common.pages.account;

namespace caldaZo.Common
{
    public partial class MainPage : FlyoutPage
    {
        public MainPage()
        {
            InitializeComponent();
            // The existing detail stack is reused, so a new MainPage keeps it. The menu page is
            // always built anew so that its list views carry only this page's handlers.
            App.MasterPage = new MasterPage();
            App.MainPageDetail = App.MainPageDetail ?? new NavigationPage(new SessionListPage());
            Flyout = App.MasterPage;
            Detail = App.MainPageDetail;
            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;

            // One handler serves all three lists. These subscriptions must be repeated on every
            // new MasterPage, which UpdateMasterDetailList does when it rebuilds the menu.
            App.MasterPage.GeneralListView.ItemSelected += OnItemSelected;
            App.MasterPage.AccountListView.ItemSelected += OnItemSelected;
            App.MasterPage.AboutListView.ItemSelected += OnItemSelected;

            // The handler reaches this page through Application.Current.MainPage rather than this,
            // so it refreshes whichever MainPage is currently the app root.
            IsPresentedChanged += (sender, args) => {
                ((MainPage)Application.Current.MainPage).UpdateMasterDetailList();
            };

            UpdateMasterDetailList();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again. It also raises
            // ItemSelected once more with a null SelectedItem, and the type pattern check below
            // drops that call; e still refers to the row that was tapped.
            App.MasterPage.GeneralListView.SelectedItem = null;
            App.MasterPage.AccountListView.SelectedItem = null;
            App.MasterPage.AboutListView.SelectedItem = null;

            IsPresented = false;
            if (e.SelectedItem is MasterPageItem item)
            {
                if(item.TargetType != null)
                {
                    if(item.TargetType == typeof(SignOutPage))
                    {
                        // The username is read for the event before ClearLoginCredentials runs, so
                        // this call must stay ahead of it.
                        App.GoogleAnalytics.SendEvent("User Signed Out", new Dictionary<string, string> { { "Username", Settings.LoginUsername } });
                        Settings.ClearLoginCredentials();
                        DependencyService.Get<IMessage>().LongAlert("Successfully Signed Out!");
                        // Swaps the account rows back to their signed-out set now that the
                        // credentials are gone.
                        UpdateMasterDetailList();
                        App.IsCurrent = true;
                        // Sign-out replaces the whole detail stack with a fresh session list
                        // rather than pushing onto the old one.
                        Detail = new NavigationPage((Page)Activator.CreateInstance(typeof(SessionListPage)));
                    }
                    else if(item.TargetType == typeof(SignInPage))
                    {
                        // These targets are pushed onto the existing detail stack, so Back returns
                        // to the page the user was on; all other targets replace the stack.
                        await Detail.Navigation.PushAsync(new SignInPage(null, null));
                    }
                    else if(item.TargetType == typeof(RegisterPage))
                    {
                        await Detail.Navigation.PushAsync(new RegisterPage());
                    }
                    else if (item.TargetType == typeof(AuctioneerPage))
                    {
                        await Detail.Navigation.PushAsync(new AuctioneerPage(App.ApplicationSetting.AppBranded.AuctioneerID));
                    }
                    else
                    {
                        if(item.TargetType == typeof(SessionListPage))
                        {
                            // The row's IsCurrent flag is copied to App.IsCurrent before the page
                            // is created, so two menu rows can both open SessionListPage with
                            // different settings.
                            App.IsCurrent = item.IsCurrent;
                        }
                        // Activator.CreateInstance with no arguments needs a public parameterless
                        // constructor on the target type.
                        Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType));
                    }
                }
                else if(item.IsWebLink)
                {
                    // Rows with no target type and IsWebLink set open the branded menu URL, in the
                    // shared browser when supported and in the app's own web view service
                    // otherwise.
                    if (CrossShare.IsSupported) await CrossShare.Current.OpenBrowser(App.ApplicationSetting.AppBranded.MenuWebsiteUrl);
                    else App.WebViewService.LaunchNativeEmbeddedBrowser(App.ApplicationSetting.AppBranded.MenuWebsiteUrl);
                }
            }
        }

        protected override void OnAppearing()
        {
            UpdateMasterDetailList();
            base.OnAppearing();
        }

        /// <summary>
        /// Declared async void so it can be called from constructors and event handlers without
        /// awaiting. Each branch changes the list only when it finds the opposite state's marker
        /// row, so repeated calls add no duplicates and rebuilding the menu does not trigger
        /// endless refreshes.
        /// </summary>
        public async void UpdateMasterDetailList()
        {
            if(await Settings.IsLoggedIn())
            {
                MasterPageItem masterPageSignInItem = App.MasterPageAccountList.Find(x => x.TargetType == typeof(SignInPage));
                if(masterPageSignInItem != null)
                {
                    // The Sign In row is turned into Sign Out in place, keeping its object, and
                    // Register is removed.
                    App.MasterPageAccountList.Remove(App.MasterPageAccountList.Find(x => x.TargetType == typeof(RegisterPage)));
                    App.MasterPageAccountList[App.MasterPageAccountList.IndexOf(masterPageSignInItem)].LabelText = "Sign Out";
                    App.MasterPageAccountList[App.MasterPageAccountList.IndexOf(masterPageSignInItem)].TargetType = typeof(SignOutPage);
                    App.MasterPageAccountList.Add(new MasterPageItem { LabelText = "My Auctions and Items", IconSource = "ic_account_balance.png", TargetType = typeof(MyAuctionsPage), FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14 });
                    App.MasterPageAccountList.Add(new MasterPageItem { LabelText = "Lot Closing Subscribed Items", IconSource = "ic_speaker_phone.png", TargetType = typeof(SubscribedItemsPage), FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14 });
                    App.MasterPageAccountList.Add(new MasterPageItem { LabelText = "Bookmarked Items", IconSource = "star_border.png", TargetType = typeof(BookmarkedItemsPage), FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14 });
                    App.MasterPageAccountList.Add(new MasterPageItem { LabelText = "Payment Settings", IconSource = "settings.png", TargetType = typeof(PaymentSettingsPage), FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14 });
                    App.MasterPageAccountList.Add(new MasterPageItem { LabelText = "Subscription Settings", IconSource = "settings.png", TargetType = typeof(SubscriptionSettingsPage), FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14 });
                    App.MasterPageAccountList.Add(new MasterPageItem { LabelText = "Account", IconSource = "ic_account_circle.png", TargetType = typeof(AccountPage), FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14 });
                    // Example: a list holding Sign In and Register becomes Sign Out plus the six
                    // added rows, and Reverse then puts Account first and Sign Out last. Reverse
                    // reorders every row in the list, including ones that were already there.
                    App.MasterPageAccountList.Reverse();
                    // A new menu page builds list views that read the changed list again and size
                    // themselves from its new count, so the old page is dropped and the handlers
                    // are attached again.
                    App.MasterPage = new MasterPage();
                    Flyout = App.MasterPage;
                    App.MasterPage.GeneralListView.ItemSelected += OnItemSelected;
                    App.MasterPage.AccountListView.ItemSelected += OnItemSelected;
                    App.MasterPage.AboutListView.ItemSelected += OnItemSelected;

                }
            }
            else
            {
                MasterPageItem masterPageSignInItem = App.MasterPageAccountList.Find(x => x.TargetType == typeof(SignOutPage));
                if(masterPageSignInItem != null)
                {
                    App.MasterPageAccountList[App.MasterPageAccountList.IndexOf(masterPageSignInItem)].LabelText = "Sign In";
                    App.MasterPageAccountList[App.MasterPageAccountList.IndexOf(masterPageSignInItem)].TargetType = typeof(SignInPage);
                    // Register is appended right after the row that turns back into Sign In, which
                    // was last after the signed-in Reverse.
                    App.MasterPageAccountList.Add(new MasterPageItem { LabelText = "Register", IconSource = "ic_account_circle.png", TargetType = typeof(RegisterPage), FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14 });
                    // When a type has no row, Find returns null and Remove takes nothing away. So
                    // the MyItemsPage line does nothing unless such a row was added elsewhere.
                    App.MasterPageAccountList.Remove(App.MasterPageAccountList.Find(x => x.TargetType == typeof(AccountPage)));
                    App.MasterPageAccountList.Remove(App.MasterPageAccountList.Find(x => x.TargetType == typeof(SubscriptionSettingsPage)));
                    App.MasterPageAccountList.Remove(App.MasterPageAccountList.Find(x => x.TargetType == typeof(PaymentSettingsPage)));
                    App.MasterPageAccountList.Remove(App.MasterPageAccountList.Find(x => x.TargetType == typeof(BookmarkedItemsPage)));
                    App.MasterPageAccountList.Remove(App.MasterPageAccountList.Find(x => x.TargetType == typeof(SubscribedItemsPage)));
                    App.MasterPageAccountList.Remove(App.MasterPageAccountList.Find(x => x.TargetType == typeof(MyItemsPage)));
                    App.MasterPageAccountList.Remove(App.MasterPageAccountList.Find(x => x.TargetType == typeof(MyAuctionsPage)));
                    App.MasterPage = new MasterPage();
                    Flyout = App.MasterPage;
                    App.MasterPage.GeneralListView.ItemSelected += OnItemSelected;
                    App.MasterPage.AccountListView.ItemSelected += OnItemSelected;
                    App.MasterPage.AboutListView.ItemSelected += OnItemSelected;
                }
            }
            // The height is set on every call, whether or not the list changed. Example: 7 rows at
            // 40 give 40 × 7 + 10 = 290; the 2 signed-out rows give 90.
            App.MasterPage.AccountListView.HeightRequest = MasterPage.MenuRowHeight * App.MasterPageAccountList.Count + 10;
        }

        /// <summary>
        /// Lets other pages open a target whose constructor takes arguments; args must match one of
        /// that type's constructors. It also closes the flyout.
        /// </summary>
        public void NavigateTo(Type targetType, params object[] args)
        {
            Detail = new NavigationPage((Page)Activator.CreateInstance(targetType, args));
            IsPresented = false;
        }
    }
}
