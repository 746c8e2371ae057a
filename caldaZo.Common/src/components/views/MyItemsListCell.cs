/*
 * Builds the view for one row in a flow list of the user's auction items, rebuilding the whole
 * view tree each time the cell's binding context changes. The constructor subscribes
 * OnBindingContextChanged and stores the navigation that every page-pushing handler shares. That
 * handler creates labels, images and a bid button, binds most of them to properties of the bound
 * ItemListerPublic, and wires taps that step through item images, toggle notification
 * subscriptions and bookmarks through the API, or open the item page via TappedCommand.
 * getStatusLabelText turns the item's filter mode and bid amounts into the status line. An
 * exception while building is sent to analytics, and Content keeps whatever it held before.
 */
using System;
using System.Collections.Generic;
using DLToolkit.Forms.Controls;
using FFImageLoading.Forms;
using caldaZo.Common.components.customrenderers;
using caldaZo.Common.components.elements;
using caldaZo.Common.components.interfaces;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.library.utility;
using caldaZo.Common.pages;
using caldaZo.Common.resources;
using Xamarin.Forms;

namespace caldaZo.Common.components.views
{
    /// <summary>
    /// A FlowViewCell whose content is built entirely in code. It needs an INavigation so its taps
    /// can push pages.
    /// </summary>
    public class MyItemsListCell : FlowViewCell
    {
        /// <summary>
        /// Set once in the constructor and used by Place Bid, both sign-in redirects and
        /// TappedCommand.
        /// </summary>
        INavigation navigation;

        /// <summary>
        /// Runs on every BindingContextChanged and builds a fresh view tree each time, so handlers
        /// from an earlier item stay with the discarded controls. If the new context is null or not
        /// an ItemListerPublic, the first member access on item throws. The catch below reports
        /// that, and no new Content is set.
        /// </summary>
        void OnBindingContextChanged(object sender, EventArgs e)
        {
            try {
                // The outer column stacks the lot number, title, status, the image-and-buttons
                // row, an optional countdown and a closing separator.
                var layout = new StackLayout {
                    WidthRequest = 300,
                    HorizontalOptions = LayoutOptions.Center
                };

                // The platform checks make fonts one point smaller on iOS. The same pattern
                // repeats for the other text below.
                var lblIDCell = new Label {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = Constants.FontFamily
                };

                var lblTitleCell = new Label {
                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = Constants.FontFamily
                };

                // This FFImageLoading view caches for 60 minutes and retries a failed load 3
                // times, 500 ms apart.
                var itemImg = new CachedImage {
                    WidthRequest = 140,
                    HeightRequest = 140,
                    CacheDuration = TimeSpan.FromMinutes(60),
                    RetryCount = 3,
                    RetryDelay = 500,
                    Aspect = Aspect.AspectFit
                };

                var notifyImage = new Image {
                    WidthRequest = 30,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.Center
                };

                var bookmarkImg = new Image {
                    WidthRequest = 30,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.Center
                };

                var lblCurrentBid = new Label {
                    FontSize = Device.RuntimePlatform == "iOS" ? 12 : 13,
                    FontFamily = Constants.FontFamily,
                    HorizontalTextAlignment = TextAlignment.End
                };

                var lblItemStatus = new Label {
                    FontSize = Device.RuntimePlatform == "iOS" ? 12 : 13,
                    FontFamily = Constants.FontFamily,
                    HorizontalTextAlignment = TextAlignment.Start
                };

                var btnPlaceBid = new Button {
                    FontSize = 13,
                    BackgroundColor = Color.FromHex(Constants.Color_Green),
                    CornerRadius = 10,
                    TextColor = Color.White,
                    WidthRequest = 95,
                    HorizontalOptions = LayoutOptions.End,
                    FontFamily = Constants.FontFamily,
                    Text = "Place Bid"
                };

                // The countdown span is always created and bound, but it reaches the screen only
                // when the timed-item conditions further down hold.
                Span spanEndingIn = new Span {
                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                    TextColor = Color.Black
                };
                // Bindings name properties by string and resolve against the cell's
                // BindingContext, so renaming a property on the item model is not caught at
                // compile time.
                spanEndingIn.SetBinding(Span.TextProperty, "TimedItemMillisecondsRemainingFormatted");

                bookmarkImg.SetBinding(Image.SourceProperty, "BookmarkUrl");
                notifyImage.SetBinding(Image.SourceProperty, "SubscribeUrl");
                lblTitleCell.SetBinding(Label.TextProperty, "Title");
                lblIDCell.SetBinding(Label.TextProperty, "LotNumber");
                lblCurrentBid.SetBinding(Label.TextProperty, "CurrentBidAmountLabel");
                // The current-bid label and the status label share one colour binding, so both
                // always show the same status colour.
                lblCurrentBid.SetBinding(Label.TextColorProperty, "GetStatusLabelTextColor");
                lblItemStatus.SetBinding(Label.TextColorProperty, "GetStatusLabelTextColor");
                itemImg.SetBinding(CachedImage.SourceProperty, "ImageUrl");

                // The cell subscribes to its own event in the constructor, so sender is this cell.
                MyItemsListCell cell = (MyItemsListCell) sender;
                // The as-cast gives null for any other context type. The next line then throws
                // into the outer catch.
                var item = cell.BindingContext as ItemListerPublic;
                
                // The status text is computed once here rather than bound. Later changes to
                // FilterMode or the amounts show only after the context changes again.
                lblItemStatus.Text = getStatusLabelText(item.FilterMode, item.CurrentBidAmount, item.UsersMaxBidAmount);

                // The handler captures this item. It builds a max-bid request holding only this
                // item's ID within its group and opens the bid page.
                btnPlaceBid.Clicked += async (s, ev) => {
                    try {
                        MaxBidPublic maxBidObj = new MaxBidPublic {
                            ItemGroupId = item.ItemGroupID,
                            ChoiceItemIds = new int[] { item.ItemID }
                        };

                        await navigation.PushAsync(new PlaceMaxBidPage(maxBidObj, item.ItemID));
                    } catch (Exception ex) {
                        // Navigation failures are reported to analytics and the tap does nothing
                        // visible.
                        App.GoogleAnalytics.SendException(ex);
                    }
                };

                // This is a 1-based index of the shown image, shared by both arrow closures and
                // reset to 1 on each rebuild.
                int currentImage = 1;

                var leftArrow = new Image {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    Source = "arrow_left_grey.png",
                    WidthRequest = 15
                };

                // The left arrow starts grey because the index starts at the first image. The
                // right arrow is black only when there is a second image to step to.
                var rightArrow = new Image {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    Source = item.ImageCount > 1 ? "arrow_right_black.png" : "arrow_right_grey.png",
                    WidthRequest = 15
                };

                leftArrow.GestureRecognizers.Add(new TapGestureRecognizer {
                    Command = new Command(() => {
                        // This guard keeps the index at 1 or above. A tap on the left arrow at the
                        // first image does nothing.
                        if (currentImage > 1) {
                            currentImage--;
                            // The image URL is built by filling the endpoint template: auction ID,
                            // item ID, image number, an empty size and the media base. It then
                            // appends "?v=" plus DateUpdated's ticks in hex, so an updated item
                            // yields a different URL and cache entry. For example, stepping from 2
                            // puts "1" in {{imageNum}}.
                            itemImg.Source = Endpoints.Url_ItemImage.Replace("{{auctionID}}", item.AuctionID.ToString()).Replace("{{itemID}}", item.ItemID.ToString()).Replace("{{imageNum}}", currentImage.ToString()).Replace("{{imageSize}}", "").Replace("{{UrlMedia}}", library.logic.Settings.UrlMedia) + "?v=" + item.DateUpdated.Ticks.ToString("X");

                            // A grey arrow marks that no further step is possible in that
                            // direction. For example, with ImageCount 3, stepping left from 3 to 2
                            // leaves both arrows black.
                            if (currentImage == 1) {
                                leftArrow.Source = "arrow_left_grey.png";
                            } else {
                                leftArrow.Source = "arrow_left_black.png";
                            }

                            // Stepping left can land on the last image only when ImageCount is 1
                            // or less. Otherwise the right arrow turns black.
                            if (currentImage == item.ImageCount) {
                                rightArrow.Source = "arrow_right_grey.png";
                            } else {
                                rightArrow.Source = "arrow_right_black.png";
                            }
                        }
                    })
                });

                rightArrow.GestureRecognizers.Add(new TapGestureRecognizer {
                    Command = new Command(() => {
                        // This guard caps the index at ImageCount. With 0 or 1 images every right
                        // tap does nothing.
                        if (currentImage < item.ImageCount) {
                            currentImage++;
                            itemImg.Source = Endpoints.Url_ItemImage.Replace("{{auctionID}}", item.AuctionID.ToString()).Replace("{{itemID}}", item.ItemID.ToString()).Replace("{{imageNum}}", currentImage.ToString()).Replace("{{imageSize}}", "").Replace("{{UrlMedia}}", library.logic.Settings.UrlMedia) + "?v=" + item.DateUpdated.Ticks.ToString("X");

                            // For example, with ImageCount 3, stepping from 2 to 3 greys the right
                            // arrow.
                            if (currentImage == item.ImageCount) {
                                rightArrow.Source = "arrow_right_grey.png";
                            } else {
                                rightArrow.Source = "arrow_right_black.png";
                            }

                            // After any right step the index is at least 2, so a left step is
                            // always possible.
                            leftArrow.Source = "arrow_left_black.png";
                        }
                    })
                });

                layout.Children.Add(lblIDCell);
                layout.Children.Add(lblTitleCell);
                layout.Children.Add(lblItemStatus);

                // This horizontal row holds the left arrow, the framed image, the right arrow and
                // the column with the button and icons.
                var imageAndButtons = new StackLayout {                    
                    Orientation = StackOrientation.Horizontal,
                    WidthRequest = 300,
                    HorizontalOptions = LayoutOptions.Center
                };

                imageAndButtons.Children.Add(leftArrow);
                // The light-grey background with 1-unit padding draws a thin frame around the
                // image.
                imageAndButtons.Children.Add(new StackLayout {
                    Children = { itemImg },
                    BackgroundColor = Color.LightGray,
                    Padding = 1,
                    HeightRequest = 140,
                    VerticalOptions = LayoutOptions.Center
                });
                imageAndButtons.Children.Add(rightArrow);

                // This column holds the bid label or Place Bid button, a separator, and the
                // notification and bookmark icons.
                StackLayout stkIconsAndButton = new StackLayout {
                    WidthRequest = 110,
                    HeightRequest = 150,
                    VerticalOptions = LayoutOptions.End
                };

                //Needed for layout purposes 
                stkIconsAndButton.Children.Add(new Label { Text = " ", HorizontalTextAlignment = TextAlignment.End });

                // Finished items (WON or LOST) show the bid amount label instead of the button.
                // Every other mode offers Place Bid.
                if (item.FilterMode == MyItemsPage.RegistrantFilterMode.WON || item.FilterMode == MyItemsPage.RegistrantFilterMode.LOST) {
                    stkIconsAndButton.Children.Add(lblCurrentBid);
                } else {
                    stkIconsAndButton.Children.Add(btnPlaceBid);
                }
                
                stkIconsAndButton.Children.Add(new Separator(110, 5));

                // The notification and bookmark icons each sit in a 30×30 light-grey frame. The
                // notification frame has 15 units of horizontal margin.
                stkIconsAndButton.Children.Add(new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        new StackLayout {
                            Children = { notifyImage },
                            BackgroundColor = Color.LightGray,
                            Padding = 1,
                            Margin = new Thickness(15, 0),
                            WidthRequest = 30,
                            HeightRequest = 30,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center
                        },
                        new StackLayout {
                            Children = { bookmarkImg },
                            BackgroundColor = Color.LightGray,
                            Padding = 1,
                            Margin = new Thickness(0, 0, 0, 0),
                            WidthRequest = 30,
                            HeightRequest = 30,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center
                        }
                    }
                });

                // The icon-and-button column is added last, so it sits to the right of the right
                // arrow.
                imageAndButtons.Children.Add(stkIconsAndButton);

                layout.Children.Add(imageAndButtons);

                // The countdown shows only for items with time remaining whose session is neither
                // live nor concluded. The item must also have no winning bid amount.
                if (item.TimedItemMillisecondsRemaining > 0 && !item.SessionIsLive && !item.SessionIsConcluded) {
                    if (!item.WinningBidAmount.HasValue) {
                        layout.Children.Add(new Label {
                            FormattedText = new FormattedString {
                                Spans = {
                                    new Span {
                                        Text = "Bidding Ends In: ",
                                        TextColor = Color.Black
                                    },
                                    spanEndingIn
                                }
                            },
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            Margin = new Thickness(0, 0, 0, 0),
                            FontSize = Device.RuntimePlatform == "iOS" ? 12 : 13
                        });
                    }
                }

                layout.Children.Add(new Separator(275, 10));

                // The effect is resolved by its registered name "caldaZo.TappedEffect", and
                // TappedEffect.SetCommand gives it the command to run on tap.
                notifyImage.Effects.Add(Effect.Resolve("caldaZo.TappedEffect"));
                // The user must be logged in; otherwise the sign-in page opens. A positive
                // ItemNotificationSubscribed means subscribed, so the tap sends DELETE. Otherwise
                // it sends PUT to the same item URL. Only a success status updates the icon, the
                // local flag, a toast and an analytics event. Any other status shows a generic
                // error alert.
                TappedEffect.SetCommand(notifyImage, new Command(async () => {
                    if (await library.logic.Settings.IsLoggedIn()) {
                        if (item.ItemNotificationSubscribed > 0) {
                            // The URL is the common API base plus the subscription template with
                            // {{itemID}} replaced.
                            if ((await library.logic.Api.SendRequestAsync(System.Net.Http.HttpMethod.Delete, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Subscriptions_AddDeleteItemNotification.Replace("{{itemID}}", (item.ItemID).ToString()))).IsSuccessStatusCode) {
                                notifyImage.Source = "ic_speaker_phone.png";
                                // The local flag is updated so the next tap takes the opposite
                                // branch without reloading the item. Subscribed is stored as the
                                // item's own ID and unsubscribed as 0.
                                item.ItemNotificationSubscribed = 0;

                                DependencyService.Get<IMessage>().ShortAlert("Unsubscribed from Item Notification");
                                App.GoogleAnalytics.SendEvent("Unsubscribed from Item Notification", new Dictionary<string, string> { { "Username", library.logic.Settings.LoginUsername }, { "ItemID", item.ItemID.ToString() }});
                            } else {
                                await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                            }
                        } else {
                            if ((await library.logic.Api.SendRequestAsync(System.Net.Http.HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Subscriptions_AddDeleteItemNotification.Replace("{{itemID}}", (item.ItemID).ToString()))).IsSuccessStatusCode) {
                                notifyImage.Source = "ic_speaker_phone_subbed.png";
                                item.ItemNotificationSubscribed = item.ItemID;

                                DependencyService.Get<IMessage>().ShortAlert("Subscribed to Item Notification");
                                App.GoogleAnalytics.SendEvent("Subscribed to Item Notification", new Dictionary<string, string> { { "Username", library.logic.Settings.LoginUsername }, { "ItemID", item.ItemID.ToString() }});
                            } else {
                                await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                            }
                        }
                    } else {
                        await navigation.PushAsync(new SignInPage());
                    }
                }));

                // Tapping the image runs TappedCommand, which opens this item's detail page.
                itemImg.Effects.Add(Effect.Resolve("caldaZo.TappedEffect"));
                TappedEffect.SetCommand(itemImg, TappedCommand);

                bookmarkImg.Effects.Add(Effect.Resolve("caldaZo.TappedEffect"));
                // This follows the same toggle pattern as notifications. ItemBookmarked above 0
                // means bookmarked, so the tap sends DELETE; otherwise it sends POST to add.
                // Success flips the icon, the local flag, a toast and an analytics event. Failure
                // shows the generic alert, and a logged-out user is sent to sign in.
                TappedEffect.SetCommand(bookmarkImg, new Command(async () => {
                    if (await library.logic.Settings.IsLoggedIn()) {
                        if (item.ItemBookmarked > 0) {
                            if ((await library.logic.Api.SendRequestAsync(System.Net.Http.HttpMethod.Delete, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Bookmarks_AddDelete.Replace("{{itemID}}", item.ItemID.ToString()))).IsSuccessStatusCode) {
                                bookmarkImg.Source = "bookmark.png";
                                item.ItemBookmarked = 0;

                                DependencyService.Get<IMessage>().ShortAlert("Removed Item Bookmark");
                                App.GoogleAnalytics.SendEvent("Removed Item Bookmark", new Dictionary<string, string> { { "Username", library.logic.Settings.LoginUsername }, { "ItemID", item.ItemID.ToString() } });
                            } else {
                                await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                            }
                        } else {
                            if ((await library.logic.Api.SendRequestAsync(System.Net.Http.HttpMethod.Post, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Bookmarks_AddDelete.Replace("{{itemID}}", item.ItemID.ToString()))).IsSuccessStatusCode) {
                                bookmarkImg.Source = "bookmarked.png";
                                // Bookmarked is stored as the item ID, matching the subscription
                                // flag, so the > 0 check above works for both states.
                                item.ItemBookmarked = item.ItemID;

                                DependencyService.Get<IMessage>().ShortAlert("Item Bookmarked");
                                App.GoogleAnalytics.SendEvent("Item Bookmarked", new Dictionary<string, string> { { "Username", library.logic.Settings.LoginUsername }, { "ItemID", item.ItemID.ToString() } });
                            } else {
                                await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                            }
                        }
                    } else {
                        await navigation.PushAsync(new SignInPage());
                    }
                }));

                // Content is assigned only after the whole tree is built, so a failure anywhere
                // above leaves the cell's previous content in place.
                Content = layout;
            } catch (Exception ex) {
                App.GoogleAnalytics.SendException(ex);
            }
        }

        /// <summary>
        /// The handler is subscribed here, so every later binding context change rebuilds the view.
        /// The navigation stored next is used only when a tap runs, after construction.
        /// </summary>
        public MyItemsListCell (INavigation navigation, MyItemsPage myItemsParentPage)
        {
            BindingContextChanged += OnBindingContextChanged;

            this.navigation = navigation;
        }

        /// <summary>
        /// Each get returns a new Command that reads BindingContext when tapped rather than when
        /// created, so it opens whichever item the cell shows at that moment.
        /// </summary>
        public Command TappedCommand {
            get {
                return new Command(async () => {
                    var item = (ItemListerPublic)BindingContext;
                    await navigation.PushAsync(new ItemPage(item.ItemID, item.Title));
                });
            }
        }

        /// <summary>
        /// A bid amount is shown only when it is non-null and greater than zero, so null and 0 both
        /// give the shorter wording.
        /// </summary>
        private string getStatusLabelText (MyItemsPage.RegistrantFilterMode filterMode, decimal? currentBidAmount, decimal? usersMaxBidAmount)
        {
            switch (filterMode) {
                case MyItemsPage.RegistrantFilterMode.WON:
                    if (currentBidAmount != null && currentBidAmount > 0) {
                        // For example, a current bid of 120 gives "You WON this item for " plus
                        // 120 formatted by Format.Currency.
                        return "You WON this item for " + Format.Currency((decimal)currentBidAmount);
                    } else {
                        return "You WON this item";
                    }
                case MyItemsPage.RegistrantFilterMode.LOST:
                    return "You have lost this item to another bidder";
                case MyItemsPage.RegistrantFilterMode.WINNING:
                    if (currentBidAmount != null && currentBidAmount > 0) {
                        return "You currently have the high bid at " + Format.Currency((decimal)currentBidAmount);
                    } else {
                        return "You currently have the high bid";
                    }
                // For example, a max bid of 50 and a current bid of 60 give "Your bid of " plus
                // the formatted 50, then " has been outbid. Current Bid: " plus the formatted 60.
                // The current-bid suffix is dropped when that amount is null or 0.
                case MyItemsPage.RegistrantFilterMode.LOSING:
                    if (usersMaxBidAmount != null && usersMaxBidAmount > 0) {
                        return "Your bid of " + Format.Currency((decimal)usersMaxBidAmount) + " has been outbid." + (currentBidAmount != null && currentBidAmount > 0 ? " Current Bid: " + library.utility.Format.Currency((decimal)currentBidAmount) : "");
                    } else {
                        return "You have been outbid." + (currentBidAmount != null && currentBidAmount > 0 ? " Current Bid: " + library.utility.Format.Currency((decimal)currentBidAmount) : "");
                    }
                // Any other filter mode gives an empty status line.
                default:
                    return "";
            }
        }
    }
}
