/*
 * Shows a confirmation screen for a maximum absentee bid on one item or a group of choice items,
 * submits it, and then replaces its own content with an outcome view. Each time the page appears
 * it fetches the item's page details, builds the form from them and wires the confirm button to
 * placeBid. After a successful PUT, placeBid refreshes the current bid, the user's maximum bid and
 * the minimum bid through loadItemData, and showBidResult then renders from that refreshed
 * itemPage. The form, the error outcome and the success outcome are all swapped into the single
 * mainStacklayout. The isLoading flag makes the two loaders wait for each other, and a loader
 * gives up after a short wait.
 */
using caldaZo.Common.components.elements;
using caldaZo.Common.components.views;
using caldaZo.Common.library;
using caldaZo.Common.library.logic;
using caldaZo.Common.library.models;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.library.utility;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace caldaZo.Common.pages
{
    public class PlaceMaxBidPage : ContentPageExtendedView
    {
        /// <summary>
        /// Root layout that is the page's Content except while the error view is showing. The form,
        /// the error outcome and the success outcome each clear it and then add a fresh ScrollView,
        /// so it holds at most one visible screen at a time.
        /// </summary>
        private StackLayout mainStacklayout;
        /// <summary>
        /// Set while loadData or loadItemData has a request in flight. Both loaders check it first
        /// and wait for it to clear. Both reset it in finally, so an exception or a failed status
        /// cannot leave it set.
        /// </summary>
        private Boolean isLoading;
        private ErrorView errorView;
        /// <summary>
        /// The bid handed in by the caller. Its MaxBidAmount seeds the entry when it is positive.
        /// Its ChoiceItemIds choose which grouped items count toward the quantity and decide the
        /// "Multiple Items" wording. Its ItemGroupId and ChoiceItemIds are sent unchanged in the
        /// PUT.
        /// </summary>
        private MaxBidPublic maxBid;
        /// <summary>
        /// Server view of the item. loadData sets it and loadItemData updates three of its fields.
        /// Every builder and placeBid read details and bidder from it, so it must be loaded before
        /// any of them run.
        /// </summary>
        private ItemPageResponse itemPage;
        /// <summary>
        /// Used for both the details URL and the refresh URL.
        /// </summary>
        private Int32 itemID;

        /// <summary>
        /// These controls are created once and reused by every rebuild. That lets placeBid and
        /// showErrorResultAsync read the entered amount and the toggle state from the same controls
        /// the form shows.
        /// </summary>
        private Entry bidAmountEntry;
        private Switch preemtiveMaxBidSwitch;
        private Button placeBidButton;

        /// <summary>
        /// Only creates the controls and the empty root layout; no data is fetched here.
        /// OnAppearing does the loading and building, so the page stays blank until the first fetch
        /// finishes.
        /// </summary>
        public PlaceMaxBidPage(MaxBidPublic maxBid, Int32 itemID)
        {
            this.mainStacklayout = new StackLayout();

            // The numeric keyboard only limits what can be typed. The text is still parsed with
            // Util.CulturedNumberToDecimal both in the live preview and at submit.
            this.bidAmountEntry = new Entry { WidthRequest = 180, FontFamily = Constants.FontFamily, Keyboard = Keyboard.Numeric };
            this.preemtiveMaxBidSwitch = new Switch { HorizontalOptions = LayoutOptions.End };
            this.placeBidButton = new Button { Text = "Confirm Bid", BackgroundColor = Color.FromHex(Constants.Color_Green), TextColor = Color.White, Margin = new Thickness(10, 0, 0, 0), WidthRequest = 110, HorizontalOptions = LayoutOptions.Center, CornerRadius = 10, FontFamily = Constants.FontFamily };

            this.maxBid = maxBid;
            this.itemID = itemID;

            // Menu Button (Hamburger)
            ToolbarItems.Add(new ToolbarItem("Menu", "", () => ((MainPage)Application.Current.MainPage).IsPresented = true));
            
            Title = "Confirm Bid";
            BackgroundColor = Color.White;

            // The error view is given this page and replaces mainStacklayout as Content when a
            // details fetch fails. OnAppearing compares Content with it to decide whether reset
            // must run before reloading.
            errorView = new ErrorView(this);

            Content = this.mainStacklayout;
        }

        /// <summary>
        /// Fetches the details and builds the form only when the fetch succeeded. When it fails,
        /// Content becomes the error view and the build is skipped, because buildUIElements reads
        /// itemPage.details at once and itemPage was cleared to null by loadData.
        /// </summary>
        private async Task initialize()
        {
            if (!await this.loadData())
            {
                Content = errorView;
                return;
            }

            buildUIElements();
        }

        /// <summary>
        /// Returns true only when the GET returns a success status and its body has been
        /// deserialized into itemPage. A failure status returns false. Any exception, whether from
        /// the request or from deserialization, is reported to analytics and also returns false.
        /// </summary>
        private async Task<Boolean> loadData()
        {
            // If another load is running, polls up to three times at 200 ms, about 600 ms in
            // total. If the flag is still set after that, it returns false instead of starting a
            // second request that would write itemPage at the same time.
            if (this.isLoading)
            {
                for (var retryCount = 0; this.isLoading && retryCount < 3; retryCount++)
                    await Task.Delay(TimeSpan.FromMilliseconds(200));

                if (this.isLoading)
                    return false;
            }

            this.isLoading = true;

            try
            {
                // Cleared first so that a failed fetch leaves no details from an earlier
                // appearance. initialize relies on the false return to avoid building from the
                // null value.
                itemPage = null;

                // The item ID replaces the {{itemID}} placeholder in the endpoint template, and
                // the result is appended to the common API base address.
                var response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Items_GetPageDetails.Replace("{{itemID}}", this.itemID.ToString()));

                if (response.IsSuccessStatusCode)
                {
                    itemPage = JsonConvert.DeserializeObject<ItemPageResponse>(await response.Content.ReadAsStringAsync());

                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);

                return false;
            }
            finally
            {
                // Runs after the return value is chosen, whether the outcome is success, failure
                // or an exception. A waiting caller's polling loop then sees the flag cleared on
                // its next check.
                this.isLoading = false;
            }
        }

        /// <summary>
        /// Refreshes only the current bid, the user's maximum bid and the minimum bid of the
        /// itemPage already loaded, using the lighter refresh endpoint. itemPage must therefore be
        /// non-null when it is called. placeBid calls it after a successful bid so the result view
        /// shows post-bid numbers.
        /// </summary>
        private async Task<Boolean> loadItemData()
        {
            if (this.isLoading)
            {
                // Uses the same 600 ms wait-and-give-up guard as loadData and shares the same
                // flag, so a refresh never overlaps a details fetch.
                for (var retryCount = 0; this.isLoading && retryCount < 3; retryCount++)
                    await Task.Delay(TimeSpan.FromMilliseconds(200));

                if (this.isLoading)
                    return false;
            }

            this.isLoading = true;

            try
            {
                // The refresh endpoint accepts several IDs joined with "&ids=". With the single ID
                // in this list, Join returns just that ID, for example 42 becomes "42", and it
                // replaces the {{itemIDs}} placeholder.
                var response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Items_Refresh.Replace("{{itemIDs}}", string.Join("&ids=", new List<Int32> { this.itemID })));

                if (response.IsSuccessStatusCode)
                {
                    // Only the first returned item is used. An empty list yields null, which
                    // leaves itemPage unchanged while the method still returns true.
                    var detailsUpdate = JsonConvert.DeserializeObject<List<ItemListerPublic>>(await response.Content.ReadAsStringAsync()).FirstOrDefault();
                    if (detailsUpdate != null)
                    {
                        itemPage.details.CurrentBidAmount = detailsUpdate.CurrentBidAmount;
                        itemPage.details.CurrentUserMaxBid = detailsUpdate.UsersMaxBidAmount;
                        // A missing minimum from the refresh is stored as 0 through
                        // GetValueOrDefault. placeBid's minimum check would then accept any
                        // positive amount until the next full load.
                        itemPage.details.MinimumBid = detailsUpdate.MinimumBidAmount.GetValueOrDefault();
                    }

                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);

                return false;
            }
            finally
            {
                this.isLoading = false;
            }
        }

        /// <summary>
        /// Builds the whole confirmation form into a new layout from itemPage and maxBid. It then
        /// swaps that layout into mainStacklayout in one step at the end, so a rebuild replaces the
        /// old form rather than appending to it. The per-item amount span and the total span are
        /// captured by the entry's TextChanged handler, which updates them as the user types.
        /// </summary>
        private void buildUIElements()
        {
            var contentStacklayout = new StackLayout { HorizontalOptions = LayoutOptions.Center };

            contentStacklayout.Children.Add(new Label { Text = "Confirm Bid", HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 18, FontFamily = Constants.FontFamily, Margin = new Thickness(0, 30) });

            // The lot line appears only when the details allow it. For zero or one choice item it
            // shows Lot followed by ALot. Otherwise it shows a count, such as "Multiple Items (3)"
            // for three choice IDs.
            if (this.itemPage.details.ShowLotNumber)
                contentStacklayout.Children.Add(new Label { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FormattedText = new FormattedString { Spans = { new Span { Text = "Confirm Your Bid On: ", FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, FontFamily = Constants.FontFamily, TextColor = Color.FromHex(Constants.Color_Blue) },
                                                                                                            new Span { Text = this.maxBid.ChoiceItemIds == null || this.maxBid.ChoiceItemIds.Length <= 1 ? this.itemPage.details.Lot + this.itemPage.details.ALot : "Multiple Items (" + this.maxBid.ChoiceItemIds.Length.ToString() + ")", FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, FontFamily = Constants.FontFamily, TextColor = Color.FromHex(Constants.Color_Blue) } } } });

            contentStacklayout.Children.Add(new Label { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FormattedText = new FormattedString { Spans = { new Span { Text = this.itemPage.details.Title, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, FontFamily = Constants.FontFamily, TextColor = Color.FromHex(Constants.Color_DarkGray) } } } });

            contentStacklayout.Children.Add(new Separator(350, 10));

            // totalQuantity and totalAmount are locals captured by the TextChanged lambda. The
            // quantity stays fixed after this build, and only the amount is recomputed as the
            // entry changes.
            var totalQuantity = 0;
            var totalAmount = 0M;

            contentStacklayout.Children.Add(new Label { FormattedText = new FormattedString { Spans = { new Span { Text = "Click \"Confirm Bid\" to place your Maximum Absentee Bid |", FontAttributes = FontAttributes.Bold | FontAttributes.Italic, FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13, FontFamily = Constants.FontFamily, TextColor = Color.Black },
                                                                                                      new Span { Text = "The system will bid on your behalf up to this amount.\n", FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13, FontAttributes = FontAttributes.Italic, FontFamily = Constants.FontFamily, TextColor = Color.Black } } }, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

            // Each ID in ChoiceItemIds is matched by ItemID to an entry in GroupedItems, and that
            // entry's Quantity is added. For example, choices 11 and 12 with quantities 2 and 3
            // give a totalQuantity of 5.
            foreach (var itemID in this.maxBid.ChoiceItemIds)
                totalQuantity += this.itemPage.details.GroupedItems.Find(x => x.ItemID == itemID).Quantity;

            // The starting per-item amount is the caller's MaxBidAmount when it is positive,
            // otherwise the item's minimum bid. For example, MaxBidAmount 0, MinimumBid 25 and
            // totalQuantity 5 give a totalAmount of 125.
            totalAmount = totalQuantity * (this.maxBid.MaxBidAmount > 0 ? this.maxBid.MaxBidAmount : this.itemPage.details.MinimumBid);
            
            // Kept in locals rather than rebuilt so the TextChanged handler can change their Text;
            // the label that contains them then updates in place.
            var bidAmountSpan = new Span
            {
                Text = Format.Currency(this.maxBid.MaxBidAmount > 0 ? this.maxBid.MaxBidAmount : this.itemPage.details.MinimumBid),
                FontAttributes = FontAttributes.Bold,
                FontSize = 25,
                TextColor = Color.Black
            };            

            var totalAmountSpan = new Span
            {
                Text = Format.Currency(totalAmount),
                FontAttributes = FontAttributes.Bold,
                FontSize = 22,
                TextColor = Color.Orange
            };

            // Seeds the entry with the same starting amount, formatted to two decimals. For
            // example, 25 becomes "25.00", which placeBid parses back when no edit is made.
            this.bidAmountEntry.Text = (this.maxBid.MaxBidAmount > 0 ? this.maxBid.MaxBidAmount : this.itemPage.details.MinimumBid).ToString("0.00");
            this.bidAmountEntry.TextChanged += (s, e) =>
            {
                // An empty entry leaves the previous figures on screen, so clearing the field to
                // retype does not flash an error.
                if (this.bidAmountEntry.Text.Length == 0)
                    return;

                // Parsed results of zero or below show "Amount Error" in both spans. Otherwise the
                // total is the fixed quantity times the new amount; for example, "30" with a
                // quantity of 5 shows 30 and a total of 150.
                var newAmount = Util.CulturedNumberToDecimal(this.bidAmountEntry.Text, 0);
                if (newAmount <= 0)
                {
                    bidAmountSpan.Text = "Amount Error";
                    totalAmountSpan.Text = "Amount Error";
                }
                else
                {
                    totalAmount = totalQuantity * newAmount;
                    bidAmountSpan.Text = Format.Currency(newAmount);
                    totalAmountSpan.Text = Format.Currency(totalAmount);
                }
            };

            // The entry and the confirm button sit side by side in a centred row 300 units wide.
            var bidStacklayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            bidStacklayout.Children.Add(this.bidAmountEntry);
            bidStacklayout.Children.Add(this.placeBidButton);            
            bidStacklayout.WidthRequest = 300;
            bidStacklayout.HorizontalOptions = LayoutOptions.Center;
            contentStacklayout.Children.Add(bidStacklayout);
            // The multiplication line (amount, currency, " x " quantity, " = ", total) appears
            // when there are several choice items or the item's quantity is above one. The else
            // branch shows the same line when the quantity is above zero but not above one. With
            // at most one choice item and a quantity of zero or less, no total line is shown.
            if ((this.maxBid.ChoiceItemIds != null && this.maxBid.ChoiceItemIds.Length > 1) || this.itemPage.details.Quantity > 1)
            {
                var total = new Label { Margin = new Thickness(0, 15, 0, 15)};
                total.FormattedText = new FormattedString { Spans = { bidAmountSpan,
                                                                      new Span { Text = " " + itemPage.details.CurrencyCode, TextColor = Color.LightGray },
                                                                      new Span { Text = " x " + totalQuantity.ToString() + " = ", FontAttributes = FontAttributes.Bold, FontSize = 18, TextColor = Color.Gray },
                                                                      totalAmountSpan } };
                // The placeBid handler is detached before it is attached on each rebuild, so one
                // tap sends one submission.
                total.HorizontalTextAlignment = TextAlignment.Center;
                total.HorizontalOptions = LayoutOptions.Center;
                total.FontFamily = Constants.FontFamily;
                contentStacklayout.Children.Add(total);
            }
            else if (this.itemPage.details.Quantity > 0)
            {
                var total = new Label { Margin = new Thickness(0, 15, 0, 15) };
                total.FormattedText = new FormattedString { Spans = { bidAmountSpan,
                                                                      new Span { Text = " " + itemPage.details.CurrencyCode, TextColor = Color.LightGray },
                                                                      new Span { Text = " x " + totalQuantity.ToString() + " = ", FontAttributes = FontAttributes.Bold, FontSize = 18, TextColor = Color.Gray },
                                                                      totalAmountSpan } };
                total.HorizontalTextAlignment = TextAlignment.Center;
                total.HorizontalOptions = LayoutOptions.Center;
                total.FontFamily = Constants.FontFamily;
                contentStacklayout.Children.Add(total);
            }            

            // Settings.EnablePreemtiveBidding acts as a three-way value. -1 means no saved
            // preference, so the bid's own PreemptiveMaxBid is used. 1 turns the switch on, and
            // any other value turns it off.
            this.preemtiveMaxBidSwitch.IsToggled = Settings.EnablePreemtiveBidding == -1 ? this.maxBid.PreemptiveMaxBid : Settings.EnablePreemtiveBidding == 1;
            // Every toggle asks whether to remember the choice, including a toggle made by tapping
            // the label. "Yes" stores 1 or 0, which takes precedence over maxBid.PreemptiveMaxBid
            // on later builds. "No" keeps the new state for this bid only.
            this.preemtiveMaxBidSwitch.Toggled += async (o, e) =>
            {
                if (await this.DisplayAlert("Save Preference?", "Would you like to remember this 'Preemtive Bidding' setting for future bids?", "Yes", "No"))
                    Settings.EnablePreemtiveBidding = e.Value ? 1 : 0;
            };

            var preemptivecheckFormattedLabel = new Label { Text = "Enable Preemptive Bidding", VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Start, FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13, FontFamily = Constants.FontFamily };
            // Tapping the text flips the switch. That raises Toggled, and with it the save prompt.
            preemptivecheckFormattedLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => this.preemtiveMaxBidSwitch.IsToggled = !this.preemtiveMaxBidSwitch.IsToggled) });
            var questionmarkLabel = new Label { Text = "- Click for Information", FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13, FontFamily = Constants.FontFamily, TextColor = Color.FromHex(Constants.Color_Blue), VerticalTextAlignment = TextAlignment.Center };
            // The explanation uses its own worked example (maximum 500, increment 100, asking
            // 400). It describes server-side behaviour; this page only sends the flag.
            questionmarkLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await this.DisplayAlert("Preemptive Bidding", "When preemptive bidding is enabled, our system will place your maximum bid amount when the asking price is a single increment under your maximum bid amount (during live bidding). Preemptively bidding at your maximum protects you from being outbid at your bid's maximum amount.\r\n\r\nEg: Your maximum = 500, increments = 100, asking = 400..\r\nNormally your bid would be placed at the asking price of 400, but with preemptive bidding the system will place your maximum amount of 500 instead, avoiding the possiblity of your 400 bid being outbid at 500. This preemptive bidding will only occure when the asking price is a single increment below your maximum. As always, a higher bid amount can still outbid you.", AppResources.OkButtonText)) });
            contentStacklayout.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Children = { this.preemtiveMaxBidSwitch, preemptivecheckFormattedLabel, questionmarkLabel, new Label() } });

            contentStacklayout.Children.Add(new Label { Text = "The buyer's premium & other applicable fees, taxes, & shipping costs are added after the item is sold.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13, FontFamily = Constants.FontFamily, FontAttributes = FontAttributes.Italic });
            contentStacklayout.Children.Add(new Label { Text = "Submitting a bid is considered a commitment to pay for the item at its hammer price plus applicable premiums / fees / taxes / etc (assuming you are deemed the item's winner).", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13, FontFamily = Constants.FontFamily, FontAttributes = FontAttributes.Italic });

            contentStacklayout.Children.Add(new Separator(350, 10));

            // The username is read from Settings when the form is built and is shown for the user
            // to confirm which account will bid.
            contentStacklayout.Children.Add(new Label { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FormattedText = new FormattedString { Spans = { new Span { Text = "Your Username: ", FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextColor = Color.Black },
                                                                                                            new Span { Text = Settings.LoginUsername, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextColor = Color.FromHex(Constants.Color_Blue) } }, }, FontFamily = Constants.FontFamily });

            // A null current bid shows "No Bids Yet" rather than a formatted zero.
            contentStacklayout.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = new FormattedString
                {
                    Spans = { new Span { Text = "Item's Current Bid: ", FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextColor = Color.Black },
                              new Span
                              {
                                  Text = this.itemPage.details.CurrentBidAmount == null ? "No Bids Yet" : Format.Currency(this.itemPage.details.CurrentBidAmount.Value) + " " + this.itemPage.details.CurrencyCode,
                                  FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextColor = Color.FromHex(Constants.Color_Blue) } }
                },
                FontFamily = Constants.FontFamily
            });

            // Labelled "Next Bid Increment", this line shows details.MinimumBid. That is the same
            // value the entry falls back to and the lower bound that placeBid enforces.
            contentStacklayout.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = new FormattedString
                {
                    Spans = { new Span { Text = "Next Bid Increment: ", FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextColor = Color.Black },
                              new Span { Text = Format.Currency(itemPage.details.MinimumBid) + " " + itemPage.details.CurrencyCode, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextColor = Color.FromHex(Constants.Color_Blue) } }
                },
                FontFamily = Constants.FontFamily
            });

            // Shown only when bidder details exist and a limit is set. Amount Used appears beside
            // the limit so the user can see the room left, which placeBid checks before sending.
            if (itemPage.bidder != null && itemPage.bidder.SpendingLimit.HasValue)
            {
                contentStacklayout.Children.Add(new Label
                {
                    Margin = new Thickness(0, 5, 0, 5),
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FormattedText = new FormattedString
                    {
                        Spans = { new Span { Text = "Your Approved Spending Limit: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                  new Span { Text = Format.Currency(this.itemPage.bidder.SpendingLimit.Value) + " " + this.itemPage.details.CurrencyCode, TextColor = Color.FromHex(Constants.Color_Blue) },
                                  new Span { Text = "\nAmount Used: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                  new Span { Text = Format.Currency(this.itemPage.bidder.SpendingLimitUsed) + " " + this.itemPage.details.CurrencyCode, TextColor = Color.FromHex(Constants.Color_Blue) }, }
                    },
                    FontFamily = Constants.FontFamily
                });
            }

            // The fee line needs both an amount and a non-blank name; if either is missing, the
            // line is hidden.
            if (itemPage.details.FeeAmount.HasValue && !string.IsNullOrWhiteSpace(itemPage.details.FeeName))
            {
                contentStacklayout.Children.Add(new Label
                {
                    Margin = new Thickness(0, 8),
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FormattedText = new FormattedString
                    {
                        Spans = { new Span { Text = "The following fee(s) will be charged with this item: ", FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextColor = Color.Black },
                              new Span { Text = itemPage.details.FeeName + ": " + Format.Currency(itemPage.details.FeeAmount.Value) + " " + itemPage.details.CurrencyCode, FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextColor = Color.FromHex(Constants.Color_Blue) } }
                    },
                    FontFamily = Constants.FontFamily
                });
            }

            this.placeBidButton.Clicked -= this.placeBid;
            this.placeBidButton.Clicked += this.placeBid;

            // Clearing first keeps exactly one ScrollView in the root layout, even after the page
            // has appeared and rebuilt several times.
            this.mainStacklayout.Children.Clear();
            this.mainStacklayout.Children.Add(new ScrollView { Content = contentStacklayout, Padding = new Thickness(30, 0) });
        }
        
        /// <summary>
        /// Checks run in order: logged in, then approved bidder, then an amount above zero, at
        /// least MinimumBid and within the remaining spending limit; only then is the PUT sent. A
        /// user who is not logged in is sent to the sign-in page, and one who is not approved is
        /// sent to the approval page for the item's auction. The button is disabled for the whole
        /// attempt, and finally re-enables it whatever the outcome.
        /// </summary>
        private async void placeBid(Object sender, EventArgs e)
        {
            try
            {
                this.placeBidButton.IsEnabled = false;

                if (await Settings.IsLoggedIn())
                {
                    // Approval requires bidder details whose ApprovalStatus is set to Approved. A
                    // missing bidder or an unset status takes the not-approved path.
                    if (this.itemPage.bidder != null && this.itemPage.bidder.ApprovalStatus.HasValue && this.itemPage.bidder.ApprovalStatus.Value == BidderPublic.ApprovalStatusType.Approved)
                    {
                        // The amount is parsed again from the entry text rather than taken from
                        // the displayed span, so validation sees exactly the value that will be
                        // submitted.
                        var bidAmount = Util.CulturedNumberToDecimal(this.bidAmountEntry.Text, 0);
                        if (bidAmount <= 0)
                        {
                            App.GoogleAnalytics.SendEvent("PlaceMaxBidPage - Bid Amount Parse Failed", new Dictionary<String, String> { { "Bid Amount", this.bidAmountEntry.Text } });
                            await Application.Current.MainPage.DisplayAlert("Alert", "Failed to parse the bid amount. Please ensure you entered a valid amount.", AppResources.OkButtonText);
                        }
                        else if (bidAmount < itemPage.details.MinimumBid)
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "You must bid at least the minimum amount (" + Format.Currency(this.itemPage.details.MinimumBid) + ").", AppResources.OkButtonText);
                        }
                        else if (itemPage.bidder.SpendingLimit != null && itemPage.bidder.SpendingLimit > 0 && (itemPage.bidder.SpendingLimit - itemPage.bidder.SpendingLimitUsed) < bidAmount)
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, "Failed to place bid because you do not have enough spending limit remaining for the specified bid amount.", AppResources.OkButtonText);
                        }
                        else
                        {
                            // The amount passes through Format.CurrencyUSD before sending. The
                            // preemptive flag is read from the switch at submit time. The group
                            // and choice IDs are passed unchanged from maxBid.
                            var response = await Api.SendRequestAsync(HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Place_Maxbids, new Dictionary<String, Object>
                            {
                                { "MaxBidAmount", Format.CurrencyUSD(bidAmount) },
                                { "PreemptiveMaxBid", this.preemtiveMaxBidSwitch.IsToggled },
                                { "ItemGroupId", maxBid.ItemGroupId },
                                { "ChoiceItemIds", maxBid.ChoiceItemIds }
                            });
                            if (response.IsSuccessStatusCode)
                            {
                                // The refresh supplies the post-bid current bid and the user's
                                // maximum bid that showBidResult displays. If the refresh fails,
                                // the user is told the bid was placed and the page is popped.
                                if (!await loadItemData())
                                {
                                    await DisplayAlert(AppResources.ErrorMessageTitle, "Bid placed!", AppResources.OkButtonText);
                                    await Navigation.PopAsync();
                                }

                                // The event records the bidder's email, the item ID and the
                                // formatted amount submitted.
                                App.GoogleAnalytics.SendEvent("User Placed Bid", new Dictionary<String, String> {
                                    { "Email", itemPage.bidder.Email },
                                    { "ItemID", itemPage.details.ItemID.ToString() },
                                    { "Amount", Format.Currency(bidAmount) }
                                });

                                // A non-empty body is read as a BidResponseObj, and its outbid
                                // flag selects the outbid version of the result view. An empty
                                // body, or a body that deserializes to null, shows the plain
                                // success view.
                                var responseText = await response.Content.ReadAsStringAsync();
                                if (!String.IsNullOrWhiteSpace(responseText))
                                {
                                    var bidResult = JsonConvert.DeserializeObject<BidResponseObj>(responseText);
                                    if (bidResult != null && bidResult.outbid)
                                        this.showBidResult(this.maxBid, this.itemPage.details.ItemID, true);
                                    else
                                        this.showBidResult(this.maxBid, this.itemPage.details.ItemID);
                                }
                                else
                                    this.showBidResult(this.maxBid, this.itemPage.details.ItemID);
                            }
                            else
                            {
                                // The failure body is passed on as it is. showErrorResultAsync
                                // matches it against known error codes and otherwise tries to read
                                // it as a JSON error object.
                                var error = await response.Content.ReadAsStringAsync();
                                showErrorResultAsync(error);
                            }
                        }
                    }
                    else
                        await Navigation.PushAsync(new GetApprovedPage(this.itemPage.details.AuctionID));
                }
                else
                    await Navigation.PushAsync(new SignInPage());
            }
            catch (Exception ex)
            {
                // Any exception from the checks, the request, navigation or the outcome views is
                // reported to analytics and shown as a generic error.
                App.GoogleAnalytics.SendException(ex);
                await this.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
            }
            finally
            {
                // Re-enabling here also covers the paths where the page was replaced or popped;
                // the button is simply no longer visible then.
                placeBidButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs synchronously. It builds an explanation for the server's error string and a "Return
        /// to item" button that pops the page, then replaces the form in mainStacklayout. A null
        /// error still gets the button, but no message.
        /// </summary>
        private void showErrorResultAsync(String error)
        {
            var contentStacklayout = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(30) };

            Button reloadButton;

            if(error != null)
            {
                // Each known code gets a heading. Where it helps, the code also shows the item,
                // the attempted amount parsed again from the entry, and the minimum or limit that
                // was missed.
                switch(error)
                {
                    case "amount-toolow":
                        contentStacklayout.Children.Add(new Label { Text = "YOU MUST BID MORE THAN THE MINIMUM", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = 18, Margin = new Thickness(0, 0, 0, 30), FontFamily = Constants.FontFamily });
                        // A null choice list or a single choice ID shows the item title; two or
                        // more show a count instead.
                        contentStacklayout.Children.Add(new Label { HorizontalOptions = LayoutOptions.Center, FormattedText = new FormattedString { Spans = { new Span { Text = "Item(s) Bid On: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                                                                                                    new Span { Text = maxBid.ChoiceItemIds == null || maxBid.ChoiceItemIds.Length <= 1 ? this.itemPage.details.Title : "Multiple Items (" + maxBid.ChoiceItemIds.Length.ToString() + ")", TextColor = Color.Black } } }, FontFamily = Constants.FontFamily });
                        contentStacklayout.Children.Add(new Label { FormattedText = new FormattedString { Spans = { new Span { Text = "Attempted Bid: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                                                                                                    new Span { Text = Format.Currency(Util.CulturedNumberToDecimal(this.bidAmountEntry.Text, 0)) + " " + this.itemPage.details.CurrencyCode, TextColor = Color.Black } } }, HorizontalOptions = LayoutOptions.Center, FontFamily = Constants.FontFamily });
                        contentStacklayout.Children.Add(new Label { FormattedText = new FormattedString { Spans = { new Span { Text = "Minimum Bid: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                                                                                                    new Span { Text = Format.Currency(itemPage.details.MinimumBid) + " " + this.itemPage.details.CurrencyCode, TextColor = Color.Black } } }, HorizontalOptions = LayoutOptions.Center, FontFamily = Constants.FontFamily });
                        contentStacklayout.Children.Add(new Label { Text = "Your bid didn't meet the minimum bid amount for this item!\nYou currently must bid at least " + Format.Currency(itemPage.details.MinimumBid) + " to have a valid bid amount.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontFamily = Constants.FontFamily });
                    break;
                    case "amount-undermax":
                        contentStacklayout.Children.Add(new Label { Text = "YOU ALREADY HAVE A HIGHER BID", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = 18, Margin = new Thickness(0, 0, 0, 30), FontFamily = Constants.FontFamily });
                        contentStacklayout.Children.Add(new Label { HorizontalOptions = LayoutOptions.Center, FormattedText = new FormattedString { Spans = { new Span { Text = "Item(s) Bid On: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                                                                                                    new Span { Text = maxBid.ChoiceItemIds == null || maxBid.ChoiceItemIds.Length <= 1 ? this.itemPage.details.Title : "Multiple Items (" + maxBid.ChoiceItemIds.Length.ToString() + ")", TextColor = Color.Black } } }, FontFamily = Constants.FontFamily });
                        contentStacklayout.Children.Add(new Label { FormattedText = new FormattedString { Spans = { new Span { Text = "Attempted Bid: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                                                                                                    new Span { Text = Format.Currency(Util.CulturedNumberToDecimal(this.bidAmountEntry.Text, 0)) + " " + this.itemPage.details.CurrencyCode, TextColor = Color.Black } } }, HorizontalOptions = LayoutOptions.Center, FontFamily = Constants.FontFamily } );
                        contentStacklayout.Children.Add(new Label { Text = "The bid you attempted to place is lower than a bid you've previously placed!\nYou can NOT place bids that are lower than those you've previously submitted.\n\nNote that you can, however, place bids that are higher than your previous bids, the system will use your latest / highest bid amount and disregard the rest.", HorizontalTextAlignment = TextAlignment.Center, FontFamily = Constants.FontFamily });
                    break;
                    case "maxbidding-notavailable":
                        contentStacklayout.Children.Add(new Label { Text = "Failed to place bid.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = 18, Margin = new Thickness(0, 0, 0, 30), FontFamily = Constants.FontFamily });
                        contentStacklayout.Children.Add(new Label { Text = "Failed to place bid because the item unexpectedly became unavailable.\nPlease try again later.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontFamily = Constants.FontFamily });
                    break;
                    case "maxbidding-finished":
                        contentStacklayout.Children.Add(new Label { Text = "Failed to place bid.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = 18, Margin = new Thickness(0, 0, 0, 30), FontFamily = Constants.FontFamily });
                        contentStacklayout.Children.Add(new Label { Text = "Failed to place bid because the auction session for this item has concluded.", HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontFamily = Constants.FontFamily});
                    break;
                    case "maxbidding-locked":
                        contentStacklayout.Children.Add(new Label { Text = "Failed to place bid.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = 18, Margin = new Thickness(0, 0, 0, 30), FontFamily = Constants.FontFamily });
                        contentStacklayout.Children.Add(new Label { Text = "Failed to place bid because the item unexpectedly became locked for bidding.\nPlease try again later.", HorizontalTextAlignment = TextAlignment.Center, FontFamily = Constants.FontFamily});
                    break;
                    case "not-approved":
                        contentStacklayout.Children.Add(new Label { Text = "Failed to place bid.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = 18, Margin = new Thickness(0, 0, 0, 30), FontFamily = Constants.FontFamily });
                        contentStacklayout.Children.Add(new Label { Text = "Failed to place bid because you are not approved for this auction.", HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontFamily = Constants.FontFamily });
                    break;
                    case "spendinglimit-toolow":
                        contentStacklayout.Children.Add(new Label { Text = "THAT BID WOULD PUT YOU OVER YOUR SPENDING LIMIT", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = 18, Margin = new Thickness(0, 0, 0, 30), FontFamily = Constants.FontFamily });
                        contentStacklayout.Children.Add(new Label { HorizontalOptions = LayoutOptions.Center, FormattedText = new FormattedString { Spans = { new Span { Text = "Item(s) Bid On: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                                                                                                    new Span { Text = maxBid.ChoiceItemIds == null || maxBid.ChoiceItemIds.Length <= 1 ? this.itemPage.details.Title : "Multiple Items (" + maxBid.ChoiceItemIds.Length.ToString() + ")", TextColor = Color.Black } } }, FontFamily = Constants.FontFamily });
                        contentStacklayout.Children.Add(new Label { FormattedText = new FormattedString { Spans = { new Span { Text = "Attempted Bid: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                                                                                                    new Span { Text = Format.Currency(Util.CulturedNumberToDecimal(this.bidAmountEntry.Text, 0)) + " " + this.itemPage.details.CurrencyCode, TextColor = Color.Black } } }, HorizontalOptions = LayoutOptions.Center, FontFamily = Constants.FontFamily });
                        // The available amount is the limit minus the amount used, with a missing
                        // limit counted as 0. For example, a limit of 1000 with 850 used shows
                        // 150.
                        contentStacklayout.Children.Add(new Label { FormattedText = new FormattedString { Spans = { new Span { Text = "Available Amount: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                                                                                                    new Span { Text = Format.Currency((this.itemPage.bidder.SpendingLimit.HasValue ? this.itemPage.bidder.SpendingLimit.Value : 0)- this.itemPage.bidder.SpendingLimitUsed) + " " + this.itemPage.details.CurrencyCode, TextColor = Color.Black } } }, HorizontalOptions = LayoutOptions.Center, FontFamily = Constants.FontFamily });
                        contentStacklayout.Children.Add(new Label { Text = "The bid you placed puts you over your Spending Limit!\n\n Limit Available: " + Format.Currency((this.itemPage.bidder.SpendingLimit.HasValue ? this.itemPage.bidder.SpendingLimit.Value : 0) - this.itemPage.bidder.SpendingLimitUsed) + "\n Limit Used: " + Format.Currency(this.itemPage.bidder.SpendingLimitUsed) + "\n Limit: " + Format.Currency(this.itemPage.bidder.SpendingLimit.GetValueOrDefault()) + "\n\n To increase your Spending Limit, contact us.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontFamily = Constants.FontFamily });
                    break;
                    // Any other string is tried as JSON for a BidErrorRespObj. A non-null result
                    // is treated as an off-increment refusal, which suggests the minimum bid and,
                    // where a band is found, the next step above it. A null result shows the
                    // generic failure text.
                    default:
                        if (JsonConvert.DeserializeObject<BidErrorRespObj>(error) != null)
                        {
                            contentStacklayout.Children.Add(new Label { Text = "OFF-INCREMENT BIDS NOT ACCEPTED", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = 18, Margin = new Thickness(0, 0, 0, 30), FontFamily = Constants.FontFamily });
                            contentStacklayout.Children.Add(new Label { HorizontalOptions = LayoutOptions.Center, FormattedText = new FormattedString { Spans = { new Span { Text = "Item(s) Bid On: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                                                                                                    new Span { Text = maxBid.ChoiceItemIds == null || maxBid.ChoiceItemIds.Length <= 1 ? this.itemPage.details.Title : "Multiple Items (" + maxBid.ChoiceItemIds.Length.ToString() + ")", TextColor = Color.Black } } }, FontFamily = Constants.FontFamily });
                            contentStacklayout.Children.Add(new Label { FormattedText = new FormattedString { Spans = { new Span { Text = "Attempted Bid: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                                                                                                    new Span { Text = Format.Currency(Util.CulturedNumberToDecimal(this.bidAmountEntry.Text, 0)) + " " + this.itemPage.details.CurrencyCode, TextColor = Color.Black } } }, HorizontalOptions = LayoutOptions.Center, FontFamily = Constants.FontFamily });
                            contentStacklayout.Children.Add(new Label { FormattedText = new FormattedString { Spans = { new Span { Text = "Try Bidding... ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                                                                                                    new Span { Text = Format.Currency(itemPage.details.MinimumBid) + " " + this.itemPage.details.CurrencyCode, TextColor = Color.Black } } }, HorizontalOptions = LayoutOptions.Center, FontFamily = Constants.FontFamily });
                            // Takes the first increment band whose range includes MinimumBid and
                            // adds that band's Increment. For example, a MinimumBid of 400 in a
                            // band with an Increment of 100 suggests 500. With no bands or no
                            // match, theMinBid stays 0 and the "Or..." line is hidden.
                            Decimal theMinBid = Decimal.Zero;
                            var allBidIncrements = itemPage.details.BidIncrements;
                            if (allBidIncrements != null)
                                foreach (var bidIncrement in allBidIncrements)
                                {
                                    if (bidIncrement.RangeIncludes(itemPage.details.MinimumBid))
                                    {
                                        theMinBid = itemPage.details.MinimumBid + bidIncrement.Increment;
                                        break;
                                    }
                                }
                            if (theMinBid > 0)
                                contentStacklayout.Children.Add(new Label { FormattedText = new FormattedString { Spans = { new Span { Text = "Or... ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                                                                                                    new Span { Text = Format.Currency(theMinBid) + " " + this.itemPage.details.CurrencyCode, TextColor = Color.Black } } }, HorizontalOptions = LayoutOptions.Center, FontFamily = Constants.FontFamily });
                            contentStacklayout.Children.Add(new Label { Text = "Your bid was NOT accepted because bids must be on increment (for this particular auction).\nPlace another bid that is on a bidding increment.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontFamily = Constants.FontFamily });
                        }
                        else
                        {
                            contentStacklayout.Children.Add(new Label { Text = "Failed to place bid.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = 18, Margin = new Thickness(0, 0, 0, 30), FontFamily = Constants.FontFamily });
                            contentStacklayout.Children.Add(new Label { Text = AppResources.GeneralUnknownErrorMessage, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontFamily = Constants.FontFamily });
                        }
                    break;
                }
            }

            // The return button is added for every case, including null and unrecognised errors,
            // so the error view always offers a way back.
            reloadButton = new Button { WidthRequest = 250, Text = "Return to item", BackgroundColor = Color.FromHex(Constants.Color_Green), TextColor = Color.White, HorizontalOptions = LayoutOptions.Center, CornerRadius = 10, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, FontFamily = Constants.FontFamily };
            reloadButton.Clicked += async (sender, e) => await Navigation.PopAsync();
            contentStacklayout.Children.Add(reloadButton);

            this.mainStacklayout.Children.Clear();

            this.mainStacklayout.Children.Add(new ScrollView { Content = contentStacklayout, Padding = new Thickness(30, 0) });
        }

        /// <summary>
        /// Builds the success view from itemPage as refreshed by loadItemData. It shows a heading,
        /// then one explanation chosen by bidding state, outbid flag and reserve, then a summary
        /// and a "Go Back" button that pops the page. It also sets the page Title to match the
        /// heading.
        /// </summary>
        private void showBidResult(MaxBidPublic maxBid, Int32 itemID, Boolean? outbid = null)
        {
            // outbid is nullable, and only an explicit true counts. null and false both give the
            // success wording.
            Title = outbid.HasValue && outbid.Value ? "Bid placed, but you've been OUTBID" : "Bid placed successfully";

            var contentStacklayout = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(30) };

            // " BUT UNDER RESERVE" is appended when a reserve exists above the current bid, with a
            // missing current bid counted as 0. For example, a reserve of 500 and a current bid of
            // 400 appends it.
            contentStacklayout.Children.Add(new Label { FormattedText = new FormattedString { Spans = { new Span { Text = outbid.HasValue && outbid.Value ? "Bid placed, but you've been OUTBID" : "Bid placed successfully", TextColor = outbid.HasValue && outbid.Value ? Color.FromHex(Constants.Color_Red) : Color.FromHex(Constants.Color_Green) },
                                                                                                      new Span { Text = this.itemPage.details.ReservePrice.HasValue && this.itemPage.details.ReservePrice.Value > this.itemPage.details.CurrentBidAmount.GetValueOrDefault() ? " BUT UNDER RESERVE" : "", TextColor = Color.FromHex(Constants.Color_Red) } } }, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 18, Margin = new Thickness(0, 0, 0, 30), FontFamily = Constants.FontFamily });

            // The item's BiddingState string is parsed into BiddingStateType. This branch is
            // checked first, so a silent-bidding item gets the silent message even when outbid is
            // true.
            if ((BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), this.itemPage.details.BiddingState) == BiddingState.BiddingStateType.SilentBidding)
            {
                contentStacklayout.Children.Add(new Label { Text = "Your Silent Bid has been placed successfully.\nOnce the auction has concluded the highest silent bid for the item will be declared the winning bid (at the auctioneers discretion)", HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontFamily = Constants.FontFamily, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextColor = Color.FromHex(Constants.Color_Green) });
            }
            else if(outbid.HasValue && outbid.Value)
            {
                contentStacklayout.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FormattedText = new FormattedString
                    {
                        Spans = { new Span { Text = "Your Bid was placed successfully but another bid was higher and therefore has outbid you!\n", FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex(Constants.Color_Red)},
                                new Span { Text = "You are currently NOT the high bidder on this item.", FontAttributes = FontAttributes.Italic, TextColor = Color.FromHex(Constants.Color_Red) } }
                    },
                    FontFamily = Constants.FontFamily,
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                });
            }
            else if(this.itemPage.details.ReservePrice.HasValue && this.itemPage.details.ReservePrice.Value > this.itemPage.details.CurrentBidAmount.GetValueOrDefault())
            {
                // Reached only when the item is neither in silent bidding nor outbid. The reserve
                // is compared with the current bid in the same way as in the heading.
                contentStacklayout.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FormattedText = new FormattedString
                    {
                        Spans = { new Span { Text = "Your Bid has been placed successfully.\n", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                new Span { Text = "However, your bid was under the reserve. You'll need to bid higher to win.", FontAttributes = FontAttributes.Italic, TextColor = Color.FromHex(Constants.Color_Red) } }
                    },
                    FontFamily = Constants.FontFamily,
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                });
            }
            else
            {
                // The default message quotes the refreshed current bid as the amount the user is
                // winning at, using 0 when it is null.
                contentStacklayout.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FormattedText = new FormattedString
                    {
                        Spans = { new Span { Text = "Your Maximum Absentee Bid has been placed successfully.\n", FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextColor = Color.FromHex(Constants.Color_Green) },
                                  new Span { Text = "You are currently winning the item at "+Format.Currency(itemPage.details.CurrentBidAmount??0)+" "+itemPage.details.CurrencyCode+".\nOur system will bid on your behalf (as needed) up to (and including) your maximum bid amount.\nYou will be emailed by our system if someone out bids your Maximum Absentee Bid.", FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13, FontAttributes = FontAttributes.Italic, TextColor = Color.Black } }
                    },
                    FontFamily = Constants.FontFamily
                });
            }

            contentStacklayout.Children.Add(new Separator(350, 10));

            contentStacklayout.Children.Add(new Label { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontFamily = Constants.FontFamily, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, FormattedText = new FormattedString { Spans = { new Span { Text = "Your Username: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                                                                                            new Span { Text = Settings.LoginUsername, TextColor = Color.Black } }, } });

            contentStacklayout.Children.Add(new Label { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontFamily = Constants.FontFamily, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, FormattedText = new FormattedString { Spans = { new Span { Text = "Bidding On: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                                                                                                            new Span { Text = maxBid.ChoiceItemIds != null && maxBid.ChoiceItemIds.Length > 1 ? "Multiple Items (" + maxBid.ChoiceItemIds.Length.ToString() + ")" : this.itemPage.details.Title, TextColor = Color.Black } }, } });

            // Shows the value that loadItemData copied from UsersMaxBidAmount, with 0 when
            // itemPage, details or the value itself is null.
            contentStacklayout.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Constants.FontFamily,
                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                FormattedText = new FormattedString
                {
                    Spans = { new Span { Text = "Your Maximum Bid: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                              new Span { Text = Format.Currency(itemPage?.details?.CurrentUserMaxBid??0), TextColor = Color.Black } }
                },
            });

            // The current-bid line is left out when there is no current bid or when it is zero.
            if ((itemPage?.details?.CurrentBidAmount ?? 0) > 0)
            {
                contentStacklayout.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = Constants.FontFamily,
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                    FormattedText = new FormattedString
                    {
                        Spans = { new Span { Text = "Item's Current Bid: ", FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                              new Span { Text = Format.Currency(itemPage.details.CurrentBidAmount ?? 0) + " " + this.itemPage.details.CurrencyCode, TextColor = Color.Black } }
                    },
                });
            }            

            Button closeButton = new Button { Text = "Go Back", BackgroundColor = Color.FromHex(Constants.Color_Green), TextColor = Color.White, Margin = new Thickness(10, 0, 0, 0), WidthRequest = 100, HorizontalOptions = LayoutOptions.Center, CornerRadius = 10, FontFamily = Constants.FontFamily };
            // Popping returns to the page that pushed this one, leaving the outcome view behind.
            closeButton.Clicked += async (sender, e) => await Navigation.PopAsync();
            contentStacklayout.Children.Add(closeButton);

            this.mainStacklayout.Children.Clear();
            this.mainStacklayout.Children.Add(new ScrollView { Content = contentStacklayout, Padding = new Thickness(30, 0) });
        }

        /// <summary>
        /// Runs on every appearance, including a return from a pushed page such as sign-in or
        /// approval. If the last load failed, reset first puts the root layout back so that a
        /// successful reload becomes visible. Data is then fetched and the form rebuilt.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (this.Content == this.errorView)
                reset();

            await initialize();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Makes the root layout visible again. Its old children are not cleared here; a later
        /// build clears them before adding the new form.
        /// </summary>
        private void reset()
        {
            this.Content = this.mainStacklayout;
        }
    }
}
