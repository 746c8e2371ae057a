/*
 * Hosts the app's side menu and detail area, and keeps the menu's account section in step with the
 * sign-in state. The constructor reuses the menu and detail pages kept on App, or creates them on
 * first use, then wires all three menu lists to one selection handler. Choosing an item clears
 * every selection, closes the menu, and then signs out, pushes a page, swaps in a new detail page
 * or opens a website. UpdateMasterDetailList rewrites the shared account list and, when it changes
 * it, builds a new MasterPage and wires its lists again, because the old handlers belong to the
 * list views being replaced.
 */
using System;
using caldaZo.components.interfaces;
using caldaZo.library.logic;
using caldaZo.pages;
using caldaZo.pages.account;
using Plugin.Share;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace caldaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : MasterDetailPage
	{
	    public MainPage()
		{
			InitializeComponent();

		    // The ?? keeps any menu and detail page already on App, so a second MainPage shares
		    // them with the first.
		    App.MasterPage = App.MasterPage ?? new MasterPage();
			App.MainPageDetail = App.MainPageDetail ?? new NavigationPage(new SessionListPage());

			Master = App.MasterPage;
			Detail = App.MainPageDetail;

			MasterBehavior = MasterBehavior.SplitOnPortrait;

			// All three lists feed one handler; UpdateMasterDetailList repeats this wiring
			// whenever it replaces the menu.
			App.MasterPage.GeneralListView.ItemSelected += OnItemSelected;
			App.MasterPage.AccountListView.ItemSelected += OnItemSelected;
		    App.MasterPage.AboutListView.ItemSelected += OnItemSelected;

            // Opening or closing the menu refreshes it. The handler reaches the page through
            // Application.Current.MainPage, so that must be a MainPage when the event fires.
            IsPresentedChanged += (sender, args) =>
            {
                ((MainPage)Application.Current.MainPage).UpdateMasterDetailList();
            };

		    this.UpdateMasterDetailList();
        }

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing the selection lets the same item be chosen again. Setting SelectedItem to
			// null raises ItemSelected again with a null item, which the type check below turns
			// away.
			App.MasterPage.GeneralListView.SelectedItem = null;
			App.MasterPage.AccountListView.SelectedItem = null;
			App.MasterPage.AboutListView.SelectedItem = null;

            this.IsPresented = false;

			if (!(e.SelectedItem is MasterPageItem item))
				return;

			if (item.TargetType != null)
			{
			    // The analytics event reads the username before ClearLoginCredentials wipes it.
			    // The menu is then refreshed back to its signed-out shape, and the detail resets
			    // to a session list with App.IsCurrent set to true.
			    if (item.TargetType == typeof(SignOutPage))
			    {
			        App.GoogleAnalytics.SendEvent("User Signed Out", new System.Collections.Generic.Dictionary<string, string> { { "Username", caldaZo.library.logic.Settings.LoginUsername } });
			        caldaZo.library.logic.Settings.ClearLoginCredentials();

			        DependencyService.Get<IMessage>().LongAlert("Successfully Signed Out!");

			        this.UpdateMasterDetailList();

			        App.IsCurrent = true;
					this.Detail = new NavigationPage((Page)Activator.CreateInstance(typeof(SessionListPage)));

			        return;
			    }

			    // Sign in, register and auctioneer pages are pushed onto the current detail's
			    // stack so Back returns to it; other targets replace the whole detail page.
			    if (item.TargetType == typeof(SignInPage))
			    {
			        await Detail.Navigation.PushAsync(new SignInPage(null, null));

			        return;
			    }

				if (item.TargetType == typeof(RegisterPage))
				{
					await Detail.Navigation.PushAsync(new RegisterPage());

					return;
				}

                if (item.TargetType == typeof(AuctioneerPage))
                {
					// The auctioneer page is always opened for the branded auctioneer ID from the
					// app settings.
					await Detail.Navigation.PushAsync(new AuctioneerPage(App.ApplicationSetting.AppBranded.AuctioneerID));

                    return;
                }

                if (item.TargetType == typeof(SessionListPage))
                {
                    // The item's IsCurrent flag is copied to App.IsCurrent before the session list
                    // page is created below.
                    App.IsCurrent = item.IsCurrent;
                }

				// Activator.CreateInstance with no arguments needs a public parameterless
				// constructor on the target type.
				this.Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType));

			}
            else if (item.IsWebLink)
            {
                // With the share plugin the branded site opens in the browser; otherwise the app's
                // own embedded browser service shows it.
                if (CrossShare.IsSupported)
                {
                    await CrossShare.Current.OpenBrowser(App.ApplicationSetting.AppBranded.MenuWebsiteUrl);

                }
                else
                {
                    App.WebViewService.LaunchNativeEmbeddedBrowser(App.ApplicationSetting.AppBranded.MenuWebsiteUrl);
                }
            }
		}

        protected override void OnAppearing()
        {
            this.UpdateMasterDetailList();

            base.OnAppearing();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it and it returns to them at the first
        /// await. Each branch acts only when the list still has the other state's shape, so
        /// repeated calls in the same state change nothing but the height.
        /// </summary>
        public async void UpdateMasterDetailList()
        {
            if (await Settings.IsLoggedIn())
            {
                var signIn = App.MasterPageAccountList.Find(x => x.TargetType == typeof(SignInPage));
                if (signIn != null)
                {
                    // Remove on a Register item that is not found is handed null and simply
                    // returns false.
                    var register = App.MasterPageAccountList.Find(x => x.TargetType == typeof(RegisterPage));
                    App.MasterPageAccountList.Remove(register);

                    // The Sign In entry is reused in place, so it keeps its position and icon and
                    // only its label and target change.
                    App.MasterPageAccountList[App.MasterPageAccountList.IndexOf(signIn)].LabelText = "Sign Out";
                    App.MasterPageAccountList[App.MasterPageAccountList.IndexOf(signIn)].TargetType = typeof(SignOutPage);

                    App.MasterPageAccountList.Add(new MasterPageItem { LabelText = "My Auctions and Items", IconSource = "ic_account_balance.png", TargetType = typeof(MyAuctionsPage), FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14 });
                    App.MasterPageAccountList.Add(new MasterPageItem { LabelText = "Lot Closing Subscribed Items", IconSource = "ic_speaker_phone.png", TargetType = typeof(SubscribedItemsPage), FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14 });
                    App.MasterPageAccountList.Add(new MasterPageItem { LabelText = "Bookmarked Items", IconSource = "star_border.png", TargetType = typeof(BookmarkedItemsPage), FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14 });
                    App.MasterPageAccountList.Add(new MasterPageItem { LabelText = "Payment Settings", IconSource = "settings.png", TargetType = typeof(PaymentSettingsPage), FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14 });
                    App.MasterPageAccountList.Add(new MasterPageItem { LabelText = "Subscription Settings", IconSource = "settings.png", TargetType = typeof(SubscriptionSettingsPage), FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14 });
                    App.MasterPageAccountList.Add(new MasterPageItem { LabelText = "Account", IconSource = "ic_account_circle.png", TargetType = typeof(AccountPage), FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14 });
                    // Reverse flips the whole list, so the six new items come first, Account
                    // leading and My Auctions last, followed by the earlier items in reverse
                    // order.
                    App.MasterPageAccountList.Reverse();

                    App.MasterPage = new MasterPage();
                    Master = App.MasterPage;

                    App.MasterPage.GeneralListView.ItemSelected += OnItemSelected;
                    App.MasterPage.AccountListView.ItemSelected += OnItemSelected;
                    App.MasterPage.AboutListView.ItemSelected += OnItemSelected;
                }
            }
            else
            {
                // The signed-out branch turns Sign Out back into Sign In, appends Register and
                // removes the signed-in entries. A type not in the list, such as MyItemsPage,
                // makes Find return null and Remove do nothing.
                var signOut = App.MasterPageAccountList.Find(x => x.TargetType == typeof(SignOutPage));
                if (signOut != null)
                {
                    App.MasterPageAccountList[App.MasterPageAccountList.IndexOf(signOut)].LabelText = "Sign In";
                    App.MasterPageAccountList[App.MasterPageAccountList.IndexOf(signOut)].TargetType = typeof(SignInPage);
                    App.MasterPageAccountList.Add(new MasterPageItem { LabelText = "Register", IconSource = "ic_account_circle.png", TargetType = typeof(RegisterPage), FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14 });

                    App.MasterPageAccountList.Remove(App.MasterPageAccountList.Find(x => x.TargetType == typeof(AccountPage)));
                    App.MasterPageAccountList.Remove(App.MasterPageAccountList.Find(x => x.TargetType == typeof(SubscriptionSettingsPage)));
					App.MasterPageAccountList.Remove(App.MasterPageAccountList.Find(x => x.TargetType == typeof(PaymentSettingsPage)));
                    App.MasterPageAccountList.Remove(App.MasterPageAccountList.Find(x => x.TargetType == typeof(BookmarkedItemsPage)));
                    App.MasterPageAccountList.Remove(App.MasterPageAccountList.Find(x => x.TargetType == typeof(SubscribedItemsPage)));
                    App.MasterPageAccountList.Remove(App.MasterPageAccountList.Find(x => x.TargetType == typeof(MyItemsPage)));
                    App.MasterPageAccountList.Remove(App.MasterPageAccountList.Find(x => x.TargetType == typeof(MyAuctionsPage)));

                    App.MasterPage = new MasterPage();
                    Master = App.MasterPage;

                    App.MasterPage.GeneralListView.ItemSelected += OnItemSelected;
                    App.MasterPage.AccountListView.ItemSelected += OnItemSelected;
                    App.MasterPage.AboutListView.ItemSelected += OnItemSelected;
                }
            }

            // Height fits every row so the menu's scroll view, not the list, scrolls: eight items
            // give 40 × 8 + 10 = 330.
            App.MasterPage.AccountListView.HeightRequest = MasterPage.MenuRowHeight * App.MasterPageAccountList.Count + 10;
        }

        /// <summary>
        /// CreateInstance picks the target's constructor that matches args, then the menu is
        /// closed.
        /// </summary>
        public void NavigateTo(Type targetType, params object[] args)
        {
            Detail = new NavigationPage((Page)Activator.CreateInstance(targetType, args));
            IsPresented = false;
        }
	}
}
