/*
 * Shows the saved payment cards from the payments endpoint, each as read-only entries with its own
 * Delete button, under a shared Add Credit Card button. OnAppearing, Retry and RefreshCommand all
 * go through RefreshData, which awaits LoadData and then rebuilds _mainStacklayout. RefreshData
 * builds from the paymentSettingsObj field that LoadData fills or clears, not from LoadData's
 * return value, so that field is the hand-off between them. A null field or any exception replaces
 * the page content with an ErrorView built for this page. Retry puts _mainStacklayout back as
 * Content before reloading.
 */
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using caldaZo.components.elements;
using caldaZo.components.views;
using caldaZo.library.models.pub;
using caldaZo.pages.registrar;
using Plugin.DeviceInfo;
using caldaZo.pages.account;
using caldaZo.components.interfaces;

namespace caldaZo.pages
{
    public class PaymentSettingsPage : ContentPageExtendedView
    {
        #region Objects

        /// <summary>
        /// LoadData sets or clears this and RefreshData builds the card list from it; null means
        /// the last load failed.
        /// </summary>
        private PaymentSettingsObj paymentSettingsObj;

        #endregion

        #region Local Variables

        /// <summary>
        /// Kept as the first child of _mainStacklayout, and RefreshData re-adds it after clearing,
        /// so LoadData can toggle its visibility on every reload.
        /// </summary>
        private ActivityIndicator _activityIndicator = new ActivityIndicator
        {
            IsRunning = true
        };

        /// <summary>
        /// The same root layout is reused across reloads, so Retry and OnAppearing can reassign it
        /// as Content after an ErrorView has replaced it.
        /// </summary>
        private StackLayout _mainStacklayout = new StackLayout();

        /// <summary>
        /// While this is set, Retry and RefreshCommand do not start another reload.
        /// </summary>
        private bool _isRefreshing;

        #endregion

        #region Public Method

        /// <summary>
        /// Starts with only the spinner; data is first loaded in OnAppearing, not here.
        /// </summary>
        public PaymentSettingsPage()
        {
            Title = "Payment Settings";

            BackgroundColor = Color.White;
                        
            _mainStacklayout.Children.Add(_activityIndicator);

            Content = _mainStacklayout;            
        }

        #endregion

        #region Data Binding

        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }

            set
            {			
                _isRefreshing = value;
			    // Raises the change notification so bindings to IsRefreshing see the new value.
			    OnPropertyChanged(nameof(IsRefreshing));		
            }		
        }        
        
        /// <summary>
        /// A new Command instance is created each time the property is read; its action reloads
        /// only when no refresh is flagged.
        /// </summary>
        public ICommand RefreshCommand => new Command(() => 
        {
            if (!_isRefreshing)
            {
                IsRefreshing = true;

                RefreshData();

                IsRefreshing = false;
            }
        });
        
        #endregion

        #region Retry

        /// <summary>
        /// Also called after a card is deleted. Content is reassigned first because an error path
        /// may have swapped in an ErrorView.
        /// </summary>
        public void Retry()
        {
            if (!_isRefreshing)
            {
                Content = _mainStacklayout;

                RefreshData();
            }
        }

        #endregion

        #region Page Events

        /// <summary>
        /// Reloads on every appearance, so returning from AddCardPage shows a newly added card.
        /// </summary>
        protected override void OnAppearing()
        {
            Content = _mainStacklayout;

            RefreshData();
        }

        private async void AddCardButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AddCardPage());
        }

        #endregion

        #region Data Calls

        /// <summary>
        /// Returns true only when the request succeeds and the body deserializes to a non-null
        /// object. For example, a 500 response or a thrown exception leaves paymentSettingsObj null
        /// and returns false. Exceptions are reported to analytics and not rethrown.
        /// </summary>
        private async Task<bool> LoadData()
        {
            try
            {
                // Show Loading
                _activityIndicator.IsVisible = true;

                // Call API
                var response = await library.logic.Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + resources.Endpoints.Payments, null);

                // Hide Loading
                _activityIndicator.IsVisible = false;

                // On a non-success status paymentSettingsObj is cleared, so RefreshData shows
                // the error view instead of the last loaded cards.
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    // A JSON null body assigns null here, which also makes RefreshData show the
                    // ErrorView.
                    paymentSettingsObj = JsonConvert.DeserializeObject<PaymentSettingsObj>(content);

                    if (paymentSettingsObj != null)
                    {                        
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    paymentSettingsObj = null;

                    return false;
                }
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);

                paymentSettingsObj = null;

                return false;
            }
        }
        
        /// <summary>
        /// Being async void, it returns to its caller at the first await. Its own catch turns any
        /// failure into the ErrorView.
        /// </summary>
        private async void RefreshData()
        {
            try
            {
                await LoadData();

                if (paymentSettingsObj != null)
                {
                    var addCardButton = new Button
                    {
                        Text = "Add Credit Card",
                        BackgroundColor = Color.FromHex(resources.Constants.Color_Green),
                        TextColor = Color.White,
                        Margin = new Thickness(0, 10, 0, 10),
                        WidthRequest = 250,
                        HorizontalOptions = LayoutOptions.Center,
                        CornerRadius = 10,
                        FontFamily = resources.Constants.FontFamily
                    };

                    addCardButton.Clicked += async (sender, e) =>
                    {
                        await Navigation.PushAsync(new AddCardPage());
                    };

                    // Clearing drops the previous button, separator and cards so repeated loads
                    // don't stack. The spinner goes back in first so it stays on top.
                    _mainStacklayout.Children.Clear();

                    _mainStacklayout.Children.Add(_activityIndicator);

                    _mainStacklayout.Children.Add(addCardButton);

                    _mainStacklayout.Children.Add(new Separator(50, 30));

                    var cardStackLayout = new StackLayout();

                    // A null PaymentMethods list throws here; the outer catch then shows the
                    // ErrorView.
                    if (paymentSettingsObj.PaymentMethods.Count > 0)
                    {
                        foreach (var rpm in paymentSettingsObj.PaymentMethods)
                        {                            
                            var fcStackLayout = new StackLayout();

                            // IndexOf finds the first equal item, so a separator goes before every
                            // card except the first. With cards A, B and C, separators precede B
                            // and C.
                            if (paymentSettingsObj.PaymentMethods.IndexOf(rpm) > 0)
                            {
                                fcStackLayout.Children.Add(new Separator(50, 30));
                            }

                            fcStackLayout.Children.Add(new BaseEntry { Placeholder = "Name", Text = rpm.FullName, IsEnabled = false, FontFamily = resources.Constants.FontFamily });
                            fcStackLayout.Children.Add(new BaseEntry { Placeholder = "Merchant Type(s)", Text = rpm.Merchant, IsEnabled = false, FontFamily = resources.Constants.FontFamily });
                            // A blank or whitespace-only auctioneer name is shown as "All".
                            fcStackLayout.Children.Add(new BaseEntry { Placeholder = "Auctioneer", Text = ((string.IsNullOrWhiteSpace(rpm.AuctioneerName))) ? "All" : rpm.AuctioneerName, IsEnabled = false, FontFamily = resources.Constants.FontFamily });
                            fcStackLayout.Children.Add(new BaseEntry { Placeholder = "Card Type", Text = rpm.PaymentMethodName, IsEnabled = false, FontFamily = resources.Constants.FontFamily });
                            fcStackLayout.Children.Add(new BaseEntry { Placeholder = "Card Number", Text = rpm.CreditCardNumber, IsEnabled = false, FontFamily = resources.Constants.FontFamily });
                            fcStackLayout.Children.Add(new BaseEntry { Placeholder = "Expiry Date", Text = rpm.ExpiryDate, IsEnabled = false, FontFamily = resources.Constants.FontFamily });

                            var deleteButton = new Button
                            {
                                Text = "Delete",
                                BackgroundColor = Color.FromHex(resources.Constants.Color_Green),
                                TextColor = Color.White,
                                Margin = new Thickness(0, 10, 0, 10),
                                WidthRequest = 250,
                                HorizontalOptions = LayoutOptions.Center,
                                CornerRadius = 10,
                                FontFamily = resources.Constants.FontFamily
                            };

                            // The lambda captures this iteration's rpm, so each button deletes its
                            // own card.
                            deleteButton.Clicked += async (sender, e) =>
                            {
                                try
                                {
                                // Nothing is sent if the user chooses Cancel.
                                if (await DisplayAlert("Delete Confirmation", "Are you sure you want to delete this card?", "Delete Card", "Cancel"))
                                {
                                    // A DELETE to the same Payments endpoint, with the card's
                                    // RegistrantPaymentMethodID in the parameter dictionary.
                                    var response = await library.logic.Api.SendRequestAsync(HttpMethod.Delete, App.ApplicationSetting.AppEndpoints.CommonAPI + resources.Endpoints.Payments, new Dictionary<string, object>
                                    {
                                        { "RegistrantPaymentMethodID", rpm.RegistrantPaymentMethodID }
                                    });

                                    if (response.IsSuccessStatusCode)
                                    {
                                        DependencyService.Get<IMessage>().ShortAlert("Credit Card Deleted");

                                        // Reloads through Retry so the deleted card disappears;
                                        // the reload is skipped if a refresh is flagged.
                                        Retry();
                                    }
                                    else
                                    {
                                        // On a non-success status the card list stays as it was
                                        // and only a generic error is shown.
                                        await Application.Current.MainPage.DisplayAlert(resources.AppResources.ErrorMessageTitle, resources.AppResources.GeneralUnknownErrorMessage, resources.AppResources.OkButtonText);
                                    }                                    
                                }
                                }
                                catch (Exception ex)
                                {
                                    App.GoogleAnalytics.SendException(ex);

                                    await Application.Current.MainPage.DisplayAlert(resources.AppResources.ErrorMessageTitle, resources.AppResources.GeneralUnknownErrorMessage, resources.AppResources.OkButtonText);
                                }
                            };

                            fcStackLayout.Children.Add(deleteButton);

                            cardStackLayout.Children.Add(fcStackLayout);
                        }
                    }
                    else
                    {
                        cardStackLayout.Children.Add(new Label
                        {
                            Text = "No Credit Cards Found",
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            Margin = 10,
                            FontFamily = resources.Constants.FontFamily
                        });
                    }

                    // Only the cards scroll; the spinner, Add button and separator above stay
                    // fixed in the outer stack.
                    _mainStacklayout.Children.Add(new ScrollView { Content = cardStackLayout });
                }
                else
                {
                    Content = new ErrorView(this);
                }
            }
            catch (Exception ex)
            {                
                App.GoogleAnalytics.SendException(ex);

                Content = new ErrorView(this);
            }
        }

        #endregion
    }

    #region Helper Class 

    /// <summary>
    /// The shape of the GET response body; only the PaymentMethods list is read.
    /// </summary>
    internal class PaymentSettingsObj
    {
        public List<RegistrantPaymentMethodPublic> PaymentMethods { get; set; }
    }

    #endregion
}
