/*
 * Shows one auction session the user takes part in as a list cell: title, image, date, session
 * name and a colored bidding-status button, plus four buttons that open item lists filtered as
 * winning, losing, won or lost. The constructor creates every control, then init stores the
 * navigation and, in order, binds control properties to named properties of the BindingContext,
 * builds the view tree and attaches click handlers. Each handler reads BindingContext when
 * clicked, treats it as AuctionSessionPublicMinimal and pushes a page on the stored navigation.
 * Exceptions during setup or in a handler are sent to App.GoogleAnalytics instead of being
 * rethrown.
 */
using FFImageLoading.Forms;
using System;

using caldaZo.Common.components.elements;
using Xamarin.Forms;
using caldaZo.Common.library.models;
using caldaZo.Common.resources;
using caldaZo.Common.pages;
using caldaZo.Common.library.models.pub;

namespace caldaZo.Common.components.views
{
    /// <summary>
    /// The cell keeps the INavigation passed at construction so its button handlers can push pages
    /// while the cell sits inside a list.
    /// </summary>
    public class MyAuctionsSessionCell : ViewCell
    {
        /// <summary>
        /// Assigned in init and read by every click handler; it stays null if init fails before the
        /// assignment.
        /// </summary>
        INavigation navigation = null;

        /// <summary>
        /// Shown side by side in the first button row.
        /// </summary>
        Button winningButton = null;
        Button losingButton = null;

        /// <summary>
        /// Shown side by side in the second button row, under winningButton and losingButton.
        /// </summary>
        Button wonButton = null;
        Button lostButton = null;

        /// <summary>
        /// These controls get their content from the bindings in configBindings, not from code.
        /// </summary>
        Label auctionTitleLabel = null;
        Label datetimeLabel = null;
        Button biddingStatusButton = null;
        Label sessionLabel = null;
        CachedImage cachedImage = null;

        public MyAuctionsSessionCell(INavigation navigation)
        {
            // The four filter buttons share the same styling and fixed text: font size 11 on iOS
            // and 12 elsewhere, width 150, black border with rounded corners.
            winningButton = new Button
            {
                Text = "Winning Items",
                FontSize = (Device.RuntimePlatform == "iOS") ? 11 : 12,
                FontFamily = Constants.FontFamily,
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 150,
                BorderColor = Color.Black,
                BorderWidth = 1.0,
                CornerRadius = 10 
            };

            losingButton = new Button
            {
                Text = "Losing Items",
                FontSize = (Device.RuntimePlatform == "iOS") ? 11 : 12,
                FontFamily = Constants.FontFamily,
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 150,
                BorderColor = Color.Black,
                BorderWidth = 1.0,
                CornerRadius = 10 
            };

            wonButton = new Button
            {
                Text = "Won Items",
                FontSize = (Device.RuntimePlatform == "iOS") ? 11 : 12,
                FontFamily = Constants.FontFamily,
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 150,
                BorderColor = Color.Black,
                BorderWidth = 1.0,
                CornerRadius = 10 
            };

            lostButton = new Button
            {
                Text = "Lost Items",
                FontSize = (Device.RuntimePlatform == "iOS") ? 11 : 12,
                FontFamily = Constants.FontFamily,
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 150,
                BorderColor = Color.Black,
                BorderWidth = 1.0,
                CornerRadius = 10
            };

            // Width 300 matches two 150-wide buttons placed side by side below it.
            auctionTitleLabel = new Label
            {
                FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Constants.FontFamily,
                WidthRequest = 300
            };

            datetimeLabel = new Label
            {
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.LightGray,
                FontFamily = Constants.FontFamily,
                WidthRequest = 150
            };

            // Neither Text nor BackgroundColor is set here; both come from the BiddingStatusLabel
            // and BiddingStatusColor bindings, so the button keeps default values until a context
            // is bound.
            biddingStatusButton = new Button
            {
                FontSize = 12,
                CornerRadius = 10,
                TextColor = Color.White,
                WidthRequest = 150,
                HorizontalOptions = LayoutOptions.End,
                FontFamily = Constants.FontFamily
            };

            sessionLabel = new Label
            {
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.FromHex(Constants.Color_Blue),
                FontFamily = Constants.FontFamily,
                WidthRequest = 150,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // new TimeSpan(0, 60, 0) is 0 hours, 60 minutes, 0 seconds, which means images stay
            // cached for one hour; failed loads are retried 3 times with RetryDelay 500.
            cachedImage = new CachedImage
            {
                WidthRequest = 75,
                HeightRequest = 75,
                CacheDuration = new TimeSpan(0, 60, 0),
                RetryCount = 3,
                RetryDelay = 500,
            };

            // Called only after all controls exist, because configBindings, buildUIElements and
            // configGestures all use these fields.
            init(navigation);
        }

        void init(INavigation navigation)
        {
            // If any step throws, the later steps are skipped and the exception is only reported,
            // so the cell can end up without bindings, a View or click handlers.
            try
            {
                this.navigation = navigation;

                // Bindings are set first and handlers last; the layout only places controls that
                // already exist, so these three calls depend only on the constructor having run.
                configBindings();
                buildUIElements();
                configGestures();
            }
            catch(Exception e)
            {
                App.GoogleAnalytics.SendException(e);
            }
        }

        void configBindings()
        {
            // Bindings are resolved by property name against BindingContext when it is set; a
            // misspelled or missing name throws no exception and leaves the target at its default.
            auctionTitleLabel.SetBinding(Label.TextProperty, "AuctionTitle");

            biddingStatusButton.SetBinding(Button.TextProperty, "BiddingStatusLabel");
            biddingStatusButton.SetBinding(Button.BackgroundColorProperty, "BiddingStatusColor");

            datetimeLabel.SetBinding(Label.TextProperty, "BiddingDateTime");

            sessionLabel.SetBinding(Label.TextProperty, "SessionTitle");

            // The image source follows the bound ImageUrl, so a recycled cell loads the new
            // session's image whenever its context changes.
            cachedImage.SetBinding(CachedImage.SourceProperty, "ImageUrl");
        }

        void buildUIElements()
        {
            // Vertical structure: title, then a row with the bordered image and a column of date,
            // session and status, then two rows of two filter buttons, then a separator.
            View = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 5),
                Children =
                {
                    auctionTitleLabel,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new StackLayout
                            {
                                // The LightGray background around a Padding of 1.0 draws a
                                // one-unit gray frame around the 75 by 75 image.
                                Children =
                                {
                                    cachedImage,
                                },
                                BackgroundColor = Color.LightGray,
                                Padding = 1.0,
                                VerticalOptions = LayoutOptions.Center
                            },
                            new StackLayout
                            {
                                Children =
                                {
                                    datetimeLabel,
                                    sessionLabel,
                                    biddingStatusButton
                                },
                                Margin = new Thickness(10, 0, 0, 0),
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            }
                        },
                        HorizontalOptions = LayoutOptions.Center,
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            winningButton,
                            losingButton
                        },
                        HorizontalOptions = LayoutOptions.Center
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            wonButton,
                            lostButton
                        },
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0,0,0,10)
                    },
                    new Separator(275, 10)
                }
            };
        }

        /// <summary>
        /// Each handler casts BindingContext with as; if the context is missing or of another type,
        /// reading SessionID throws NullReferenceException, which the handler's catch reports.
        /// </summary>
        void configGestures()
        {
            winningButton.Clicked += async (sender, e) =>
            {
                try
                {
                    AuctionSessionPublicMinimal auction = BindingContext as AuctionSessionPublicMinimal;
                    // MyItemsPage gets the filter mode together with the SessionID and BidderID of
                    // the session bound at the moment of the click.
                    await navigation.PushAsync(new MyItemsPage(MyItemsPage.RegistrantFilterMode.WINNING, auction.SessionID, auction.BidderID));
                }
                catch (Exception ex)
                {
                    App.GoogleAnalytics.SendException(ex);
                }
            };

            losingButton.Clicked += async (sender, e) =>
            {
                try
                {
                    AuctionSessionPublicMinimal auction = BindingContext as AuctionSessionPublicMinimal;
                    // Same as the winning handler except for the LOSING filter mode.
                    await navigation.PushAsync(new MyItemsPage(MyItemsPage.RegistrantFilterMode.LOSING, auction.SessionID, auction.BidderID));
                }
                catch (Exception ex)
                {
                    App.GoogleAnalytics.SendException(ex);
                }
            };

            wonButton.Clicked += async (sender, e) =>
            {
                try
                {
                    AuctionSessionPublicMinimal auction = BindingContext as AuctionSessionPublicMinimal;
                    // Same as the winning handler except for the WON filter mode.
                    await navigation.PushAsync(new MyItemsPage(MyItemsPage.RegistrantFilterMode.WON, auction.SessionID, auction.BidderID));
                }
                catch (Exception ex)
                {
                    App.GoogleAnalytics.SendException(ex);
                }
            };

            lostButton.Clicked += async (sender, e) =>
            {
                try
                {
                    AuctionSessionPublicMinimal auction = BindingContext as AuctionSessionPublicMinimal;
                    // Same as the winning handler except for the LOST filter mode.
                    await navigation.PushAsync(new MyItemsPage(MyItemsPage.RegistrantFilterMode.LOST, auction.SessionID, auction.BidderID));
                }
                catch (Exception ex)
                {
                    App.GoogleAnalytics.SendException(ex);
                }
            };

            biddingStatusButton.Clicked += async (s, ev) =>
            {
                try
                {
                    AuctionSessionPublicMinimal auctionSessionPublicMinimal = BindingContext as AuctionSessionPublicMinimal;
                    // Unlike the filter buttons, this passes the whole bound session object rather
                    // than its ids, so any value of the as-cast, null included, reaches the page
                    // constructor unchanged.
                    await navigation.PushAsync(new SessionItemListPage(auctionSessionPublicMinimal));
                }
                catch(Exception ex)
                {
                    App.GoogleAnalytics.SendException(ex);
                }
            };
        }
    }
}
