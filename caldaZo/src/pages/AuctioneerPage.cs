/*
 * Shows one auctioneer's details page, loaded from the common API by the ID given to the
 * constructor. The constructor shows a running spinner and adds a menu toolbar item. Each time the
 * page appears, OnAppearing makes the shared stack layout the content again and starts
 * RefreshData. RefreshData awaits LoadData's HTTP GET and JSON deserialisation, then either
 * rebuilds the layout with image, address, phone, description and a contact button, or replaces
 * the content with an ErrorView. Exceptions in both steps are sent to Google Analytics and not
 * rethrown.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using caldaZo.components.views;
using caldaZo.resources;
using Newtonsoft.Json;
using caldaZo.library.models.pub;
using caldaZo.pages;
using caldaZo.library.logic;

namespace caldaZo.pages
{
    /// <summary>
    /// Pairs a list of ItemListerPublic with an int count, both as plain get/set properties.
    /// </summary>
    class BookmarkedItemsObj
    {
        public List<ItemListerPublic> bookmarkedItems { get; set; }
        public int availableItemsCount { get; set; }
    }


    public class AuctioneerPage : ContentPageExtendedView
	{
        /// <summary>
        /// Set once by the constructor and substituted into the request URL on every refresh.
        /// </summary>
        private int _auctioneerID;
        
        /// <summary>
        /// Created already running; LoadData only toggles its visibility, and RefreshData re-adds
        /// it after clearing so it stays the layout's first child.
        /// </summary>
        ActivityIndicator activityIndicator = new ActivityIndicator { IsRunning = true };
        /// <summary>
        /// Kept for the page's lifetime and refilled on each refresh, so OnAppearing can restore it
        /// as Content after the error path has replaced it.
        /// </summary>
        StackLayout mainStacklayout = new StackLayout();

        public AuctioneerPage (int auctioneerID)
		{
            _auctioneerID = auctioneerID;

            BackgroundColor = Color.White;
            
            mainStacklayout.Children.Add(activityIndicator);

            Content = mainStacklayout;

            // The cast assumes the application's main page is a MainPage; any other main page type
            // makes the tap throw an InvalidCastException.
            ToolbarItems.Add(new ToolbarItem("Menu", "", () =>
            {
                ((MainPage)Application.Current.MainPage).IsPresented = true;
            }, ToolbarItemOrder.Default, 0));
        }

        /// <summary>
        /// Returns the deserialised auctioneer, or null for a non-success status or any exception,
        /// so the caller handles both failures through the same null check.
        /// </summary>
        private async Task<AuctioneerPublic> LoadData()
        {
            try
            {
                activityIndicator.IsVisible = true;

                // The "{{auctioneerID}}" placeholder in the endpoint template is replaced with the
                // ID's decimal text, so ID 42 puts "42" at that spot before the common API base is
                // prefixed.
                var response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Auctioneer_GetDetails.Replace("{{auctioneerID}}", _auctioneerID.ToString()));

                // Placed before the status check so the spinner is hidden for both success and
                // failure responses.
                activityIndicator.IsVisible = false;

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<AuctioneerPublic>(await response.Content.ReadAsStringAsync());
                }
                
                return null;
            }
            catch (Exception ex)
            {
                // Reports the exception and falls back to null, so the caller shows the ErrorView.
                App.GoogleAnalytics.SendException(ex);
                return null;
            }
        }

        /// <summary>
        /// Declared async void, so OnAppearing cannot await it or see its errors; the outer catch
        /// keeps a failure during view building from escaping unhandled.
        /// </summary>
        private async void RefreshData()
        {
            try
            {
                var auctioneer = await LoadData();

                if (auctioneer != null)
                {
                    Title = auctioneer.Name;
                    BackgroundColor = Color.White;

                    // A new button is made on each successful refresh, and its handler captures
                    // this load's auctioneer, so navigation uses that load's name and ID.
                    Button ContactAuctioneerButton = new Button { Text = "Contact Auctioneer" };
                    ContactAuctioneerButton.BackgroundColor = Color.FromHex(Constants.Color_Blue);
                    ContactAuctioneerButton.TextColor = Color.White;
                    ContactAuctioneerButton.HorizontalOptions = LayoutOptions.Center;
                    ContactAuctioneerButton.FontSize = 12;
                    ContactAuctioneerButton.Margin = new Thickness(0, 15);
                    ContactAuctioneerButton.WidthRequest = 250;
					ContactAuctioneerButton.FontFamily = Constants.FontFamily;
					ContactAuctioneerButton.CornerRadius = 10;

					ContactAuctioneerButton.Clicked += async (sender, e) =>
                    {
                        await Navigation.PushAsync(new ContactAuctioneerPage(auctioneer.Name, auctioneer.AuctioneerID));
                    };

                    // Clearing first keeps repeated appearances from stacking a second scroll view
                    // under the old one; the spinner is then added back ahead of the new content.
                    mainStacklayout.Children.Clear();
                    mainStacklayout.Children.Add(activityIndicator);

                    mainStacklayout.Children.Add(new ScrollView { Content =
                        new StackLayout
                        {
                            Margin = 5,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Children =
                            {
                                new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    VerticalOptions = LayoutOptions.CenterAndExpand,
                                    Children =
                                    {
                                        new Image
                                        {
                                            // Both the "{{aeid}}" and "{{UrlMedia}}" placeholders
                                            // are replaced, giving the large image URL for this
                                            // auctioneer under the configured media base.
                                            Source = Endpoints.Url_AuctioneerImageLarge.Replace("{{aeid}}", auctioneer.AuctioneerID.ToString()).Replace("{{UrlMedia}}", caldaZo.library.logic.Settings.UrlMedia),
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            VerticalOptions = LayoutOptions.FillAndExpand,
                                            Aspect = Aspect.AspectFill,
                                            Margin = new Thickness(0, 20, 0, 0)
                                        },
                                    }
                                },
                                new Label
                                {
                                    Text ="Address",
                                    FontAttributes = FontAttributes.Bold,
                                    Margin = new Thickness(0, 10, 0, 5),
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                    FontFamily = Constants.FontFamily
                                },
                                new Label
                                {
                                    Text = auctioneer.Address + ",",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
									FontFamily = Constants.FontFamily
								},
                                new Label
                                {
                                    Text = auctioneer.City + ", " + auctioneer.Province + ",",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
									FontFamily = Constants.FontFamily
								},
                                new Label
                                {
                                    Text = auctioneer.PostalCode + ", " + auctioneer.Country,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
									FontFamily = Constants.FontFamily
								},
                                new Label
                                {
                                    Text ="Phone Number",
                                    FontAttributes = FontAttributes.Bold,
                                    Margin = new Thickness(0, 10, 0, 5),
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                    FontFamily = Constants.FontFamily
                                },
                                new Label
                                {
                                    Text = auctioneer.Phone,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
									FontFamily = Constants.FontFamily
								},
                                new Label
                                {
                                    Text ="About Auctioneer",
                                    FontAttributes = FontAttributes.Bold,
                                    Margin = new Thickness(0, 10, 0, 5),
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                    FontFamily = Constants.FontFamily
                                },
                                new Label
                                {
                                    Text = auctioneer.Description,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
									FontFamily = Constants.FontFamily
								},
                                ContactAuctioneerButton,
                            }
                        }});
                }
                else
                {
                    // Replaces the page content rather than the layout, leaving mainStacklayout
                    // intact for the next OnAppearing to restore.
                    Content = new ErrorView(this);
                }
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
            }
        }

        /// <summary>
        /// Runs on every appearance, including a return from ContactAuctioneerPage, so the details
        /// are fetched again each time the page is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            Content = mainStacklayout;

            RefreshData();
        }


    }
}
