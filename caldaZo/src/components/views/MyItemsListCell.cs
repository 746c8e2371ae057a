/*
 * Builds one cell of a flow list for an item the user has bid on, and rebuilds its whole view tree
 * each time the binding context changes. The constructor stores the navigation used to push pages
 * and hooks OnBindingContextChanged. That handler casts the context to ItemListerPublic and
 * captures it, with a local image counter, in tap closures. It lays out lot and title labels, a
 * status line, and an image row with arrows and a thumbnail. Beside the image sits an action
 * column with a bid control and notification and bookmark toggles, and a countdown appears under
 * some conditions. The notification and bookmark toggles call the API, then update the item and
 * their icons.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DLToolkit.Forms.Controls;
using caldaZo.components.customrenderers;
using caldaZo.components.elements;
using caldaZo.library.logic;
using caldaZo.extensions;
using caldaZo.library.models.events;
using caldaZo.components.interfaces;
using Newtonsoft.Json.Linq;
using caldaZo.library.utility;
using Xamarin.Forms.Internals;
using FFImageLoading.Forms;
using System.Collections.Generic;
using caldaZo.library.models.pub;
using caldaZo.pages;
using caldaZo.resources;

namespace caldaZo.components.views
{
    //------------------------------------------------------------------------------
    public class MyItemsListCell : FlowViewCell
    {
        /// <summary>
        /// Set once in the constructor; the place-bid button, both sign-in redirects and
        /// TappedCommand push pages onto it.
        /// </summary>
        INavigation navigation;

        //--------------------------------------------------------------------------
        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            // Any exception while building is sent to analytics and Content is not replaced. A
            // context that is not ItemListerPublic makes item null, so the first member access
            // throws into this catch.
            try
            {
                // Outer vertical stack. Lot number and title come first; the status label, image
                // row, optional countdown and separator are appended below in that order further
                // down.
                var content = new StackLayout()
                {
                    WidthRequest = 300,
                    HorizontalOptions = LayoutOptions.Center,

                    Children = {
                        new Label()
                        {
                            // Font size is 13 on iOS and 14 elsewhere; Enum.Parse of "Start"
                            // yields TextAlignment.Start.
                            FontAttributes = FontAttributes.Bold,
                            FontSize = (Device.RuntimePlatform == Device.iOS)? 13:14,
                            HorizontalTextAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), "Start"),
                            FontFamily = Constants.FontFamily
                        }.Bind(Label.TextProperty, "LotNumber"),
                        new Label()
                        {
                            FontSize = (Device.RuntimePlatform == Device.iOS)? 13:14,
                            HorizontalTextAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), "Start"),
                            FontFamily = Constants.FontFamily
                        }.Bind(Label.TextProperty, "Title"),
                    }
                };





                //--THUMBNAIL--

                var cachedImage = new CachedImage()
                {
                    WidthRequest = 140,
                    HeightRequest = 140,
                    CacheDuration = TimeSpan.FromMinutes(60),
                    RetryCount = 3,
                    RetryDelay = 500,
                    Aspect = Aspect.AspectFit,
                }.Bind(CachedImage.SourceProperty, "ImageUrl");




                // Source starts from the bound SubscribeUrl; the tap command below sets Source
                // directly after a successful subscribe or unsubscribe.
                var notifyImage = new Image
                {
                    WidthRequest = 30,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.Center,

                }.Bind(Image.SourceProperty, "SubscribeUrl");



                // Same pattern as the notification icon, bound to BookmarkUrl and set directly by
                // the bookmark tap command.
                var bookmarkImg = new Image
                {
                    WidthRequest = 30,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.Center,

                }.Bind(Image.SourceProperty, "BookmarkUrl");


                // Added to the action column only for WON and LOST items, in place of the bid
                // button.
                var availableBidLabel = new Label
                {
                    FontSize = (Device.RuntimePlatform == Device.iOS) ? 12 : 13,
                    FontFamily = Constants.FontFamily,
                    HorizontalTextAlignment = TextAlignment.End,

                }.Bind(Label.TextProperty, "CurrentBidAmountLabel")
                 .Bind(Label.TextColorProperty, "GetStatusLabelTextColor");

                // Only the text colour is bound; the text is computed once from the item's filter
                // mode and amounts.
                var statusLabel = new Label
                {
                    FontSize = (Device.RuntimePlatform == Device.iOS) ? 12 : 13,
                    FontFamily = Constants.FontFamily,
                    HorizontalTextAlignment = TextAlignment.Start,

                }.Bind(Label.TextColorProperty, "GetStatusLabelTextColor");



                // Shown for every filter mode other than WON and LOST.
                var placeBidButton = new Button
                {
                    Text = "Place Bid",
                    FontSize = 13,
                    CornerRadius = 10,

                    BackgroundColor = Color.FromHex(Constants.Color_Green),
                    TextColor = Color.White,
                    WidthRequest = 95,
                    HorizontalOptions = LayoutOptions.End,
                    FontFamily = Constants.FontFamily
                };

                // Bound countdown text, placed in a label only when the countdown condition
                // further down holds.
                var TimerText = new Span()
                {

                    FontSize = (Device.RuntimePlatform == Device.iOS) ? 13 : 14,
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                    TextColor = Color.Black,
                }.Bind(Span.TextProperty, "TimedItemMillisecondsRemainingFormatted");

                // Captured by every closure below, so the taps act on the item bound at build
                // time.
                var item = (sender as MyItemsListCell).BindingContext as ItemListerPublic;

                // Not a binding: later changes to the amounts show only when a new binding context
                // rebuilds the cell.
                statusLabel.Text = getStatusLabelText(item.FilterMode, item.CurrentBidAmount, item.UsersMaxBidAmount);

                // Exceptions from building the request or pushing the page are sent to analytics
                // instead of escaping the async handler.
                placeBidButton.Clicked += async (s, ev) =>
                {
                    try
                    {

                        // The bid targets this single item, so the choice list holds just its
                        // ItemID.
                        var maxBidPublicInfo = new MaxBidPublic
                        {
                            ItemGroupId = item.ItemGroupID,
                            ChoiceItemIds = new int[1] { item.ItemID }
                        };

                        await navigation.PushAsync(new PlaceMaxBidPage(maxBidPublicInfo, item.ItemID));

                    }
                    catch (Exception E)
                    {
                        App.GoogleAnalytics.SendException(E);
                    }

                };




                // One-based index of the shown image, shared by both arrow commands; each rebuild
                // starts again at 1.
                int currentImage = 1;

                // Starts grey because image 1 is the first and cannot step back.
                var leftArrow = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    Source = "arrow_left_grey.png",
                    WidthRequest = 15,
                };
                // Black only when there is a next image to move to, for example ImageCount 3; grey
                // for 0 or 1.
                var rightArrow = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    Source = ((item.ImageCount > 1) ? "arrow_right_black.png" : "arrow_right_grey.png"),
                    WidthRequest = 15,
                };

                // Tapping at image 1 does nothing.
                leftArrow.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {

                        if (currentImage > 1)
                        {
                            currentImage--;
                            // Builds the URL by filling the auction, item and image-number
                            // placeholders, with an empty image size. The hex ticks of DateUpdated
                            // in "?v=" make the URL change whenever the item is updated. For
                            // example, stepping from 3 to 2 puts "2" in the image-number slot.
                            cachedImage.Source = (Endpoints.Url_ItemImage.Replace("{{auctionID}}", item.AuctionID.ToString()).Replace("{{itemID}}", item.ItemID.ToString()).Replace("{{imageNum}}", currentImage.ToString()).Replace("{{imageSize}}", "").Replace("{{UrlMedia}}", Settings.UrlMedia) + "?v=" + item.DateUpdated.Ticks.ToString("X"));
                            // The left arrow greys only once image 1 is reached again.
                            if (currentImage == 1)
                            {
                                leftArrow.Source = "arrow_left_grey.png";
                            }
                            else
                            {
                                leftArrow.Source = "arrow_left_black.png";
                            }

                            // For example, with ImageCount 2, stepping 2 to 1 makes the left arrow
                            // grey and the right arrow black.
                            if (currentImage == item.ImageCount)
                            {
                                rightArrow.Source = "arrow_right_grey.png";
                            }
                            else
                            {
                                rightArrow.Source = "arrow_right_black.png";
                            }
                        }
                    })
                });
                rightArrow.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {

                        // Tapping at the last image does nothing, and with ImageCount 0 or 1
                        // tapping never moves.
                        if (currentImage < item.ImageCount)
                        {
                            currentImage++;
                            cachedImage.Source = (Endpoints.Url_ItemImage.Replace("{{auctionID}}", item.AuctionID.ToString()).Replace("{{itemID}}", item.ItemID.ToString()).Replace("{{imageNum}}", currentImage.ToString()).Replace("{{imageSize}}", "").Replace("{{UrlMedia}}", Settings.UrlMedia) + "?v=" + item.DateUpdated.Ticks.ToString("X"));
                            // For example, with ImageCount 3, stepping 2 to 3 makes the right
                            // arrow grey.
                            if (currentImage == item.ImageCount)
                            {
                                rightArrow.Source = "arrow_right_grey.png";
                            }
                            else
                            {
                                rightArrow.Source = "arrow_right_black.png";
                            }

                            // After a forward step the index is at least 2, so stepping back is
                            // possible.
                            leftArrow.Source = "arrow_left_black.png";
                        }
                    })
                });


                // The status line goes directly under the title.
                content.Children.Add(statusLabel);

                // Horizontal row holding the left arrow, the framed thumbnail, the right arrow and
                // the action column, added in that order.
                var imageStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    WidthRequest = 300,
                    HorizontalOptions = LayoutOptions.Center,

                };

                imageStack.Children.Add(leftArrow);

                // The light grey background with padding 1 shows as a thin frame around the
                // thumbnail.
                imageStack.Children.Add(new StackLayout
                {
                    Children =
                    {
                        cachedImage
                    },
                    BackgroundColor = Color.LightGray,
                    Padding = 1,
                    HeightRequest = 140,
                    VerticalOptions = LayoutOptions.Center
                });

                imageStack.Children.Add(rightArrow);
                // Action column; the blank label at the top acts as a spacer above the bid
                // control.
                var actionsStack = new StackLayout
                {
                    WidthRequest = 110,
                    HeightRequest = 150,
                    VerticalOptions = LayoutOptions.End,
                    Children =
                    {
                        new Label(){Text = " ",HorizontalTextAlignment = TextAlignment.End}
                    }
                };

                // Finished items show the amount label; open ones get the bid button.
                if (item.FilterMode == MyItemsPage.RegistrantFilterMode.WON || item.FilterMode == MyItemsPage.RegistrantFilterMode.LOST)
                {
                    actionsStack.Children.Add(availableBidLabel);
                }
                else
                {
                    actionsStack.Children.Add(placeBidButton);
                }


                actionsStack.Children.Add(new Separator(110, 5));




                // Row of the notification and bookmark icons, each inside a 30x30 grey frame; the
                // notification frame has a horizontal margin of 15.
                actionsStack.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = {

                        new StackLayout
                        {
                            Children={ notifyImage },
                            BackgroundColor = Color.LightGray,
                            Padding = 1,
                            Margin = new Thickness(15, 0),
                            WidthRequest = 30,
                            HeightRequest = 30,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center


                        },

                        new StackLayout
                        {
                            Children={ bookmarkImg },
                            BackgroundColor = Color.LightGray,
                            Padding = 1,
                            Margin = new Thickness(0, 0, 0, 0),
                            WidthRequest = 30,
                            HeightRequest = 30,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center

                        },


                    }

                });

                // The action column has to join the image row before the row is added to content.
                imageStack.Children.Add(actionsStack);
                content.Children.Add(imageStack);

                // The countdown appears only when time remains, the session is neither live nor
                // concluded, and no winning bid is set.
                if (item.TimedItemMillisecondsRemaining > 0 && !item.SessionIsLive && !item.SessionIsConcluded && !item.WinningBidAmount.HasValue)
                {
                    content.Children.Add(new Label()
                    {
                        FormattedText = new FormattedString
                            {
                                Spans =
                                {
                                    new Span (){Text = "Bidding Ends In: ", TextColor = Color.Black },
                                    TimerText
                                }
                            },
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Margin = new Thickness(0, 0, 0, 0),
                        FontSize = (Device.RuntimePlatform == Device.iOS) ? 12 : 13,

                    });
                }

                // Closing separator that divides this cell from the next.
                content.Children.Add(new Separator(275, 10));

                //--NOTIFICATION ICON BUTTON--


                notifyImage.Effects.Add(Effect.Resolve("caldaZo.TappedEffect"));
                // Toggles the item notification. Signed-in users get a DELETE when already
                // subscribed and a PUT otherwise, while other users are sent to SignInPage.
                TappedEffect.SetCommand(notifyImage, new Command(async () =>
                {


                    var isLoggedIn = await Settings.IsLoggedIn();

                    if (isLoggedIn)
                    {
                        //--If the Item is currently subscribed, unsubscribe--

                        if (item.ItemNotificationSubscribed > 0)
                        {

                            // The URL is the CommonAPI base plus the notification endpoint with
                            // the item ID filled in.
                            var notifyResult = await Api.SendRequestAsync(System.Net.Http.HttpMethod.Delete, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Subscriptions_AddDeleteItemNotification.Replace("{{itemID}}", item.ItemID.ToString()), null);

                            if (notifyResult.IsSuccessStatusCode)
                            {

                                notifyImage.Source = "ic_speaker_phone.png";
                                // Zero sends the next tap down the subscribe branch.
                                item.ItemNotificationSubscribed = 0;
                                DependencyService.Get<IMessage>().ShortAlert("Unsubscribed from Item Notification");
                                App.GoogleAnalytics.SendEvent("Unsubscribed from Item Notification", new Dictionary<string, string> { { "Username", Settings.LoginUsername }, { "ItemID", item.ItemID.ToString() } });



                            }
                            else
                            {
                                // On a failed status the icon and the item field stay as they
                                // were, so the next tap retries the same request.
                                await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);

                            }
                        }
                        else
                        {
                            var notifyResult = await Api.SendRequestAsync(System.Net.Http.HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Subscriptions_AddDeleteItemNotification.Replace("{{itemID}}", item.ItemID.ToString()), null);

                            if (notifyResult.IsSuccessStatusCode)
                            {

                                notifyImage.Source = "ic_speaker_phone_subbed.png";
                                // Storing the ItemID sends the next tap down the unsubscribe
                                // branch when the ID is positive.
                                item.ItemNotificationSubscribed = item.ItemID;
                                DependencyService.Get<IMessage>().ShortAlert("Subscribed to Item Notification");
                                App.GoogleAnalytics.SendEvent("Subscribed to Item Notification", new Dictionary<string, string> { { "Username", Settings.LoginUsername }, { "ItemID", item.ItemID.ToString() } });

                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);

                            }

                        }
                    }
                    else
                    {
                        await navigation.PushAsync(new SignInPage());

                    }


                }));

                // Tapping the thumbnail opens the item page through TappedCommand.
                cachedImage.Effects.Add(Effect.Resolve("caldaZo.TappedEffect"));
                TappedEffect.SetCommand(cachedImage, TappedCommand);

                //--BOOKMARK IMAGE BUTTON--

                bookmarkImg.Effects.Add(Effect.Resolve("caldaZo.TappedEffect"));
                // Toggles the bookmark. It sends DELETE when bookmarked and POST otherwise, then
                // updates the icon, the item field, a short alert and analytics on success.
                TappedEffect.SetCommand(bookmarkImg, new Command(async () =>
                {

                    var isLoggedIn = await Settings.IsLoggedIn();


                    if (isLoggedIn)
                    {

                        if (item.ItemBookmarked > 0)
                        {
                            //DELETE BOOKMARK
                            var bookmarkResult = await Api.SendRequestAsync(System.Net.Http.HttpMethod.Delete, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Bookmarks_AddDelete.Replace("{{itemID}}", item.ItemID.ToString()), null);

                            if (bookmarkResult.IsSuccessStatusCode)
                            {
                                bookmarkImg.Source = "bookmark.png";
                                // Zero makes the next tap add the bookmark again.
                                item.ItemBookmarked = 0;
                                DependencyService.Get<IMessage>().ShortAlert("Removed Item Bookmark");
                                App.GoogleAnalytics.SendEvent("Removed Item Bookmark", new Dictionary<string, string> { { "Username", Settings.LoginUsername }, { "ItemID", item.ItemID.ToString() } });

                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                            }
                        }
                        else
                        {
                            //ADD BOOKMARK
                            var bookmarkResult = await Api.SendRequestAsync(System.Net.Http.HttpMethod.Post, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Bookmarks_AddDelete.Replace("{{itemID}}", item.ItemID.ToString()), null);

                            if (bookmarkResult.IsSuccessStatusCode)
                            {
                                bookmarkImg.Source = "bookmarked.png";
                                // The stored ItemID makes the next tap's greater-than-zero test
                                // choose delete when the ID is positive.
                                item.ItemBookmarked = item.ItemID;
                                DependencyService.Get<IMessage>().ShortAlert("Item Bookmarked");
                                App.GoogleAnalytics.SendEvent("Item Bookmarked", new Dictionary<string, string> { { "Username", Settings.LoginUsername }, { "ItemID", item.ItemID.ToString() } });
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                            }
                        }
                    }
                    else
                    {
                        await navigation.PushAsync(new SignInPage());
                    }
                }));


                // Content is assigned only after the whole tree is built, so a failure part way
                // leaves the earlier content.
                this.Content = content;
            }
            catch (Exception E)
            {
                App.GoogleAnalytics.SendException(E);
            }
        }
        //--------------------------------------------------------------------------
        public MyItemsListCell(INavigation navigation, MyItemsPage myItemsParentPage)
        {

            // The list sets and changes the binding context after construction, and each change
            // builds a fresh view for the new item.
            this.BindingContextChanged += OnBindingContextChanged;

            this.navigation = navigation;
        }

        //--------------------------------------------------------------------------

        public Command TappedCommand
        {
            // Each read returns a new Command, which reads BindingContext when it runs rather than
            // when it is created.
            get => new Command(async () =>
            {

                try
                {
                    var item = this.BindingContext as ItemListerPublic;

                    // A missing or wrong-typed context makes item null here, and the exception
                    // goes to analytics.
                    await navigation.PushAsync(new ItemPage(item.ItemID, item.Title));

                }
                catch (Exception e)
                {
                    App.GoogleAnalytics.SendException(e);
                }


            });
        }


        /// <summary>
        /// Maps the filter mode to a sentence and includes an amount only when it has a value
        /// greater than zero.
        /// </summary>
        private string getStatusLabelText(MyItemsPage.RegistrantFilterMode filterMode, decimal? currentBidAmount, decimal? usersMaxBidAmount)
        {

            //--this just returns the text, it has no logic around status outside of the filterMode passed in--

            switch (filterMode)
            {
                case MyItemsPage.RegistrantFilterMode.WON:

                    // For example, a current bid of 150 gives "You WON this item for " plus
                    // Format.Currency(150); null or 0 drops the amount.
                    if (currentBidAmount.HasValue && currentBidAmount.Value > 0) return "You WON this item for " + Format.Currency(currentBidAmount.Value);
                    else return "You WON this item";

                case MyItemsPage.RegistrantFilterMode.LOST:
                    // No amount is shown for a lost item.
                    return "You have lost this item to another bidder";

                case MyItemsPage.RegistrantFilterMode.WINNING:
                    // Uses the current bid, which for a winning user is their high bid.
                    if (currentBidAmount.HasValue && currentBidAmount.Value > 0) return "You currently have the high bid at " + Format.Currency(currentBidAmount.Value);
                    else return "You currently have the high bid";

                case MyItemsPage.RegistrantFilterMode.LOSING:
                    // For example, a max bid of 100 and a current bid of 120 give the outbid
                    // sentence for 100 followed by " Current Bid: " and 120. With no current bid,
                    // only the first sentence remains.
                    if (usersMaxBidAmount.HasValue && usersMaxBidAmount.Value > 0) return "Your bid of " + Format.Currency(usersMaxBidAmount.Value) + " has been outbid." + ((currentBidAmount.HasValue && currentBidAmount.Value > 0) ? " Current Bid: " + Format.Currency(currentBidAmount.Value) : "");
                    else return "You have been outbid." + ((currentBidAmount.HasValue && currentBidAmount.Value > 0) ? " Current Bid: " + Format.Currency(currentBidAmount.Value) : "");

                // Any other filter mode leaves the status label empty.
                default:
                    return "";

            }
        }
    }


}
