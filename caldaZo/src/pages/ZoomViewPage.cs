/*
 * Shows one item of a media gallery at a time, with Previous and Next buttons to step through the
 * list. The constructor builds a media area and a button row. Each click moves a shared index and
 * calls _reloadTopStack to swap the media area's content for the item at that index. Images go
 * into a zoomable wrapper, and YouTube and Vimeo items go into a WebView. Exceptions raised while
 * building the page are reported to analytics instead of being thrown.
 */
using System;
using System.Collections.Generic;
using caldaZo.components.elements;
using caldaZo.library.utility;
using caldaZo.resources;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Xamarin.Forms;

namespace caldaZo.pages {
    public class ZoomViewPage : StackLayout {
        /// <summary>
        /// Holds only the current item's view. It is cleared and refilled on each navigation, so
        /// the button row outside it is left alone.
        /// </summary>
        private StackLayout _topStack;

        /// <summary>
        /// Item types other than image, youtube or vimeo leave the area empty after the clear.
        /// </summary>
        private void _reloadTopStack(string url, MediaGalleryScroller.GalleryItemType type) {
            _topStack.Children.Clear();

            if (type == MediaGalleryScroller.GalleryItemType.image) {
                var l = new ZoomableImage {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                l.Content = new Image {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source = url
                };
                _topStack.Children.Add(l);
            } else if (type == MediaGalleryScroller.GalleryItemType.youtube||type==MediaGalleryScroller.GalleryItemType.vimeo) {

                var videoUrl = Util.GetVideoLink((int) type, url);
                var wb = new WebView {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    MinimumWidthRequest = 300,
                    WidthRequest = 300
                };
                var src = new HtmlWebViewSource {
                    Html = Util.GetVideoHtml(videoUrl, type)
                };

                // YouTube links, and Vimeo links whose computed URL contains "vimeo", load by
                // address. Other Vimeo results are shown through the HTML built above.
                if(type==MediaGalleryScroller.GalleryItemType.youtube || videoUrl.Contains("vimeo"))
                   wb.Source=videoUrl;
                else
                    wb.Source = src;

                // Outside iOS, each navigation the WebView attempts is cancelled and the video
                // link opens elsewhere. The share plugin's browser is used when it is supported,
                // otherwise the app's embedded browser service.
                if(Device.RuntimePlatform !="iOS")
                    wb.Navigating += (s, e) => {
                        if (CrossShare.IsSupported)
                            CrossShare.Current.OpenBrowser(videoUrl);
                        else
                            App.WebViewService.LaunchNativeEmbeddedBrowser(videoUrl);

                        e.Cancel = true;
                    };

                _topStack.Children.Add(wb);
            }
        }

        /// <summary>
        /// Both click handlers capture currentImageIndex and update it, so it serves as the shared
        /// position in items.
        /// </summary>
        public ZoomViewPage(List<Tuple<MediaGalleryScroller.GalleryItemType, string>> items, int currentImageIndex) {
            _topStack = new StackLayout {HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand};

            try {
                _reloadTopStack(items[currentImageIndex].Item2, items[currentImageIndex].Item1);


                var prev = new Button {Text = "Previous"};
                prev.BackgroundColor = Color.FromHex(Constants.Color_Green);
                prev.FontSize = 14;
                prev.TextColor = Color.White;
                prev.Margin = new Thickness(0, 10, 0, 0);
                prev.HorizontalOptions = LayoutOptions.CenterAndExpand;
                prev.WidthRequest = 100;
                prev.CornerRadius = 10;

                var next = new Button {Text = "Next"};
                next.BackgroundColor = Color.FromHex(Constants.Color_Green);
                next.FontSize = 14;
                next.TextColor = Color.White;
                next.Margin = new Thickness(0, 10, 0, 0);
                next.HorizontalOptions = LayoutOptions.CenterAndExpand;
                next.WidthRequest = 100;
                next.CornerRadius = 10;

                // The index moves before the reload. Example with three items at index 1: a click
                // goes to 0, loads item 0, disables Previous, and enables Next because 0 is less
                // than 2. Once Previous is disabled at 0, the index cannot go below zero.
                prev.Clicked += (sender, e) => {
                    currentImageIndex--;
                    _reloadTopStack(items[currentImageIndex].Item2, items[currentImageIndex].Item1);

                    if (currentImageIndex == 0) {
                        prev.IsEnabled = false;
                        prev.BackgroundColor = Color.LightGray;
                        prev.TextColor = Color.Default;
                    }

                    if (currentImageIndex < items.Count - 1) {
                        next.IsEnabled = true;
                        next.BackgroundColor = Color.ForestGreen;
                        next.TextColor = Color.White;
                    }
                };

                // Works like Previous in the other direction. At the last index Next is disabled,
                // which keeps the index within items.
                next.Clicked += (sender, e) => {
                    currentImageIndex++;
                    _reloadTopStack(items[currentImageIndex].Item2, items[currentImageIndex].Item1);

                    if (currentImageIndex > 0) {
                        prev.IsEnabled = true;
                        prev.BackgroundColor = Color.ForestGreen;
                        prev.TextColor = Color.White;
                    }

                    if (currentImageIndex == items.Count - 1) {
                        next.IsEnabled = false;
                        next.BackgroundColor = Color.LightGray;
                        next.TextColor = Color.Default;
                    }
                };

                // Sets the starting button state. With a single item, both buttons start disabled.
                if (currentImageIndex == 0) {
                    prev.IsEnabled = false;
                    prev.BackgroundColor = Color.LightGray;
                }

                if (currentImageIndex == items.Count - 1) {
                    next.IsEnabled = false;
                    next.BackgroundColor = Color.LightGray;
                }
                // The media area sits above the button row. Both are added only if every earlier
                // step succeeded.
                Children.Add(_topStack);
                Children.Add(new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Children = {prev,next},
                    HorizontalOptions=LayoutOptions.Center,
                    Margin=new Thickness(0,5,0,15)
                });
            } catch (Exception ex) {
                // If items is empty or the index is out of range, the first lookup throws, nothing
                // is added, and the page stays blank.
                App.GoogleAnalytics.SendException(ex);
            }
        }
    }
}
