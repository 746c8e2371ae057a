/*
 * Builds a plain message page with a bold header and body text in a padded, scrollable stack, plus
 * a toolbar item that opens the main page's side menu. When a session ID is given, a live-bidding
 * button is added. On click it sends an analytics event, awaits re-authentication, then fills a
 * URL template from stored settings. It opens that URL in the system browser where sharing is
 * supported, or in an embedded browser otherwise. Errors during construction are reported to
 * analytics instead of being thrown.
 */
using caldaZo.library.logic;
using System;
using Xamarin.Forms;

namespace caldaZo.pages
{
    class BidResponseObj
    {
        public bool outbid { get; set; }
    }

    /// <summary>
    /// Holds an error message together with a lower and a higher decimal value.
    /// </summary>
    class BidErrorRespObj
    {
        public string error { get; set; }
        public decimal lower { get; set; }
        public decimal higher { get; set; }
    }

    public class ShowMessagePage : ContentPage
    {
        /// <summary>
        /// When sessionID is null, the live-bidding button and its explanatory note are left out.
        /// </summary>
        public ShowMessagePage(string title, string headerMesage, string bodyMessage, int? sessionID = null)
        {
            try
            {
                Title = title;
                BackgroundColor = Color.White;

                //Toolbar
                ToolbarItems.Add(new ToolbarItem("Menu", "", new Action(() =>
                {
                    ((MainPage)Application.Current.MainPage).IsPresented = true;
                }), ToolbarItemOrder.Default, 0));

                //GoBack
                Button ButtonGoBack = new Button { Text = "Go Back" };
                ButtonGoBack.Clicked += async (sender, e) =>
                {
                    await Navigation.PopAsync();
                };

                StackLayout mainStack = new StackLayout { Padding = new Thickness(30) };
                mainStack.Children.Add(new Label { Text = headerMesage, FontAttributes = FontAttributes.Bold });
                mainStack.Children.Add(new Label { Text = bodyMessage });

                if (sessionID != null)
                {
                    Button buttonWatchLiveBidding = new Button { Text = "Watch Live Bidding" };
                    // This handler runs after the constructor returns, so the surrounding try does
                    // not catch its exceptions.
                    buttonWatchLiveBidding.Clicked += async (sender, e) =>
                    {
                        App.GoogleAnalytics.SendEvent("Item Page - Launched Live Bidding", new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "Username", Settings.LoginUsername },
                            { "SessionID", sessionID.ToString() }
                        });

                        //Launch LiveBid browser
                        await Api.LoginOrReAuth(null);

                        if (Plugin.Share.CrossShare.IsSupported)
                        {
                            // Each placeholder is replaced in turn; for session 42, {{sessionID}}
                            // becomes "42". {{UrlRoot}} gets the root unchanged, while
                            // {{UrlRootClean}} gets it passed through CleanUrl.
                            await Plugin.Share.CrossShare.Current.OpenBrowser(resources.Endpoints.Url_LoginAndRedirectLiveBidding
                                .Replace("{{registrantID}}", Settings.LoginID)
                                    .Replace("{{token}}", Settings.TransferToken)
                                        .Replace("{{sessionID}}", sessionID.ToString())
                                            .Replace("{{UrlRoot}}", Settings.UrlRoot)
                                                .Replace("{{UrlRootClean}}", library.utility.Util.CleanUrl(Settings.UrlRoot)), null);
                        }
                        else
                        {
                            // The URL is built exactly as in the branch above, so the two
                            // substitution chains must be kept in step.
                            App.WebViewService.LaunchNativeEmbeddedBrowser(resources.Endpoints.Url_LoginAndRedirectLiveBidding
                                .Replace("{{registrantID}}", Settings.LoginID)
                                    .Replace("{{token}}", Settings.TransferToken)
                                        .Replace("{{sessionID}}", sessionID.ToString())
                                            .Replace("{{UrlRoot}}", Settings.UrlRoot)
                                                .Replace("{{UrlRootClean}}", library.utility.Util.CleanUrl(Settings.UrlRoot)));
                        }
                    };
                    mainStack.Children.Add(buttonWatchLiveBidding);

                    mainStack.Children.Add(new Label { Text = "\"Watching\" the live auction allows you to follow the live bidding, but you can't place bids. To place bids you must be signed-in and approved to bid in this auction." });
                }

                Content = new ScrollView { Content = mainStack };
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the page may show with only some of its
                // properties and content set.
                App.GoogleAnalytics.SendException(ex);
            }
        }
    }

}
