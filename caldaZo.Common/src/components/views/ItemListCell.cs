/*
 * Builds one list cell for an auction item, showing its lot number, title, an image carousel with
 * arrows, the current bid, notification and bookmark toggles, a countdown and a bid button. Shown
 * values come from bindings to an ItemListerPublic binding context. Taps read that same context
 * and either change its CurrentImage, change its subscription or bookmark fields after a
 * successful API call, or push a page. Before each push except the image tap's, the item is stored
 * on the optional parent SessionItemListPage. The constructor runs init, which binds, builds the
 * layout and attaches gestures in that order.
 */
using DLToolkit.Forms.Controls;
using FFImageLoading.Forms;
using caldaZo.Common.components.customrenderers;
using caldaZo.Common.components.elements;
using caldaZo.Common.components.interfaces;
using caldaZo.Common.library.logic;
using caldaZo.Common.library.models.pub;
using static caldaZo.Common.library.models.SessionDetails;
using caldaZo.Common.pages;
using caldaZo.Common.resources;
using System.Net.Http;
using Xamarin.Forms;

namespace caldaZo.Common.components.views
{
    public class ItemListCell : FlowViewCell
    {
        /// <summary>
        /// Navigation stack that the tap handlers push SignInPage, ItemPage, PlaceMaxBidPage and
        /// GetApprovedPage onto.
        /// </summary>
        private INavigation navigation;
        /// <summary>
        /// Passed unchanged to each ItemPage opened from the image tap; it is null when the
        /// constructor gets no value for it.
        /// </summary>
        private CompactItemList NextPrevData;
        /// <summary>
        /// Optional page that receives the tapped item as LastSelectedItem before most navigation;
        /// it is null when the cell is created without one.
        /// </summary>
        private SessionItemListPage parentSessionItemListPage;

        /// <summary>
        /// Root vertical layout, filled by buildUIElements and then set as the cell's Content.
        /// </summary>
        private StackLayout stack = new StackLayout { WidthRequest = 300, HorizontalOptions = LayoutOptions.Center };
        /// <summary>
        /// Fonts across the cell are one point smaller on iOS than on other platforms.
        /// </summary>
        private Label lotNumberLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
            HorizontalTextAlignment = TextAlignment.Start,
            FontFamily = Constants.FontFamily
        };
        private Label itemTitleLabel = new Label
        {
            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
            HorizontalTextAlignment = TextAlignment.Start,
            FontFamily = Constants.FontFamily
        };
        /// <summary>
        /// Main item picture: cached for 60 minutes, retried up to 3 times with 500 ms between
        /// tries, and shown as gray.png while loading.
        /// </summary>
        private CachedImage cachedImage = new CachedImage
        {
            WidthRequest = 140,
            HeightRequest = 140,
            CacheDuration = System.TimeSpan.FromMinutes(60),
            RetryCount = 3,
            RetryDelay = 500,
            Aspect = Aspect.AspectFit,
            LoadingPlaceholder = "gray.png"
        };
        /// <summary>
        /// The starting source is the unsubscribed icon; the SubscribeUrl binding and the tap
        /// handler replace it.
        /// </summary>
        private Image notifyImage = new Image
        {
            WidthRequest = 30,
            HeightRequest = 30,
            HorizontalOptions = LayoutOptions.Center,
            Source = "ic_speaker_phone.png"
        };
        private Image bookmarkImg = new Image
        {
            WidthRequest = 30,
            HeightRequest = 30,
            HorizontalOptions = LayoutOptions.Center,
            Source = "bookmark.png"
        };
        private Label currentBidderAmountLabel = new Label
        {
            FontSize = Device.RuntimePlatform == "iOS" ? 12 : 13,
            FontFamily = Constants.FontFamily,
            HorizontalTextAlignment = TextAlignment.End
        };
        /// <summary>
        /// A Span rather than a Label, so it can sit inside countdownTimerLabel's formatted text
        /// after the fixed prefix.
        /// </summary>
        private Span timer = new Span
        {
            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
            FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
            TextColor = Color.Black
        };
        private Image leftArrow = new Image
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Aspect = Aspect.AspectFit,
            Source = "arrow_left_grey.png",
            WidthRequest = 15
        };
        /// <summary>
        /// Unlike leftArrow this has no fixed source, so its image comes only from the
        /// RightArrowImageUrl binding.
        /// </summary>
        private Image rightArrow = new Image
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Aspect = Aspect.AspectFit,
            WidthRequest = 15
        };
        /// <summary>
        /// Hidden until the IsCountDownTimerLabelVisible binding turns it on.
        /// </summary>
        private Label countdownTimerLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 0),
            FontSize = Device.RuntimePlatform == "iOS" ? 12 : 13,
            IsVisible = false
        };
        /// <summary>
        /// Hidden until IsBidButtonVisible is true; its Clicked handler is added in configGestures.
        /// </summary>
        private Button bidButton = new Button()
        {
            HorizontalOptions = LayoutOptions.Center,
            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
            Margin = new Thickness(0, 2, 0, 0),
            CornerRadius = 10,
            IsVisible = false,
            BackgroundColor = Color.FromHex(Constants.Color_Green),
            TextColor = Color.White,
            Text = "Place Bid",
            WidthRequest = 200
        };

        /// <summary>
        /// Both trailing arguments may be left out, giving a cell with no parent page and no list
        /// data for ItemPage.
        /// </summary>
        public ItemListCell(INavigation navigation, SessionItemListPage parentSessionItemListPage = null, CompactItemList NextPrevData = null)
        {
            init(navigation, NextPrevData);
            this.parentSessionItemListPage = parentSessionItemListPage;
        }

        /// <summary>
        /// Stores the arguments, then binds, builds and wires the controls. Any exception is only
        /// sent to analytics, so the steps after the one that threw are skipped; for example, the
        /// cell gets no gestures if the layout step throws.
        /// </summary>
        private void init(INavigation navigation, CompactItemList NextPrevData)
        {
            try
            {
                this.NextPrevData = NextPrevData;
                this.navigation = navigation;
                configBindings();
                buildUIElements();
                configGestures();
            }
            catch (System.Exception e)
            {
                App.GoogleAnalytics.SendException(e);
            }
        }

        /// <summary>
        /// Bindings name binding context properties by string, so a renamed model property leaves
        /// its control unbound instead of failing to compile.
        /// </summary>
        private void configBindings()
        {
            countdownTimerLabel.SetBinding(IsVisibleProperty, "IsCountDownTimerLabelVisible");
            // The span shows a preformatted remaining time from the model; the cell does no
            // counting of its own.
            timer.SetBinding(Span.TextProperty, "TimedItemMillisecondsRemainingFormatted");
            bookmarkImg.SetBinding(Image.SourceProperty, "BookmarkUrl");
            notifyImage.SetBinding(Image.SourceProperty, "SubscribeUrl");
            itemTitleLabel.SetBinding(Label.TextProperty, "Title");
            lotNumberLabel.SetBinding(Label.TextProperty, "LotNumber");
            currentBidderAmountLabel.SetBinding(Label.TextProperty, "CurrentBidAmountText");
            currentBidderAmountLabel.SetBinding(Label.TextColorProperty, "CurrentBidTextColor");
            leftArrow.SetBinding(Image.SourceProperty, "LeftArrowImageUrl");
            rightArrow.SetBinding(Image.SourceProperty, "RightArrowImageUrl");
            cachedImage.SetBinding(CachedImage.SourceProperty, "ImageUrl");
            bidButton.SetBinding(IsVisibleProperty, "IsBidButtonVisible");
        }

        /// <summary>
        /// Stacks the lot number and title, then a row with the arrows around the framed image and
        /// a 110-wide column holding the bid amount and the two icons, then the countdown, the bid
        /// button and a closing separator.
        /// </summary>
        private void buildUIElements()
        {
            stack.Children.Add(lotNumberLabel);
            stack.Children.Add(itemTitleLabel);
            var row1 = new StackLayout { Orientation = StackOrientation.Horizontal, WidthRequest = 300, HorizontalOptions = LayoutOptions.Center };
            row1.Children.Add(leftArrow);
            // A one-unit padding on a light gray background draws a border around the image.
            row1.Children.Add(new StackLayout
            {
                Children = {
                    cachedImage
                },
                BackgroundColor = Color.LightGray,
                Padding = new Thickness(1),
                HeightRequest = 140,
                VerticalOptions = LayoutOptions.Center
            });
            row1.Children.Add(rightArrow);
            row1.Children.Add(new StackLayout
            {
                Children = {
                    new Label
                    {
                        // A single space keeps an empty line above the bid amount inside the
                        // 150-high column.
                        Text = " ",
                        HorizontalTextAlignment = TextAlignment.End
                    },
                    currentBidderAmountLabel,
                    new Separator(110, 5),
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            new StackLayout
                            {
                                Children = {
                                    notifyImage
                                },
                                BackgroundColor = Color.LightGray,
                                Padding = new Thickness(1),
                                Margin = new Thickness(15, 0),
                                WidthRequest = 30,
                                HeightRequest = 30,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center
                            },
                            new StackLayout
                            {
                                Children = {
                                    bookmarkImg
                                },
                                BackgroundColor = Color.LightGray,
                                Padding = new Thickness(1),
                                Margin = new Thickness(0, 0, 0, 0),
                                WidthRequest = 30,
                                HeightRequest = 30,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center
                            },
                        }
                    }
                },
                WidthRequest = 110,
                HeightRequest = 150,
                VerticalOptions = LayoutOptions.End
            });
            stack.Children.Add(row1);
            // The fixed prefix and the bound timer span share one label, so the whole line shows
            // and hides with IsCountDownTimerLabelVisible.
            countdownTimerLabel.FormattedText = new FormattedString
            {
                Spans = {
                            new Span{
                                Text = "Bidding Ends In: ",
                                TextColor = Color.Black,
                            },
                            timer
                        }
            };
            stack.Children.Add(countdownTimerLabel);
            stack.Children.Add(bidButton);
            stack.Children.Add(new Separator(275, 10));
            Content = stack;
        }

        /// <summary>
        /// Every handler reads BindingContext when tapped, not when attached, so a cell given a new
        /// item acts on that item.
        /// </summary>
        private void configGestures()
        {
            leftArrow.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command((sender) =>
                {
                    var item = BindingContext as caldaZo.Common.library.models.pub.ItemListerPublic;
                    // CurrentImage counts from 1, so taps stop at the first picture.
                    if (item.CurrentImage > 1)
                    {
                        item.CurrentImage -= 1;
                    }
                })
            });
            rightArrow.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    var item = BindingContext as caldaZo.Common.library.models.pub.ItemListerPublic;
                    // The upper limit is ImageCount plus the MediaUrls count when that list has
                    // entries. With 3 images and 2 media URLs, taps stop at 5; with MediaUrls null
                    // or empty, they stop at 3.
                    if (item.CurrentImage < (item.MediaUrls != null && item.MediaUrls.Count > 0 ? item.MediaUrls.Count + item.ImageCount : item.ImageCount))
                    {
                        item.CurrentImage += 1;
                    }
                })
            });
            // The named effect lets TappedEffect.SetCommand attach the tap command below to the
            // image.
            notifyImage.Effects.Add(Effect.Resolve("caldaZo.TappedEffect"));
            TappedEffect.SetCommand(notifyImage, new Command(async () =>
            {
                var item = BindingContext as caldaZo.Common.library.models.pub.ItemListerPublic;
                // Signed-in users toggle the subscription; anyone else is sent to sign in.
                if (await Settings.IsLoggedIn())
                {
                    // A value above 0 means subscribed; after subscribing it holds the item ID,
                    // and after unsubscribing it holds 0.
                    if (item.ItemNotificationSubscribed > 0)
                    {
                        // Both directions use the same endpoint with the item ID put in its
                        // {{itemID}} slot: DELETE removes the subscription here, and PUT adds it
                        // below.
                        if ((await Api.SendRequestAsync(HttpMethod.Delete, $"{App.ApplicationSetting.AppEndpoints.CommonAPI}{Endpoints.Subscriptions_AddDeleteItemNotification.Replace("{{itemID}}", item.ItemID.ToString())}")).IsSuccessStatusCode)
                        {
                            // Icon and model change only after a success status; a failure leaves
                            // both as they were and shows the general error alert.
                            notifyImage.Source = "ic_speaker_phone.png";
                            item.ItemNotificationSubscribed = 0;
                            DependencyService.Get<IMessage>().ShortAlert("Unsubscribed from Item Notification");
                            App.GoogleAnalytics.SendEvent("Unsubscribed from Item Notification", new System.Collections.Generic.Dictionary<string, string> { { "Username", Settings.LoginUsername }, { "ItemID", item.ItemID.ToString() } });
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                        }
                    }
                    else
                    {
                        if ((await Api.SendRequestAsync(HttpMethod.Put, $"{App.ApplicationSetting.AppEndpoints.CommonAPI}{Endpoints.Subscriptions_AddDeleteItemNotification.Replace("{{itemID}}", item.ItemID.ToString())}")).IsSuccessStatusCode)
                        {
                            notifyImage.Source = "ic_speaker_phone_subbed.png";
                            item.ItemNotificationSubscribed = item.ItemID;
                            DependencyService.Get<IMessage>().ShortAlert("Subscribed to Item Notification");
                            App.GoogleAnalytics.SendEvent("Subscribed to Item Notification", new System.Collections.Generic.Dictionary<string, string> { { "Username", Settings.LoginUsername }, { "ItemID", item.ItemID.ToString() } });
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                        }
                    }
                }
                else
                {
                    // The item is recorded on the parent page before leaving for sign-in.
                    setParentLastItemSelected(item);
                    await navigation.PushAsync(new SignInPage());
                }
            }));
            cachedImage.Effects.Add(Effect.Resolve("caldaZo.TappedEffect"));
            // Opens the item page for the tapped picture, passing the list data given to this
            // cell.
            TappedEffect.SetCommand(cachedImage, new Command(async () =>
            {
                var item = (caldaZo.Common.library.models.pub.ItemListerPublic)BindingContext;
                setParentLastItemSelected(item);
                await navigation.PushAsync(new ItemPage(item.ItemID, item.Title, NextPrevData));
            }));
            bookmarkImg.Effects.Add(Effect.Resolve("caldaZo.TappedEffect"));
            TappedEffect.SetCommand(bookmarkImg, new Command(async () =>
            {
                var item = BindingContext as caldaZo.Common.library.models.pub.ItemListerPublic;
                if (await Settings.IsLoggedIn())
                {
                    // Bookmark state follows the same rule as subscriptions: above 0 means
                    // bookmarked, the item ID is stored on add and 0 on removal.
                    if (item.ItemBookmarked > 0)
                    {
                        if ((await Api.SendRequestAsync(HttpMethod.Delete, $"{App.ApplicationSetting.AppEndpoints.CommonAPI}{Endpoints.Bookmarks_AddDelete.Replace("{{itemID}}", item.ItemID.ToString())}")).IsSuccessStatusCode)
                        {
                            bookmarkImg.Source = "bookmark.png";
                            item.ItemBookmarked = 0;
                            DependencyService.Get<IMessage>().ShortAlert("Removed Item Bookmark");
                            App.GoogleAnalytics.SendEvent("Removed Item Bookmark", new System.Collections.Generic.Dictionary<string, string> { { "Username", Settings.LoginUsername }, { "ItemID", item.ItemID.ToString() } });
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                        }
                    }
                    else
                    {
                        // Bookmarks are added with POST, while subscriptions are added with PUT.
                        if ((await Api.SendRequestAsync(HttpMethod.Post, $"{App.ApplicationSetting.AppEndpoints.CommonAPI}{Endpoints.Bookmarks_AddDelete.Replace("{{itemID}}", item.ItemID.ToString())}")).IsSuccessStatusCode)
                        {
                            bookmarkImg.Source = "bookmarked.png";
                            item.ItemBookmarked = item.ItemID;
                            DependencyService.Get<IMessage>().ShortAlert("Item Bookmarked");
                            App.GoogleAnalytics.SendEvent("Item Bookmarked", new System.Collections.Generic.Dictionary<string, string> { { "Username", Settings.LoginUsername }, { "ItemID", item.ItemID.ToString() } });
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                        }
                    }
                }
                else
                {
                    setParentLastItemSelected(item);
                    await navigation.PushAsync(new SignInPage());
                }
            }));
            // Errors anywhere in this handler show the general error alert and are sent to
            // analytics.
            bidButton.Clicked += async (s, ev) =>
            {
                try
                {
                    ItemListerPublic item = BindingContext as ItemListerPublic;
                    if (await Settings.IsLoggedIn())
                    {
                        // GetValueOrDefault turns a null approval status into the enum's default
                        // value before the comparison.
                        if (item.BidderApprovalStatus.GetValueOrDefault() == BidderPublic.ApprovalStatusType.Approved)
                        {
                            // The max bid model names the item's group and lists this item as its
                            // only choice.
                            var model = new MaxBidPublic
                            {
                                ItemGroupId = item.ItemGroupID,
                                ChoiceItemIds = new int[] { item.ItemID }
                            };
                            setParentLastItemSelected(item);
                            await navigation.PushAsync(new PlaceMaxBidPage(model, item.ItemID));
                        }
                        else
                        {
                            setParentLastItemSelected(item);
                            // Bidders who are not approved go to the approval page for the item's
                            // auction.
                            await navigation.PushAsync(new GetApprovedPage(item.AuctionID));
                        }
                    }
                    else
                    {
                        setParentLastItemSelected(item);
                        await navigation.PushAsync(new SignInPage());
                    }
                }
                catch (System.Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                    App.GoogleAnalytics.SendException(ex);
                }
            };
        }

        /// <summary>
        /// Does nothing when the cell was created without a parent page.
        /// </summary>
        private void setParentLastItemSelected(ItemListerPublic item)
        {
            if (parentSessionItemListPage != null)
            {
                parentSessionItemListPage.LastSelectedItem = item;
            }
        }

        /// <summary>
        /// The tap handlers set Source directly on these two images. Binding them again each time
        /// the binding context changes makes the icons follow the current item's SubscribeUrl and
        /// BookmarkUrl.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            notifyImage.SetBinding(Image.SourceProperty, "SubscribeUrl");
            bookmarkImg.SetBinding(Image.SourceProperty, "BookmarkUrl");
        }
    }
}
