/*
 * Defines a list cell and an error view for the auction screens. AuctionSessionCell binds its
 * labels, image and status button to named properties of whatever item the list assigns as its
 * BindingContext. When its button is clicked, it pushes a session item page for that item onto the
 * navigation stack it was given. ContentPageExtendedView exposes Retry, which reruns the page's
 * OnAppearing, and ErrorView's Retry button calls it so the page that showed the error loads
 * again. Exceptions during setup and in handlers are reported through App.GoogleAnalytics and are
 * not rethrown.
 */
using System;
using caldaZo.library.models.pub;
using caldaZo.library.services;
using caldaZo.library.utility;
using caldaZo.resources;
using caldaZo.components.elements;
using Xamarin.Forms;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using System.Net.Http;
using caldaZo.components.views;
using caldaZo.library.models.pub.filters;

namespace caldaZo.components.views
{
    public class AuctionSessionCell : ViewCell
    {
        /// <summary>
        /// The navigation stack is kept from the constructor so the click handler can push pages
        /// later.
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
            stack = new StackLayout() { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 5) };
            // Downloaded images are cached for 60 minutes, and a failed load is retried up to 3
            // times, 500 ms apart.
            cachedImage = new CachedImage() { WidthRequest = 75, HeightRequest = 75, CacheDuration = TimeSpan.FromMinutes(60), RetryCount = 3, RetryDelay = 500 };
            auctionTitleLabel = new Label() { FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, FontFamily = Constants.FontFamily, WidthRequest = 300 };
            datetimeLabel = new Label() { FontSize = 13, HorizontalTextAlignment = TextAlignment.Start, TextColor = Color.LightGray, FontFamily = Constants.FontFamily, WidthRequest = 150 };
            biddingStatusButton = new Button() { FontSize = 12, CornerRadius = 10, TextColor = Color.White, WidthRequest = 150, HorizontalOptions = LayoutOptions.End, FontFamily = Constants.FontFamily };
            sessionLabel = new Label() { FontSize = 13, HorizontalTextAlignment = TextAlignment.Start, TextColor = Color.FromHex(Constants.Color_Blue), FontFamily = Constants.FontFamily, WidthRequest = 150, HorizontalOptions = LayoutOptions.CenterAndExpand };

            // Every control is created before init runs, so binding, layout and gesture setup all
            // find them non-null.
            init(navigation);
        }
        void init(INavigation navigation)
        {
            // A failure in any setup step is logged and swallowed. Any steps after the failing one
            // are skipped, but the cell itself is still created.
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
        void configBindings()
        {
            // Each path is a property name on the bound item. If a name does not match, no error
            // is raised and the control keeps its default value.
            auctionTitleLabel.SetBinding(Label.TextProperty, "AuctionTitle");
            biddingStatusButton.SetBinding(Button.TextProperty, "BiddingStatusLabel");
            biddingStatusButton.SetBinding(VisualElement.BackgroundColorProperty, "BiddingStatusColor");
            datetimeLabel.SetBinding(Label.TextProperty, "BiddingDateTime");
            sessionLabel.SetBinding(Label.TextProperty, "SessionTitle");
            cachedImage.SetBinding(CachedImage.SourceProperty, "ImageUrl");
        }
        /// <summary>
        /// The layout is the title on top, then a row holding the image beside a column of date,
        /// session and status, then a separator.
        /// </summary>
        void buildUIElements()
        {
            stack.Children.Add(auctionTitleLabel);

            StackLayout informationStack = new StackLayout()
            {
                Children =
                {
                    datetimeLabel,
                    sessionLabel,
                    biddingStatusButton,
                },
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            // The image sits in its own light-gray stack with 1 unit of padding, so the gray shows
            // as a thin border around the image.
            StackLayout siStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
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
                    informationStack
                },
                HorizontalOptions = LayoutOptions.Center
            };

            stack.Children.Add(siStack);

            stack.Children.Add(new Separator(275, 10));

            // Assigning View is what makes the cell display anything, and it happens only after
            // all children have been added.
            View = stack;
        }
        void configGestures()
        {
            biddingStatusButton.Clicked += async (s, ev) =>
            {
                try
                {
                    // BindingContext is read at click time, so the cell uses whichever item it is
                    // bound to at that moment. The as-cast gives null when that item is not an
                    // AuctionSessionPublicMinimal.
                    AuctionSessionPublicMinimal minimal = BindingContext as AuctionSessionPublicMinimal;
                    await navigation.PushAsync(new SessionItemListPage(minimal));
                }
                catch (Exception e)
                {
                    // Failures from building or pushing the page are logged here and do not escape
                    // the async event handler.
                    App.GoogleAnalytics.SendException(e);
                }
            };
        }
    }

    public class ContentPageExtendedView : ContentPage
    {
        public ContentPageExtendedView() { }
        /// <summary>
        /// Retry calls OnAppearing directly, so a subclass that loads its data there reloads it
        /// without the page being shown again.
        /// </summary>
        public void Retry()
        {
            OnAppearing();
        }
    }

    public class ErrorView : StackLayout
    {
        /// <summary>
        /// The Retry button forwards to parent.Retry, which reruns that page's OnAppearing.
        /// </summary>
        public ErrorView(ContentPageExtendedView parent)
        {
            try
            {

                VerticalOptions = LayoutOptions.CenterAndExpand;
                HorizontalOptions = LayoutOptions.CenterAndExpand;

                Button retryButton = new Button()
                {
                    Text = "Retry"
                };
                retryButton.Clicked += (sender, e) =>
                {
                    parent.Retry();
                };

                // The connectivity hint is decided once, when the view is built. The third span is
                // empty when a connection is present and otherwise adds a line asking the user to
                // connect, and the last span adds a trailing newline above the button.
                Children.Add(new Label()
                {
                    FormattedText = new FormattedString()
                    {
                        Spans =
                        {
                            new Span() { Text = AppResources.GeneralUnknownErrorMessage, FontAttributes = FontAttributes.Bold, TextColor = Color.Black},
                            new Span() { Text = "\nThis error has been logged and will be reviewed." , FontSize = 12, TextColor = Color.Black},
                            new Span() { Text = Util.IsConnectedToInternet() ? "" : "\n\nPlease ensure you are connected to the internet." , TextColor = Color.Black},
                            new Span() { Text = "\n"},
                        }
                    },
                    HorizontalTextAlignment = TextAlignment.Center
                });

                Children.Add(retryButton);

                // A margin of 10 is applied on all four sides.
                Margin = 10;
            }
            catch (Exception e)
            {
                App.GoogleAnalytics.SendException(e);
            }
        }
    }
}
