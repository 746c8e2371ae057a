/*
 * Shows one auction lot as a scrolling page. It fetches the lot's details from the common API,
 * builds the whole layout in code, and keeps it current with a local countdown and a polling
 * refresh. OnAppearing fetches through _getData into the shared item field; the previous/next
 * buttons change the item ID and call OnAppearing again. RefreshData then cancels both timers,
 * rebuilds the views from item, and restarts the countdown and polling as the bidding state
 * allows. Sold, winning and outbid wording comes from getBidAmountText and getStatusText, which
 * read the same item and the signed-in username. Taps on notify, bookmark, live, approval and bid
 * controls call the API or push other pages, and update item in place on success.
 */
using Xamarin.Forms;
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using caldaZo.Common.library.utility;
using caldaZo.Common.library.logic;
using caldaZo.Common.resources;
using caldaZo.Common.components.elements;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.components.interfaces;
using System.Threading;
using Refractored.XamForms.PullToRefresh;
using caldaZo.Common.library.models;
using caldaZo.Common.components.views;
using static caldaZo.Common.library.models.SessionDetails;
using System.Collections.Generic;
using System.Windows.Input;
using Plugin.Share;
using Plugin.Share.Abstractions;

namespace caldaZo.Common.pages
{
    public class ItemPage : ContentPageExtendedView
    {
        /// <summary>
        /// Root layout kept as the page's Content. RefreshData clears its children and adds the
        /// optional maintenance banner and the pull-to-refresh scroller, so the same instance is
        /// reused across rebuilds.
        /// </summary>
        private StackLayout _mainStacklayout = new StackLayout();
        /// <summary>
        /// True while RefreshData is rebuilding. OnAppearing and the polling loop check it so that
        /// neither starts a fetch-and-rebuild in the middle of one. RefreshData's finally block
        /// resets it.
        /// </summary>
        private bool _isRefreshing = false;
        /// <summary>
        /// Item whose details are requested. The previous/next buttons overwrite it before calling
        /// OnAppearing, so the next fetch loads the neighbouring lot.
        /// </summary>
        private int _itemID { get; set; }
        /// <summary>
        /// Latest response shown on the page. The builders, the event handlers and both timer loops
        /// read it, so replacing it (OnAppearing, polling, pull-to-refresh) changes what handlers
        /// created earlier will see when tapped.
        /// </summary>
        private ItemPageResponse item;
        /// <summary>
        /// Read by startAutoRefreshTimer as the delay in seconds between polls.
        /// </summary>
        private int _autoRefreshInterval = 20; //run this many seconds after the pre-start countdown timer
        /// <summary>
        /// Owns the running countdown loop. It is cancelled by OnDisappearing and at the start of
        /// RefreshData, and replaced by each startCountDownTimer call.
        /// </summary>
        private CancellationTokenSource countdownTokenSource;

        /// <summary>
        /// Single span reused across rebuilds. RefreshData places it in the bidding-state label and
        /// startCountDownTimer rewrites its Text every half second, so the countdown updates
        /// without rebuilding the page.
        /// </summary>
        private Span timer = new Span
        {
            FontSize = Device.RuntimePlatform == Device.iOS ? 15 : 16,
            FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
            TextColor = Color.Black
        };

        /// <summary>
        /// Result of combining the server's two winning-bid visibility flags. getBidAmountText
        /// tests it to choose between showing the bid amount and showing a sign-in prompt.
        /// </summary>
        private enum ShowWinningBidMode { Show, Hide, ShowIfSignedIn };

        /// <summary>
        /// Ordered lot list supplied by the caller. _getData copies it onto each fetched details
        /// object, and RefreshData shows the previous/next row only when it holds at least one
        /// entry.
        /// </summary>
        public SessionDetails.CompactItemList NextPrevData { get; set; }

        /// <summary>
        /// Created lazily on the first rebuild that finds maintenance upcoming, then reused so the
        /// banner is not recreated on each refresh.
        /// </summary>
        private MaintenanceBannerView maintenanceBannerView = null;

        /// <summary>
        /// Maps the two flags to a mode. showWinningBid false gives Hide whatever the second flag
        /// is; true with onlyIfSignedIn false gives Show; true with onlyIfSignedIn true gives
        /// ShowIfSignedIn.
        /// </summary>
        private ItemPage.ShowWinningBidMode getShowWinningBidMode(bool showWinningBid, bool showWinningBidOnlyIfSignedIn)
        {
            if (showWinningBid)
            {
                if (!showWinningBidOnlyIfSignedIn)
                    return ItemPage.ShowWinningBidMode.Show;
                else
                    return ItemPage.ShowWinningBidMode.ShowIfSignedIn;
            }
            else
                return ItemPage.ShowWinningBidMode.Hide;
        }

        /// <summary>
        /// Stores the navigation context and title only; no data is loaded here, since OnAppearing
        /// does the first fetch. The Menu toolbar item opens the flyout by setting IsPresented on
        /// the app's MainPage, which it casts to MainPage.
        /// </summary>
        public ItemPage(int itemID, string itemTitle, SessionDetails.CompactItemList NextPrevData = null)
        {
            this.NextPrevData = NextPrevData;
            _itemID = itemID;
            this.Title = itemTitle;
            this.BackgroundColor = Color.White;
            this.ToolbarItems.Add(new ToolbarItem("Menu", "", () =>
            {
                ((MainPage)Application.Current.MainPage).IsPresented = true;
            }, ToolbarItemOrder.Default, priority: 0));
            this.BackgroundColor = Color.White;
			this.Content = this._mainStacklayout;
            // Binding the page to itself lets the pull-to-refresh layout built in RefreshData
            // resolve the IsBusy and RefreshCommand paths against this page's own properties.
            this.BindingContext = this;
        }

        /// <summary>
        /// Owns the current polling loop. startAutoRefreshTimer replaces it on each start, and both
        /// RefreshData and OnDisappearing cancel it.
        /// </summary>
        private CancellationTokenSource autoRefreshTokenSource;

        //load data when the page appears
        protected async override void OnAppearing()
        {
            // Resetting Content restores the root layout if an earlier failure had replaced it
            // with an ErrorView. The fetch then runs only when no rebuild is in progress. item may
            // be null after a failed fetch, and RefreshData shows the error view in that case.
            this.Content = this._mainStacklayout;
			// Worked example for the timer step below: with 30000 ms left locally and 32000 ms in
			// the new response, the local 30000 is kept. If the response says 28000, the response
			// value stays. A missing or zero old value leaves the response untouched.
			if (!this._isRefreshing)
            {
                //preserve the timer value so things stay smooth
                long existingItemMillisecondsRemaining = item?.details?.ItemMillisecondsRemaining ?? 0;
                //run it
                this.item = await _getData();
                //if we had a value before, and the new value is different, only use the old value if it's lower.. that way it's always the lower number that shows (is more exciting to see)
                if (existingItemMillisecondsRemaining > 0 && existingItemMillisecondsRemaining < item?.details?.ItemMillisecondsRemaining)
                    item.details.ItemMillisecondsRemaining = existingItemMillisecondsRemaining;
                //load the UI
                this.RefreshData();
            }
        }

        /// <summary>
        /// Stops both background loops so they stop updating the timer span and calling the API
        /// while the page is off screen. They start again with the next RefreshData that
        /// OnAppearing triggers.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            //cancel the countdown timer if it's running
            if (countdownTokenSource != null && !countdownTokenSource.IsCancellationRequested)
                countdownTokenSource.Cancel();

            //cancel the refresh timer if it's running
            if (autoRefreshTokenSource != null && !autoRefreshTokenSource.IsCancellationRequested)
                autoRefreshTokenSource.Cancel();
            
        }

        //actually call the api and process the UI
        private async Task<ItemPageResponse> _getData()
        {
            // Builds the URL from the common API base plus the item-details endpoint, with its
            // {{itemID}} token replaced by the current _itemID. Any non-success status or thrown
            // exception (network or JSON) yields null, and exceptions are sent to analytics first,
            // so callers must handle null.
            try
            {

				var response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Items_GetPageDetails.Replace("{{itemID}}", _itemID.ToString()), null);

				if (response.IsSuccessStatusCode)
				{
					var output = await response.Content.ReadAsStringAsync();

                    ItemPageResponse result = JsonConvert.DeserializeObject<ItemPageResponse>(output);

                    // The server response carries no previous/next list, so the list passed to the
                    // constructor is attached here for RefreshData's navigation row. If details
                    // were absent this line would throw, and the catch below would return null.
                    result.details.NextPrevData = this.NextPrevData;

                    return result;
				}
				else
				{
					return null;
				}

			}
			catch (Exception ex)
			{
				App.GoogleAnalytics.SendException(ex);
				return null;
			}
        }

        private void RefreshData()
        {
            // Marking the rebuild lets OnAppearing and the polling loop skip their fetches until
            // the finally block clears the flag. Both timers are cancelled first because they
            // would otherwise keep running against the old item and the old timer span text. The
            // countdown and the poll are restarted further down only when the new state needs
            // them.
            this._isRefreshing = true;
			try
			{

                //cancel the countdown timer if it's running
                if (countdownTokenSource != null && !countdownTokenSource.IsCancellationRequested)
                    countdownTokenSource.Cancel();

                //cancel the refresh timer if it's running
                if (autoRefreshTokenSource != null && !autoRefreshTokenSource.IsCancellationRequested)
                    autoRefreshTokenSource.Cancel();

                // A null item means the last fetch failed; the else branch at the end swaps in the
                // error view instead of building anything.
                if (item != null)
                {

                    // The page title follows the fetched lot. This matters after previous/next
                    // navigation, since the constructor's title belonged to the first lot.
                    this.Title = item.details.Title;

                    // Everything built below is added to this one vertical layout, top to bottom,
                    // in the order of the Add calls. It becomes the content of the scroll view at
                    // the end.
                    var toplayout = new StackLayout()
                    {
                        BackgroundColor = Color.White,
                        Margin = new Thickness(30, 15),
                        HorizontalOptions = LayoutOptions.Center
                    };

                    var previousBtn = new Button()
                    {
                        Text = "Previous Lot",
                        BackgroundColor = Color.ForestGreen,
                        FontSize = 12,
                        TextColor = Color.White,
                        Margin = new Thickness(0, 2, 0, 0),
                        HorizontalOptions = LayoutOptions.Start,
                        WidthRequest = 150
                    };

                    // iOS gets a fixed 25-unit height for both navigation buttons; other platforms
                    // keep the default sizing.
                    if (Device.RuntimePlatform == Device.iOS)
                        previousBtn.HeightRequest = 25;

                    var nextBtn = new Button()
                    {
                        Text = "Next Lot",
                        BackgroundColor = Color.ForestGreen,
                        FontSize = 12,
                        TextColor = Color.White,
                        Margin = new Thickness(0, 2, 0, 0),
                        HorizontalOptions = LayoutOptions.End,
                        WidthRequest = 150,
                        HeightRequest = Device.RuntimePlatform == Device.iOS ? 25 : -1
                    };

                    if (Device.RuntimePlatform == Device.iOS)
                        nextBtn.HeightRequest = 25;

                    // Navigation reuses this page: the item ID changes, and OnAppearing runs the
                    // same fetch and rebuild as a first display, including the timer-preservation
                    // step.
                    previousBtn.Clicked += (sender, e) =>
                    {
                        _itemID = item.details.PrevItem.ItemID;
                        OnAppearing();
                    };

                    nextBtn.Clicked += (sender, e) =>
                    {
                        _itemID = item.details.NextItem.ItemID;
                        OnAppearing();
                    };

                    // A missing neighbour, or an ID of zero or less, disables the button and greys
                    // it, so the handlers above are only reachable when an ID exists.
                    if (item.details.PrevItem == null ||
                item.details.PrevItem.ItemID <= 0)
                    {
                        previousBtn.IsEnabled = false;
                        previousBtn.BackgroundColor = Color.LightGray;
                        previousBtn.TextColor = Color.Default;
                    }

                    if (item.details.NextItem == null ||
                            item.details.NextItem.ItemID <= 0)
                    {
                        nextBtn.IsEnabled = false;
                        nextBtn.BackgroundColor = Color.LightGray;
                        nextBtn.TextColor = Color.Default;
                    }

                    // The navigation row is shown only when the caller supplied a non-empty lot
                    // list; without one the page has no previous/next controls.
                    if (item.details.NextPrevData != null && item.details.NextPrevData.CompactItems.Count > 0)
                    {
                        toplayout.Children.Add(
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                previousBtn,
                                nextBtn
                            }
                        }
                    );
                    }
                    

                    #region Lot Name
                    // Lot and ALot are joined directly, so lot 12 with suffix A reads "Lot 12A".
                    // When ShowLotNumber is false the label stays in the layout with empty text.
                    var lotNoLabel = new Label()
                    {
                        FontAttributes = FontAttributes.Bold,
                        Text = item.details.ShowLotNumber ? "Lot " + item.details.Lot + item.details.ALot : "",
                        FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                        HorizontalTextAlignment = TextAlignment.Start,
                        FontFamily = Constants.FontFamily
                    };
                    #endregion

                    #region Item Title
                    var itemTitleLabel = new Label()
                    {
                        FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                        HorizontalTextAlignment = TextAlignment.Start,
                        FontFamily = Constants.FontFamily,
                        Text = item.details.Title
                    };
                    #endregion

                    #region Current High Bid
                    // Headline status line. The BiddingState string from the server is parsed into
                    // the enum each time it is tested, here and below. A value that matches no
                    // enum name makes Enum.Parse throw, which sends RefreshData to its catch and
                    // the error view.
                    var currentHighBid = new Label()
                    {
                        FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13,
                        FontFamily = Constants.FontFamily,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    //if concluded, show winner / loser
                    if (item.details.SessionIsConcluded || item.details.CurrentBidIsWinner || (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.Finished)
                    {
                        // Red marks a finished lot. The branches run in order: a sign-in prompt
                        // when the winning bid is restricted and nobody is signed in; the winning
                        // text from getBidAmountText when the current bid won; the undisclosed
                        // notice when all bids are masked; and otherwise a pending or not-sold
                        // line.
                        currentHighBid.TextColor = Color.FromHex(Constants.Color_Red);
                        //the server says to hide the bid amount..
                        if (item.details.ShowWinningBidOnlyIfSignedIn && string.IsNullOrWhiteSpace(Settings.LoginUsername))
                            currentHighBid.Text = "Sign in to view winning bid";
                        //the current user has the winning bid (so tell them)
                        else if (item.details.CurrentBidIsWinner)
                            currentHighBid.Text = getBidAmountText();
                        else if (item.details.MaskAllItemsAsUndisclosed)
                            currentHighBid.Text = "Bid Undisclosed";
                        else
                        {
                            // A lot not marked concluded counts as pending until seven days after
                            // its session date, compared in UTC. For example, a session three days
                            // ago shows "Pending Sale" and one ten days ago shows "Not Sold". The
                            // high bid is appended only when a bid amount exists.
                            if (!item.details.SessionIsConcluded && item.details.SessionDate.AddDays(7) > DateTime.UtcNow) //if the session is not marked as concluded and it's within a week after the auction date
                                currentHighBid.Text = "Pending Sale (Bidding Over)" + (item.details.CurrentBidAmount != null ? ", High Bid was: " + Format.Currency(item.details.CurrentBidAmount.Value) : "");
                            else
                                currentHighBid.Text = "Not Sold (Bidding Over)" + (item.details.CurrentBidAmount != null ? ", High Bid was: " + Format.Currency(item.details.CurrentBidAmount.Value) : "");
                        }
                    }
                    // if not concluded, show live bid status
                    else
                    {
                        // Blue marks a lot still open. With a bid, the line shows amount, currency
                        // and, when known, the bidder's username.
                        currentHighBid.TextColor = Color.FromHex(Constants.Color_Blue);

                        if (item.details.CurrentBidAmount != null)//there is a current bid on the item
                        {
                            currentHighBid.Text = "Current Bid: "
                                + Format.Currency(item.details.CurrentBidAmount.Value)
                                + " " + item.details.CurrencyCode
                                + (!string.IsNullOrWhiteSpace(item.details.CurrentBidderUsername) ? " by " + item.details.CurrentBidderUsername : "");
                        }
                        else //no one has bid on the item yet - just have a starting bid to show
                        {
                            // A start price wins over the estimate. A start price of 50 shows only
                            // the asking bid even if estimates exist, while a start price of 0
                            // with low 100 and high 200 shows the estimate range. With neither,
                            // the lot reads "No Bids Yet".
                            if (item.details.StartPrice > 0 || (item.details.LowEstimate != null && item.details.LowEstimate > 0 && item.details.HighEstimate != null && item.details.HighEstimate > 0))
                                currentHighBid.Text = (item.details.StartPrice > 0 ? "Asking Bid: " + Format.Currency(item.details.StartPrice) + " " + item.details.CurrencyCode : "")
                                + (item.details.StartPrice == 0 && item.details.LowEstimate != null
                                    && item.details.LowEstimate > 0 && item.details.HighEstimate != null && item.details.HighEstimate > 0 ? "Estimate: " + Format.Currency(item.details.LowEstimate.Value) + " - " + Format.Currency(item.details.HighEstimate.Value) + " " + item.details.CurrencyCode : "");
                            else
                                currentHighBid.Text = "No Bids Yet";
                        }
                    }
                    #endregion

                    #region Notify Image
                    // ItemNotificationSubscribed above zero means subscribed. The handlers below
                    // set it to the item ID or back to 0, so the icon and the next tap stay in
                    // step with the server.
                    var notifyImage = new Image()
                    {
                        WidthRequest = 36,
                        HeightRequest = 36,
                        HorizontalOptions = LayoutOptions.Center,
                        Source = item.details.ItemNotificationSubscribed > 0 ? "ic_speaker_phone_subbed.png" : "ic_speaker_phone.png"
                    };
                    notifyImage.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async () =>
                        {
                            // Each toggle first requires a signed-in user; otherwise it pushes the
                            // sign-in page and changes nothing. One URL serves both directions:
                            // DELETE unsubscribes and PUT subscribes. Local state, icon and toast
                            // change only after a success status. A failure shows a generic error
                            // alert and leaves the state as it was.
                            if (await Settings.IsLoggedIn())
                            {
                                if (item.details.ItemNotificationSubscribed > 0) //subscribed, so we can unsubscribe now..
                                {
                                    var postResult = await Api.SendRequestAsync(HttpMethod.Delete,
                                        App.ApplicationSetting.AppEndpoints.CommonAPI
                                            + Endpoints.Subscriptions_AddDeleteItemNotification.Replace("{{itemID}}", item.details.ItemID.ToString()), null);

                                    if (postResult.IsSuccessStatusCode)
                                    {
                                        notifyImage.Source = "ic_speaker_phone.png";
                                        item.details.ItemNotificationSubscribed = 0;
                                        DependencyService.Get<IMessage>().ShortAlert("Unsubscribed from Item Notification");
                                        App.GoogleAnalytics.SendEvent("Unsubscribed from Item Notification", new Dictionary<string, string>() { { "Username", Settings.LoginUsername }, { "ItemID", item.details.ItemID.ToString() } });
                                    }
                                    else
                                    {
                                        await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                    }
                                }
                                else
                                {
                                    var postResult = await Api.SendRequestAsync(HttpMethod.Put,
                                        App.ApplicationSetting.AppEndpoints.CommonAPI
                                            + Endpoints.Subscriptions_AddDeleteItemNotification.Replace("{{itemID}}", item.details.ItemID.ToString()), null);

                                    if (postResult.IsSuccessStatusCode)
                                    {

                                        notifyImage.Source = "ic_speaker_phone_subbed.png";
                                        // Storing the item ID rather than a fixed flag keeps the
                                        // value positive, which is all the checks above need.
                                        item.details.ItemNotificationSubscribed = item.details.ItemID;
                                        DependencyService.Get<IMessage>().ShortAlert("Subscribed to Item Notification");
                                        App.GoogleAnalytics.SendEvent("Subscribed to Item Notification", new Dictionary<string, string>() { { "Username", Settings.LoginUsername }, { "ItemID", item.details.ItemID.ToString() } });
                                    }
                                    else
                                    {
                                        await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                    }
                                }
                            }
                            else
                                await Navigation.PushAsync(new SignInPage()); //page to sign in
                        })
                    });
                    #endregion

                    #region Bookmark Icon
                    // The bookmark icon follows the same pattern as the notification toggle, with
                    // its own endpoint. Bookmarked holds the item ID while set and 0 once removed.
                    var bookmarkImg = new Image()
                    {
                        WidthRequest = 36,
                        HeightRequest = 36,
                        HorizontalOptions = LayoutOptions.Center,
                        Source = item.details.Bookmarked > 0 ? "bookmarked.png" : "bookmark.png"
                    };
                    bookmarkImg.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async () =>
                        {
                            if (await Settings.IsLoggedIn())
                            {
                                // DELETE removes an existing bookmark and POST adds one. The icon,
                                // field and toast change only on a success status.
                                if (item.details.Bookmarked > 0) //already bookmarked.. so we can remove it now..
                                {
                                    var postResult = await Api.SendRequestAsync(HttpMethod.Delete,
                                        App.ApplicationSetting.AppEndpoints.CommonAPI
                                            + Endpoints.Bookmarks_AddDelete.Replace("{{itemID}}", item.details.ItemID.ToString()), null);

                                    if (postResult.IsSuccessStatusCode)
                                    {
                                        bookmarkImg.Source = "bookmark.png";
                                        item.details.Bookmarked = 0;
                                        DependencyService.Get<IMessage>().ShortAlert("Removed Item Bookmark");
                                        App.GoogleAnalytics.SendEvent("Removed Item Bookmark", new Dictionary<string, string>() { { "Username", Settings.LoginUsername }, { "ItemID", item.details.ItemID.ToString() } });
                                    }
                                    else
                                    {
                                        await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                    }
                                }
                                else
                                {
                                    var postResult = await Api.SendRequestAsync(HttpMethod.Post,
                                        App.ApplicationSetting.AppEndpoints.CommonAPI
                                            + Endpoints.Bookmarks_AddDelete.Replace("{{itemID}}", item.details.ItemID.ToString()), null);

                                    if (postResult.IsSuccessStatusCode)
                                    {
                                        bookmarkImg.Source = "bookmarked.png";
                                        item.details.Bookmarked = item.details.ItemID;
                                        DependencyService.Get<IMessage>().ShortAlert("Item Bookmarked");
                                        App.GoogleAnalytics.SendEvent("Item Bookmarked", new Dictionary<string, string>() { { "Username", Settings.LoginUsername }, { "ItemID", item.details.ItemID.ToString() } });
                                    }
                                    else
                                    {
                                        await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                    }
                                }
                            }
                            else
                                await Navigation.PushAsync(new SignInPage()); //page to sign in
                        })
                    });
                    #endregion

                    // The live and approval buttons are built only for lots whose session is not
                    // concluded.
                    if (!item.details.SessionIsConcluded)
                    {
                        #region "Live Now" button

                        var goLiveButton = new Button()
                        {
                            Text = "Live Now",
                            BackgroundColor = Color.FromHex(Constants.Color_Red),
                            TextColor = Color.White,
                            HorizontalOptions = LayoutOptions.Center,
                            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                            CornerRadius = 10
                        };
                        // This handler reads ApprovalStatus from item.details, not item.bidder,
                        // using whatever response is current when tapped. Denied, pending and
                        // card-blacklisted users get an explanation page. Approved users are sent
                        // to live bidding. Any other status gets the not-approved page.
                        goLiveButton.Clicked += async (sender, e) =>
                        {
                            if (await Settings.IsLoggedIn())
                            {

                                if (item.details.ApprovalStatus == BidderPublic.ApprovalStatusType.Denied)
                                    await Navigation.PushAsync(new ShowMessagePage("Approval Denied", "You have been denied from bidding in this auction.", "The auctioneer has looked over your details and has decided to deny you from participating in this particular auction.\n\nNote that this denial is only for this specific auction, your ability to bid in other auctions isn't impacted.\n\nFor more information on the approval process for this auction and / or the reason you have been denied please contact the auctioneer directly."));
                                else if (item.details.ApprovalStatus == BidderPublic.ApprovalStatusType.Pending)
                                    await Navigation.PushAsync(new ShowMessagePage("Approval Pending", "Your approval to bid in this auction is currently pending.", "The auctioneer knows you want to bid, but they want to check your details first.\n\nAfter the auctioneer checks your submitted information they will either approve or deny your request to bid in this auction.You will be sent an email to notify you when you have been approved(or denied).\n\nThank you for your patience. ", item.details.AuctionSessionID));
                                else if (item.details.ApprovalStatus == BidderPublic.ApprovalStatusType.CreditCardBlackListed)
                                    await Navigation.PushAsync(new ShowMessagePage("Approval Denied", "You have been denied from bidding in this auction.", "The credit card that was used at signup has been used by a different user that was blocked by this auctioneer. If you think this is a mistake, please contact the support staff by calling 1-800-555-0100 and we will investigate and resolve this issue.\n\nThe ability and decision to approve or deny a bidder is soley up to the auctioneer.\n\nNote that this denial is only for this specific auctioneer. Your ability to bid in other auctions from other auctioneers isn't impacted."));
                                else if (item.details.ApprovalStatus == BidderPublic.ApprovalStatusType.Approved)
                                {

                                    // The tap is recorded first. LoginOrReAuth is awaited before
                                    // the URL is built, because the URL carries Settings.LoginID
                                    // and Settings.TransferToken, which are read afterwards.
                                    App.GoogleAnalytics.SendEvent("Item Page - Launched Live Bidding", new Dictionary<string, string>() { { "Username", Settings.LoginUsername }, { "SessionID", item.details.AuctionSessionID.ToString() } });

                                    //for the next API request, re-verify and use more updated params in case user has used the app a long time without resetting for any reason
                                    await Api.LoginOrReAuth();

                                    // The URL template's registrant, token, session and two root
                                    // tokens are all replaced. It opens in the system browser
                                    // through the Share plugin when supported, otherwise in the
                                    // app's embedded browser service with the same URL.
                                    if(CrossShare.IsSupported)
                                    {
                                        await CrossShare.Current.OpenBrowser(Endpoints.Url_LoginAndRedirectLiveBidding
                                                                                .Replace("{{registrantID}}", Settings.LoginID)
                                                                                .Replace("{{token}}", Settings.TransferToken)
                                                                                .Replace("{{sessionID}}", item.details.AuctionSessionID.ToString())
                                                                                .Replace("{{UrlRoot}}", Settings.UrlRoot)
                                                                                .Replace("{{UrlRootClean}}", Util.CleanUrl(Settings.UrlRoot))
                                            );
                                    }
                                    else
                                    {
                                        //embedded tab browser
                                        App.WebViewService.LaunchNativeEmbeddedBrowser(Endpoints.Url_LoginAndRedirectLiveBidding
                                            .Replace("{{registrantID}}", Settings.LoginID)
                                            .Replace("{{token}}", Settings.TransferToken)
                                            .Replace("{{sessionID}}", item.details.AuctionSessionID.ToString())
                                            .Replace("{{UrlRoot}}", Settings.UrlRoot)
                                            .Replace("{{UrlRootClean}}", Util.CleanUrl(Settings.UrlRoot)));
                                    }
                                }
                                else
                                    await Navigation.PushAsync(new ShowMessagePage("Not Approved", "Must be approved to participate in the live bidding", "You are not approved for this auction. You must be approved to view and/or place bids in the live auction. Go back to the item or auction page and click 'Get Approved' to complete the application."));
                            }
                            else
                                await Navigation.PushAsync(new SignInPage()); //page to sign in
                        };

                        // Opens the approval flow for the lot's auction, or the sign-in page when
                        // nobody is signed in.
                        var approvalButton = new Button()
                        {
                            Text = "Get Approved",
                            HorizontalOptions = LayoutOptions.Center,
                            BackgroundColor = Color.FromHex(Constants.Color_Green),
                            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                            TextColor = Color.White,
                            CornerRadius = 10
                        };
                        approvalButton.Clicked += async (sender, e) =>
                        {
                            if (await Settings.IsLoggedIn())
                                await Navigation.PushAsync(new GetApprovedPage(item.details.AuctionID));
                            else
                                await Navigation.PushAsync(new SignInPage()); //page to sign in
                        };

                        // With no bidder record the user has not applied: a live session shows the
                        // approval and live buttons side by side at 150 each, otherwise only the
                        // wider approval button. With a bidder record that is neither denied nor
                        // card-blacklisted, only the live button appears, and only while the
                        // session is live. Denied users get neither button here.
                        if (item.bidder == null)
                        {
                            //show "Go Live"
                            if (item.details.SessionIsLive)
                            {
                                approvalButton.WidthRequest = 150;
                                goLiveButton.WidthRequest = 150;

                                toplayout.Children.Add(
                                    new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        HorizontalOptions = LayoutOptions.Center,
                                        Children =
                                        {
                                            approvalButton,
                                            goLiveButton
                                        }
                                    }
                                );
                            }
                            else
                            {
                                approvalButton.WidthRequest = 250;
                                toplayout.Children.Add(approvalButton);
                            }
                        }
                        else if (item.bidder != null)
                        {

                            if (item.bidder.ApprovalStatus != BidderPublic.ApprovalStatusType.Denied && item.bidder.ApprovalStatus != BidderPublic.ApprovalStatusType.CreditCardBlackListed)
                            {
                                //show "Go Live"
                                if (item.details.SessionIsLive)
                                {
                                    goLiveButton.WidthRequest = 250;
                                    toplayout.Children.Add(goLiveButton);
                                }
                            }
                        }
                            #endregion
                    }

                    //assign labels top to bottom
                    toplayout.Children.Add(lotNoLabel);
                    // Lot number and title come right after the optional navigation and
                    // live/approval rows.
                    toplayout.Children.Add(itemTitleLabel);

                    #region Image Media Gallery
                    // An outer light-grey layout with 1-unit padding draws a border around the
                    // white inner layout, which holds the 200-high media scroller built from the
                    // item details.
                    toplayout.Children.Add(
                        new StackLayout
                        {
                            Children =
                            {
                                new StackLayout
                                {
                                    Children = {
                                        new MediaGalleryScroller(item.details) { HeightRequest = 200 },
                                    },
                                    BackgroundColor = Color.White
                                }
                            },
                            BackgroundColor = Color.LightGray, //frame color
                            Padding = new Thickness(1, 1), //frame thickness
                            HeightRequest = 200, //height
                            HorizontalOptions = LayoutOptions.Center //center on page
                        }
                    );
                    #endregion

                    

                    // The status line goes under the gallery, followed by the notify and bookmark
                    // icons, each in its own framed box, then a separator.
                    toplayout.Children.Add(currentHighBid);

                    #region Notify / Watch Label and Icons
                    toplayout.Children.Add(
                            new StackLayout
                            {


                                Orientation = StackOrientation.Horizontal,
                                Children = {
                                    new StackLayout {
                                                    Children = { notifyImage },
                                                    BackgroundColor = Color.LightGray, //frame color
                                                    Padding = new Thickness(1, 1), //frame thickness
                                                    Margin = new Thickness(15, 0) //center horizontally
                                    },
                                    new StackLayout { //item bookmark
                                                    Children = { bookmarkImg },
                                                    BackgroundColor = Color.LightGray, //frame color
                                                    Padding = new Thickness(1, 1), //frame thickness
                                                    Margin = new Thickness(0)
                                    }
                                },
                                HorizontalOptions = LayoutOptions.Center,
                            }
                        );
                    #endregion

                    //separator
                    toplayout.Children.Add(new Separator(275, 10));


                    #region Tied Lots Bidding Label (if applicable)
                    //if the auction is in timed bidding mode, the item is not grouped, and there is more than one lot sharing its order index, it shares the same end time as other lots
                    if ((BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.TimedBidding
                        && item.details.GroupedItems.Count <= 1
                        && (item.details.SharedOrderIndexItems?.Count ?? 0) > 1
                        )
                    {
                        //build a list of lots so we can show them in the UI
                        List<string> lotNoList = new List<string>();
                        // Lot and ALot are joined for each shared item. For example, lots 4, 5A
                        // and 6 give "Lots '4, 5A, 6' are tied together...". The label is shown
                        // only for two or more lots, matching the count required by the condition
                        // above.
                        foreach (var it in item.details.SharedOrderIndexItems)
                            lotNoList.Add(it.Lot + it.ALot);

                        if (lotNoList.Count > 1)
                        {
                            toplayout.Children.Add(new Label
                            {
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        new Span
                                        {
                                            Text = "Lots '"+string.Join(", ",lotNoList)+ "' are tied together. They will end at the same time and if applicable, share the same bid extensions.",
                                            TextColor = Color.Black
                                        }
                                    }
                                },
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                Margin = new Thickness(0,15,0,0),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13
                            });
                        }
                    }
                    #endregion

                    #region Grouped Items
                    // groupedItems is declared outside the block because the Place Max Bid handler
                    // further down reads it. It stays empty when the choice UI is not built.
                    // position numbers the buttons from 1, in server order.
                    var groupedItems = new List<GroupedItem>();
                    int position = 1;
                    // Quantity choices appear only when all of these hold: a group of two or more
                    // items, a lot the user has not already won, a session not concluded, and one
                    // of the four open bidding states.
                    if (item.details.GroupedItems != null
                        && item.details.GroupedItems.Count > 1
                        && !item.details.CurrentBidIsWinner
                        && !item.details.SessionIsConcluded
                        && ((BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.PreLiveBidding
                            || (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.SilentBidding
                            || (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.TimedBidding
                            || (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.LiveBidding
                        )
                    )
                    {
                        // One, All and Custom act as a radio group drawn by colours. The chosen
                        // button is green with white text and the others are white with dark-grey
                        // text. One starts selected.
                        Button oneButton = new Button
                        {
                            BackgroundColor = Color.FromHex(Constants.Color_Green),
                            TextColor = Color.White,
                            BorderColor = Color.FromHex(Constants.Color_DarkGray),
                            Text = "One"
                        };

                        Button allButton = new Button
                        {
                            BackgroundColor = Color.White,
                            TextColor = Color.FromHex(Constants.Color_DarkGray),
                            BorderColor = Color.FromHex(Constants.Color_DarkGray),
                            Text = "All"
                        };

                        Button customButton = new Button
                        {
                            BackgroundColor = Color.White,
                            TextColor = Color.FromHex(Constants.Color_DarkGray),
                            BorderColor = Color.FromHex(Constants.Color_DarkGray),
                            Text = "Custom"
                        };
                        foreach (var groupedItem in item.details.GroupedItems)
                        {

                            // Each grouped item gets a numbered toggle button, paired with its
                            // item ID and a Selected flag that the bid handler later reads.
                            GroupedItem groupeditem = new GroupedItem
                            {
                                GroupedItemButton = new Button
                                {
                                    BackgroundColor = Color.White,
                                    BorderColor = Color.FromHex(Constants.Color_DarkGray),
                                    TextColor = Color.FromHex(Constants.Color_DarkGray),
                                    Text = position.ToString(),
                                    BorderWidth = 1,
                                    WidthRequest = 60
                                },
                                ItemID = groupedItem.ItemID
                            };
                            // Tapping a numbered button flips only that item's flag and highlights
                            // Custom, since a manual pick turns the choice into a custom set. The
                            // numbered button's own colours are not changed.
                            groupeditem.GroupedItemButton.Clicked += (sender, e) =>
                            {

                                groupeditem.Selected = !groupeditem.Selected;
                                customButton.BackgroundColor = Color.FromHex(Constants.Color_Green);
                                customButton.TextColor = Color.White;
                                oneButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                oneButton.BackgroundColor = Color.White;
                                allButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                allButton.BackgroundColor = Color.White;

                            };
                            groupedItems.Add(groupeditem);
                            position++;
                        }

                        //bidders that are not approved don't get to choose
                        bool bidderNotApproved = item.bidder != null
                            && item.bidder.ApprovalStatus.HasValue && item.bidder.ApprovalStatus != BidderPublic.ApprovalStatusType.Approved;

                        // Bidders whose record has any status other than Approved get no choice
                        // controls, although groupedItems is still filled above. Users with no
                        // bidder record do see them.
                        if (!bidderNotApproved && item.details.GroupedItems.Count > 1)
                        {
                            toplayout.Children.Add(new Label
                            {
                                Text = "Choose how many:",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                TextColor = Color.FromHex(Constants.Color_Blue)
                            });
                            // One clears every flag and selects the first grouped item, which is
                            // not necessarily the lot being viewed.
                            oneButton.Clicked += (sender, e) =>
                            {
                                oneButton.BackgroundColor = Color.FromHex(Constants.Color_Green);
                                oneButton.TextColor = Color.White;
                                allButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                allButton.BackgroundColor = Color.White;
                                customButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                customButton.BackgroundColor = Color.White;
                                foreach (var groupedItem in groupedItems)
                                {
                                    groupedItem.Selected = false;
                                }
                                groupedItems[0].Selected = true;
                            };
                            // All sets every flag.
                            allButton.Clicked += (sender, e) =>
                            {
                                allButton.BackgroundColor = Color.FromHex(Constants.Color_Green);
                                allButton.TextColor = Color.White;
                                oneButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                oneButton.BackgroundColor = Color.White;
                                customButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                customButton.BackgroundColor = Color.White;
                                foreach (var groupedItem in groupedItems)
                                {
                                    groupedItem.Selected = true;
                                }
                            };
                            // Custom only changes colours and keeps whatever flags are currently
                            // set.
                            customButton.Clicked += (sender, e) =>
                            {
                                customButton.BackgroundColor = Color.FromHex(Constants.Color_Green);
                                customButton.TextColor = Color.White;
                                oneButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                oneButton.BackgroundColor = Color.White;
                                allButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                allButton.BackgroundColor = Color.White;
                            };
                            // The lot on screen is preselected, so a bid placed without touching
                            // the controls covers just this item. This relies on the current item
                            // being among GroupedItems.
                            var currentItem = groupedItems.Find(x => x.ItemID == item.details.ItemID);
                            currentItem.Selected = true;
                            toplayout.Children.Add(new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    oneButton,
                                    allButton,
                                    customButton
                                },
                                HorizontalOptions = LayoutOptions.Center
                            });
                            StackLayout groupedItemsRow = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.Center,
                                Orientation = StackOrientation.Horizontal
                            };
                            // Buttons are laid out five per row: when the counter reaches 5, the
                            // row is added and a fresh one started. With 7 items the first row
                            // holds 1 to 5, and the final check adds the second row with 6 and 7.
                            int counter = 0;
                            foreach (var groupedItem in groupedItems)
                            {
                                counter++;
                                groupedItemsRow.Children.Add(groupedItem.GroupedItemButton);
                                if (counter == 5)
                                {
                                    toplayout.Children.Add(groupedItemsRow);
                                    groupedItemsRow = new StackLayout
                                    {
                                        HorizontalOptions = LayoutOptions.Center,
                                        Orientation = StackOrientation.Horizontal
                                    };
                                    counter = 0;
                                }
                            }
                            if (counter < 5)
                            {
                                toplayout.Children.Add(groupedItemsRow);
                            }
                        }
                    }
                    #endregion

                    #region Current Winning Bid Status (if authenticated)
                    // Shown only when the signed-in username is the current high bidder and a bid
                    // amount exists.
                    if (!string.IsNullOrWhiteSpace(item.details.CurrentBidderUsername) && item.details.CurrentBidderUsername == Settings.LoginUsername
                        && item.details.CurrentBidAmount != null
                    )
                    {
                        var status = new FormattedString();
                        // A concluded win shows the sold text. Otherwise the user is told they
                        // lead, followed by the reserve state. With a reserve of 500, a bid of 400
                        // adds RESERVE NOT MET and a bid of 500 or more adds RESERVE MET with the
                        // reserve shown; no reserve adds nothing.
                        if (item.details.SessionIsConcluded
                            && item.details.CurrentBidIsWinner
                           )
                        {
                            status.Spans.Add(new Span { Text = this.getBidAmountText(), FontAttributes = FontAttributes.Bold, TextColor = Color.Black });
                        }
                        else
                        {
                            status.Spans.Add(new Span { Text = "You are winning with your bid of: " + Format.Currency(item.details.CurrentBidAmount.Value) + " " + item.details.CurrencyCode + "\n", FontAttributes = FontAttributes.Bold, TextColor = Color.Black });
                            if (item.details.ReservePrice != null && item.details.ReservePrice > item.details.CurrentBidAmount.Value) //if there is a reserve and it's not met
                                status.Spans.Add(new Span { Text = "RESERVE NOT MET\n", TextColor = Color.FromHex(Constants.Color_Red) });
                            else if (item.details.ReservePrice != null && item.details.ReservePrice <= item.details.CurrentBidAmount.Value)
                                status.Spans.Add(new Span { Text = "RESERVE MET (" + Format.Currency(item.details.ReservePrice.Value) + ")\n", TextColor = Color.FromHex(Constants.Color_Green) }); //reserve is met (tell the user)

                            //otherwise - they are winning the item - encourage them to bid higher
                            if (!item.details.SessionIsConcluded)
                                status.Spans.Add(new Span { Text = "Place new bid to increase", FontAttributes = FontAttributes.Italic, TextColor = Color.Black });

                        }
                        toplayout.Children.Add(new Label
                        {
                            FormattedText = status,
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            WidthRequest = 350,
                            FontFamily = Constants.FontFamily,
                            FontSize = Device.RuntimePlatform == Device.iOS ? 11 : 12,
                            Margin = new Thickness(0, 10)
                        });
                    }
                    #endregion

                    // Prefilled with the minimum bid formatted as currency. The text is parsed
                    // back with Util.CulturedNumberToDecimal, called with 0 as its second
                    // argument, and any result of zero or less is treated as invalid.
                    var bidAmountEntry = new Entry
                    {
                        Text = Format.Currency(item.details.MinimumBid),
                        Keyboard = Keyboard.Numeric,
                        WidthRequest = 150,
                        FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                        HorizontalTextAlignment = TextAlignment.Center
                    };

                    // Completed and Unfocused only warn about an unparsable amount. Empty text is
                    // ignored, and nothing is submitted from either handler.
                    bidAmountEntry.Completed += async (object s, EventArgs e) =>
                    {
                        if (bidAmountEntry.Text.Length == 0) return;//ignore blank entry on enter
                        if (Util.CulturedNumberToDecimal(bidAmountEntry.Text, 0) <= 0)
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "Failed to parse the bid amount. Please ensure you entered a valid amount.", AppResources.OkButtonText);
                        }
                    };

                    bidAmountEntry.Unfocused += async (object s, FocusEventArgs e) =>
                    {
                        if (bidAmountEntry.Text.Length == 0) return;//ignore blank entry on enter
                        if (Util.CulturedNumberToDecimal(bidAmountEntry.Text, 0) <= 0)
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "Failed to parse the bid amount. Please ensure you entered a valid amount.", AppResources.OkButtonText);
                        }
                    };

                    var placeBidButton = new Button
                    {
                        Text = "Place Max Bid",
                        BackgroundColor = Color.ForestGreen,
                        FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                        TextColor = Color.White,
                        WidthRequest = 100,
                        HorizontalOptions = LayoutOptions.Center,

                        CornerRadius = 10
                    };
                    // Submission path. It requires sign-in, then an approved bidder record;
                    // otherwise the approval page opens. The amount must parse above zero and be
                    // at least MinimumBid. A single item goes straight to the confirmation page.
                    // For a group, the chosen IDs replace the default single-item list, and at
                    // least one must be selected.
                    placeBidButton.Clicked += async (sender, e) =>
                    {
                        if (await Settings.IsLoggedIn())
                        {

                            if (item.bidder != null && item.bidder.ApprovalStatus.HasValue && item.bidder.ApprovalStatus == BidderPublic.ApprovalStatusType.Approved)
                            {
                                if (bidAmountEntry.Text.Length == 0) return;//ignore blank entry
                                decimal amount = Util.CulturedNumberToDecimal(bidAmountEntry.Text, 0);
                                if (amount <= 0)
                                {
                                    await Application.Current.MainPage.DisplayAlert("Alert", "Failed to parse the bid amount. Please ensure you entered a valid amount.", AppResources.OkButtonText);
                                    return;
                                }
                                // Defaults to bidding on just this item within its group; the
                                // grouped branch below overwrites ChoiceItemIds.
                                MaxBidPublic maxBid = new MaxBidPublic
                                {
                                    MaxBidAmount = amount,
                                    ItemGroupId = item.details.ItemGroupID,
                                    ChoiceItemIds = new int[] { item.details.ItemID }
                                };

                                //if the textbox entry is great than or equal to MinimumBid
                                if (maxBid.MaxBidAmount >= item.details.MinimumBid)
                                {
                                    if (item.details.GroupedItems.Count > 1)
                                    {
                                        if (groupedItems.FindAll(x => x.Selected == true).Count > 0)

                                        {
                                            var selectedItemList = new List<int>();
                                            foreach (var gitem in groupedItems)
                                            {
                                                if (gitem.Selected == true)
                                                {
                                                    selectedItemList.Add(gitem.ItemID);
                                                }
                                            }
                                            // IDs go in button order. For example, buttons 1 and 3
                                            // selected give the first and third grouped item IDs.
                                            maxBid.ChoiceItemIds = selectedItemList.ToArray();
                                            await Navigation.PushAsync(new PlaceMaxBidPage(maxBid, item.details.ItemID));
                                        }
                                        else
                                        {
                                            await Application.Current.MainPage.DisplayAlert("Alert", "You must choose at least one item from the list to bid on!", AppResources.OkButtonText);
                                        }
                                    }
                                    else
                                    {
                                        await Navigation.PushAsync(new PlaceMaxBidPage(maxBid, item.details.ItemID));
                                    }
                                }
                                else
                                    await Application.Current.MainPage.DisplayAlert("Alert", "You must bid at least the minimum amount (" + Format.Currency(item.details.MinimumBid) + ").", AppResources.OkButtonText);

                            }
                            else
                                await Navigation.PushAsync(new GetApprovedPage(item.details.AuctionID));
                        }
                        else
                            await Navigation.PushAsync(new SignInPage()); //page to sign in
                    };

                    // These three start hidden. The bidding-state switch below makes them visible
                    // only for open states where the user may bid and the lot has not been opened
                    // live.
                    var increaseAbsenteeBidLabel = new Label
                    {
                        Text = "Increase your maximum absentee bid",
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontAttributes = FontAttributes.Italic,
                        FontSize = Device.RuntimePlatform == Device.iOS ? 11 : 12,
                        Margin = new Thickness(0, 10, 0, 0),
                        IsVisible = false,
                    };

                    var placeBidLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            bidAmountEntry,
                            placeBidButton
                        },
                        HorizontalOptions = LayoutOptions.Center,
                        IsVisible = false
                    };

                    var pricingInfoLabel = new Label
                    {
                        Text = "Applicable fees & taxes are added at checkout",
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Start,
                        FontAttributes = FontAttributes.Italic,
                        FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13,
                        IsVisible = false
                    };

                    // Before the pre-auction period, the bid form is replaced by an opening-time
                    // banner: year, month and day with a suffix from Util.GetDaySuffix, hour with
                    // AM/PM, then the time zone name. Otherwise the hidden bid controls are added
                    // in its place.
                    if (item.details.isNowBeforePreAuctionPeriod == true)
                    {
                        toplayout.Children.Add(new Label
                        {
                            Text = "Bidding will open at " + item.details.PreAuctionPeriodDate.Year + " " + item.details.PreAuctionPeriodDate.ToString("MMMM dd") + Util.GetDaySuffix(item.details.PreAuctionPeriodDate.Day) + item.details.PreAuctionPeriodDate.ToString(", htt ") + item.details.TimeZoneName,
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            FontFamily = Constants.FontFamily,
                            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                            FontAttributes = FontAttributes.Bold,
                            BackgroundColor = Color.OrangeRed
                        });
                    }
                    else
                    {
                        toplayout.Children.Add(increaseAbsenteeBidLabel);
                        toplayout.Children.Add(placeBidLayout);
                        toplayout.Children.Add(pricingInfoLabel);
                    }

                    //show the total calculation when more than one unit is sold
                    if (item.details.Quantity > 1)
                    {
                        // For multi-unit lots, this is a reminder that the bid is per unit and
                        // multiplied by Quantity. It uses the words "Your bid amount" and "total"
                        // rather than computed numbers.
                        toplayout.Children.Add(new Label
                        {
                            FormattedText = new FormattedString
                            {
                                Spans =
                                {
                                    new Span
                                    {
                                        Text = "Your bid amount",
                                        FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                                        FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                        ForegroundColor = Color.Black
                                    },
                                    new Span {
                                        Text = " " + item.details.CurrencyCode,
                                        ForegroundColor = Color.LightGray
                                    },
                                    new Span
                                    {
                                        Text = " x " + item.details.Quantity + " = ",
                                        FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                                        FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                        ForegroundColor = Color.Gray
                                    },
                                    new Span
                                    {
                                        Text = "total",
                                        FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                                        FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                        ForegroundColor = Color.Orange
                                    }
                                }
                            },
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontFamily = Constants.FontFamily,
                            Margin = new Thickness(0, 15, 0, 15)
                        });
                    }

                    #region Bidding State Notice

                    //countdown for timed bidding and pre-live bidding
                    if (Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) is BiddingState.BiddingStateType timerState
                        && (timerState == BiddingState.BiddingStateType.TimedBidding || timerState == BiddingState.BiddingStateType.PreLiveBidding))
                    {
                        // The notes start with a newline so they sit under the countdown, and only
                        // timed bidding adds them. An interval of 90 gives "...in intervals of 1
                        // minute 30 seconds ", and an extension of 120 adds "...extended by 2
                        // minutes ". A cap of 5 extensions adds the maximum-extensions sentence,
                        // while a cap of 0 adds nothing.
                        string timedBiddingIntervalNotes = "\n";

                        if ((BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.TimedBidding)
                        {
                            if(item.details.TimedInterval > 0)
                            {
                                timedBiddingIntervalNotes = "" + timedBiddingIntervalNotes + "This auction's lots have bidding end-times staggered in intervals of "+formatSecondsToPeriod(item.details.TimedInterval);
                            }
                            if (item.details.TimedExtension > 0 && item.details.TimedExtendIfWithin > 0)
                            {
                                timedBiddingIntervalNotes += "When a bid is placed (near the ending time) the lot's bidding end-time will be extended by " + formatSecondsToPeriod(item.details.TimedExtension);
                                if(item.details.TimedNumberOfExtensions > 0 && item.details.TimedNumberOfExtensions < 100000) //over 100,000 is "unlimited"
                                    timedBiddingIntervalNotes += $"There will be a maximum of {item.details.TimedNumberOfExtensions} extensions, after which bids will not extend the bidding end-time anymore.";
                            }
                        }

                        //fields
                        timer.Text = Util.GetTimeLeftText(item.details.ItemMillisecondsRemaining);

                        // The shared timer span sits between the prefix and the notes, so the
                        // countdown loop can update it in place. The prefix depends on whether the
                        // state is timed bidding or pre-live bidding.
                        toplayout.Children.Add(new Label
                        {
                            FormattedText = new FormattedString
                            {
                                Spans =
                                {
                                    new Span
                                    {
                                        Text = (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.TimedBidding? "Bidding Ends In: " : "Live Online Auction Starts In: ",
                                        TextColor = Color.Black
                                    },
                                    timer,
                                    new Span
                                    {
                                        Text = timedBiddingIntervalNotes,
                                        TextColor = Color.Black
                                    }
                                }
                            },
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            //font size
                            FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13,
                            Margin = new Thickness(0, 15, 0, 0)
                        });
                        // Not awaited: the countdown runs on its own until the next rebuild or
                        // leaving the page cancels it.
                        startCountDownTimer();
                    }

                    var msgStackLayout = new StackLayout
                    {
                        WidthRequest = 350,
                        HorizontalOptions = LayoutOptions.Center,
                    };


                    // ContentMarkup converts the description to HTML, which the label renders
                    // through its HTML text type.
                    msgStackLayout.Children.Add(new Label
                    {
                        Text = new ContentMarkup(item.details.Description).ToHTML(),
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                        TextType = TextType.Html
                    });

                    var arrowImageView = new Image
                    {
                        Source = "arrow_down_grey.png"
                    };

                    arrowImageView.HeightRequest = 15;

                    // A header with a down arrow and a short separator goes above the description.
                    // The state notices below are appended after the description, in the same
                    // layout.
                    var lotDetailsHeader = new StackLayout
                    {
                        WidthRequest = 350,
                        Children =
                        {
                            new Label
                            {
                                Text = "Lot Details",
                                HorizontalOptions = LayoutOptions.Center,
                                WidthRequest = 350,
                                HorizontalTextAlignment = TextAlignment.Center,
                                FontAttributes = FontAttributes.Bold,
                                FontFamily = Constants.FontFamily,
                                FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13
                            },
                            arrowImageView,
                            new Separator(100, 0)
                        }
                    };

                    toplayout.Children.Add(lotDetailsHeader);
                    toplayout.Children.Add(msgStackLayout);

                    //show a notice for the bidding state
                    if (Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) is BiddingState.BiddingStateType bidtype)
                    {
                        // Finished, and any state without a case, add nothing here.
                        switch(bidtype)
                        {
                            case BiddingState.BiddingStateType.NoBidding:
                                msgStackLayout.Children.Add(new Label
                                {
                                    Text = "Online Bidding For This Item Will Open Soon",
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                                });

                                // When an auctioneer website exists, the notice continues with
                                // text, then a button that opens the site, then closing text. The
                                // button uses the system browser through the Share plugin when
                                // supported, else the embedded browser.
                                if (!string.IsNullOrWhiteSpace(item.details.AuctioneerWebsite))
                                {
                                    msgStackLayout.Children.Add(new Label
                                    {
                                        Text = "\nVisit the ",
                                        HorizontalOptions = LayoutOptions.Center,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                                    });

									var actionButton = new Button
									{
										Text = "Auctioneers Website",
										WidthRequest = 250,
										HorizontalOptions = LayoutOptions.Center,
										FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                                    };
                                    actionButton.Clicked += async (sender, e) =>
                                    {
										if (CrossShare.IsSupported)
											await CrossShare.Current.OpenBrowser(item.details.AuctioneerWebsite);
										else
											//embedded tab browser
											App.WebViewService.LaunchNativeEmbeddedBrowser(item.details.AuctioneerWebsite); //show in native on iOS/Android (or mobile web for other platforms)
									};

                                    msgStackLayout.Children.Add(actionButton);

                                    msgStackLayout.Children.Add(new Label
                                    {
                                        Text = " for other details.",
                                        HorizontalOptions = LayoutOptions.Center,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                                    });
                                }
                                
                                break;
                            case BiddingState.BiddingStateType.BiddingLocked:
                                msgStackLayout.Children.Add(new Label
                                {
                                    Text = "Bidding Locked",
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                                });
                                break;
                            case BiddingState.BiddingStateType.PreLiveBiddingOnly:
                                msgStackLayout.Children.Add(new Label
                                {
                                    Text = "Live Online Bidding Only",
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                                });
                                msgStackLayout.Children.Add(new Label
                                {
                                    Text = "This item can be bid on when the Live Online Auction starts. Absentee bids are not being accepted for this item online. When the live auction starts a button to open the live bidding interface will be available here.",
                                    HorizontalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                                });
                                // Uses the session's local date: abbreviated month and day with a
                                // suffix, then year and 24-hour time, followed by the time zone
                                // name.
                                msgStackLayout.Children.Add(new Label
                                {
                                    Text = "Live Online Auction Starts At " + item.details.SessionDateLocal.ToString("MMM dd") + Util.GetDaySuffix(item.details.SessionDateLocal.Day) + item.details.SessionDateLocal.ToString(" yyyy, HH:mm") + " " + item.details.TimeZoneName,
                                    HorizontalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                                });
                                break;
                            case BiddingState.BiddingStateType.SilentBidding:
                            case BiddingState.BiddingStateType.TimedBidding:
                            case BiddingState.BiddingStateType.PreLiveBidding:
                            case BiddingState.BiddingStateType.LiveBidding:

                                // In the four open states, a bidder with a non-Approved status
                                // never gets the bid form. Pending and denied statuses add a
                                // notice; other statuses, such as card-blacklisted, add nothing.
                                // Users with no bidder record, or an approved one, go to the else
                                // branch.
                                if (item.bidder != null && item.bidder.ApprovalStatus.HasValue && item.bidder.ApprovalStatus != BidderPublic.ApprovalStatusType.Approved)
                                {
                                    if (item.bidder.ApprovalStatus == BidderPublic.ApprovalStatusType.Pending)
                                    {
                                        msgStackLayout.Children.Add(new Label
                                        {
                                            Text = "YOU'RE PENDING APPROVAL",
                                            FontAttributes = FontAttributes.Bold,
                                            HorizontalOptions = LayoutOptions.Center,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                                        });
                                        msgStackLayout.Children.Add(new Label
                                        {
                                            Text = "Your approval to bid on this item and other items in the same auction is currently Pending. The auctioneer will normally review your details and approve(or deny) you within 24 hours. You can contact the auctioneer directly for more information or to inquire about your approval.\n\nYou will receive an email alerting you once you have been approved(or denied). Once you are approved you can return here to bid on this item and other items in this auction.",
                                            HorizontalOptions = LayoutOptions.Center,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                                        });
                                    }
                                    else if (item.bidder.ApprovalStatus == BidderPublic.ApprovalStatusType.Denied)
                                    {
                                        msgStackLayout.Children.Add(new Label
                                        {
                                            Text = "YOU HAVE BEEN DENIED",
                                            FontAttributes = FontAttributes.Bold,
                                            HorizontalOptions = LayoutOptions.Center,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                                        });
                                        msgStackLayout.Children.Add(new Label
                                        {
                                            Text = "You have been Denied approval to bid on this item and all other items in the same auction.\n\nThe auctioneer has sole descretion to approve or deny bidders. The auctioneer may decide to deny bidders for any number of reasons, please contact the auctioneer directly for details.\n\nThis denial only affects this specific auction(and it's items), other auctions are not affected.",
                                            HorizontalOptions = LayoutOptions.Center,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                                        });
                                    }
                                }
                                else
                                {
                                    // Silent bidding adds its explanation, a prompt, and the
                                    // minimum bid with currency.
                                    if (bidtype == BiddingState.BiddingStateType.SilentBidding)
                                    {
                                        msgStackLayout.Children.Add(new Label
                                        {
                                            Text = "SILENT BIDDING",
                                            FontAttributes = FontAttributes.Bold,
                                            HorizontalOptions = LayoutOptions.Center,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                                        });
                                        msgStackLayout.Children.Add(new Label
                                        {
                                            Text = "This item is using Silent Bidding, meaning bids are placed \"blindly\" without knowing the competing bids. At the bidding deadline the highest amount placed will be the winning bid.",
                                            HorizontalOptions = LayoutOptions.Center,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                        });
                                        msgStackLayout.Children.Add(new Label
                                        {
                                            Text = "Enter your silent bid",
                                            FontAttributes = FontAttributes.Bold,
                                            HorizontalOptions = LayoutOptions.Center,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                        });

                                        msgStackLayout.Children.Add(new Label
                                        {
                                            Text = "Minimum Bid: " + Format.Currency(item.details.MinimumBid) + " " + item.details.CurrencyCode,
                                            HorizontalOptions = LayoutOptions.Center,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                                        });
                                    }

                                    //the bid form shows until the item is opened in live bidding
                                    if (!item.details.OpenedLive.HasValue)
                                    {
                                        // OpenedLive having a value means the lot was opened in
                                        // live bidding, after which the form stays hidden. Users
                                        // with no bidder record also see the form here; tapping
                                        // Place Max Bid sends them to the approval page.
                                        increaseAbsenteeBidLabel.IsVisible = true;
                                        placeBidLayout.IsVisible = true;
                                        pricingInfoLabel.IsVisible = true;
                                    }
                                }

                                break;
                        }
                    }
                    
                    #endregion
                    
					// The old tree is replaced only here, after the new one is fully built. An
					// exception while building goes to the catch, which swaps in the error view.
					this._mainStacklayout.Children.Clear();
					// When maintenance is upcoming, the maintenance banner sits above the
					// scroller.
					if (App.MaintenanceMode.UpComming)
					{
						if (maintenanceBannerView == null)
						{
							maintenanceBannerView = new MaintenanceBannerView();
						}
						this._mainStacklayout.Children.Add(maintenanceBannerView);
					}

					var scrollView = new ScrollView
					{
                        VerticalOptions = LayoutOptions.FillAndExpand,//FIX for scroll content of the list
                        HorizontalOptions = LayoutOptions.FillAndExpand,
						Content = toplayout
					};

					var pullToRefresh = new PullToRefreshLayout
					{
                        VerticalOptions = LayoutOptions.FillAndExpand,//FIX for scroll content of the list
                        HorizontalOptions = LayoutOptions.FillAndExpand,
						Content = scrollView
					};
                    // IsRefreshing is bound one way to the page's IsBusy, and pulling runs
                    // RefreshCommand. Both bindings resolve through BindingContext = this.
                    pullToRefresh.SetBinding(PullToRefreshLayout.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);
					pullToRefresh.SetBinding(PullToRefreshLayout.RefreshCommandProperty, "RefreshCommand");

					this._mainStacklayout.Children.Add(pullToRefresh);

                    //only refresh if the session isn't 100% locked
                    if( !(item.details.SessionIsConcluded 
                        || item.details.CurrentBidIsWinner 
                        || (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.Finished
                    ))
                    {
                        // Polling starts only for lots still open, and startAutoRefreshTimer
                        // repeats the same closed check itself. Like the countdown, it is not
                        // awaited.
                        startAutoRefreshTimer();
                    }
                        
                }
                else
                {
                    // A null item (a failed fetch) shows ErrorView, built with this page.
                    this.Content = new ErrorView(this);
                }

			}
			catch (Exception ex)
			{
				App.GoogleAnalytics.SendException(ex);
                this.Content = new ErrorView(this);
            }
            finally
            {
                // Clears both flags whatever the outcome, so later fetches and pull-to-refresh are
                // allowed again.
                this._isRefreshing = false;
                isBusy = false;
            }
        }

        /// <summary>
        /// Builds the multi-line winning or status text. nonPersonal true skips the personal
        /// branch, so the public wording is returned even to the high bidder; RefreshData calls it
        /// with the default false.
        /// </summary>
        private string getBidAmountText(bool nonPersonal = false)
        {
            // The first branch covers concluded sessions, any positive current bid, and the
            // Finished state. The last branch handles lots with no bid, choosing asking bid over
            // estimate by the same rule as the headline label. It pads with newlines so the text
            // keeps a similar line count.
            var mode = getShowWinningBidMode(item.details.ShowWinningBid, item.details.ShowWinningBidOnlyIfSignedIn);

            // if concluded / bid on / finished display the winning bid, otherwise display the asking bid or estimate
            if (item.details.SessionIsConcluded
                || (item.details.CurrentBidAmount != null && item.details.CurrentBidAmount.Value > 0)
                || (item.details.BiddingState != null && (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.Finished)
            )
            {
                // With a positive bid, the signed-in high bidder, or anyone holding a positive max
                // bid on the lot, gets getStatusText's personal wording. Everyone else sees, in
                // order: undisclosed, a sign-in prompt, or the sold line when the mode allows it.
                if (item.details.CurrentBidAmount != null && item.details.CurrentBidAmount.Value > 0)
                {

                    if (!nonPersonal && ((!string.IsNullOrWhiteSpace(Settings.LoginUsername) && item.details.CurrentBidderUsername == Settings.LoginUsername)
                        || (item.details.CurrentUserMaxBid != null && item.details.CurrentUserMaxBid.Value > 0)))
                    {
                        return this.getStatusText();
                    }

                    if (item.details.MaskAllItemsAsUndisclosed)
                        return "Bid Undisclosed";
                    else if (string.IsNullOrWhiteSpace(Settings.LoginUsername) && mode == ShowWinningBidMode.ShowIfSignedIn)
                    {
                        return "Sign in to view winning bid";
                    }
                    else if (mode == ShowWinningBidMode.Show || (mode == ShowWinningBidMode.ShowIfSignedIn && !string.IsNullOrWhiteSpace(Settings.LoginUsername)))
                    {
                        // BidOutOf shows how many choices a takes-all bid covers, for example " /
                        // 3" when CurrentBidChoiceCount is 3; otherwise it is empty.
                        var BidOutOf = (item.details.CurrentBidTakesAll && item.details.CurrentBidChoiceCount > 1 ? " / " + item.details.CurrentBidChoiceCount : "");

                        var bidderPostfix = "";
                        // The BP flag below is recomputed and written back onto item.details.
                        // Normal bidders keep the server flag, while the floor, reserve and system
                        // bidders show BP only when ShowSystemBidderBP is set. Because it is
                        // written back, later calls on the same item see the recomputed value.
                        var usernameDisplay = "";

                        //this will show Buyers Premium for everyone except if the bidder is a system bidder (which doesnt have BP)
                        item.details.ShowWinningBidBuyersPremium = (item.details.ShowWinningBidBuyersPremium 
                                                                        && item.details.CurrentBidderUsername != "floor" 
                                                                        && item.details.CurrentBidderUsername != "reserve" 
                                                                        && item.details.CurrentBidderUsername != "system"
                                                                    )
                                                                    //if enabled on the item (or it's site level defaults) under a new property switch, show BP+Hammer total price for system bidders
                                                                    //i.e. Floor bidder couldn't keep going and the buyer purchased the item via a max-bid amount they made earlier in the auction
                                                                    || (item.details.ShowSystemBidderBP && (item.details.CurrentBidderUsername == "floor" || item.details.CurrentBidderUsername == "reserve" || item.details.CurrentBidderUsername == "system"));

                        // When identities are not all masked, the rules depend on MaskUsernames.
                        // With it set, a floor bidder is masked and written back ("floor" becomes
                        // "f***r"), one hardcoded branded auctioneer ID shows "onsite" instead,
                        // and other names appear as stored. Without it, names over 12 characters
                        // are cut to 10 plus "..". Masking all identities drops the bidder
                        // postfix.
                        if (!item.details.MaskAllIdentities)
                        {
                            if (item.details.MaskUsernames)
                            {
                                //legacy code hardcoding the floor answers back
                                if (item.details.CurrentBidderUsername == "floor")
                                    item.details.CurrentBidderUsername = MaskUsername(item.details.CurrentBidderUsername);

                                if (App.ApplicationSetting.AppBranded.AuctioneerID == 1390)
                                {
                                    usernameDisplay = "onsite";
                                }
                                else
                                {
                                    usernameDisplay = item.details.CurrentBidderUsername;
                                }


                                bidderPostfix = " to " + usernameDisplay;
                                
                            }
                            else if (!string.IsNullOrEmpty(item.details.CurrentBidderUsername) && item.details.CurrentBidderUsername.Length > 12)
                                bidderPostfix = " to " + item.details.CurrentBidderUsername.Substring(0, 10) + "..";
                            else
                                bidderPostfix = !string.IsNullOrEmpty(item.details.CurrentBidderUsername) ? " to " + item.details.CurrentBidderUsername : "";
                        }

                        //hammer postfix
                        string hammerPostfix="";

                        // Combined mode adds BP to the hammer price. For example, hammer 100, BP
                        // 15, quantity 2 and no choice count give "Sold to name for 115 x 2 =
                        // 230", then "(Sold Price)", with amounts formatted by Format.Currency. A
                        // missing BP makes the nullable sum null, and GetValueOrDefault turns that
                        // into 0.
                        if (item.details.ShowWinningBidBuyersPremium && item.details.ShowWinningBidBPCombined)
                        {
                            //if we combine both the Hammer + Buyers Premium
                            return "Sold" + bidderPostfix + " for " 
                                + Format.Currency((item.details.CurrentBidAmount.Value + item.details.CurrentBPAmount).GetValueOrDefault()) //hammer price + BPs (combined)
                                + (item.details.Quantity > 1 || !string.IsNullOrWhiteSpace(BidOutOf) ? (item.details.Quantity > 1 ? " x " + item.details.Quantity : "") + BidOutOf : "") //show quantity of these units sold
                                + (item.details.Quantity > 1 || !string.IsNullOrWhiteSpace(BidOutOf) ? " = " + Format.Currency((item.details.CurrentBidAmount.Value + item.details.CurrentBPAmount).GetValueOrDefault() * (decimal)item.details.Quantity) + BidOutOf : "") //show total amount of purchase
                                + "\n(Sold Price)";
                        }
                        else
                        {
                            // Separate mode shows the hammer price and, when enabled, the BP as "
                            // + 15BP". The total multiplies hammer plus BP (or hammer alone) by
                            // quantity, so 100 + 15 with quantity 2 gives 230. With a choice
                            // count, the total is followed by the same " / n" text.
                            hammerPostfix = 
                                "Sold" + bidderPostfix + " for " 
                                + Format.Currency(item.details.CurrentBidAmount.Value) //hammer price
                                + (item.details.ShowWinningBidBuyersPremium ? " + " + Format.Currency(item.details.CurrentBPAmount.GetValueOrDefault()) + "BP" : "") //buyers premium
                                + (item.details.Quantity > 1 || !string.IsNullOrWhiteSpace(BidOutOf) ? (item.details.Quantity > 1 ? " x " + item.details.Quantity : "") + BidOutOf : "") //show quantity of these units sold
                                + ((item.details.Quantity > 1 || !string.IsNullOrWhiteSpace(BidOutOf) ? " = " + Format.Currency((item.details.CurrentBidAmount.Value + (item.details.ShowWinningBidBuyersPremium ? item.details.CurrentBPAmount.GetValueOrDefault() : decimal.Zero)) * (decimal)item.details.Quantity) + BidOutOf : "")); //show total amount of purchase

                            return hammerPostfix + "\n" + (item.details.ShowWinningBidBuyersPremium ? "(Hammer Price + Buyers Premium)" : "(Hammer Price)");
                        }

                    }

                    // Reached only when the mode is Hide.
                    return "Concluded\n\n";
                }
                else if (string.IsNullOrWhiteSpace(Settings.LoginUsername) && item.details.ShowWinningBidOnlyIfSignedIn)
                {
                    return "Sign in to view winning bid";
                }

                // A lot with no positive bid in the first branch reads "Concluded", after the
                // sign-in prompt check above.
                return "Concluded\n\n";
            }
            else  if (item.details.CurrentBidAmount != null && item.details.CurrentBidAmount.Value > 0)
            {

                // Personal text goes to the signed-in high bidder or to a user with a max bid,
                // unless nonPersonal is set.
                if (!nonPersonal && ((!string.IsNullOrWhiteSpace(Settings.LoginUsername) && item.details.CurrentBidderUsername == Settings.LoginUsername)
                    || (item.details.CurrentUserMaxBid != null && item.details.CurrentUserMaxBid.Value > 0)))
                {
                    return this.getStatusText();
                }
                else
                {
                    // Public wording: amount, currency and bidder, or two newlines when no bidder
                    // is known, so the text keeps three lines.
                    return "Current Bid\n"
                        + Format.Currency(item.details.CurrentBidAmount.Value)
                        + " "
                        + item.details.CurrencyCode
                        + (!string.IsNullOrWhiteSpace(item.details.CurrentBidderUsername) ? "\nby " + item.details.CurrentBidderUsername : "\n\n");
                }

            }
            else
            {
                //otherwise - standard bidding - show either asking bid or estimate
                if (item.details.StartPrice > 0 || (item.details.LowEstimate != null && item.details.LowEstimate > 0 && item.details.HighEstimate != null && item.details.HighEstimate > 0))
                    return (item.details.StartPrice > 0 ? "Asking Bid\n" + Format.Currency(item.details.StartPrice) + " " + item.details.CurrencyCode : "\n")
                                    +
                                    (item.details.StartPrice == 0 && item.details.LowEstimate != null && item.details.LowEstimate > 0 && item.details.HighEstimate != null && item.details.HighEstimate > 0
                                            ? "Estimate\n" + Format.Currency((decimal)item.details.LowEstimate) + " - " + Format.Currency((decimal)item.details.HighEstimate) + " " + item.details.CurrencyCode
                                            : "\n");
                else
                    return "No Bids Yet\n\n";
            }


        }
        /// <summary>
        /// Personal wording for the signed-in user, called from getBidAmountText when that user is
        /// the high bidder or holds a max bid.
        /// </summary>
        private string getStatusText()
        {
            // Same " / n" choice suffix as BidOutOf in getBidAmountText.
            string bidOutOfText = "" + (item.details.CurrentBidTakesAll && item.details.CurrentBidChoiceCount > 1 ? " / " + item.details.CurrentBidChoiceCount : "");

            // With a positive bid, the signed-in high bidder whose bid is the winner sees a won
            // message, with prices only when a positive BP amount exists. Anyone else reaching
            // this branch sees the lost message.
            if (item.details.CurrentBidAmount != null && item.details.CurrentBidAmount.Value > 0)
            {
                // if won display winning bid, otherwise the item went to someone else
                if (!string.IsNullOrWhiteSpace(Settings.LoginUsername) && item.details.CurrentBidderUsername == Settings.LoginUsername && item.details.CurrentBidIsWinner)
                {
                    //buyers premium (hammer price + buyers premium)
                    if (item.details.CurrentBidAmount != null && (item.details.CurrentBPAmount != null && item.details.CurrentBPAmount.Value > 0))
                    {
                        string message = "";
                        // Combined mode shows hammer plus BP as one figure, with the quantity and
                        // choice suffix but no total. For example, hammer 100, BP 15 and quantity
                        // 2 give "You WON this item for 115 x 2".
                        if (item.details.ShowWinningBidBuyersPremium && item.details.ShowWinningBidBPCombined)
                        {
                            //show combined BP+Hammer price
                            message = "You WON this item for " + Format.Currency((item.details.CurrentBidAmount.Value + item.details.CurrentBPAmount).GetValueOrDefault()) //hammer price + BPs (combined)
                                + (item.details.Quantity > 1 || !string.IsNullOrWhiteSpace(bidOutOfText) ? " x " + item.details.Quantity + bidOutOfText : "") + "\n(Sold Price)";
                        }
                        else
                        {
                            // Separate mode gives, for example, "You WON this item for 100 + 15BP"
                            // followed by the label line. With quantity 1 and no choice suffix,
                            // nothing more is appended.
                            string hammerPostfix =
                                "You WON this item for " + Format.Currency(item.details.CurrentBidAmount.Value) //hammer price
                                + (item.details.ShowWinningBidBuyersPremium ? " + " + Format.Currency(item.details.CurrentBPAmount.GetValueOrDefault()) + "BP" : "") //buyers premium
                                + (item.details.Quantity > 1 || !string.IsNullOrWhiteSpace(bidOutOfText) ? " x " + item.details.Quantity + bidOutOfText : ""); // quantity * number of units sold if applicable

                            message = hammerPostfix + "\n" + (item.details.ShowWinningBidBuyersPremium ? "(Hammer Price + Buyers Premium)" : "(Hammer Price)");
                        }

                        return message;
                    }

                    //otherwise, simple message
                    return "You WON this item";
                }

                return "You have lost this item to another bidder";
            }
            else
            {
                // With no positive bid, the signed-in high bidder or a winning flag gives the
                // high-bid message. Everyone else gets the outbid message, which names the user's
                // max bid when it is positive.
                if ((!string.IsNullOrWhiteSpace(Settings.LoginUsername) && item.details.CurrentBidderUsername == Settings.LoginUsername) || item.details.CurrentBidIsWinner)
                {
                    if (item.details.CurrentBidAmount != null && item.details.CurrentBidAmount.Value > 0
                        && item.details.CurrentBidAmount != null && item.details.CurrentBidAmount.Value > 0)
                        return "You have the high bid at " + Format.Currency(item.details.CurrentBidAmount.Value);
                    else
                        return "You have the high bid";
                }
                else
                {
                    if (item.details.CurrentUserMaxBid != null && item.details.CurrentUserMaxBid.Value > 0)
                        return "Your bid of " + Format.Currency(item.details.CurrentUserMaxBid.Value) + " has been outbid." + (item.details.CurrentBidAmount != null && item.details.CurrentBidAmount.Value > 0 ? " Current Bid: " + Format.Currency(item.details.CurrentBidAmount.Value) : "");
                    else
                        return "You have been outbid." + (item.details.CurrentBidAmount != null && item.details.CurrentBidAmount.Value > 0 ? " Current Bid: " + Format.Currency(item.details.CurrentBidAmount.Value) : "");
                }
            }
        }


        #region Countdown Timer
        /// <summary>
        /// Ticks every 500 ms. Each tick writes the remaining time to the shared span, then lowers
        /// ItemMillisecondsRemaining on the current item by 500, so the page counts down locally
        /// between polls. For example, 3000 ms left shows that value, then 2500 on the next tick.
        /// </summary>
        private async Task startCountDownTimer()
        {
            // Each start creates a new source; RefreshData cancels the previous one before this
            // call replaces it.
            countdownTokenSource = new CancellationTokenSource();

            int waitTimeMS = 500;

            while (!countdownTokenSource.Token.IsCancellationRequested)
            {
                timer.Text = Util.GetTimeLeftText(item.details.ItemMillisecondsRemaining);

                item.details.ItemMillisecondsRemaining = item.details.ItemMillisecondsRemaining - waitTimeMS;

                //don't count down if it's "Any Second Now...", and don't allow "Any Second Now..." to show again (the countdown would never end
                if (timer.Text == "Any Second Now...")
                    countdownTokenSource.Cancel();

                // Once GetTimeLeftText returns "Any Second Now...", the source is cancelled, so
                // this delay throws TaskCanceledException at once and the loop ends with that text
                // showing. A cancel from elsewhere ends the loop the same way during the delay.
                await Task.Delay(TimeSpan.FromMilliseconds(waitTimeMS), countdownTokenSource.Token);
            }

        }
        #endregion

        #region Refreshing Bidded Items
        /// <summary>
        /// Polls every _autoRefreshInterval seconds while its token is live, and rebuilds the page
        /// only when the fresh data differs enough to matter.
        /// </summary>
        private async Task startAutoRefreshTimer()
        {
            // The loop keeps its own reference to its source. RefreshData, called at the end of a
            // pass, cancels the field's current source, and a new startAutoRefreshTimer call then
            // replaces the field. This loop therefore sees its own cancelled token and ends while
            // the new loop carries on; reading the field instead would find the new, uncancelled
            // source.
            var loopTokenSource = autoRefreshTokenSource = new CancellationTokenSource();

            //don't need to refresh on closed bidding
            if( item.details.SessionIsConcluded 
                    || item.details.CurrentBidIsWinner 
                    || (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.Finished
            )
            {
                // A closed lot cancels at once, so the while test fails and no poll happens.
                autoRefreshTokenSource.Cancel();
            }
                

            while (!loopTokenSource.Token.IsCancellationRequested)
            {
               
				await Task.Delay(TimeSpan.FromSeconds(_autoRefreshInterval), loopTokenSource.Token);

				// A poll that finds a rebuild in progress is skipped until the next interval.
				if (!this._isRefreshing)
				{
					// _getData returns null on a failed request or an exception; that tick is
					// skipped and the next one tries again.
					var data = await _getData(); //check for new data without refreshing the page
					if (data == null)
						continue;

					//if the new data is still open for bidding, only refresh when something has changed
					if (!data.details.SessionIsConcluded && !data.details.CurrentBidIsWinner && (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), data.details.BiddingState) != BiddingState.BiddingStateType.Finished)
					{
						// For open data, the page is left alone when the bid amount is unchanged
						// and either the state is not timed or pre-live, or the two remaining
						// times differ by at most 5000 ms either way. Local 60000 against fetched
						// 57000 differs by 3000 and is skipped; 60000 against 50000 triggers a
						// rebuild. Closed data skips this block and always rebuilds.
						if (item.details.CurrentBidAmount == data.details.CurrentBidAmount
							//but for timed bidding, the remaining timer in milliseconds must be within 5 seconds
							&& (
							   ((BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), data.details.BiddingState) != BiddingState.BiddingStateType.TimedBidding
							    && (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), data.details.BiddingState) != BiddingState.BiddingStateType.PreLiveBidding
							   )
							   || (((item.details.ItemMillisecondsRemaining - data.details.ItemMillisecondsRemaining) <= 5000)
								  && ((item.details.ItemMillisecondsRemaining - data.details.ItemMillisecondsRemaining) >= -5000)
							   )
							)
						)
							continue; //pause for awhile


					}

					//only finalize the swap if the data change is necessary (down here)
					item = data;
					// RefreshData cancels this loop's token, then starts a fresh countdown and,
					// for open lots, a new polling loop; this loop exits at its next check. Unlike
					// OnAppearing, the remaining time from the response is used as is.
					RefreshData(); //load data


				}
                
            }

        }
        #endregion

        #region Masking
        /// <summary>
        /// Keeps the first and last characters and replaces the rest with stars: "floor" (5
        /// letters) gives "f***r". One- or two-letter names keep only the first letter plus one
        /// star, so "ab" gives "a*". Null and empty input return fixed markers instead of throwing.
        /// </summary>
        public static string MaskUsername(string username)
        {


            if (username == null)
                return "*N*";
            if (username.Length == 0)
                return "*0*";
            if (username.Length <= 2)
                return "" + username[0] + "*";

            return username[0].ToString() + new String('*', (username.Length - 2)) + username[username.Length - 1].ToString();
        }
        #endregion

        #region Refreshing
        /// <summary>
        /// Backing field also read directly by RefreshCommand and reset directly in RefreshData's
        /// finally block.
        /// </summary>
        bool isBusy = false;
        /// <summary>
        /// Raises PropertyChanged only on a real change, so the pull-to-refresh layout's
        /// IsRefreshing binding is updated once per transition.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value)
                {
                    return;
                }

                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Read through the binding; each get creates a new Command. It refetches into item and
        /// rebuilds unless busy. A failed fetch leaves item null, so the rebuild shows the error
        /// view.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (!isBusy)
                    {
                        item = await _getData();
                        RefreshData();
                    }
                });
            }
        }
        #endregion



        /// <summary>
        /// Zero or negative input gives an empty string. Otherwise whole minutes and leftover
        /// seconds are each pluralised, and zero parts are dropped: 90 gives "1 minute 30 seconds
        /// ", 120 gives "2 minutes ", 45 gives "45 seconds ". There is no hour unit, so 3600 gives
        /// "60 minutes ". Every piece ends with a space.
        /// </summary>
        private string formatSecondsToPeriod(int secs)
        {
            if (secs <= 0)
                return "";
            else
            {
                var minutes = secs / 60;
                var seconds = secs % 60;
                return formatSecondsToPeriod_pluralize(minutes, "minute") + formatSecondsToPeriod_pluralize(seconds, "second");

            }
        }
        /// <summary>
        /// Returns "value unit", adding an s for values above 1, plus a trailing space. Zero or
        /// negative gives an empty string, so missing parts vanish from the joined period.
        /// </summary>
        private string formatSecondsToPeriod_pluralize(int value, string unitname)
        {
            if (value <= 0)
                return "";
            else
                return String.Format("{0} {1}", value, unitname) + (value > 1 ? "s " : " ");
        }
    }
}
