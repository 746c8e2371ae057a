/*
 * Shows the user's stored payment cards as a read-only list from the common API payments endpoint,
 * with a button to add a card and a delete button on each card. OnAppearing puts the root stack
 * back as the page content and calls RefreshData. RefreshData awaits LoadData and then rebuilds
 * that stack from what was loaded. LoadData passes its result through the paymentSettingsObj
 * field, not its return value; null there makes RefreshData swap the whole content for an
 * ErrorView. A confirmed delete sends a DELETE request and, on success, calls Retry.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using caldaZo.Common.components.elements;
using caldaZo.Common.components.interfaces;
using caldaZo.Common.components.views;
using caldaZo.Common.library.logic;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
    public class PaymentSettingsPage : ContentPageExtendedView
    {
        /// <summary>
        /// Re-added as the first child of the root stack on every rebuild, so LoadData can toggle
        /// it; it starts out running and visible until the first response arrives.
        /// </summary>
        private ActivityIndicator _activityIndicator = new ActivityIndicator { IsRunning = true };
        private StackLayout _mainStacklayout = new StackLayout();
        /// <summary>
        /// Written by LoadData on every path: the deserialized response, or null after a failed
        /// status or an exception. RefreshData reads it to choose between building the list and
        /// showing ErrorView.
        /// </summary>
        private PaymentSettingsObj paymentSettingsObj;
        private bool _isRefreshing;

        public PaymentSettingsPage()
        {
            Title = "Payment Settings";
            BackgroundColor = Color.White;

            _mainStacklayout.Children.Add(_activityIndicator);

            Content = _mainStacklayout;
        }

        /// <summary>
        /// Raises a property-change notification named IsRefreshing on every set, even when the
        /// value does not change.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// A new Command is created on each get; the _isRefreshing check skips the action while a
        /// refresh is flagged as running.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new Command(() =>
                {
                    if (!_isRefreshing)
                    {
                        IsRefreshing = true;

                        RefreshData();

                        IsRefreshing = false;
                    }
                });
            }
        }

        /// <summary>
        /// Returns true only when the response succeeds and deserializes to a non-null object. A
        /// failed status or an exception (which is reported) clears paymentSettingsObj and returns
        /// false.
        /// </summary>
        private async Task<bool> LoadData()
        {
            try
            {
                _activityIndicator.IsVisible = true;

                // The URL is the common API base followed by the Payments endpoint, with no query
                // string or body.
                var response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Payments);

                _activityIndicator.IsVisible = false;

                if (response.IsSuccessStatusCode)
                {
                    paymentSettingsObj = JsonConvert.DeserializeObject<PaymentSettingsObj>(await response.Content.ReadAsStringAsync());

                    // A JSON body of null deserializes to a null object, which counts as failure
                    // here just like a bad status.
                    return paymentSettingsObj != null;
                }

                // Cleared so that RefreshData does not render cards left over from an earlier
                // successful load.
                paymentSettingsObj = null;

                return false;
            }
            catch(Exception e)
            {
                App.GoogleAnalytics.SendException(e);

                paymentSettingsObj = null;

                return false;
            }
        }

        /// <summary>
        /// Because this is async void, no caller can catch its exceptions, so everything is caught
        /// and reported here. It is started from OnAppearing and from RefreshCommand without being
        /// awaited.
        /// </summary>
        private async void RefreshData()
        {
            try
            {
                // The bool result is not used; success is read from paymentSettingsObj, which
                // LoadData sets on every path.
                await LoadData();

                if (paymentSettingsObj != null)
                {
                    // Build an add new card button
                    var addCardButton = new Button
                    {
                        Text = "Add Credit Card",
                        BackgroundColor = Color.FromHex(Constants.Color_Green),
                        TextColor = Color.White,
                        Margin = new Thickness(0, 10, 0, 10),
                        WidthRequest = 250,
                        HorizontalOptions = LayoutOptions.Center,
                        CornerRadius = 10,
                        FontFamily = Constants.FontFamily
                    };
                    addCardButton.Clicked += async (sender, e) =>
                    {
                        await Navigation.PushAsync(new account.AddCardPage());
                    };

                    // The root stack is cleared and rebuilt on each refresh, so repeated
                    // appearances do not pile up duplicate buttons or lists. The indicator goes
                    // back in first to keep it at the top.
                    _mainStacklayout.Children.Clear();
                    _mainStacklayout.Children.Add(_activityIndicator);
                    _mainStacklayout.Children.Add(addCardButton);
                    _mainStacklayout.Children.Add(new Separator(50, 30));

                    var paymentMethodsStacklayout = new StackLayout();
                    // PaymentMethods is read without a null check; a response whose list is null
                    // throws here, and the outer catch then shows ErrorView.
                    if (paymentSettingsObj.PaymentMethods.Count > 0)
                    {
                        foreach (RegistrantPaymentMethodPublic pm in paymentSettingsObj.PaymentMethods)
                        {
                            var individualPMStacklayout = new StackLayout();

                            // IndexOf gives this card's position, so a separator goes before every
                            // card except the first. With three cards, separators appear before
                            // the second and the third.
                            if (paymentSettingsObj.PaymentMethods.IndexOf(pm) > 0)
                            {
                                individualPMStacklayout.Children.Add(new Separator(50, 30));
                            }

                            individualPMStacklayout.Children.Add(new BaseEntry
                            {
                                Placeholder = "Name",
                                Text = pm.FullName,
                                IsEnabled = false,
                                FontFamily = Constants.FontFamily
                            });

                            individualPMStacklayout.Children.Add(new BaseEntry
                            {
                                Placeholder = "Merchant Type(s)",
                                Text = pm.Merchant,
                                IsEnabled = false,
                                FontFamily = Constants.FontFamily
                            });

                            // An empty or whitespace-only auctioneer name is shown as All.
                            individualPMStacklayout.Children.Add(new BaseEntry
                            {
                                Placeholder = "Auctioneer",
                                Text = string.IsNullOrWhiteSpace(pm.AuctioneerName) ? "All" : pm.AuctioneerName,
                                IsEnabled = false,
                                FontFamily = Constants.FontFamily
                            });

                            individualPMStacklayout.Children.Add(new BaseEntry
                            {
                                Placeholder = "Card Type",
                                Text = pm.PaymentMethodName,
                                IsEnabled = false,
                                FontFamily = Constants.FontFamily
                            });

                            individualPMStacklayout.Children.Add(new BaseEntry
                            {
                                Placeholder = "Card Number",
                                Text = pm.CreditCardNumber,
                                IsEnabled = false,
                                FontFamily = Constants.FontFamily
                            });

                            individualPMStacklayout.Children.Add(new BaseEntry
                            {
                                Placeholder = "Expiry Date",
                                Text = pm.ExpiryDate,
                                IsEnabled = false,
                                FontFamily = Constants.FontFamily
                            });

                            var deleteButton = new Button
                            {
                                Text = "Delete",
                                BackgroundColor = Color.FromHex(Constants.Color_Green),
                                TextColor = Color.White,
                                Margin = new Thickness(0, 10, 0, 10),
                                WidthRequest = 250,
                                HorizontalOptions = LayoutOptions.Center,
                                CornerRadius = 10,
                                FontFamily = Constants.FontFamily
                            };
                            // The handler captures this iteration's pm, so each delete button
                            // sends the ID of its own card.
                            deleteButton.Clicked += async (sender, e) =>
                            {
                                try
                                {
                                // Nothing is sent unless the user picks Delete Card; Cancel
                                // returns false and the handler ends.
                                if (await DisplayAlert("Delete Confirmation", "Are you sure you want to delete this card?", "Delete Card", "Cancel"))
                                {
                                    // The card is identified only by its
                                    // RegistrantPaymentMethodID, passed to SendRequestAsync as a
                                    // dictionary.
                                    var response = await Api.SendRequestAsync(HttpMethod.Delete, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Payments,
                                        new Dictionary<string, object> {{"RegistrantPaymentMethodID", pm.RegistrantPaymentMethodID}});

                                    if (response.IsSuccessStatusCode)
                                    {
                                        DependencyService.Get<IMessage>().ShortAlert("Credit Card Deleted");

                                        Retry();
                                    }
                                    else
                                    {
                                        // Failures are shown through the application's main page
                                        // rather than through this page.
                                        await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage,
                                            AppResources.OkButtonText);
                                    }
                                }
                                }
                                catch (Exception ex)
                                {
                                    App.GoogleAnalytics.SendException(ex);

                                    await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage,
                                        AppResources.OkButtonText);
                                }
                            };

                            individualPMStacklayout.Children.Add(deleteButton);

                            paymentMethodsStacklayout.Children.Add(individualPMStacklayout);
                        }
                    }
                    else
                    {
                        paymentMethodsStacklayout.Children.Add(new Label
                        {
                            Text = "No Credit Cards Found",
                            HorizontalOptions = LayoutOptions.Center,
                            Margin = 10,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontFamily = Constants.FontFamily
                        });
                    }

                    _mainStacklayout.Children.Add(new ScrollView
                    {
                        Content = paymentMethodsStacklayout
                    });
                }
                else
                {
                    // This replaces the whole page content, not just the list; OnAppearing sets
                    // Content back to the root stack before the next load.
                    Content = new ErrorView(this);
                }
            }
            catch (Exception e)
            {
                App.GoogleAnalytics.SendException(e);

                Content = new ErrorView(this);
            }
        }

        /// <summary>
        /// Runs on every appearance, so the cards are fetched again each time the page is shown,
        /// for example after returning from AddCardPage.
        /// </summary>
        protected override void OnAppearing()
        {
            Content = _mainStacklayout;

            RefreshData();
        }
    }

    /// <summary>
    /// Shape of the payments GET response; only the PaymentMethods list is read.
    /// </summary>
    class PaymentSettingsObj
    {
        public List<RegistrantPaymentMethodPublic> PaymentMethods { get; set; }
    }
}
