/*
 * Builds an account-details form. Each time the page appears it fetches the registrant's profile
 * and the location list from the common API, then rebuilds a scrolling form of contact, company,
 * billing and shipping fields, prefilled from the profile. Countries are the locations whose
 * ParentLocationID is 0. A country's provinces are the locations whose ParentLocationID equals
 * that country's LocationID, and a country with no such children switches the province field from
 * a picker to free text. The Update Profile button checks the fields, sends them as a name-keyed
 * dictionary in a PUT to the same account endpoint, and on success calls OnAppearing so everything
 * is fetched and rebuilt. A failed load replaces the page content with an ErrorView.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using caldaZo;
using caldaZo.components.elements;
using caldaZo.components.views;
using caldaZo.library.logic;
using caldaZo.library.models;
using caldaZo.library.models.pub;
using caldaZo.resources;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace caldaZo.pages
{
    /// <summary>
    /// Page whose normal content is the long-lived _mainStacklayout. RefreshData swaps the form
    /// inside that stack, while ErrorView replaces Content as a whole until OnAppearing points
    /// Content back at the stack.
    /// </summary>
    public class AccountPage : ContentPageExtendedView
    {
        /// <summary>
        /// Spinner that stays the first child of _mainStacklayout across rebuilds. RefreshData
        /// shows it while the two requests run and hides it once both have returned.
        /// </summary>
        private ActivityIndicator _activityIndicator = new ActivityIndicator { IsRunning = true };
        /// <summary>
        /// Profile from the most recent LoadData call. The picker handlers and the update handler
        /// read this field, not a local copy, so after a refresh they see the newest profile.
        /// </summary>
        private RegistrantPublic _accountDetails;
        /// <summary>
        /// Root layout that outlives each rebuild. It holds the spinner followed by the ScrollView
        /// of the current form.
        /// </summary>
        private StackLayout _mainStacklayout = new StackLayout();
        /// <summary>
        /// Last billing-country picker index. It survives rebuilds because the page instance
        /// persists, and it is written by the country handler and by the restore from server
        /// values. It is reapplied on rebuild only when greater than 0, so index 0 is not restored.
        /// </summary>
        private int bcountryIndex;
        /// <summary>
        /// Last billing-province picker index, written when the billing province picker's selection
        /// changes and reapplied on rebuild only when greater than 0.
        /// </summary>
        private int bprovinceIndex;
        /// <summary>
        /// Shipping counterpart of bcountryIndex, kept the same way and reapplied only when greater
        /// than 0.
        /// </summary>
        private int scountryIndex;
        /// <summary>
        /// Last shipping-province picker index, written when the shipping province picker's
        /// selection changes.
        /// </summary>
        private int sprovinceIndex;

        /// <summary>
        /// Shows only the spinner. No data is requested here; loading starts in OnAppearing.
        /// </summary>
        public AccountPage()
        {
            Title = "Account Details";
            BackgroundColor = Color.White;
            // The Menu item opens the side menu by setting IsPresented on the application's main
            // page, which it casts to MainPage. It relies on the main page being of that type.
            ToolbarItems.Add(new ToolbarItem("Menu", "", () =>
            {
                ((MainPage)Application.Current.MainPage).IsPresented = true;
            }, ToolbarItemOrder.Default, 0));

            _mainStacklayout.Children.Add(_activityIndicator);
            Content = _mainStacklayout;
        }

        /// <summary>
        /// Sends a GET to CommonAPI plus Endpoints.Account and deserializes the JSON body into
        /// RegistrantPublic. It returns null for a non-success status or any exception, and
        /// RefreshData treats null as a failed load.
        /// </summary>
        private async Task<RegistrantPublic> LoadData()
        {
            try
            {
                HttpResponseMessage response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account);

                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<RegistrantPublic>(content);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends a GET to CommonAPI plus Endpoints.Locations. The body is wrapped in a
        /// LocationsObject, and only its locations list is returned. Both catch branches return
        /// null, so a malformed body and a failed request look the same to the caller.
        /// </summary>
        private async Task<List<Location>> LoadLocations()
        {
            try
            {
                HttpResponseMessage response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Locations);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var data = JsonConvert.DeserializeObject<LocationsObject>(content).locations;
                    return data;
                }
                else
                {
                    return null;
                }
            }
            catch (JsonReaderException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Async void, so no caller can observe its exceptions. The whole body is therefore
        /// wrapped: any exception goes to analytics and the page shows an ErrorView. Every handler
        /// built here is a closure over this call's local controls and the locations list, so each
        /// rebuild wires a fresh, independent set.
        /// </summary>
        async void RefreshData()
        {
            try
            {
                _activityIndicator.IsVisible = true;
                // The two requests are awaited one after the other, profile first and then
                // locations. A failure in either yields null rather than throwing.
                _accountDetails = await LoadData();
                List<Location> locations = await LoadLocations();
                _activityIndicator.IsVisible = false;

                // The form is built only when both requests succeeded; otherwise Content becomes
                // an ErrorView.
                if (_accountDetails != null && locations != null)
                {
                    // Holds the whole new form. It is attached to the page only at the end, so the
                    // previous form stays on screen while this one is built.
                    var stack = new StackLayout
                    {
                        Padding = 30,
                    };

                    var changePasswordButton = new Button { Text = "Change Password" };
                    // Font size is 11 on iOS and 12 on every other platform.
                    changePasswordButton.FontSize = Device.RuntimePlatform == Device.iOS ? 11 : 12;
                    changePasswordButton.FontFamily = Constants.FontFamily;
                    changePasswordButton.BackgroundColor = Color.White;
                    changePasswordButton.TextColor = Color.Black;
                    changePasswordButton.HorizontalOptions = LayoutOptions.Center;
                    changePasswordButton.WidthRequest = 150;
                    changePasswordButton.BorderColor = Color.Black;
                    changePasswordButton.BorderWidth = 1;
                    changePasswordButton.CornerRadius = 10;

                    // Sign-in is re-checked on every click, so a user who is no longer signed in
                    // is sent to SignInPage instead of ChangePasswordPage.
                    changePasswordButton.Clicked += async (sender, e) =>
                    {
                        bool isSignedIn = await Settings.IsLoggedIn();
                        if (isSignedIn)
                        {
                            await Navigation.PushAsync(new ChangePasswordPage());
                        }
                        else
                        {
                            await Navigation.PushAsync(new SignInPage());
                        }

                    };

                    var changeEmailButton = new Button
                    {
                        Text = "Change Email",
                        FontSize = Device.RuntimePlatform == Device.iOS ? 11 : 12,
                        FontFamily = Constants.FontFamily,
                        BackgroundColor = Color.White,
                        TextColor = Color.Black,
                        HorizontalOptions = LayoutOptions.Center,
                        BorderColor = Color.Black,
                        BorderWidth = 1,
                        WidthRequest = 150,
                        CornerRadius = 10
                    };

                    // Same sign-in check as the password button, leading to ChangeEmailPage when
                    // signed in.
                    changeEmailButton.Clicked += async (sender, e) =>
                    {
                        bool isSignedIn = await Settings.IsLoggedIn();
                        if (isSignedIn)
                        {
                            await Navigation.PushAsync(new ChangeEmailPage());
                        }
                        else
                        {
                            await Navigation.PushAsync(new SignInPage());
                        }

                    };

                    // The email button is listed first, so it sits to the left of the password
                    // button in this horizontal row.
                    var buttonStack = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { changeEmailButton, changePasswordButton },
                        Margin = new Thickness(0, 0, 0, 10),
                        HorizontalOptions = LayoutOptions.Center
                    };

                    stack.Children.Add(buttonStack);

                    var contactInfoLabel = new Label()
                    {
                        Text = "Contact Information",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 0, 0, 10),
                        FontFamily = Constants.FontFamily,
                    };

                    stack.Children.Add(contactInfoLabel);

                    // Each LabelEntry is prefilled from the profile. The update handler later
                    // reads the inner Entry.Text, so what is sent is what the user edited, not the
                    // values in _accountDetails.
                    LabelEntry fNameEntry = new LabelEntry
                    {
                        PlaceholderText = "First Name",
                        LabelText = "First Name",
                        EntryText = _accountDetails.FName,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };

                    stack.Children.Add(fNameEntry);

                    LabelEntry lNameEntry = new LabelEntry
                    {
                        PlaceholderText = "Last Name",
                        LabelText = "Last Name",
                        EntryText = _accountDetails.LName,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center,
                    };

                    stack.Children.Add(lNameEntry);

                    // Links the first-name entry to the last-name entry through Next. The
                    // following Next and NextPicker assignments continue this chain down the form.
                    fNameEntry.Entry.Next = lNameEntry.Entry;

                    LabelEntry cellPhoneEntry = new LabelEntry
                    {
                        PlaceholderText = "Cell Phone",
                        LabelText = "Cell Phone",
                        EntryText = _accountDetails.CellPhone,
                        EntryKeyboard = Keyboard.Telephone,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center

                    };

                    stack.Children.Add(cellPhoneEntry);

                    lNameEntry.Entry.Next = cellPhoneEntry.Entry;

                    // An unverified cell phone gets a button that opens the verification page;
                    // otherwise a plain "Verified" label is shown under the field.
                    if (_accountDetails.CellPhoneVerified == false)
                    {
                        var verifyCellPhoneButton = new Button
                        {
                            Text = "Verify Cell Phone",
                            WidthRequest = 250,
                            HorizontalOptions = LayoutOptions.Center,
                            FontFamily = Constants.FontFamily,
                            CornerRadius = 10,
                            BackgroundColor = Color.FromHex(Constants.Color_Green),
                            TextColor = Color.White,
                            Margin = new Thickness(0, 10),
                        };

                        verifyCellPhoneButton.Clicked += async (object s, EventArgs e) =>
                        {
                            // Passes the entry's current text, so a number edited but not yet
                            // saved is the one sent to the verification page.
                            await Navigation.PushAsync(new VerifyCellPhonePage(cellPhoneEntry.Entry.Text));

                        };

                        stack.Children.Add(verifyCellPhoneButton);
                    }
                    else
                    {
                        Label labelVerified = new Label
                        {
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            Text = "Verified",
                            FontSize = 12,
                            FontFamily = Constants.FontFamily,
                        };
                        stack.Children.Add(labelVerified);
                    }

                    LabelEntry homePhoneEntry = new LabelEntry
                    {
                        PlaceholderText = "Home Phone",
                        LabelText = "Home Phone",
                        EntryText = _accountDetails.HomePhone,
                        EntryKeyboard = Keyboard.Telephone,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center,
                    };

                    stack.Children.Add(homePhoneEntry);
                    // Continues the chain from the cell phone entry to the home phone entry,
                    // whichever of the button or label sits between them.
                    cellPhoneEntry.Entry.Next = homePhoneEntry.Entry;

                    LabelEntry workPhoneEntry = new LabelEntry
                    {
                        PlaceholderText = "Work Phone",
                        LabelText = "Work Phone",
                        EntryText = _accountDetails.WorkPhone,
                        EntryKeyboard = Keyboard.Telephone,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };

                    stack.Children.Add(workPhoneEntry);
                    homePhoneEntry.Entry.Next = workPhoneEntry.Entry;

                    LabelEntry faxPhoneEntry = new LabelEntry
                    {
                        PlaceholderText = "Fax",
                        LabelText = "Fax",
                        EntryText = _accountDetails.Fax,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        EntryKeyboard = Keyboard.Telephone,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    stack.Children.Add(faxPhoneEntry);
                    workPhoneEntry.Entry.Next = faxPhoneEntry.Entry;

                    // Separator that closes the contact section before the company details.
                    stack.Children.Add(new Separator(50, 30));

                    var companyDetailsLabel = new Label()
                    {
                        Text = "Company Details",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 0, 5, 5),
                        FontFamily = Constants.FontFamily,
                    };

                    stack.Children.Add(companyDetailsLabel);

                    LabelEntry companyNameEntry = new LabelEntry
                    {
                        PlaceholderText = "Company Name",
                        LabelText = "Company Name",
                        EntryText = _accountDetails.CompanyName,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };

                    stack.Children.Add(companyNameEntry);
                    // Moves the chain from the fax entry into the company section.
                    faxPhoneEntry.Entry.Next = companyNameEntry.Entry;

                    LabelEntry taxNumberEntry = new LabelEntry
                    {
                        PlaceholderText = "Resale Tax Number",
                        LabelText = "Resale Tax Number",
                        EntryText = _accountDetails.CompanyTaxNumber,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };

                    stack.Children.Add(taxNumberEntry);

                    companyNameEntry.Entry.Next = taxNumberEntry.Entry;

                    stack.Children.Add(new Separator(50, 30));

                    var billingAddressLabel = new Label()
                    {
                        Text = "Billing Address",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 0, 5, 5),
                        FontFamily = Constants.FontFamily,
                    };
                    stack.Children.Add(billingAddressLabel);

                    // Only top-level locations (ParentLocationID 0) are offered as countries. The
                    // list keeps the order of the locations response, and the stored picker
                    // indexes refer to that order.
                    LabelPicker billingCountryPicker = new LabelPicker
                    {
                        PickerItemsSource = locations.FindAll(x => x.ParentLocationID == 0),
                        PickerItemDisplayBinding = new Binding(nameof(Location.Name)),
                        LabelText = "Billing Country",
                    };

                    stack.Children.Add(billingCountryPicker);

                    // The tax-number entry hands off to the billing country picker through
                    // NextPicker rather than Next.
                    taxNumberEntry.Entry.NextPicker = billingCountryPicker.Picker;

                    // The previous index is restored before the change handler below is attached,
                    // so this restore alone does not fill the province picker. The server-value
                    // block further down does that.
                    if (bcountryIndex > 0)
                    {
                        billingCountryPicker.Picker.SelectedIndex = bcountryIndex;
                    }

                    LabelEntry addressEntry = new LabelEntry
                    {
                        PlaceholderText = "Billing Address",
                        LabelText = "Billing Address",
                        EntryText = _accountDetails.BillingAddress,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center

                    };

                    stack.Children.Add(addressEntry);

                    LabelEntry cityEntry = new LabelEntry
                    {
                        PlaceholderText = "Billing City",
                        LabelText = "Billing City",
                        EntryText = _accountDetails.BillingCity,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center,
                    };
                    stack.Children.Add(cityEntry);

                    addressEntry.Entry.Next = cityEntry.Entry;

                    // Starts with no items and a "Select a Country First" label. It is filled once
                    // a country with child locations is selected.
                    LabelPicker billingProvincePicker = new LabelPicker
                    {
                        PickerItemDisplayBinding = new Binding(nameof(Location.Name)),
                        LabelText = "Select a Country First",
                    };
                    if (bprovinceIndex > 0)
                    {
                        billingProvincePicker.Picker.SelectedIndex = bprovinceIndex;
                    }

                    // Free-text province, hidden until the selected country turns out to have no
                    // child locations.
                    LabelEntry provinceEntry = new LabelEntry
                    {
                        PlaceholderText = "Billing Province/State",
                        LabelText = "Billing Province/State",
                        EntryText = _accountDetails.BillingProvince,
                        IsVisible = false,
                        HorizontalOptions = LayoutOptions.Center,
                    };

                    // Records the new index. For a country with children it loads them into the
                    // province picker; for example, a country with LocationID 5 lists every
                    // location whose ParentLocationID is 5. It then shows the picker, clears and
                    // hides the free-text entry, and reselects the profile's province. A country
                    // without children shows the free-text entry instead. Either way, focus then
                    // moves to the address entry.
                    billingCountryPicker.Picker.SelectedIndexChanged += (object sender, EventArgs args) =>
                    {
                        bcountryIndex = billingCountryPicker.Picker.SelectedIndex;
                        if (locations.FindAll(x => x.ParentLocationID == ((Location)billingCountryPicker.Picker.SelectedItem).LocationID).Count > 0)
                        {
                            billingProvincePicker.PickerItemsSource = locations.FindAll(x => x.ParentLocationID == ((Location)billingCountryPicker.Picker.SelectedItem).LocationID);
                            billingProvincePicker.IsVisible = true;
                            billingProvincePicker.LabelText = "Select a Province/State";
                            // Clearing the text means a province typed for a previously chosen
                            // country cannot satisfy the fallback province check in the update
                            // handler.
                            provinceEntry.Entry.Text = "";
                            provinceEntry.IsVisible = false;

                            // The profile's province is matched by ID or by name against the whole
                            // location list, and the first match in list order wins.
                            if (_accountDetails.BillingProvinceLocationID > 0 || !string.IsNullOrWhiteSpace(_accountDetails.BillingProvince))
                            {
                                billingProvincePicker.Picker.SelectedItem = locations.Find(x => x.LocationID == _accountDetails.BillingProvinceLocationID || x.Name == _accountDetails.BillingProvince);
                            }

                            // The city entry's next step follows whichever province control is
                            // shown: the picker here, the free-text entry in the else branch.
                            cityEntry.Entry.NextPicker = billingProvincePicker.Picker;
                        }
                        else
                        {
                            billingProvincePicker.IsVisible = false;
                            provinceEntry.IsVisible = true;

                            cityEntry.Entry.Next = provinceEntry.Entry;
                        }

                        // Runs after every country change, including ones set from code, so
                        // loading a saved country also moves focus to the address entry.
                        addressEntry.Focus();
                    };

                    //Setting country selection if The AccountDetails Information has one came back from server
                    if (_accountDetails.BillingCountryLocationID > 0 || !string.IsNullOrWhiteSpace(_accountDetails.BillingCountry))
                    {
                        // Matches by ID or by name, and the first match in list order wins.
                        // Assigning SelectedItem can raise the handler above. The code below
                        // repeats the same setup, so the province list is also filled when the
                        // picker was already at that index and no event fires.
                        billingCountryPicker.Picker.SelectedItem = locations.Find(x => x.LocationID == _accountDetails.BillingCountryLocationID || x.Name == _accountDetails.BillingCountry);

                        // Records the index so the next rebuild restores this country.
                        bcountryIndex = billingCountryPicker.Picker.SelectedIndex;

                        if (locations.FindAll(x => x.ParentLocationID == ((Location)billingCountryPicker.Picker.SelectedItem).LocationID).Count > 0)
                        {
                            billingProvincePicker.PickerItemsSource = locations.FindAll(x => x.ParentLocationID == ((Location)billingCountryPicker.Picker.SelectedItem).LocationID);
                            billingProvincePicker.IsVisible = true;
                            billingProvincePicker.LabelText = "Select a Province/State";
                            provinceEntry.Entry.Text = "";
                            provinceEntry.IsVisible = false;

                            if (_accountDetails.BillingProvinceLocationID > 0 || !string.IsNullOrWhiteSpace(_accountDetails.BillingProvince))
                            {
                                billingProvincePicker.Picker.SelectedItem = locations.Find(x => x.LocationID == _accountDetails.BillingProvinceLocationID || x.Name == _accountDetails.BillingProvince);
                            }

                            cityEntry.Entry.NextPicker = billingProvincePicker.Picker;
                        }
                        else
                        {
                            billingProvincePicker.IsVisible = false;
                            provinceEntry.IsVisible = true;

                            cityEntry.Entry.Next = provinceEntry.Entry;
                        }
                    }

                    // Both province controls are added. The picker shows unless a country without
                    // children was selected, in which case the free-text entry shows instead.
                    stack.Children.Add(billingProvincePicker);
                    stack.Children.Add(provinceEntry);


                    LabelEntry postalEntry = new LabelEntry
                    {
                        PlaceholderText = "Billing Postal Code",
                        LabelText = "Billing Postal Code",
                        EntryText = _accountDetails.BillingPostalCode,
                        Margin = new Thickness(0, 0, 5, 0),
                        HorizontalOptions = LayoutOptions.Center
                    };
                    stack.Children.Add(postalEntry);


                    // A province choice moves focus to the postal code and records the index for
                    // the next rebuild.
                    billingProvincePicker.Picker.SelectedIndexChanged += (object s, EventArgs e) =>
                    {
                        postalEntry.Focus();
                        bprovinceIndex = billingProvincePicker.Picker.SelectedIndex;
                    };


                    stack.Children.Add(new Separator(50, 30));

                    var sameShippingAddressLabel = new Label()
                    {
                        Text = "Same Shipping Address",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                    };
                    stack.Children.Add(sameShippingAddressLabel);

                    // The switch starts off. Its saved value is applied only after its Toggled
                    // handler is attached further down.
                    var sameShippingAddressSwitch = new Switch
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                    };

                    stack.Children.Add(sameShippingAddressSwitch);

                    var shippingAddressInfoLabel = new Label()
                    {
                        Text = "Shipping Address Information",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 0, 0, 10),
                        FontFamily = Constants.FontFamily,
                    };

                    stack.Children.Add(shippingAddressInfoLabel);

                    // Shipping countries come from the same top-level filter as billing countries.
                    LabelPicker shippingCountryPicker = new LabelPicker
                    {
                        PickerItemsSource = locations.FindAll(x => x.ParentLocationID == 0),
                        PickerItemDisplayBinding = new Binding(nameof(Location.Name)),
                        LabelText = "Shipping Country",
                    };

                    stack.Children.Add(shippingCountryPicker);

                    // Restored before the shipping change handler is attached, the same as for
                    // billing.
                    if (scountryIndex > 0)
                    {
                        shippingCountryPicker.Picker.SelectedIndex = scountryIndex;
                    }

                    LabelEntry addressSEntry = new LabelEntry
                    {
                        PlaceholderText = "Shipping Address",
                        LabelText = "Shipping Address",
                        EntryText = _accountDetails.ShippingAddress,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };

                    stack.Children.Add(addressSEntry);

                    LabelEntry citySEntry = new LabelEntry
                    {
                        PlaceholderText = "Shipping City",
                        LabelText = "Shipping City",
                        EntryText = _accountDetails.ShippingCity,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    stack.Children.Add(citySEntry);

                    addressSEntry.Entry.Next = citySEntry.Entry;

                    // Free-text shipping province, hidden until a shipping country without child
                    // locations is selected.
                    LabelEntry provinceSEntry = new LabelEntry
                    {
                        PlaceholderText = "Shipping Province/State",
                        LabelText = "Shipping Province/State",
                        EntryText = _accountDetails.ShippingProvince,
                        IsVisible = false,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center,
                    };


                    LabelPicker shippingProvincePicker = new LabelPicker
                    {
                        PickerItemDisplayBinding = new Binding(nameof(Location.Name)),
                        LabelText = "Select a Country First",
                    };

                    // Mirrors the billing country handler but rewires no Next links. The shipping
                    // city always chains straight to the postal code.
                    shippingCountryPicker.Picker.SelectedIndexChanged += (object sender, EventArgs args) =>
                    {
                        scountryIndex = shippingCountryPicker.Picker.SelectedIndex;
                        if (locations.FindAll(x => x.ParentLocationID == ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID).Count > 0)
                        {
                            shippingProvincePicker.PickerItemsSource = locations.FindAll(x => x.ParentLocationID == ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID);
                            shippingProvincePicker.IsVisible = true;
                            shippingProvincePicker.LabelText = "Select a Province/State";
                            provinceSEntry.Entry.Text = "";
                            provinceSEntry.IsVisible = false;

                            if (_accountDetails.ShippingProvinceLocationID > 0 || !string.IsNullOrWhiteSpace(_accountDetails.ShippingProvince))
                            {
                                shippingProvincePicker.Picker.SelectedItem = locations.Find(x => x.LocationID == _accountDetails.ShippingProvinceLocationID || x.Name == _accountDetails.ShippingProvince);
                            }
                        }
                        else
                        {
                            shippingProvincePicker.IsVisible = false;
                            provinceSEntry.IsVisible = true;
                        }

                        addressSEntry.Focus();
                    };

                    // Restores the saved shipping country by ID or name. As with billing, the
                    // block repeats the handler's work in case no change event fires.
                    if (_accountDetails.ShippingCountryLocationID > 0 || !string.IsNullOrWhiteSpace(_accountDetails.ShippingCountry))
                    {
                        shippingCountryPicker.Picker.SelectedItem = locations.Find(x => x.LocationID == _accountDetails.ShippingCountryLocationID || x.Name == _accountDetails.ShippingCountry);

                        scountryIndex = shippingCountryPicker.Picker.SelectedIndex;

                        if (locations.FindAll(x => x.ParentLocationID == ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID).Count > 0)
                        {
                            shippingProvincePicker.PickerItemsSource = locations.FindAll(x => x.ParentLocationID == ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID);
                            shippingProvincePicker.IsVisible = true;
                            shippingProvincePicker.LabelText = "Select a Province/State";
                            provinceSEntry.Entry.Text = "";
                            provinceSEntry.IsVisible = false;

                            if (_accountDetails.ShippingProvinceLocationID > 0 || !string.IsNullOrWhiteSpace(_accountDetails.ShippingProvince))
                            {
                                shippingProvincePicker.Picker.SelectedItem = locations.Find(x => x.LocationID == _accountDetails.ShippingProvinceLocationID || x.Name == _accountDetails.ShippingProvince);
                            }
                        }
                        else
                        {
                            shippingProvincePicker.IsVisible = false;
                            provinceSEntry.IsVisible = true;
                        }
                    }

                    stack.Children.Add(shippingProvincePicker);
                    stack.Children.Add(provinceSEntry);

                    LabelEntry postalSEntry = new LabelEntry
                    {
                        PlaceholderText = "Shipping Postal Code",
                        LabelText = "Shipping Postal Code",
                        EntryText = _accountDetails.ShippingPostalCode,
                        HorizontalOptions = LayoutOptions.Center,
                    };
                    stack.Children.Add(postalSEntry);
                    // The shipping chain skips the province controls and goes from city to postal
                    // code.
                    citySEntry.Entry.Next = postalSEntry.Entry;

                    shippingProvincePicker.Picker.SelectedIndexChanged += (s, e) =>
                    {
                        sprovinceIndex = shippingProvincePicker.Picker.SelectedIndex;
                        postalSEntry.Focus();
                    };

                    // Hides every shipping control while "same address" is on. Turning it off
                    // restores them, choosing the province control by whether the currently
                    // selected shipping country has child locations.
                    sameShippingAddressSwitch.Toggled += (object o, ToggledEventArgs e) =>
                    {
                        // When on, every shipping control is hidden, including the section
                        // heading.
                        if (e.Value)
                        {
                            shippingAddressInfoLabel.IsVisible = false;
                            shippingCountryPicker.IsVisible = false;
                            addressSEntry.IsVisible = false;
                            citySEntry.IsVisible = false;
                            provinceSEntry.IsVisible = false;
                            shippingProvincePicker.IsVisible = false;
                            postalSEntry.IsVisible = false;
                        }
                        else
                        {
                            shippingAddressInfoLabel.IsVisible = true;
                            shippingCountryPicker.IsVisible = true;
                            addressSEntry.IsVisible = true;
                            citySEntry.IsVisible = true;
                            if (shippingCountryPicker.Picker.SelectedItem == null || locations.FindAll(x => x.ParentLocationID == ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID).Count > 0)
                            {
                                shippingProvincePicker.IsVisible = true;
                            }
                            else
                            {
                                provinceSEntry.IsVisible = true;
                            }
                            postalSEntry.IsVisible = true;
                        }
                    };

                    // Applied after the Toggled handler is attached, so a saved true value hides
                    // the shipping section. False is the switch's starting value, so no event
                    // fires and the controls stay as built.
                    sameShippingAddressSwitch.IsToggled = _accountDetails.SameShippingBillingAddress;

                    var updateProfileButton = new Button
                    {
                        Text = "Update Profile",
                        BackgroundColor = Color.FromHex(Constants.Color_Green),
                        FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                        TextColor = Color.White,
                        Margin = new Thickness(0, 10, 0, 0),
                        WidthRequest = 250,
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = Constants.FontFamily,
                        CornerRadius = 10,
                    };

                    stack.Children.Add(updateProfileButton);

                    // Runs every check before deciding, collecting one message per failed field
                    // into alertString so the user sees all problems at once.
                    updateProfileButton.Clicked += async (object sender, EventArgs e) =>
                    {
                        Boolean valid = true;
                        string alertString = "";
                        if (string.IsNullOrWhiteSpace(fNameEntry.Entry.Text))
                        {
                            valid = false;
                            alertString += "First name required.\n";
                        }

                        if (string.IsNullOrWhiteSpace(lNameEntry.Entry.Text))
                        {
                            valid = false;
                            alertString += "Last name required.\n";
                        }

                        // A country counts as chosen only if the picker has an index, has a
                        // selected item, and that Location has a LocationID above 0.
                        if (billingCountryPicker.Picker.SelectedIndex == -1 || billingCountryPicker.Picker.SelectedItem == null || ((Location)billingCountryPicker.Picker.SelectedItem).LocationID <= 0)
                        {
                            valid = false;
                            alertString += "Billing country required.\n";
                        }

                        if (string.IsNullOrWhiteSpace(addressEntry.Entry.Text))
                        {
                            valid = false;
                            alertString += "Billing address required.\n";
                        }

                        if (string.IsNullOrWhiteSpace(cityEntry.Entry.Text))
                        {
                            valid = false;
                            alertString += "Billing city required.\n";
                        }

                        // The province passes when the picker holds a location with a positive ID;
                        // otherwise non-blank free text is required. For example, for a country
                        // without children the picker index stays -1, so the typed entry must be
                        // non-empty.
                        if (billingProvincePicker.Picker.SelectedIndex == -1 || billingProvincePicker.Picker.SelectedItem == null || ((Location)billingProvincePicker.Picker.SelectedItem).LocationID <= 0)
                        {
                            if (string.IsNullOrWhiteSpace(provinceEntry.Entry.Text))
                            {
                                valid = false;
                                alertString += "Billing province/state required.\n";
                            }
                        }

                        if (string.IsNullOrWhiteSpace(postalEntry.Entry.Text))
                        {
                            valid = false;
                            alertString += "Billing postal code required.\n";
                        }
                        // Shipping checks are skipped while the switch is on, because the billing
                        // values are then sent as the shipping values.
                        if (!sameShippingAddressSwitch.IsToggled)
                        {
                            if (shippingCountryPicker.Picker.SelectedIndex == -1 || shippingCountryPicker.Picker.SelectedItem == null || ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID <= 0)
                            {
                                valid = false;
                                alertString += "Shipping country required.\n";
                            }

                            if (string.IsNullOrWhiteSpace(addressSEntry.Entry.Text))
                            {
                                valid = false;
                                alertString += "Shipping address required.\n";
                            }

                            if (string.IsNullOrWhiteSpace(citySEntry.Entry.Text))
                            {
                                valid = false;
                                alertString += "Shipping city required.\n";
                            }

                            if (shippingProvincePicker.Picker.SelectedIndex == -1 || shippingProvincePicker.Picker.SelectedItem == null || ((Location)shippingProvincePicker.Picker.SelectedItem).LocationID <= 0)
                            {
                                if (string.IsNullOrWhiteSpace(provinceSEntry.Entry.Text))
                                {
                                    valid = false;
                                    alertString += "Shipping province/state required.\n";
                                }
                            }

                            if (string.IsNullOrWhiteSpace(postalSEntry.Entry.Text))
                            {
                                valid = false;
                                alertString += "Shipping postal code required.\n";
                            }
                        }

                        if (valid)
                        {
                            // Most keys are RegistrantPublic property names taken with nameof, and
                            // the shipping keys are written as string literals. Values are mixed:
                            // entry text, integer LocationIDs, and the switch state as the string
                            // "True" or "False".
                            Dictionary<string, object> body = new Dictionary<string, object>();
                            body.Add(nameof(_accountDetails.FName), fNameEntry.Entry.Text);
                            body.Add(nameof(_accountDetails.LName), lNameEntry.Entry.Text);
                            body.Add(nameof(_accountDetails.SameShippingBillingAddress), sameShippingAddressSwitch.IsToggled.ToString());
                            body.Add(nameof(_accountDetails.CellPhone), cellPhoneEntry.Entry.Text);
                            body.Add(nameof(_accountDetails.HomePhone), homePhoneEntry.Entry.Text);
                            body.Add(nameof(_accountDetails.WorkPhone), workPhoneEntry.Entry.Text);
                            body.Add(nameof(_accountDetails.Fax), faxPhoneEntry.Entry.Text);
                            body.Add(nameof(_accountDetails.CompanyName), companyNameEntry.Entry.Text);
                            body.Add(nameof(_accountDetails.CompanyTaxNumber), taxNumberEntry.Entry.Text);

                            // The checks above ensure a Location is selected in the billing
                            // country picker before this cast.
                            body.Add(nameof(_accountDetails.BillingCountry), ((Location)billingCountryPicker.Picker.SelectedItem).Name);
                            body.Add(nameof(_accountDetails.BillingCountryLocationID), ((Location)billingCountryPicker.Picker.SelectedItem).LocationID);
                            body.Add(nameof(_accountDetails.BillingAddress), addressEntry.Entry.Text);
                            body.Add(nameof(_accountDetails.BillingCity), cityEntry.Entry.Text);
                            body.Add(nameof(_accountDetails.BillingPostalCode), postalEntry.Entry.Text);

                            // Picker visibility decides the source. BillingProvinceLocationID is
                            // sent only when the province came from the picker; free text sends
                            // just the name.
                            if (billingProvincePicker.IsVisible)
                            {
                                body.Add(nameof(_accountDetails.BillingProvince), ((Location)billingProvincePicker.Picker.SelectedItem).Name);
                                body.Add(nameof(_accountDetails.BillingProvinceLocationID), ((Location)billingProvincePicker.Picker.SelectedItem).LocationID);
                            }
                            else
                            {
                                body.Add(nameof(_accountDetails.BillingProvince), provinceEntry.Entry.Text);
                            }

                            // With the switch on, every shipping key is filled from the billing
                            // controls, following the same picker-or-text rule for the province.
                            if (sameShippingAddressSwitch.IsToggled)
                            {
                                body.Add("ShippingCountry", ((Location)billingCountryPicker.Picker.SelectedItem).Name);
                                body.Add("ShippingCountryLocationID", ((Location)billingCountryPicker.Picker.SelectedItem).LocationID);
                                body.Add("ShippingAddress", addressEntry.Entry.Text);
                                body.Add("ShippingCity", cityEntry.Entry.Text);
                                body.Add("ShippingPostalCode", postalEntry.Entry.Text);
                                if (billingProvincePicker.IsVisible)
                                {
                                    body.Add("ShippingProvince", ((Location)billingProvincePicker.Picker.SelectedItem).Name);
                                    body.Add("ShippingProvinceLocationID", ((Location)billingProvincePicker.Picker.SelectedItem).LocationID);
                                }
                                else
                                {
                                    body.Add("ShippingProvince", provinceEntry.Entry.Text);
                                }
                            }
                            else
                            {
                                body.Add("ShippingCountry", ((Location)shippingCountryPicker.Picker.SelectedItem).Name);
                                body.Add("ShippingCountryLocationID", ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID);
                                body.Add("ShippingAddress", addressSEntry.Entry.Text);
                                body.Add("ShippingCity", citySEntry.Entry.Text);
                                body.Add("ShippingPostalCode", postalSEntry.Entry.Text);
                                if (shippingProvincePicker.IsVisible)
                                {
                                    body.Add("ShippingProvince", ((Location)shippingProvincePicker.Picker.SelectedItem).Name);
                                    body.Add("ShippingProvinceLocationID", ((Location)shippingProvincePicker.Picker.SelectedItem).LocationID);
                                }
                                else
                                {
                                    body.Add("ShippingProvince", provinceSEntry.Entry.Text);
                                }
                            }

                            // An exception from the request is sent to analytics and then handled
                            // the same way as a non-success response.
                            HttpResponseMessage response;
                            try
                            {
                                response = await Api.SendRequestAsync(HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account, body);
                            }
                            catch (Exception ex)
                            {
                                App.GoogleAnalytics.SendException(ex);
                                response = null;
                            }

                            if (response != null && response.IsSuccessStatusCode)
                            {
                                await DisplayAlert(AppResources.Success, "Successfully Updated!", AppResources.OkButtonText);
                                // Re-runs OnAppearing to fetch the saved profile and rebuild the
                                // form. The index fields carry the picker selections into the
                                // rebuild.
                                OnAppearing();
                            }
                            else
                            {
                                // The failure alert is shown through the application's main page
                                // rather than this page.
                                await Application.Current.MainPage.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                            }
                        }
                        else
                        {
                            // Shows every collected message, one per line, and sends nothing.
                            await DisplayAlert("Invalid Field(s)", alertString, AppResources.OkButtonText);
                        }

                    };

                    // Clearing and re-adding the spinner keeps it as the first child. The previous
                    // form is removed only at this point, once the new one is complete.
                    _mainStacklayout.Children.Clear();
                    _mainStacklayout.Children.Add(_activityIndicator);
                    var restulstack = new ScrollView() { Content = stack };
                    _mainStacklayout.Children.Add(restulstack);


                }
                else
                {
                    // Replaces Content itself, not the stack. The next OnAppearing sets Content
                    // back to _mainStacklayout.
                    Content = new ErrorView(this);
                }
            }
            catch (Exception ex)
            {
                // Any exception during loading or building is sent to analytics before the error
                // view is shown.
                App.GoogleAnalytics.SendException(ex);
                Content = new ErrorView(this);
            }
        }

        /// <summary>
        /// Runs on every appearance, including a return from a pushed page. It points Content back
        /// at the root stack, which undoes an earlier ErrorView, and starts a new load without
        /// awaiting it.
        /// </summary>
        protected override void OnAppearing()
        {
            Content = _mainStacklayout;
            RefreshData();
        }
    }
}
