/*
 * Shows and edits the signed-in user's account profile on a Xamarin.Forms page. Each time the page
 * appears, OnAppearing calls RefreshData, which awaits LoadData for the account and then
 * LoadLocations for the flat country and province list. It then rebuilds the whole form inside a
 * new ScrollView, prefilling the fields from the loaded account. Each country picker lists
 * top-level locations; choosing a country either fills a province picker with that country's child
 * locations or shows a free-text province entry. The Update Profile handler validates the form,
 * packs the values into a dictionary and sends them with PUT to the same account endpoint the data
 * was read from, then reloads the page on success. The salutation, suffix and address-type pickers
 * and the index fields are class fields, so they persist across rebuilds, while every other
 * control is recreated each time.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Forms;
using caldaZo.Common.components;
using System.Collections.Generic;
using caldaZo.Common.resources;
using caldaZo.Common.library.logic;
using caldaZo.Common.components.elements;
using caldaZo.Common.library.models;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.components.views;

namespace caldaZo.Common.pages
{
    /// <summary>
    /// Derives from ContentPageExtendedView. Everything beyond the loading indicator is built in
    /// RefreshData rather than in the constructor, because it depends on the account and location
    /// data fetched each time the page appears.
    /// </summary>
    public class AccountPage : ContentPageExtendedView
    {
        /// <summary>
        /// Latest account loaded by RefreshData. Handlers created during a build read this field
        /// when they fire, so after a reload they see the newest account. It is assigned before the
        /// null check, so a failed load leaves it null.
        /// </summary>
        RegistrantPublic _accountDetails;

        /// <summary>
        /// Created running and reused across reloads. RefreshData only toggles IsVisible, showing
        /// the indicator during the two requests and hiding it before the form is built.
        /// </summary>
        ActivityIndicator _activityIndicator = new ActivityIndicator() { IsRunning = true };

        /// <summary>
        /// Kept as a field, unlike most controls, so its item list survives each rebuild.
        /// RefreshData fills it only while it is empty.
        /// </summary>
        LabelPicker suffixPicker = new LabelPicker() { PickerTitle = "Suffix", LabelText = "Suffix" };
        /// <summary>
        /// The keys are what the picker lists and what gets submitted. The values are used only to
        /// map a saved suffix to a picker item. The blank key lets the user choose no suffix and is
        /// never looked up, because a lookup happens only for a non-blank saved value.
        /// </summary>
        Dictionary<string, string> suffixList = new Dictionary<string, string>()
        {
            {"", null },
            {"Jr", "Jr" },
            {"Sr","Sr" },
            {"MD", "MD"},
            {"PhD", "PhD" }
        };
        string salutation;

        LabelPicker salutationPicker = new LabelPicker() { PickerTitle = "Salutation", LabelText = "Salutation" };
        /// <summary>
        /// Same scheme as the suffix list: the keys are shown and submitted, and the values map a
        /// non-blank saved salutation to the item to select.
        /// </summary>
        Dictionary<string, string> salutationList = new Dictionary<string, string>()
        {
            {"", null },
            {"Sir", "Sir" },
            {"Mrs", "Mrs" },
            {"Ms","Ms" },
            { "Mr", "Mr"},
            {"Dr", "Dr" },
            {"Prof", "Prof" },
            {"Master", "Master" },
            {"Madam", "Madam" }
        };
        string suffix;

        LabelPicker addressTypePicker = new LabelPicker() { PickerTitle = "Address Type", LabelText = "Address Type" };
        /// <summary>
        /// The keys become the picker items. The page submits the picker's SelectedIndex, not these
        /// int values, so what reaches the server is each key's position in the picker.
        /// </summary>
        Dictionary<string, int> addressTypeList = new Dictionary<string, int>()
        {
            {"Residential", 0},
            {"Business", 1 }
        };
        int shippingAddressType;

        /// <summary>
        /// Indexes of the billing and shipping country and province selections. The pickers'
        /// SelectedIndexChanged handlers update them, and for countries so does applying saved
        /// data. They outlive a rebuild, and RefreshData reapplies one to its new picker only when
        /// it is greater than 0.
        /// </summary>
        int bcountryIndex;
        int bprovinceIndex;
        int scountryIndex;
        int sprovinceIndex;

        /// <summary>
        /// Root layout that stays as the page content. RefreshData clears it and adds the indicator
        /// plus a fresh ScrollView, and OnAppearing puts it back as Content after an ErrorView has
        /// replaced it.
        /// </summary>
        StackLayout _mainStacklayout = new StackLayout();
        /// <summary>
        /// Shows only the running indicator. No data is requested here, because OnAppearing starts
        /// the load every time the page is shown.
        /// </summary>
        public AccountPage()
        {
            Title = "Account Details";
            BackgroundColor = Color.White;

            // The Menu item opens the side menu by casting the application's main page to MainPage
            // and setting IsPresented. If the main page is some other type, the cast throws
            // InvalidCastException.
            ToolbarItems.Add(new ToolbarItem("Menu", "", () =>
            {
                ((MainPage)Application.Current.MainPage).IsPresented = true;
            }, order: ToolbarItemOrder.Default, priority: 0));

            _mainStacklayout.Children.Add(_activityIndicator);
            Content = _mainStacklayout;
        }
        /// <summary>
        /// Fetches the account and deserializes the response body into a RegistrantPublic. It
        /// returns null for a non-success status or for any exception, so the caller only has to
        /// check for null.
        /// </summary>
        private async Task<RegistrantPublic> LoadData()
        {
            try
            {
                // The account is read from the common API base plus the account path, the same URL
                // the update handler later sends its PUT to.
                var _response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account);

                if (_response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<RegistrantPublic>(await _response.Content.ReadAsStringAsync());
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
        /// Fetches all locations in one GET and returns the list inside the LocationsObject
        /// wrapper. Countries and provinces arrive in the same flat list and are told apart by
        /// ParentLocationID.
        /// </summary>
        private async Task<List<Location>> LoadLocations()
        {
            try
            {
                var _response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Locations);

                if (_response.IsSuccessStatusCode)
                {
                    string content = await _response.Content.ReadAsStringAsync();
                    // The inner catch maps only malformed JSON to null. Any other exception,
                    // including one from the request itself, is caught by the outer catch, which
                    // also returns null.
                    try
                    {
                        return JsonConvert.DeserializeObject<LocationsObject>(content).locations;
                    }
                    catch(JsonReaderException)
                    {
                        return null;
                    }
                }
                // A non-success status code falls through to here.
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Declared async void because OnAppearing starts it without awaiting. Every exception,
        /// whether from the two loads or from building the form, has to be caught here, where it is
        /// reported to analytics and replaced by an ErrorView.
        /// </summary>
        private async void RefreshData()
        {
            try
            {
                // Shown again on each refresh, since the previous build left it hidden.
                _activityIndicator.IsVisible = true;
                // The two requests run one after the other, account first, and the indicator stays
                // visible across both.
                _accountDetails = await LoadData();
                var locations = await LoadLocations();

                _activityIndicator.IsVisible = false;

                // Both results are required: the form prefills from the account, and the country
                // and province pickers come from the locations. If either is null, the ErrorView
                // is shown instead.
                if (_accountDetails != null && locations != null)
                {
                    // A new host is built on every refresh, so all controls created below, apart
                    // from the field pickers, are discarded together with the previous form.
                    var _host = new StackLayout
                    {
                        Padding = 30,
                    };

                    Button _changePasswordButton = new Button()
                    {
                        Text = "Change Password",
                        FontSize = Device.RuntimePlatform == Device.iOS ? 11 : 12,
                        FontFamily = Constants.FontFamily,
                        BackgroundColor = Color.White,
                        TextColor = Color.Black,
                        HorizontalOptions = LayoutOptions.Center,
                        WidthRequest = 150,
                        BorderColor = Color.Black,
                        BorderWidth = 1,
                        CornerRadius = 10
                    };
                    // Login state is checked when the button is clicked, not when the page is
                    // built. A session that ended while the page was open therefore sends the user
                    // to SignInPage instead.
                    _changePasswordButton.Clicked += async (object sender, EventArgs e) =>
                    {
                        if (await Settings.IsLoggedIn())
                            await Navigation.PushAsync(new ChangePasswordPage());
                        else
                            await Navigation.PushAsync(new SignInPage());
                    };

                    Button _changeEmailButton = new Button()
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
                    // Same click-time login check as the password button, leading to
                    // ChangeEmailPage or SignInPage.
                    _changeEmailButton.Clicked += async (object sender, EventArgs e) =>
                    {
                        if (await Settings.IsLoggedIn())
                            await Navigation.PushAsync(new ChangeEmailPage());
                        else
                            await Navigation.PushAsync(new SignInPage());
                    };

                    Button _deleteAccountButton = new Button()
                    {
                        Text = "Delete Account",
                        FontSize = Device.RuntimePlatform == Device.iOS ? 11 : 12,
                        FontFamily = Constants.FontFamily,
                        BackgroundColor = Color.Red,
                        TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.Center,
                        BorderColor = Color.Black,
                        BorderWidth = 1,
                        Margin = new Thickness(0, 50, 0, 0),
                        WidthRequest = 150,
                        CornerRadius = 10
                    };
                    // Same click-time login check, leading to DeleteAccountPage or SignInPage.
                    _deleteAccountButton.Clicked += async (object sender, EventArgs e) =>
                    {
                        if (await Settings.IsLoggedIn())
                            await Navigation.PushAsync(new DeleteAccountPage());
                        else
                            await Navigation.PushAsync(new SignInPage());
                    };

                    _host.Children.Add(new StackLayout()
                    {
                        Children =
                        {
                            _changeEmailButton,
                            _changePasswordButton
                        },
                        Orientation = StackOrientation.Horizontal,
                        Margin = new Thickness(0,0,0,10),
                        HorizontalOptions = LayoutOptions.Center,
                    });
                    _host.Children.Add(new Label
                    {
                        Text = "Contact Information",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0,0,0,10),
                        FontFamily = Constants.FontFamily,
                        HorizontalTextAlignment = TextAlignment.Center,
                    });
                    _host.Children.Add(new Label
                    {
                        Text = "Salutation",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    });

                    // The picker is a field that survives rebuilds, so items are added only while
                    // it is empty. Without this check, each refresh would append the keys again.
                    if (salutationList.Count > 0 && salutationPicker.Picker.Items.Count <= 0)
                    {
                        foreach (var key in salutationList.Keys)
                            salutationPicker.Picker.Items.Add(key);
                    }
                    // A non-blank saved salutation is mapped through the dictionary to the item to
                    // select; for example, "Dr" selects "Dr". A blank one selects the "" item. A
                    // saved value that is not a key makes the indexer throw KeyNotFoundException,
                    // and the outer catch turns that into the ErrorView.
                    salutationPicker.Picker.SelectedItem = _accountDetails != null && !string.IsNullOrWhiteSpace(_accountDetails.Salutation) ? salutationList[_accountDetails.Salutation] : "";
                    _host.Children.Add(salutationPicker);
                    salutationPicker.Picker.SelectedIndexChanged += (object s, EventArgs e) =>
                    {
                        salutation = salutationPicker.Picker.SelectedItem.ToString();
                    };

                    // Each LabelEntry is prefilled from the matching account property through
                    // EntryText.
                    var fNameEntry = new LabelEntry()
                    {
                        PlaceholderText = "First Name",
                        LabelText = "First Name",
                        EntryText = _accountDetails.FName,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(fNameEntry);
                    // Choosing a salutation moves focus straight to the first-name entry.
                    salutationPicker.Picker.SelectedIndexChanged += (object s, EventArgs e) =>
                        { fNameEntry.Entry.Focus(); };

                    var mNameEntry = new LabelEntry()
                    {
                        PlaceholderText = "Middle Name",
                        LabelText = "Middle Name",
                        EntryText = _accountDetails.MName,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(mNameEntry);
                    // The Next links set where the Next key moves: first name, then middle name,
                    // then last name, then the suffix picker through NextPicker.
                    fNameEntry.Entry.Next = mNameEntry.Entry;

                    LabelEntry lNameEntry = new LabelEntry()
                    {
                        PlaceholderText = "Last Name",
                        LabelText = "Last Name",
                        EntryText = _accountDetails.LName,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(lNameEntry);
                    mNameEntry.Entry.Next = lNameEntry.Entry;

                    _host.Children.Add(new Label
                    {
                        Text = "Suffix",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    });

                    // Same fill-once rule as the salutation picker, guarded only by the item
                    // count.
                    if (suffixPicker.Picker.Items.Count <= 0)
                    {
                        foreach (var key in suffixList.Keys)
                            suffixPicker.Picker.Items.Add(key);
                    }

                    // Same lookup as the salutation. A non-blank saved suffix must be a dictionary
                    // key, or the indexer throws.
                    suffixPicker.Picker.SelectedItem = _accountDetails != null && !string.IsNullOrWhiteSpace(_accountDetails.Suffix) ? suffixList[_accountDetails.Suffix] : "";
                    _host.Children.Add(suffixPicker);
                    suffixPicker.Picker.SelectedIndexChanged += (object s, EventArgs e) =>
                    {
                        suffix = suffixPicker.Picker.SelectedItem.ToString();
                    };
                    // From the last name, the keyboard chain continues into the suffix picker, and
                    // choosing a suffix then focuses the cell phone entry.
                    lNameEntry.Entry.NextPicker = suffixPicker.Picker;

                    var cellPhoneEntry = new LabelEntry()
                    {
                        PlaceholderText = "Cell Phone",
                        LabelText = "Cell Phone",
                        EntryText = _accountDetails.CellPhone,
                        EntryKeyboard = Keyboard.Telephone,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(cellPhoneEntry);
                    suffixPicker.Picker.SelectedIndexChanged += (object s, EventArgs e) => { cellPhoneEntry.Entry.Focus(); };
                    // A verify button appears only when the saved account marks the cell phone as
                    // not verified. Otherwise a plain Verified label is shown.
                    if (!_accountDetails.CellPhoneVerified)
                    {
                        Button _verifyButton = new Button() { Text = "Verify Cell Phone", WidthRequest = 250, HorizontalOptions = LayoutOptions.Center, FontFamily = Constants.FontFamily, CornerRadius = 10, BackgroundColor = Color.FromHex(Constants.Color_Green), TextColor = Color.White, Margin = new Thickness(0, 10) };
                        _host.Children.Add(_verifyButton);

                        _verifyButton.Clicked += async (object s, EventArgs e) =>
                        {
                            // Passes the entry's text as it is at click time, so an edited but
                            // unsaved number is the one that gets verified.
                            await Navigation.PushAsync(new VerifyCellPhonePage(cellPhoneEntry.Entry.Text));
                        };
                    }
                    else
                        _host.Children.Add(new Label { Text = "Verified", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = 12, FontFamily = Constants.FontFamily });

                    var homePhoneEntry = new LabelEntry()
                    {
                        PlaceholderText = "Home Phone",
                        LabelText = "Home Phone",
                        EntryText = _accountDetails.HomePhone,
                        EntryKeyboard = Keyboard.Telephone,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(homePhoneEntry);
                    // The phone entries chain cell, home, work and fax, then continue into the
                    // company section.
                    cellPhoneEntry.Entry.Next = homePhoneEntry.Entry;

                    var workPhoneEntry = new LabelEntry()
                    {
                        PlaceholderText = "Work Phone",
                        LabelText = "Work Phone",
                        EntryText = _accountDetails.WorkPhone,
                        EntryKeyboard = Keyboard.Telephone,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };

                    _host.Children.Add(workPhoneEntry);
                    homePhoneEntry.Entry.Next = workPhoneEntry.Entry;

                    var faxPhoneEntry = new LabelEntry()
                    {
                        PlaceholderText = "Fax",
                        LabelText = "Fax",
                        EntryText = _accountDetails.Fax,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        EntryKeyboard = Keyboard.Telephone,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(faxPhoneEntry);
                    workPhoneEntry.Entry.Next = faxPhoneEntry.Entry;

                    _host.Children.Add(new Separator(50, 30));
                    _host.Children.Add(new Label
                    {
                        Text = "Company Details",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 0, 5, 5),
                        FontFamily = Constants.FontFamily,
                        HorizontalTextAlignment = TextAlignment.Center
                    });
                    var companyNameEntry = new LabelEntry()
                    {
                        PlaceholderText = "Company Name",
                        LabelText = "Company Name",
                        EntryText = _accountDetails.CompanyName,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(companyNameEntry);
                    faxPhoneEntry.Entry.Next = companyNameEntry.Entry;

                    var taxNumberEntry = new LabelEntry()
                    {
                        PlaceholderText = "Resale Tax Number",
                        LabelText = "Resale Tax Number",
                        EntryText = _accountDetails.CompanyTaxNumber,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(taxNumberEntry);
                    companyNameEntry.Entry.Next = taxNumberEntry.Entry;

                    _host.Children.Add(new Separator(50, 30));

                    var billingCareOfEntry = new LabelEntry()
                    {
                        PlaceholderText = "Billing CareOf",
                        LabelText = "Billing CareOf",
                        EntryText = _accountDetails.BillingCareOf,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(billingCareOfEntry);
                    // The tax number entry hands off to billing care-of, which then opens the
                    // billing country picker through NextPicker.
                    taxNumberEntry.Entry.Next = billingCareOfEntry.Entry;

                    _host.Children.Add(new Label
                    {
                        Text = "Billing Address",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 0, 5, 5),
                        FontFamily = Constants.FontFamily,
                        HorizontalTextAlignment = TextAlignment.Center
                    });
                    // Only top-level locations, those whose ParentLocationID is 0, are offered as
                    // countries, each shown by its Name through the binding.
                    var billingCountryPicker = new LabelPicker()
                    {
                        PickerItemsSource = locations.FindAll(x =>
                        {
                            return x.ParentLocationID == 0;
                        }),
                        PickerItemDisplayBinding = new Binding("Name"),
                        LabelText = "Billing Country"
                    };
                    _host.Children.Add(billingCountryPicker);
                    billingCareOfEntry.Entry.NextPicker = billingCountryPicker.Picker;
                    // Restores the country index kept from an earlier load; 0 and -1 are skipped
                    // by the greater-than-0 test. This runs before the SelectedIndexChanged
                    // handler below is attached, so it neither fills the province list nor moves
                    // focus.
                    if (bcountryIndex > 0)
                        billingCountryPicker.Picker.SelectedIndex = bcountryIndex;

                    var addressEntry = new LabelEntry()
                    {
                        PlaceholderText = "Billing Address",
                        LabelText = "Billing Address",
                        EntryText = _accountDetails.BillingAddress,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(addressEntry);

                    var cityEntry = new LabelEntry()
                    {
                        PlaceholderText = "Billing City",
                        LabelText = "Billing City",
                        EntryText = _accountDetails.BillingCity,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(cityEntry);
                    // Address moves on to city. Where city goes next is decided by the country
                    // logic below: either the province picker or the province entry.
                    addressEntry.Entry.Next = cityEntry.Entry;

                    // Starts with no items and a prompt label. Its items are filled only once a
                    // country with child locations is selected, either by the user or from saved
                    // data.
                    var billingProvincePicker = new LabelPicker()
                    {
                        PickerItemDisplayBinding = new Binding("Name"),
                        LabelText = "Select a Country First"
                    };
                    // Restores a province index kept from an earlier load when it is greater than
                    // 0. The picker has no items at this point.
                    if (bprovinceIndex > 0)
                        billingProvincePicker.Picker.SelectedIndex = bprovinceIndex;

                    // Free-text fallback for countries with no child locations. It stays hidden
                    // until the country logic decides to show it.
                    var provinceEntry = new LabelEntry()
                    {
                        PlaceholderText = "Billing Province/State",
                        LabelText = "Billing Province/State",
                        EntryText = _accountDetails.BillingProvince,
                        IsVisible = false,
                        HorizontalOptions = LayoutOptions.Center
                    };

                    // Runs on every billing country change. It records the index, then either
                    // shows a province picker filled with the country's children or, when there
                    // are none, the free-text entry. For example, picking a country with
                    // LocationID 5 lists every location whose ParentLocationID is 5.
                    billingCountryPicker.Picker.SelectedIndexChanged
                        += (object sender, EventArgs args) =>
                        {
                            bcountryIndex = billingCountryPicker.Picker.SelectedIndex;

                            if (locations.FindAll(x =>
                            {
                                return x.ParentLocationID == ((Location)billingCountryPicker.Picker.SelectedItem).LocationID;
                            }).Count > 0)
                            {
                                billingProvincePicker.PickerItemsSource = locations.FindAll(x =>
                                {
                                    return x.ParentLocationID == ((Location)billingCountryPicker.Picker.SelectedItem).LocationID;
                                });

                                billingProvincePicker.IsVisible = true;
                                billingProvincePicker.LabelText = "Select a Province/State";

                                // Clears the hidden free-text province so it cannot satisfy the
                                // province check in the update handler. That check falls back to
                                // this entry only when the picker has no valid selection.
                                provinceEntry.Entry.Text = "";
                                provinceEntry.IsVisible = false;

                                // Reselects the province saved in the account, not one taken from
                                // the current form. It matches the saved province ID or name
                                // across the whole location list. When neither is saved, the
                                // picker keeps no selection.
                                if ((_accountDetails.BillingProvinceLocationID != null && (int)_accountDetails.BillingProvinceLocationID > 0) || !string.IsNullOrWhiteSpace(_accountDetails.BillingProvince))
                                {
                                    billingProvincePicker.Picker.SelectedItem =
                                            locations.Find(x =>
                                            {
                                                return x.LocationID == _accountDetails.BillingProvinceLocationID || x.Name == _accountDetails.BillingProvince;
                                            });
                                }
                                // When the province picker is used, the Next key from city opens
                                // it.
                                cityEntry.Entry.NextPicker = billingProvincePicker.Picker;
                            }
                            else
                            {
                                // The country has no child locations, so the picker is hidden and
                                // the user types the province, which is reached from the city
                                // entry.
                                billingProvincePicker.IsVisible = false;
                                provinceEntry.IsVisible = true;
                                cityEntry.Entry.Next = provinceEntry.Entry;
                            }

                            // After any country change, focus moves to the billing address entry.
                            addressEntry.Focus();
                        };

                    //set existing data
                    if ((_accountDetails.BillingCountryLocationID != null && (int)_accountDetails.BillingCountryLocationID > 0) || !string.IsNullOrWhiteSpace(_accountDetails.BillingCountry))
                    {
                        // Picks the first location anywhere in the list whose ID equals the saved
                        // country ID or whose name equals the saved country name; the handler
                        // above is already attached at this point. If nothing matches,
                        // SelectedItem is null and the cast below throws, which the outer catch
                        // turns into the ErrorView.
                        billingCountryPicker.Picker.SelectedItem = locations.Find(x =>
                        {
                            return x.LocationID == _accountDetails.BillingCountryLocationID || x.Name == _accountDetails.BillingCountry;
                        });
                        // Records the index of the saved country so a later rebuild can restore it
                        // through bcountryIndex.
                        bcountryIndex = billingCountryPicker.Picker.SelectedIndex;

                        // Sets the province controls and the city's Next target from the saved
                        // country during the build itself, using the same branching as the change
                        // handler.
                        if (locations.FindAll(x =>
                        {
                            return x.ParentLocationID == ((Location)billingCountryPicker.Picker.SelectedItem).LocationID;
                        }).Count > 0)
                        {
                            billingProvincePicker.PickerItemsSource = locations.FindAll(x =>
                            {
                                return x.ParentLocationID == ((Location)billingCountryPicker.Picker.SelectedItem).LocationID;
                            });

                            billingProvincePicker.IsVisible = true;
                            billingProvincePicker.LabelText = "Select a Province/State";

                            provinceEntry.Entry.Text = "";
                            provinceEntry.IsVisible = false;

                            // Same ID-or-name match as in the handler; the first location in list
                            // order that matches is selected.
                            if ((_accountDetails.BillingProvinceLocationID != null && (int)_accountDetails.BillingProvinceLocationID > 0) || !string.IsNullOrWhiteSpace(_accountDetails.BillingProvince))
                            {
                                billingProvincePicker.Picker.SelectedItem =
                                        locations.Find(x =>
                                        {
                                            return x.LocationID == _accountDetails.BillingProvinceLocationID || x.Name == _accountDetails.BillingProvince;
                                        });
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

                    // Both province controls are added only after they are configured. Once a
                    // country is chosen, only one of them is visible.
                    _host.Children.Add(billingProvincePicker);
                    _host.Children.Add(provinceEntry);

                    var postalEntry = new LabelEntry()
                    {
                        PlaceholderText = "Billing Postal Code",
                        LabelText = "Billing Postal Code",
                        EntryText = _accountDetails.BillingPostalCode,
                        Margin = new Thickness(0, 0, 5, 0),
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(postalEntry);
                    // Attached after the saved province has been applied, so that initial
                    // selection neither moves focus to the postal code nor updates bprovinceIndex.
                    // Later user choices do both.
                    billingProvincePicker.Picker.SelectedIndexChanged +=
                    (object s, EventArgs e) =>
                        { postalEntry.Focus(); bprovinceIndex = billingProvincePicker.Picker.SelectedIndex; };

                    _host.Children.Add(new Separator(50, 30));
                    Label sameShippingAddressLabel = new Label { Text = "Same Shipping Address", FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
                    _host.Children.Add(sameShippingAddressLabel);

                    Switch sameShippingAddressSwitch = new Switch
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(sameShippingAddressSwitch);


                    //shipping
                    var shippingAddressInfoLabel = new Label
                    {
                        Text = "Shipping Address Information",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 0, 0, 10),
                        FontFamily = Constants.FontFamily,
                        HorizontalTextAlignment = TextAlignment.Center,
                    };
                    _host.Children.Add(shippingAddressInfoLabel);

                    _host.Children.Add(new Label
                    {
                        Text = "Shipping Address Type",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    });

                    // Filled once, like the salutation and suffix pickers, because this picker is
                    // also a field.
                    if (addressTypePicker.Picker.Items.Count <= 0)
                    {
                        foreach (var key in addressTypeList.Keys)
                            addressTypePicker.Picker.Items.Add(key);
                    }

                    // The saved ShippingAddressType is used directly as the item index, so 0
                    // selects the first key and 1 the second.
                    addressTypePicker.Picker.SelectedIndex = _accountDetails != null ? _accountDetails.ShippingAddressType : 0;
                    _host.Children.Add(addressTypePicker);
                    addressTypePicker.Picker.SelectedIndexChanged += (object s, EventArgs e) =>
                    {
                        shippingAddressType = addressTypePicker.Picker.SelectedIndex;
                    };

                    var shippingCareOfEntry = new LabelEntry()
                    {
                        PlaceholderText = "Shipping CareOf",
                        LabelText = "Shipping CareOf",
                        EntryText = _accountDetails.ShippingCareOf,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(shippingCareOfEntry);
                    // Choosing a type moves focus to shipping care-of. The type picker's
                    // NextPicker is the shipping country picker.
                    addressTypePicker.Picker.SelectedIndexChanged += (object s, EventArgs e) =>
                    {
                        shippingCareOfEntry.Entry.Focus();
                    };

                    // Same top-level filter as the billing country picker, built as a separate
                    // list.
                    var shippingCountryPicker = new LabelPicker()
                    {
                        PickerItemsSource = locations.FindAll(x =>
                        {
                            return x.ParentLocationID == 0;
                        }),
                        PickerItemDisplayBinding = new Binding("Name"),
                        LabelText = "Shipping Country"
                    };
                    _host.Children.Add(shippingCountryPicker);
                    addressTypePicker.Picker.NextPicker = shippingCountryPicker.Picker;
                    // Restores the shipping country index from an earlier load when it is greater
                    // than 0. This happens before the change handler is attached, so no province
                    // list is built from it.
                    if (scountryIndex > 0)
                        shippingCountryPicker.Picker.SelectedIndex = scountryIndex;

                    var addressSEntry = new LabelEntry()
                    {
                        PlaceholderText = "Shipping Address",
                        LabelText = "Shipping Address",
                        EntryText = _accountDetails.ShippingAddress,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(addressSEntry);
                    // Both this handler and the one attached below move focus to the shipping
                    // address entry when the country changes.
                    shippingCountryPicker.Picker.SelectedIndexChanged += (object s, EventArgs e) => { addressSEntry.Entry.Focus(); };

                    var citySEntry = new LabelEntry()
                    {
                        PlaceholderText = "Shipping City",
                        LabelText = "Shipping City",
                        EntryText = _accountDetails.ShippingCity,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(citySEntry);
                    addressSEntry.Entry.Next = citySEntry.Entry;

                    // Hidden at first. It is shown only for a country without child locations,
                    // either by the country logic or by the switch handler under the same rule.
                    var provinceSEntry = new LabelEntry()
                    {
                        PlaceholderText = "Shipping Province/State",
                        LabelText = "Shipping Province/State",
                        EntryText = _accountDetails.ShippingProvince,
                        IsVisible = false,
                        ReturnType = BaseEntry.ReturnTypes.Next,
                        HorizontalOptions = LayoutOptions.Center
                    };

                    var shippingProvincePicker = new LabelPicker()
                    {
                        PickerItemDisplayBinding = new Binding("Name"),
                        LabelText = "Select a Country First"
                    };

                    // Mirrors the billing country handler for the shipping controls, except that
                    // it does not rewire the city entry. Shipping city always moves on to the
                    // postal code entry.
                    shippingCountryPicker.Picker.SelectedIndexChanged
                        += (object sender, EventArgs args) =>
                        {
                            scountryIndex = shippingCountryPicker.Picker.SelectedIndex;

                            if (locations.FindAll(x =>
                            {
                                return x.ParentLocationID == ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID;
                            }).Count > 0)
                            {
                                shippingProvincePicker.PickerItemsSource = locations.FindAll(x =>
                                {
                                    return x.ParentLocationID == ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID;
                                });

                                shippingProvincePicker.IsVisible = true;
                                shippingProvincePicker.LabelText = "Select a Province/State";

                                provinceSEntry.Entry.Text = "";
                                provinceSEntry.IsVisible = false;
                                // Reselects the saved shipping province by ID or name from the
                                // account, as is done for billing.
                                if ((_accountDetails.ShippingProvinceLocationID != null && (int)_accountDetails.ShippingProvinceLocationID > 0) || !string.IsNullOrWhiteSpace(_accountDetails.ShippingProvince))
                                {
                                    shippingProvincePicker.Picker.SelectedItem =
                                            locations.Find(x =>
                                            {
                                                return x.LocationID == _accountDetails.ShippingProvinceLocationID || x.Name == _accountDetails.ShippingProvince;
                                            });
                                }
                            }
                            else
                            {
                                shippingProvincePicker.IsVisible = false;
                                provinceSEntry.IsVisible = true;
                            }

                            addressSEntry.Focus();
                        };

                    //set existing data
                    if ((_accountDetails.ShippingCountryLocationID != null && (int)_accountDetails.ShippingCountryLocationID > 0) || !string.IsNullOrWhiteSpace(_accountDetails.ShippingCountry))
                    {
                        // Applies the saved shipping country with the same ID-or-name match. A
                        // saved value that matches no location leaves SelectedItem null, the cast
                        // below throws, and the page ends in the ErrorView.
                        shippingCountryPicker.Picker.SelectedItem = locations.Find(x =>
                        {
                            return x.LocationID == _accountDetails.ShippingCountryLocationID || x.Name == _accountDetails.ShippingCountry;
                        });
                        // Kept so a later rebuild can restore the shipping country through
                        // scountryIndex.
                        scountryIndex = shippingCountryPicker.Picker.SelectedIndex;

                        // Sets up the shipping province controls for the saved country during the
                        // build, as the handler does for user changes.
                        if (locations.FindAll(x =>
                        {
                            return x.ParentLocationID == ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID;
                        }).Count > 0)
                        {
                            shippingProvincePicker.PickerItemsSource = locations.FindAll(x =>
                            {
                                return x.ParentLocationID == ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID;
                            });

                            shippingProvincePicker.IsVisible = true;
                            shippingProvincePicker.LabelText = "Select a Province/State";

                            provinceSEntry.Entry.Text = "";
                            provinceSEntry.IsVisible = false;

                            if ((_accountDetails.ShippingProvinceLocationID != null && (int)_accountDetails.ShippingProvinceLocationID > 0) || !string.IsNullOrWhiteSpace(_accountDetails.ShippingProvince))
                            {
                                shippingProvincePicker.Picker.SelectedItem =
                                        locations.Find(x =>
                                        {
                                            return x.LocationID == _accountDetails.ShippingProvinceLocationID || x.Name == _accountDetails.ShippingProvince;
                                        });
                            }
                        }
                        else
                        {
                            shippingProvincePicker.IsVisible = false;
                            provinceSEntry.IsVisible = true;
                        }
                    }

                    // Added after configuration so they appear between city and postal code.
                    _host.Children.Add(shippingProvincePicker);
                    _host.Children.Add(provinceSEntry);

                    var postalSEntry = new LabelEntry()
                    {
                        PlaceholderText = "Shipping Postal Code",
                        LabelText = "Shipping Postal Code",
                        EntryText = _accountDetails.ShippingPostalCode,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    _host.Children.Add(postalSEntry);
                    // Shipping city always hands off to the postal code, whichever province
                    // control is visible.
                    citySEntry.Entry.Next = postalSEntry.Entry;
                    // Attached after the saved province has been applied, so that selection
                    // neither updates sprovinceIndex nor moves focus.
                    shippingProvincePicker.Picker.SelectedIndexChanged +=
                        (object s, EventArgs e) =>
                        { sprovinceIndex = shippingProvincePicker.Picker.SelectedIndex; postalSEntry.Focus(); };

                    // When switched on, hides every shipping control, because the update handler
                    // then copies the billing values into the shipping fields. When switched off,
                    // shows them again and chooses one province control.
                    sameShippingAddressSwitch.Toggled += (object o, ToggledEventArgs e) =>
                    {
                        if (e.Value)
                        {
                            shippingAddressInfoLabel.IsVisible = false;
                            shippingCountryPicker.IsVisible = false;
                            addressSEntry.IsVisible = false;
                            citySEntry.IsVisible = false;
                            provinceSEntry.IsVisible = false;
                            shippingProvincePicker.IsVisible = false;
                            postalSEntry.IsVisible = false;
                            shippingCareOfEntry.IsVisible = false;
                        }
                        else
                        {
                            shippingAddressInfoLabel.IsVisible = true;
                            shippingCountryPicker.IsVisible = true;
                            addressSEntry.IsVisible = true;
                            citySEntry.IsVisible = true;

                            // Chooses which province control to show from the current country
                            // selection, matching what the country logic chose.
                            var selectedShippingCountry = shippingCountryPicker.Picker.SelectedItem as Location;
                            // For example, with no shipping country selected, the picker is shown
                            // with its prompt label. With a country that has no children, the
                            // free-text entry is shown instead.
                            if (selectedShippingCountry == null || locations.Exists(x => x.ParentLocationID == selectedShippingCountry.LocationID))
                            {
                                shippingProvincePicker.IsVisible = true;
                            }
                            else
                            {
                                provinceSEntry.IsVisible = true;
                            }
                            postalSEntry.IsVisible = true;
                            shippingCareOfEntry.IsVisible = true;
                        }
                    };
                    // Set after the handler is attached, and Switch raises Toggled only when the
                    // value changes. A saved true therefore hides the shipping section, while a
                    // saved false leaves it as built.
                    sameShippingAddressSwitch.IsToggled = _accountDetails.SameShippingBillingAddress;

                    Button _updateProfileButton = new Button()
                    {
                        Text = "Update Profile",
                        BackgroundColor = Color.FromHex(Constants.Color_Green),
                        FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                        TextColor = Color.White,
                        Margin = new Thickness(0, 10, 0, 0),
                        WidthRequest = 250,
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = Constants.FontFamily,
                        CornerRadius = 10
                    };
                    _host.Children.Add(_updateProfileButton);

                    // Checks every required field first and collects all the messages, so the user
                    // sees every problem at once. For example, blank first and last names produce
                    // "First name required." and "Last name required." on separate lines. Only a
                    // fully valid form is sent.
                    _updateProfileButton.Clicked += async (object sender, EventArgs e) =>
                    {
                        bool isValid = true;
                        string errorMessages = "";

                        if (string.IsNullOrWhiteSpace(fNameEntry.Entry.Text))
                        {
                            isValid = false;
                            errorMessages += "First name required.\n";
                        }

                        if (string.IsNullOrWhiteSpace(lNameEntry.Entry.Text))
                        {
                            isValid = false;
                            errorMessages += "Last name required.\n";
                        }

                        // A country counts as chosen only when the picker holds a selected
                        // Location whose LocationID is above 0.
                        if (billingCountryPicker.Picker.SelectedIndex == -1
                            || billingCountryPicker.Picker.SelectedItem == null
                            || ((Location)billingCountryPicker.Picker.SelectedItem).LocationID <= 0)
                        {
                            isValid = false;
                            errorMessages += "Billing country required.\n";
                        }

                        if (string.IsNullOrWhiteSpace(addressEntry.Entry.Text))
                        {
                            isValid = false;
                            errorMessages += "Billing address required.\n";
                        }

                        if (string.IsNullOrWhiteSpace(cityEntry.Entry.Text))
                        {
                            isValid = false;
                            errorMessages += "Billing city required.\n";
                        }

                        // Province passes with either a picker selection that has a positive
                        // LocationID or non-blank text in the free-text entry. The check does not
                        // look at which control is visible.
                        if (billingProvincePicker.Picker.SelectedIndex == -1
                            || billingProvincePicker.Picker.SelectedItem == null
                            || ((Location)billingProvincePicker.Picker.SelectedItem).LocationID <= 0)
                        {
                            if (string.IsNullOrWhiteSpace(provinceEntry.Entry.Text))
                            {
                                isValid = false;
                                errorMessages += "Billing province/state required.\n";
                            }
                        }

                        if (string.IsNullOrWhiteSpace(postalEntry.Entry.Text))
                        {
                            isValid = false;
                            errorMessages += "Billing postal code required.\n";
                        }

                        // Shipping fields are checked only when the switch is off. When it is on,
                        // they are taken from billing and need no separate check.
                        if (!sameShippingAddressSwitch.IsToggled)
                        {
                            if (shippingCountryPicker.Picker.SelectedIndex == -1
                            || shippingCountryPicker.Picker.SelectedItem == null
                            || ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID <= 0)
                            {
                                isValid = false;
                                errorMessages += "Shipping country required.\n";
                            }

                            if (string.IsNullOrWhiteSpace(addressSEntry.Entry.Text))
                            {
                                isValid = false;
                                errorMessages += "Shipping address required.\n";
                            }

                            if (string.IsNullOrWhiteSpace(citySEntry.Entry.Text))
                            {
                                isValid = false;
                                errorMessages += "Shipping city required.\n";
                            }

                            if (shippingProvincePicker.Picker.SelectedIndex == -1
                                || shippingProvincePicker.Picker.SelectedItem == null
                                || ((Location)shippingProvincePicker.Picker.SelectedItem).LocationID <= 0)
                            {
                                if (string.IsNullOrWhiteSpace(provinceSEntry.Entry.Text))
                                {
                                    isValid = false;
                                    errorMessages += "Shipping province/state required.\n";
                                }
                            }

                            if (string.IsNullOrWhiteSpace(postalSEntry.Entry.Text))
                            {
                                isValid = false;
                                errorMessages += "Shipping postal code required.\n";
                            }
                        }

                        if (isValid)
                        {
                            // Keys are the request field names. Values are the entry text as
                            // typed, with no trimming.
                            Dictionary<string, object> arguments = new Dictionary<string, object>();

                            arguments.Add("FName", fNameEntry.Entry.Text);
                            arguments.Add("LName", lNameEntry.Entry.Text);
                            // Sent as the string "True" or "False" produced by bool.ToString, not
                            // as a bool.
                            arguments.Add("SameShippingBillingAddress", sameShippingAddressSwitch.IsToggled.ToString());
                            arguments.Add("CellPhone", cellPhoneEntry.Entry.Text);
                            arguments.Add("HomePhone", homePhoneEntry.Entry.Text);
                            arguments.Add("WorkPhone", workPhoneEntry.Entry.Text);
                            arguments.Add("Fax", faxPhoneEntry.Entry.Text);
                            arguments.Add("CompanyName", companyNameEntry.Entry.Text);
                            arguments.Add("CompanyTaxNumber", taxNumberEntry.Entry.Text);
                            arguments.Add("BillingCareOf", billingCareOfEntry.Entry.Text);
                            // Validation has already required a selected billing country, so
                            // SelectedItem is a Location here.
                            arguments.Add("BillingCountry", ((Location)billingCountryPicker.Picker.SelectedItem).Name);
                            arguments.Add("BillingCountryLocationID", ((Location)billingCountryPicker.Picker.SelectedItem).LocationID);
                            arguments.Add("BillingAddress", addressEntry.Entry.Text);
                            arguments.Add("BillingCity", cityEntry.Entry.Text);
                            arguments.Add("BillingPostalCode", postalEntry.Entry.Text);
                            // Sends the selected key text. The blank item sends an empty string,
                            // and null is sent only when nothing is selected.
                            arguments.Add("Salutation", salutationPicker.Picker.SelectedItem != null ? salutationPicker.Picker.SelectedItem.ToString() : null);
                            arguments.Add("MName", mNameEntry.Entry.Text);
                            arguments.Add("Suffix", suffixPicker.Picker.SelectedItem != null ? suffixPicker.Picker.SelectedItem.ToString() : null);
                            // Sends the picker's index, which is 0 or 1 for the two keys.
                            arguments.Add("ShippingAddressType", addressTypePicker.Picker.SelectedIndex);

                            // Visibility decides the source. A visible picker sends its Location's
                            // name and ID; otherwise only the typed province name is sent, without
                            // an ID.
                            if (billingProvincePicker.IsVisible)
                            {
                                arguments.Add("BillingProvince", ((Location)billingProvincePicker.Picker.SelectedItem).Name);
                                arguments.Add("BillingProvinceLocationID", ((Location)billingProvincePicker.Picker.SelectedItem).LocationID);
                            }
                            else
                            {
                                arguments.Add("BillingProvince", provinceEntry.Entry.Text);
                            }

                            // With the switch on, every shipping value, including care-of and
                            // province, is copied from the billing controls, so the server
                            // receives both sets.
                            if (sameShippingAddressSwitch.IsToggled)
                            {
                                arguments.Add("ShippingCountry", ((Location)billingCountryPicker.Picker.SelectedItem).Name);
                                arguments.Add("ShippingCountryLocationID", ((Location)billingCountryPicker.Picker.SelectedItem).LocationID);
                                arguments.Add("ShippingAddress", addressEntry.Entry.Text);
                                arguments.Add("ShippingCity", cityEntry.Entry.Text);
                                arguments.Add("ShippingPostalCode", postalEntry.Entry.Text);
                                arguments.Add("ShippingCareOf", billingCareOfEntry.Entry.Text);

                                if (billingProvincePicker.IsVisible)
                                {
                                    arguments.Add("ShippingProvince", ((Location)billingProvincePicker.Picker.SelectedItem).Name);
                                    arguments.Add("ShippingProvinceLocationID", ((Location)billingProvincePicker.Picker.SelectedItem).LocationID);
                                }
                                else
                                {
                                    arguments.Add("ShippingProvince", provinceEntry.Entry.Text);
                                }
                            }
                            else
                            {
                                arguments.Add("ShippingCountry", ((Location)shippingCountryPicker.Picker.SelectedItem).Name);
                                arguments.Add("ShippingCountryLocationID", ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID);
                                arguments.Add("ShippingAddress", addressSEntry.Entry.Text);
                                arguments.Add("ShippingCity", citySEntry.Entry.Text);
                                arguments.Add("ShippingPostalCode", postalSEntry.Entry.Text);
                                arguments.Add("ShippingCareOf", shippingCareOfEntry.Entry.Text);

                                if (shippingProvincePicker.IsVisible)
                                {
                                    arguments.Add("ShippingProvince", ((Location)shippingProvincePicker.Picker.SelectedItem).Name);
                                    arguments.Add("ShippingProvinceLocationID", ((Location)shippingProvincePicker.Picker.SelectedItem).LocationID);
                                }
                                else
                                {
                                    arguments.Add("ShippingProvince", provinceSEntry.Entry.Text);
                                }
                            }

                            // A failed request is reported to analytics and treated like a
                            // non-success status, so both end in the same generic error alert.
                            HttpResponseMessage response;
                            try
                            {
                                response = await Api.SendRequestAsync(HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account, arguments);
                            }
                            catch (Exception ex)
                            {
                                App.GoogleAnalytics.SendException(ex);
                                response = null;
                            }
                            if (response != null && response.IsSuccessStatusCode)
                            {
                                await DisplayAlert(caldaZo.Common.resources.AppResources.Success, "Successfully Updated!", caldaZo.Common.resources.AppResources.OkButtonText);
                                // On success, the page reloads through OnAppearing and rebuilds
                                // the form from freshly fetched data.
                                OnAppearing();
                            }
                            else
                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(caldaZo.Common.resources.AppResources.ErrorMessageTitle, caldaZo.Common.resources.AppResources.GeneralUnknownErrorMessage, caldaZo.Common.resources.AppResources.OkButtonText);
                        }
                        else
                        {
                            // An invalid form is not sent; the alert lists the collected messages.
                            await DisplayAlert("Invalid Field(s)", errorMessages, caldaZo.Common.resources.AppResources.OkButtonText);
                        }
                    };

                    // Delete Account goes last, below the update button and separated by its top
                    // margin.
                    _host.Children.Add(_deleteAccountButton);

                    // The old form is removed before the new one is added. The indicator is
                    // re-added while still hidden from the finished loads, so the next refresh can
                    // show it again.
                    _mainStacklayout.Children.Clear();
                    _mainStacklayout.Children.Add(_activityIndicator);
                    _mainStacklayout.Children.Add(new ScrollView { Content = _host });
                }
                else
                {
                    // Replacing Content takes _mainStacklayout out of view until OnAppearing sets
                    // it back.
                    Content = new ErrorView(this);
                }
            }
            catch (Exception ex)
            {
                // Any exception while loading or building, such as a saved salutation that is not
                // a dictionary key, is sent to analytics and shown as the ErrorView.
                App.GoogleAnalytics.SendException(ex);
                Content = new ErrorView(this);
            }
        }
        /// <summary>
        /// Runs whenever the page is shown and after a successful update. It starts a fresh load
        /// without awaiting it.
        /// </summary>
        protected override void OnAppearing()
        {
            // Needed because an earlier load may have replaced Content with an ErrorView.
            Content = _mainStacklayout;
            RefreshData();
        }
    }
}
