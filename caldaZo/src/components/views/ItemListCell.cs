/*
 * Lays out one auction item in a flow-list cell: lot number, title, an image with left and right
 * arrows, the current bid, notify and bookmark icons, a countdown line and a bid button. Every
 * shown value comes from bindings to the cell's BindingContext, which the tap handlers read as an
 * ItemListerPublic. The constructor creates the controls, then init binds them, builds the layout
 * tree from them and attaches the tap handlers. The arrows step the item's CurrentImage within
 * 1..ImageCount. Notify and bookmark taps call the API and update the icon and flag on success, or
 * open sign-in when logged out.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.FirebasePushNotification;
using caldaZo.resources;
using caldaZo.components.customrenderers;
using caldaZo.components.elements;
using FFImageLoading.Forms;
using System;
using System.Net.Http;
using caldaZo.pages;
using DLToolkit.Forms.Controls;
using caldaZo.library.models.pub;
using Refractored.XamForms.PullToRefresh;
using caldaZo.library.logic;
using caldaZo.library.models;
using caldaZo.components.interfaces;

namespace caldaZo.components.views
{
    /// <summary>
    /// The item itself is never kept in a field; each handler reads BindingContext when tapped, so
    /// it acts on whichever item the cell is bound to at that moment.
    /// </summary>
    public class ItemListCell: FlowViewCell
    {
        /// <summary>
        /// Assigned in init and used by every handler that pushes a page (sign-in, item, bid,
        /// approval).
        /// </summary>
        private INavigation navigation;
        /// <summary>
        /// Optional; when null, setParentLastItemSelected does nothing and no selection is
        /// recorded.
        /// </summary>
        private SessionItemListPage parentSessionItemListPage;
        private StackLayout stack;
        private Label lotNumberLabel, itemTitleLabel;
        private CachedImage cachedImage;
        private Image notifyImage, bookmarkImg;
        private Label currentBidderAmountLabel;
        /// <summary>
        /// Kept as a field so that the span bound in configBindings is the same object placed
        /// inside countdownTimerLabel's FormattedText in buildUIElements.
        /// </summary>
        private Span timer;
        private Image leftArrow, rightArrow;
        private Label countdownTimerLabel;
        private Button bidButton;

        /// <summary>
        /// All controls are created here, before init, because configBindings, buildUIElements and
        /// configGestures all reference these fields.
        /// </summary>
        public ItemListCell(INavigation navigation, SessionItemListPage parentSessionItemListPage = null)
        {
            this.stack = new StackLayout
            {
                WidthRequest = 300,
                HorizontalOptions = LayoutOptions.Center
            };

            // iOS gets one point less than other platforms throughout the cell, e.g. 13 here
            // against 14 elsewhere.
            this.lotNumberLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = Constants.FontFamily
            };

            this.itemTitleLabel = new Label
            {
                FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = Constants.FontFamily
            };

            // Downloads are cached for 60 minutes and retried up to 3 times, 500 ms apart, with a
            // gray placeholder shown while loading.
            this.cachedImage = new CachedImage
            {
                WidthRequest = 140,
                HeightRequest = 140,
                CacheDuration = TimeSpan.FromMinutes(60),
                RetryCount = 3,
                RetryDelay = 500,
                Aspect = Aspect.AspectFit,
                LoadingPlaceholder = "gray.png"
            };

            this.notifyImage = new Image
            {
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center
            };

            this.bookmarkImg = new Image
            {
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center
            };

            this.currentBidderAmountLabel = new Label
            {
                FontSize = Device.RuntimePlatform == "iOS" ? 12 : 13,
                FontFamily = Constants.FontFamily,
                HorizontalTextAlignment = TextAlignment.End
            };

            this.timer = new Span
            {
                FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                TextColor = Color.Black
            };

            // The fixed left-arrow source is only the starting image; configBindings also binds
            // Source to LeftArrowImageUrl.
            this.leftArrow = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                Source = "arrow_left_grey.png",
                WidthRequest = 15,
            };

            // Unlike the left arrow, no starting source is set, so nothing is drawn until the
            // RightArrowImageUrl binding supplies one.
            this.rightArrow = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                WidthRequest = 15
            };

            // Starts hidden; the IsCountDownTimerLabelVisible binding decides when the countdown
            // shows.
            this.countdownTimerLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0,0,0,0),
                FontSize = Device.RuntimePlatform == "iOS" ? 12 : 13,
                IsVisible = false
            };

            // Starts hidden; IsBidButtonVisible on the bound item controls whether bidding is
            // offered in this cell.
            this.bidButton = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                Margin = new Thickness(0,2,0,0),
                CornerRadius = 10,
                IsVisible = false,
                BackgroundColor = Color.FromHex(Constants.Color_Green),
                TextColor = Color.White,
                Text = "Place Bid",
                WidthRequest = 200
            };

            // The parent page is stored after init, which is enough because it is only read inside
            // tap handlers that run later.
            this.init(navigation);
            this.parentSessionItemListPage = parentSessionItemListPage;
        }

        private void init(INavigation navigation)
        {
            // An exception in any setup step is reported to analytics and not rethrown, so the
            // constructor still returns a cell even if a later step never ran.
            try
            {                
                this.navigation = navigation;

                // Bindings go on before the controls are arranged; gestures come last because they
                // attach to controls already placed in the tree.
                this.configBindings();
                this.buildUIElements();
                this.configGestures();
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
            } 
        }

        /// <summary>
        /// Binding paths are plain strings resolved against whatever BindingContext the cell
        /// receives; a path the context lacks gives no exception, the target just keeps its
        /// default.
        /// </summary>
        private void configBindings()
        {
            /* Countdown Timer */
            this.countdownTimerLabel.SetBinding(Label.IsVisibleProperty, "IsCountDownTimerLabelVisible");
            // Only the span's text is bound; its static prefix span is added separately in
            // buildUIElements.
            this.timer.SetBinding(Span.TextProperty, "TimedItemMillisecondsRemainingFormatted");

            /* Notify/Bookmark imgs */
            this.bookmarkImg.SetBinding(Image.SourceProperty, "BookmarkUrl");
            this.notifyImage.SetBinding(Image.SourceProperty, "SubscribeUrl");

            /* Item title/lot no. */
            this.itemTitleLabel.SetBinding(Label.TextProperty, "Title");
            this.lotNumberLabel.SetBinding(Label.TextProperty, "LotNumber");

            // Both the text and its color come from the item, so the item decides how the bid
            // amount is highlighted.
            this.currentBidderAmountLabel.SetBinding(Label.TextProperty, "CurrentBidAmountText");
            this.currentBidderAmountLabel.SetBinding(Label.TextColorProperty, "CurrentBidTextColor");

            this.leftArrow.SetBinding(Image.SourceProperty, "LeftArrowImageUrl");

            this.rightArrow.SetBinding(Image.SourceProperty, "RightArrowImageUrl");

            /* Main image */
            this.cachedImage.SetBinding(CachedImage.SourceProperty, "ImageUrl");

            /* Bid button (single) */
            this.bidButton.SetBinding(Button.IsVisibleProperty, "IsBidButtonVisible");
        }

        /// <summary>
        /// Builds a vertical stack: lot number, title, a horizontal row (left arrow, framed image,
        /// right arrow, side column), countdown label, bid button, then a separator.
        /// </summary>
        private void buildUIElements()
        {
            /* Lot and item */
            this.stack.Children.Add(this.lotNumberLabel);
            this.stack.Children.Add(this.itemTitleLabel);

            // Same 300 width request as the outer stack so the row lines up with the labels above
            // it.
            StackLayout imageStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                WidthRequest = 300,
                HorizontalOptions = LayoutOptions.Center
            };

            imageStack.Children.Add(leftArrow);
            // The LightGray background with Padding 1 shows as a one-unit grey border around the
            // image.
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

            // Buttons
            imageStack.Children.Add(new StackLayout
            {
                Children = 
                {
                    new Label
                    {
                        // A blank label placed above the bid amount, in the same column, as
                        // vertical spacing.
                        Text=" ",
                        HorizontalTextAlignment=TextAlignment.End
                    },
                    currentBidderAmountLabel,
                    new Separator(110,5),
                    new StackLayout
                    {
                        Orientation=StackOrientation.Horizontal,
                        Children=
                        {
                            new StackLayout
                            {
                                // The notify and bookmark icons get the same one-unit grey frame
                                // as the main image; this one also has a 15-unit horizontal
                                // margin.
                                Children={ notifyImage },
                                BackgroundColor=Color.LightGray,
                                Padding=1,
                                Margin=new Thickness(15,0),
                                WidthRequest=30,
                                HeightRequest=30,
                                VerticalOptions=LayoutOptions.Center,
                                HorizontalOptions=LayoutOptions.Center
                            },
                            new StackLayout
                            {
                                Children={ bookmarkImg },
                                BackgroundColor=Color.LightGray,
                                Padding=1,
                                Margin=new Thickness(0,0,0,0),
                                WidthRequest=30,
                                HeightRequest=30,
                                VerticalOptions=LayoutOptions.Center,
                                HorizontalOptions=LayoutOptions.Center
                            }
                        }
                    }
                },
                WidthRequest = 110,
                HeightRequest = 150,
                VerticalOptions = LayoutOptions.End
            });

            // The finished row is added after the labels, so it appears below the lot number and
            // title.
            this.stack.Children.Add(imageStack);


            // Countdown timer
            this.countdownTimerLabel.FormattedText = new FormattedString();
            // The static prefix is added first so the label reads as the prefix followed by the
            // bound countdown text.
            this.countdownTimerLabel.FormattedText.Spans.Add(new Span
            {
                Text="Bidding Ends In: ",
                TextColor=Color.Black
            });
            this.countdownTimerLabel.FormattedText.Spans.Add(this.timer);

            this.stack.Children.Add(countdownTimerLabel);
            
            // Bid button
            this.stack.Children.Add(this.bidButton);

            // Line separator
            this.stack.Children.Add(new Separator(275,10));

            // Content is assigned only once the whole stack has been filled.
            this.Content = this.stack;
        }

        private void configGestures()
        {
            /* Left Arrow */
            this.leftArrow.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command((sender) =>
                {
                    // The context must be an ItemListerPublic; CurrentImage is changed on the item
                    // itself, so whatever binds to it picks up the new image.
                    ItemListerPublic item = this.BindingContext as ItemListerPublic;

                    // CurrentImage counts from 1: at 3 a tap moves to 2, at 1 the tap does
                    // nothing.
                    if (item.CurrentImage > 1)
                    {
                        item.CurrentImage--;
                    }
                })
            });

            /* Right Arrow */
            this.rightArrow.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ItemListerPublic item = this.BindingContext as ItemListerPublic;

                    // Upper bound is ImageCount: with 4 images, 3 becomes 4 and a tap at 4 does
                    // nothing.
                    if (item.CurrentImage < item.ImageCount)
                    {
                        item.CurrentImage++;
                    }
                })
            });

            /* Notify */
            this.notifyImage.Effects.Add(Effect.Resolve("caldaZo.TappedEffect"));
            // The tap effect is looked up by its registered name "caldaZo.TappedEffect", and the
            // command below runs when the icon is tapped.
            TappedEffect.SetCommand(this.notifyImage, new Command(async () =>
            {
                // Get cell's context
                ItemListerPublic item = this.BindingContext as ItemListerPublic;

                // Login is checked on every tap, not once at cell creation, so a sign-in made
                // later is picked up.
                if (await Settings.IsLoggedIn())
                {
                    // The flag is 0 when not subscribed and holds the item ID when subscribed, so
                    // any positive value takes the unsubscribe branch.
                    if (item.ItemNotificationSubscribed > 0)
                    {
                        // The same endpoint template serves both actions; its {{itemID}}
                        // placeholder is replaced with the item ID and the HTTP verb picks the
                        // action, DELETE here to unsubscribe.
                        HttpResponseMessage response = await Api.SendRequestAsync(HttpMethod.Delete, $"{App.ApplicationSetting.AppEndpoints.CommonAPI}{Endpoints.Subscriptions_AddDeleteItemNotification.Replace("{{itemID}}", item.ItemID.ToString())}");

                        if (response.IsSuccessStatusCode)
                        {
                            // Icon and flag change only after a success status; on failure both
                            // stay as they were and a generic error alert is shown.
                            this.notifyImage.Source = "ic_speaker_phone.png";
                            item.ItemNotificationSubscribed = 0;

                            // Broadcast msg
                            DependencyService.Get<IMessage>().ShortAlert($"Unsubscribed from Item Notification");

                            // Log
                            App.GoogleAnalytics.SendEvent("Unsubscribed from Item Notification", new System.Collections.Generic.Dictionary<string, string>
                            {
                                { "Username", Settings.LoginUsername },
                                { "ItemID", item.ItemID.ToString() }
                            });
                        }
                        else
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                        }
                    }
                    else
                    {
                        // PUT to the same URL subscribes.
                        HttpResponseMessage response = await Api.SendRequestAsync(HttpMethod.Put, $"{App.ApplicationSetting.AppEndpoints.CommonAPI}{Endpoints.Subscriptions_AddDeleteItemNotification.Replace("{{itemID}}", item.ItemID.ToString())}");

                        if (response.IsSuccessStatusCode)
                        {
                            this.notifyImage.Source = "ic_speaker_phone_subbed.png";
                            // Storing ItemID rather than 1 keeps the flag positive for a positive
                            // ID, so the next tap takes the DELETE branch.
                            item.ItemNotificationSubscribed = item.ItemID;

                            // Broadcast msg
                            DependencyService.Get<IMessage>().ShortAlert($"Subscribed to Item Notification");

                            // Log
                            App.GoogleAnalytics.SendEvent("Subscribed to Item Notification", new System.Collections.Generic.Dictionary<string, string>
                            {
                                { "Username", Settings.LoginUsername },
                                { "ItemID", item.ItemID.ToString() }
                            });
                        }
                        else
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                        }
                    }
                }
                else
                {
                    // Save selected item in case of logins retry
                    this.setParentLastItemSelected(item);

                    // The item was recorded just before, so the parent page can find it again
                    // after sign-in.
                    await this.navigation.PushAsync(new SignInPage());
                }
            }));
            
            /* Image */
            this.cachedImage.Effects.Add(Effect.Resolve("caldaZo.TappedEffect"));
            // An image tap needs no login; it records the item and opens its detail page by ID and
            // title.
            TappedEffect.SetCommand(this.cachedImage, new Command(async () =>
            {
                // Get cell's context
                ItemListerPublic item = (ItemListerPublic)this.BindingContext;

                // Save selected item in case of logins retry
                this.setParentLastItemSelected(item);

                await this.navigation.PushAsync(new ItemPage(item.ItemID, item.Title));
            }));

            /* Bookmark */
            this.bookmarkImg.Effects.Add(Effect.Resolve("caldaZo.TappedEffect"));
            // Works like the notify handler, with its own flag and icons, but uses POST instead of
            // PUT to add.
            TappedEffect.SetCommand(this.bookmarkImg, new Command(async () =>
            {
                // Get cell's context
                ItemListerPublic item = this.BindingContext as ItemListerPublic;

                if (await Settings.IsLoggedIn())
                {
                    // Same flag convention as notifications: 0 means not bookmarked, the item ID
                    // means bookmarked.
                    if (item.ItemBookmarked > 0)
                    {
                        HttpResponseMessage response = await Api.SendRequestAsync(HttpMethod.Delete, $"{App.ApplicationSetting.AppEndpoints.CommonAPI}{Endpoints.Bookmarks_AddDelete.Replace("{{itemID}}", item.ItemID.ToString())}");

                        if (response.IsSuccessStatusCode)
                        {
                            this.bookmarkImg.Source = "bookmark.png";
                            item.ItemBookmarked = 0;

                            // Broadcast msg
                            DependencyService.Get<IMessage>().ShortAlert($"Removed Item Bookmark");

                            // Log
                            App.GoogleAnalytics.SendEvent("Removed Item Bookmark", new System.Collections.Generic.Dictionary<string, string>
                            {
                                { "Username", Settings.LoginUsername },
                                { "ItemID", item.ItemID.ToString() }
                            });
                        }
                        else
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                        }
                    }
                    else
                    {
                        // POST to the shared bookmark URL adds the bookmark; DELETE above removes
                        // it.
                        HttpResponseMessage response = await Api.SendRequestAsync(HttpMethod.Post, $"{App.ApplicationSetting.AppEndpoints.CommonAPI}{Endpoints.Bookmarks_AddDelete.Replace("{{itemID}}", item.ItemID.ToString())}");

                        if (response.IsSuccessStatusCode)
                        {
                            this.bookmarkImg.Source = "bookmarked.png";
                            // Flag set to the item ID so the next tap sends DELETE.
                            item.ItemBookmarked = item.ItemID;

                            // Broadcast msg
                            DependencyService.Get<IMessage>().ShortAlert($"Item Bookmarked");

                            // Log
                            App.GoogleAnalytics.SendEvent("Item Bookmarked", new System.Collections.Generic.Dictionary<string, string>
                            {
                                { "Username", Settings.LoginUsername },
                                { "ItemID", item.ItemID.ToString() }
                            });
                        }
                        else
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                        }
                    }
                }
                else
                {
                    // Save selected item in case of logins retry
                    this.setParentLastItemSelected(item);

                    await this.navigation.PushAsync(new SignInPage());
                }
            }));

            /* Bid button */
            this.bidButton.Clicked += async (s, ev) =>
            {
                try
                {
                    // Get cell's context
                    ItemListerPublic item = this.BindingContext as ItemListerPublic;

                    if (await Settings.IsLoggedIn())
                    {
                        // Only an Approved bidder goes to the bid page; any other approval status
                        // is sent to the approval page for the item's auction.
                        if (item.BidderApprovalStatus == BidderPublic.ApprovalStatusType.Approved)
                        {
                            // The bid request starts with the item's group ID and a one-element
                            // choice list containing just this item's ID.
                            MaxBidPublic maxBid = new MaxBidPublic
                            {
                                ItemGroupId = item.ItemGroupID,
                                ChoiceItemIds = new int[] { item.ItemID }
                            };

                            MaxBidPublic maxBidOut = maxBid;

                            // Each of the three branches records the item before navigating, so
                            // the parent page knows which item was chosen whichever page opens.
                            this.setParentLastItemSelected(item);
                            await this.navigation.PushAsync(new PlaceMaxBidPage(maxBidOut, item.ItemID));
                        }
                        else
                        {
                            this.setParentLastItemSelected(item);
                            // Approval is requested per auction, so the page gets AuctionID rather
                            // than the item ID.
                            await this.navigation.PushAsync(new GetApprovedPage(item.AuctionID));
                        }
                    }
                    else
                    {
                        this.setParentLastItemSelected(item);
                        await this.navigation.PushAsync(new SignInPage());
                    }
                }
                catch (Exception ex)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                    App.GoogleAnalytics.SendException(ex);
                }
            };
        }

        /// <summary>
        /// Shared by every handler that leaves the list; with no parent page it does nothing.
        /// </summary>
        private void setParentLastItemSelected(ItemListerPublic item)
        {
            if (this.parentSessionItemListPage != null)
            {
                this.parentSessionItemListPage.LastSelectedItem = item;
            }
        }
    }
}
