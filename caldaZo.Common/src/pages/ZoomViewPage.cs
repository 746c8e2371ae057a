/*
 * Builds a viewer for a list of gallery items that shows one item at a time above a row of
 * Previous and Next buttons. The constructor's starting index is captured by both button handlers,
 * so they share one position. Each click moves that position and calls _reloadTopStack, which
 * empties the top area and rebuilds it as a zoomable image or an embedded video WebView, depending
 * on the item type. Any type other than image, youtube or vimeo leaves the area empty.
 */
using System;
using System.Collections.Generic;
using caldaZo.Common.components.elements;
using caldaZo.Common.library.utility;
using caldaZo.Common.resources;
using Plugin.Share;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Share.Abstractions;

namespace caldaZo.Common.pages
{
    public class ZoomViewPage : StackLayout
    {

        /// <summary>
        /// Holds the one item on screen. It is created once in the constructor, and its children
        /// are replaced on every move.
        /// </summary>
        StackLayout _topStack;

        /// <summary>
        /// Clears the old item first so the stack never holds more than one image or video; type
        /// decides how url is rendered.
        /// </summary>
        void _reloadTopStack(string url, MediaGalleryScroller.GalleryItemType type)
        {
            _topStack.Children.Clear();
            
            if (type == MediaGalleryScroller.GalleryItemType.image)
            {
                ZoomableImage image = new ZoomableImage()
                {
                    Content = new Image()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Aspect = Aspect.AspectFit,
                        Source = url
                    },
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                
                _topStack.Children.Add(image);
            }
            else if (type == MediaGalleryScroller.GalleryItemType.youtube || type == MediaGalleryScroller.GalleryItemType.vimeo)
            {
                // The enum is cast to int, so the numeric values of GalleryItemType are what
                // Util.GetVideoLink receives.
                string videoUrl =  Util.GetVideoLink( (int) type, url );

                var videoEmbed = new WebView ()
                { 
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    MinimumWidthRequest = 300,
                    WidthRequest = 300
                };
                
                // The HTML source is built for every video, but it is used only when the branch
                // below does not load the URL directly.
                var html = new HtmlWebViewSource ()
                {
                    Html = Util.GetVideoHtml( videoUrl, type )
                };
                
                // YouTube items, and any resolved link containing "vimeo", load as a plain URL.
                // Remaining vimeo items fall back to the generated HTML.
                if( type == MediaGalleryScroller.GalleryItemType.youtube  ||   videoUrl.Contains( "vimeo" ) )
                {
                    videoEmbed.Source = videoUrl;
                }
                else
                {
                    videoEmbed.Source = html;
                }

                // Outside iOS, every navigation the WebView attempts is cancelled. The video URL
                // opens externally instead, through the share plugin's browser when it is
                // supported and otherwise through the app's embedded browser service.
                if (Device.RuntimePlatform != "iOS")
                    videoEmbed.Navigating += (s, e) =>
                    {
                        if (CrossShare.IsSupported)
                            CrossShare.Current.OpenBrowser(videoUrl);
                        else
                            App.WebViewService.LaunchNativeEmbeddedBrowser(videoUrl);
                        e.Cancel = true;
                    };

                _topStack.Children.Add(videoEmbed);
            }
        }

        public ZoomViewPage (List<Tuple<MediaGalleryScroller.GalleryItemType, string>> items, int currentImageIndex)
        {
            _topStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            
            // An empty list or out-of-range index throws before any child is added, so the
            // exception goes to analytics and the page stays blank.
            try
            {

                _reloadTopStack(items[currentImageIndex].Item2, items[currentImageIndex].Item1);
                
                Button prev = new Button()
                {
                    Text = "Previous",
                    BackgroundColor = Color.FromHex(Constants.Color_Green),
                    FontSize = 14,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 100,
                    CornerRadius=10
                    
                };

                Button next = new Button()
                {
                    Text = "Next",
                    BackgroundColor = Color.FromHex(Constants.Color_Green),
                    FontSize = 14,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 100,
                    CornerRadius=10
                };

                // Both handlers read and write the same captured currentImageIndex. For example,
                // with three items at index 2, Previous moves to 1, stays enabled, and re-enables
                // Next.
                prev.Clicked += (object sender, EventArgs e) =>
                {
                    // The pre-decrement happens before the second indexer is read, so Item2 and
                    // Item1 come from the same item.
                    _reloadTopStack(items[--currentImageIndex].Item2, items[currentImageIndex].Item1);
                    if (currentImageIndex == 0)
                    {
                        prev.IsEnabled = false;
                        prev.BackgroundColor = Color.LightGray;
                        prev.TextColor = Color.Default;
                    }

                    if (currentImageIndex < items.Count - 1)
                    {
                        next.IsEnabled = true;
                        next.BackgroundColor = Color.ForestGreen;
                        next.TextColor = Color.White;
                    }
                };

                next.Clicked += (object sender, EventArgs e) =>
                {
                    // The pre-increment happens before the second indexer is read, so both values
                    // come from the new item. Moving from 1 to 2 of three items disables Next.
                    _reloadTopStack(items[++currentImageIndex].Item2, items[currentImageIndex].Item1);
                    if (currentImageIndex > 0)
                    {
                        prev.IsEnabled = true;
                        prev.BackgroundColor = Color.ForestGreen;
                        prev.TextColor = Color.White;
                    }
                    if (currentImageIndex == items.Count - 1)
                    {
                        next.IsEnabled = false;                        
                        next.BackgroundColor = Color.LightGray;
                        next.TextColor = Color.Default;
                    }
                };

                // Sets the starting state. With a single item, both buttons start disabled. Unlike
                // the click handlers, this step leaves the text colour as it is.
                if (currentImageIndex == 0)
                {
                    prev.IsEnabled = false;
                    prev.BackgroundColor = Color.LightGray;
                }
                if (currentImageIndex == items.Count - 1)
                {
                    next.IsEnabled = false;
                    next.BackgroundColor = Color.LightGray;
                }

                // The item area is added above the button row, which is centred beneath it.
                Children.Add(_topStack);
                Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { prev, next },
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 5, 0, 15)
                });
            }
            catch (Exception e)
            {
                App.GoogleAnalytics.SendException(e);
            }
        }
    }
}
