/*
 * Builds a form for adding a credit card with a billing address, and posts it to the payments
 * endpoint. On each appearance the page shows a spinner and loads the account record and then the
 * location list from the common API. It rebuilds the form only when both loads succeed; otherwise
 * an ErrorView replaces the content. Entries copy their text into page fields through TextChanged
 * handlers, so typed values are restored into the rebuilt controls when the page reappears. The
 * chosen country decides the province input: a picker of that country's child locations, or a
 * free-text entry when it has none. Submit validates locally, posts a dictionary, and turns known
 * server error strings into messages.
 */
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Forms;
using System.Collections.Generic;
using System;
using caldaZo.Common.components.views;
using caldaZo.Common.library.models;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.components.elements;
using System.Threading.Tasks;
using caldaZo.Common.components.elements.behaviors;
using caldaZo.Common.library.utility;
using Refractored.XamForms.PullToRefresh;
using caldaZo.Common.resources;

namespace caldaZo.Common.pages.account
{
    /// <summary>
    /// Page state lives in fields, while the controls are recreated by Refresh on every appearance,
    /// so the fields are the only thing that carries user input from one build to the next.
    /// </summary>
    public class AddCardPage : ContentPageExtendedView
    {
        /// <summary>
        /// Each string field is written by its entry's TextChanged handler and read back as that
        /// entry's initial Text on the next rebuild.
        /// </summary>
        string cardNumber;
        string expiry;
        string cvv;
        string name;
        string address;
        string city;
        string postal;
        string province;
        /// <summary>
        /// Last selected positions of the two pickers; both are restored only when greater than
        /// zero, so a saved index of 0 is never reapplied.
        /// </summary>
        int countryIndex;
        int provinceIndex;

        /// <summary>
        /// One indicator serves both loading and submission; it stays the first child of
        /// _mainStacklayout, and only its visibility changes.
        /// </summary>
        ActivityIndicator _activityIndicator = new ActivityIndicator { IsRunning = true };
        StackLayout _mainStacklayout = new StackLayout();

        /// <summary>
        /// The constructor shows only the spinner; the form itself is built later by Refresh, once
        /// the page appears.
        /// </summary>
        public AddCardPage()
        {
            Title = "Add Credit Card";
            BackgroundColor = Color.White;

            _mainStacklayout.Children.Add(_activityIndicator);
            Content = _mainStacklayout;
        }

        /// <summary>
        /// GETs the account and deserializes it as RegistrantPublic. A non-success status returns
        /// null, and so does any exception after it is reported, so the caller treats null as "load
        /// failed".
        /// </summary>
        async Task<RegistrantPublic> LoadAccountData()
        {
            try
            {
                var response = await library.logic.Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + resources.Endpoints.Account);

                if (response.IsSuccessStatusCode == true)
                {
                    return JsonConvert.DeserializeObject<RegistrantPublic>(await response.Content.ReadAsStringAsync());

                }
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
        /// GETs all locations as one flat list in which ParentLocationID links children to parents;
        /// the form later splits it into countries and their provinces.
        /// </summary>
        async Task<List<Location>> LoadLocations()
        {
            try
            {
                var response = await library.logic.Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + resources.Endpoints.Locations);

                if (response.IsSuccessStatusCode == true)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    try
                    {
                        // The JSON is wrapped in a LocationsObject; only its locations member is
                        // returned to the caller.
                        return JsonConvert.DeserializeObject<LocationsObject>(result).locations;
                    }
                    catch (JsonReaderException)
                    {
                        // A malformed body returns null without being reported; only exceptions
                        // reaching the outer catch go to analytics.
                        return null;
                    }

                }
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
        /// Content is reset first because an earlier failure may have replaced it with an
        /// ErrorView. Refresh is async void and is not awaited, so OnAppearing returns before
        /// loading finishes.
        /// </summary>
        protected override void OnAppearing()
        {
            Content = _mainStacklayout;
            Refresh();
        }

        /// <summary>
        /// Runs the two loads one after the other, then builds every control, wires the handlers
        /// and swaps the form into the main stack. Its own try/catch is the only guard, because
        /// exceptions from an async void method cannot reach a caller.
        /// </summary>
        async void Refresh()
        {
            try
            {
                _activityIndicator.IsVisible = true;
                RegistrantPublic account = await LoadAccountData();
                List<Location> locations = await LoadLocations();

                _activityIndicator.IsVisible = false;

                // Both results are needed: locations fill the pickers, and the account supplies
                // default billing values and the default country and province.
                if (account != null && locations != null)
                {
                    StackLayout stacklayout = new StackLayout
                    {
                        Spacing = 0,
                        Padding = 15
                    };

                    #region Credit Card Info
                    // Text = cardNumber puts back what was typed before the page last disappeared;
                    // on the first build the field is null.
                    BaseEntry cardNumberEntry = new BaseEntry
                    {
                        Placeholder = "Card Number",
                        Keyboard = Keyboard.Numeric,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        Margin = new Thickness(0, 0, 0, 5),
                        Text = cardNumber,
                        FontFamily = Constants.FontFamily
                    };
                    stacklayout.Children.Add(cardNumberEntry);
                    cardNumberEntry.TextChanged += (s, e) => cardNumber = e.NewTextValue;
                    // The pattern shown here is what the user types into; the submit handler reads
                    // the card number from this entry's Text.
                    cardNumberEntry.Behaviors.Add(new MaskedBehavior("XXXX XXXX XXXX XXXX"));

                    BaseEntry expiryEntry = new BaseEntry
                    {
                        Placeholder = "Expiry Date (MMYY)",
                        Keyboard = Keyboard.Numeric,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        Margin = new Thickness(0, 0, 0, 5),
                        Text = expiry,
                        FontFamily = Constants.FontFamily
                    };
                    stacklayout.Children.Add(expiryEntry);
                    // The Next links chain the entries in the order card, expiry, CVV, name, and
                    // then on to the country picker through NextPicker.
                    cardNumberEntry.Next = expiryEntry;
                    expiryEntry.TextChanged += (s, e) => expiry = e.NewTextValue;
                    // The submit handler depends on this "XX/XX" layout: it splits on '/' and
                    // takes the month from characters 0-1 and the year from characters 3-4.
                    expiryEntry.Behaviors.Add(new MaskedBehavior("XX/XX"));

                    //cvv/cvc masked entry
                    BaseEntry cvvEntry = new BaseEntry
                    {
                        Placeholder = "CVV/CVC",
                        Keyboard = Keyboard.Numeric,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        Margin = new Thickness(0, 0, 0, 5),
                        Text = cvv,
                        FontFamily = Constants.FontFamily
                    };
                    stacklayout.Children.Add(cvvEntry);
                    expiryEntry.Next = cvvEntry;
                    cvvEntry.TextChanged += (s, e) => cvv = e.NewTextValue;
                    cvvEntry.Behaviors.Add(new MaskedBehavior("XXXX"));


                    //name
                    BaseEntry nameEntry = new BaseEntry
                    {
                        Placeholder = "Full Name",
                        Keyboard = Keyboard.Default,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        Margin = new Thickness(0, 0, 0, 5),
                        Text = name,
                        FontFamily = Constants.FontFamily
                    };
                    stacklayout.Children.Add(nameEntry);
                    cvvEntry.Next = nameEntry;
                    nameEntry.TextChanged += (s, e) => name = e.NewTextValue;
                    #endregion

                    stacklayout.Children.Add(new Separator(50, 30));
                    //Billing Address Info
                    stacklayout.Children.Add(new Label
                    {
                        Text = "Billing Address Information",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = Constants.FontFamily
                    });

                    // Only top-level locations, those with ParentLocationID 0, are listed, and the
                    // title says country. Despite its name, this picker selects the country.
                    var billingProvincePicker = new BasePicker
                    {
                        ItemsSource = locations.FindAll(x => x.ParentLocationID == 0),
                        ItemDisplayBinding = new Binding("Name"),
                        Title = "Billing Country",
                        FontFamily = Constants.FontFamily
                    };

                    stacklayout.Children.Add(billingProvincePicker);
                    nameEntry.NextPicker = billingProvincePicker;
                    // Restores the earlier country position. The account default applied further
                    // down runs after this and replaces it whenever a matching location is found.
                    if (countryIndex > 0)
                    {
                        billingProvincePicker.SelectedIndex = countryIndex;
                    }

                    //billing address
                    BaseEntry addressEntry = new BaseEntry
                    {
                        Placeholder = "Billing Address",
                        Text = string.IsNullOrWhiteSpace(address) ? account.BillingAddress : address,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        FontFamily = Constants.FontFamily
                    };
                    stacklayout.Children.Add(addressEntry);
                    addressEntry.TextChanged += (s, e) => address = e.NewTextValue;

                    BaseEntry cityEntry = new BaseEntry
                    {
                        Placeholder = "Billing City",
                        Text = string.IsNullOrWhiteSpace(city) ? account.BillingCity : city,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        FontFamily = Constants.FontFamily
                    };
                    stacklayout.Children.Add(cityEntry);
                    addressEntry.Next = cityEntry;
                    cityEntry.TextChanged += (s, e) => city = e.NewTextValue;

                    // Despite its name, this picker holds the provinces or states of the selected
                    // country. Its ItemsSource stays unset until the country handler fills it.
                    var billingCityPicker = new BasePicker
                    {
                        ItemDisplayBinding = new Binding("Name"),
                        Title = "Billing Province/State",
                        FontFamily = Constants.FontFamily
                    };
                    // Attached before the restore below, so any index set from here on is copied
                    // back into provinceIndex.
                    billingCityPicker.SelectedIndexChanged += (s, e) => provinceIndex = billingCityPicker.SelectedIndex;

                    if (provinceIndex > 0)
                    {
                        billingCityPicker.SelectedIndex = provinceIndex;
                    }

                    // Starts hidden; the country handler shows it only for a country that has no
                    // child locations, as the free-text fallback for the province.
                    BaseEntry provinceEntry = new BaseEntry
                    {
                        Placeholder = "Billing Province/State",
                        Text = string.IsNullOrWhiteSpace(province) ? account.BillingProvince : province,
                        IsVisible = false,
                        FontFamily = Constants.FontFamily
                    };
                    provinceEntry.TextChanged += (s, e) => province = e.NewTextValue;

                    // Attached before the account's country default is applied, so applying that
                    // default runs this handler and fills the province picker straight away.
                    billingProvincePicker.SelectedIndexChanged += (sender, args) =>
                    {
                        countryIndex = billingProvincePicker.SelectedIndex;

                        // Children are the locations whose ParentLocationID equals the chosen
                        // LocationID. For example, a chosen country with LocationID 5 and two
                        // locations whose ParentLocationID is 5 shows a picker of those two; with
                        // none, the text entry is shown instead.
                        if (locations.FindAll(x => x.ParentLocationID == ((Location)billingProvincePicker.SelectedItem).LocationID).Count > 0)
                        {
                            billingCityPicker.ItemsSource = locations.FindAll(x => x.ParentLocationID == ((Location)billingProvincePicker.SelectedItem).LocationID);
                            billingCityPicker.IsVisible = true;
                            billingCityPicker.Title = "Select a Province/State";
                            // Clearing the text also clears the province field through the entry's
                            // TextChanged handler, so a stale typed province is not restored
                            // later.
                            provinceEntry.Text = "";
                            provinceEntry.IsVisible = false;

                            if (account.BillingProvinceLocationID > 0 || !string.IsNullOrWhiteSpace(account.BillingProvince))
                            {
                                // Find searches the whole list and returns the first location
                                // whose ID or Name matches the account's province; it does not
                                // limit the search to the chosen country.
                                billingCityPicker.SelectedItem = locations.Find(x => x.LocationID == account.BillingProvinceLocationID || x.Name == account.BillingProvince);
                            }

                            cityEntry.NextPicker = billingCityPicker;
                        }
                        else
                        {
                            billingCityPicker.IsVisible = false;
                            provinceEntry.IsVisible = true;
                            // The city entry's Next target switches between the picker and the
                            // text entry, depending on which one is visible.
                            cityEntry.Next = provinceEntry;
                        }
                        // After each country change, focus goes back to the address entry.
                        addressEntry.Focus();
                    };

                    // The account's country is matched by LocationID or by Name. Setting
                    // SelectedItem fires the handler above, which fills and preselects the
                    // province.
                    if (account.BillingCountryLocationID > 0 || !string.IsNullOrWhiteSpace(account.BillingCountry))
                    {
                        billingProvincePicker.SelectedItem = locations.Find(x => x.LocationID == account.BillingCountryLocationID || x.Name == account.BillingCountry);
                    }
                    // The two province inputs are added after the address and city entries, so
                    // they appear below them even though they were created earlier.
                    stacklayout.Children.Add(billingCityPicker);
                    stacklayout.Children.Add(provinceEntry);

                    //postal code
                    BaseEntry postalEntry = new BaseEntry
                    {
                        Placeholder = "Billing Postal Code",
                        Text = string.IsNullOrWhiteSpace(postal) ? account.BillingPostalCode : postal,
                        FontFamily = Constants.FontFamily
                    };
                    stacklayout.Children.Add(postalEntry);

                    // A second handler on the province picker: once a province is picked, focus
                    // moves on to the postal code.
                    billingCityPicker.SelectedIndexChanged += (s, e) => postalEntry.Focus();

                    postalEntry.TextChanged += (s, e) => postal = e.NewTextValue;

                    Button submitButton = new Button
                    {
                        Text = "Add Credit Card",
                        BackgroundColor = Color.FromHex(Constants.Color_Green),
                        TextColor = Color.White,
                        Margin = new Thickness(0, 10, 0, 0),
                        WidthRequest = 250,
                        HorizontalOptions = LayoutOptions.Center,
                        CornerRadius = 10,
                        FontFamily = Constants.FontFamily
                    };
                    stacklayout.Children.Add(submitButton);
                    // The button is disabled while the handler runs so repeated taps cannot send
                    // duplicate posts. It is re-enabled at the end on both the valid and the
                    // invalid path.
                    submitButton.Clicked += async (sender, e) =>
                    {
                        //disable button
                        submitButton.IsEnabled = false;

                        //validate credit card
                        bool valid = true;
                        // Every check runs and appends its line, so the user sees all problems in
                        // one alert rather than one at a time.
                        string message = "";
                        if (string.IsNullOrWhiteSpace(cardNumberEntry.Text))
                        {
                            valid = false;
                            message += "Card Number required.\n";
                        }
                        // Length below 5 rejects partial input such as "07/2" before any parsing
                        // is tried.
                        if (string.IsNullOrWhiteSpace(expiryEntry.Text) || expiryEntry.Text.Length < 5)
                        {
                            valid = false;
                            message += "Expiry Date required.\n";
                        }
                        else
                        {
                            var expiry = expiryEntry.Text.Split('/');

                            if (expiry.Length == 2)
                            {
                                // The month must be 1 through 12, so "00/30" and "13/30" both add
                                // the month message.
                                if (Convert.ToInt32(expiry[0]) < 1 || Convert.ToInt32(expiry[0]) > 12)
                                {
                                    valid = false;
                                    message += "Expiry Date - Invalid Month. Must be between 1 and 12.\n";
                                }
                                // The two-digit year is given the first two digits of the current
                                // year and compared with the whole current year. For a current
                                // year written 20NN, an entered year of NN or higher passes and
                                // any lower one fails. The month is not compared with the current
                                // month.
                                if (Convert.ToInt32($"{DateTime.Now.Year.ToString().Substring(0, 2)}{expiry[1]}") < DateTime.Now.Year)
                                {
                                    valid = false;
                                    message += "Expiry Date - Invalid Year. Must be greater than or equal to current year.\n";
                                }
                            }
                        }
                        if (string.IsNullOrWhiteSpace(cvvEntry.Text))
                        {
                            valid = false;
                            message += "CVV/CVC required.\n";
                        }
                        if (string.IsNullOrWhiteSpace(nameEntry.Text))
                        {
                            valid = false;
                            message += "Full Name required.\n";
                        }

                        //validate address
                        if (billingProvincePicker.SelectedIndex == -1 || ((Location)billingProvincePicker.SelectedItem).LocationID <= 0)
                        {
                            valid = false;
                            message += "Billing country required.\n";
                        }
                        if (string.IsNullOrWhiteSpace(addressEntry.Text))
                        {
                            valid = false;
                            message += "Billing address required.\n";
                        }
                        if (string.IsNullOrWhiteSpace(cityEntry.Text))
                        {
                            valid = false;
                            message += "Billing city required.\n";
                        }
                        // The typed province is required only when no picker item with a positive
                        // LocationID is selected.
                        if (billingCityPicker.SelectedIndex == -1 || ((Location)billingCityPicker.SelectedItem).LocationID <= 0)
                        {
                            if (string.IsNullOrWhiteSpace(provinceEntry.Text))
                            {
                                valid = false;
                                message += "Billing province/state required.\n";
                            }
                        }
                        if (string.IsNullOrWhiteSpace(postalEntry.Text))
                        {
                            valid = false;
                            message += "Billing postal code required.\n";
                        }

                        if (valid)
                        {
                            // Keys are sent exactly as written here; the values are either the
                            // trimmed entry text or the Name of the chosen location.
                            Dictionary<string, object> paymentMethod = new Dictionary<string, object>();

                            // The card type name is derived from the number by
                            // Util.GetCreditCardType.
                            paymentMethod.Add("PaymentMethodName", Util.GetCreditCardType(cardNumberEntry.Text));
                            paymentMethod.Add("CreditCardNumber", cardNumberEntry.Text.Trim());
                            // With the "XX/XX" layout checked above, "07/29" gives ExpiryMonth
                            // "07" and ExpiryYear "29".
                            paymentMethod.Add("ExpiryMonth", expiryEntry.Text.Trim().Substring(0, 2));
                            paymentMethod.Add("ExpiryYear", expiryEntry.Text.Trim().Substring(3, 2));
                            paymentMethod.Add("Cvc", cvvEntry.Text.Trim());
                            paymentMethod.Add("FullName", nameEntry.Text.Trim());
                            paymentMethod.Add("Address", addressEntry.Text);
                            paymentMethod.Add("PostalCode", postalEntry.Text);
                            paymentMethod.Add("City", cityEntry.Text);
                            paymentMethod.Add("Country", ((Location)billingProvincePicker.SelectedItem).Name);
                            // Visibility decides the province source: the picker's location name
                            // when the country has child locations, otherwise the typed text.
                            if (billingCityPicker.IsVisible)
                            {
                                paymentMethod.Add("Province", ((Location)billingCityPicker.SelectedItem).Name);
                            }
                            else
                            {
                                paymentMethod.Add("Province", provinceEntry.Text);
                            }

                            try
                            {
                                _activityIndicator.IsVisible = true;
                                // POSTs the dictionary to the payments endpoint; the spinner is
                                // shown only while the request runs.
                                var response = await library.logic.Api.SendRequestAsync(HttpMethod.Post, App.ApplicationSetting.AppEndpoints.CommonAPI + resources.Endpoints.Payments, paymentMethod);
                                _activityIndicator.IsVisible = false;

                                if (response.IsSuccessStatusCode)
                                {
                                    await DisplayAlert(AppResources.Success, "Card Added Successfully.", AppResources.OkButtonText);

                                    // On success the page pops itself off the navigation stack
                                    // after the alert is dismissed.
                                    await Navigation.PopAsync();

                                }
                                else
                                {
                                    var responseString = await response.Content.ReadAsStringAsync();

                                    // On failure the body is compared, exactly and
                                    // case-sensitively, with known error strings; any unmatched
                                    // body is shown to the user unchanged.
                                    switch (responseString)
                                    {
                                        case "error-number-blank":
                                        case "error-card-type-unknown":
                                        case "error-creditcard-notsupported":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, $"Unknown/Unsupported card type. Please check the number or use a different credit card.", AppResources.OkButtonText);
                                            break;
                                        case "error-name-blank":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, $"Full Name required.", AppResources.OkButtonText);
                                            break;
                                        case "error-name-not-two-words":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, $"Full Name field must be two words.", AppResources.OkButtonText);
                                            break;
                                        case "error-address-blank":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, $"Billing address required.", AppResources.OkButtonText);
                                            break;
                                        case "error-address-long":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, $"Billing address must be less than 30 characters.", AppResources.OkButtonText);
                                            break;
                                        case "error-postal-blank":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, $"Billing postal code required.", AppResources.OkButtonText);
                                            break;
                                        case "error-city-blank":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, $"Billing city required.", AppResources.OkButtonText);
                                            break;
                                        // This case matches a full sentence rather than a short
                                        // code, so the server's exact wording must match for it to
                                        // apply.
                                        case "State/Province cannot be empty.":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, $"Billing province/state required.", AppResources.OkButtonText);
                                            break;
                                        case "error-creditcard-invalid":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, $"Credit card required.", AppResources.OkButtonText);
                                            break;
                                        case "error-expiry":
                                        case "error-expiry-month":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, $"Expiry Date is invalid.", AppResources.OkButtonText);
                                            break;
                                        case "error-expiry-soon":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, $"Card expires too soon. Please use a different card.", AppResources.OkButtonText);
                                            break;
                                        default:
                                            await DisplayAlert(AppResources.ErrorMessageTitle, responseString, AppResources.OkButtonText);
                                            break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                App.GoogleAnalytics.SendException(ex);
                                // An exception during the post replaces the page content with an
                                // ErrorView; OnAppearing puts the main stack back the next time
                                // the page appears.
                                Content = new ErrorView(this);
                            }
                        }
                        else
                        {
                            await DisplayAlert(AppResources.ErrorMessageTitle, message, AppResources.OkButtonText);
                        }

                        submitButton.IsEnabled = true;
                    };

                    // Refresh runs on every appearance, so clearing first stops forms from piling
                    // up; the indicator is added back first so it sits above the new ScrollView.
                    _mainStacklayout.Children.Clear();
                    _mainStacklayout.Children.Add(_activityIndicator);
                    _mainStacklayout.Children.Add(new ScrollView { Content = stacklayout });

                }
                else
                {
                    // If either load returned null, the form is not built and an ErrorView is
                    // shown instead.
                    Content = new ErrorView(this);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building the form are only reported; the content stays as it
                // was, with the spinner in its last state.
                App.GoogleAnalytics.SendException(ex);
            }

        }
    }
}
