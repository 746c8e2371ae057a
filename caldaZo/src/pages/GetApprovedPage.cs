/*
 * Loads, displays and submits a bidder-approval form for one auction. The constructor creates
 * every input control with fixed labels and then starts buildUI. buildUI fetches the profile data
 * for the auction and current user, then the flat location list, fills the pickers and fields,
 * lays everything out in one scrolling stack, and only then attaches the change handlers and the
 * submit handler. The three country pickers reload locations on each change to fill their province
 * picker, or fall back to a free-text entry when the country has no child locations.
 * Confirm_Clicked checks the required controls, posts every value as one key/value dictionary to
 * the approval endpoint, and pops the page. Shared state is _auctionID, getApprovedData and the
 * hideSpendingLimit list, whose last entry decides whether a spending limit is required.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Refractored.XamForms.PullToRefresh;
using Xamarin.Forms;
using caldaZo.api;
using caldaZo.components.elements;
using caldaZo.components.views;
using caldaZo.interfaces;
using caldaZo.library;
using caldaZo.library.models;
using caldaZo.resources;
using Newtonsoft.Json;
using static caldaZo.library.models.Auction;
using caldaZo.components.viewcells;

namespace caldaZo.pages
{
    public partial class GetApprovedPage : ContentPageExtendedView
    {
        /// <summary>
        /// Auction whose approval is being requested. It is set in the constructor before buildUI
        /// starts, passed to LoadData as "ID", and sent again as "ID" on submit.
        /// </summary>
        private int _auctionID;

        /// <summary>
        /// Server response for this auction and user. It supplies the credit cards, the payment
        /// types and the Profile used to pre-fill the form. A null value means loading failed, and
        /// buildUI leaves the page.
        /// </summary>
        private GetApprovedObject getApprovedData;

        private string firstName, lastName, companyName, taxNum;
        private string cellPhone, workPhone, homePhone, fax;
        private string baddress, bcity, bpostal, bprovince;
        private string saddress, scity, spostal, sprovince;
        private string idNumber, idProvince;
        private string bankName, bankAccount, contactPerson, contactPhone, contactFax;
        private string reference, referralRep, spendingLimit, picTailTag;
        private string settlingAgentName, settlingAgentPhone, settlingAgent;

        private int bcountryIndex, bprovinceIndex, scountryIndex, sprovinceIndex, idTypeIndex,
            idCountryIndex, idProvinceIndex, prefereredPaymentIndex;

        private DateTime birthdate = DateTime.Now;

        private string membershipId, gunClubName;
        private int shooterIndex, collectorIndex;
        private string fflPal;
        private DateTime fflPalExpiryDate;
        private int shippingPrefIndex;
        private string howHeard;

        /// <summary>
        /// Created in the constructor, but its Clicked handler is attached only at the end of a
        /// successful buildUI. Until then, tapping it does nothing.
        /// </summary>
        private Button submitButton;

        private LabelEntry fNameEntry;
        private LabelEntry lNameEntry;
        private LabelEntry companyNameEntry;
        private LabelEntry taxNumberEntry;
        /// <summary>
        /// Items are Location objects with ParentID 0, meaning countries. Changing the selection
        /// rebuilds billingProvincePicker, or swaps it for provinceEntry.
        /// </summary>
        private LabelPicker billingCountryPicker;
        private LabelEntry addressEntry;
        private LabelEntry cityEntry;
        private LabelPicker billingProvincePicker;
        /// <summary>
        /// Free-text province used instead of billingProvincePicker when the chosen country has no
        /// child locations. It starts hidden, and the country handler toggles its visibility.
        /// </summary>
        private LabelEntry provinceEntry;
        private LabelEntry postalEntry;
        /// <summary>
        /// Turning this on copies the current billing values into the shipping controls once.
        /// Turning it off leaves the copied values in place.
        /// </summary>
        private Switch sameShippingAddressSwitch;
        private Label shippingAddressLabel;
        private LabelPicker shippingCountryPicker;
        private LabelEntry addressSEntry;
        private LabelEntry citySEntry;
        private LabelEntry provinceSEntry;
        private LabelPicker shippingProvincePicker;
        private LabelEntry postalSEntry;
        private LabelEntry cellPhoneEntry;
        private LabelEntry homePhoneEntry;
        private LabelEntry workPhoneEntry;
        private LabelEntry faxEntry;
        private LabelPicker idTypePicker;

        private Dictionary<string, int> idTypeList = new Dictionary<string, int>
        {
            {"Picture ID / Driver's License", 1},
            {"SSN (USA) / SIN (Canada)", 2},
            {"Other Government ID", 3},
        };

        private LabelEntry idNumberEntry;
        private LabelPicker idCountryPicker;
        private LabelPicker idProvincePicker;
        private LabelEntry idProvinceEntry;
        private LabelDatePicker birthdateDatePicker;
        private LabelEntry bankNameEntry;
        private LabelEntry bankAccountEntry;
        private LabelEntry contactPersonEntry;
        private LabelEntry contactPhoneEntry;
        private LabelEntry contactFaxEntry;
        private LabelPicker creditCardPicker;
        private LabelEntry newCardNumberEntry;
        private LabelEntry newCardExpiryEntry;
        private LabelEntry newCardCvvEntry;
        private LabelEntry newCardNameEntry;

        private Dictionary<string, int> creditCardsList = new Dictionary<string, int>();

        private LabelEntry referencesEntry;
        /// <summary>
        /// Must be toggled on for Confirm_Clicked to accept the form. Its state is also sent as
        /// References_agreement 1 or 0.
        /// </summary>
        private LabelCustomSwitch referenceAgreementSwitch;
        private LabelPicker preferredPaymentPicker;

        private Dictionary<string, int> preferredPaymentList = new Dictionary<string, int>();

        private LabelEntry referralRepEntry;
        /// <summary>
        /// Required only when the last entry of hideSpendingLimit is true. A blank value is sent as
        /// "-1", and a loaded value of -1 is shown as blank, so -1 is the round-trip marker for no
        /// limit.
        /// </summary>
        private LabelEntry spendingLimitEntry;
        private LabelEntry picTailTagEntry;
        private LabelEntry settlingAgentEntry;
        private LabelEntry settlingAgentNameEntry;
        private LabelEntry settlingAgentPhoneEntry;
        private LabelEntry membershipIdEntry;

        private Dictionary<string, int> shooterList = new Dictionary<string, int>();
        private LabelPicker shooterPicker;

        private Dictionary<string, int> collectorList = new Dictionary<string, int>();
        private LabelPicker collectorPicker;
        private LabelEntry gunClubNameEntry;
        private LabelEntry fflPalEntry;
        private LabelDatePicker fflPalExpiryDatePicker;

        private Dictionary<string, int> shippingPrefList = new Dictionary<string, int>();
        private LabelPicker shippingPrefPicker;
        private LabelEntry howHeardEntry;

        /// <summary>
        /// Each group's IsChecked value is loaded from a profile flag equal to 1 and sent back as 1
        /// or 0.
        /// </summary>
        private LabelRadioButtonGroup outbidEmail;
        private LabelRadioButtonGroup outbidText;
        private LabelRadioButtonGroup reminderEmail;

        /// <summary>
        /// Must be on for submission. buildUI switches it on when the profile loads, so the user
        /// has to turn it off deliberately to block the submit.
        /// </summary>
        private Switch agreementSwitch;

        /// <summary>
        /// Builds all controls synchronously, then calls buildUI, which is async void. The
        /// constructor therefore returns before any data arrives, and the page's Content is set
        /// later, only if loading succeeds.
        /// </summary>
        public GetApprovedPage(int auctionID)
        {
            // The button
            submitButton = new Button
            {
                Text = "Confirm Your Information",
                BackgroundColor = Color.FromHex(Constants.Color_Green),
                FontSize = 14,
                TextColor = Color.White,
                Margin = new Thickness(0, 10, 0, 0),
                WidthRequest = 250,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 10
            };
            // Next return keys let the keyboard advance through the entries. The last entry of a
            // group uses Done or leaves the default.
            fNameEntry = new LabelEntry {PlaceholderText = "First Name", LabelText = "First Name", HorizontalOptions = LayoutOptions.Center, ReturnType = LabelEntry.ReturnTypes.Next};

            lNameEntry = new LabelEntry {PlaceholderText = "Last Name", LabelText = "Last Name", HorizontalOptions = LayoutOptions.Center};

            companyNameEntry = new LabelEntry {PlaceholderText = "Company Name", LabelText = "Company Name", ReturnType = LabelEntry.ReturnTypes.Next};

            // Numeric keyboard only limits the on-screen keys. The text is still sent as a plain
            // string.
            taxNumberEntry = new LabelEntry
            {
                PlaceholderText = "Resale Tax Number",
                LabelText = "Resale Tax Number",
                ReturnType = LabelEntry.ReturnTypes.Next,
                EntryKeyboard = Keyboard.Numeric
            };

            // Display binding "Name" matches the Location items this picker receives in buildUI.
            billingCountryPicker = new LabelPicker {PickerItemDisplayBinding = new Binding("Name"), LabelText = "Billing Country"};

            addressEntry = new LabelEntry {PlaceholderText = "Billing Address", LabelText = "Billing Address", ReturnType = LabelEntry.ReturnTypes.Next};

            cityEntry = new LabelEntry {PlaceholderText = "Billing City", LabelText = "Billing City", ReturnType = LabelEntry.ReturnTypes.Next};

            // The title prompts for a country first. Real items only arrive when the billing
            // country handler runs.
            billingProvincePicker = new LabelPicker {PickerItemDisplayBinding = new Binding("Name"), PickerTitle = "Select a Country First", LabelText = "Billing Province/State"};

            provinceEntry = new LabelEntry
            {
                PlaceholderText = "Billing Province/State",
                LabelText = "Billing Province/State",
                IsVisible = false,
                ReturnType = LabelEntry.ReturnTypes.Next
            };

            postalEntry = new LabelEntry {PlaceholderText = "Billing Postal Code", LabelText = "Billing Postal Code"};

            sameShippingAddressSwitch = new Switch {HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.StartAndExpand};

            shippingAddressLabel = new Label
                {Text = "Shipping Address Information (Required)", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center};
            shippingAddressLabel.HorizontalOptions = LayoutOptions.Center;

            // Receives its own copy of the country list. Its order matches billingCountryPicker,
            // so the same-address switch can copy the index directly.
            shippingCountryPicker = new LabelPicker {PickerItemDisplayBinding = new Binding("Name"), LabelText = "Shipping Country"};

            addressSEntry = new LabelEntry {PlaceholderText = "Shipping Address", LabelText = "Shipping Address", ReturnType = LabelEntry.ReturnTypes.Next};

            citySEntry = new LabelEntry {PlaceholderText = "Shipping City", LabelText = "Shipping City", ReturnType = LabelEntry.ReturnTypes.Next};

            provinceSEntry = new LabelEntry
            {
                PlaceholderText = "Shipping Province/State",
                IsVisible = false,
                ReturnType = LabelEntry.ReturnTypes.Next
            };

            // Filled by the shipping country handler. When that country has no child locations, it
            // is hidden in favour of provinceSEntry.
            shippingProvincePicker = new LabelPicker
            {
                PickerItemDisplayBinding = new Binding("Name"),
                PickerTitle = "Select a Country First",
                LabelText = "Shipping Province/State"
            };

            postalSEntry = new LabelEntry
                {PlaceholderText = "Shipping Postal Code", LabelText = "Shipping Postal Code", ReturnType = LabelEntry.ReturnTypes.Next};

            cellPhoneEntry = new LabelEntry
            {
                PlaceholderText = "Cell Phone Number",
                LabelText = "Cell Phone Number",
                EntryKeyboard = Keyboard.Telephone,
                ReturnType = LabelEntry.ReturnTypes.Next
            };

            homePhoneEntry = new LabelEntry
            {
                PlaceholderText = "Home Phone Number",
                LabelText = "Home Phone Number",
                EntryKeyboard = Keyboard.Telephone,
                ReturnType = LabelEntry.ReturnTypes.Next
            };

            workPhoneEntry = new LabelEntry
            {
                PlaceholderText = "Work Phone Number",
                LabelText = "Work Phone Number",
                EntryKeyboard = Keyboard.Telephone,
                ReturnType = LabelEntry.ReturnTypes.Next
            };

            faxEntry = new LabelEntry {PlaceholderText = "Fax Number", LabelText = "Fax Number", EntryKeyboard = Keyboard.Telephone};

            // No display binding is set here. buildUI sets it to "Text" because this picker's
            // items are LabelPickerItem values.
            idTypePicker = new LabelPicker {PickerTitle = "Identification Type", LabelText = "Identification Type"};

            idNumberEntry = new LabelEntry {PlaceholderText = "ID Number", LabelText = "ID Number", ReturnType = LabelEntry.ReturnTypes.Next};

            // Filled with countries in buildUI. Its selection rebuilds idProvincePicker or swaps
            // in idProvinceEntry.
            idCountryPicker = new LabelPicker
            {
                PickerItemDisplayBinding = new Binding("Name"),
                LabelText = "ID Country",
                PickerTitle = "ID Country"
            };

            idProvincePicker = new LabelPicker
                {PickerItemDisplayBinding = new Binding("Name"), PickerTitle = "Select a Country First", LabelText = "ID Province/State"};

            idProvinceEntry = new LabelEntry
                {PlaceholderText = "Identification Province", LabelText = "Identification Province", IsVisible = false};

            // Starts at the default date and is overwritten by the parsed profile birth date in
            // buildUI.
            birthdateDatePicker = new LabelDatePicker {LabelText = "Birth Date"};

            bankNameEntry = new LabelEntry {PlaceholderText = "Bank Name", LabelText = "Bank Name", ReturnType = LabelEntry.ReturnTypes.Next};

            bankAccountEntry = new LabelEntry
            {
                PlaceholderText = "Bank Account Number",
                LabelText = "Bank Account Number",
                ReturnType = LabelEntry.ReturnTypes.Next
            };

            contactPersonEntry = new LabelEntry
                {PlaceholderText = "Contact Person", LabelText = "Contact Person", ReturnType = LabelEntry.ReturnTypes.Next};

            contactPhoneEntry = new LabelEntry
            {
                PlaceholderText = "Contact Phone",
                EntryKeyboard = Keyboard.Telephone,
                LabelText = "Contact Phone",
                ReturnType = LabelEntry.ReturnTypes.Next
            };

            contactFaxEntry = new LabelEntry
                {PlaceholderText = "Contact Fax", EntryKeyboard = Keyboard.Telephone, LabelText = "Contact Fax", ReturnType = LabelEntry.ReturnTypes.Done};

            // Receives the profile's credit cards in buildUI. Confirm_Clicked reads its item at
            // index 0 to supply Payment_type_id.
            creditCardPicker = new LabelPicker
            {
                PickerTitle = "Credit Cards", LabelText = "Credit Cards"
            };

            newCardNumberEntry = new LabelEntry
            {
                PlaceholderText = "Credit Card Number",
                LabelText = "Credit Card Number",
                EntryKeyboard = Keyboard.Numeric,
                ReturnType = LabelEntry.ReturnTypes.Next
            };

            newCardExpiryEntry = new LabelEntry
            {
                PlaceholderText = "Expiry Date (MM/YY)",
                LabelText = "Expiry Date (MM/YY)",
                EntryKeyboard = Keyboard.Numeric,
                ReturnType = LabelEntry.ReturnTypes.Next
            };

            newCardCvvEntry = new LabelEntry
            {
                PlaceholderText = "CVV/CVC Code",
                LabelText = "CVV/CVC Code",
                EntryKeyboard = Keyboard.Numeric,
                ReturnType = LabelEntry.ReturnTypes.Next
            };

            newCardNameEntry = new LabelEntry
                {PlaceholderText = "Card Holder Name", LabelText = "Card Holder Name"};

            referencesEntry = new LabelEntry
            {
                PlaceholderText = "References",
                LabelText = "References",
                HorizontalOptions = LayoutOptions.Center,
            };

            referenceAgreementSwitch = new LabelCustomSwitch
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                LabelText = "Click to agree to the 'references' terms above",
                LabelTextColor = Color.Red
            };

            preferredPaymentPicker = new LabelPicker
            {
                PickerTitle = "Preferred Payment Method", LabelText = "Preferred Payment Method"
            };

            referralRepEntry = new LabelEntry
            {
                PlaceholderText = "Referral Representative",
                LabelText = "Referral Representative"
            };
            spendingLimitEntry = new LabelEntry
            {
                PlaceholderText = "Spending Limit Amount",
                LabelText = "Spending Limit Amount",
                EntryKeyboard = Keyboard.Numeric
            };
            // Placeholder shows the expected format. Nothing checks the value before it is sent as
            // Pic_number.
            picTailTagEntry = new LabelEntry
            {
                PlaceholderText = "i.e. BA-123456",
                LabelText = "PIC/Tail Tag Number",
                ReturnType = LabelEntry.ReturnTypes.Next
            };

            settlingAgentEntry = new LabelEntry
            {
                PlaceholderText = "i.e. DLS, Elders, Landmar",
                LabelText = "Settling Agent",
                ReturnType = LabelEntry.ReturnTypes.Next
            };
            settlingAgentNameEntry = new LabelEntry
            {
                PlaceholderText = "Settling Agent Name",
                LabelText = "Settling Agent Name",
                ReturnType = LabelEntry.ReturnTypes.Next
            };
            settlingAgentPhoneEntry = new LabelEntry
            {
                PlaceholderText = "Settling Agent Phone",
                LabelText = "Settling Agent Phone",
                EntryKeyboard = Keyboard.Telephone
            };

            membershipIdEntry = new LabelEntry
            {
                PlaceholderText = "Membership ID",
                LabelText = "Membership ID"
            };

            shooterPicker = new LabelPicker
            {
                PickerTitle = "Are you a shooter?", LabelText = "Are you a shooter?"
            };

            collectorPicker = new LabelPicker
            {
                PickerTitle = "Are you a registered collector?", LabelText = "Are you a registered collector?"
            };

            gunClubNameEntry = new LabelEntry
            {
                PlaceholderText = "Name of Gun Club",
                LabelText = "Name of Gun Club"
            };

            fflPalEntry = new LabelEntry
            {
                PlaceholderText = "FFL / PAL License",
                LabelText = "FFL / PAL License"
            };

            // Starts at the current date. buildUI then replaces it with the parsed Ffl_pal_ex
            // value from the profile.
            fflPalExpiryDatePicker = new LabelDatePicker
            {
                DatePickerDate = DateTime.Now,
                LabelText = "FFL / PAL License Expiry Date"
            };

            shippingPrefPicker = new LabelPicker
            {
                PickerTitle = "Shipping Preference", LabelText = "Shipping Preference"
            };

            howHeardEntry = new LabelEntry
            {
                PlaceholderText = "How did you hear about our auction?",
                LabelText = "How did you hear about our auction?"
            };

            // Each radio group is constructed with its own distinct key string. The label text is
            // what the user sees.
            outbidEmail = new LabelRadioButtonGroup("outbidEmail")
            {
                LabelText = "Email me when I am outbid"
            };

            outbidText = new LabelRadioButtonGroup("outbidText")
            {
                LabelText = "Text me when I am outbid (cell phone must be verified)"
            };

            reminderEmail = new LabelRadioButtonGroup("reminderEmail")
            {
                LabelText = "Email me a reminder the day before the auction starts"
            };

            // Stands beside the terms label in a horizontal row near the bottom of the form.
            agreementSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // Assigned before buildUI is called, because buildUI immediately passes it to
            // LoadData.
            _auctionID = auctionID;

            BackgroundColor = Color.White;

            // The Menu toolbar item opens the side menu by setting IsPresented on the
            // application's main page. The cast to MainPage throws InvalidCastException if the
            // main page is another type.
            ToolbarItems.Add(new ToolbarItem("Menu", "", () => { ((MainPage)Application.Current.MainPage).IsPresented = true; }));

            BackgroundColor = Color.White;

            // Starts loading without awaiting it. Exceptions after the profile load are caught
            // inside buildUI itself.
            buildUI();
        }

        /// <summary>
        /// Posts the auction ID and current user ID to the profile endpoint and deserializes the
        /// JSON into a GetApprovedObject. On any exception it pops this page and returns null.
        /// </summary>
        private async Task<GetApprovedObject> LoadData(int auctionID)
        {
            try
            {
                var parameters = new Dictionary<string, object>
                {
                    {"ID", auctionID},
                    {"UserID", Constants.User.UserId}
                };
                var response = await ApiBaseRequest.MakeRequest(Constants.API_GET_PROFILE, parameters);
                // A JSON body of null deserializes to null, which buildUI treats the same as a
                // failed request.
                return JsonConvert.DeserializeObject<GetApprovedObject>(response);
            }
            catch (Exception e)
            {
                // Leaves the page when the request or the parsing fails. The caller still receives
                // null.
                await Navigation.PopAsync();
            }

            return null;
        }

        /// <summary>
        /// Fetches the whole flat location list, with ID 0 meaning no particular parent. Countries
        /// have ParentID 0, and provinces or states carry their country's ID as ParentID. It is
        /// called once in buildUI and again on every country change.
        /// </summary>
        private async Task<List<Location>> LoadLocations()
        {
            try
            {
                var parameters = new Dictionary<string, object>
                {
                    {"ID", 0},
                    {"UserID", Constants.User.UserId}
                };
                var response = await ApiBaseRequest.MakeRequest(Constants.API_GET_LOCATIONS, parameters);
                return JsonConvert.DeserializeObject<List<Location>>(response);
            }
            catch (Exception e)
            {
                // On failure it pops the page and returns null. Callers filter the result
                // directly, so in buildUI the null list throws and lands in its catch block.
                await Navigation.PopAsync();
            }

            return null;
        }

        /// <summary>
        /// The steps run in a fixed order: load the profile, leave if that failed, show the
        /// spinner, load locations, fill the pickers, build the card list, copy profile values into
        /// the controls, build the layout, then attach the handlers and set Content. Handlers come
        /// last so the programmatic selections made while loading do not trigger them.
        /// </summary>
        private async void buildUI()
        {
            getApprovedData = await LoadData(_auctionID);
            // A null result means the profile request failed or returned null. Nothing is built
            // and the page is left.
            if (getApprovedData == null)
            {
                await Navigation.PopAsync();
                return;
            }
            // The spinner starts only after the profile request. HideLoading in the finally block
            // clears it even when a later step throws.
            ShowLoading();
            try
            {
                var locations = await LoadLocations();

                // Each FindAll call returns a new list, so the three country pickers do not share
                // one item collection. Their item order is the same, which the same-address switch
                // relies on.
                billingCountryPicker.PickerItems = locations.FindAll(l => l.ParentID == 0);
                shippingCountryPicker.PickerItems = locations.FindAll(l => l.ParentID == 0);
                idCountryPicker.PickerItems = locations.FindAll(l => l.ParentID == 0);

                creditCardPicker.PickerItems = getApprovedData.CreditCards;
                // LabelPickerItem values expose Text, unlike the Location items that the other
                // pickers bind by Name.
                idTypePicker.PickerItemDisplayBinding = new Binding("Text");
                // The picker's SelectedIndex is a position in this list, and each item also
                // carries an Id from 1 to 3. On submit, the Id of the selected item is sent as
                // Id1_type_id.
                idTypePicker.PickerItems = new List<LabelPickerItem>()
                {
                    new LabelPickerItem("Picture ID / Driver's License", 1),
                    new LabelPickerItem("SSN (USA) / SIN (Canada)", 2),
                    new LabelPickerItem("Other Government ID", 3)
                };

                // Payment types come from the server. Their Ids are matched against the profile's
                // Payment_options further down.
                preferredPaymentPicker.PickerItems = getApprovedData.PaymentTypes;
                
                // Positions equal Ids here, with No at 0 and Yes at 1. So a profile value of "Yes"
                // maps straight to index 1, and submit sends the Text back as "Yes" or "No".
                shooterPicker.PickerItems = new List<LabelPickerItem>
                {
                    new LabelPickerItem("No", 0),
                    new LabelPickerItem("Yes", 1)
                };

                collectorPicker.PickerItems = new List<LabelPickerItem>
                {
                    new LabelPickerItem("No", 0),
                    new LabelPickerItem("Yes", 1)
                };

                // Ids 0 to 2 equal their positions, so the profile's Delivery_note can be used
                // directly as the SelectedIndex.
                shippingPrefPicker.PickerItems = new List<LabelPickerItem>
                {
                    new LabelPickerItem("Local Pick Up", 0),
                    new LabelPickerItem("Biweekly - Ground", 1),
                    new LabelPickerItem("As Required - Air", 2)
                };

                // One Button instance is created outside the item template, and the template below
                // places that same instance into the grid it builds.
                Button btnEdit = new Button
                {
                    Text = "Edit",
                    FontSize = 14,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex(Constants.Color_Red),
                };

                // Takes the sender, casts it with as to TappedCell, reads its Tag as a CreditCard1
                // and pushes a CreditCardPage for that card.
                btnEdit.Clicked += async (o, e) =>
                {
                    TappedCell btc = o as TappedCell;

                    var results = new CreditCardPage(btc.Tag as CreditCard1);
                    await Navigation.PushAsync(results);

                };

                // Lists the same CreditCards collection as creditCardPicker. HasUnevenRows lets
                // each row size to its two-row grid instead of a fixed height.
                ListView creditCardListView = new ListView
                {
                    // Source of data items.
                    ItemsSource = getApprovedData.CreditCards,
                    HasUnevenRows = true,

                    SeparatorVisibility = SeparatorVisibility.None,

                    // Define template for displaying each item.
                    ItemTemplate = new DataTemplate(() =>
                    {
                        // The image box is ImageSizeSmall plus 10 on each side, fitting inside the
                        // first column, which is ImageSizeSmall plus 30 wide.
                        Image ccImage = new Image
                        {
                            WidthRequest = (double)(Constants.ImageSizeSmall + 10.0),
                            HeightRequest = (double)(Constants.ImageSizeSmall + 10.0),
                            VerticalOptions = LayoutOptions.Center
                        };



                        // Has three columns: a fixed image column, a star column that takes the
                        // remaining width, and a fixed button column. For example, with
                        // ImageSizeSmall at 20, the columns are 50 wide, the remainder, and 70
                        // wide. Rows are created implicitly by the placements below.
                        Grid ccGrid = new Grid
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            WidthRequest = Constants.ScreenWidth,
                            Margin = new Thickness(0, 5, 0, 0),
                            Padding = new Thickness(5, 5, 5, 5),
                            ColumnSpacing = 0,
                            RowSpacing = 0,
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = Constants.ImageSizeSmall + 30 },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition { Width = Constants.ImageSizeSmall + 50 }
                            }
                        };

                        Label nameLabel = new Label
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = 12,
                        };

                        

                        Label expiryLabel = new Label
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = 12,
                        };

                        // Each row shows the card's Name and ExpDate properties from its bound
                        // CreditCard1 item.
                        nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                        expiryLabel.SetBinding(Label.TextProperty, new Binding("ExpDate"));


                        // The two-index overload places a view at a column and row. The four-index
                        // overload takes left, right, top and bottom, so the name and the button
                        // each sit in one column while spanning rows 0 and 1. The image sits above
                        // the expiry date in column 0.
                        ccGrid.Children.Add(ccImage, 0, 0);
                        ccGrid.Children.Add(expiryLabel, 0, 1);
                        ccGrid.Children.Add(nameLabel, 1, 0, 0, 2);
                        ccGrid.Children.Add(btnEdit, 2, 0, 0, 2);

                        TappedCell viewCell = new TappedCell
                        {
                            View = ccGrid
                        };


                        // Binding "." puts the whole card object into Tag, which is how the edit
                        // handler finds the card to open.
                        viewCell.SetBinding(TappedCell.TagProperty, new Binding("."));
                        btnEdit.SetBinding(TappedCell.TagProperty, new Binding("."));
                        ccImage.SetBinding(TappedCell.TagProperty, new Binding("."));
                        
                        return viewCell;
                    })

                };

                // Name and company come from the signed-in user in Constants. All other fields
                // come from the server Profile.
                fNameEntry.TextEntry.Text = Constants.User.FirstName;
                lNameEntry.TextEntry.Text = Constants.User.LastName;
                companyNameEntry.TextEntry.Text = Constants.User.company_name;

                var user = getApprovedData.Profile;
                taxNumberEntry.TextEntry.Text = user.Tax_no1;
                addressEntry.TextEntry.Text = user.Address;
                cityEntry.TextEntry.Text = user.City;
                provinceEntry.TextEntry.Text = user.Province;
                postalEntry.TextEntry.Text = user.Postal;
                cellPhoneEntry.TextEntry.Text = user.Phone_mobile;
                homePhoneEntry.TextEntry.Text = user.Phone;
                workPhoneEntry.TextEntry.Text = user.Phone_work;
                faxEntry.TextEntry.Text = user.Fax;
                // The profile type value is applied as a position in the three-item list above.
                idTypePicker.SelectedIndex = user.Id1_type_id;
                idNumberEntry.TextEntry.Text = user.No_on_id;
                idProvinceEntry.TextEntry.Text = user.Provise_on_id;
                // DateTime.Parse throws on a null or unparseable birth date. Control then jumps to
                // the catch below, before Content is set or any handler is attached.
                birthdateDatePicker.DatePickerDate = DateTime.Parse(user.Birth_date);
                bankNameEntry.TextEntry.Text = user.Bank_name;
                bankAccountEntry.TextEntry.Text = user.Bank_account_number;
                contactPersonEntry.TextEntry.Text = user.Contact_person_name;
                contactPhoneEntry.TextEntry.Text = user.Contact_person_phone;
                contactFaxEntry.TextEntry.Text = user.Contact_person_fax;
                referencesEntry.TextEntry.Text = user.User_references;
                // The stored flag is 1 for agreed. Any other value leaves the switch off, which
                // blocks submission until the user toggles it.
                referenceAgreementSwitch.IsToggled = user.References_agreement == 1;
                // Positions the picker by the profile's payment type value. The Payment_options
                // lookup below may replace this selection.
                preferredPaymentPicker.SelectedIndex = user.Preferred_payment_type_id;
                // Seeds hideSpendingLimit with one entry based on whether index 2 is selected.
                // Later payment changes append further entries, and Confirm_Clicked reads only the
                // last one. The list is therefore never empty once the submit handler exists.
                hideSpendingLimit.Add(preferredPaymentPicker.SelectedIndex == 2);
                // The "D" format writes the integer as plain digits, so 5000 becomes "5000". A
                // value of -1 shows an empty box.
                spendingLimitEntry.TextEntry.Text = user.Spending_limit == -1 ? "" : user.Spending_limit.ToString("D");
                // The Referral Representative entry is loaded from and sent as
                // Spending_limit_agreed_by.
                referralRepEntry.TextEntry.Text = user.Spending_limit_agreed_by;
                picTailTagEntry.TextEntry.Text = user.Pic_number;
                settlingAgentEntry.TextEntry.Text = user.Settling_agent;
                settlingAgentNameEntry.TextEntry.Text = user.Settling_agent_name;
                settlingAgentPhoneEntry.TextEntry.Text = user.Settling_agent_phone;

                membershipIdEntry.TextEntry.Text = user.Membership_id;
                // Only the exact string "Yes" selects index 1. Null or any other text selects
                // "No".
                shooterPicker.SelectedIndex = user.Shooter == "Yes" ? 1 : 0;
                collectorPicker.SelectedIndex = user.Registered_collector == "Yes" ? 1 : 0;
                gunClubNameEntry.TextEntry.Text = user.Gun_name;
                fflPalEntry.TextEntry.Text = user.Ffl_pal;
                // Parsed the same way as the birth date, so a bad or null expiry also ends the
                // build in the catch block.
                fflPalExpiryDatePicker.DatePickerDate = DateTime.Parse(user.Ffl_pal_ex);

                // A null Delivery_note selects Local Pick Up. Otherwise the number is the
                // position, so 2 selects "As Required - Air".
                shippingPrefPicker.SelectedIndex = user.Delivery_note == null ? 0 : (int) user.Delivery_note;
                howHeardEntry.TextEntry.Text = user.How_did_you_hear;

                // Each notification preference is on only when its stored flag equals 1.
                outbidEmail.IsChecked = user.Outbid_email == 1;
                outbidText.IsChecked = user.Outbid_sms == 1;
                reminderEmail.IsChecked = user.Reminder_mail == 1;

                // The terms switch starts on for every loaded profile.
                agreementSwitch.IsToggled = true;

                // Finds the position of the first Payment_options Id among the payment types' Ids.
                // For example, with Ids [3, 5, 8] and Payment_options[0] = 5, the index is 1. An
                // Id that is not found gives -1, which clears the selection. A null or empty
                // Payment_options throws, the exception is ignored, and the earlier selection
                // stays.
                try
                {
                    // The SelectedIndexChanged handler is attached further down, so this change
                    // does not append to hideSpendingLimit.
                    preferredPaymentPicker.SelectedIndex = Array.IndexOf(preferredPaymentPicker.PickerItems.ToList().Select(c => c.Id).ToArray(),
                        user.Payment_options[0]);
                }
                catch(Exception e)
                {
                    //does nothing
                }

                // The order of the children is the visual order of the form, from the personal
                // details down to the terms row and the submit button. The whole stack scrolls
                // vertically as one page.
                ScrollView entireScroll = new ScrollView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = ScrollOrientation.Vertical,
                    BackgroundColor = Color.White,
                    Content = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = 12,
                        Children =
                        {
                            new Label
                            {
                                // Only this section heading uses the red accent colour. The others
                                // are bold text with the default colour.
                                Text = "Personal Information (Required)",
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Color.FromHex(Constants.Color_Red),
                                HorizontalOptions = LayoutOptions.Center
                            },
                            fNameEntry,
                            lNameEntry,
                            companyNameEntry,
                            taxNumberEntry,
                            new Label {Text = "Billing Address Information (Required)", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center},
                            billingCountryPicker,
                            addressEntry,
                            cityEntry,
                            billingProvincePicker,
                            provinceEntry,
                            postalEntry,
                            sameShippingAddressSwitch,
                            shippingAddressLabel,
                            shippingCountryPicker,
                            addressSEntry,
                            citySEntry,
                            provinceSEntry,
                            shippingProvincePicker,
                            postalSEntry,
                            new Label {Text = "Contact Information", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center},
                            cellPhoneEntry,
                            homePhoneEntry,
                            workPhoneEntry,
                            faxEntry,
                            idTypePicker,
                            new Label {Text = "Identification Type", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center},
                            idNumberEntry,
                            idCountryPicker,
                            idProvincePicker,
                            idProvinceEntry,
                            birthdateDatePicker,
                            new Label {Text = "Bank Information", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center},
                            bankNameEntry,
                            bankAccountEntry,
                            contactPersonEntry,
                            contactPhoneEntry,
                            contactFaxEntry,
                            preferredPaymentPicker,
                            spendingLimitEntry,
                            picTailTagEntry,
                            settlingAgentEntry,
                            settlingAgentNameEntry,
                            settlingAgentPhoneEntry,
                            referencesEntry,
                            referenceAgreementSwitch,
                            new Label {Text = "Credit Card", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center},
                            creditCardListView,
                            outbidEmail,
                            outbidText,
                            reminderEmail,
                            new Label
                            {
                                Text =
                                    "Membership ID/FFL Number/Border Entry Stamp (for acquisitions outside of Canada – it is not the expiry date) for shooters and collectors.",
                                LineBreakMode = LineBreakMode.WordWrap
                            },
                            membershipIdEntry,
                            shooterPicker,
                            collectorPicker,
                            gunClubNameEntry,
                            fflPalEntry,
                            fflPalExpiryDatePicker,
                            shippingPrefPicker,
                            howHeardEntry,
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    agreementSwitch,
                                    new Label
                                    {
                                        Text = "I have read and agree to the Maplecrest Trading Co. <a href=\"Terms\">Site Terms and Conditions of Use</a> and I authorize Maplecrest Trading Co. to deal with the information above with respect to assigning a ship-to address, and creating an invoice and releasing my contact information to other purchasers upon the completion of a purchase. Failure to provide valid ship to address will result in forfeiture of the auction.",
                                        LineBreakMode = LineBreakMode.WordWrap,
                                        VerticalOptions = LayoutOptions.Center
                                    }
                                }
                            },
                            submitButton
                        }
                    }
                };

                // Any selection this call changes happens before the handlers below are attached,
                // so none of them runs for it.
                populatePickerData();

                // On each billing country change, the full location list is fetched again and
                // filtered to the children of the selected Id. With no children, the free-text
                // province entry is shown. Otherwise the picker is shown with the children plus a
                // placeholder.
                billingCountryPicker.control.SelectedIndexChanged += async (sender, args) =>
                {
                    // The selected item is read as a LabelPickerItem so that its Id can be
                    // compared with each location's ParentID.
                    var selected = (LabelPickerItem) billingCountryPicker.control.SelectedItem;
                    List<Location> temp = await LoadLocations();
                    temp = temp.Where(l => l.ParentID == selected.Id).ToList();
                    // An empty list means the country has no listed provinces or states, so free
                    // text is the only way to enter one.
                    if (temp.Count == 0)
                    {
                        provinceEntry.IsVisible = true;
                        billingProvincePicker.IsVisible = false;
                    }
                    else
                    {
                        provinceEntry.IsVisible = false;
                        billingProvincePicker.IsVisible = true;
                    }
                    // A placeholder with ID -1 is inserted at position 0. For example, a country
                    // with three child locations yields four items, with the prompt first.
                    temp.Insert(0, new Location
                    {
                        ID = -1,
                        Name = "Please select a country",
                        ParentID = 0
                    });
                    // Replacing the items happens after the await, so it reflects the most
                    // recently completed reload.
                    billingProvincePicker.PickerItems = temp;
                };
                // Same steps as the billing handler, but for the shipping country,
                // shippingProvincePicker and provinceSEntry.
                shippingCountryPicker.control.SelectedIndexChanged += async (sender, args) =>
                {
                    var selected = (LabelPickerItem) shippingCountryPicker.control.SelectedItem;
                    List<Location> temp = await LoadLocations();
                    temp = temp.Where(l => l.ParentID == selected.Id).ToList();

                    // With no child locations, the shipping province is typed in provinceSEntry
                    // instead of being picked.
                    if (temp.Count == 0)
                    {
                        provinceSEntry.IsVisible = true;
                        shippingProvincePicker.IsVisible = false;
                    }
                    else
                    {
                        provinceSEntry.IsVisible = false;
                        shippingProvincePicker.IsVisible = true;
                    }
                    // Placeholder at position 0 with ID -1, matching the billing list layout.
                    temp.Insert(0, new Location
                    {
                        ID = -1,
                        Name = "Please select a country",
                        ParentID = 0
                    });

                    shippingProvincePicker.PickerItems = temp;
                };
                // Same steps as the billing handler, but for the ID country, idProvincePicker and
                // idProvinceEntry.
                idCountryPicker.control.SelectedIndexChanged += async (sender, args) =>
                {
                    var selected = (LabelPickerItem) idCountryPicker.control.SelectedItem;
                    List<Location> temp = await LoadLocations();
                    temp = temp.Where(l => l.ParentID == selected.Id).ToList();
                    // The visibility chosen here also decides on submit whether Province_of_id
                    // comes from the picker or from the entry.
                    if (temp.Count == 0)
                    {
                        idProvinceEntry.IsVisible = true;
                        idProvincePicker.IsVisible = false;
                    }
                    else
                    {
                        idProvinceEntry.IsVisible = false;
                        idProvincePicker.IsVisible = true;
                    }
                    // Placeholder at position 0 with ID -1, as in the other two country handlers.
                    temp.Insert(0, new Location
                    {
                        ID = -1,
                        Name = "Please select a country",
                        ParentID = 0
                    });
                    idProvincePicker.PickerItems = temp;
                };
                // Appends a new entry on each payment change rather than replacing one. Only the
                // last entry matters to Confirm_Clicked.
                preferredPaymentPicker.control.SelectedIndexChanged += (senders, args) =>
                {
                    hideSpendingLimit.Add(preferredPaymentPicker.SelectedIndex != 2);
                };
                // Copying happens only when the switch turns on, and it is a one-time snapshot.
                // Later billing edits are not mirrored.
                sameShippingAddressSwitch.Toggled += (object sender, ToggledEventArgs e) =>
                {
                    if (sameShippingAddressSwitch.IsToggled)
                    {
                        // Both country pickers hold the same country order, so copying the index
                        // selects the same country.
                        shippingCountryPicker.SelectedIndex = billingCountryPicker.SelectedIndex;
                        // An index of -1 means no billing province is selected, so the shipping
                        // selection is left as it is.
                        if (billingProvincePicker.SelectedIndex != -1)
                            shippingProvincePicker.SelectedIndex = billingProvincePicker.SelectedIndex;
                        addressSEntry.TextEntry.Text = addressEntry.TextEntry.Text;
                        citySEntry.TextEntry.Text = cityEntry.TextEntry.Text;
                        // The free-text province is copied as well, whichever of the two province
                        // controls is currently visible.
                        provinceSEntry.TextEntry.Text = provinceEntry.TextEntry.Text;
                        postalSEntry.TextEntry.Text = postalEntry.TextEntry.Text;
                    }
                };
                // Submission is wired only here, so it is available only after every step above
                // succeeded.
                submitButton.Clicked += Confirm_Clicked;
                // Content is replaced only on success. After a failure the page keeps whatever
                // content it had before.
                Content = entireScroll;
            }
            catch (Exception e)
            {
                // Failures are written to the debug output only. The user sees no alert, and the
                // loading indicator is still hidden by the finally block.
                Debug.WriteLine("**********Exception***********");
                Debug.WriteLine(e);
                Debug.WriteLine("*****************************");
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Submits only when every check passes. Because &amp;&amp; short-circuits, evaluation
        /// stops at the first failing control. On success it posts all values to the approval
        /// endpoint and leaves the page. Otherwise it shows an alert and keeps the form.
        /// </summary>
        private async void Confirm_Clicked(object sender, EventArgs e)
        {
            // Each province check accepts either the visible free-text entry or the visible picker
            // being valid. The spending limit is checked only when the last hideSpendingLimit
            // entry is true. For example, [false, true] makes it required, while [true, false]
            // skips it. Both the reference agreement and the terms switch must be on.
            if (agreementSwitch.IsToggled &&
                fNameEntry.IsValid() &&
                lNameEntry.IsValid() &&
                cellPhoneEntry.IsValid() &&
                addressEntry.IsValid() &&
                cityEntry.IsValid() &&
                (provinceEntry.IsVisible && provinceEntry.IsValid() || billingProvincePicker.IsVisible && billingProvincePicker.IsValid()) &&
                postalEntry.IsValid() &&
                billingCountryPicker.IsValid() &&
                shippingCountryPicker.IsValid() &&
                addressSEntry.IsValid() &&
                citySEntry.IsValid() &&
                (provinceSEntry.IsVisible && provinceSEntry.IsValid() || shippingProvincePicker.IsVisible && shippingProvincePicker.IsValid()) &&
                postalSEntry.IsValid() &&
                ((hideSpendingLimit[hideSpendingLimit.Count - 1] && spendingLimitEntry.IsValid()) ||
                 !hideSpendingLimit[hideSpendingLimit.Count - 1]) && referenceAgreementSwitch.IsToggled &&
                preferredPaymentPicker.IsValid()
            )
            {
                // ShowLoading is paired with HideLoading after the request and the navigation
                // complete.
                ShowLoading();
                // For billing and shipping, the province is the selected Location's Name when the
                // picker is visible and the entry text otherwise. The *_full_address flags record
                // which control was used, as 1 or 0. A blank spending limit becomes "-1". Shooter
                // and collector send "Yes" or "No" as text. Payment_type_id comes from the first
                // card in creditCardPicker.
                var parameters = new Dictionary<string, object>
                {
                    {"ID", _auctionID},

                    {"UserID", Constants.User.UserId},

                    {"First_name", fNameEntry.TextEntry.Text},
                    {"Last_name", lNameEntry.TextEntry.Text},
                    {"Company_name", companyNameEntry.TextEntry.Text},
                    {"Tax_no1", taxNumberEntry.TextEntry.Text},
                    {"Address", addressEntry.TextEntry.Text},
                    {"City", cityEntry.TextEntry.Text},
                    {
                        "Province", billingProvincePicker.IsVisible
                            ? ((Location) billingProvincePicker.control.SelectedItem).Name
                            : provinceEntry.TextEntry.Text
                    },
                    {"Postal", postalEntry.TextEntry.Text},
                    {"Country_id", ((LabelPickerItem) billingCountryPicker.control.SelectedItem).Id},
                    {"Address_s", addressSEntry.TextEntry.Text},
                    {"City_s", citySEntry.TextEntry.Text},
                    {
                        "Province_s", shippingProvincePicker.IsVisible
                            ? ((Location) shippingProvincePicker.control.SelectedItem).Name
                            : provinceSEntry.TextEntry.Text
                    },
                    {"Postal_s", postalSEntry.TextEntry.Text},
                    {"Country_id_s", ((LabelPickerItem) shippingCountryPicker.control.SelectedItem).Id},
                    {"Phone_mobile", cellPhoneEntry.TextEntry.Text},
                    {"Phone", homePhoneEntry.TextEntry.Text},
                    {"Phone_work", workPhoneEntry.TextEntry.Text},
                    {"Fax", faxEntry.TextEntry.Text},
                    {"Id1_type_id", ((LabelPickerItem)idTypePicker.SelectedItem).Id},
                    {"No_of_id", idNumberEntry.TextEntry.Text},
                    {
                        "Country_of_id", idCountryPicker.IsVisible
                            ? ((LabelPickerItem) idCountryPicker.control.SelectedItem).Id.ToString()
                            : ""
                    },
                    {
                        "Province_of_id", idProvincePicker.IsVisible
                            ? ((Location) idProvincePicker.control.SelectedItem).Name
                            : idProvinceEntry.TextEntry.Text
                    },
                    {"Birthdate", birthdateDatePicker.DatePickerDate},
                    {"Bank_name", bankNameEntry.TextEntry.Text},
                    {"Bank_account_number", bankAccountEntry.TextEntry.Text},
                    {"Contact_person", contactPersonEntry.TextEntry.Text},
                    {"Contact_person_phone", contactPhoneEntry.TextEntry.Text},
                    {"Contact_person_fax", contactFaxEntry.TextEntry.Text},
                    {"User_references", referencesEntry.TextEntry.Text},
                    {"References_agreement", referenceAgreementSwitch.IsToggled ? 1 : 0},
                    {"Preferred_payment_type_id", ((LabelPickerItem)preferredPaymentPicker.SelectedItem).Id},
                    {"Spending_limit", spendingLimitEntry.TextEntry.Text.Length > 0 ? spendingLimitEntry.TextEntry.Text : "-1"},
                    {"Spending_limit_agreed_by", referralRepEntry.TextEntry.Text},
                    {"Pic_number", picTailTagEntry.TextEntry.Text},
                    {"Settling_agent", settlingAgentEntry.TextEntry.Text},
                    {"Settling_agent_name", settlingAgentNameEntry.TextEntry.Text},
                    {"Settling_agent_phone", settlingAgentPhoneEntry.TextEntry.Text},
                    {"Membership_id", membershipIdEntry.TextEntry.Text},
                    {"Shooter", ((LabelPickerItem) shooterPicker.SelectedItem).Text},
                    {"Registered_collector", ((LabelPickerItem) collectorPicker.SelectedItem).Text},
                    {"Gun_name", gunClubNameEntry.TextEntry.Text},
                    {"Ffl_pal", fflPalEntry.TextEntry.Text},
                    {"Ffl_pal_ex", fflPalExpiryDatePicker.DatePickerDate},
                    {"Delivery_note_2", ((LabelPickerItem)shippingPrefPicker.SelectedItem).Id},
                    {"How_did_you_hear", howHeardEntry.TextEntry.Text},
                    {"Payment_type_id", ((CreditCard1)creditCardPicker.PickerItems[0]).CreditCartNameID},
                    {"Outbid_email", outbidEmail.IsChecked ? 1 : 0},
                    {"Outbid_text", outbidText.IsChecked ? 1 : 0},
                    {"Reminder_mail", reminderEmail.IsChecked ? 1 : 0},
                    {"Billing_full_address", billingProvincePicker.IsVisible ? 1 : 0},
                    {"Shipping_full_address", shippingProvincePicker.IsVisible ? 1 : 0}
                };
                // The response is only logged. The page is popped whatever the server returned.
                var response = await ApiBaseRequest.MakeRequest(Constants.API_POST_GET_APPROVED, parameters);
                Debug.WriteLine(response);
                await Navigation.PopAsync();
                HideLoading();
            }
            else
            {
                // A single generic alert covers every failed check. The user is not told which
                // field failed.
                await DisplayAlert("Oops", "Please review the form, some mandatory fields are missing.", "Close");
            }
        }
    }
}
