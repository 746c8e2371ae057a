/*
 * Loads one auction item's page details over HTTP and rebuilds the whole page in code each time
 * new data arrives. OnAppearing fetches the item and calls RefreshData. RefreshData cancels any
 * running loops, builds a fresh layout tree from the response, swaps it into the fixed root
 * layout, and restarts two background loops. One loop ticks the shared countdown Span every half
 * second; the other polls the server every 20 seconds and rebuilds only when the bid or timing has
 * changed enough. Pull-to-refresh reaches the page through bindings to IsBusy and RefreshCommand,
 * and OnDisappearing cancels both loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Net.Http;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Refractored.XamForms.PullToRefresh;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using caldaZo.resources;
using caldaZo.library.logic;
using caldaZo.library.models;
using caldaZo.library.models.pub;
using caldaZo.library.utility;
using caldaZo.components.scanner;
using caldaZo.components.interfaces;
using caldaZo.components.elements;
using caldaZo.components.views;
using Newtonsoft.Json;

namespace caldaZo.pages
{
    /// <summary>
    /// Page for a single item. All layout is created in RefreshData rather than in XAML, so every
    /// rebuild discards the previous controls and their event handlers.
    /// </summary>
    public class ItemPage : ContentPageExtendedView
    {

        /// <summary>
        /// True only while RefreshData runs. OnAppearing and the auto-refresh loop check it before
        /// fetching, so neither starts a fetch-and-rebuild while another rebuild is in progress.
        /// </summary>
        private bool _isRefreshing = false;
        /// <summary>
        /// Backing field for IsBusy. RefreshData's finally block writes this field directly, so
        /// that reset does not raise PropertyChanged.
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// Set once in the constructor and substituted into the details endpoint template by
        /// _getData.
        /// </summary>
        private int _itemID      { get; set; }
        /// <summary>
        /// A single Span shared across rebuilds. Each rebuild places it in the new countdown label,
        /// and startCountDownTimer rewrites its Text every tick. Because the Span outlives any one
        /// layout, the countdown keeps updating whichever label currently holds it.
        /// </summary>
        private Span timer = new Span
        {
            FontSize = Device.RuntimePlatform == Device.iOS ? 15 : 16, FontAttributes = FontAttributes.Bold | FontAttributes.Italic, TextColor = Color.Black
        };
        /// <summary>
        /// Permanent root assigned to Content. RefreshData clears its children and adds the newly
        /// built pull-to-refresh tree, so Content itself only changes for the error view.
        /// </summary>
        private StackLayout _mainStacklayout = new StackLayout();
        /// <summary>
        /// Latest server response. It is null when the fetch fails, and RefreshData then shows
        /// ErrorView. startCountDownTimer decrements its remaining milliseconds in place.
        /// </summary>
        private ItemPageResponse item;
        /// <summary>
        /// Seconds that the auto-refresh loop waits between polls.
        /// </summary>
        private int _autoRefreshInterval = 20;
        /// <summary>
        /// Replaced by each startCountDownTimer call. RefreshData and OnDisappearing cancel it to
        /// stop the half-second tick.
        /// </summary>
        private System.Threading.CancellationTokenSource countdownTokenSource;
        /// <summary>
        /// Points at the newest auto-refresh loop's token source. Cancelling it stops that loop
        /// after its current delay.
        /// </summary>
        private System.Threading.CancellationTokenSource autoRefreshTokenSource;

        /// <summary>
        /// itemTitle is only shown until the first successful RefreshData replaces the title with
        /// the server's item title.
        /// </summary>
        public ItemPage(int itemID, string itemTitle)
        {
            _itemID                  = itemID;
            this.Title                   = itemTitle;
            this.BackgroundColor         = Color.White;
            // The Menu toolbar item requires the application's MainPage to be a FlyoutPage.
            // Setting IsPresented opens its flyout.
            this.ToolbarItems.Add(new ToolbarItem("Menu", "", () => { ((Xamarin.Forms.FlyoutPage)Xamarin.Forms.Application.Current.MainPage).IsPresented = true; }, ToolbarItemOrder.Default));
                                 
            this.BackgroundColor = Color.White;
            // Shows the empty root until data arrives, so the page renders blank rather than with
            // stale content.
            this.Content = _mainStacklayout;
            // Makes the page its own binding source, so the "IsBusy" and "RefreshCommand" bindings
            // that RefreshData sets on the pull-to-refresh layout resolve against this instance.
            this.BindingContext = this;
        }

        /// <summary>
        /// Runs on every appearance, including a return from pages pushed from here. It re-fetches
        /// unless a rebuild is already running.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Restores the root layout in case the previous RefreshData left ErrorView as Content.
            this.Content = _mainStacklayout;

            // keep the previously known remaining time if the refreshed one is longer
            if (!_isRefreshing)
            {
                // On first appearance item is null, so this is 0 and no clamping happens. For
                // example, with 30000 ms known locally, a response of 32000 is replaced by 30000,
                // while a response of 28000 is kept.
                var currItemTimeRemaining = item?.details?.ItemMillisecondsRemaining ?? 0;
                // May return null. The clamp below then does nothing, because the null-conditional
                // chain yields 0.
                item                      = await _getData();

                // Both sides must be positive before the server value is overwritten. An expired
                // local countdown of 0 or below never replaces fresh data.
                if (currItemTimeRemaining > 0 && currItemTimeRemaining < (item?.details?.ItemMillisecondsRemaining ?? 0)) 
                    item.details.ItemMillisecondsRemaining = currItemTimeRemaining;
                
                // Called even when the fetch failed, because RefreshData turns a null item into
                // ErrorView.
                RefreshData();
            }
        }
        /// <summary>
        /// Stops both loops so a hidden page neither ticks nor polls. The next OnAppearing fetches
        /// again and RefreshData starts new loops.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Cancelling makes the pending Task.Delay in each loop end with a cancellation
            // exception, which ends that loop.
            if (countdownTokenSource != null && !countdownTokenSource.IsCancellationRequested) countdownTokenSource.Cancel();
            if (autoRefreshTokenSource != null && !autoRefreshTokenSource.IsCancellationRequested) autoRefreshTokenSource.Cancel();
        }
        /// <summary>
        /// Builds the URL by substituting the item ID into the details endpoint template and
        /// appending it to the common API base. The body is deserialized as JSON. A non-success
        /// status or any exception yields null, and exceptions are also sent to analytics, so every
        /// caller must handle null.
        /// </summary>
        private async Task<ItemPageResponse> _getData()
        {
            try
            {
                var response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Items_GetPageDetails.Replace("{{itemID}}", _itemID.ToString()));
                // Reads the body only on a success status. Other statuses return null without
                // logging.
                if (response.IsSuccessStatusCode) return JsonConvert.DeserializeObject<ItemPageResponse>(await response.Content.ReadAsStringAsync());
                else return null;
            }
            catch (Exception exc)
            {
                App.GoogleAnalytics.SendException(exc);
                return null;
            }
        }
        /// <summary>
        /// Rebuilds the whole page from item synchronously, then restarts the countdown and
        /// auto-refresh loops when the state calls for it. Both loops are cancelled first so that
        /// at most one countdown decrements item's remaining time and at most one poll runs;
        /// otherwise repeated rebuilds would stack loops and speed up the countdown.
        /// </summary>
        private void RefreshData()
        {
            // Reset in the finally block, so any exception during the build still clears it.
            _isRefreshing = true;
            try
            {
                // The countdown loop reads item on every tick. Without this cancel, an old loop
                // would keep decrementing the newly assigned item alongside the new loop.
                if (countdownTokenSource != null && !countdownTokenSource.IsCancellationRequested) countdownTokenSource.Cancel();
                if (autoRefreshTokenSource != null && !autoRefreshTokenSource.IsCancellationRequested) autoRefreshTokenSource.Cancel();

                // A null item, from a failed fetch, falls to the else branch and shows ErrorView.
                if (item != null)
                {
                    // Replaces the title passed to the constructor with the server's title.
                    this.Title = item.details.Title;
                    // Everything is added to this local layout and moved into _mainStacklayout
                    // only at the end. An exception part-way through therefore never shows a
                    // half-built page; the catch shows ErrorView instead.
                    var MainStackLayout = new StackLayout
                    {
                        BackgroundColor = Color.White,
                        Margin = new Thickness(30, 15),
                        HorizontalOptions = LayoutOptions.Center
                    };

                    #region PREPARE BID DETAILS
                    // Lot Number
                    var lotLabel = new Label {
                        Text = item.details.ShowLotNumber ? ("Lot " + item.details.Lot + item.details.ALot) : "", FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalTextAlignment = TextAlignment.Start, FontAttributes = FontAttributes.Bold, FontFamily = Constants.FontFamily
                    };
                    // title
                    var titleLabel = new Label {
                        Text = item.details.Title, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalTextAlignment = TextAlignment.Start, FontFamily = Constants.FontFamily
                    };

                    // status of lot(sold, not sold, bidding open etc)
                    var statusLabel     = new Label { FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13, FontFamily = Constants.FontFamily, HorizontalTextAlignment = TextAlignment.Center };
                    // Gallery built from the item details, with a fixed 200 height that matches
                    // its bordered wrapper added further down.
                    MediaGalleryScroller mediaGallery = new MediaGalleryScroller(item.details) { HeightRequest = 200 };
                    // Enum.Parse maps the BiddingState string to the enum by member name. A string
                    // that matches no member throws, and the outer catch then shows ErrorView.
                    // This branch covers every item whose bidding is over: a concluded session, a
                    // winning current bid, or a Finished state.
                    if (item.details.SessionIsConcluded || item.details.CurrentBidIsWinner || (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.Finished)
                    {
                        statusLabel.TextColor = Color.FromHex(Constants.Color_Red);
                        // When the item hides the winning bid from anonymous users and no login
                        // username is stored, the price is replaced by a sign-in prompt.
                        if (item.details.ShowWinningBidOnlyIfSignedIn && string.IsNullOrWhiteSpace(Settings.LoginUsername))
                            statusLabel.Text = "Sign in to view winning bid";
                        else
                        {
                            // A winning bid shows "Sold". Otherwise, a session that is not
                            // concluded and dated within the last seven days (UTC) shows "Pending
                            // Sale", and anything else shows "Not Sold". Both of the latter
                            // include the high bid when one exists.
                            if (item.details.CurrentBidIsWinner)
                            {
                                if (item.details.CurrentBidAmount != null)
                                {
                                    // Total is the bid times the quantity plus the buyer's
                                    // premium, and the premium is left out when the bidder
                                    // username is "floor". For example, a bid of 100, quantity 3
                                    // and premium 30 gives 330, or 300 for "floor". A null premium
                                    // counts as 0.
                                    var itemTotal = (item.details.CurrentBidAmount.Value * item.details.Quantity) + (item.details?.CurrentBidderUsername == "floor" ? decimal.Zero : item.details.CurrentBPAmount.GetValueOrDefault());
                                    // The buyer is appended only when a bidder username is
                                    // present.
                                    statusLabel.Text = "Sold for " + Format.Currency(itemTotal) + " " + item.details.CurrencyCode + (!string.IsNullOrWhiteSpace(item.details.CurrentBidderUsername) ? " to " + item.details.CurrentBidderUsername : "");
                                }
                                else
                                    statusLabel.Text = "Sold" + (!string.IsNullOrWhiteSpace(item.details.CurrentBidderUsername) ? " to " + item.details.CurrentBidderUsername : "");
                            }
                            else if (!item.details.SessionIsConcluded && item.details.SessionDate.AddDays(7) > DateTime.UtcNow) statusLabel.Text = "Pending Sale (Bidding Over)" + (item.details.CurrentBidAmount != null ? ", High Bid was: " + Format.Currency(item.details.CurrentBidAmount.Value) : "");
                            else statusLabel.Text = "Not Sold (Bidding Over)" + (item.details.CurrentBidAmount != null ? ", High Bid was: " + Format.Currency(item.details.CurrentBidAmount.Value) : "");
                        }
                    } else
                    {
                        // Open-bidding branch: shows the current bid when one exists, otherwise
                        // the asking bid, the estimate or "No Bids Yet".
                        statusLabel.TextColor = Color.FromHex(Constants.Color_Blue);                       
                        if (item.details.CurrentBidAmount != null) statusLabel.Text = "Current Bid: " + Format.Currency(item.details.CurrentBidAmount.Value) + " " + item.details.CurrencyCode + (!string.IsNullOrWhiteSpace(item.details.CurrentBidderUsername) ? " by " + item.details.CurrentBidderUsername : "");
                        else
                        {
                            // The asking part appears only when StartPrice > 0. The estimate part
                            // appears only when StartPrice == 0 and both estimates are positive,
                            // so at most one part is non-empty. For example, StartPrice 0 with
                            // estimates 50 and 80 gives "Estimate: 50 - 80" plus the currency
                            // code. A negative StartPrice produces neither part.
                            statusLabel.Text = (item.details.StartPrice > decimal.Zero ? "Asking Bid: " + Format.Currency(item.details.StartPrice) + " " + item.details.CurrencyCode : "") + (item.details.StartPrice == decimal.Zero && (item.details.LowEstimate != null && item.details.LowEstimate.Value > 0 && (item.details.HighEstimate != null && item.details.HighEstimate.Value > 0)) ? "Estimate: " + Format.Currency(item.details.LowEstimate.Value) + " - " + Format.Currency(item.details.HighEstimate.Value) + " " + item.details.CurrencyCode : "");
                            // Reached when there is no asking price and no complete positive
                            // estimate.
                            if (string.IsNullOrEmpty(statusLabel.Text))
                            {
                                statusLabel.Text = "No Bids Yet";
                            }
                        }
                    }

                    // A positive ItemNotificationSubscribed value marks the item as subscribed and
                    // selects the filled icon.
                    var notifyImage = new Image { WidthRequest = 36, HeightRequest = 36, HorizontalOptions = LayoutOptions.Center, Source = (item.details.ItemNotificationSubscribed > 0 ? "ic_speaker_phone_subbed.png" : "ic_speaker_phone.png") };
                    // Tapping toggles the item notification subscription on the server. The icon
                    // and the local flag change only after a success response, so they follow the
                    // server's state.
                    notifyImage.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async () =>
                        {
                            // Errors are only sent to analytics; the user sees no message for an
                            // exception here.
                            try
                            {
                                // Anonymous users are sent to SignInPage instead of toggling.
                                if (await Settings.IsLoggedIn())
                                {
                                    // The current local flag decides the direction: subscribed
                                    // sends DELETE, unsubscribed sends PUT, both to the same
                                    // endpoint.
                                    if (item.details.ItemNotificationSubscribed > 0)
                                    {
                                        // Unsubscribes with a DELETE to the item notification
                                        // endpoint.
                                        var response = await Api.SendRequestAsync(HttpMethod.Delete, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Subscriptions_AddDeleteItemNotification.Replace("{{itemID}}", item.details.ItemID.ToString()));
                                        // Only a success status updates the icon, the flag, the
                                        // toast and the analytics event.
                                        if (response.IsSuccessStatusCode)
                                        {
                                            // Switches to the unsubscribed icon once the server
                                            // has confirmed.
                                            notifyImage.Source = "ic_speaker_phone.png";
                                            // Resetting to 0 makes the next tap take the subscribe
                                            // branch.
                                            item.details.ItemNotificationSubscribed = 0;
                                            // Short on-screen confirmation through the platform
                                            // IMessage service.
                                            DependencyService.Get<IMessage>().ShortAlert("Unsubscribed from Item Notification");
                                            // Records the change in analytics with the username
                                            // and item ID.
                                            App.GoogleAnalytics.SendEvent("Unsubscribed from Item Notification", new Dictionary<string, string> { { "Username", Settings.LoginUsername }, { "ItemID", item.details.ItemID.ToString() } });
                                        }
                                        else
                                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                    }
                                    else
                                    {
                                        // Subscribes with a PUT to the same endpoint used for
                                        // unsubscribing.
                                        var response = await Api.SendRequestAsync(HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Subscriptions_AddDeleteItemNotification.Replace("{{itemID}}", item.details.ItemID.ToString()));
                                        // Only a success status updates the icon, the flag, the
                                        // toast and the analytics event.
                                        if (response.IsSuccessStatusCode)
                                        {
                                            // Switches to the subscribed icon once the server has
                                            // confirmed.
                                            notifyImage.Source = "ic_speaker_phone_subbed.png";
                                            // Stores the item ID as the flag value, which the > 0
                                            // checks read as subscribed for positive IDs.
                                            item.details.ItemNotificationSubscribed = item.details.ItemID;
                                            // Short on-screen confirmation through the platform
                                            // IMessage service.
                                            DependencyService.Get<IMessage>().ShortAlert("Subscribed to Item Notification");
                                            // Records the change in analytics with the username
                                            // and item ID.
                                            App.GoogleAnalytics.SendEvent("Subscribed to Item Notification", new Dictionary<string, string> { { "Username", Settings.LoginUsername }, { "ItemID", item.details.ItemID.ToString() } });
                                        }
                                        else
                                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                    }
                                }
                                else
                                    await Navigation.PushAsync(new SignInPage());
                            }
                            catch (Exception exc)
                            {
                                // Only reports the exception; the icon and flag keep their
                                // previous values.
                                App.GoogleAnalytics.SendException(exc);
                            }
                            // Explicit end of the async lambda; the Command has nothing to return.
                            return;
                        })
                    });

                    // Bookmark icon chosen from Bookmarked > 0, following the same convention as
                    // the notification flag.
                    var bookmarkImg = new Image { WidthRequest = 36, HeightRequest = 36, HorizontalOptions = LayoutOptions.Center, Source = (item.details.Bookmarked > 0 ? "bookmarked.png" : "bookmark.png") };
                    // Tapping toggles the bookmark on the server. The icon and local state change
                    // only after a success response.
                    bookmarkImg.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async () =>
                        {
                            // Errors are only sent to analytics; the user sees no message for an
                            // exception here.
                            try
                            {
                                // Anonymous users are sent to SignInPage instead of toggling.
                                if (await Settings.IsLoggedIn())
                                {
                                    // The current local flag decides the direction: bookmarked
                                    // sends DELETE, not bookmarked sends POST.
                                    if (item.details.Bookmarked > 0)
                                    {
                                        // Removes the bookmark with a DELETE.
                                        var response = await Api.SendRequestAsync(HttpMethod.Delete, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Bookmarks_AddDelete.Replace("{{itemID}}", item.details.ItemID.ToString()));
                                        // Only a success status updates the icon, the flag, the
                                        // toast and the analytics event.
                                        if (response.IsSuccessStatusCode)
                                        {
                                            // Switches to the empty bookmark icon once the server
                                            // has confirmed.
                                            bookmarkImg.Source = "bookmark.png";
                                            // Resetting to 0 makes the next tap take the add
                                            // branch.
                                            item.details.Bookmarked = 0;
                                            // Short on-screen confirmation through the platform
                                            // IMessage service.
                                            DependencyService.Get<IMessage>().ShortAlert("Removed Item Bookmark");
                                            // Records the removal in analytics with the username
                                            // and item ID.
                                            App.GoogleAnalytics.SendEvent("Removed Item Bookmark", new Dictionary<string, string> { { "Username", Settings.LoginUsername }, { "ItemID", item.details.ItemID.ToString() } });
                                        }
                                        else
                                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                    }
                                    else
                                    {
                                        // Adds the bookmark with a POST.
                                        var response = await Api.SendRequestAsync(HttpMethod.Post, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Bookmarks_AddDelete.Replace("{{itemID}}", item.details.ItemID.ToString()));
                                        // Only a success status updates the icon, the flag, the
                                        // toast and the analytics event.
                                        if (response.IsSuccessStatusCode)
                                        {
                                            // Switches to the filled bookmark icon once the server
                                            // has confirmed.
                                            bookmarkImg.Source = "bookmarked.png";
                                            // Stores the item ID as the flag value, so positive
                                            // IDs read as bookmarked.
                                            item.details.Bookmarked = item.details.ItemID;
                                            // Short on-screen confirmation through the platform
                                            // IMessage service.
                                            DependencyService.Get<IMessage>().ShortAlert("Item Bookmarked");
                                            // Records the bookmark in analytics with the username
                                            // and item ID.
                                            App.GoogleAnalytics.SendEvent("Item Bookmarked", new Dictionary<string, string> { { "Username", Settings.LoginUsername }, { "ItemID", item.details.ItemID.ToString() } });
                                        }
                                        else
                                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                    }
                                }
                                else
                                    await Navigation.PushAsync(new SignInPage());
                            }
                            catch (Exception exc)
                            {
                                // Only reports the exception; the icon and flag keep their
                                // previous values.
                                App.GoogleAnalytics.SendException(exc);
                            }
                            // Explicit end of the async lambda; the Command has nothing to return.
                            return;
                        })
                    });
                    // Each icon sits in a light-gray stack with 1 unit of padding, which draws a
                    // thin border around it. The left one has a horizontal margin of 15 that
                    // spaces the pair apart.
                    var secondaryButtonArea = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            new StackLayout {
                                // notifyImage and bookmarkImg are captured by their tap handlers,
                                // which change their Source in place without a rebuild.
                                Children = { notifyImage },
                                BackgroundColor = Color.LightGray, Padding = 1, Margin = new Thickness(15, 0)
                            },
                            new StackLayout {
                                Children = { bookmarkImg }, 
                                BackgroundColor = Color.LightGray, Padding = 1, Margin = new Thickness(0)
                            }
                        }, HorizontalOptions = LayoutOptions.Center
                    };

                    // Live and approval buttons exist only while the session is not concluded.
                    // They are added above the lot label, so they appear at the top of the page.
                    if (!item.details.SessionIsConcluded)
                    {
                        // The Live Now button is only added further down for a live session and a
                        // bidder who is neither denied nor blacklisted.
                        var btnLiveNow = new Button() { Text = "Live Now", BackgroundColor = Color.FromHex(Constants.Color_Red), TextColor = Color.White, HorizontalOptions = LayoutOptions.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, CornerRadius = 10 };
                        // Checks the approval status in order: Denied, Pending,
                        // CreditCardBlackListed, Approved. A null bidder, a null status or any
                        // other status falls through to the "Not Approved" message page.
                        btnLiveNow.Clicked += async (object sender, EventArgs e) => {
                            // Anonymous users are sent to SignInPage before any approval check.
                            if (await Settings.IsLoggedIn())
                            {
                                if (item.bidder != null && item.bidder.ApprovalStatus != null && item.bidder.ApprovalStatus == BidderPublic.ApprovalStatusType.Denied)
                                {
                                    // A denied bidder gets a message page explaining the denial
                                    // instead of the live bidding view.
                                    await Navigation.PushAsync(new ShowMessagePage("Approval Denied", 
                                                                                   "You have been denied from bidding in this auction.", 
                                                                                   "The auctioneer has looked over your details and has decided to deny you from participating in this particular auction.\n\nNote that this denial is only for this specific auction, your ability to bid in other auctions isn't impacted.\n\nFor more information on the approval process for this auction and / or the reason you have been denied please contact the auctioneer directly."));
                                }
                                else if (item.bidder != null && item.bidder.ApprovalStatus != null && item.bidder.ApprovalStatus == BidderPublic.ApprovalStatusType.Pending)
                                {
                                    // Unlike the other message pages, the pending one also
                                    // receives the auction session ID.
                                    await Navigation.PushAsync(new ShowMessagePage("Approval Pending",
                                                                                   "Your approval to bid in this auction is currently pending.",
                                                                                   "The auctioneer knows you want to bid, but they want to check your details first.\n\nAfter the auctioneer checks your submitted information they will either approve or deny your request to bid in this auction.You will be sent an email to notify you when you have been approved(or denied).\n\nThank you for your patience. ",
                                                                                   item.details.AuctionSessionID));
                                }
                                else if (item.bidder != null && item.bidder.ApprovalStatus != null && item.bidder.ApprovalStatus == BidderPublic.ApprovalStatusType.CreditCardBlackListed)
                                {
                                    // A blacklisted card gets its own denial message page instead
                                    // of the live bidding view.
                                    await Navigation.PushAsync(new ShowMessagePage("Approval Denied",
                                                                                   "You have been denied from bidding in this auction.",
                                                                                   "The credit card that was used at signup has been used by a different user that was blocked by this auctioneer. If you think this is a mistake, please contact the support staff by calling 1-555-010-0199 and we will investigate and resolve this issue.\n\nThe ability and decision to approve or deny a bidder is soley up to the auctioneer.\n\nNote that this denial is only for this specific auctioneer. Your ability to bid in other auctions from other auctioneers isn't impacted."));
                                }
                                else if (item.bidder != null && item.bidder.ApprovalStatus != null && item.bidder.ApprovalStatus == BidderPublic.ApprovalStatusType.Approved)
                                {
                                    // Logs the launch with the username and session ID before
                                    // re-authenticating.
                                    App.GoogleAnalytics.SendEvent("Item Page - Launched Live Bidding", new Dictionary<string, string> { { "Username", Settings.LoginUsername }, { "SessionID", item.details.AuctionSessionID.ToString() } });
                                    // Runs before the URL is built, because the URL embeds
                                    // Settings.LoginID and Settings.TransferToken.
                                    await Api.LoginOrReAuth();

                                    // Fills the placeholders in the live bidding
                                    // login-and-redirect template: registrant ID, transfer token,
                                    // session ID, URL root, and the root passed through
                                    // Util.CleanUrl. It opens in the external browser when
                                    // CrossShare is supported, otherwise in the embedded browser
                                    // with the same URL.
                                    if (CrossShare.IsSupported) await CrossShare.Current.OpenBrowser(Endpoints.Url_LoginAndRedirectLiveBidding.Replace("{{registrantID}}", Settings.LoginID).Replace("{{token}}", Settings.TransferToken).Replace("{{sessionID}}", item.details.AuctionSessionID.ToString()).Replace("{{UrlRoot}}", Settings.UrlRoot).Replace("{{UrlRootClean}}", Util.CleanUrl(Settings.UrlRoot)));
                                    else App.WebViewService.LaunchNativeEmbeddedBrowser(Endpoints.Url_LoginAndRedirectLiveBidding.Replace("{{registrantID}}", Settings.LoginID).Replace("{{token}}", Settings.TransferToken).Replace("{{sessionID}}", item.details.AuctionSessionID.ToString()).Replace("{{UrlRoot}}", Settings.UrlRoot).Replace("{{UrlRootClean}}", Util.CleanUrl(Settings.UrlRoot)));
                                }
                                else
                                    await Navigation.PushAsync(new ShowMessagePage("Not Approved", "Must be approved to participate in the live bidding", "You are not approved for this auction. You must be approved to view and/or place bids in the live auction. Go back to the item or auction page and click 'Get Approved' to complete the application."));
                            }
                            else
                                await Navigation.PushAsync(new SignInPage());
                        };

                        // Leads logged-in users to GetApprovedPage for this auction.
                        var btnGetApproved = new Button() { Text = "Get Approved", HorizontalOptions = LayoutOptions.Center, BackgroundColor = Color.FromHex(Constants.Color_Green), FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextColor = Color.White, CornerRadius = 10 };
                        // Anonymous users are sent to SignInPage first.
                        btnGetApproved.Clicked += async (object sender, EventArgs e) => {                     
                            // Passes the auction ID, not the session or item ID.
                            if (await Settings.IsLoggedIn()) await Navigation.PushAsync(new GetApprovedPage(item.details.AuctionID));
                            else await Navigation.PushAsync(new SignInPage());
                        };

                        // Button placement. With no bidder record and a live session, both buttons
                        // appear side by side at 150 wide. With no bidder record and no live
                        // session, only Get Approved appears at 250. With a bidder record, Live
                        // Now appears alone at 250 only when the session is live and the status is
                        // not Denied or CreditCardBlackListed. A pending bidder therefore still
                        // sees Live Now, and its click shows the pending message.
                        if (item.bidder == null) // this person isn't signed up at all
                        {
                            // The live state decides whether Live Now is offered next to Get
                            // Approved.
                            if (item.details.SessionIsLive)
                            {
                                // Narrower widths let both buttons fit on one row.
                                btnGetApproved.WidthRequest = 150;
                                btnLiveNow.WidthRequest = 150;
                                // Horizontal row holding both buttons side by side.
                                MainStackLayout.Children.Add(new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Children = { btnGetApproved, btnLiveNow }, 
                                    HorizontalOptions = LayoutOptions.Center
                                });
                            }
                            else
                            {
                                // Get Approved alone gets the full 250 width.
                                btnGetApproved.WidthRequest = 250;
                                // Only Get Approved is shown while the session is not live.
                                MainStackLayout.Children.Add(btnGetApproved);
                            }
                        }
                        else if (item.bidder != null)
                        {
                            // Denied and blacklisted bidders get no top button at all; their
                            // explanation is added to the description section further down.
                            if (item.bidder.ApprovalStatus != BidderPublic.ApprovalStatusType.Denied && item.bidder.ApprovalStatus != BidderPublic.ApprovalStatusType.CreditCardBlackListed)
                            {
                                // Outside a live session, approved or pending bidders see no top
                                // button.
                                if (item.details.SessionIsLive)
                                { 
                                    // Live Now alone gets the full 250 width.
                                    btnLiveNow.WidthRequest = 250;                                    
                                    // Live Now is the only top button for a bidder record.
                                    MainStackLayout.Children.Add(btnLiveNow);
                                }                               
                            }                            
                        }
                    }

                    // lot / title / media / status
                    MainStackLayout.Children.Add(lotLabel);
                    // The title is added after the lot line, which is empty text when the lot
                    // number is hidden.
                    MainStackLayout.Children.Add(titleLabel);
                    // The gray outer stack with 1 unit of padding draws a border around the white
                    // gallery. The height is fixed to the gallery's 200.
                    MainStackLayout.Children.Add(new StackLayout { Children = { new StackLayout { Children = { mediaGallery }, BackgroundColor = Color.White } }, BackgroundColor = Color.LightGray, Padding = 1, HeightRequest = 200, HorizontalOptions = LayoutOptions.Center });
                    // The status text was chosen by the ended-or-open branches above.
                    MainStackLayout.Children.Add(statusLabel);
                    
                    // bookmark & notify buttons
                    MainStackLayout.Children.Add(secondaryButtonArea);
                    // Closes the header section before the optional tied, grouped and bid
                    // sections.
                    MainStackLayout.Children.Add(new Separator(275, 10));
                    #endregion

                    #region TIED ITEMS INFO
                    // if this item is part of a shared order index (i.e. tied to other items by Lot) then show an alert/information
                    if ((BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.TimedBidding && item.details.GroupedItems.Count <= 1)
                    {
                        // A null list counts as 0. The notice needs at least two tied items.
                        if ((item.details.SharedOrderIndexItems?.Count ?? 0) > 1)
                        {
                            // Each entry is the lot number followed by ALot, so Lot 12 with ALot
                            // "A" gives "12A".
                            List<string> lots = new List<string>();
                            // One entry per tied item.
                            foreach (var tiedItemPublic in item.details.SharedOrderIndexItems)
                                lots.Add(tiedItemPublic.Lot + tiedItemPublic.ALot);
                            // Joined with ", " into the single notice sentence.
                            if (lots.Count > 1) 
                                MainStackLayout.Children.Add(new Label() { Margin = new Thickness(0, 15, 0, 0), HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13, 
                                                                           FormattedText = new FormattedString { Spans = { new Span { Text = "Lots '" + string.Join(", ", lots) + "' are tied together. They will end at the same time and if applicable, share the same bid extensions.", TextColor = Color.Black } }} });
                        }
                    }
                    #endregion
                                      
                    #region GROUPED LOT FEATURE                   
                    // groupedItems holds one selectable entry per grouped item, numbered 1 to n by
                    // count. The Place Max Bid handler reads it later, and it stays empty when
                    // this section is not built.
                    var groupedItems = new List<GroupedItem>();
                    // Numbers shown on the grouped item buttons, starting from 1.
                    int count = 1;
                    // The grouped selector appears only for a group of more than one, when the
                    // current bid is not the winner and the session is not concluded. The bidding
                    // state must also be PreLive, Silent, Timed or Live.
                    if (item.details.GroupedItems != null && item.details.GroupedItems.Count > 1 && !item.details.CurrentBidIsWinner && !item.details.SessionIsConcluded)
                    {
                        // this item is part of a grouped item
                        if ((BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.PreLiveBidding
                            || (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.SilentBidding
                            || (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.TimedBidding
                            || (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.LiveBidding)
                        {
                            // One, All and Custom act as a mode switch: the selected mode is green
                            // with white text, the others white with gray text. One starts
                            // selected.
                            var oneButton = new Button() { BorderColor = Color.FromHex(Constants.Color_DarkGray), TextColor = Color.White, BackgroundColor = Color.FromHex(Constants.Color_Green), Text = "One" };
                            // All starts unselected.
                            var allButton = new Button() { BorderColor = Color.FromHex(Constants.Color_DarkGray), TextColor = Color.FromHex(Constants.Color_DarkGray), BackgroundColor = Color.White, Text = "All" };
                            // Custom starts unselected.
                            var customButton = new Button() { BorderColor = Color.FromHex(Constants.Color_DarkGray), TextColor = Color.FromHex(Constants.Color_DarkGray), BackgroundColor = Color.White, Text = "Custom" };
                            // One numbered button per grouped item, in the order the server lists
                            // them.
                            foreach (var _groupeditem in item.details.GroupedItems)
                            {
                                // Pairs a numbered button with the grouped item's ID.
                                var groupeditem = new GroupedItem
                                {
                                    GroupedItemButton = new Button() { BackgroundColor = Color.White, BorderColor = Color.FromHex(Constants.Color_DarkGray), TextColor = Color.FromHex(Constants.Color_DarkGray), Text = count.ToString(), BorderWidth = 1, WidthRequest = 60  }, ItemID = _groupeditem.ItemID
                                };
                                // Tapping a number flips that entry's Selected flag and moves the
                                // mode highlight to Custom. The numbered button's own colors stay
                                // as they are.
                                groupeditem.GroupedItemButton.Clicked += (sender, e) =>
                                {
                                    // Toggles membership in the bid: Place Max Bid collects every
                                    // entry with Selected set.
                                    groupeditem.Selected = !groupeditem.Selected;
                                    // Any manual pick makes Custom the highlighted mode.
                                    customButton.BackgroundColor = Color.FromHex(Constants.Color_Green);
                                    customButton.TextColor = Color.White;
                                    oneButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                    oneButton.BackgroundColor = Color.White;
                                    allButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                    allButton.BackgroundColor = Color.White;
                                };
                                // Kept in the same order as the buttons, which the One mode relies
                                // on.
                                groupedItems.Add(groupeditem);
                                // Next button number.
                                count++;
                            }

                            // The selection UI is shown only to an unknown bidder, a bidder with
                            // no status, or an approved bidder.
                            if (item.bidder == null || item.bidder.ApprovalStatus == null || item.bidder.ApprovalStatus == BidderPublic.ApprovalStatusType.Approved)
                            {
                                // Always true here, because the enclosing condition already
                                // requires more than one grouped item.
                                if (item.details.GroupedItems.Count > 1) // multiple quantity
                                {
                                    // Heading above the mode buttons.
                                    MainStackLayout.Children.Add(new Label() { Text = "Choose how many:", FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex(Constants.Color_Blue) });
                                    // One clears every selection and then selects the first entry
                                    // in server order, which is not necessarily the current item.
                                    oneButton.Clicked += (s, e) => {
                                        oneButton.BackgroundColor = Color.FromHex(Constants.Color_Green);
                                        oneButton.TextColor = Color.White;
                                        allButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                        allButton.BackgroundColor = Color.White;
                                        customButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                        customButton.BackgroundColor = Color.White;
                                        // Clears every selection so only one entry remains after
                                        // the next line.
                                        foreach (var _groupeditem in groupedItems) _groupeditem.Selected = false;
                                        // Selects the first entry in server order.
                                        groupedItems[0].Selected = true;
                                    };
                                    // All selects every grouped entry.
                                    allButton.Clicked += (s, e) => {
                                        allButton.BackgroundColor = Color.FromHex(Constants.Color_Green);
                                        allButton.TextColor = Color.White;
                                        oneButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                        oneButton.BackgroundColor = Color.White;
                                        customButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                        customButton.BackgroundColor = Color.White;
                                        // Marks every entry for the bid.
                                        foreach (var _groupeditem in groupedItems) _groupeditem.Selected = true;
                                    };
                                    // Custom only moves the highlight and keeps the current
                                    // selections.
                                    customButton.Clicked += (s, e) => {
                                        customButton.BackgroundColor = Color.FromHex(Constants.Color_Green);
                                        customButton.TextColor = Color.White;
                                        oneButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                        oneButton.BackgroundColor = Color.White;
                                        allButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                                        allButton.BackgroundColor = Color.White;
                                    };
                                    // Preselects the entry for the item being viewed, so a bid
                                    // covers this item by default. This requires the current
                                    // ItemID to be in GroupedItems; otherwise Find returns null,
                                    // and the assignment throws into the outer catch, which shows
                                    // ErrorView.
                                    groupedItems.Find(x => x.ItemID == item.details.ItemID).Selected = true;
                                    // Places the three mode buttons in a single centered row.
                                    MainStackLayout.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Children = { oneButton, allButton, customButton } });

                                    // Number buttons are laid out in rows of up to five. With
                                    // seven items, the first row is added when i reaches 5, then i
                                    // resets and the final check adds the row of two. With exactly
                                    // five items, the last row has already been added inside the
                                    // loop and an empty row follows.
                                    var rowLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
                                    // Counts buttons in the current row.
                                    var i = 0;
                                    foreach (var _groupeditem in groupedItems)
                                    {
                                        // Counted before adding, so i is 5 right after the fifth
                                        // button.
                                        i++;
                                        // Adds this entry's numbered button to the current row.
                                        rowLayout.Children.Add(_groupeditem.GroupedItemButton);
                                        // A full row of five is committed and a fresh row is
                                        // started.
                                        if (i == 5) // max is 5
                                        {
                                            // Commits the full row to the page.
                                            MainStackLayout.Children.Add(rowLayout);
                                            // Fresh row for the next five buttons.
                                            rowLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
                                            // Restarts the count for the new row.
                                            i = 0;
                                        }
                                    }
                                    // i is always below 5 after the loop, so the last row is
                                    // always added.
                                    if (i < 5) MainStackLayout.Children.Add(rowLayout);
                                }
                            }
                        }
                    }                    
                    #endregion

                    #region PREVIOUS BID INFO
                    // Shown only when the stored login username equals the current bidder's name
                    // and a bid amount exists. An empty username never matches, because of the
                    // whitespace check.
                    if (!string.IsNullOrWhiteSpace(item.details.CurrentBidderUsername) && item.details.CurrentBidderUsername == Settings.LoginUsername && item.details.CurrentBidAmount != null)
                    {
                        // Spans built here are wrapped in a single label further down.
                        var formattedString = new FormattedString();
                        // After a concluded session the text reports the win; otherwise it reports
                        // the current lead along with reserve status.
                        if (item.details.SessionIsConcluded && item.details.CurrentBidIsWinner)
                            formattedString.Spans.Add(new Span { Text = "You won with your bid of: " + Format.Currency(item.details.CurrentBidAmount.Value) + " " + item.details.CurrencyCode + "\n",
                                                                 FontAttributes = FontAttributes.Bold, TextColor = Color.Black });
                        else
                        {
                            // The trailing newline separates this line from the reserve line
                            // below.
                            formattedString.Spans.Add(new Span { Text = "You are winning with your bid of: " + Format.Currency(item.details.CurrentBidAmount.Value) + " " + item.details.CurrencyCode + "\n", 
                                                                 FontAttributes = FontAttributes.Bold, TextColor = Color.Black });
                       
                            // A missing bid counts as 0. For example, reserve 500 with bid 450
                            // shows "RESERVE NOT MET".
                            if (item.details.ReservePrice != null && item.details.ReservePrice.Value > item.details.CurrentBidAmount.GetValueOrDefault())
                                formattedString.Spans.Add(new Span {  Text = "RESERVE NOT MET\n", TextColor = Color.FromHex(Constants.Color_Red) });
                            // The opposite test, so at most one reserve line appears. For example,
                            // reserve 500 with bid 500 shows "RESERVE MET" with the formatted 500.
                            if (item.details.ReservePrice != null && item.details.ReservePrice.Value <= item.details.CurrentBidAmount.GetValueOrDefault())
                                formattedString.Spans.Add(new Span {  Text = "RESERVE MET (" + Format.Currency(item.details.ReservePrice.Value) + ")\n", TextColor = Color.FromHex(Constants.Color_Green) });

                            // The prompt to increase only appears while the session is still
                            // running.
                            if (!item.details.SessionIsConcluded) formattedString.Spans.Add(new Span {  Text = "Place new bid to increase", FontAttributes = FontAttributes.Italic, TextColor = Color.Black });
                        }
                        // The spans are wrapped in one centered label.
                        MainStackLayout.Children.Add(new Label { 
                            FormattedText = formattedString, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, WidthRequest = 350, FontFamily = Constants.FontFamily, FontSize = Device.RuntimePlatform == Device.iOS ? 11 : 12, Margin = new Thickness(0, 10)
                        });
                    }
                    #endregion

                    #region LIVE BIDDING & MAX BIDDING DESIGNS
                    // live or max bid input & button
                    var bidAmountEntry = new Entry()
                    {
                        Text = Format.Currency(item.details.MinimumBid), Keyboard = Keyboard.Numeric, WidthRequest = 150,
                        FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalTextAlignment = TextAlignment.Center
                    };
                    // The entry is prefilled with the formatted minimum bid. When editing
                    // finishes, non-empty text that does not parse to a positive amount raises an
                    // alert. Util.CulturedNumberToDecimal is given 0 as its fallback, so
                    // unparsable text takes the same path as 0 or a negative amount. Empty text is
                    // left alone.
                    bidAmountEntry.Completed += async (object s, EventArgs e) => {
                        // Non-empty text whose parsed value is 0 or less gets the alert.
                        if (bidAmountEntry.Text.Length > 0 && (Util.CulturedNumberToDecimal(bidAmountEntry.Text, decimal.Zero)) <= decimal.Zero)
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", "Failed to parse the bid amount. Please ensure you entered a valid amount.", AppResources.OkButtonText);
                    };
                    // Same check when focus leaves the entry, so tapping away also validates.
                    bidAmountEntry.Unfocused += async (object s, FocusEventArgs e) => {
                        // Non-empty text whose parsed value is 0 or less gets the alert.
                        if (bidAmountEntry.Text.Length > 0 && (Util.CulturedNumberToDecimal(bidAmountEntry.Text, decimal.Zero)) <= decimal.Zero)
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", "Failed to parse the bid amount. Please ensure you entered a valid amount.", AppResources.OkButtonText);
                    };

                    // Opens the max bid confirmation page after the checks in its click handler.
                    var btnPlaceBid = new Button()
                    { Text = "Place Max Bid", BackgroundColor = Color.ForestGreen, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextColor = Color.White, WidthRequest = 100, HorizontalOptions = LayoutOptions.Center, CornerRadius = 10 };
                    // Checks run in order: logged in, approved, non-empty text, a positive parsed
                    // amount, at least MinimumBid, and for groups at least one selected entry.
                    // Only then is PlaceMaxBidPage pushed. Empty text does nothing. Any
                    // non-approved or unknown bidder is sent to GetApprovedPage.
                    btnPlaceBid.Clicked += async (sender, e) => {
                        // Anonymous users go to SignInPage, the final else.
                        if (await Settings.IsLoggedIn())
                        {
                            // A null bidder or a null status counts as not approved.
                            if (item.bidder != null && item.bidder.ApprovalStatus != null && item.bidder.ApprovalStatus == BidderPublic.ApprovalStatusType.Approved)
                            {
                                // Empty text does nothing; there is no alert for this case.
                                if (bidAmountEntry.Text.Length > 0)
                                {
                                    // Parsing that fails yields 0, the given fallback.
                                    var bidAmount = Util.CulturedNumberToDecimal(bidAmountEntry.Text, decimal.Zero);
                                    // A parsed value of 0 or less triggers the parse-failure
                                    // alert.
                                    if (bidAmount > decimal.Zero)
                                    {
                                        // By default the bid targets only the item being viewed;
                                        // for a group this array is replaced with the selected
                                        // IDs.
                                        var maxBid = new MaxBidPublic
                                        {
                                            MaxBidAmount = bidAmount, ItemGroupId = item.details.ItemGroupID, ChoiceItemIds = new int[] { item.details.ItemID }
                                        };

                                        // Compared with the server's minimum. For example, with a
                                        // minimum of 100, an entry of 99.50 gets the minimum-bid
                                        // alert and 100 proceeds.
                                        if (maxBid.MaxBidAmount >= item.details.MinimumBid)
                                        {
                                            // Uses the server's GroupedItems count. The selection
                                            // comes from the local groupedItems list, which is
                                            // empty when the grouped section was not built, and an
                                            // empty list leads to the choose-one alert.
                                            if (item.details.GroupedItems.Count > 1)
                                            {
                                                // At least one entry must be selected.
                                                if (groupedItems.FindAll(x => x.Selected).Count > 0)
                                                {
                                                    // Selected grouped IDs, collected in list order.
                                                    List<int> itemIDs = new List<int>();
                                                    // Collects the IDs in the same order as the number
                                                    // buttons.
                                                    foreach (var gi in groupedItems) { if (gi.Selected) itemIDs.Add(gi.ItemID); }
                                                    // Replaces the single-item default.
                                                    maxBid.ChoiceItemIds = itemIDs.ToArray();
                                                    // The viewed item's ID is passed separately from the
                                                    // chosen IDs.
                                                    await Navigation.PushAsync(new PlaceMaxBidPage(maxBid, item.details.ItemID));
                                                }
                                                else await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", "You must choose at least one item from the list to bid on!", AppResources.OkButtonText);
                                            }
                                            else
                                                await Navigation.PushAsync(new PlaceMaxBidPage(maxBid, item.details.ItemID));

                                        }
                                        else
                                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", "You must bid at least the minimum amount (" + Format.Currency(item.details.MinimumBid) + ").", AppResources.OkButtonText);
                                    }
                                    else
                                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", "Failed to parse the bid amount. Please ensure you entered a valid amount.", AppResources.OkButtonText);
                                }

                            }
                            else
                                await Navigation.PushAsync(new GetApprovedPage(item.details.AuctionID));
                        }
                        else
                            await Navigation.PushAsync(new SignInPage());
                    };

                    // This label and the two controls below start hidden. The SILENT BID section
                    // further down makes all three visible for open bidding states when the bidder
                    // may bid and OpenedLive is null.
                    var bidLiveLabel = new Label { Text = "Increase your maximum absentee bid", HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 11 : 12, FontAttributes = FontAttributes.Italic, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 10, 0, 0), IsVisible = false };
                    // Added to the layout now even while hidden.
                    MainStackLayout.Children.Add(bidLiveLabel);

                    // Holds the bid amount entry and the Place Max Bid button.
                    var bidLiveMaxLayout = new StackLayout() { Orientation = StackOrientation.Horizontal, Children = { bidAmountEntry, btnPlaceBid }, HorizontalOptions = LayoutOptions.Center, IsVisible = false };
                    // Added to the layout now even while hidden.
                    MainStackLayout.Children.Add(bidLiveMaxLayout);
                    // Hidden together with the bid controls.
                    var feesLabel = new Label { Text = "Applicable fees & taxes are added at checkout", HorizontalTextAlignment = TextAlignment.Start, FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13, FontAttributes = FontAttributes.Italic, HorizontalOptions = LayoutOptions.Center, IsVisible = false };
                    // Added to the layout now even while hidden.
                    MainStackLayout.Children.Add(feesLabel);
                    #endregion

                    #region INCREASE BID WHEN BUYING SEVERAL QUANTITIES (MULTI QUANTITY)
                    // quantity shown next to bid button
                    if (item.details.Quantity > 1)
                    {
                        // A formula label showing the amount times the quantity. It contains no
                        // computed total, only the word "total".
                        MainStackLayout.Children.Add(new Label { 
                            Margin = new Thickness(0, 15),
                            HorizontalTextAlignment = TextAlignment.Center, 
                            HorizontalOptions = LayoutOptions.Center, 
                            FontFamily = Constants.FontFamily, 
                            FormattedText = new FormattedString {
                                Spans = { 
                                    new Span { Text = "Your bid amount", FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, ForegroundColor = Color.Black }, 
                                    new Span { Text = " " + item.details.CurrencyCode, ForegroundColor = Color.LightGray }, 
                                    new Span { Text = " x " + item.details.Quantity + " = ", FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, ForegroundColor = Color.Gray }, 
                                    new Span { Text = "total", FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, ForegroundColor = Color.Orange }
                                } 
                            }
                        });
                    }
                    #endregion

                    #region COUNTDOWN LABEL
                    // how much longer they have to bid
                    switch ((BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState))
                    {
                        // Timed and PreLive both show a countdown; Timed adds its extension rules.
                        case BiddingState.BiddingStateType.TimedBidding:                           
                        // PreLive counts down to the live auction start.
                        case BiddingState.BiddingStateType.PreLiveBidding:
                            // Starts with a newline so the rules appear on a new line under the
                            // countdown. The sentences added next are joined with no separator
                            // between them.
                            var timeSeparationString = "\n";
                            // The staggered-interval and extension rules are added only for
                            // TimedBidding.
                            if ((BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.TimedBidding)
                            {
                                // TimedInterval is in seconds. For example, 90 formats as "1
                                // minute 30 seconds ".
                                if (item.details.TimedInterval > 0) timeSeparationString += "This auction's lots have bidding end-times staggered in intervals of " + formatSecondsToPeriod(item.details.TimedInterval);
                                // The extension sentence needs both a positive extension and a
                                // positive extend-if-within window.
                                if (item.details.TimedExtension > 0 && item.details.TimedExtendIfWithin > 0) {
                                    // The extension length is given in seconds and formatted as
                                    // minutes and seconds.
                                    timeSeparationString += "When a bid is placed (near the ending time) the lot's bidding end-time will be extended by " + formatSecondsToPeriod(item.details.TimedExtension);
                                    // Only counts from 1 to 99999 are shown as a cap. Larger
                                    // values show no cap sentence.
                                    if (item.details.TimedNumberOfExtensions > 0 && item.details.TimedNumberOfExtensions < 100000) timeSeparationString += string.Format("There will be a maximum of {0} extensions, after which bids will not extend the bidding end-time anymore.", item.details.TimedNumberOfExtensions);
                                }
                            }
                            // Sets the first text right away so the label is not blank before the
                            // loop's first tick.
                            timer.Text = Util.GetTimeLeftText(item.details.ItemMillisecondsRemaining);
                            // The label is made of the lead-in text, the shared timer Span, and
                            // the rules text.
                            MainStackLayout.Children.Add(new Label { 
                                FormattedText = new FormattedString { Spans = { 
                                        new Span { Text = (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.TimedBidding ? "Bidding Ends In: " : "Live Online Auction Starts In: ", TextColor = Color.Black }, timer,
                                        new Span { Text = timeSeparationString, TextColor = Color.Black }
                                    } 
                                }, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13, Margin = new Thickness(0, 15, 0, 0)                            
                            });
                            // Not awaited: the method runs until its first Task.Delay and then
                            // returns, so the build continues while the loop ticks on the UI
                            // context.
                            startCountDownTimer(); // starts timer loop to refresh timer.Text every half second
                            // Other states show no countdown label.
                            break;
                    }
                    #endregion

                    #region DESCRIPTION
                    // the description label
                    var descriptionWrapper = new StackLayout {
                        WidthRequest = 350,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    // On iOS the description is first converted with ContentMarkup.ToHTML. On
                    // other platforms the raw text is used. Both are rendered with TextType.Html.
                    descriptionWrapper.Children.Add(new Label {
                        Text = (Device.RuntimePlatform == Device.iOS ? new ContentMarkup(item.details.Description).ToHTML() : item.details.Description), 
                        HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextType = TextType.Html
                    });

                    // the down arrow after the title before revealing the description
                    var arrow = new Image {
                        Source = "arrow_down_grey.png", HeightRequest = 15
                    };

                    // description title
                    var titleWrapper = new StackLayout {
                        WidthRequest = 350
                    };
                    // Heading label for the description.
                    titleWrapper.Children.Add(new Label {
                        Text = "Lot Details", 
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        WidthRequest = 350,
                        FontAttributes = FontAttributes.Bold,
                        FontFamily = Constants.FontFamily,
                        FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13
                    });
                    // Down arrow drawn under the heading.
                    titleWrapper.Children.Add(arrow);
                    // Short rule under the heading and arrow.
                    titleWrapper.Children.Add(new Separator(100, 0));

                    // The heading block sits above the description.
                    MainStackLayout.Children.Add(titleWrapper);
                    // The later section adds its bidding notes to descriptionWrapper, so they
                    // appear right after the description text.
                    MainStackLayout.Children.Add(descriptionWrapper);
                    #endregion

                    #region SILENT BID & MIN BID & LIVE AUCTION START INFO
                    // Adds state-specific notes below the description and decides whether the
                    // hidden bid controls are shown.
                    switch ((BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState))
                    {
                        // The four open bidding states share one approval-dependent path.
                        case BiddingState.BiddingStateType.TimedBidding:
                        case BiddingState.BiddingStateType.SilentBidding:
                        case BiddingState.BiddingStateType.PreLiveBidding:
                        case BiddingState.BiddingStateType.LiveBidding:
                            // An unknown bidder, a null status or an approved bidder sees the bid
                            // controls. Pending and Denied get explanations. Any other status,
                            // such as CreditCardBlackListed, adds nothing here.
                            if (item.bidder == null || item.bidder.ApprovalStatus == null || item.bidder.ApprovalStatus == BidderPublic.ApprovalStatusType.Approved)
                            {
                                // Of the open states, only SilentBidding adds explanatory text.
                                switch ((BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState))
                                {
                                    // The silent bidding notice shows the rules and the minimum
                                    // bid.
                                    case BiddingState.BiddingStateType.SilentBidding:
                                        // Bold heading for the silent notice.
                                        descriptionWrapper.Children.Add(new Label { Text = "SILENT BIDDING", HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold });
                                        // Describes the blind bidding rules.
                                        descriptionWrapper.Children.Add(new Label { Text = "This item is using Silent Bidding, meaning bids are placed \"blindly\" without knowing the competing bids. At the bidding deadline the highest amount placed will be the winning bid.", HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center });
                                        // Prompt placed above the bid entry.
                                        descriptionWrapper.Children.Add(new Label { Text = "Enter your silent bid", HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold });
                                        // Shows the minimum bid with the currency code.
                                        descriptionWrapper.Children.Add(new Label { Text = "Minimum Bid: " + Format.Currency(item.details.MinimumBid) + " " + item.details.CurrencyCode, HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center });
                                        // Ends the inner switch only; the outer case continues
                                        // below.
                                        break;
                                }

                                // if we have explicit open time then don't need this anymore, because the live page auto-starts
                                if (item.details.OpenedLive == null)
                                {
                                    // Reveals the bid prompt label.
                                    bidLiveLabel.IsVisible = true;
                                    // Reveals the bid entry and Place Max Bid button.
                                    bidLiveMaxLayout.IsVisible = true;
                                    // Reveals the fees notice.
                                    feesLabel.IsVisible = true;
                                }
                                // Leaves the outer case; the Pending and Denied branches reach the
                                // break below instead.
                                break;
                            }
                            else if (item.bidder != null && item.bidder.ApprovalStatus != null && item.bidder.ApprovalStatus == BidderPublic.ApprovalStatusType.Pending)
                            {
                                // Pending bidders get a bold heading and an explanation instead of
                                // bid controls.
                                descriptionWrapper.Children.Add(new Label { Text = "YOU'RE PENDING APPROVAL", HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold });
                                // Explains the pending approval process.
                                descriptionWrapper.Children.Add(new Label { Text = "Your approval to bid on this item and other items in the same auction is currently Pending. The auctioneer will normally review your details and approve(or deny) you within 24 hours. You can contact the auctioneer directly for more information or to inquire about your approval.\n\nYou will receive an email alerting you once you have been approved(or denied). Once you are approved you can return here to bid on this item and other items in this auction.", HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center });
                            }
                            else if (item.bidder != null && item.bidder.ApprovalStatus != null && item.bidder.ApprovalStatus == BidderPublic.ApprovalStatusType.Denied)
                            {
                                // Denied bidders get a bold heading and an explanation instead of
                                // bid controls.
                                descriptionWrapper.Children.Add(new Label { Text = "YOU HAVE BEEN DENIED", HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold });
                                // Explains the denial.
                                descriptionWrapper.Children.Add(new Label { Text = "You have been Denied approval to bid on this item and all other items in the same auction.\n\nThe auctioneer has sole descretion to approve or deny bidders. The auctioneer may decide to deny bidders for any number of reasons, please contact the auctioneer directly for details.\n\nThis denial only affects this specific auction(and it's items), other auctions are not affected.", HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center });
                            }
                            // Ends the shared open-state case.
                            break;
                        // Bidding has not opened: shows a notice and, when a website is known, a
                        // link button.
                        case BiddingState.BiddingStateType.NoBidding: // online bidding has not opened yet
                            // Bold notice that bidding will open.
                            descriptionWrapper.Children.Add(new Label { Text = "Online Bidding For This Item Will Open Soon", HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold });
                            // The website link is added only when the auctioneer website string is
                            // non-blank.
                            if (!string.IsNullOrWhiteSpace(item.details.AuctioneerWebsite))
                            {
                                // Text shown before the link button.
                                descriptionWrapper.Children.Add(new Label { Text = "\nVisit the ", HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center });
                                // Opens the auctioneer website.
                                var btnAuctioneerWebsite = new Button() { Text = "Auctioneers Website", HorizontalOptions = LayoutOptions.Center, WidthRequest = 250, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14 };
                                // The same external-or-embedded browser choice as Live Now, using
                                // the auctioneer website as given.
                                btnAuctioneerWebsite.Clicked += async (object sender, EventArgs e) => {
                                    // External browser when CrossShare is supported; otherwise the
                                    // embedded browser.
                                    if (CrossShare.IsSupported) await CrossShare.Current.OpenBrowser(item.details.AuctioneerWebsite);
                                    else App.WebViewService.LaunchNativeEmbeddedBrowser(item.details.AuctioneerWebsite);
                                };
                                // Adds the link button after the lead-in text.
                                descriptionWrapper.Children.Add(btnAuctioneerWebsite);
                                // Text shown after the link button.
                                descriptionWrapper.Children.Add(new Label { Text = " for other details.", HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center });
                            }
                            // Ends the NoBidding case.
                            break;
                        // Locked bidding only gets a bold notice.
                        case BiddingState.BiddingStateType.BiddingLocked: // item bidding has been locked, you will not be able to bid on this item online anymore
                            // Single bold notice; no other controls.
                            descriptionWrapper.Children.Add(new Label { Text = "Bidding Locked", HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold });                        
                            // Ends the BiddingLocked case.
                            break;
                        // Live-only items explain that bidding happens in the live auction and
                        // show its local start time.
                        case BiddingState.BiddingStateType.PreLiveBiddingOnly: // item is slated for the live system auction
                            {
                                // Bold heading for the live-only notice.
                                descriptionWrapper.Children.Add(new Label { Text = "Live Online Bidding Only", HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold });
                                // Explains that absentee bids are not accepted online.
                                descriptionWrapper.Children.Add(new Label { Text = "This item can be bid on when the Live Online Auction starts. Absentee bids are not being accepted for this item online. When the live auction starts a button to open the live bidding interface will be available here.", HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center });
                                // The date string is built in pieces: "MMM dd", then the suffix
                                // Util.GetDaySuffix returns for the day number, then " yyyy,
                                // HH:mm" on a 24-hour clock, then the time zone name. Formatting
                                // follows the current culture.
                                descriptionWrapper.Children.Add(new Label { Text = "Live Online Auction Starts At " + item.details.SessionDateLocal.ToString("MMM dd") + Util.GetDaySuffix(item.details.SessionDateLocal.Day) + item.details.SessionDateLocal.ToString(" yyyy, HH:mm") + " " + item.details.TimeZoneName, HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center });
                            }
                            // Ends the PreLiveBiddingOnly case.
                            break;
                    }
                    #endregion

                    // Swapping happens only after the whole new tree is built, so the old content
                    // stays visible until this point.
                    _mainStacklayout.Children.Clear();
                    // Vertical scrolling for the full page.
                    var mainContent = new ScrollView {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Content = MainStackLayout
                    };
                    // Wraps the scroll view so a pull gesture can trigger RefreshCommand.
                    var mainContent_Scroller = new PullToRefreshLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Content = mainContent
                    };
                    // Resolves against the page, which is its own BindingContext. OneWay means the
                    // spinner follows IsBusy and never writes it back.
                    mainContent_Scroller.SetBinding(PullToRefreshLayout.IsRefreshingProperty, new Binding("IsBusy", BindingMode.OneWay));
                    // Pulling invokes the page's RefreshCommand.
                    mainContent_Scroller.SetBinding(PullToRefreshLayout.RefreshCommandProperty, new Binding("RefreshCommand"));

                    // The new tree becomes the only child of the root.
                    _mainStacklayout.Children.Add(mainContent_Scroller);

                    // Polling runs only while the item can still change. The loop also repeats
                    // this check at its start.
                    if (!item.details.SessionIsConcluded && !item.details.CurrentBidIsWinner && (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) != BiddingState.BiddingStateType.Finished)
                        startAutoRefreshTimer(); // starts a timer loop to refresh the item biddign data every 20sec
                }
                else
                    this.Content = new ErrorView(this);
            }catch (System.Exception exc)
            {
                // Covers any build failure, including an unknown BiddingState string, by replacing
                // Content with ErrorView.
                App.GoogleAnalytics.SendException(exc);
                // The root layout is put back by the next OnAppearing.
                this.Content = new ErrorView(this);
            } finally {
                // Runs after both success and failure, so a failed build never blocks later
                // refreshes.
                _isRefreshing = false;
                // Sets the field directly, so no PropertyChanged is raised for IsBusy here.
                isBusy = false;
            }
        }
        /// <summary>
        /// Every 500 ms this shows the remaining time and then subtracts 500 from item's stored
        /// milliseconds. For example, 1200 shows the text for 1200, then 700, then 200, then -300.
        /// It stops when cancelled, or when Util.GetTimeLeftText returns "Any Second Now...", which
        /// cancels the token so the next delay ends the loop.
        /// </summary>
        private async Task startCountDownTimer()
        {
            // A fresh source per call. The old one has already been cancelled by RefreshData
            // before a new loop starts.
            countdownTokenSource = new System.Threading.CancellationTokenSource();
            int intervalInMS     = 500;

            // Checked before each tick; cancelling from outside ends the loop at the next check or
            // during the delay.
            while (!countdownTokenSource.Token.IsCancellationRequested)
            {
                // Reads item again on every tick, so a replaced item is picked up immediately.
                timer.Text = Util.GetTimeLeftText(item.details.ItemMillisecondsRemaining);
                // The decrement is written into item.details, which OnAppearing and the
                // auto-refresh comparison then read as the local remaining time.
                item.details.ItemMillisecondsRemaining = item.details.ItemMillisecondsRemaining - intervalInMS;
                // Cancelling here makes the following Task.Delay end at once with a cancellation.
                if (timer.Text == "Any Second Now...") countdownTokenSource.Cancel(); 
                // Cancellation during the wait ends the task as cancelled instead of finishing the
                // delay.
                await Task.Delay(TimeSpan.FromMilliseconds(intervalInMS), countdownTokenSource.Token);
            }
        }
        /// <summary>
        /// Every 20 seconds this re-fetches the item and rebuilds only when the item has ended,
        /// when the bid amount has changed, or when a Timed or PreLive countdown has drifted by
        /// more than 5 seconds. Each rebuild cancels this loop's token and starts a new loop, so
        /// only one poll runs at a time.
        /// </summary>
        private async Task startAutoRefreshTimer()
        {
            try
            {
                // The loop keeps its own reference, so it watches its own token even after a later
                // call replaces the field.
                var refreshTokenSource = new System.Threading.CancellationTokenSource();
                // Published through the field so RefreshData and OnDisappearing can cancel this
                // loop.
                autoRefreshTokenSource = refreshTokenSource;

                // For an item that has already ended, the token is cancelled at once and the loop
                // never runs.
                if (item.details.SessionIsConcluded || item.details.CurrentBidIsWinner || (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), item.details.BiddingState) == BiddingState.BiddingStateType.Finished) autoRefreshTokenSource.Cancel(); // end timer if auction is in the past

                // Also stops when RefreshData or OnDisappearing cancels the token.
                while (!refreshTokenSource.Token.IsCancellationRequested) // if this page gets closed then the timer stops
                {
                    // Cancellation during the wait throws, and the catch below ends the loop.
                    await Task.Delay(TimeSpan.FromSeconds(_autoRefreshInterval), refreshTokenSource.Token);
                    // Skips this poll while a rebuild is in progress; the loop waits for the next
                    // interval.
                    if(!_isRefreshing)
                    {
                        // A failed fetch returns null. Reading newItem.details then throws, and
                        // the catch ends this loop until the next RefreshData starts a new one.
                        var newItem = await _getData();
                        // An item that has ended always triggers a final rebuild. RefreshData then
                        // does not restart polling, because of its own end-state check.
                        if (newItem.details.SessionIsConcluded || newItem.details.CurrentBidIsWinner || (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), newItem.details.BiddingState) == BiddingState.BiddingStateType.Finished)
                        {
                            // Adopts the ended item before the final rebuild.
                            item = newItem;
                            // Cancels this loop's token, so the loop exits after this call.
                            RefreshData();
                        }
                        else if ((item.details.CurrentBidAmount != newItem.details.CurrentBidAmount) 
                                 || (((BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), newItem.details.BiddingState) == BiddingState.BiddingStateType.TimedBidding || 
                                     (BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), newItem.details.BiddingState) == BiddingState.BiddingStateType.PreLiveBidding) 
                                     && Math.Abs(item.details.ItemMillisecondsRemaining - newItem.details.ItemMillisecondsRemaining) > 5000))
                        { 
                            // Adopts the fresh data, which replaces the locally decremented
                            // countdown.
                            item = newItem;
                            // Cancels this loop's token and starts a replacement loop, so this
                            // loop exits.
                            RefreshData();
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                // Also receives the cancellation from Task.Delay when the page disappears or a
                // rebuild cancels the token, and reports it to analytics like any other exception.
                App.GoogleAnalytics.SendException(exc);
            }
        }

        #region COMMANDS
        /// <summary>
        /// Bound OneWay to the pull-to-refresh spinner. The setter raises PropertyChanged only when
        /// the value actually changes.
        /// </summary>
        public bool IsBusy
        {
            // Returns the backing field, which RefreshData also resets directly.
            get { return isBusy; }
            // Unchanged values return early, so no redundant PropertyChanged fires.
            set
            {
                // Skips the notification when nothing changes.
                if (isBusy == value) return;
                // Stores the new state before notifying.
                isBusy = value;
                // Notifies the spinner binding of the change.
                OnPropertyChanged("IsBusy");
            }
        }
        /// <summary>
        /// Each read creates a new Command. Its action fetches only when IsBusy is false, but
        /// RefreshData runs either way, because the if covers only the assignment.
        /// </summary>
        public ICommand RefreshCommand
        {
            // RefreshData is synchronous, so the spinner state it resets in finally is settled by
            // the time the command finishes.
            get { return new Command(async () => { if (!IsBusy) item = await _getData(); RefreshData(); }); }
        }
        #endregion

        /// <summary>
        /// Splits seconds into whole minutes and leftover seconds. For example, 125 gives "2
        /// minutes 5 seconds ", 60 gives "1 minute ", and 0 or less gives an empty string.
        /// </summary>
        private string formatSecondsToPeriod(int secs)
        {
            // Non-positive input produces no text.
            if (secs <= 0) return "";
            // Integer division gives whole minutes.
            var mins_tmp = secs / 60;
            // The remainder gives the leftover seconds.
            var secs_tmp = secs % 60;
            // A zero part produces no text, so 60 yields only "1 minute ".
            return formatSecondsToPeriod_pluralize(mins_tmp, "minute") + formatSecondsToPeriod_pluralize(secs_tmp, "second");
        }
        /// <summary>
        /// Formats one unit with a trailing space and adds an "s" for values above 1. For example,
        /// 1 gives "1 minute " and 3 gives "3 minutes ". Zero or negative values give an empty
        /// string.
        /// </summary>
        private string formatSecondsToPeriod_pluralize(int value, string unitname)
        {
            // Zero or negative values produce no text.
            if (value <= 0) return "";
            // Only values above 1 get the plural "s"; the trailing space separates the parts.
            return String.Format("{0} {1}", value, unitname) + (value > 1 ? "s " : " ");
        }
    }
}
