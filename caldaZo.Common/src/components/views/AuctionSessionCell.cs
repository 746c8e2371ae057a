/*
 * Builds a list cell for an auction session: a bold title above a row with a bordered thumbnail on
 * the left and date, session title and a colored status button stacked on the right. The
 * constructor creates every control. init then stores the navigation, binds each control to a
 * property path on the cell's BindingContext, assembles the layout into View and hooks up the
 * button. Tapping the button pushes a SessionItemListPage for the session the cell is bound to at
 * that moment. Failures in setup and in the click handler are reported through App.GoogleAnalytics
 * instead of being thrown.
 */
using System;
using caldaZo.Common.components.elements;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.resources;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace caldaZo.Common.components.views
{
    public class AuctionSessionCell : Xamarin.Forms.ViewCell
    {
        /// <summary>
        /// Kept from the constructor because the button's click handler runs later and needs it to
        /// push the next page.
        /// </summary>
        INavigation navigation;

        StackLayout stack;
        CachedImage cachedImage;
        Label auctionTitleLabel;
        Label datetimeLabel;
        Button biddingStatusButton;
        Label sessionLabel;

        public AuctionSessionCell(INavigation navigation)
        {
            stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 5)
            };

            // Thumbnail downloads are cached for an hour and retried up to three times, 500 ms
            // apart, before giving up.
            cachedImage = new CachedImage
            {
                WidthRequest = 75,
                HeightRequest = 75,
                CacheDuration = TimeSpan.FromMinutes(60),
                RetryCount = 3,
                RetryDelay = 500
            };

            // Title size is 13 on iOS and 14 on every other platform.
            auctionTitleLabel = new Label
            {
                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                FontAttributes = FontAttributes.Bold,
                WidthRequest = 300,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Constants.FontFamily
            };

            datetimeLabel = new Label
            {
                FontSize = 13,
                WidthRequest = 150,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.LightGray,
                FontFamily = Constants.FontFamily
            };

            biddingStatusButton = new Button
            {
                FontSize = 12,
                WidthRequest = 150,
                CornerRadius = 10,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.White,
                FontFamily = Constants.FontFamily
            };

            sessionLabel = new Label
            {
                FontSize = 13,
                WidthRequest = 150,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor =  Color.FromHex(Constants.Color_Blue),
                FontFamily = Constants.FontFamily
            };

            // init runs last because configBindings and buildUIElements use every control created
            // above.
            init(navigation);
        }

        void init(INavigation navigation)
        {
            // Any failure during setup is reported and swallowed, so the cell may be left without
            // a View rather than breaking the list that hosts it.
            try
            {
                this.navigation = navigation;

                configBindings();
                buildUIElements();
                configGestures();
            }
            catch (Exception e)
            {
                App.GoogleAnalytics.SendException(e);
            }
        }

        /// <summary>
        /// Paths are resolved against whatever BindingContext the cell is given, so the displayed
        /// values follow the item when the cell is reused for another one.
        /// </summary>
        void configBindings()
        {
            auctionTitleLabel.SetBinding(Label.TextProperty, new Binding("AuctionTitle"));
            biddingStatusButton.SetBinding(Button.TextProperty, new Binding("BiddingStatusLabel"));
            biddingStatusButton.SetBinding(Button.BackgroundColorProperty, new Binding("BiddingStatusColor"));
            datetimeLabel.SetBinding(Label.TextProperty, new Binding("BiddingDateTime"));
            sessionLabel.SetBinding(Label.TextProperty, new Binding("SessionTitle"));
            cachedImage.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl"));
        }

        void buildUIElements()
        {   
            stack.Children.Add(auctionTitleLabel);
            // The horizontal row puts the thumbnail inside a light gray stack whose 1-unit padding
            // shows as a border, with the text column 10 units to its right.
            stack.Children.Add(new StackLayout
            {
                Children = 
                {
                    new StackLayout
                    {
                        Children =
                        {
                            cachedImage
                        },
                        BackgroundColor = Color.LightGray,
                        Padding = 1,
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
                        Margin = new Thickness(10,0,0,0),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    },
                },
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
            });
            stack.Children.Add(new Separator(275, 10));

            // View is assigned only after the stack is complete, so if an earlier step threw, View
            // stays unset.
            View = stack;
        }

        void configGestures()
        {
            biddingStatusButton.Clicked += async (object s, EventArgs ev) =>
            {
                try
                {
                    // BindingContext is read at click time rather than captured, so the page
                    // opened matches the item currently shown; the as cast yields null for a
                    // context of any other type.
                    AuctionSessionPublicMinimal auctionSession = BindingContext as AuctionSessionPublicMinimal;
                    await navigation.PushAsync(new SessionItemListPage(auctionSession));
                }
                catch (Exception e)
                {
                    // Errors are caught inside the handler because an exception escaping an async
                    // void lambda would be rethrown on the UI context instead of reaching a
                    // caller.
                    App.GoogleAnalytics.SendException(e);
                }
            };
        }
    }
}
