/*
 * Fetches one auctioneer's public details from the common API each time the page appears, and
 * shows them. OnAppearing puts the shared stack layout back as the page content and starts
 * RefreshData. RefreshData awaits LoadData for the HTTP request and JSON parsing, then rebuilds
 * the stack's children from the result, or swaps in an error view when nothing usable came back.
 * The activity indicator field is shared: LoadData toggles its visibility, and RefreshData keeps
 * it as the stack's first child whenever it rebuilds.
 */
using caldaZo.Common.components.views;
using caldaZo.Common.library.logic;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
    public class AuctioneerPage : ContentPageExtendedView
    {
        /// <summary>
        /// Set once in the constructor and put into the details endpoint on every load.
        /// </summary>
        int _auctioneerID = 0;
        /// <summary>
        /// Kept as a field so it survives RefreshData clearing the stack; LoadData makes it visible
        /// only while the request is pending.
        /// </summary>
        ActivityIndicator _activityIndicator = new ActivityIndicator { IsRunning = true };
        StackLayout _mainStacklayout = new StackLayout();

        public AuctioneerPage(int auctioneerID)
        {
            _auctioneerID = auctioneerID;

            BackgroundColor = Color.White;

            _mainStacklayout.Children.Add(_activityIndicator);

            this.Content = _mainStacklayout;

            // Opens the menu of the app's MainPage; the cast requires MainPage to be the
            // application's root page.
            var toolbarItem = new ToolbarItem("Menu", "", () =>
            {
                ((MainPage)App.Current.MainPage).IsPresented = true;
            });
            ToolbarItems.Add(toolbarItem);
        }


        /// <summary>
        /// Returns the deserialized auctioneer. It returns null when the response status is not
        /// successful, or when any exception is thrown, in which case the exception is first
        /// reported to analytics; RefreshData treats null as failure.
        /// </summary>
        private async Task<AuctioneerPublic> LoadData()
        {
            try
            {
                _activityIndicator.IsVisible = true;
                // The endpoint template's {{auctioneerID}} placeholder takes the stored ID (ID 42
                // puts 42 in its place), and no request body is sent.
                var res = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Auctioneer_GetDetails.Replace("{{auctioneerID}}", _auctioneerID.ToString()), null);
                _activityIndicator.IsVisible = false;

                if (res.IsSuccessStatusCode)
                    return JsonConvert.DeserializeObject<AuctioneerPublic>(await res.Content.ReadAsStringAsync());
                else
                    return null;
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                return null;
            }
        }

        /// <summary>
        /// Declared async void so OnAppearing can start it without awaiting; exceptions are caught
        /// and reported here because one escaping an async void method would not reach a caller.
        /// </summary>
        async void RefreshData()
        {
            try
            {
                var auctioneer = await LoadData();

                // A null result covers every failure LoadData can have and is handled by the else
                // branch.
                if (auctioneer != null)
                {
                    this.Title = auctioneer.Name;

                    this.BackgroundColor = Color.White;

                    Button contactAuctioneerButton = new Button
                    {
                        Text = "Contact Auctioneer",
                        BackgroundColor = Color.FromHex(Constants.Color_Blue),
                        TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.Center,
                        FontSize = 12,
                        Margin = new Thickness(0, 15),
                        WidthRequest = 250,
                        FontFamily = Constants.FontFamily,
                        CornerRadius = 10
                    };

                    // The handler captures this auctioneer's name and ID, so the contact page
                    // targets the record that was shown when the button was built.
                    contactAuctioneerButton.Clicked += async (sender, e) =>
                    {
                        await Navigation.PushAsync(new ContactAuctioneerPage(auctioneer.Name, auctioneer.AuctioneerID));
                    };

                    // Clearing first stops repeated appearances from adding a second copy of the
                    // details below the first; the indicator is re-added so the next LoadData can
                    // show it at the top.
                    _mainStacklayout.Children.Clear();
                    _mainStacklayout.Children.Add(_activityIndicator);

                    _mainStacklayout.Children.Add(new ScrollView
                    {
                        Content = new StackLayout
                        {
                            Margin = new Thickness(5.0),
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Children = {
                                new StackLayout
                                {
                                    Children = {
                                        new Image
                                        {
                                            // Both placeholders in the image URL template are
                                            // filled: {{aeid}} with the auctioneer ID as text and
                                            // {{UrlMedia}} with the configured media base.
                                            Source = Endpoints.Url_AuctioneerImageLarge.Replace("{{aeid}}", auctioneer.AuctioneerID + "").Replace("{{UrlMedia}}", library.logic.Settings.UrlMedia),
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            VerticalOptions = LayoutOptions.FillAndExpand,
                                            Margin = new Thickness(0.0, 20.0, 0.0, 0.0),
                                            Aspect = Aspect.AspectFit
                                        }
                                    },
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    VerticalOptions = LayoutOptions.CenterAndExpand
                                },
                                 new Label { Text = "Address", FontAttributes = FontAttributes.Bold, Margin = new Thickness(0.0, 10.0, 0.0, 5.0), HorizontalTextAlignment = TextAlignment.Center, FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14, FontFamily = Constants.FontFamily },
                                  new Label { Text = auctioneer.Address + ",", HorizontalTextAlignment = TextAlignment.Center, FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14, FontFamily = Constants.FontFamily },
                                  new Label { Text = auctioneer.City + ", " + auctioneer.Province + ",", HorizontalTextAlignment = TextAlignment.Center, FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14, FontFamily = Constants.FontFamily  },
                                  new Label { Text = auctioneer.PostalCode + ", " + auctioneer.Country, HorizontalTextAlignment = TextAlignment.Center, FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14, FontFamily = Constants.FontFamily  },
                                  new Label { Text = "Phone Number", FontAttributes = FontAttributes.Bold, Margin = new Thickness(0.0, 10.0, 0.0, 5.0), HorizontalTextAlignment = TextAlignment.Center, FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14, FontFamily = Constants.FontFamily  },
                                  new Label { Text =auctioneer.Phone, HorizontalTextAlignment = TextAlignment.Center, FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14, FontFamily = Constants.FontFamily  },
                                  new Label { Text = "About Auctioneer", FontAttributes = FontAttributes.Bold, Margin = new Thickness(0.0, 10.0, 0.0, 5.0), HorizontalTextAlignment = TextAlignment.Center, FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14, FontFamily = Constants.FontFamily  },
                                  new Label { Text = auctioneer.Description, HorizontalTextAlignment = TextAlignment.Center, FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14, FontFamily = Constants.FontFamily  },
                                  contactAuctioneerButton
                                }
                            }
                    });
                }
                else
                {
                    // Replaces the whole page content; the next OnAppearing restores the stack and
                    // tries again.
                    this.Content = new ErrorView(this);
                }
            }

            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
            }

        }

        protected override void OnAppearing()
        {
            // Resetting the content here undoes an ErrorView left by an earlier failed refresh
            // before loading again.
            this.Content = _mainStacklayout;
            RefreshData();
        }
    }
}
