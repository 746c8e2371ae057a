/*
 * Builds a form for adding a credit card and its billing address, pre-filled from the account's
 * stored billing details, and posts it to the payments endpoint. Each time the page appears,
 * Refresh fetches the account and then the location list, and if both arrive it rebuilds every
 * control from scratch. The page-level string and index fields carry what the user typed across
 * those rebuilds. Countries are the locations whose parent ID is zero; choosing one switches
 * between a province picker filled with that country's child locations and a free-text province
 * entry. Submitting checks all fields locally and lists every problem in one alert, otherwise it
 * maps server error codes to messages.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using caldaZo.components.elements;
using caldaZo.components.elements.behaviors;
using caldaZo.components.views;
using caldaZo.library.logic;
using caldaZo.library.models;
using caldaZo.library.models.pub;
using caldaZo.library.utility;
using caldaZo.resources;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace caldaZo.pages.account
{
    public class AddCardPage : ContentPageExtendedView
    {
        /// <summary>
        /// Created already running and kept as the first child of the main layout, so toggling
        /// IsVisible is enough to show loading both during Refresh and during submission.
        /// </summary>
        ActivityIndicator _activityIndicator = new ActivityIndicator
        {
            IsRunning = true
        };

        /// <summary>
        /// Outer container assigned to Content; Refresh replaces its children with the spinner and
        /// a scroll view holding the form.
        /// </summary>
        StackLayout _mainStacklayout = new StackLayout();
        /// <summary>
        /// These strings are written by the entries' TextChanged handlers and read back as initial
        /// Text when Refresh rebuilds the form, so typed input survives a return to the page. For
        /// the billing address, city, province and postal code, a null or whitespace value means
        /// the account's stored value is used instead.
        /// </summary>
        string cardNumber = null;
        string expiry = null;
        string cvv = null;
        string name = null;
        string address = null;
        string city = null;
        string postal = null;
        string province = null;
        /// <summary>
        /// Last selected picker positions, kept for the same rebuild purpose; a value of zero is
        /// treated as nothing to restore.
        /// </summary>
        private int countryIndex;
        private int provinceIndex;

        /// <summary>
        /// Only the spinner is shown here; the form is built later in Refresh because it needs the
        /// results of two requests.
        /// </summary>
        public AddCardPage()
        {
            Title = "Add Credit Card";
            BackgroundColor = Color.White;
            _mainStacklayout.Children.Add(_activityIndicator);
            Content = _mainStacklayout;
        }

        /// <summary>
        /// Returns the deserialized account on a success status. It returns null both for a
        /// non-success status and for any exception, which is reported to analytics first, so
        /// callers cannot tell the two cases apart.
        /// </summary>
        private async Task<RegistrantPublic> LoadAccountData()
        {
            try
            {
                var response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account);

                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<RegistrantPublic>(jsonString);
                }
                return null;
            }
            catch (Exception e)
            {
                App.GoogleAnalytics.SendException(e);
                return null;
            }
        }

        /// <summary>
        /// Returns the flat location list unwrapped from the response object. Malformed JSON yields
        /// null without being reported, while other exceptions such as network failures are
        /// reported before null is returned.
        /// </summary>
        private async Task<List<Location>> LoadLocations()
        {
            try
            {
                var response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Locations);

                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    try
                    {
                        return JsonConvert.DeserializeObject<LocationsObject>(jsonString).locations;
                    }
                    catch (JsonReaderException)
                    {
                        return null;
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                App.GoogleAnalytics.SendException(e);
                return null;
            }
        }

        /// <summary>
        /// Runs on every appearance, including coming back from another page, so Content is reset
        /// first in case an earlier failure replaced it with the error view.
        /// </summary>
        protected override void OnAppearing()
        {
            Content = _mainStacklayout;
            Refresh();
        }

        /// <summary>
        /// Declared async void so OnAppearing can start it without awaiting; the outer catch
        /// reports anything thrown while building the form, since no caller could observe it.
        /// </summary>
        private async void Refresh()
        {
            try
            {
                _activityIndicator.IsVisible = true;
                // The two loads are awaited one after the other, so the spinner stays up until
                // both have finished.
                var account = await LoadAccountData();
                var locations = await LoadLocations();

                _activityIndicator.IsVisible = false;

                // Both results are needed: the account for the pre-filled billing values and the
                // locations for the pickers. If either is null, the error view is shown instead of
                // a partial form.
                if (account != null && locations != null)
                {
                    var cardNumberEntry = new BaseEntry
                    {
                        Placeholder = "Card Number",
                        Keyboard = Keyboard.Numeric,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        Margin = new Thickness(0, 0, 0, 5),
                        Text = cardNumber,
                        FontFamily = Constants.FontFamily
                    };
                    // Each entry's TextChanged handler mirrors its text into a page field, which
                    // is what makes the value available as initial text after the next rebuild.
                    cardNumberEntry.TextChanged += (s, e) =>
                    {
                        cardNumber = e.NewTextValue;
                    };
                    // The mask groups the number in fours; at submission only the ends are
                    // trimmed, so any spacing inside the text is sent as it appears.
                    cardNumberEntry.Behaviors.Add(new MaskedBehavior("XXXX XXXX XXXX XXXX"));

                    var expiryEntry = new BaseEntry
                    {
                        Placeholder = "Expiry Date (MMYY)",
                        Keyboard = Keyboard.Numeric,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        Margin = new Thickness(0, 0, 0, 5),
                        Text = expiry,
                        FontFamily = Constants.FontFamily
                    };
                    // Each field's Next points at the following one, giving the order card number,
                    // expiry, CVV, name, then the country picker through NextPicker.
                    cardNumberEntry.Next = expiryEntry;
                    expiryEntry.TextChanged += (s, e) =>
                    {
                        expiry = e.NewTextValue;
                    };

                    // The expiry mask yields text such as "07/31", and both the submit checks and
                    // the month/year substrings depend on that layout.
                    expiryEntry.Behaviors.Add(new MaskedBehavior("XX/XX"));

                    var cvvEntry = new BaseEntry
                    {
                        Placeholder = "CVV/CVC",
                        Keyboard = Keyboard.Numeric,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        Margin = new Thickness(0, 0, 0, 5),
                        Text = cvv,
                        FontFamily = Constants.FontFamily
                    };
                    expiryEntry.Next = cvvEntry;
                    cvvEntry.TextChanged += (s, e) =>
                    {
                        cvv = e.NewTextValue;
                    };


                    cvvEntry.Behaviors.Add(new MaskedBehavior("XXXX"));

                    var nameEntry = new BaseEntry
                    {
                        Placeholder = "Full Name",
                        Keyboard = Keyboard.Default,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        Margin = new Thickness(0, 0, 0, 5),
                        Text = name,
                        FontFamily = Constants.FontFamily
                    };
                    cvvEntry.Next = nameEntry;
                    nameEntry.TextChanged += (s, e) =>
                    {
                        name = e.NewTextValue;
                    };

                    // Only top-level locations, those whose ParentLocationID is zero, are offered
                    // as countries.
                    var billingCountryPicker = new BasePicker
                    {
                        ItemsSource = locations.FindAll(x => x.ParentLocationID == 0),
                        ItemDisplayBinding = new Binding("Name"),
                        Title = "Billing Country",
                        FontFamily = Constants.FontFamily
                    };

                    nameEntry.NextPicker = billingCountryPicker;

                    // Restores the earlier choice before the country change handler is attached
                    // further down, so this restore does not rebuild the province controls. A
                    // stored index of zero is not reapplied.
                    if (countryIndex > 0)
                    {
                        billingCountryPicker.SelectedIndex = countryIndex;
                    }

                    // Pre-fills from the account's billing address unless the user already typed
                    // something on an earlier visit to the page.
                    var addressEntry = new BaseEntry
                    {
                        Placeholder = "Billing Address",
                        Text = string.IsNullOrWhiteSpace(address) ? account.BillingAddress : address,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        FontFamily = Constants.FontFamily
                    };
                    addressEntry.TextChanged += (s, e) =>
                    {
                        address = e.NewTextValue;
                    };

                    var cityEntry = new BaseEntry
                    {
                        Placeholder = "Billing City",
                        Text = string.IsNullOrWhiteSpace(city) ? account.BillingCity : city,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        FontFamily = Constants.FontFamily
                    };

                    addressEntry.Next = cityEntry;

                    cityEntry.TextChanged += (s, e) =>
                    {
                        city = e.NewTextValue;
                    };

                    // Starts with no items; the country handler fills its ItemsSource once a
                    // country that has child locations is chosen.
                    var billingProvincePicker = new BasePicker
                    {
                        ItemDisplayBinding = new Binding("Name"),
                        Title = "Billing Province/State",
                        FontFamily = Constants.FontFamily
                    };

                    // Records the province position for the next rebuild.
                    billingProvincePicker.SelectedIndexChanged += (s, e) =>
                    {
                        provinceIndex = billingProvincePicker.SelectedIndex;
                    };

                    if (provinceIndex > 0)
                    {
                        billingProvincePicker.SelectedIndex = provinceIndex;
                    }

                    // Free-text fallback for countries with no child locations; it stays hidden
                    // until such a country is selected.
                    var provinceEntry = new BaseEntry
                    {
                        Placeholder = "Billing Province/State",
                        Text = string.IsNullOrWhiteSpace(province) ? account.BillingProvince : province,
                        IsVisible = false,
                        FontFamily = Constants.FontFamily
                    };

                    provinceEntry.TextChanged += (s, e) =>
                    {
                        province = e.NewTextValue;
                    };

                    // Attached before the account's country is applied below, so that programmatic
                    // selection also runs this handler and sets up the province controls.
                    billingCountryPicker.SelectedIndexChanged += (sender, args) =>
                    {
                        countryIndex = billingCountryPicker.SelectedIndex;

                        //is there any states for this country?
                        if (locations.FindAll(x => x.ParentLocationID == ((Location)billingCountryPicker.SelectedItem).LocationID).Count > 0)
                        {
                            // For example, if the chosen country has LocationID 5, every location
                            // whose ParentLocationID is 5 becomes a province item and the picker
                            // is shown.
                            billingProvincePicker.ItemsSource = locations.FindAll(x => x.ParentLocationID == ((Location)billingCountryPicker.SelectedItem).LocationID);
                            billingProvincePicker.IsVisible = true;
                            billingProvincePicker.Title = "Select a Province/State";

                            // The text entry is cleared when the picker takes over, so the submit
                            // check on the province then depends on a picker selection.
                            provinceEntry.Text = "";
                            provinceEntry.IsVisible = false;

                            // Preselects the account's province by matching either its stored
                            // location ID or its stored name, searching the whole location list.
                            if ((account.BillingProvinceLocationID ?? 0) > 0 || !string.IsNullOrWhiteSpace(account.BillingProvince))
                            {
                                billingProvincePicker.SelectedItem = locations.Find(x => x.LocationID == account.BillingProvinceLocationID || x.Name == account.BillingProvince);
                            }

                            // With the picker in use, moving on from the city field leads to the
                            // province picker instead of a text entry.
                            cityEntry.NextPicker = billingProvincePicker;
                        }
                        else
                        {
                            // For a country without child locations, the picker is hidden and the
                            // text entry is shown, still holding any earlier text, and is chained
                            // after the city field.
                            billingProvincePicker.IsVisible = false;
                            provinceEntry.IsVisible = true;
                            cityEntry.Next = provinceEntry;
                        }

                        // Focus moves to the address field after every country change, including
                        // the programmatic selection below.
                        addressEntry.Focus();
                    };

                    // Selects the account's country by ID or by name. A match that changes the
                    // selection runs the handler above, which fills the provinces. Because this
                    // comes after the index restore, an account country replaces a restored
                    // choice.
                    if ((account.BillingCountryLocationID ?? 0) > 0 || !string.IsNullOrWhiteSpace(account.BillingCountry))
                    {
                        billingCountryPicker.SelectedItem = locations.Find(x => x.LocationID == account.BillingCountryLocationID || x.Name == account.BillingCountry);
                    }

                    // Pre-filled like the other billing fields; no Next is set on it, so it ends
                    // the field chain.
                    var postalEntry = new BaseEntry
                    {
                        Placeholder = "Billing Postal Code",
                        Text = string.IsNullOrWhiteSpace(postal) ? account.BillingPostalCode : postal,
                        FontFamily = Constants.FontFamily
                    };


                    // A second handler on the province picker. Together with the handler that
                    // records provinceIndex, any province change both stores the position and
                    // moves focus to the postal code.
                    billingProvincePicker.SelectedIndexChanged += (s, e) =>
                    {
                        postalEntry.Focus();
                    };

                    postalEntry.TextChanged += (s, e) =>
                    {
                        postal = e.NewTextValue;
                    };

                    var submitButton = new Button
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

                    // Local function, so it can capture the controls built above; it reads their
                    // current Text rather than the page fields.
                    async void SubmitButton_OnClicked(object sender, EventArgs e)
                    {
                        // Disabled for the whole handler so repeated taps cannot start a second
                        // submission while it awaits. Both the early validation return and the end
                        // of the handler re-enable it.
                        submitButton.IsEnabled = false;

                        // Every check runs and appends its own message, so one alert lists all
                        // problems at once instead of only the first.
                        bool valid = true;
                        var error = "";

                        if (string.IsNullOrWhiteSpace(cardNumberEntry.Text))
                        {
                            valid = false;
                            error += "Card Number required.\n";
                        }

                        // The length test relies on the "MM/YY" mask, so text shorter than five
                        // characters, such as "07/3", counts as missing.
                        if (string.IsNullOrWhiteSpace(expiryEntry.Text) || expiryEntry.Text.Length < 5)
                        {
                            valid = false;
                            error += "Expiry Date required.\n";
                        }
                        else
                        {
                            // Month and year are checked only when the text splits into exactly
                            // two parts around the slash.
                            var dateArr = expiryEntry.Text.Split('/');

                            if (dateArr.Length == 2)
                            {
                                // The month must be 1 to 12, so "00" and "13" both fail.
                                if (Convert.ToInt32(dateArr[0]) < 1 || Convert.ToInt32(dateArr[0]) > 12)
                                {
                                    valid = false;
                                    error += "Expiry Date - Invalid Month. Must be between 1 and 12.\n";
                                }

                                // Prefixes the two-digit year with the first two digits of the
                                // current year. If those are "20", the entry "07/31" becomes 2031
                                // and fails only when the current year is later. The month is not
                                // compared, so a card whose expiry year is the current year passes
                                // whatever its month.
                                if (Convert.ToInt32(DateTime.Now.Year.ToString().Substring(0, 2) + dateArr[1]) < DateTime.Now.Year)
                                {
                                    valid = false;
                                    error += "Expiry Date - Invalid Year. Must be greater than or equal to current year.\n";
                                }
                            }
                        }

                        if (string.IsNullOrWhiteSpace(cvvEntry.Text))
                        {
                            valid = false;
                            error += "CVV/CVC required.\n";
                        }

                        if (string.IsNullOrWhiteSpace(nameEntry.Text))
                        {
                            valid = false;
                            error += "Full Name required.\n";
                        }

                        // Requires a selected country whose LocationID is positive.
                        if (billingCountryPicker.SelectedIndex == -1 || ((Location)billingCountryPicker.SelectedItem).LocationID <= 0)
                        {
                            valid = false;
                            error += "Billing country required.\n";
                        }

                        if (string.IsNullOrWhiteSpace(addressEntry.Text))
                        {
                            valid = false;
                            error += "Billing address required.\n";
                        }

                        if (string.IsNullOrWhiteSpace(cityEntry.Text))
                        {
                            valid = false;
                            error += "Billing city required.\n";
                        }

                        // The province counts as given either by a picker selection with a
                        // positive LocationID or by non-blank text in the fallback entry.
                        if (billingProvincePicker.SelectedIndex == -1 || ((Location)billingProvincePicker.SelectedItem).LocationID <= 0)
                        {
                            if (string.IsNullOrWhiteSpace(provinceEntry.Text))
                            {
                                valid = false;
                                error += "Billing province/state required.\n";
                            }
                        }

                        if (string.IsNullOrWhiteSpace(postalEntry.Text))
                        {
                            valid = false;
                            error += "Billing postal code required.\n";
                        }

                        // On any failure the combined message is shown and the handler stops
                        // before the request is built.
                        if (!valid)
                        {
                            await DisplayAlert(AppResources.ErrorMessageTitle, error, AppResources.OkButtonText);
                            submitButton.IsEnabled = true;
                            return;
                        }

                        // ExpiryMonth and ExpiryYear are cut from the "MM/YY" text, so "07/31"
                        // gives "07" and "31". Only the card fields and the name are trimmed;
                        // address, postal code and city are sent as typed.
                        var body = new Dictionary<string, object>
                        {
                            {"PaymentMethodName", cardNumberEntry.Text.GetCreditCardType()},
                            {"CreditCardNumber", cardNumberEntry.Text.Trim()},
                            {"ExpiryMonth", expiryEntry.Text.Trim().Substring(0, 2)},
                            {"ExpiryYear", expiryEntry.Text.Trim().Substring(3, 2)},
                            {"Cvc", cvvEntry.Text.Trim()},
                            {"FullName", nameEntry.Text.Trim()},
                            {"Address", addressEntry.Text},
                            {"PostalCode", postalEntry.Text},
                            {"City", cityEntry.Text},
                            {"Country", ((Location)billingCountryPicker.SelectedItem).Name}

                        };

                        // The province comes from whichever control is visible: the name of the
                        // picker's selected location or the free text.
                        if (billingProvincePicker.IsVisible)
                        {
                            body.Add("Province", ((Location)billingProvincePicker.SelectedItem).Name);
                        }
                        else
                        {
                            body.Add("Province", provinceEntry.Text);
                        }

                        try
                        {
                            // The shared spinner stays visible while the post is awaited.
                            _activityIndicator.IsVisible = true;

                            var response = await Api.SendRequestAsync(HttpMethod.Post, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Payments, body);

                            _activityIndicator.IsVisible = false;

                            if (response.IsSuccessStatusCode)
                            {
                                // On success the user dismisses the alert and the page is then
                                // popped off the navigation stack.
                                await DisplayAlert(AppResources.Success, "Card Added Successfully.", AppResources.OkButtonText);
                                await Navigation.PopAsync();
                            }
                            else
                            {
                                // On failure the response body is read as a plain string and
                                // matched against known error codes; several codes share one
                                // message.
                                var message = await response.Content.ReadAsStringAsync();
                                switch (message)
                                {
                                    case "error-creditcard-notsupported":
                                    case "error-number-blank":
                                    case "error-card-type-unknown":
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Unknown/Unsupported card type. Please check the number or use a different credit card.", AppResources.OkButtonText);
                                        break;
                                    case "error-name-blank":
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Full Name required.", AppResources.OkButtonText);
                                        break;
                                    case "error-name-not-two-words":
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Full Name field must be two words.", AppResources.OkButtonText);
                                        break;
                                    case "error-address-blank":
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Billing address required.", AppResources.OkButtonText);
                                        break;
                                    case "error-address-long":
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Billing address must be less than 30 characters.", AppResources.OkButtonText);
                                        break;
                                    case "error-city-blank":
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Billing city required.", AppResources.OkButtonText);
                                        break;
                                    case "State/Province cannot be empty.":
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Billing province/state required.", AppResources.OkButtonText);
                                        break;
                                    case "error-postal-blank":
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Billing postal code required.", AppResources.OkButtonText);
                                        break;
                                    case "error-expiry":
                                    case "error-expiry-month":
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Expiry Date is invalid.", AppResources.OkButtonText);
                                        break;
                                    case "error-creditcard-invalid":
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Credit card required.", AppResources.OkButtonText);
                                        break;
                                    case "error-expiry-soon":
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Card expires too soon. Please use a different card.", AppResources.OkButtonText);
                                        break;
                                    // Any body that matches no known code is shown to the user as
                                    // it was received.
                                    default:
                                        await DisplayAlert(AppResources.ErrorMessageTitle, message, AppResources.OkButtonText);
                                        break;
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // If sending the request or showing an alert throws, the whole page
                            // content is replaced with the error view; OnAppearing later puts the
                            // main layout back.
                            App.GoogleAnalytics.SendException(exception);
                            Content = new ErrorView(this);
                        }

                        // Reached after success, a server error or an exception, so the button is
                        // enabled again in every case that does not return early.
                        submitButton.IsEnabled = true;
                    }

                    // The handler is attached to this button instance only; each rebuild creates a
                    // new button with its own handler.
                    submitButton.Clicked += SubmitButton_OnClicked;

                    var stackLayout = new StackLayout
                    {
                        Spacing = 0,
                        Padding = 15,
                        Children =
                        {
                            cardNumberEntry,
                            expiryEntry,
                            cvvEntry,
                            nameEntry,
                            new Separator(50,30),
                            new Label
                            {
                                Text = "Billing Address Information",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                FontFamily = Constants.FontFamily
                            },
                            billingCountryPicker,
                            addressEntry,
                            cityEntry,
                            billingProvincePicker,
                            provinceEntry,
                            postalEntry,
                            submitButton
                        }
                    };

                    // Clearing removes the form from an earlier rebuild. The spinner is added back
                    // first so it sits above the scroll view and can be shown during submission.
                    _mainStacklayout.Children.Clear();
                    _mainStacklayout.Children.Add(_activityIndicator);
                    
                    _mainStacklayout.Children.Add(new ScrollView
                    {
                        Content = stackLayout
                    });
                }
                else
                {
                    // Replaces Content directly, so the main layout stays detached until
                    // OnAppearing assigns it again.
                    Content = new ErrorView(this);
                }
            }
            catch (Exception e)
            {
                // The exception is only reported here; no error view is shown for failures caught
                // at this level.
                App.GoogleAnalytics.SendException(e);
            }
        }
    }
}
