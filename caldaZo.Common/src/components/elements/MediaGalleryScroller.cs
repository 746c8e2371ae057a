/*
 * Builds a horizontally scrolling strip for one item: it adds a WebView player for each video or
 * YouTube media entry and an image tile for each picture. Media URLs are sorted into a list of
 * (type, url) tuples, and item photos are appended to that list, or a placeholder when there is
 * nothing to show. The list is then walked to add the image tiles. Tapping an image pushes a
 * ZoomViewPage that receives the whole tuple list and that image's index. Any exception is
 * reported to analytics, and the strip then keeps no content.
 */
using caldaZo.Common.library.models.pub;
using caldaZo.Common.library.utility;
using caldaZo.Common.pages;
using caldaZo.Common.resources;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace caldaZo.Common.components.elements
{
    public class MediaGalleryScroller : ScrollView
    {
        private StackLayout _imageStack;
        /// <summary>
        /// The numbers line up with the mediaType ints used below: 1 is youtube and 0 is video, so
        /// the int can be cast straight to this enum.
        /// </summary>
        public enum GalleryItemType
        {
            image = -1,
            youtube = 1,
            video = 0,
            vimeo = 2,
        }
        public MediaGalleryScroller(ItemPagePublic itemDetails)
        {
            try
            {
                Orientation = ScrollOrientation.Horizontal;
                _imageStack = new StackLayout();
                _imageStack.Orientation = StackOrientation.Horizontal;

                // Holds media in display order and is passed whole to ZoomViewPage, so the indexes
                // there include video entries as well as images.
                List<Tuple<GalleryItemType, string>> mediaList = new List<Tuple<GalleryItemType, string>>();
                if (itemDetails.MediaUrls != null)
                foreach (var media in itemDetails.MediaUrls)
                {
                    if (!string.IsNullOrEmpty(media.ContentType))
                    {
                        // The match is case-insensitive, so a ContentType such as "Video/MP4"
                        // counts as video.
                        if (media.ContentType.ToLower().Contains("youtube") || media.ContentType.ToLower().Contains("video"))
                        {
                            // Any type containing "youtube" gives 1 and anything else gives 0,
                            // e.g. "video/mp4" gives 0, which maps to GalleryItemType.video.
                            int mediaType = (media.ContentType.ToLower().Contains("youtube")) ? 1 : 0;

                            string videoUrl = Util.GetVideoLink(mediaType, media.URL, media.DateCreated);

                            WebView webView = new WebView()
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                MinimumWidthRequest = 300,
                                WidthRequest = 300
                            };
                            var htmlSource = new HtmlWebViewSource();
                            htmlSource.Html = Util.GetVideoHtml(videoUrl, (GalleryItemType)mediaType);
                            // On iOS, YouTube entries and URLs containing "vimeo" load the link
                            // directly. Other videos on iOS, and every video on other platforms,
                            // load the generated HTML.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                if (media.ContentType.ToLower().Contains("youtube") || videoUrl.Contains("vimeo"))
                                {
                                    webView.Source = videoUrl;
                                }
                                else
                                {
                                    webView.Source = htmlSource;
                                }
                            }
                            else
                            {
                                webView.Source = htmlSource;
                                // Every navigation attempt in this WebView is cancelled and
                                // videoUrl is opened outside it instead: through the share
                                // plugin's browser when it is supported, otherwise through the
                                // app's native embedded browser.
                                webView.Navigating += (s, e) =>
                                {
                                    if (Plugin.Share.CrossShare.IsSupported)
                                        Plugin.Share.CrossShare.Current.OpenBrowser(videoUrl);
                                    else
                                        App.WebViewService.LaunchNativeEmbeddedBrowser(videoUrl);
                                    e.Cancel = true;
                                };
                            }

                            _imageStack.Children.Add(webView);

                            // The entry is recorded as youtube whatever its actual type. The image
                            // loop below skips it, so it only takes up a position in mediaList.
                            mediaList.Add(new Tuple<GalleryItemType, string>(GalleryItemType.youtube, media.URL));
                        }
                    }

                    // This check is case-sensitive, unlike the video check, so "Image/png" is not
                    // picked up here.
                    if (!string.IsNullOrEmpty(media.ContentType) && media.ContentType.Contains("image"))
                    {
                        mediaList.Add(new Tuple<GalleryItemType, string>(GalleryItemType.image, Util.GetImageUrl(media.URL, media.DateCreated)));
                    }
                }

                // Item photos are numbered from 1, so an ImageCount of 3 adds the URLs for photos
                // 1, 2 and 3 after any media entries.
                if (itemDetails.ImageCount > 0)
                {
                    for (int ii = 1; ii <= itemDetails.ImageCount; ii++)
                    {
                        mediaList.Add(new Tuple<GalleryItemType, string>(GalleryItemType.image, Util.GetImageUrl(itemDetails.AuctionID, itemDetails.ItemID, ii, itemDetails.DateUpdated)));
                    }
                }
                else
                {
                    if (itemDetails.ImageCount <= 0)
                    {
                        // The placeholder is added only when there are no item photos and no
                        // MediaUrls at all. If MediaUrls holds only videos, no placeholder is
                        // shown.
                        if (itemDetails.MediaUrls == null || itemDetails.MediaUrls.Count <= 0)
                        {
                            mediaList.Add(new Tuple<GalleryItemType, string>(GalleryItemType.image, Endpoints.Url_ItemNoImage.Replace("{{UrlMedia}}", library.logic.Settings.UrlMedia)));
                        }
                    }
                }

                foreach (var media in mediaList)
                {
                    if (media.Item1 == GalleryItemType.image)
                    {

                        var mediaImage = new Image() { Source = media.Item2 };

                        mediaImage.HorizontalOptions = LayoutOptions.FillAndExpand;
                        mediaImage.Aspect = Aspect.AspectFit;
                        mediaImage.MinimumWidthRequest = 200;
                        mediaImage.WidthRequest = 200;
                        mediaImage.GestureRecognizers.Add(new TapGestureRecognizer()
                        {
                            Command = new Command((arg) =>
                            {
                                // IndexOf compares Tuples by value, so two entries with the same
                                // type and URL both open at the first one's index.
                                Navigation.PushAsync(new ContentPage() { Content = new ZoomViewPage(mediaList, mediaList.IndexOf(media)), Title = itemDetails.Title });
                            })
                        });
                        // A 3-wide gray divider goes before every image whose position in
                        // mediaList is not 0. If the list starts with a video, the first image
                        // also gets a divider.
                        if (mediaList.IndexOf(media) > 0)
                            _imageStack.Children.Add(new StackLayout() { WidthRequest = 3, BackgroundColor = Color.LightGray, HeightRequest = 200 });
                        _imageStack.Children.Add(mediaImage);
                    }
                }

                // Assigned only after every child is built, so an exception raised earlier leaves
                // the ScrollView with no content.
                Content = _imageStack;
            }
            catch (Exception e)
            {
                App.GoogleAnalytics.SendException(e);
            }
        }
    }
}
