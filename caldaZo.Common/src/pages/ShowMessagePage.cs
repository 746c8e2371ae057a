/*
 * Builds a white page with a bold header label and a body label in a padded stack inside a
 * ScrollView, plus a Menu toolbar item. When a session ID is supplied, it adds a live-bidding
 * button and an explanatory label. The button logs an analytics event, awaits a login or
 * re-authentication, then fills a URL template from settings and opens it. Any exception while
 * building the page goes to analytics instead of propagating.
 */
using caldaZo.Common.library.logic;
using caldaZo.Common.library.utility;
using caldaZo.Common.resources;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
    public class ShowMessagePage : ContentPage
    {
        public ShowMessagePage(string title, string headerMesage, string bodyMessage, int? sessionID = null)
        {
            try
            {
                this.Title = title;

                this.BackgroundColor = Color.White;

                // Sets IsPresented on the app's MainPage when tapped, so the current main page
                // must be a MainPage.
                ToolbarItems.Add(new ToolbarItem("Menu", "", (() =>
                {
                    ((MainPage)Application.Current.MainPage).IsPresented = true;
                })));

                Button button = new Button { Text = "Go Back" };
                button.Clicked += async (sender, e) =>
                {
                    await this.Navigation.PopAsync();
                };

               
                StackLayout scrollerStack = new StackLayout
                {
                    Padding = new Thickness(30, 30, 30, 30)
                };

                scrollerStack.Children.Add(new Label { Text = headerMesage, FontAttributes = FontAttributes.Bold });

                scrollerStack.Children.Add(new Label { Text = bodyMessage });

                if(sessionID != null)
                {
                    Button launchLiveAuctionButton = new Button { Text = "Watch Live Bidding" };
                    launchLiveAuctionButton.Clicked += async (sender, e) =>
                    {
                        App.GoogleAnalytics.SendEvent("Item Page - Launched Live Bidding", new Dictionary<string, string> { { "Username", Settings.LoginUsername }, { "SessionID", sessionID.ToString() } });

                        // Awaited before the URL is built, so the settings values substituted
                        // below are read after the login call finishes.
                        await Api.LoginOrReAuth();

                        // Each placeholder is replaced in turn; for session 42, {{sessionID}}
                        // becomes "42". Without share support, the same URL goes to the embedded
                        // browser service.
                        if (CrossShare.IsSupported == true)
                            await CrossShare.Current.OpenBrowser(Endpoints.Url_LoginAndRedirectLiveBidding.Replace("{{registrantID}}", Settings.LoginID).Replace("{{token}}", Settings.TransferToken).Replace("{{sessionID}}", sessionID.ToString()).Replace("{{UrlRoot}}", Settings.UrlRoot).Replace("{{UrlRootClean}}", Util.CleanUrl(Settings.UrlRoot)));
                        else
                            App.WebViewService.LaunchNativeEmbeddedBrowser(Endpoints.Url_LoginAndRedirectLiveBidding.Replace("{{registrantID}}", Settings.LoginID).Replace("{{token}}", Settings.TransferToken).Replace("{{sessionID}}", sessionID.ToString()).Replace("{{UrlRoot}}", Settings.UrlRoot).Replace("{{UrlRootClean}}", Util.CleanUrl(Settings.UrlRoot)));
                    };
                    scrollerStack.Children.Add(launchLiveAuctionButton);

                    scrollerStack.Children.Add(new Label { Text = "\"Watching\" the live auction allows you to follow the live bidding, but you can't place bids. To place bids you must be signed-in and approved to bid in this auction." });
                }

                this.Content = new ScrollView { Content = scrollerStack };
            }
            catch (Exception ex)
            {
                // Errors raised later inside the click handlers run outside this try and are not
                // caught here.
                App.GoogleAnalytics.SendException(ex);
            }
        }
    }
}
