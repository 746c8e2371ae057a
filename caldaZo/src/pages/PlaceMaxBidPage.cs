/*
 * A Xamarin.Forms page that confirms and submits a maximum absentee bid for one item, or for a set
 * of choice items in a group. Each time the page appears, it loads the item's page details, then
 * builds a form with the amount entry, a quantity total, a preemptive-bidding switch, and the
 * bidder's limits and fees. Confirm Bid checks the amount locally, sends a PUT, refreshes the
 * item's bid figures, and then swaps the form for a result screen or an error screen. The methods
 * share the itemPage data, the isLoading busy flag, and mainStacklayout, whose children each
 * screen replaces. loadData must succeed before buildUIElements or placeBid run, because both read
 * itemPage without checking it.
 */
using caldaZo.components.elements;
using caldaZo.components.interfaces;
using caldaZo.components.views;
using caldaZo.library.logic;
using caldaZo.library.models;
using caldaZo.library.models.pub;
using caldaZo.library.utility;
using caldaZo.resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Share;
using caldaZo.components;
using caldaZo.library.models.pub.Messages;

namespace caldaZo.pages
{
    public class PlaceMaxBidPage : ContentPageExtendedView
    {
        /// <summary>
        /// Holds whichever screen is current: the bid form, the error layout or the result layout.
        /// Each of those builders clears its children and adds one ScrollView. Content points
        /// either here or at errorView.
        /// </summary>
        StackLayout mainStacklayout;
        /// <summary>
        /// Busy flag shared by loadData and loadItemData, so only one of the two requests runs at a
        /// time. Each loader sets it before sending and clears it in its finally block.
        /// </summary>
        bool isLoading = false;

        /// <summary>
        /// Shown in place of mainStacklayout when loadData fails. OnAppearing compares Content with
        /// this instance to decide whether reset must restore the form container.
        /// </summary>
        private ErrorView errorView;

        /// <summary>
        /// Supplied by the caller and never reloaded. Its MaxBidAmount seeds the entry,
        /// PreemptiveMaxBid is the switch default, and ItemGroupId and ChoiceItemIds are sent
        /// unchanged in the bid request. ChoiceItemIds also sets the quantity total and the
        /// "Multiple Items" wording.
        /// </summary>
        private MaxBidPublic maxBid;
        /// <summary>
        /// Filled by loadData, with three bid figures later overwritten by loadItemData. The form,
        /// result and error builders all read details and bidder from it without null checks, so it
        /// must be loaded before any of them run.
        /// </summary>
        private ItemPageResponse itemPage;
        /// <summary>
        /// Used only to build the two request URLs. The result screen is passed
        /// itemPage.details.ItemID instead.
        /// </summary>
        private int itemID;

        /// <summary>
        /// Created once and reused across rebuilds. Its text is read by the TextChanged handler, by
        /// placeBid for the submitted amount, and by the error screens that echo the attempted bid.
        /// </summary>
        private Entry bidAmountEntry;
        /// <summary>
        /// Created once. buildUIElements sets its initial state, and placeBid sends IsToggled as
        /// PreemptiveMaxBid.
        /// </summary>
        private Switch preemtiveMaxBidSwitch;
        /// <summary>
        /// Created once so that buildUIElements can detach and reattach placeBid on the same
        /// instance. placeBid disables it while a submission is running.
        /// </summary>
        private Button placeBidButton;

        /// <summary>
        /// Only creates the controls and stores the arguments. No network call happens here; the
        /// data load and the form build wait until OnAppearing calls initialize.
        /// </summary>
        public PlaceMaxBidPage (MaxBidPublic maxBid, int itemID)
        {
            mainStacklayout = new StackLayout();
            placeBidButton = new Button()
            {
                Text = "Confirm Bid",
                BackgroundColor = Color.FromHex(Constants.Color_Green),
                TextColor = Color.White,
                Margin = new Thickness(10, 0, 0, 0),
                WidthRequest = 110,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 10,
                FontFamily = Constants.FontFamily,
            };
            bidAmountEntry = new Entry()
            {
                WidthRequest = 180,
                FontFamily = Constants.FontFamily,
                Keyboard = Keyboard.Numeric,
            };
            preemtiveMaxBidSwitch = new Switch() { HorizontalOptions = LayoutOptions.End };

            this.maxBid = maxBid;
            this.itemID = itemID;

            // The lambda casts the application's main page to FlyoutPage, so this menu item works
            // only when the main page is a FlyoutPage; any other main page makes the cast throw
            // when the item is tapped.
            ToolbarItems.Add(new ToolbarItem("Menu", "", () =>
            {
                ((FlyoutPage)Application.Current.MainPage).IsPresented = true;
            }));

            Title = "Confirm Bid";
            BackgroundColor = Color.White;

            // Built once with this page passed in. It is reused every time loading fails instead
            // of being created again.
            errorView = new ErrorView(this);
            // Starts on the empty container. The form is added later by buildUIElements after a
            // successful load.
            Content = mainStacklayout;
        }

        /// <summary>
        /// Runs on every appearance. A successful load rebuilds the form from fresh data. A failed
        /// load replaces Content with errorView, and the next OnAppearing restores the container
        /// through reset.
        /// </summary>
        async Task initialize()
        {
            if (await loadData())
            {
                buildUIElements();
            }
            else
            {
                Content = errorView;
            }
        }

        /// <summary>
        /// Fetches the item's page details and returns true only when the response has a success
        /// status code and the body has been deserialized into itemPage. A non-success status, a
        /// thrown exception, or a load that is still busy after waiting all return false.
        /// </summary>
        async Task<bool> loadData()
        {
            // If the other loader is running, this waits up to three times 200 ms, 600 ms in all,
            // for it to finish before giving up.
            int retries = 0;
            while (isLoading && retries < 3)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(200));
                retries++;
            }

            // The flag is still set after the wait, so this call returns false without sending a
            // request, and initialize then shows errorView.
            if (isLoading)
                return false;

            // Claims the flag before the await below so that a second caller waits instead of
            // sending a parallel request.
            isLoading = true;

            try
            {
                HttpResponseMessage response;
                // Cleared first so that a failed request does not leave the previous item's data
                // in place.
                itemPage = null;

                // The {{itemID}} placeholder in the endpoint template is replaced with the id, and
                // the result is appended to the common API base address from the app settings.
                response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI
                    + Endpoints.Items_GetPageDetails.Replace("{{itemID}}", itemID.ToString()));
                if (response.IsSuccessStatusCode)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    // On success the whole response object is replaced, so anything loadItemData
                    // wrote earlier is discarded.
                    itemPage = JsonConvert.DeserializeObject<ItemPageResponse>(jsonResult);

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any exception from the request or from deserialization is reported through
                // App.GoogleAnalytics and turned into a false result, so callers only ever see a
                // bool.
                App.GoogleAnalytics.SendException(ex);
                return false;
            }
            finally
            {
                // Runs on every exit, including the early returns inside the try, so the flag
                // cannot stay set after this load.
                isLoading = false;
            }
        }

        /// <summary>
        /// Refreshes the current bid, the user's max bid and the minimum bid in the already loaded
        /// itemPage without rebuilding it. It uses the same busy-flag wait as loadData. itemPage
        /// must already be set, because a non-null result writes into itemPage.details.
        /// </summary>
        async Task<bool> loadItemData()
        {
            int retries = 0;
            while (isLoading && retries < 3)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(200));
                retries++;
            }

            if (isLoading)
                return false;

            isLoading = true;

            try
            {
                HttpResponseMessage response;

                // The ids are joined with "&ids=" so that several ids would become repeated query
                // parameters. Here the list holds only itemID, so for id 42 the placeholder
                // becomes just "42".
                response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI
                    + Endpoints.Items_Refresh.Replace("{{itemIDs}}", string.Join("&ids=", new List<int>() { itemID })));
                if (response.IsSuccessStatusCode)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    // The endpoint returns a list. Only the first entry is used, and an empty list
                    // gives null.
                    var itemLister = JsonConvert.DeserializeObject<List<ItemListerPublic>>(jsonResult)
                        .FirstOrDefault();
                    if (itemLister != null)
                    {
                        // These writes change the itemPage object that showBidResult reads next,
                        // so the result screen shows the figures as they stand after the bid.
                        itemPage.details.CurrentBidAmount = itemLister.CurrentBidAmount;
                        itemPage.details.CurrentUserMaxBid = itemLister.UsersMaxBidAmount;
                        // A missing minimum bid becomes 0 here.
                        itemPage.details.MinimumBid = itemLister.MinimumBidAmount.GetValueOrDefault();
                    }

                    // Returns true on any success status, even when the list was empty and nothing
                    // was updated.
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                return false;
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Builds the whole confirmation form from itemPage and maxBid and then puts it into
        /// mainStacklayout. The entry, switch and button live in fields; the spans for the bid and
        /// the total are locals that the TextChanged handler captures. Because OnAppearing calls
        /// this on every appearance, the same controls are attached again to a fresh layout each
        /// time.
        /// </summary>
        void buildUIElements()
        {
            var confirmPageMainLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label
                    {
                        Text = "Confirm Bid",
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = 18,
                        FontFamily = Constants.FontFamily,
                        Margin = new Thickness(0, 30),
                    },
                },
            };

            // The lot label is shown only when ShowLotNumber is set. This also hides the "Multiple
            // Items" wording when lot numbers are turned off.
            if (itemPage.details.ShowLotNumber)
            {
                // With one choice item or none, the lot text is Lot followed directly by ALot.
                // With two or more choice ids it becomes "Multiple Items (n)", for example
                // "Multiple Items (3)".
                confirmPageMainLayout.Children.Add(new Label()
                {
                    FormattedText = new FormattedString()
                    {
                        Spans =
                        {
                            new Span()
                            {
                                Text = "Confirm Your Bid On: ",
                                FontAttributes = FontAttributes.Bold,
                                FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                TextColor = Color.FromHex(Constants.Color_Blue),
                            },
                            new Span()
                            {
                                Text = (maxBid.ChoiceItemIds == null || maxBid.ChoiceItemIds.Length <= 1) ?
                                    itemPage.details.Lot.ToString() + itemPage.details.ALot :
                                    "Multiple Items (" + maxBid.ChoiceItemIds.Length.ToString() + ")",
                                FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                TextColor = Color.FromHex(Constants.Color_Blue),
                            },
                        },
                    },
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                });
            }
            // The item title is always shown, whatever the number of choices.
            confirmPageMainLayout.Children.Add(new Label()
            {
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span()
                        {
                            Text = itemPage.details.Title,
                            FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                            FontFamily = Constants.FontFamily,
                            TextColor = Color.FromHex(Constants.Color_DarkGray),
                        },
                    },
                },
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
            });
            confirmPageMainLayout.Children.Add(new Separator(350, 10));

            confirmPageMainLayout.Children.Add(new Label()
            {
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span()
                        {
                            Text = "Click \"Confirm Bid\" to place your Maximum Absentee Bid |",
                            FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                            FontSize = (Device.RuntimePlatform == Device.iOS) ? 12 : 13,
                            FontFamily = Constants.FontFamily,
                            TextColor = Color.Black,
                        },
                        new Span()
                        {
                            Text = "The system will bid on your behalf up to this amount.\n",
                            FontSize = (Device.RuntimePlatform == Device.iOS) ? 12 : 13,
                            FontAttributes = FontAttributes.Italic,
                            FontFamily = Constants.FontFamily,
                            TextColor = Color.Black,
                        },
                    },
                },
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
            });

            // Holds the number of units the bid covers. With choice ids it is the sum of the
            // Quantity values of the matching GroupedItems. For example, ids for two grouped items
            // with quantities 2 and 3 give 5.
            int totalQuantity = 0;
            decimal totalAmount = 0;

            // Without choice ids the item's own quantity is used. Find returns null for an id
            // that is missing from GroupedItems, and reading Quantity from it then throws.
            if (maxBid.ChoiceItemIds == null)
                totalQuantity = itemPage.details.Quantity;
            else
            foreach (var itemID in maxBid.ChoiceItemIds)
            {
                totalQuantity += itemPage.details.GroupedItems.Find(x => x.ItemID == itemID).Quantity;
            }

            // A positive MaxBidAmount is used; otherwise the item's MinimumBid is used. For
            // example, MaxBidAmount 0, MinimumBid 20 and quantity 5 give 100. The TextChanged
            // handler reassigns this local when the user edits the amount.
            totalAmount = totalQuantity * (maxBid.MaxBidAmount > 0 ? maxBid.MaxBidAmount : itemPage.details.MinimumBid);

            // Kept in locals so that the TextChanged handler can update the same Span instances
            // that the quantity label below shows.
            var bidAmountSpan = new Span()
            {
                Text = Format.Currency(maxBid.MaxBidAmount > 0 ? maxBid.MaxBidAmount : itemPage.details.MinimumBid),
                FontAttributes = FontAttributes.Bold,
                FontSize = 25,
                TextColor = Color.Black,
            };

            var totalAmountSpan = new Span()
            {
                Text = Format.Currency(totalAmount),
                FontAttributes = FontAttributes.Bold,
                FontSize = 22,
                TextColor = Color.Orange,
            };

            // The same per-unit amount is written with two decimals in the current culture, for
            // example 25 as "25.00" in a culture that uses a dot, so that CulturedNumberToDecimal
            // can read it back.
            bidAmountEntry.Text = (maxBid.MaxBidAmount > 0 ? maxBid.MaxBidAmount : itemPage.details.MinimumBid).ToString("0.00");
            // Recomputes both displayed figures on each edit, using the totalQuantity captured
            // from this build. Only the spans change; placeBid reads the entry text again when it
            // submits.
            bidAmountEntry.TextChanged += (s, e) =>
            {
                // Clearing the entry leaves the last shown figures unchanged instead of showing an
                // error.
                if (bidAmountEntry.Text.Length == 0)
                    return;

                // Text that is not a number, or is zero or less, gives a value of zero or less.
                // Both spans then read "Amount Error" and the total is not recalculated.
                var parsedAbsenteeAmount = Util.CulturedNumberToDecimal(bidAmountEntry.Text, 0);
                if (parsedAbsenteeAmount <= 0)
                {
                    bidAmountSpan.Text = "Amount Error";
                    totalAmountSpan.Text = "Amount Error";
                    return;
                }

                // For example, entering 12.5 with totalQuantity 4 shows 12.5 per unit and a total
                // of 50.
                totalAmount = totalQuantity * parsedAbsenteeAmount;
                bidAmountSpan.Text = Format.Currency(parsedAbsenteeAmount);
                totalAmountSpan.Text = Format.Currency(totalAmount);
            };

            // The entry and the Confirm button sit side by side in a fixed 300-wide horizontal
            // row.
            confirmPageMainLayout.Children.Add(new StackLayout()
            {
                Children =
                {
                    bidAmountEntry,
                    placeBidButton,
                },
                Orientation = StackOrientation.Horizontal,
                WidthRequest = 300,
                HorizontalOptions = LayoutOptions.Center,
            });

            // The per-unit x quantity = total line appears when there are two or more choice ids
            // or the item's own Quantity is above 1. The multiplier shown is totalQuantity, so
            // with choice ids it is the grouped sum, not Quantity.
            if ((maxBid.ChoiceItemIds != null && maxBid.ChoiceItemIds.Length > 1) ||
                (itemPage.details.Quantity > 1))
            {
                confirmPageMainLayout.Children.Add(new Label()
                {
                    FormattedText = new FormattedString()
                    {
                        Spans =
                        {
                            bidAmountSpan,
                            new Span()
                            {
                                Text = $" {itemPage.details.CurrencyCode}",
                                TextColor = Color.LightGray,
                            },
                            new Span()
                            {
                                Text = $" x {totalQuantity.ToString()} = ",
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 18,
                                TextColor = Color.Gray,
                            },
                            totalAmountSpan,
                        },
                    },
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    Margin = new Thickness(0, 15, 0, 15),
                });
            }
            else if (itemPage.details.Quantity > 0)
            {
                // A single-unit item with a positive Quantity gets the same line, for example
                // "25.00 x 1 = 25.00". With Quantity 0 and at most one choice id, no line is
                // shown, and the spans are then not shown anywhere.
                confirmPageMainLayout.Children.Add(new Label()
                {
                    FormattedText = new FormattedString()
                    {
                        Spans =
                        {
                            bidAmountSpan,
                            new Span()
                            {
                                Text = $" {itemPage.details.CurrencyCode}",
                                TextColor = Color.LightGray,
                            },
                            new Span()
                            {
                                Text = $" x {totalQuantity.ToString()} = ",
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 18,
                                TextColor = Color.Gray,
                            },
                            totalAmountSpan,
                        },
                    },
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    Margin = new Thickness(0, 15, 0, 15),
                });
            }

            // A saved setting of -1 means no stored preference, and the maxBid default is used.
            // Otherwise 1 turns the switch on and any other value turns it off. The value is
            // assigned before this build attaches its Toggled handler.
            preemtiveMaxBidSwitch.IsToggled = Settings.EnablePreemtiveBidding == -1 ?
                maxBid.PreemptiveMaxBid : Settings.EnablePreemtiveBidding == 1;
            // Each change asks whether to remember the choice. Yes stores 1 for on or 0 for off,
            // which replaces the -1 default for later bids. No keeps the stored value, and this
            // bid still sends the switch's current state.
            preemtiveMaxBidSwitch.Toggled += async (o, e) =>
            {
                if (await DisplayAlert("Save Preference?", "Would you like to remember this 'Preemtive Bidding' setting for future bids?", "Yes", "No"))
                {
                    Settings.EnablePreemtiveBidding = e.Value ? 1 : 0;
                }
            };
            var preemptiveInfoLabel = new Label()
            {
                Text = "Enable Preemptive Bidding",
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = (Device.RuntimePlatform == Device.iOS) ? 12 : 13,
                FontFamily = Constants.FontFamily,
            };
            // Tapping the caption flips the switch. That raises Toggled, so the save-preference
            // prompt appears for label taps too.
            preemptiveInfoLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    preemtiveMaxBidSwitch.IsToggled = !preemtiveMaxBidSwitch.IsToggled;
                }),
            });
            var learnMorePreemptive = new Label()
            {
                Text = "- Click for Information",
                FontSize = (Device.RuntimePlatform == Device.iOS) ? 12 : 13,
                FontFamily = Constants.FontFamily,
                TextColor = Color.FromHex(Constants.Color_Blue),
                VerticalTextAlignment = TextAlignment.Center
            };
            // Shows only a static explanation in an alert; nothing on the page changes.
            learnMorePreemptive.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await DisplayAlert("Preemptive Bidding", "When preemptive bidding is enabled, " +
                        "our system will place your maximum bid amount when the asking price is a single increment under your maximum bid amount (during live bidding). " +
                        "Preemptively bidding at your maximum protects you from being outbid at your bid's maximum amount." +
                        "\r\n\r\n" +
                        "Eg: Your maximum = 500, increments = 100, asking = 400.." +
                        "\r\nNormally your bid would be placed at the asking price of 400, but with preemptive bidding the system will place your maximum amount of 500 instead, " +
                        "avoiding the possiblity of your 400 bid being outbid at 500. " +
                        "This preemptive bidding will only occure when the asking price is a single increment below your maximum. " +
                        "As always, a higher bid amount can still outbid you.",
                        AppResources.OkButtonText);
                }),
            });
            // The empty label at the end of the row only adds spacing after the info link.
            confirmPageMainLayout.Children.Add(new StackLayout()
            {
                Children =
                {
                    preemtiveMaxBidSwitch,
                    preemptiveInfoLabel,
                    learnMorePreemptive,
                    new Label(), // spacing tweak
                },
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
            });

            confirmPageMainLayout.Children.Add(new Label()
            {
                Text = "The buyer's premium & other applicable fees, taxes, & shipping costs are added after the item is sold.",
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = (Device.RuntimePlatform == Device.iOS) ? 12 : 13,
                FontFamily = Constants.FontFamily,
                FontAttributes = FontAttributes.Italic,
            });
            confirmPageMainLayout.Children.Add(new Label()
            {
                Text = "Submitting a bid is considered a commitment to pay for the item at its hammer price plus applicable premiums / fees / taxes / etc " +
                    "(assuming you are deemed the item's winner).",
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = (Device.RuntimePlatform == Device.iOS) ? 12 : 13,
                FontFamily = Constants.FontFamily,
                FontAttributes = FontAttributes.Italic,
            });
            confirmPageMainLayout.Children.Add(new Separator(350, 10));

            // The username comes from the stored login settings, not from itemPage.
            confirmPageMainLayout.Children.Add(new Label()
            {
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span()
                        {
                            Text = "Your Username: ",
                            FontAttributes = FontAttributes.Bold,
                            FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                            TextColor = Color.Black,
                        },
                        new Span()
                        {
                            Text = Settings.LoginUsername,
                            FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                            TextColor = Color.FromHex(Constants.Color_Blue),
                        },
                    },
                },
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = Constants.FontFamily,
            });

            // A null CurrentBidAmount shows "No Bids Yet"; otherwise the amount is shown with the
            // currency code.
            confirmPageMainLayout.Children.Add(new Label()
            {
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span()
                        {
                            Text = "Item's Current Bid: ",
                            FontAttributes = FontAttributes.Bold,
                            FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                            TextColor = Color.Black,
                        },
                        new Span()
                        {
                            Text = itemPage.details.CurrentBidAmount == null ? "No Bids Yet" :
                                Format.Currency(itemPage.details.CurrentBidAmount.Value) + " " + itemPage.details.CurrencyCode,
                            FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                            TextColor = Color.FromHex(Constants.Color_Blue),
                        },
                    },
                },
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = Constants.FontFamily,
            });
            // This line shows MinimumBid, the same value that placeBid uses as the lowest amount
            // it accepts.
            confirmPageMainLayout.Children.Add(new Label()
            {
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span()
                        {
                            Text = "Next Bid Increment: ",
                            FontAttributes = FontAttributes.Bold,
                            FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                            TextColor = Color.Black,
                        },
                        new Span()
                        {
                            Text = Format.Currency(itemPage.details.MinimumBid) + " " + itemPage.details.CurrencyCode,
                            FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                            TextColor = Color.FromHex(Constants.Color_Blue),
                        },
                    },
                },
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = Constants.FontFamily,
            });
            // Shown only when the bidder has a limit. Used is printed as it is, and the remaining
            // amount is not worked out here. placeBid computes it as the limit minus the amount
            // used.
            if (itemPage.bidder.SpendingLimit != null)
            {
                confirmPageMainLayout.Children.Add(new Label()
                {
                    FormattedText = new FormattedString()
                    {
                        Spans =
                        {
                            new Span()
                            {
                                Text = "Your Approved Spending Limit: ",
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Color.Black,
                            },
                            new Span()
                            {
                                Text = Format.Currency(itemPage.bidder.SpendingLimit.Value) + " " + itemPage.details.CurrencyCode,
                                TextColor = Color.FromHex(Constants.Color_Blue),
                            },
                            new Span()
                            {
                                Text = "\nAmount Used: ",
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Color.Black,
                            },
                            new Span()
                            {
                                Text = Format.Currency(itemPage.bidder.SpendingLimitUsed) + " " + itemPage.details.CurrencyCode,
                                TextColor = Color.FromHex(Constants.Color_Blue),
                            },
                        },
                    },
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    Margin = new Thickness(0 ,5, 0, 5),
                });
            }

            // Both a fee amount and a non-blank fee name are required. If either is missing, no
            // fee line appears.
            if (itemPage.details.FeeAmount != null && !string.IsNullOrWhiteSpace(itemPage.details.FeeName))
            {
                confirmPageMainLayout.Children.Add(new Label()
                {
                    FormattedText = new FormattedString()
                    {
                        Spans =
                        {
                            new Span()
                            {
                                Text = "The following fee(s) will be charged with this item: ",
                                FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                                TextColor = Color.Black,
                            },
                            new Span()
                            {
                                Text = itemPage.details.FeeName + ": " + Format.Currency(itemPage.details.FeeAmount.Value) + " " + itemPage.details.CurrencyCode,
                                FontAttributes = FontAttributes.Bold,
                                FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                                TextColor = Color.FromHex(Constants.Color_Blue),
                            },
                        },
                    },
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    Margin = new Thickness(0, 8),
                });
            }

            // Subscribed on every build. Because initialize runs on each OnAppearing and the
            // button is created only once in the constructor, the previous handler is removed
            // first so a single tap submits once.
            placeBidButton.Clicked -= placeBid;
            placeBidButton.Clicked += placeBid;

            // Replaced, not added. A rebuild clears any form that is already present.
            mainStacklayout.Children.Clear();
            mainStacklayout.Children.Add(new ScrollView()
            {
                Content = confirmPageMainLayout,
                Padding = new Thickness(30, 0),
            });
        }

        /// <summary>
        /// Validates the entered amount in order: logged in, approved, parsable, not below the
        /// minimum, within the remaining spending limit. Only then does it send the bid. Each
        /// failed check shows an alert or navigates away and stops. The button is disabled for the
        /// whole run and re-enabled in finally on every path, early returns included.
        /// </summary>
        async void placeBid(object sender, EventArgs e)
        {
            try
            {
                // Blocks repeat taps while the awaits below are pending.
                placeBidButton.IsEnabled = false;

                // A user who is not logged in is sent to SignInPage instead. When they return,
                // OnAppearing reloads the data and rebuilds the form.
                if (await Settings.IsLoggedIn())
                {
                    // Only an Approved status goes on to submit. A missing bidder or any other
                    // status opens GetApprovedPage for the item's auction.
                    if (itemPage.bidder != null && itemPage.bidder.ApprovalStatus != null &&
                        itemPage.bidder.ApprovalStatus == BidderPublic.ApprovalStatusType.Approved)
                    {

                        // Reads the entry again instead of using the value the TextChanged handler
                        // computed. A result of zero or less is logged with the raw text and
                        // rejected.
                        decimal bidAmount = Util.CulturedNumberToDecimal(bidAmountEntry.Text, 0);
                        if (bidAmount <= 0)
                        {
                            App.GoogleAnalytics.SendEvent("PlaceMaxBidPage - Bid Amount Parse Failed", new Dictionary<string, string>()
                            {
                                { "Bid Amount", bidAmountEntry.Text },
                            });

                            await Application.Current.MainPage.DisplayAlert("Alert", "Failed to parse the bid amount. Please ensure you entered a valid amount.", AppResources.OkButtonText);

                            return;
                        }
                        
                        // A local check against MinimumBid. For example, a MinimumBid of 50
                        // rejects 45 here without a request. The server can still answer
                        // amount-toolow with newer figures.
                        if (bidAmount < itemPage.details.MinimumBid)
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "You must bid at least the minimum amount (" + Format.Currency(itemPage.details.MinimumBid) + ").", AppResources.OkButtonText);

                            return;
                        }

                        // Remaining limit is the limit minus the amount used. For example, a limit
                        // of 1000 with 700 used leaves 300, so a bid of 350 is rejected. The
                        // comparison uses the per-unit amount, not the quantity total shown on the
                        // form.
                        if (itemPage.bidder.SpendingLimit != null &&
                            (itemPage.bidder.SpendingLimit - itemPage.bidder.SpendingLimitUsed) < bidAmount)
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, "Failed to place bid because you do not have enough spending limit remaining for the specified bid amount.", AppResources.OkButtonText);

                            return;
                        }

                        // Sends the amount formatted by Format.CurrencyUSD, the switch state, and
                        // the group and choice ids taken straight from maxBid. Any status other
                        // than success is handled as an error body below.
                        var apiResult = await Api.SendRequestAsync(HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Place_Maxbids,
                        new Dictionary<string, object>()
                        {
                            { "MaxBidAmount", Format.CurrencyUSD(bidAmount) },
                            { "PreemptiveMaxBid", preemtiveMaxBidSwitch.IsToggled },
                            { "ItemGroupId", maxBid.ItemGroupId },
                            { "ChoiceItemIds", maxBid.ChoiceItemIds },
                        });
                        if (apiResult.IsSuccessStatusCode)
                        {
                            // Refreshes the current bid, user max bid and minimum bid so the
                            // result screen shows figures after the bid. If the refresh fails, the
                            // alert and PopAsync happen first, and the code below still runs after
                            // them.
                            if (!await loadItemData())
                            {
                                await DisplayAlert(AppResources.ErrorMessageTitle, "Bid placed!", AppResources.OkButtonText);
                                await Navigation.PopAsync();
                            }

                            // Records the bidder's email, the item id and the formatted per-unit
                            // amount.
                            App.GoogleAnalytics.SendEvent("User Placed Bid", new Dictionary<string, string>()
                            {
                                { "Email", itemPage.bidder.Email },
                                { "ItemID", itemPage.details.ItemID.ToString() },
                                { "Amount", Format.Currency(bidAmount) },
                            });

                            var jsonResult = await apiResult.Content.ReadAsStringAsync();
                            // A body whose outbid flag is true shows the outbid result. An empty
                            // body shows the normal success result. A non-empty body without that
                            // flag also shows the normal success result.
                            if (!String.IsNullOrWhiteSpace(jsonResult))
                            {
                                // BidResponseObj is read only for its outbid flag. A null object
                                // or a flag that is not true counts as no outbid.
                                var objResult = JsonConvert.DeserializeObject<BidResponseObj>(jsonResult);
                                if (objResult != null && objResult.outbid == true)
                                {
                                    showBidResult(maxBid, itemPage.details.ItemID, true);
                                }
                                else
                                {
                                    showBidResult(maxBid, itemPage.details.ItemID);
                                }
                            }
                            else
                            {
                                showBidResult(maxBid, itemPage.details.ItemID);
                            }
                        }
                        else
                        {
                            // The raw response body is passed on as text. showErrorResultAsync
                            // matches it against known error codes or parses it as JSON.
                            var error = await apiResult.Content.ReadAsStringAsync();
                            showErrorResultAsync(error);
                        }

                        apiResult = null;
                    }
                    else
                    {
                        // Opens GetApprovedPage with the item's AuctionID.
                        await Navigation.PushAsync(new GetApprovedPage(itemPage.details.AuctionID));
                    }
                }
                else
                {
                    // When this page is shown again, OnAppearing rebuilds the form, so the user
                    // confirms the bid once more.
                    await Navigation.PushAsync(new SignInPage());
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the request, from JSON parsing and from the screen
                // builders called above. The exception is logged and a general error alert is
                // shown, and the page stays as it was.
                App.GoogleAnalytics.SendException(ex);
                await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
            }
            finally
            {
                // Re-enables the button even after a result or error screen has replaced the form,
                // so the button is ready when the form is rebuilt.
                placeBidButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Replaces the form with an error screen chosen by the exact server body text. Known codes
        /// get a heading and an explanation, and several of them also show the item, the attempted
        /// amount and a limit or minimum. All other bodies are parsed as BidErrorRespObj. Every
        /// variant ends with a button that pops the page.
        /// </summary>
        void showErrorResultAsync(string error)
        {
            var errorStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(30),
            };

            // Matching is exact and case-sensitive on the whole body. Any extra characters, such
            // as quotes around the code, send the body to the default branch.
            switch (error)
            {
                case "maxbidding-notavailable":
                    errorStack.Children.Add(new Label()
                    {
                        Text = "Failed to place bid.",
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = 18,
                        Margin = new Thickness(0, 0, 0, 30),
                        FontFamily = Constants.FontFamily,
                    });
                    errorStack.Children.Add(new Label()
                    {
                        Text = "Failed to place bid because the item unexpectedly became unavailable.\nPlease try again later.",
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontFamily = Constants.FontFamily,
                    });

                    break;

                case "maxbidding-locked":
                    errorStack.Children.Add(new Label()
                    {
                        Text = "Failed to place bid.",
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = 18,
                        Margin = new Thickness(0, 0, 0, 30),
                        FontFamily = Constants.FontFamily,
                    });
                    errorStack.Children.Add(new Label()
                    {
                        Text = "Failed to place bid because the item unexpectedly became locked for bidding.\nPlease try again later.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontFamily = Constants.FontFamily,
                    });

                    break;

                case "maxbidding-finished":
                    errorStack.Children.Add(new Label()
                    {
                        Text = "Failed to place bid.",
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = 18,
                        Margin = new Thickness(0, 0, 0, 30),
                        FontFamily = Constants.FontFamily,
                    });
                    errorStack.Children.Add(new Label()
                    {
                        Text = "Failed to place bid because the auction session for this item has concluded.",
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontFamily = Constants.FontFamily,
                    });

                    break;

                case "not-approved":
                    errorStack.Children.Add(new Label()
                    {
                        Text = "Failed to place bid.",
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = 18,
                        Margin = new Thickness(0, 0, 0, 30),
                        FontFamily = Constants.FontFamily,
                    });
                    errorStack.Children.Add(new Label()
                    {
                        Text = "Failed to place bid because you are not approved for this auction.",
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontFamily = Constants.FontFamily,
                    });

                    break;

                // Shows the attempted amount next to what is still available. For example, a limit
                // of 1000 with 700 used gives an available amount of 300. A null limit counts as
                // 0, so the available amount can then be negative.
                case "spendinglimit-toolow":
                    errorStack.Children.Add(new Label()
                    {
                        Text = "THAT BID WOULD PUT YOU OVER YOUR SPENDING LIMIT",
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = 18,
                        Margin = new Thickness(0, 0, 0, 30),
                        FontFamily = Constants.FontFamily,
                    });
                    errorStack.Children.Add(new Label()
                    {
                        FormattedText = new FormattedString()
                        {
                            Spans =
                            {
                                new Span()
                                {
                                    Text = "Item(s) Bid On: ",
                                    FontAttributes = FontAttributes.Bold,
                                    TextColor = Color.Black,
                                },
                                new Span()
                                {
                                    Text = (maxBid.ChoiceItemIds == null || maxBid.ChoiceItemIds.Length <= 1) ?
                                        itemPage.details.Title :
                                        "Multiple Items (" + maxBid.ChoiceItemIds.Length.ToString() + ")",
                                    TextColor = Color.Black,
                                },
                            },
                        },
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = Constants.FontFamily,
                    });
                    errorStack.Children.Add(new Label()
                    {
                        FormattedText = new FormattedString()
                        {
                            Spans =
                            {
                                new Span()
                                {
                                    Text = "Attempted Bid: ",
                                    FontAttributes = FontAttributes.Bold,
                                    TextColor = Color.Black,
                                },
                                new Span()
                                {
                                    Text = Format.Currency(Util.CulturedNumberToDecimal(bidAmountEntry.Text, 0))
                                        + " " + itemPage.details.CurrencyCode,
                                    TextColor = Color.Black,
                                },
                            },
                        },
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = Constants.FontFamily,
                    });
                    errorStack.Children.Add(new Label()
                    {
                        FormattedText = new FormattedString()
                        {
                            Spans =
                            {
                                new Span()
                                {
                                    Text = "Available Amount: ",
                                    FontAttributes = FontAttributes.Bold,
                                    TextColor = Color.Black,
                                },
                                new Span()
                                {
                                    Text = Format.Currency((itemPage.bidder.SpendingLimit ?? 0)
                                        - itemPage.bidder.SpendingLimitUsed) + " " + itemPage.details.CurrencyCode,
                                    TextColor = Color.Black,
                                },
                            },
                        },
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = Constants.FontFamily,
                    });
                    errorStack.Children.Add(new Label()
                    {
                        Text = "The bid you tried to place would have put you over your Spending Limit!\n" +
                            "You can only place a bid for (or raise a current bid by) " +
                            Format.Currency((itemPage.bidder.SpendingLimit ?? 0) - itemPage.bidder.SpendingLimitUsed) +
                            ", anything more will put you over your approved Spending Limit.\n\nTo increase your Spending Limit you will need to talk to the applicable " +
                            "auctioneer directly and have them adjust your Spending Limit in the system.",
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontFamily = Constants.FontFamily,
                    });
                    break;

                // The minimum shown here comes from itemPage as loaded before the bid was sent; no
                // refresh runs on this error path.
                case "amount-toolow":
                    errorStack.Children.Add(new Label()
                    {
                        Text = "YOU MUST BID MORE THAN THE MINIMUM",
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = 18,
                        Margin = new Thickness(0, 0, 0, 30),
                        FontFamily = Constants.FontFamily,
                    });
                    errorStack.Children.Add(new Label()
                    {
                        FormattedText = new FormattedString()
                        {
                            Spans =
                            {
                                new Span()
                                {
                                    Text = "Item(s) Bid On: ",
                                    FontAttributes = FontAttributes.Bold,
                                    TextColor = Color.Black,
                                },
                                new Span()
                                {
                                    Text = (maxBid.ChoiceItemIds == null || maxBid.ChoiceItemIds.Length <= 1) ?
                                        itemPage.details.Title :
                                        "Multiple Items (" + maxBid.ChoiceItemIds.Length.ToString() + ")",
                                    TextColor = Color.Black,
                                },
                            },
                        },
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = Constants.FontFamily,
                    });
                    errorStack.Children.Add(new Label()
                    {
                        FormattedText = new FormattedString()
                        {
                            Spans =
                            {
                                new Span()
                                {
                                    Text = "Attempted Bid: ",
                                    FontAttributes = FontAttributes.Bold,
                                    TextColor = Color.Black,
                                },
                                new Span()
                                {
                                    Text = Format.Currency(Util.CulturedNumberToDecimal(bidAmountEntry.Text, 0))
                                        + " " + itemPage.details.CurrencyCode,
                                    TextColor = Color.Black,
                                },
                            },
                        },
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = Constants.FontFamily,
                    });
                    errorStack.Children.Add(new Label()
                    {
                        FormattedText = new FormattedString()
                        {
                            Spans =
                            {
                                new Span()
                                {
                                    Text = "Minimum Bid: ",
                                    FontAttributes = FontAttributes.Bold,
                                    TextColor = Color.Black,
                                },
                                new Span()
                                {
                                    Text = Format.Currency(itemPage.details.MinimumBid) + " " + itemPage.details.CurrencyCode,
                                    TextColor = Color.Black,
                                },
                            },
                        },
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = Constants.FontFamily,
                    });
                    errorStack.Children.Add(new Label()
                    {
                        Text = "Your bid didn't meet the minimum bid amount for this item!\n" +
                            "You currently must bid at least " + Format.Currency(itemPage.details.MinimumBid) + " to have a valid bid amount.",
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontFamily = Constants.FontFamily,
                    });

                    break;

                // The server rejected a max bid lower than one the user had already placed. The
                // screen repeats the item and the attempted amount but not the earlier bid.
                case "amount-undermax":
                    errorStack.Children.Add(new Label()
                    {
                        Text = "YOU ALREADY HAVE A HIGHER BID",
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = 18,
                        Margin = new Thickness(0, 0, 0, 30),
                        FontFamily = Constants.FontFamily,
                    });
                    errorStack.Children.Add(new Label()
                    {
                        FormattedText = new FormattedString()
                        {
                            Spans =
                            {
                                new Span()
                                {
                                    Text = "Item(s) Bid On: ",
                                    FontAttributes = FontAttributes.Bold,
                                    TextColor = Color.Black,
                                },
                                new Span()
                                {
                                    Text = (maxBid.ChoiceItemIds == null || maxBid.ChoiceItemIds.Length <= 1) ?
                                        itemPage.details.Title :
                                        "Multiple Items (" + maxBid.ChoiceItemIds.Length.ToString() + ")",
                                    TextColor = Color.Black,
                                },
                            },
                        },
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = Constants.FontFamily,
                    });
                    errorStack.Children.Add(new Label()
                    {
                        FormattedText = new FormattedString()
                        {
                            Spans =
                            {
                                new Span()
                                {
                                    Text = "Attempted Bid: ",
                                    FontAttributes = FontAttributes.Bold,
                                    TextColor = Color.Black,
                                },
                                new Span()
                                {
                                    Text = Format.Currency(Util.CulturedNumberToDecimal(bidAmountEntry.Text, 0))
                                        + " " + itemPage.details.CurrencyCode,
                                    TextColor = Color.Black,
                                },
                            },
                        },
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = Constants.FontFamily,
                    });
                    errorStack.Children.Add(new Label()
                    {
                        Text = "The bid you attempted to place is lower than a bid you've previously placed!\n" +
                            "You can NOT place bids that are lower than those you've previously submitted.\n\n" +
                            "Note that you can, however, place bids that are higher than your previous bids, " +
                            "the system will use your latest / highest bid amount and disregard the rest.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontFamily = Constants.FontFamily,
                    });

                    break;

                // These named codes have no layout of their own and share the default branch with
                // any other body. The body is parsed as BidErrorRespObj. A body that is not valid
                // JSON makes DeserializeObject throw, and the exception reaches placeBid's catch.
                case "invalid-itemgroup":
                case "invalid-param":
                case "missing-choices":
                case "nomulti-choices":
                case "invalid-choices":
                default:
                    var bidError = JsonConvert.DeserializeObject<BidErrorRespObj>(error);
                    if (bidError != null)
                    {
                        // A non-null parse result is always shown as an off-increment rejection.
                        // It suggests MinimumBid, and the next step up when one can be found.
                        errorStack.Children.Add(new Label()
                        {
                            Text = "OFF-INCREMENT BIDS NOT ACCEPTED",
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontSize = 18,
                            Margin = new Thickness(0, 0, 0, 30),
                            FontFamily = Constants.FontFamily,
                        });
                        errorStack.Children.Add(new Label()
                        {
                            FormattedText = new FormattedString()
                            {
                                Spans =
                                {
                                    new Span()
                                    {
                                        Text = "Item(s) Bid On: ",
                                        FontAttributes = FontAttributes.Bold,
                                        TextColor = Color.Black,
                                    },
                                    new Span()
                                    {
                                        Text = (maxBid.ChoiceItemIds == null || maxBid.ChoiceItemIds.Length <= 1) ?
                                            itemPage.details.Title :
                                            "Multiple Items (" + maxBid.ChoiceItemIds.Length.ToString() + ")",
                                        TextColor = Color.Black,
                                    },
                                },
                            },
                            HorizontalOptions = LayoutOptions.Center,
                            FontFamily = Constants.FontFamily,
                        });
                        errorStack.Children.Add(new Label()
                        {
                            FormattedText = new FormattedString()
                            {
                                Spans =
                                {
                                    new Span()
                                    {
                                        Text = "Attempted Bid: ",
                                        FontAttributes = FontAttributes.Bold,
                                        TextColor = Color.Black,
                                    },
                                    new Span()
                                    {
                                        Text = Format.Currency(Util.CulturedNumberToDecimal(bidAmountEntry.Text, 0))
                                            + " " + itemPage.details.CurrencyCode,
                                        TextColor = Color.Black,
                                    },
                                },
                            },
                            HorizontalOptions = LayoutOptions.Center,
                            FontFamily = Constants.FontFamily,
                        });
                        errorStack.Children.Add(new Label()
                        {
                            FormattedText = new FormattedString()
                            {
                                Spans =
                                {
                                    new Span()
                                    {
                                        Text = "Try Bidding... ",
                                        FontAttributes = FontAttributes.Bold,
                                        TextColor = Color.Black,
                                    },
                                    new Span()
                                    {
                                        Text = Format.Currency(itemPage.details.MinimumBid) + " " + itemPage.details.CurrencyCode,
                                        TextColor = Color.Black,
                                    },
                                },
                            },
                            HorizontalOptions = LayoutOptions.Center,
                            FontFamily = Constants.FontFamily,
                        });

                        // Takes the first increment range that includes MinimumBid and adds its
                        // step. For example, MinimumBid 120 in a range whose Increment is 10
                        // suggests 130.
                        decimal nextIncrement = 0;
                        if (itemPage.details.BidIncrements != null)
                        {
                            foreach (var bidIncrement in itemPage.details.BidIncrements)
                            {
                                if (bidIncrement.RangeIncludes(itemPage.details.MinimumBid))
                                {
                                    nextIncrement = itemPage.details.MinimumBid + bidIncrement.Increment;
                                    break;
                                }
                            }
                        }
                        // If BidIncrements is null or no range matches, nextIncrement stays 0 and
                        // the "Or..." line is left out.
                        if (nextIncrement > 0)
                        {
                            errorStack.Children.Add(new Label()
                            {
                                FormattedText = new FormattedString()
                                {
                                    Spans =
                                    {
                                        new Span()
                                        {
                                            Text = "Or... ",
                                            FontAttributes = FontAttributes.Bold,
                                            TextColor = Color.Black,
                                        },
                                        new Span()
                                        {
                                            Text = Format.Currency(nextIncrement) + " " + itemPage.details.CurrencyCode,
                                            TextColor = Color.Black,
                                        },
                                    },
                                },
                                HorizontalOptions = LayoutOptions.Center,
                                FontFamily = Constants.FontFamily,
                            });
                        }

                        errorStack.Children.Add(new Label()
                        {
                            Text = "Your bid was NOT accepted because bids must be on increment (for this particular auction).\n" +
                                "Place another bid that is on a bidding increment.",
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontFamily = Constants.FontFamily,
                        });
                    }
                    else
                    {
                        // deserialize failed, use a generic placeholder error message instead
                        errorStack.Children.Add(new Label()
                        {
                            Text = "Failed to place bid.",
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontSize = 18,
                            Margin = new Thickness(0, 0, 0, 30),
                            FontFamily = Constants.FontFamily,
                        });
                        errorStack.Children.Add(new Label()
                        {
                            Text = AppResources.GeneralUnknownErrorMessage,
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontFamily = Constants.FontFamily,
                        });
		            }

                    break;
            }

            // Pops this page and returns to the previous page. No retry is offered from the error
            // screen.
            var goBackItemBtn = new Button()
            {
                WidthRequest = 250,
                Text = "Return to item",
                BackgroundColor = Color.FromHex(Constants.Color_Green),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 10,
                FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                FontFamily = Constants.FontFamily,
            };
            goBackItemBtn.Clicked += async (sender, e) =>
            {
                await Navigation.PopAsync();
            };
            errorStack.Children.Add(goBackItemBtn);

            // Same replacement as the form build: the form is removed so only the error screen is
            // visible.
            mainStacklayout.Children.Clear();
            mainStacklayout.Children.Add(new ScrollView()
            {
                Content = errorStack,
                Padding = new Thickness(30, 0),
            });
        }

        /// <summary>
        /// Replaces the form with a result screen. Silent bidding, outbid and under-reserve each
        /// change the heading colour and message. The screen reads itemPage as refreshed by
        /// loadItemData. When outbid is null or false the bid counts as not outbid.
        /// </summary>
        void showBidResult(MaxBidPublic maxBid, int itemID, bool? outbid = null)
        {
            // The page title mirrors the heading below, so it changes from "Confirm Bid" to the
            // result.
            Title = (outbid.HasValue && outbid.Value == true) ?
                "Bid placed, but you've been OUTBID" : "Bid placed successfully";

            var errorStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(30),
            };

            // The second span adds " BUT UNDER RESERVE" when a reserve exists and is above the
            // current bid, with no bid counting as 0. For example, a reserve of 500 and a current
            // bid of 400 add it; a current bid of 500 does not.
            errorStack.Children.Add(new Label()
            {
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span()
                        {
                            Text = (outbid.HasValue && outbid.Value == true) ?
                                "Bid placed, but you've been OUTBID" :
                                "Bid placed successfully",
                            TextColor = (outbid.HasValue && outbid.Value == true) ?
                                Color.FromHex(Constants.Color_Red) : Color.FromHex(Constants.Color_Green),
                        },
                        new Span()
                        {
                            Text = (itemPage.details.ReservePrice != null
                                && itemPage.details.ReservePrice > (itemPage.details.CurrentBidAmount ?? 0)) ?
                                " BUT UNDER RESERVE" : "",
                            TextColor = Color.FromHex(Constants.Color_Red)
                        },
                    },
                },
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 18,
                Margin = new Thickness(0, 0, 0, 30),
                FontFamily = Constants.FontFamily,
            });

            // BiddingState is stored as a string and parsed into the enum. A null or unknown name
            // makes Enum.Parse throw, which placeBid's catch reports. Silent bidding is checked
            // first, so its message replaces the outbid and reserve messages.
            if ((BiddingState.BiddingStateType)Enum.Parse(typeof(BiddingState.BiddingStateType), itemPage.details.BiddingState)
                == BiddingState.BiddingStateType.SilentBidding)
            {
                errorStack.Children.Add(new Label()
                {
                    Text = "Your Silent Bid has been placed successfully.\n" +
                        "Once the auction has concluded the highest silent bid for the item will be declared " +
                        "the winning bid (at the auctioneers discretion)",
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                    TextColor = Color.FromHex(Constants.Color_Green),
                });
            }
            else if (outbid.HasValue && outbid.Value == true)
            {
                // Reached only for non-silent bidding when the server reported outbid. The reserve
                // message is not shown in this case, although the heading can still say under
                // reserve.
                errorStack.Children.Add(new Label()
                {
                    FormattedText = new FormattedString()
                    {
                        Spans =
                        {
                            new Span()
                            {
                                Text = "Your Bid was placed successfully but another bid was higher and therefore has outbid you!\n",
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Color.FromHex(Constants.Color_Red),
                            },
                            new Span()
                            {
                                Text = "You are currently NOT the high bidder on this item.",
                                FontAttributes = FontAttributes.Italic,
                                TextColor = Color.FromHex(Constants.Color_Red),
                            },
                        },
                    },
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                });
            }
            else
            {
                // Uses the same reserve test as the heading. The under-reserve message replaces
                // the "currently winning" message.
                if (itemPage.details.ReservePrice != null &&
                    itemPage.details.ReservePrice > (itemPage.details.CurrentBidAmount ?? 0))
                {
                    errorStack.Children.Add(new Label()
                    {
                        FormattedText = new FormattedString()
                        {
                            Spans =
                            {
                                new Span()
                                {
                                    Text = "Your Bid has been placed successfully.\n",
                                    FontAttributes = FontAttributes.Bold,
                                    TextColor = Color.Black,
                                },
                                new Span()
                                {
                                    Text = "However, your bid was under the reserve. You'll need to bid higher to win.",
                                    FontAttributes = FontAttributes.Italic,
                                    TextColor = Color.FromHex(Constants.Color_Red),
                                },
                            },
                        },
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = Constants.FontFamily,
                        FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                    });
                }
                else
                {
                    // The winning amount shown is the refreshed CurrentBidAmount, or 0 when there
                    // is none.
                    errorStack.Children.Add(new Label()
                    {
                        FormattedText = new FormattedString()
                        {
                            Spans =
                            {
                                new Span()
                                {
                                    Text = "Your Maximum Absentee Bid has been placed successfully.\n",
                                    FontAttributes = FontAttributes.Bold,
                                    FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                                    TextColor = Color.FromHex(Constants.Color_Green),
                                },
                                new Span()
                                {
                                    Text = "You are currently winning the item at " +
                                        Format.Currency(itemPage.details.CurrentBidAmount ?? 0) +
                                        " " + itemPage.details.CurrencyCode + ".\n" +
                                        "Our system will bid on your behalf (as needed) up to (and including) your maximum bid amount.\n" +
                                        "You will be emailed by our system if someone out bids your Maximum Absentee Bid.",
                                    FontSize = (Device.RuntimePlatform == Device.iOS) ? 12 : 13,
                                    FontAttributes = FontAttributes.Italic,
                                    TextColor = Color.Black,
                                },
                            },
                        },
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = Constants.FontFamily,
                    });
                }
            }

            errorStack.Children.Add(new Separator(350, 10));

            errorStack.Children.Add(new Label()
            {
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span()
                        {
                            Text = "Your Username: ",
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Color.Black,
                        },
                        new Span()
                        {
                            Text = Settings.LoginUsername,
                            TextColor = Color.Black,
                        },
                    },
                },
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = Constants.FontFamily,
                FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
            });

            errorStack.Children.Add(new Label()
            {
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span()
                        {
                            Text = "Bidding On: ",
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Color.Black,
                        },
                        new Span()
                        {
                            Text = (maxBid.ChoiceItemIds != null && maxBid.ChoiceItemIds.Length > 1) ?
                                "Multiple Items (" + maxBid.ChoiceItemIds.Length.ToString() + ")" :
                                itemPage.details.Title,
                            TextColor = Color.Black,
                        },
                    },
                },
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = Constants.FontFamily,
                FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
            });

            // Shows CurrentUserMaxBid, which loadItemData refreshed, not the amount typed into the
            // entry. If the refresh failed, it is the value from the first load.
            errorStack.Children.Add(new Label()
            {
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span()
                        {
                            Text = "Your Maximum Bid: ",
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Color.Black,
                        },
                        new Span()
                        {
                            Text = Format.Currency(itemPage.details?.CurrentUserMaxBid ?? 0),
                            TextColor = Color.Black,
                        },
                    },
                },
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = Constants.FontFamily,
                FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
            });


            // The current-bid line appears only for a positive amount, so a missing or zero amount
            // hides it.
            if ((itemPage?.details?.CurrentBidAmount ?? 0) > 0)
            {
                errorStack.Children.Add(new Label()
                {
                    FormattedText = new FormattedString()
                    {
                        Spans =
                        {
                            new Span()
                            {
                                Text = "Item's Current Bid: ",
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Color.Black,
                            },
                            new Span()
                            {
                                Text = Format.Currency(itemPage.details.CurrentBidAmount ?? 0) +
                                    " " + itemPage.details.CurrencyCode,
                                TextColor = Color.Black,
                            },
                        },
                    },
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                });
            }

            // Pops back to the previous page; the result screen has no way back to the form.
            var goBackItemBtn = new Button()
            {
                Text = "Go Back",
                BackgroundColor = Color.FromHex(Constants.Color_Green),
                TextColor = Color.White,
                Margin = new Thickness(10, 0, 0, 0),
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 10,
                FontFamily = Constants.FontFamily,
            };
            goBackItemBtn.Clicked += async (sender, e) =>
            {
                await Navigation.PopAsync();
            };
            errorStack.Children.Add(goBackItemBtn);

            // Clears the form and shows only the result screen. The form returns on the next
            // OnAppearing.
            mainStacklayout.Children.Clear();
            mainStacklayout.Children.Add(new ScrollView()
            {
                Content = errorStack,
                Padding = new Thickness(30, 0),
            });
        }

        /// <summary>
        /// Reloads data and rebuilds the form each time the page appears, including after returning
        /// from sign-in or approval. Any result or error screen is therefore replaced by a fresh
        /// form.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // After a failed load Content is errorView. It is swapped back first so that a later
            // successful build is visible.
            if (Content == errorView)
                reset();

            // Because this override is async void, the caller does not wait for the load to
            // finish.
            await initialize();
        }

        /// <summary>
        /// Only forwards to the base class. Fields, controls and handlers stay in place for the
        /// next appearance.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Points Content back at the shared container that every screen builder fills. Without
        /// this, a rebuild after a failed load would fill a layout that is not on screen.
        /// </summary>
        void reset()
        {
            Content = mainStacklayout;
        }
    }
}
