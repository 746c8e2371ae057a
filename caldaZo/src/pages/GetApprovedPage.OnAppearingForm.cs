/*
 * Builds and runs an auction sign-up form for one auction. The constructor creates every input
 * card once. OnAppearing awaits the approval data and the location list, then does one of two
 * things: it lays out form sections chosen by AuctionApproval flags, leaving most of them out for
 * VIP users, or it shows a status message for an Approved, Pending, Denied or Blacklisted result.
 * TextChanged and selection handlers copy input into page fields, so a later OnAppearing restores
 * typed values ahead of the bidder's saved ones. The submit button runs Confirm_Clicked, which
 * calls IsValid, builds a ParticipantRegisterRequest from every card and shows the server's
 * outcome.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using FFImageLoading.Forms;
using System.Threading.Tasks;

using caldaZo.library.logic;
using caldaZo.library.logaccess;
using caldaZo.library.utility;
using caldaZo.library.models;
using caldaZo.library.models.pub;
using caldaZo.library.models.exp;
using caldaZo.library.models.res;
using caldaZo.library.models.req;
using caldaZo.resources;
using caldaZo.components.views;
using caldaZo.components.elements;
using caldaZo.components.elements.behaviors;

namespace caldaZo.pages
{
    public partial class GetApprovedPage : ContentPageExtendedView
    {
        /// <summary>
        /// Creates each card, picker, switch and label once, before any data is loaded. OnAppearing
        /// builds a fresh StackLayout on every appearance but reuses these same instances, so the
        /// controls and the text inside them carry over between rebuilds. The captions come from
        /// AppResources. Cards given a background or fill color read the TranslucentPrimaryColor
        /// entry from the application resources and cast it to Color.
        /// </summary>
        public GetApprovedPage(int auctionID)
        {
            NavigationBarBackButton();
            // The auction id is stored so that every OnAppearing reloads data for the same auction
            // and Confirm_Clicked submits the registration against it.
            _auctionID = auctionID;

            // The fax card and the five bank-contact cards are built with the translucent
            // background. Their values are prefilled and mirrored in OnAppearing even when their
            // section is not shown, and Confirm_Clicked sends them in every case.
            faxEntry = new EntryCard(AppResources.FaxText, backgroundColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            bankNameEntry = new EntryCard(AppResources.BankNameText, backgroundColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            bankAccountEntry = new EntryCard(AppResources.BankAccountNumberText, backgroundColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            contactPersonEntry = new EntryCard(AppResources.ContactPersonText, backgroundColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            contactPhoneEntry = new EntryCard(AppResources.ContactPhoneText, backgroundColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            contactFaxEntry = new EntryCard(AppResources.ContactFaxText, backgroundColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            // The name, company, billing and shipping address cards use the EntryCard defaults.
            // The S-suffixed cards are separate instances for the shipping section, so the billing
            // and shipping blocks can sit in the same layout and hold different text.
            fNameEntry = new EntryCard(AppResources.FirstNameText);
            lNameEntry = new EntryCard(AppResources.LasttNameText);
            companyNameEntry = new EntryCard(AppResources.CompanyText);
            taxNumberEntry = new EntryCard(AppResources.TaxNumberText);
            addressEntry = new EntryCard(AppResources.StreetAddressText);
            provinceEntry = new EntryCard(AppResources.StateProvinceText);
            cityEntry = new EntryCard(AppResources.CityText);
            postalEntry = new EntryCard(AppResources.PostalCodeText);
            addressSEntry = new EntryCard(AppResources.StreetAddressText);
            citySEntry = new EntryCard(AppResources.CityText);
            provinceSEntry = new EntryCard(AppResources.StateProvinceText);
            postalSEntry = new EntryCard(AppResources.PostalCodeText);
            // The three phone cards ask for a numeric keyboard. The fax card above does not,
            // although IsValid counts it as one of the four interchangeable contact numbers.
            cellPhoneEntry = new EntryCard(AppResources.CellPhoneText, Keyboard.Numeric);
            homePhoneEntry = new EntryCard(AppResources.HomePhoneText, Keyboard.Numeric);
            workPhoneEntry = new EntryCard(AppResources.WorkPhoneText, Keyboard.Numeric);
            idNumberEntry = new EntryCard(AppResources.IDNumberText);
            idProvinceEntry = new EntryCard(AppResources.IDProvinceText);
            referencesEntry = new EntryCard(AppResources.ReferencesText);
            referralRepEntry = new EntryCard(AppResources.ReferralRepresentativeText);
            // The card number, expiry and CVV use a numeric keyboard. OnAppearing later adds a
            // MaskedBehavior with the pattern XX/XX to the expiry card. Confirm_Clicked then
            // slices the expiry text at fixed positions, so the mask and that slicing must stay in
            // step.
            newCardNumberEntry = new EntryCard(AppResources.NewCardNumberText, Keyboard.Numeric);
            newCardExpiryEntry = new EntryCard(AppResources.NewCardExpiryText, Keyboard.Numeric, backgroundColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            newCardCvvEntry = new EntryCard(AppResources.NewCardCvvText, Keyboard.Numeric, backgroundColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            newCardNameEntry = new EntryCard(AppResources.NewCardNameText, backgroundColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            spendingLimitEntry = new EntryCard(AppResources.SpendingLimitText);
            // The pic-tail-tag card uses AppResources.PictailTagException as its caption. IsValid
            // shows the same resource as that card's error text.
            picTailTagEntry = new EntryCard(AppResources.PictailTagException);
            settlingAgentEntry = new EntryCard(AppResources.SettlingAgentText);
            settlingAgentNameEntry = new EntryCard(AppResources.SettlingAgentNameText);
            settlingAgentPhoneEntry = new EntryCard(AppResources.SettlingAgentPhoneText);
            membershipIdEntry = new EntryCard(AppResources.MembershipText);
            gunClubNameEntry = new EntryCard(AppResources.GunClubText);
            fflPalEntry = new EntryCard(AppResources.FFLPALText);
            howHeardEntry = new EntryCard(AppResources.HowHeardText);

            // Each of the billing, shipping and ID sections gets its own country picker and
            // province picker. OnAppearing sets the ItemsSource of the billing and shipping
            // country pickers from the location list. The province pickers get no items set in
            // OnAppearing; only their selected index is restored there and read later.
            billingCountryPicker = new PickerCard(AppResources.BillingCountryText);
            billingProvincePicker = new PickerCard(AppResources.BillingProvinceText, fillColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            shippingCountryPicker = new PickerCard(AppResources.ShippingCountryText);
            shippingProvincePicker = new PickerCard(AppResources.ShippingProvinceText, fillColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            idTypePicker = new PickerCard(AppResources.IDTypeText);
            idCountryPicker = new PickerCard(AppResources.CountryText);
            idProvincePicker = new PickerCard(AppResources.IDProvinceText, fillColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            // The birth date and licence expiry dates are read in two ways. A DateSelected handler
            // copies the choice into a page field, which IsValid checks. Confirm_Clicked reads
            // DatePickerDate from the cards directly.
            birthdateDatePicker = new DatePickerCard(AppResources.BirthDateText);
            shooterPicker = new PickerCard(AppResources.ShooterText, fillColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            collectorPicker = new PickerCard(AppResources.CollectorText);
            fflPalExpiryDatePicker = new DatePickerCard(AppResources.FFLExpiryText, backgroundColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            // The credit card, shipping preference and preferred payment pickers are filled in
            // OnAppearing from name-to-value lists. Their item text is what Confirm_Clicked sends
            // for the string fields.
            creditCardPicker = new PickerCard(AppResources.CardPickerText);
            shippingPrefPicker = new PickerCard(AppResources.ShippingPreferenceText);
            preferredPaymentPicker = new PickerCard(AppResources.PreferredPaymentMethodText, fillColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);

            // These three yes/no cards are preset from the bidder's notification flags in
            // OnAppearing. Confirm_Clicked reads them back through radioButtonYes.IsChecked.
            outbidEmail = new RadioCard(AppResources.OutbidNotificationsEmailText, backgroundColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            outbidText = new RadioCard(AppResources.OutbidNotificationsTextText);
            reminderEmail = new RadioCard(AppResources.ActivityReminderEmailText, backgroundColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);

            // The agreement switch has no caption of its own; OnAppearing surrounds it with
            // labels. IsValid checks it on every submit. The same-shipping switch raises Toggled,
            // which OnAppearing routes to SetSameShippingAddressSwitch.
            agreementSwitch = new SwitchCard();
            sameShippingAddressSwitch = new SwitchCard(AppResources.YesText, fillColor: (Color)App.Current.Resources["TranslucentPrimaryColor"]);
            referenceAgreementSwitch = new SwitchCard(AppResources.IAcceptText);

            // OnAppearing attaches Confirm_Clicked to this button when it builds the form view.
            submitButton = new ButtonCard("Confirm Your Information");

            // A label created once and placed between the same-shipping switch and the shipping
            // country picker.
            shippingAddressLabel = new Label
            {
                Text = AppResources.ShippingAddressText,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 16,
            };
        }

        /// <summary>
        /// Awaits GetApproved for the auction and passes its result straight through. OnAppearing
        /// treats a null result as a load failure.
        /// </summary>
        private async Task<GetApprovedObject> LoadData(int auctionID)
        {
            return await GetApproved(auctionID);
        }

        /// <summary>
        /// Runs on every appearance of the page. It is async void, so nothing awaits it and the
        /// try/catch inside is the only place its exceptions are handled. The whole view is rebuilt
        /// each time from getApprovedData and the controls made in the constructor.
        /// </summary>
        protected override async void OnAppearing()
        {
            // An exception raised anywhere while building is reported and shown as a generic
            // alert. Unlike the null-data branch, the page is not popped and Content is left as it
            // was.
            try
            {
                // Kept in a field rather than a local because IsValid and Confirm_Clicked read the
                // same approval flags and bidder record after the user taps submit.
                getApprovedData = await LoadData(_auctionID);
                // Only top-level entries from this list fill the country pickers. The list is also
                // searched by id or name to preselect the bidder's saved countries.
                List<Location> locations = await LoadLocations();

                // Both the approval data and the locations must be present. If either is null, the
                // else branch alerts and navigates back instead of showing an empty page.
                if (getApprovedData != null && locations != null)
                {
                    // AuctionApproval is dereferenced here and throughout the build without a null
                    // test. A null value would therefore end in the catch block's generic alert.
                    Title = getApprovedData.AuctionApproval.Title;

                    // Every section appends to this stack in order, and at the end the stack is
                    // wrapped in a padded ScrollView. The order of the Add calls is the order the
                    // user sees.
                    StackLayout contentStack = new StackLayout();

                    //success view
                    if (string.IsNullOrWhiteSpace(getApprovedData.result))
                    {
                        // The logo URL comes from a template with two placeholders. {{aeid}} is
                        // replaced with the auctioneer id and {{UrlMedia}} with Settings.UrlMedia.
                        // For example, auctioneer id 42 turns {{aeid}} into 42.
                        contentStack.Children.Add(
                            new Image
                            {
                                Source = Endpoints.Url_AuctioneerImageSmall.Replace("{{aeid}}", getApprovedData.AuctionApproval.AuctioneerID.ToString()).Replace("{{UrlMedia}}", Settings.UrlMedia),
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                HeightRequest = 150,
                                WidthRequest = 150,
                            });

                        // The auctioneer name and the auction title are shown as bold centered
                        // labels under the logo.
                        contentStack.Children.Add(new Label
                        {
                            Text = getApprovedData.AuctionApproval.AuctioneerName,
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Center,
                        });

                        contentStack.Children.Add(new Label
                        {
                            Text = getApprovedData.AuctionApproval.Title,
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Center,
                        });

                        //-------------------NAME-------------
                        fNameEntry.EntryText = string.IsNullOrEmpty(firstName) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.FName : "") : firstName;
                        // Prefill rule used for most text cards: a non-empty page field, such as
                        // firstName, wins over the bidder's saved value, which wins over an empty
                        // string. The handler writes each edit back to the field. Example: on the
                        // first visit firstName is empty and the saved FName is shown; if the user
                        // types Anna, a later OnAppearing shows Anna.
                        fNameEntry.Entry.TextChanged += (s, e) =>
                        {
                            firstName = e.NewTextValue;
                        };

                        // The name cards test their field with IsNullOrEmpty, so a field holding
                        // only spaces is still kept. The address and contact cards further down
                        // use IsNullOrWhiteSpace and fall back to the saved value in that case.
                        lNameEntry.EntryText = string.IsNullOrEmpty(lastName) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.LName : "") : lastName;
                        lNameEntry.Entry.TextChanged += (s, e) =>
                        {
                            lastName = e.NewTextValue;
                        };

                        // Editable name cards appear only when a bidder record exists and its
                        // first or last name is blank. Otherwise the saved name and email are
                        // shown as plain labels. IsValid uses the same bidder-based condition to
                        // decide whether to check the name cards.
                        if (getApprovedData.Bidder != null && (string.IsNullOrWhiteSpace(getApprovedData.Bidder.FName) || string.IsNullOrWhiteSpace(getApprovedData.Bidder.LName)))
                        {
                            contentStack.Children.Add(new Label
                            {
                                Text = "Your Name (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });

                            contentStack.Children.Add(new Label
                            {
                                Text = "First Name",
                                FontSize = 14,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });
                            // The two name cards are placed between their own small caption
                            // labels.
                            contentStack.Children.Add(fNameEntry);
                            // Next links the first-name entry to the last-name entry, so the user
                            // moves from one to the other in sequence.
                            fNameEntry.Entry.Next = lNameEntry.Entry;
                            contentStack.Children.Add(new Label
                            {
                                Text = "Last Name",
                                FontSize = 14,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });
                            contentStack.Children.Add(lNameEntry);
                        }
                        else
                        {
                            // If there is no bidder record, both parts are empty and the label
                            // shows a single space, and the email label below is empty.
                            contentStack.Children.Add(new Label
                            {
                                Text = (getApprovedData.Bidder != null ? getApprovedData.Bidder.FName : "") + " " + (getApprovedData.Bidder != null ? getApprovedData.Bidder.LName : ""),
                                HorizontalTextAlignment = TextAlignment.Center,
                            });
                            contentStack.Children.Add(new Label
                            {
                                Text = getApprovedData.Bidder != null ? getApprovedData.Bidder.Email : "",
                                HorizontalTextAlignment = TextAlignment.Center,
                            });
                        }
                        //-------------------COMPANY-------------
                        if (!getApprovedData.AuctionApproval.UserIsVIP)
                        {
                            // The company block is considered only for non-VIP users. The heading
                            // appears if either company flag is set, but each card is added only
                            // for its own flag, and both cards are prefilled in either case.
                            if (getApprovedData.AuctionApproval.SignUpRequiresCompanyDetails || getApprovedData.AuctionApproval.SignUpRequiresCompanyTaxNumberDetails)
                            {
                                contentStack.Children.Add(new Separator(50, 30));

                                contentStack.Children.Add(new Label
                                {
                                    Text = "Company Info",
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                });
                                // Uses the same rule as the name cards: a non-empty field first,
                                // then the saved bidder value, then an empty string. The tax
                                // number below follows the same rule.
                                companyNameEntry.EntryText = string.IsNullOrEmpty(companyName) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.CompanyName : "") : companyName;
                                companyNameEntry.Entry.TextChanged += (s, e) =>
                                {
                                    companyName = e.NewTextValue;
                                };

                                taxNumberEntry.EntryText = string.IsNullOrEmpty(taxNum) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.CompanyTaxNumber : "") : taxNum;
                                taxNumberEntry.Entry.TextChanged += (s, e) =>
                                {
                                    taxNum = e.NewTextValue;
                                };

                                // The company name card is added only when company details are
                                // required.
                                if (getApprovedData.AuctionApproval.SignUpRequiresCompanyDetails)
                                {
                                    contentStack.Children.Add(companyNameEntry);
                                    // The next-control chain depends on which company cards are
                                    // visible. With only the company name, that entry hands off to
                                    // the billing country picker. With both, it hands off to the
                                    // tax number, and the tax number hands off to the picker.
                                    if (!getApprovedData.AuctionApproval.SignUpRequiresCompanyTaxNumberDetails)
                                    {
                                        companyNameEntry.Entry.NextPicker = billingCountryPicker.Picker;
                                    }
                                    else
                                    {
                                        companyNameEntry.Entry.Next = taxNumberEntry.Entry;
                                    }

                                }

                                if (getApprovedData.AuctionApproval.SignUpRequiresCompanyTaxNumberDetails)
                                {
                                    // The tax number card always hands off to the billing country
                                    // picker, whether or not the company name card is shown above
                                    // it.
                                    contentStack.Children.Add(taxNumberEntry);
                                    taxNumberEntry.Entry.NextPicker = billingCountryPicker.Picker;
                                }

                            }

                        }
                        //--------------------BILLING ADDRESS------------------
                        contentStack.Children.Add(new Separator(50, 30));

                        // The billing block is always added for a successful load, VIP or not, and
                        // IsValid always checks it once the name and company checks pass.
                        contentStack.Children.Add(new Label
                        {
                            Text = "Billing Address Information (Required)",
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                        });

                        // Only locations whose ParentLocationID is 0 are offered as countries.
                        // Shipping gets its own filtered list further down, so the two pickers do
                        // not share one collection.
                        billingCountryPicker.PickerItemsSource = locations.FindAll(x => x.ParentLocationID == 0);
                        contentStack.Children.Add(billingCountryPicker);

                        // Picker index 0 is treated as no selection throughout the page. It is
                        // never restored here, and IsValid rejects a country index of 0 or less.
                        // Only a positive saved index is reapplied.
                        if (bcountryIndex > 0)
                        {
                            billingCountryPicker.Picker.SelectedIndex = bcountryIndex;
                        }

                        // The billing street address uses the whitespace-aware version of the
                        // prefill rule. Its edits are mirrored into baddress by the handler below.
                        addressEntry.EntryText = string.IsNullOrWhiteSpace(baddress) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BillingAddress : "") : baddress;
                        contentStack.Children.Add(addressEntry);

                        // Choosing a billing country moves focus to the street address. This also
                        // fires when the country is preselected programmatically further down,
                        // because setting SelectedItem raises SelectedIndexChanged.
                        billingCountryPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            addressEntry.Entry.Focus();
                        };

                        addressEntry.Entry.TextChanged += (s, e) =>
                        {
                            baddress = e.NewTextValue;
                        };

                        // The city is prefilled the same way and added directly after the street
                        // address.
                        cityEntry.EntryText = string.IsNullOrWhiteSpace(bcity) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BillingCity : "") : bcity;
                        contentStack.Children.Add(cityEntry);

                        // Street hands off to city. The province entry further down hands off to
                        // the postal code.
                        addressEntry.Entry.Next = cityEntry.Entry;
                        cityEntry.Entry.TextChanged += (s, e) =>
                        {
                            bcity = e.NewTextValue;
                        };

                        // Restores the last chosen billing province index. bprovinceIndex is
                        // updated by the province picker's handler further down, so this takes
                        // effect on later appearances.
                        if (bprovinceIndex > 0)
                        {
                            billingProvincePicker.Picker.SelectedIndex = bprovinceIndex;
                        }

                        // The province text card is the free-text alternative to the province
                        // picker. IsValid accepts either a picker index above 0 or non-blank text
                        // here, and Confirm_Clicked sends the picker value only when this text is
                        // exactly empty.
                        provinceEntry.EntryText = string.IsNullOrWhiteSpace(bprovince) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BillingProvince : "") : bprovince;
                        provinceEntry.Entry.TextChanged += (s, e) =>
                        {
                            bprovince = e.NewTextValue;
                        };

                        // SetBillingCountrySelectedItem is attached before the saved country is
                        // selected below, so it also runs for that programmatic selection and not
                        // only for user taps.
                        billingCountryPicker.Picker.SelectedIndexChanged += SetBillingCountrySelectedItem;

                        // The country is preselected only when a bidder exists and has either a
                        // positive country location id or a non-blank country name.
                        if (getApprovedData.Bidder != null && ((getApprovedData.Bidder.BillingCountryLocationID > 0 && getApprovedData.Bidder.BillingCountryLocationID != null) || !string.IsNullOrWhiteSpace(getApprovedData.Bidder.BillingCountry)))
                        {
                            // Find returns the first location, in list order, whose id equals the
                            // saved id or whose name equals the saved name. The search runs over
                            // the whole location list, not only the top-level entries given to the
                            // picker. If nothing matches, SelectedItem is set to null.
                            billingCountryPicker.Picker.SelectedItem = locations.Find(x => (x.LocationID == getApprovedData.Bidder.BillingCountryLocationID || x.Name == getApprovedData.Bidder.BillingCountry));
                        }

                        // The province picker and the province text card sit after the city, in
                        // that order.
                        contentStack.Children.Add(billingProvincePicker);
                        contentStack.Children.Add(provinceEntry);

                        // The postal code is prefilled with the whitespace-aware rule and mirrored
                        // into bpostal.
                        postalEntry.EntryText = string.IsNullOrWhiteSpace(bpostal) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BillingPostalCode : "") : bpostal;
                        contentStack.Children.Add(postalEntry);
                        // Picking a province moves focus to the postal code and remembers the
                        // index, so the next OnAppearing can restore it.
                        billingProvincePicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            postalEntry.Entry.Focus();
                            bprovinceIndex = billingProvincePicker.Picker.SelectedIndex;
                        };

                        provinceEntry.Entry.Next = postalEntry.Entry;
                        postalEntry.Entry.TextChanged += (s, e) =>
                        {
                            bpostal = e.NewTextValue;
                        };

                        // Separates the billing and shipping blocks.
                        contentStack.Children.Add(new Separator(50, 30));

                        //--------------------SHIPPING ADDRESS------------
                        contentStack.Children.Add(new Label
                        {
                            Text = "Same Shipping Address",
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center,
                        });
                        // The same-shipping switch sits above the shipping fields. Its Toggled
                        // handler is attached further down, after all the shipping cards are in
                        // place.
                        contentStack.Children.Add(sameShippingAddressSwitch);
                        contentStack.Children.Add(shippingAddressLabel);

                        // Shipping countries use the same top-level filter as billing but a
                        // separate list instance.
                        shippingCountryPicker.PickerItemsSource = locations.FindAll(x => x.ParentLocationID == 0);
                        contentStack.Children.Add(shippingCountryPicker);

                        // The shipping country index, like the billing one, is restored only when
                        // it is above 0.
                        if (scountryIndex > 0)
                        {
                            shippingCountryPicker.Picker.SelectedIndex = scountryIndex;
                        }

                        // The shipping street uses the whitespace-aware prefill from
                        // ShippingAddress. The handler below mirrors edits into saddress.
                        addressSEntry.EntryText = string.IsNullOrWhiteSpace(saddress) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.ShippingAddress : "") : saddress;
                        contentStack.Children.Add(addressSEntry);

                        // Choosing a shipping country moves focus to the shipping street,
                        // including when the country is preselected below.
                        shippingCountryPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            addressSEntry.Entry.Focus();
                        };

                        addressSEntry.Entry.TextChanged += (s, e) =>
                        {
                            saddress = e.NewTextValue;
                        };

                        // The shipping city is prefilled the same way. The shipping street hands
                        // off to it.
                        citySEntry.EntryText = string.IsNullOrWhiteSpace(scity) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.ShippingCity : "") : scity;
                        contentStack.Children.Add(citySEntry);

                        addressSEntry.Entry.Next = citySEntry.Entry;
                        citySEntry.Entry.TextChanged += (s, e) =>
                        {
                            scity = e.NewTextValue;
                        };

                        // The shipping province text is the free-text alternative to the shipping
                        // province picker, handled exactly as in billing.
                        provinceSEntry.EntryText = string.IsNullOrWhiteSpace(sprovince) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.ShippingProvince : "") : sprovince;
                        provinceSEntry.Entry.TextChanged += (s, e) =>
                        {
                            sprovince = e.NewTextValue;
                        };

                        // Restores the last chosen shipping province index. The picker handler
                        // below saves that index.
                        if (sprovinceIndex > 0)
                        {
                            shippingProvincePicker.Picker.SelectedIndex = sprovinceIndex;
                        }

                        // Attached before the programmatic preselection below so that
                        // SetShippingCountrySelectedItem also runs for the saved country.
                        shippingCountryPicker.Picker.SelectedIndexChanged += SetShippingCountrySelectedItem;

                        // The shipping country is matched the same way as billing: the first
                        // location whose id or name equals the saved shipping country.
                        if (getApprovedData.Bidder != null && ((getApprovedData.Bidder.ShippingCountryLocationID > 0 && getApprovedData.Bidder.ShippingCountryLocationID != null) || !string.IsNullOrWhiteSpace(getApprovedData.Bidder.ShippingCountry)))
                        {
                            shippingCountryPicker.Picker.SelectedItem = locations.Find(x => (x.LocationID == getApprovedData.Bidder.ShippingCountryLocationID || x.Name == getApprovedData.Bidder.ShippingCountry));
                        }

                        // The shipping province picker and text card follow the city, in the same
                        // order as in billing.
                        contentStack.Children.Add(shippingProvincePicker);
                        contentStack.Children.Add(provinceSEntry);

                        // The shipping postal code is prefilled the same way. Its handler below
                        // mirrors edits into spostal.
                        postalSEntry.EntryText = string.IsNullOrWhiteSpace(spostal) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.ShippingPostalCode : "") : spostal;
                        // Picking a shipping province records the index for restoration and moves
                        // focus to the shipping postal code.
                        shippingProvincePicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            sprovinceIndex = shippingProvincePicker.Picker.SelectedIndex;
                            postalSEntry.Entry.Focus();
                        };

                        // The shipping province text hands off to the shipping postal code. The
                        // postal code then hands off to the cell phone in the contact block.
                        provinceSEntry.Entry.Next = postalSEntry.Entry;
                        contentStack.Children.Add(postalSEntry);
                        postalSEntry.Entry.TextChanged += (s, e) =>
                        {
                            spostal = e.NewTextValue;
                        };

                        // The Toggled handler is attached before IsToggled is assigned below, so
                        // SetSameShippingAddressSwitch runs whenever the computed value differs
                        // from the switch's current state.
                        sameShippingAddressSwitch.Toggled += SetSameShippingAddressSwitch;

                        // The switch starts on only when a bidder exists and all seven billing and
                        // shipping pairs are equal: street, city, province, province id, country,
                        // country id and postal code. Two null values count as equal. Example: if
                        // everything matches except the postal codes, the switch starts off.
                        sameShippingAddressSwitch.IsToggled = getApprovedData.Bidder != null
                            && getApprovedData.Bidder.ShippingAddress == getApprovedData.Bidder.BillingAddress
                            && getApprovedData.Bidder.ShippingCity == getApprovedData.Bidder.BillingCity
                            && getApprovedData.Bidder.ShippingProvince == getApprovedData.Bidder.BillingProvince
                            && (getApprovedData.Bidder.ShippingProvinceLocationID == getApprovedData.Bidder.BillingProvinceLocationID)
                            && getApprovedData.Bidder.ShippingCountry == getApprovedData.Bidder.BillingCountry
                            && (getApprovedData.Bidder.ShippingCountryLocationID == getApprovedData.Bidder.BillingCountryLocationID)
                            && getApprovedData.Bidder.ShippingPostalCode == getApprovedData.Bidder.BillingPostalCode
                            ? true : false;

                        //--------------------CONTACT------------
                        contentStack.Children.Add(new Separator(50, 30));

                        // The heading promises that at least one number is required. IsValid
                        // enforces this across the cell, home, work and fax cards together rather
                        // than card by card.
                        contentStack.Children.Add(new Label
                        {
                            Text = "Contact Information (At least 1 Required)",
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                        });

                        // Each contact card uses the whitespace-aware prefill and mirrors its
                        // edits into its own field.
                        cellPhoneEntry.EntryText = string.IsNullOrWhiteSpace(cellPhone) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.CellPhone : "") : cellPhone;
                        contentStack.Children.Add(cellPhoneEntry);

                        // Continues the chain from the shipping postal code into the contact
                        // block. The chain then runs cell, home, work, fax.
                        postalSEntry.Entry.Next = cellPhoneEntry.Entry;
                        cellPhoneEntry.Entry.TextChanged += (s, e) =>
                        {
                            cellPhone = e.NewTextValue;
                        };

                        homePhoneEntry.EntryText = string.IsNullOrWhiteSpace(homePhone) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.HomePhone : "") : homePhone;
                        contentStack.Children.Add(homePhoneEntry);

                        cellPhoneEntry.Entry.Next = homePhoneEntry.Entry;
                        homePhoneEntry.Entry.TextChanged += (s, e) =>
                        {
                            homePhone = e.NewTextValue;
                        };

                        workPhoneEntry.EntryText = string.IsNullOrWhiteSpace(workPhone) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.WorkPhone : "") : workPhone;
                        contentStack.Children.Add(workPhoneEntry);

                        homePhoneEntry.Entry.Next = workPhoneEntry.Entry;
                        workPhoneEntry.Entry.TextChanged += (s, e) =>
                        {
                            workPhone = e.NewTextValue;
                        };

                        faxEntry.EntryText = string.IsNullOrWhiteSpace(fax) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.Fax : "") : fax;
                        contentStack.Children.Add(faxEntry);

                        workPhoneEntry.Entry.Next = faxEntry.Entry;
                        faxEntry.Entry.TextChanged += (s, e) =>
                        {
                            fax = e.NewTextValue;
                        };

                        //----------------ID------------
                        idTypePicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            idTypeIndex = idTypePicker.Picker.SelectedIndex;
                        };

                        // Only a positive saved ID type index is restored. Further down, the
                        // picker's index is overwritten from the bidder's saved type when the ID
                        // section is shown.
                        if (idTypeIndex > 0)
                        {
                            idTypePicker.Picker.SelectedIndex = idTypeIndex;
                        }

                        // The ID number is prefilled from the field or from Bidder.IDNumber and
                        // mirrored into idNumber.
                        idNumberEntry.EntryText = string.IsNullOrWhiteSpace(idNumber) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.IDNumber : "") : idNumber;
                        idNumberEntry.Entry.TextChanged += (s, e) =>
                        {
                            idNumber = e.NewTextValue;
                        };

                        // Choosing an ID type moves focus to the ID number, which in turn hands
                        // off to the ID country picker.
                        idTypePicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            idNumberEntry.Entry.Focus();
                        };

                        idNumberEntry.Entry.NextPicker = idCountryPicker.Picker;
                        // Records the ID country index. It is restored below only when positive,
                        // like the other country indexes.
                        idCountryPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            idCountryIndex = idCountryPicker.Picker.SelectedIndex;
                        };

                        if (idCountryIndex > 0)
                        {
                            idCountryPicker.Picker.SelectedIndex = idCountryIndex;
                        }

                        // Records and restores the ID province index the same way.
                        idProvincePicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            idProvinceIndex = idProvincePicker.Picker.SelectedIndex;
                        };

                        if (idProvinceIndex > 0)
                        {
                            idProvincePicker.Picker.SelectedIndex = idProvinceIndex;
                        }

                        // The ID province text is the free-text alternative to the ID province
                        // picker. It is checked with IsNullOrEmpty, unlike the address province
                        // cards.
                        idProvinceEntry.EntryText = string.IsNullOrEmpty(idProvince) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.IDProvince : "") : idProvince;
                        idProvinceEntry.Entry.TextChanged += (s, e) =>
                        {
                            idProvince = e.NewTextValue;
                        };

                        // Attached before the saved ID country is selected below, so
                        // SetIDCountrySelectedItem runs for that selection as well.
                        idCountryPicker.Picker.SelectedIndexChanged += SetIDCountrySelectedItem;

                        // The ID country is matched to the saved id or name in the same way as the
                        // billing and shipping countries.
                        if (getApprovedData.Bidder != null && ((getApprovedData.Bidder.IDCountryLocationID > 0 && getApprovedData.Bidder.IDCountryLocationID != null) || !string.IsNullOrWhiteSpace(getApprovedData.Bidder.IDCountry)))
                        {
                            idCountryPicker.Picker.SelectedItem = locations.Find(x => (x.LocationID == getApprovedData.Bidder.IDCountryLocationID || x.Name == getApprovedData.Bidder.IDCountry));
                        }

                        // All the ID cards above are wired and prefilled whatever the flags say.
                        // Only their visibility depends on this test, so Confirm_Clicked still
                        // sends their values when the section is hidden.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresIDNumber)
                        {
                            contentStack.Children.Add(new Separator(50, 30));

                            contentStack.Children.Add(new Label
                            {
                                Text = "Identification Information (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });

                            // The picker items are the keys of idTypeList.
                            if (idTypeList.Count > 0)
                            {
                                foreach (string t in idTypeList.Keys)
                                {
                                    idTypePicker.Picker.Items.Add(t);
                                }
                            }
                            contentStack.Children.Add(idTypePicker);
                            // With a bidder and a non-blank saved type, the value stored under
                            // that type in idTypeList becomes the picker index. Otherwise the
                            // index is -1, meaning no selection. Because the handlers above are
                            // already attached, this assignment also updates idTypeIndex and moves
                            // focus to the ID number.
                            idTypePicker.Picker.SelectedIndex = getApprovedData.Bidder != null && !string.IsNullOrWhiteSpace(getApprovedData.Bidder.IDType) ? idTypeList[getApprovedData.Bidder.IDType] : -1;

                            contentStack.Children.Add(idNumberEntry);

                            contentStack.Children.Add(idCountryPicker);
                            contentStack.Children.Add(idProvincePicker);
                            contentStack.Children.Add(idProvinceEntry);
                        }

                        //-----------------
                        birthdateDatePicker.DatePickerDate = birthdate;

                        // The DateSelected handler writes into birthdate. IsValid judges that page
                        // field, not the picker.
                        birthdateDatePicker.DatePicker.DateSelected += (s, e) =>
                        {
                            birthdate = e.NewDate;
                        };

                        // The birth date section is shown only to non-VIP users when the auction
                        // requires it. IsValid applies the same gate before checking the date.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresBirthDate)
                        {
                            contentStack.Children.Add(new Separator(50, 30));

                            contentStack.Children.Add(new Label
                            {
                                Text = "Birth Date (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });
                            contentStack.Children.Add(birthdateDatePicker);
                        }

                        //-------------------FINANCIAL----------------

                        bankNameEntry.EntryText = string.IsNullOrEmpty(bankName) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BankName : "") : bankName;
                        // Bank details use the IsNullOrEmpty prefill rule. They are wired even
                        // when hidden and are always sent on submit.
                        bankNameEntry.Entry.TextChanged += (s, e) =>
                        {
                            bankName = e.NewTextValue;
                        };

                        bankAccountEntry.EntryText = string.IsNullOrEmpty(bankAccount) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BankAccountNumber : "") : bankAccount;
                        bankAccountEntry.Entry.TextChanged += (s, e) =>
                        {
                            bankAccount = e.NewTextValue;
                        };

                        contactPersonEntry.EntryText = string.IsNullOrEmpty(contactPerson) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BankContactName : "") : contactPerson;
                        contactPersonEntry.Entry.TextChanged += (s, e) =>
                        {
                            contactPerson = e.NewTextValue;
                        };

                        contactPhoneEntry.EntryText = string.IsNullOrEmpty(contactPhone) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BankContactPhone : "") : contactPhone;
                        contactPhoneEntry.Entry.TextChanged += (s, e) =>
                        {
                            contactPhone = e.NewTextValue;
                        };

                        contactFaxEntry.EntryText = string.IsNullOrEmpty(contactFax) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BankContactFax : "") : contactFax;
                        contactFaxEntry.Entry.TextChanged += (s, e) =>
                        {
                            contactFax = e.NewTextValue;
                        };


                        // The bank block is shown only to non-VIP users when a bank account is
                        // required. The next-control chain is set up only in that case.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresBankAccount)
                        {
                            contentStack.Children.Add(new Separator(50, 30));

                            contentStack.Children.Add(new Label
                            {
                                Text = "Bank Contact Information (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });


                            // Chains bank name, account, contact person, contact phone and contact
                            // fax in the order they are added below.
                            bankNameEntry.Entry.Next = bankAccountEntry.Entry;
                            bankAccountEntry.Entry.Next = contactPersonEntry.Entry;
                            contactPersonEntry.Entry.Next = contactPhoneEntry.Entry;
                            contactPhoneEntry.Entry.Next = contactFaxEntry.Entry;

                            contentStack.Children.Add(bankNameEntry);
                            contentStack.Children.Add(bankAccountEntry);
                            contentStack.Children.Add(contactPersonEntry);
                            contentStack.Children.Add(contactPhoneEntry);
                            contentStack.Children.Add(contactFaxEntry);
                        }

                        //---------------------PAYMENT METHODS-----------
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresPaymentDetails)
                        {
                            //--------------CARDS--------------
                            var authForMsg = new Label
                            {
                                Text = "You may see an authorization request from '" +
                                         getApprovedData.AuctionApproval.InHouseStatementName + "' for 0.00 " +
                                         getApprovedData.AuctionApproval.MerchantCurrencyCode + " on your statement so that we can verify the " +
                                         "billing address on the credit card.",
                                IsVisible = false,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center

                            };

                            // authForMsg is built above but not added until after the card
                            // entries. It starts hidden and is handed to
                            // SetProperPaymentDetailsFields on every card selection change. Its
                            // text names the in-house statement name and the merchant currency.
                            contentStack.Children.Add(new Separator(50, 30));
                            // The heading reads Optional or Required depending on
                            // SignUpPaymentDetailsIsOptional.
                            contentStack.Children.Add(new Label
                            {
                                Text = "Select / Add a Credit Card" + (getApprovedData.AuctionApproval.SignUpPaymentDetailsIsOptional ? " (Optional)" : " (Required)"),
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });


                            // The picker's layout depends on whether payment details are optional.
                            // If optional, the order is None (value -1), Add a New Credit Card
                            // (value 0), then saved cards. If required, it is Add (value 0)
                            // followed by saved cards. Example: optional with two saved cards
                            // gives four items.
                            if (getApprovedData.AuctionApproval.SignUpPaymentDetailsIsOptional)
                            {
                                creditCardsList.Add("None", -1);
                            }
                            creditCardsList.Add("Add a New Credit Card", 0);

                            if (getApprovedData.AuctionApproval.RegistrantPaymentMethods != null && getApprovedData.AuctionApproval.RegistrantPaymentMethods.Count > 0)
                            {
                                // Each saved method is keyed by its displayed card number, and its
                                // RegistrantPaymentMethodID is stored as the value.
                                foreach (RegistrantPaymentMethodPublic registrantPayment in getApprovedData.AuctionApproval.RegistrantPaymentMethods)
                                {
                                    creditCardsList.Add(registrantPayment.CreditCardNumber, registrantPayment.RegistrantPaymentMethodID);
                                }
                            }

                            // The picker's items are the keys of creditCardsList. Confirm_Clicked
                            // later works from the picker's index, not from these values.
                            if (creditCardsList.Count > 0)
                            {
                                foreach (string s in creditCardsList.Keys)
                                {
                                    creditCardPicker.Picker.Items.Add(s);
                                }
                            }

                            //---new card entries---
                            newCardNumberEntry.Entry.Next = newCardExpiryEntry.Entry;
                            // The new-card entries chain number, expiry, CVV and name on card.
                            newCardExpiryEntry.Entry.Next = newCardCvvEntry.Entry;
                            newCardCvvEntry.Entry.Next = newCardNameEntry.Entry;

                            // Puts the XX/XX mask on the expiry card. Confirm_Clicked takes
                            // characters 0–1 as the month and 3–4 as the year, so text of the form
                            // MM/YY splits cleanly at the slash.
                            newCardExpiryEntry.Entry.Behaviors.Add(new MaskedBehavior("XX/XX"));

                            // The card picker comes first, then the four new-card entries, then
                            // the credit card message heading and the hidden authForMsg label.
                            contentStack.Children.Add(creditCardPicker);
                            contentStack.Children.Add(newCardNumberEntry);
                            contentStack.Children.Add(newCardExpiryEntry);
                            contentStack.Children.Add(newCardCvvEntry);
                            contentStack.Children.Add(newCardNameEntry);

                            contentStack.Children.Add(new Label
                            {
                                Text = "Credit Card Message",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });

                            contentStack.Children.Add(authForMsg);

                            // Describes a verification hold on the card. It is added below only
                            // when no fee or outstanding deposit will be charged.
                            var authMsg = new Label
                            {
                                Text = "By clicking 'Confirm Your Information' below, you " +
                                         "agree to allow your credit card to be authorized for $1.00 CAD by '" + getApprovedData.AuctionApproval.InHouseStatementName + "' " +
                                         "to ensure your card is valid. This amount will be held for 7 to 30 days before being automatically released.",
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center

                            };

                            // The hold message is shown only when the event fee is 0 or less and
                            // the deposit still owed, the minimum minus the amount on file, is 0
                            // or less. Example: a minimum of 100 with 100 on file owes 0, so the
                            // message shows. With 40 on file, 60 is owed and the deposit note
                            // further down shows instead.
                            if ((!getApprovedData.AuctionApproval.UserIsVIP
                                && getApprovedData.AuctionApproval.SignUpRequiresPaymentDetails
                                && getApprovedData.AuctionApproval.EventFee <= 0
                                && (getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum - getApprovedData.AuctionApproval.AmountOfDepositOnFile <= 0)))
                            {
                                contentStack.Children.Add(authMsg);
                            }

                            // Attached before the default selection below, so
                            // SetProperPaymentDetailsFields also runs for the starting card.
                            creditCardPicker.Picker.SelectedIndexChanged += (s, e) =>
                            {
                                SetProperPaymentDetailsFields(authForMsg);
                            };
                            // The default selection skips to the first saved card when one exists.
                            // If optional, index 2 is chosen when there are more than two entries,
                            // otherwise index 1, the Add entry. If required, index 1 is chosen
                            // when there is more than one entry, otherwise index 0, the Add entry.
                            if (getApprovedData.AuctionApproval.SignUpPaymentDetailsIsOptional)
                            {
                                creditCardPicker.Picker.SelectedIndex = creditCardsList.Count > 2 ? 2 : 1;
                            }
                            else
                            {
                                creditCardPicker.Picker.SelectedIndex = creditCardsList.Count > 1 ? 1 : 0;
                            }
                        }

                        // The fee and deposit notes are shown to every non-VIP user, whether or
                        // not the payment-details section above was shown.
                        if (!getApprovedData.AuctionApproval.UserIsVIP)
                        {
                            // Notes appear only when there is an event fee or a positive
                            // outstanding deposit. Within that, each note has its own test below.
                            if ((getApprovedData.AuctionApproval.EventFee > 0 || (getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum - getApprovedData.AuctionApproval.AmountOfDepositOnFile) > 0))
                            {
                                // The deposit note is added whenever a minimum deposit exists. The
                                // amount shown is the minimum minus the amount on file, formatted
                                // with F. Example: a minimum of 100 with 40 on file shows 60.00.
                                // Text from Util.DepositExplanation, built from DepositOnce and
                                // DepositCustomExplanation, is appended.
                                if (getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum > 0)
                                {
                                    contentStack.Children.Add(new Label
                                    {
                                        Text = "Note: A deposit of '" + (getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum - getApprovedData.AuctionApproval.AmountOfDepositOnFile).ToString("F") + "' " +
                                                 getApprovedData.AuctionApproval.MerchantCurrencyCode + " will be charged to your credit card by '" +
                                                 getApprovedData.AuctionApproval.MerchantStatementName + "'. " +
                                                 Util.DepositExplanation(getApprovedData.AuctionApproval.DepositOnce, getApprovedData.AuctionApproval.DepositCustomExplanation),
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    });
                                    contentStack.Children.Add(new Label
                                    {
                                        Text = "This deposit can be used towards the payment of any items you win during this auction at the auctioneers discretion.",
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    });

                                    contentStack.Children.Add(new Label
                                    {
                                        Text = "When you are finished participating with this auctioneer, contact them for a refund of your deposit.",
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    });
                                }

                                // The fee note shows the event fee formatted with F and names the
                                // EventFeeStatementName that will appear on the statement.
                                if (getApprovedData.AuctionApproval.EventFee > 0)
                                {
                                    contentStack.Children.Add(new Label
                                    {
                                        Text = "Note: You will be charged a non-refundable fee of " + getApprovedData.AuctionApproval.EventFee.ToString("F") + " USD in order to participate in this auction. " +
                                                 "This amount will be charged in CAD. You may also see a conversion fee if the credit card is not in CAD. " +
                                                 "The event fee charge will show up on your credit card statement as '" + getApprovedData.AuctionApproval.EventFeeStatementName + "'.",
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    });
                                }
                            }
                        }

                        //-------------------REFERENCES----------------
                        referencesEntry.EntryText = string.IsNullOrEmpty(reference) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.Reference : "") : reference;
                        // References use the IsNullOrEmpty prefill rule and are mirrored into
                        // reference.
                        referencesEntry.Entry.TextChanged += (s, e) =>
                        {
                            reference = e.NewTextValue;
                        };

                        // The references block is shown only to non-VIP users when references are
                        // required. IsValid checks the entry under the same gate.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresReference)
                        {
                            contentStack.Children.Add(new Separator(50, 30));

                            contentStack.Children.Add(new Label
                            {
                                Text = "References (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });

                            contentStack.Children.Add(new Label
                            {
                                Text = "Please supply a list of auctions from the past that you have participated in.",
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            contentStack.Children.Add(referencesEntry);

                            // The agreement text and its switch appear only when the auction
                            // supplies agreement wording. IsValid asks for the switch only under
                            // the same condition, and Confirm_Clicked sends the switch state in
                            // every case.
                            if (!string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpShowReferencesRequiredAgreement))
                            {
                                contentStack.Children.Add(new Label
                                {
                                    Text = "You are required to agree to the 'references' terms below:",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                contentStack.Children.Add(new Label
                                {
                                    Text = getApprovedData.AuctionApproval.SignUpShowReferencesRequiredAgreement,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center,
                                    FontSize = 16
                                });

                                contentStack.Children.Add(referenceAgreementSwitch);
                            }
                        }

                        //----------------------------OTHER---------------
                        preferredPaymentPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            // Records the preferred payment index. It is restored below only when
                            // positive.
                            prefereredPaymentIndex = preferredPaymentPicker.Picker.SelectedIndex;
                        };

                        if (prefereredPaymentIndex > 0)
                        {
                            preferredPaymentPicker.Picker.SelectedIndex = prefereredPaymentIndex;
                        }

                        // The section is added only for non-VIP users when a preferred payment
                        // type is required and the auction lists at least one method. The heading
                        // shows Optional or Required from its own flag.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresPreferredPaymentType && getApprovedData.AuctionApproval.PreferredPaymentMethods.Count > 0)
                        {
                            contentStack.Children.Add(new Separator(50, 30));
                            contentStack.Children.Add(new Label
                            {
                                Text = "Preferred Payment Method" + (getApprovedData.AuctionApproval.SignUpPreferredPaymentTypeIsOptional ? " (Optional)" : " (Required)"),
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });

                            if (getApprovedData.AuctionApproval.PreferredPaymentMethods != null && getApprovedData.AuctionApproval.PreferredPaymentMethods.Count > 0)
                            {
                                // Each method is keyed by its Name with PaymentMethodID as the
                                // value. The picker items are the keys, and Confirm_Clicked sends
                                // the selected item text when its index is above 0.
                                foreach (PaymentMethodPublic paymentMethod in getApprovedData.AuctionApproval.PreferredPaymentMethods)
                                {
                                    preferredPaymentList.Add(paymentMethod.Name, paymentMethod.PaymentMethodID);
                                }
                            }

                            if (preferredPaymentList.Count > 0)
                            {
                                foreach (string s in preferredPaymentList.Keys)
                                {
                                    preferredPaymentPicker.Picker.Items.Add(s);
                                }
                            }
                            contentStack.Children.Add(preferredPaymentPicker);
                        }

                        // The referral representative is restored only from the page field, never
                        // from the bidder record. It is submitted as the bidder's MetaData.
                        referralRepEntry.EntryText = referralRep;
                        referralRepEntry.Entry.TextChanged += (s, e) =>
                        {
                            referralRep = e.NewTextValue;
                        };

                        // Shown only to non-VIP users when a referral representative is required.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresReferralRepresentative)
                        {
                            contentStack.Children.Add(new Separator(50, 30));
                            contentStack.Children.Add(new Label
                            {
                                Text = "Referral Representative (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });

                            contentStack.Children.Add(referralRepEntry);
                        }

                        // The default spending limit is the minimum deposit times the
                        // spending-limit multiplier. Example: 100 × 5 = 500, shown as 500.00. A
                        // product of 0 or less leaves the card empty. A value already typed into
                        // spendingLimit takes precedence.
                        decimal spendingLimitDefaultAmount = getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum * getApprovedData.AuctionApproval.DepositSpendingLimitMultiplier;
                        spendingLimitEntry.EntryText = string.IsNullOrEmpty(spendingLimit) ? (spendingLimitDefaultAmount > 0 ? spendingLimitDefaultAmount.ToString("F") : "") : spendingLimit;
                        spendingLimitEntry.Entry.TextChanged += (s, e) =>
                        {
                            spendingLimit = e.NewTextValue;
                        };

                        // The spending-limit block depends only on EnableSpendingLimit, so VIP
                        // users see it too. IsValid also checks it without a VIP test.
                        if (getApprovedData.AuctionApproval.EnableSpendingLimit)
                        {
                            contentStack.Children.Add(new Separator(50, 30));

                            contentStack.Children.Add(new Label
                            {
                                Text = "Spending Limit (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });

                            // Two sets of explanation labels apply. This set, for a limit derived
                            // by the auctioneer, needs both the minimum and the multiplier to be
                            // positive. The next set, for a limit the user requests, needs either
                            // of them to be 0. When both are positive only this set appears.
                            if (getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum > 0 && getApprovedData.AuctionApproval.DepositSpendingLimitMultiplier > 0)
                            {
                                contentStack.Children.Add(new Label
                                {
                                    Text = "Your 'Spending Limit' is the amount of money you are able to spend in this auction, pre-determined by the auctioneer.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                contentStack.Children.Add(new Label
                                {
                                    Text = "The system will not allow you to spend more than your approved 'Spending Limit'.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                contentStack.Children.Add(new Label
                                {
                                    Text = "The auctioneer may adjust your 'Spending Limit' as needed. If you require a higher limit, contact the auctioneer.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                            }
                            if (getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum == 0 || getApprovedData.AuctionApproval.DepositSpendingLimitMultiplier == 0)
                            {
                                contentStack.Children.Add(new Label
                                {
                                    Text = "Your 'Spending Limit' is the amount of money you wish to spend in this auction.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                contentStack.Children.Add(new Label
                                {
                                    Text = "The system will not allow you to spend more than your approved 'Spending Limit'.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                contentStack.Children.Add(new Label
                                {
                                    Text = "The auctioneer may approve or deny you based on your requested 'Spending Limit', they also may adjust its value.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                            }

                            // When the limit is derived from the deposit and multiplier, the entry
                            // is disabled so the computed value is submitted unchanged.
                            if (getApprovedData.AuctionApproval.EnableSpendingLimit && getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum > 0 && getApprovedData.AuctionApproval.DepositSpendingLimitMultiplier > 0)
                            {
                                spendingLimitEntry.IsEnabled = false;
                            }
                            contentStack.Children.Add(spendingLimitEntry);
                        }

                        // The livestock cards use the IsNullOrEmpty prefill rule and are wired
                        // even when the block is hidden.
                        picTailTagEntry.EntryText = string.IsNullOrEmpty(picTailTag) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.PICTailTagNumber : "") : picTailTag;
                        picTailTagEntry.Entry.TextChanged += (s, e) =>
                        {
                            picTailTag = e.NewTextValue;
                        };

                        settlingAgentEntry.EntryText = string.IsNullOrEmpty(settlingAgent) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.SettlingAgent : "") : settlingAgent;
                        settlingAgentEntry.Entry.TextChanged += (s, e) =>
                        {
                            settlingAgent = e.NewTextValue;
                        };

                        settlingAgentNameEntry.EntryText = string.IsNullOrEmpty(settlingAgentName) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.SettlingAgentContactName : "") : settlingAgentName;
                        settlingAgentNameEntry.Entry.TextChanged += (s, e) =>
                        {
                            settlingAgentName = e.NewTextValue;
                        };

                        settlingAgentPhoneEntry.EntryText = string.IsNullOrEmpty(settlingAgentPhone) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.SettlingAgentContactPhone : "") : settlingAgentPhone;
                        settlingAgentPhoneEntry.Entry.TextChanged += (s, e) =>
                        {
                            settlingAgentPhone = e.NewTextValue;
                        };

                        // The livestock block is shown only to non-VIP users when livestock extras
                        // are required. Its next-control chain is set up only then.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresLivestockExtras)
                        {
                            contentStack.Children.Add(new Separator(50, 30));
                            contentStack.Children.Add(new Label
                            {
                                Text = "Livestock Extras (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });

                            // Chains pic tail tag, settling agent, agent name and agent phone in
                            // display order.
                            picTailTagEntry.Entry.Next = settlingAgentEntry.Entry;
                            settlingAgentEntry.Entry.Next = settlingAgentNameEntry.Entry;
                            settlingAgentNameEntry.Entry.Next = settlingAgentPhoneEntry.Entry;

                            contentStack.Children.Add(picTailTagEntry);
                            contentStack.Children.Add(settlingAgentEntry);
                            contentStack.Children.Add(settlingAgentNameEntry);
                            contentStack.Children.Add(settlingAgentPhoneEntry);
                        }

                        // The membership id comes from the page field or ExternalMembershipID and
                        // is mirrored into membershipId.
                        membershipIdEntry.EntryText = string.IsNullOrEmpty(membershipId) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.ExternalMembershipID : "") : membershipId;
                        membershipIdEntry.Entry.TextChanged += (s, e) =>
                        {
                            membershipId = e.NewTextValue;
                        };

                        // Shown only to non-VIP users when a membership id is required. The
                        // auctioneer's explanation, when non-blank, sits between the heading and
                        // the entry.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresMembershipID)
                        {
                            contentStack.Children.Add(new Separator(50, 30));

                            contentStack.Children.Add(new Label
                            {
                                Text = "External Membership (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });
                            if (!string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpMembershipExplanation))
                            {
                                contentStack.Children.Add(new Label
                                {
                                    Text = getApprovedData.AuctionApproval.SignUpMembershipExplanation,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                            }
                            contentStack.Children.Add(membershipIdEntry);
                        }


                        // The shooter and collector pickers record their indexes for restoration.
                        // Each one restores only a positive index, like the other pickers.
                        shooterPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            shooterIndex = shooterPicker.Picker.SelectedIndex;
                        };

                        if (shooterIndex > 0)
                        {
                            shooterPicker.Picker.SelectedIndex = shooterIndex;
                        }

                        collectorPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            collectorIndex = collectorPicker.Picker.SelectedIndex;
                        };

                        if (collectorIndex > 0)
                        {
                            collectorPicker.Picker.SelectedIndex = collectorIndex;
                        }

                        // Picking a shooter answer moves focus to the collector picker. Picking a
                        // collector answer moves focus to the gun club entry.
                        shooterPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            collectorPicker.Picker.Focus();
                        };

                        // The gun club name uses the IsNullOrEmpty prefill from FirearmsGunClub.
                        gunClubNameEntry.EntryText = string.IsNullOrEmpty(gunClubName) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.FirearmsGunClub : "") : gunClubName;
                        gunClubNameEntry.Entry.TextChanged += (s, e) =>
                        {
                            gunClubName = e.NewTextValue;
                        };

                        collectorPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            gunClubNameEntry.Entry.Focus();
                        };

                        // The firearms block is shown only to non-VIP users when firearms details
                        // are required. The picker items are added only here.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresFirearmsDetails)
                        {
                            contentStack.Children.Add(new Separator(50, 30));

                            contentStack.Children.Add(new Label
                            {
                                Text = "Firearms Information (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });

                            // Not Specified is placed first, so it sits at picker index 0. IsValid
                            // treats an index of 0 or less as unanswered, and Confirm_Clicked
                            // sends an empty string for it.
                            shooterList.Add("Not Specified", -1);
                            shooterList.Add("Yes", 1);
                            shooterList.Add("No", 0);

                            if (shooterList.Count > 0)
                            {
                                foreach (string t in shooterList.Keys)
                                {
                                    shooterPicker.Picker.Items.Add(t);
                                }
                            }
                            contentStack.Children.Add(shooterPicker);

                            // The collector list mirrors the shooter list: Not Specified, Yes, No.
                            collectorList.Add("Not Specified", -1);
                            collectorList.Add("Yes", 1);
                            collectorList.Add("No", 0);

                            if (collectorList.Count > 0)
                            {
                                foreach (string t in collectorList.Keys)
                                {
                                    collectorPicker.Picker.Items.Add(t);
                                }
                            }
                            contentStack.Children.Add(collectorPicker);
                            contentStack.Children.Add(gunClubNameEntry);

                        }

                        // The licence number uses the IsNullOrEmpty prefill from FFLPALLicense and
                        // is mirrored into fflPal.
                        fflPalEntry.EntryText = string.IsNullOrEmpty(fflPal) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.FFLPALLicense : "") : fflPal;
                        fflPalEntry.Entry.TextChanged += (s, e) =>
                        {
                            fflPal = e.NewTextValue;
                        };

                        // Shown only to non-VIP users when a licence is required. The auctioneer's
                        // extra instructions follow when SignUpFFLMessage is non-blank.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresFFLPAL)
                        {
                            contentStack.Children.Add(new Separator(50, 30));

                            contentStack.Children.Add(new Label
                            {
                                Text = "FFL / PAL License (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });

                            contentStack.Children.Add(new Label
                            {
                                Text = "A firearms license is required in order to participate in this auction. Please your enter your FFL / PAL license number below.",
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });
                            contentStack.Children.Add(fflPalEntry);

                            if (!string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpFFLMessage))
                            {
                                contentStack.Children.Add(new Label
                                {
                                    Text = "Additional FFL/ PAL Instructions:",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                contentStack.Children.Add(new Label
                                {
                                    Text = getApprovedData.AuctionApproval.SignUpFFLMessage,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                            }
                        }

                        // The chosen licence expiry goes into fflPalExpiryDate, which IsValid
                        // compares with today.
                        fflPalExpiryDatePicker.DatePicker.DateSelected += (s, e) =>
                        {
                            fflPalExpiryDate = e.NewDate;
                        };

                        // The expiry date picker is shown only to non-VIP users when the expiry is
                        // required.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresFFLPALExpiry)
                        {
                            contentStack.Children.Add(new Separator(50, 30));

                            contentStack.Children.Add(new Label
                            {
                                Text = "FFL / PAL License Expiry Date (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });
                            contentStack.Children.Add(fflPalExpiryDatePicker);
                        }

                        // Records the shipping preference index. It is restored below only when
                        // positive.
                        shippingPrefPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            shippingPrefIndex = shippingPrefPicker.Picker.SelectedIndex;
                        };

                        if (shippingPrefIndex > 0)
                        {
                            shippingPrefPicker.Picker.SelectedIndex = shippingPrefIndex;
                        }

                        // The shipping preference block is shown only to non-VIP users when the
                        // option is required. The heading shows Optional or Required from its own
                        // flag.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresShippingPickUpOption)
                        {
                            contentStack.Children.Add(new Separator(50, 30));

                            contentStack.Children.Add(new Label
                            {
                                Text = "Shipping Preference" + (getApprovedData.AuctionApproval.SignUpShippingPickUpOptionIsOptional ? " (Optional)" : " (Required)"),
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });

                            // The picker shows these three keys in the order they are added, with
                            // Not Specified at index 0.
                            shippingPrefList.Add("Not Specified", -1);
                            shippingPrefList.Add("I prefer to pick up my items.", 0);
                            shippingPrefList.Add("I prefer to have my items shipped to me.", 1);

                            if (shippingPrefList.Count > 0)
                            {
                                foreach (string s in shippingPrefList.Keys)
                                {
                                    shippingPrefPicker.Picker.Items.Add(s);
                                }
                            }
                            contentStack.Children.Add(shippingPrefPicker);
                        }

                        // How-heard uses the IsNullOrEmpty prefill from HowHeardAboutAuction and
                        // is mirrored into howHeard.
                        howHeardEntry.EntryText = string.IsNullOrEmpty(howHeard) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.HowHeardAboutAuction : "") : howHeard;
                        howHeardEntry.Entry.TextChanged += (s, e) =>
                        {
                            howHeard = e.NewTextValue;
                        };

                        // Shown only to non-VIP users when the how-heard question is required.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresHowHeardAboutAuction)
                        {
                            contentStack.Children.Add(new Separator(50, 30));

                            contentStack.Children.Add(new Label
                            {
                                Text = "How did you hear about our auction?" + (getApprovedData.AuctionApproval.SignUpRequiresHowHeardAboutAuction ? " (Required)" : " (Optional)"),
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });
                            contentStack.Children.Add(howHeardEntry);
                        }

                        // The auctioneer's additional instructions are shown to every user, VIP
                        // included, whenever they are non-blank.
                        if (!string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpAdditionalInstructions))
                        {
                            contentStack.Children.Add(new Separator(50, 30));

                            contentStack.Children.Add(new Label
                            {
                                Text = "Additional Instructions from the Auctioneer",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                            });
                            contentStack.Children.Add(new Label
                            {
                                Text = getApprovedData.AuctionApproval.SignUpAdditionalInstructions,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });
                        }
                        //-------------------OTHER----------------
                        outbidEmail.radioButtonYes.IsChecked = getApprovedData.Bidder.EnableOutBidNotification;
                        // The three notification flags are taken from the bidder record for every
                        // user. The cards themselves are added only for non-VIP users, and
                        // Confirm_Clicked reads them back either way.
                        outbidText.radioButtonYes.IsChecked = getApprovedData.Bidder.EnableOutbidSmsAlert;
                        reminderEmail.radioButtonYes.IsChecked = getApprovedData.Bidder.EnableAuctionSessionReminder;

                        if (!getApprovedData.AuctionApproval.UserIsVIP)
                        {
                            contentStack.Children.Add(new Separator(50, 30));
                            contentStack.Children.Add(outbidEmail);
                            contentStack.Children.Add(outbidText);
                            contentStack.Children.Add(reminderEmail);
                        }

                        // The agreement block is always added. IsValid checks the switch on every
                        // submit.
                        contentStack.Children.Add(new Separator(50, 30));
                        contentStack.Children.Add(new Label
                        {
                            Text = "Agreement",
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center
                        });
                        contentStack.Children.Add(agreementSwitch);
                        contentStack.Children.Add(new Label
                        {
                            Text = "I accept the ",
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontSize = 16,
                        });

                        // Styled as a link. The tap command below opens Url_EULA in the system
                        // handler after replacing {{UrlMedia}} with Settings.UrlMedia.
                        Label eulaLink = new Label
                        {
                            Text = "User Agreement & Privacy Policy",
                            TextColor = Color.FromHex("0000EE"),
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontSize = 16
                        };
                        eulaLink.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(async () =>
                            {
                                Device.OpenUri(new Uri(Endpoints.Url_EULA.Replace("{{UrlMedia}}", Settings.UrlMedia)));
                            })
                        });
                        contentStack.Children.Add(eulaLink);

                        Label TermsLink = new Label
                        {
                            Text = "Terms & Conditions",
                            TextColor = Color.FromHex("0000EE"),
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontSize = 16
                        };
                        // The terms link opens Url_PaymentDetails after the same {{UrlMedia}}
                        // substitution.
                        TermsLink.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(async () =>
                            {
                                Device.OpenUri(new Uri(Endpoints.Url_PaymentDetails.Replace("{{UrlMedia}}", Settings.UrlMedia)));
                            })
                        });
                        contentStack.Children.Add(TermsLink);

                        // The charge sentence names the auctioneer and the merchant statement name
                        // only when payment details are required and MerchantTypeName is not
                        // Unspecified. Otherwise an empty label is still added.
                        contentStack.Children.Add(new Label
                        {
                            Text = (getApprovedData.AuctionApproval.SignUpRequiresPaymentDetails && getApprovedData.AuctionApproval.MerchantTypeName != "Unspecified") ? "and I understand and agree to be charged for my purchases by " +
                                     getApprovedData.AuctionApproval.AuctioneerName + " which will appear on my credit card statement as " +
                                     "'" + getApprovedData.AuctionApproval.MerchantStatementName + "'." : "",
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center
                        });

                        // The submit button goes after the legal text. Its Clicked event is wired
                        // to Confirm_Clicked once every section is in place.
                        contentStack.Children.Add(submitButton);

                        contentStack.Children.Add(new Label
                        {
                            Text = "By submitting this form, you verify that the information is valid and true.",
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center
                        });

                        //EVENTS
                        submitButton.Clicked += Confirm_Clicked;


                    }
                    //-------------------
                    else if (!string.IsNullOrWhiteSpace(getApprovedData.result))
                    {
                        // A non-blank result replaces the form with a status message. Approved,
                        // Pending, Denied and Blacklisted each have fixed text. Any other value
                        // shows an ErrorView. In every case the stack is then wrapped in the same
                        // ScrollView as the form.
                        switch (getApprovedData.result)
                        {
                            // Approved users get three labels and no form.
                            case "Approved":
                                contentStack.Children.Add(new Label
                                {
                                    Text = "You're Already Approved For This Auction!",
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                                contentStack.Children.Add(new Label
                                {
                                    Text = "You're already approved for this auction, no need to do it again!",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                                contentStack.Children.Add(new Label
                                {
                                    Text = "Please sign in on Auction Day to Bid Live Online.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                                break;

                            // Pending explains that the auctioneer will review the details and
                            // reply by email.
                            case "Pending":
                                contentStack.Children.Add(new Label
                                {
                                    Text = "Auction Approval Pending...",
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                                contentStack.Children.Add(new Label
                                {
                                    Text = "The auctioneer knows you want to bid, but they want to look over your details first...",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                                contentStack.Children.Add(new Label
                                {
                                    Text = "The auctioneer will be looking over your details in the near future (usually within 24 hours), after looking over your information the auctioneer will either approve or deny you to bid in this auction.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                                contentStack.Children.Add(new Label
                                {
                                    Text = "Once the auctioneer has made a decision about your approval you will be sent an email.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                                contentStack.Children.Add(new Label
                                {
                                    Text = "Thank you for your patience.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                                contentStack.Children.Add(new Label
                                {
                                    Text = "Further inquires into this approval process should be sent directly to the auctioneer.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                                // As on the form, the auctioneer's additional instructions are
                                // appended when non-blank.
                                if (!string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpAdditionalInstructions))
                                {
                                    contentStack.Children.Add(new Label
                                    {
                                        Text = "Additional Instructions from the Auctioneer:",
                                        FontAttributes = FontAttributes.Bold,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    });
                                    contentStack.Children.Add(new Label
                                    {
                                        Text = getApprovedData.AuctionApproval.SignUpAdditionalInstructions,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    });
                                }
                                break;

                            // Denied applies to this auction only and offers a link to email the
                            // auctioneer.
                            case "Denied":
                                contentStack.Children.Add(new Label
                                {
                                    Text = "Auction Approval Denied!",
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                                contentStack.Children.Add(new Label
                                {
                                    Text = "The auctioneer has looked over your details and has decided to deny you from participating in this particular auction. The ability and decision to approve or deny a bidder is soley up to the auctioneer.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                                contentStack.Children.Add(new Label
                                {
                                    Text = "Note that this denial is only for this specific auction.Your ability to bid in other auctions isn't impacted.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                                contentStack.Children.Add(new Label
                                {
                                    Text = "For more information on the approval process for this auction and/or the reason you have been denied please contact the auctioneer directly.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                // This label acts as a mailto link through its tap recognizer.
                                Label denyLink = new Label
                                {
                                    Text = "Contact Auctioneer",
                                    TextColor = Color.FromHex("0000EE"),
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                };
                                denyLink.GestureRecognizers.Add(new TapGestureRecognizer
                                {
                                    Command = new Command(async () =>
                                    {
                                        string contactEmail = string.IsNullOrEmpty(getApprovedData.AuctionApproval.ContactEmail) ? "any contact email" : getApprovedData.AuctionApproval.ContactEmail;
                                        // The mailto URI is built from ContactEmail, a subject
                                        // already percent-encoded in the literal with the auction
                                        // title appended after it, and a fixed body.
                                        // Device.OpenUri then hands the URI to the system mail
                                        // handler.
                                        Uri uri = new Uri("mailto:" + getApprovedData.AuctionApproval.ContactEmail + "?subject=Concerning%20your%20decision%20to%20deny%20me%20participation%20in%20the%20auction%3A%20" +
                                                           getApprovedData.AuctionApproval.Title + "&body=" + "I'm writing to inquire about your approval process and specifically why it was that I was denied.");
                                        Device.OpenUri(uri);
                                    })
                                });
                                contentStack.Children.Add(denyLink);
                                break;

                            // Blacklisted applies to every auction from this auctioneer. Its text
                            // and mail subject differ from Denied and leave out the auction title.
                            case "Blacklisted":
                                contentStack.Children.Add(new Label
                                {
                                    Text = "Auction Approval Denied!",
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                contentStack.Children.Add(new Label
                                {
                                    Text = "The auctioneer has decided to deny you from participating in all of their future auctions. The ability and decision to approve or deny a bidder is soley up to the auctioneer.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                                contentStack.Children.Add(new Label
                                {
                                    Text = "Note that this denial is only for this specific auctioneer. Your ability to bid in other auctions from other auctioneers isn't impacted.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                                contentStack.Children.Add(new Label
                                {
                                    Text = "For more information on the approval process for this auction and/or the reason you have been denied please contact the auctioneer directly.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                Label blackLink = new Label
                                {
                                    Text = "Contact Auctioneer",
                                    TextColor = Color.FromHex("0000EE"),
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                };
                                // Same mailto construction as the Denied link, with a subject that
                                // refers to auctions in general.
                                blackLink.GestureRecognizers.Add(new TapGestureRecognizer
                                {
                                    Command = new Command(async () =>
                                    {
                                        string contactEmail = string.IsNullOrEmpty(getApprovedData.AuctionApproval.ContactEmail) ? "any contact email" : getApprovedData.AuctionApproval.ContactEmail;
                                        Uri uri = new Uri("mailto:" + getApprovedData.AuctionApproval.ContactEmail + "?subject=Concerning%20your%20decision%20to%20deny%20me%20participation%20in%20auctions&body=" +
                                                           "I'm writing to inquire about your approval process and specifically why it was that I was denied.");
                                        Device.OpenUri(uri);
                                    })
                                });
                                contentStack.Children.Add(blackLink);
                                break;
                            default:
                                // Any result text other than the four known values shows an
                                // ErrorView bound to this page.
                                contentStack.Children.Add(new ErrorView(this));
                                break;
                        }
                    }
                    //-------------------
                    Content = new ScrollView
                    {
                        Content = contentStack,
                        Padding = new Thickness(5)
                    };
                }
                else
                {
                    // A null approval response or location list is reported as an unknown error,
                    // and the page is popped off the navigation stack.
                    await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                // Reports the exception through App.GoogleAnalytics.SendException, then shows the
                // same generic alert. The page stays where it is.
                App.GoogleAnalytics.SendException(ex);
                await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
            }
        }

        /// <summary>
        /// Returns false if any check fails. Each failing card gets error text and a red underline.
        /// Most sections run only while isValid is still true, so usually only the first failing
        /// section shows errors. The name and company checks run unconditionally, and the agreement
        /// switch is checked last in every case, so its error can appear alongside another. Checks
        /// read the approval flags and bidder record from getApprovedData.
        /// </summary>
        private bool IsValid()
        {
            bool isValid = true;

            //hardware back button fix
            if (!Content.IsVisible)
            {
                // When the page content is not visible, validation fails at once without touching
                // any card.
                return false;
            }

            //-------NAME-------------
            fNameEntry.HideErrorText();
            // Clearing both name errors first keeps old messages from lingering when the card is
            // now valid or not checked.
            lNameEntry.HideErrorText();

            // The name cards are checked only when a bidder exists and either saved name is empty
            // or either card is blank. Inside, only blank cards are flagged. Example: FName saved,
            // LName empty, last-name card blank, so only the last-name card shows an error.
            if (getApprovedData.Bidder != null
                && ((getApprovedData.Bidder.FName == null || getApprovedData.Bidder.FName == "" || string.IsNullOrWhiteSpace(fNameEntry.EntryText))
                || (getApprovedData.Bidder.LName == null || getApprovedData.Bidder.LName == "" || string.IsNullOrWhiteSpace(lNameEntry.EntryText))))
            {
                if (string.IsNullOrWhiteSpace(fNameEntry.EntryText))
                {
                    fNameEntry.ShowErrorText(AppResources.FirstNameErrorText);
                    fNameEntry.Line.FillColor = Color.Red;
                    fNameEntry.Line.StrokeColor = Color.Red;
                    isValid = false;
                }

                if (string.IsNullOrWhiteSpace(lNameEntry.EntryText))
                {
                    lNameEntry.ShowErrorText(AppResources.LastNameErrorText);
                    lNameEntry.Line.FillColor = Color.Red;
                    lNameEntry.Line.StrokeColor = Color.Red;
                    isValid = false;
                }
            }
            //-------COMPANY-------------
            if (!getApprovedData.AuctionApproval.UserIsVIP)
            {
                // The company checks follow the same flags that decided which company cards
                // OnAppearing showed.
                if ((getApprovedData.AuctionApproval.SignUpRequiresCompanyDetails || getApprovedData.AuctionApproval.SignUpRequiresCompanyTaxNumberDetails))
                {
                    companyNameEntry.HideErrorText();
                    taxNumberEntry.HideErrorText();
                    if (getApprovedData.AuctionApproval.SignUpRequiresCompanyDetails)
                    {
                        if (string.IsNullOrWhiteSpace(companyNameEntry.EntryText)
                            || (getApprovedData.Bidder != null && (getApprovedData.Bidder.CompanyName == null || getApprovedData.Bidder.CompanyName == "")))
                        {
                            companyNameEntry.ShowErrorText(AppResources.CompanyErrorText);
                            companyNameEntry.Line.FillColor = Color.Red;
                            companyNameEntry.Line.StrokeColor = Color.Red;
                            isValid = false;
                        }
                    }

                    if (getApprovedData.AuctionApproval.SignUpRequiresCompanyTaxNumberDetails)
                    {
                        if (string.IsNullOrWhiteSpace(taxNumberEntry.EntryText)
                            || (getApprovedData.Bidder != null && (getApprovedData.Bidder.CompanyTaxNumber == null || getApprovedData.Bidder.CompanyTaxNumber == "")))
                        {
                            taxNumberEntry.ShowErrorText(AppResources.TaxNumberErrorText);
                            taxNumberEntry.Line.FillColor = Color.Red;
                            taxNumberEntry.Line.StrokeColor = Color.Red;
                            isValid = false;
                        }
                    }
                }
            }

            //-------ADDRESS-------------
            if (isValid)
            {
                // The address checks run only if the name and company checks passed. Inside, every
                // address card is checked, so several errors can show at once.
                billingCountryPicker.HideErrorText();

                // Index 0 counts as no country, matching how OnAppearing never restores index 0.
                if (billingCountryPicker.SelectedIndex <= 0)
                {
                    billingCountryPicker.ShowErrorText(AppResources.CountryErrorText);
                    billingCountryPicker.Line.FillColor = Color.Red;
                    billingCountryPicker.Line.StrokeColor = Color.Red;
                    isValid = false;
                }

                //----

                provinceEntry.HideErrorText();

                // The province is satisfied by either a picker index above 0 or non-blank free
                // text. The error appears on the text card.
                if (billingProvincePicker.SelectedIndex <= 0 && string.IsNullOrWhiteSpace(provinceEntry.EntryText))
                {
                    provinceEntry.ShowErrorText(AppResources.ProvinceErrorText);
                    provinceEntry.Line.FillColor = Color.Red;
                    provinceEntry.Line.StrokeColor = Color.Red;
                    isValid = false;
                }

                //----

                addressEntry.HideErrorText();

                if (string.IsNullOrWhiteSpace(addressEntry.EntryText)
                    || (getApprovedData.Bidder != null && (getApprovedData.Bidder.BillingAddress == null || getApprovedData.Bidder.BillingAddress == "")))
                {
                    addressEntry.ShowErrorText(AppResources.StreetErrorText);
                    addressEntry.Line.FillColor = Color.Red;
                    addressEntry.Line.StrokeColor = Color.Red;
                    isValid = false;
                }

                //----

                cityEntry.HideErrorText();

                if (string.IsNullOrWhiteSpace(cityEntry.EntryText)
                     || (getApprovedData.Bidder != null && (getApprovedData.Bidder.BillingCity == null || getApprovedData.Bidder.BillingCity == "")))
                {
                    cityEntry.ShowErrorText(AppResources.CityErrorText);
                    cityEntry.Line.FillColor = Color.Red;
                    cityEntry.Line.StrokeColor = Color.Red;
                    isValid = false;
                }

                //----

                postalEntry.HideErrorText();

                if (string.IsNullOrWhiteSpace(postalEntry.EntryText)
                    || (getApprovedData.Bidder != null && (getApprovedData.Bidder.BillingPostalCode == null || getApprovedData.Bidder.BillingPostalCode == "")))
                {
                    postalEntry.ShowErrorText(AppResources.PostalErrorText);
                    postalEntry.Line.FillColor = Color.Red;
                    postalEntry.Line.StrokeColor = Color.Red;
                    isValid = false;
                }

                if (Util.Settings.PostalCodeFormats.Contains(billingCountryPicker.Picker.SelectedItem))
                {
                    // Looks up the format whose CountryLocationID equals the selected country's
                    // LocationID. With no such format the regex step is skipped.
                    PostalCodeFormat postalCodeFormat = (PostalCodeFormat)Util.Settings.PostalCodeFormats.Find(_ => _.CountryLocationID == ((Location)billingCountryPicker.Picker.SelectedItem).LocationID);
                    if (postalCodeFormat != null)
                    {
                        // Matches the postal text against the format's regex, ignoring case. On a
                        // mismatch the format's FormatErrorExplanation replaces the generic postal
                        // error shown earlier.
                        if (System.Text.RegularExpressions.Regex.IsMatch(postalEntry.EntryText, postalCodeFormat.RegexValidationString, System.Text.RegularExpressions.RegexOptions.IgnoreCase) != true)
                        {
                            postalEntry.ShowErrorText(postalCodeFormat.FormatErrorExplanation);
                            postalEntry.Line.FillColor = Color.Red;
                            postalEntry.Line.StrokeColor = Color.Red;
                            isValid = false;
                        }
                    }
                }
            }
            //-------CONTACT-------------
            if (isValid)
            {
                // All four contact errors are cleared together because they are judged together.
                cellPhoneEntry.HideErrorText();
                homePhoneEntry.HideErrorText();
                workPhoneEntry.HideErrorText();
                faxEntry.HideErrorText();
                // The contact check fails only when a bidder exists and every one of the four
                // numbers is empty both in the saved record and in its card. Example: a blank cell
                // card with a saved HomePhone passes. Without a bidder record the whole test is
                // false.
                if ((getApprovedData.Bidder != null && (getApprovedData.Bidder.CellPhone == null || getApprovedData.Bidder.CellPhone == "")
                     && String.IsNullOrWhiteSpace(cellPhoneEntry.EntryText))
                    && (getApprovedData.Bidder != null && (getApprovedData.Bidder.HomePhone == null || getApprovedData.Bidder.HomePhone == "")
                     && String.IsNullOrWhiteSpace(homePhoneEntry.EntryText))
                    && (getApprovedData.Bidder != null && (getApprovedData.Bidder.WorkPhone == null || getApprovedData.Bidder.WorkPhone == "")
                     && String.IsNullOrWhiteSpace(workPhoneEntry.EntryText))
                    && (getApprovedData.Bidder != null && (getApprovedData.Bidder.Fax == null || getApprovedData.Bidder.Fax == "")
                     && String.IsNullOrWhiteSpace(faxEntry.EntryText)))
                {
                    cellPhoneEntry.ShowErrorText(AppResources.CellPhoneSingleErrorText);
                    homePhoneEntry.ShowErrorText(AppResources.HomePhoneSingleErrorText);
                    workPhoneEntry.ShowErrorText(AppResources.WorkPhoneSingleErrorText);
                    faxEntry.ShowErrorText(AppResources.FaxSingleErrorText);

                    cellPhoneEntry.Line.FillColor = Color.Red;
                    cellPhoneEntry.Line.StrokeColor = Color.Red;

                    homePhoneEntry.Line.FillColor = Color.Red;
                    homePhoneEntry.Line.StrokeColor = Color.Red;

                    workPhoneEntry.Line.FillColor = Color.Red;
                    workPhoneEntry.Line.StrokeColor = Color.Red;

                    faxEntry.Line.FillColor = Color.Red;
                    faxEntry.Line.StrokeColor = Color.Red;
                    isValid = false;
                }
            }


            //-----------ID-----------
            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresIDNumber)
            {
                // Once the ID section is entered, the type, country, province and number are all
                // checked, so every one of their errors can show together.
                if (isValid)
                {
                    idTypePicker.HideErrorText();
                    // The ID type is flagged only when the picker index is 0 or less and a bidder
                    // exists with no saved IDType.
                    if (idTypePicker.Picker.SelectedIndex <= 0 && (getApprovedData.Bidder != null && (getApprovedData.Bidder.IDType == null || getApprovedData.Bidder.IDType == "")))
                    {
                        idTypePicker.ShowErrorText(AppResources.IDTypeErrorText);
                        idTypePicker.Line.FillColor = Color.Red;
                        idTypePicker.Line.StrokeColor = Color.Red;
                        isValid = false;
                    }

                    idCountryPicker.HideErrorText();
                    // The ID country follows the same index rule as the billing country.
                    if (idCountryPicker.SelectedIndex <= 0)
                    {
                        idCountryPicker.ShowErrorText(AppResources.CountryErrorText);
                        idCountryPicker.Line.FillColor = Color.Red;
                        idCountryPicker.Line.StrokeColor = Color.Red;
                        isValid = false;
                    }

                    idProvincePicker.SelectedItem = locations.Find(x => (x.LocationID == getApprovedData.Bidder.IDProvinceLocationID || x.Name == getApprovedData.Bidder.IDProvince));
                    idProvinceEntry.HideErrorText();
                    // As with the address, the ID province passes with a picker index above 0 or
                    // non-blank free text.
                    if (idProvincePicker.SelectedIndex <= 0 && string.IsNullOrWhiteSpace(idProvinceEntry.EntryText))
                    {
                        idProvinceEntry.ShowErrorText(AppResources.IDProvinceErrorText);

                        idProvinceEntry.Line.FillColor = Color.Red;
                        idProvinceEntry.Line.StrokeColor = Color.Red;
                        isValid = false;
                    }

                    idNumberEntry.HideErrorText();
                    // The ID number must be non-blank in its card. No saved value is consulted.
                    if (string.IsNullOrWhiteSpace(idNumberEntry.EntryText))
                    {
                        idNumberEntry.ShowErrorText(AppResources.IDNumberErrorText);
                        idNumberEntry.Line.FillColor = Color.Red;
                        idNumberEntry.Line.StrokeColor = Color.Red;
                        isValid = false;
                    }
                }
            }

            if (isValid)
            {
                // The birth date picker's underline is reset to black before it is judged, since
                // the picker has no error text to clear.
                birthdateDatePicker.Line.FillColor = Color.Black;
                birthdateDatePicker.Line.StrokeColor = Color.Black;
            }

            //-------BIRTHDATE-------------
            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresBirthDate)
            {
                if (isValid)
                {
                    // Any birthdate on or after today fails, so the date must be strictly in the
                    // past. Example: choosing today fails; choosing yesterday passes. The value
                    // checked is the birthdate field set by DateSelected.
                    if (birthdate == DateTime.Today || birthdate >= DateTime.Today)
                    {
                        isValid = false;

                        birthdateDatePicker.Line.FillColor = Color.Red;
                        birthdateDatePicker.Line.StrokeColor = Color.Red;
                    }
                }
            }

            if (isValid)
            {
                // The bank errors are cleared whenever earlier checks passed, whether or not the
                // bank section is required.
                bankNameEntry.HideErrorText();
                bankAccountEntry.HideErrorText();
                contactPersonEntry.HideErrorText();
                contactPhoneEntry.HideErrorText();
                contactFaxEntry.HideErrorText();
            }
            //-------FINANCIAL----------------
            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresBankAccount)
            {
                // Each bank card is checked in its own isValid gate, so only the first failing
                // bank card in display order is flagged.
                if (isValid)
                {
                    if (string.IsNullOrWhiteSpace(bankNameEntry.EntryText)
                        || (getApprovedData.Bidder != null && (getApprovedData.Bidder.BankName == null || getApprovedData.Bidder.BankName == "")))
                    {
                        bankNameEntry.ShowErrorText(AppResources.BankNameErrorText);

                        bankNameEntry.Line.FillColor = Color.Red;
                        bankNameEntry.Line.StrokeColor = Color.Red;
                        isValid = false;
                    }
                }

                if (isValid)
                {
                    if (string.IsNullOrWhiteSpace(bankAccountEntry.EntryText)
                        || (getApprovedData.Bidder != null && (getApprovedData.Bidder.BankAccountNumber == null || getApprovedData.Bidder.BankAccountNumber == "")))
                    {
                        bankAccountEntry.ShowErrorText(AppResources.BankAccountNumberErrorText);
                        bankAccountEntry.Line.FillColor = Color.Red;
                        bankAccountEntry.Line.StrokeColor = Color.Red;
                        isValid = false;
                    }
                }

                if (isValid)
                {
                    if (string.IsNullOrWhiteSpace(contactPersonEntry.EntryText)
                        || (getApprovedData.Bidder != null && (getApprovedData.Bidder.BankContactName == null || getApprovedData.Bidder.BankContactName == "")))
                    {
                        contactPersonEntry.ShowErrorText(AppResources.ContactPersonErrorText);
                        contactPersonEntry.Line.FillColor = Color.Red;
                        contactPersonEntry.Line.StrokeColor = Color.Red;
                        isValid = false;
                    }
                }
                if (isValid)
                {
                    if (string.IsNullOrWhiteSpace(contactPhoneEntry.EntryText)
                        || (getApprovedData.Bidder != null && (getApprovedData.Bidder.BankContactPhone == null || getApprovedData.Bidder.BankContactPhone == "")))
                    {
                        contactPhoneEntry.ShowErrorText(AppResources.ContactPhoneErrorText);
                        contactPhoneEntry.Line.FillColor = Color.Red;
                        contactPhoneEntry.Line.StrokeColor = Color.Red;
                        isValid = false;
                    }
                }

                if (isValid)
                {
                    if (string.IsNullOrWhiteSpace(contactFaxEntry.EntryText)
                        || (getApprovedData.Bidder != null && (getApprovedData.Bidder.BankContactFax == null || getApprovedData.Bidder.BankContactFax == "")))
                    {
                        contactFaxEntry.ShowErrorText(AppResources.ContactFaxErrorText);
                        contactFaxEntry.Line.FillColor = Color.Red;
                        contactFaxEntry.Line.StrokeColor = Color.Red;
                        isValid = false;
                    }
                }
            }
            //---------------------PAYMENT METHODS--- always need entry because if they choose to add a card they can
            if (!getApprovedData.AuctionApproval.UserIsVIP)
            {
                if (isValid && getApprovedData.AuctionApproval.SignUpRequiresPaymentDetails)
                {
                    creditCardPicker.HideErrorText();
                    if (creditCardPicker.Picker.SelectedIndex <= 0 && ((creditCardPicker.Picker.SelectedItem.ToString() != AppResources.AddNewCard) && (getApprovedData.AuctionApproval.SignUpPaymentDetailsIsOptional && creditCardPicker.Picker.SelectedIndex > 0)))
                    {
                        isValid = false;
                        creditCardPicker.ShowErrorText(AppResources.CreditCardErrorText);
                        creditCardPicker.Line.FillColor = Color.Red;
                        creditCardPicker.Line.StrokeColor = Color.Red;
                    }
                }
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP)
            {
                if (isValid && getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum > 0 && !creditCardsList.ContainsValue((int)((Location)creditCardPicker.SelectedItem).LocationID))
                {
                    isValid = false;
                    creditCardPicker.ShowErrorText(AppResources.CreditCardFromListine);
                    creditCardPicker.Line.FillColor = Color.Red;
                    creditCardPicker.Line.StrokeColor = Color.Red;
                }
            }


            //-------REFERENCES----------------
            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresReference)
            {
                // The references entry is checked first. The agreement switch is checked only if
                // the entry passed.
                if (isValid)
                {
                    if (string.IsNullOrWhiteSpace(referencesEntry.EntryText)
                        || (getApprovedData.Bidder != null && (getApprovedData.Bidder.Reference == null || getApprovedData.Bidder.Reference == "")))
                    {
                        referencesEntry.ShowErrorText(AppResources.ReferencesErrorText);
                        referencesEntry.Line.FillColor = Color.Red;
                        referencesEntry.Line.StrokeColor = Color.Red;
                        isValid = false;
                    }
                }

                if (isValid)
                {
                    // The switch is required only when the auction supplies agreement wording, the
                    // same condition OnAppearing used to show it.
                    if (!string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpShowReferencesRequiredAgreement))
                    {
                        if (!referenceAgreementSwitch.IsToggled)
                        {
                            referenceAgreementSwitch.ShowErrorText(AppResources.ReferenceAgreementErrorText);
                            referenceAgreementSwitch.Line.FillColor = Color.Red;
                            referenceAgreementSwitch.Line.StrokeColor = Color.Red;
                            isValid = false;
                        }
                    }
                }
            }

            //----------------------------OTHER---------------
            if (isValid && !getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresPreferredPaymentType && getApprovedData.AuctionApproval.PreferredPaymentMethods.Count > 0)
            {
                preferredPaymentPicker.HideErrorText();
                if ((getApprovedData.AuctionApproval.SignUpPreferredPaymentTypeIsOptional && preferredPaymentPicker.Picker.SelectedItem.ToString() != "None") || !getApprovedData.AuctionApproval.SignUpPreferredPaymentTypeIsOptional)
                {
                    if ((preferredPaymentPicker.Picker.SelectedIndex <= 0)
                        || ((getApprovedData.Bidder != null && (getApprovedData.Bidder.PreferredPaymentMethod == null || getApprovedData.Bidder.PreferredPaymentMethod == ""))
                            && !preferredPaymentList.ContainsValue((int)((Location)preferredPaymentPicker.SelectedItem).LocationID)))
                    {
                        preferredPaymentPicker.ShowErrorText(AppResources.PreferredpaymentTypeErrorText);
                        preferredPaymentPicker.Line.FillColor = Color.Red;
                        preferredPaymentPicker.Line.StrokeColor = Color.Red;
                        isValid = false;
                    }
                }
            }

            if (isValid && !getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresReferralRepresentative)
            {
                // The referral representative must be non-blank in its card. No saved value is
                // consulted.
                referralRepEntry.HideErrorText();
                if (string.IsNullOrWhiteSpace(referralRepEntry.EntryText))
                {
                    referralRepEntry.ShowErrorText(AppResources.ReferralRepresentativeErrorText);
                    referralRepEntry.Line.FillColor = Color.Red;
                    referralRepEntry.Line.StrokeColor = Color.Red;
                    isValid = false;
                }
            }

            //spendinglimit
            if (isValid)
            {
                // With spending limits enabled, the text must be non-blank and parse as a decimal
                // under the current culture. Example: 500.00 passes, abc fails. The parsed value
                // itself is discarded.
                spendingLimitEntry.HideErrorText();
                decimal tempSpendingLimit = 0;
                if (getApprovedData.AuctionApproval.EnableSpendingLimit
                    && (string.IsNullOrWhiteSpace(spendingLimitEntry.EntryText)
                    || !decimal.TryParse(spendingLimitEntry.EntryText, out tempSpendingLimit)))
                {
                    spendingLimitEntry.ShowErrorText(AppResources.SpendingLimitErrorText);
                    spendingLimitEntry.Line.FillColor = Color.Red;
                    spendingLimitEntry.Line.StrokeColor = Color.Red;
                    isValid = false;
                }
            }


            //----------------------LIVESTOCK-------------
            //live stock EXTRAS 
            if (!getApprovedData.AuctionApproval.UserIsVIP
                && (getApprovedData.AuctionApproval.SignUpRequiresLivestockExtras))
            {
                // The four livestock cards are checked one at a time, each behind its own isValid
                // gate, so at most one of them is flagged per submit.
                if (isValid)
                {
                    // ---------PIC------
                    picTailTagEntry.HideErrorText();
                    if (string.IsNullOrWhiteSpace(picTailTagEntry.EntryText)
                     || (getApprovedData.Bidder != null && (getApprovedData.Bidder.PICTailTagNumber == null || getApprovedData.Bidder.PICTailTagNumber == "")))
                    {
                        picTailTagEntry.ShowErrorText(AppResources.PictailTagException);
                        picTailTagEntry.Line.FillColor = Color.Red;
                        picTailTagEntry.Line.StrokeColor = Color.Red;

                        isValid = false;
                    }
                }

                if (isValid)
                {
                    // --------- Agent ------
                    settlingAgentEntry.HideErrorText();
                    if (string.IsNullOrWhiteSpace(settlingAgentEntry.EntryText)
                     || (getApprovedData.Bidder != null && (getApprovedData.Bidder.SettlingAgent == null || getApprovedData.Bidder.SettlingAgent == "")))
                    {
                        settlingAgentEntry.ShowErrorText(AppResources.SettlingAgentErrorText);
                        settlingAgentEntry.Line.FillColor = Color.Red;
                        settlingAgentEntry.Line.StrokeColor = Color.Red;

                        isValid = false;
                    }
                }

                if (isValid)
                {
                    // ----------Name--------
                    settlingAgentNameEntry.HideErrorText();
                    if (string.IsNullOrWhiteSpace(settlingAgentNameEntry.EntryText)
                         || (getApprovedData.Bidder != null && (getApprovedData.Bidder.SettlingAgentContactName == null || getApprovedData.Bidder.SettlingAgentContactName == "")))
                    {
                        settlingAgentNameEntry.ShowErrorText(AppResources.SettlingContactNameErrorText);
                        settlingAgentNameEntry.Line.FillColor = Color.Red;
                        settlingAgentNameEntry.Line.StrokeColor = Color.Red;

                        isValid = false;
                    }
                }

                if (isValid)
                {
                    // ------------Phone------
                    settlingAgentPhoneEntry.HideErrorText();
                    if (string.IsNullOrWhiteSpace(settlingAgentPhoneEntry.EntryText)
                         || (getApprovedData.Bidder != null && (getApprovedData.Bidder.SettlingAgentContactPhone == null || getApprovedData.Bidder.SettlingAgentContactPhone == "")))
                    {
                        settlingAgentPhoneEntry.ShowErrorText(AppResources.SettlingContactPhoneErrorText);
                        settlingAgentPhoneEntry.Line.FillColor = Color.Red;
                        settlingAgentPhoneEntry.Line.StrokeColor = Color.Red;

                        isValid = false;
                    }
                }
            }

            //----------------MEMBERSHIP---------
            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresMembershipID)
            {
                if (isValid)
                {
                    // The membership id is checked once, under the non-VIP and
                    // SignUpRequiresMembershipID gate.
                    membershipIdEntry.HideErrorText();
                    if (string.IsNullOrWhiteSpace(membershipIdEntry.EntryText)
                     || (getApprovedData.Bidder != null && (getApprovedData.Bidder.ExternalMembershipID == null || getApprovedData.Bidder.ExternalMembershipID == "")))
                    {
                        membershipIdEntry.ShowErrorText(AppResources.MembershipExceptionMessage);
                        membershipIdEntry.Line.FillColor = Color.Red;
                        membershipIdEntry.Line.StrokeColor = Color.Red;

                        isValid = false;
                    }
                }
            }


            //------------FIREARMS--------
            if (!getApprovedData.AuctionApproval.UserIsVIP)
            {
                // The three firearms checks share one isValid gate, so any of shooter, collector
                // and gun club can be flagged together.
                if ((getApprovedData.AuctionApproval.SignUpRequiresFirearmsDetails))
                {
                    if (isValid)
                    {
                        shooterPicker.HideErrorText();
                        // The shooter answer is flagged only when the picker is at Not Specified
                        // or lower and a bidder exists with no saved FirearmsShooter. The
                        // collector test below follows the same rule.
                        if (shooterPicker.Picker.SelectedIndex <= 0 && (getApprovedData.Bidder != null && (getApprovedData.Bidder.FirearmsShooter == null || getApprovedData.Bidder.FirearmsShooter == "")))
                        {
                            shooterPicker.ShowErrorText("Shooter information is required.");
                            shooterPicker.Line.FillColor = Color.Red;
                            shooterPicker.Line.StrokeColor = Color.Red;
                            isValid = false;
                        }

                        collectorPicker.HideErrorText();
                        if (collectorPicker.Picker.SelectedIndex <= 0
                            && (getApprovedData.Bidder != null && (getApprovedData.Bidder.FirearmsCollector == null
                            || getApprovedData.Bidder.FirearmsCollector == "")))
                        {
                            collectorPicker.ShowErrorText("Collector information is required.");
                            collectorPicker.Line.FillColor = Color.Red;
                            collectorPicker.Line.StrokeColor = Color.Red;

                            isValid = false;
                        }

                        gunClubNameEntry.HideErrorText();
                        if (string.IsNullOrWhiteSpace(gunClubNameEntry.EntryText)
                         || (getApprovedData.Bidder != null && (getApprovedData.Bidder.FirearmsGunClub == null || getApprovedData.Bidder.FirearmsGunClub == "")))
                        {
                            gunClubNameEntry.ShowErrorText("Gun club is required.");
                            gunClubNameEntry.Line.FillColor = Color.Red;
                            gunClubNameEntry.Line.StrokeColor = Color.Red;

                            isValid = false;
                        }
                    }
                }
            }

            //-----------FFL / PAL--------
            if (!getApprovedData.AuctionApproval.UserIsVIP)
            {
                if ((getApprovedData.AuctionApproval.SignUpRequiresFFLPAL))
                {
                    if (isValid)
                    {
                        // The licence number is judged under the non-VIP and SignUpRequiresFFLPAL
                        // gate, in the same form as the other text checks.
                        fflPalEntry.HideErrorText();
                        if (string.IsNullOrWhiteSpace(fflPalEntry.EntryText)
                         || (getApprovedData.Bidder != null && (getApprovedData.Bidder.FFLPALLicense == null || getApprovedData.Bidder.FFLPALLicense == "")))
                        {
                            fflPalEntry.ShowErrorText(AppResources.FFLExceptionMessage);
                            fflPalEntry.Line.FillColor = Color.Red;
                            fflPalEntry.Line.StrokeColor = Color.Red;
                            isValid = false;
                        }
                    }
                }
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP)
            {
                if ((getApprovedData.AuctionApproval.SignUpRequiresFFLPALExpiry))
                {
                    if (isValid)
                    {
                        // The expiry picker's underline is reset to a fixed color before judging,
                        // since the date picker has no error text to clear.
                        fflPalExpiryDatePicker.Line.FillColor = Color.FromHex("#f4c430");
                        fflPalExpiryDatePicker.Line.StrokeColor = Color.FromHex("#f4c430");

                        // The expiry fails when there is no bidder record or when fflPalExpiryDate
                        // is today or earlier.
                        if (getApprovedData.Bidder == null || fflPalExpiryDate <= DateTime.Today)
                        {
                            isValid = false;
                            fflPalExpiryDatePicker.Line.FillColor = Color.Red;
                            fflPalExpiryDatePicker.Line.StrokeColor = Color.Red;
                        }
                    }
                }
            }

            //----------------SHIPPING PREFERENCE----
            if (isValid)
            {
                // The shipping preference error is cleared whenever earlier checks passed. The
                // compound test below then decides whether to show it again.
                shippingPrefPicker.HideErrorText();
                if (!getApprovedData.AuctionApproval.UserIsVIP
                && (getApprovedData.AuctionApproval.SignUpRequiresShippingPickUpOption)
                && (getApprovedData.AuctionApproval.SignUpShippingPickUpOptionIsOptional && shippingPrefPicker.Picker.SelectedItem.ToString() != "Not Specified")
                    || !getApprovedData.AuctionApproval.SignUpShippingPickUpOptionIsOptional
                    && (shippingPrefPicker.Picker.SelectedIndex <= 0 && (getApprovedData.Bidder != null && (getApprovedData.Bidder.ShippingPreference == null || getApprovedData.Bidder.ShippingPreference == ""))))
                {
                    shippingPrefPicker.ShowErrorText("Shipping preference is required.");
                    shippingPrefPicker.Line.FillColor = Color.Red;
                    shippingPrefPicker.Line.StrokeColor = Color.Red;
                    isValid = false;
                }
            }

            //----------HOW HEARD------
            if (isValid && !getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresHowHeardAboutAuction)
            {
                // The how-heard card is checked under the non-VIP and
                // SignUpRequiresHowHeardAboutAuction gate.
                howHeardEntry.HideErrorText();
                if (string.IsNullOrWhiteSpace(howHeardEntry.EntryText) || (getApprovedData.Bidder != null && (getApprovedData.Bidder.HowHeardAboutAuction == null || getApprovedData.Bidder.HowHeardAboutAuction == "")))
                {
                    howHeardEntry.ShowErrorText(AppResources.HowHeardErrorText);
                    howHeardEntry.Line.FillColor = Color.Red;
                    howHeardEntry.Line.StrokeColor = Color.Red;
                    isValid = false;
                }
            }

            //------------FINAL--------
            if (!agreementSwitch.IsToggled)
            {
                // The agreement is checked even when isValid is already false, so an unticked
                // agreement is always reported.
                isValid = false;

                agreementSwitch.ShowErrorText(AppResources.AgreementErrorText);
            }

            // Only a true result lets Confirm_Clicked build and send the request.
            return isValid;
        }

        /// <summary>
        /// Handles the submit tap. It validates, builds the payment details and bidder from every
        /// card, sends them with ParticipantRegister, and then either replaces the page with a
        /// success message or shows an alert. It is async void, so its own try/catch handles
        /// failures.
        /// </summary>
        private async void Confirm_Clicked(object sender, EventArgs e)
        {
            if (!IsValid())
            {
                // Nothing is sent and the loading indicator is never started when validation
                // fails. The error texts set by IsValid stay visible.
                return;
            }

            // Started only after validation passes and stopped in finally whatever the outcome,
            // including an exception.
            loadingIndicator.IsRunning = true;
            try
            {
                // Payment details stay null unless the auction requires them, and the null goes
                // into the request as is.
                PaymentDetails pay = null;

                if (getApprovedData.AuctionApproval.SignUpRequiresPaymentDetails)
                {
                    pay = new PaymentDetails();

                    // add is true for an index of 0 or less, and editIndex carries the raw index.
                    // Example with required details: Add is at 0 and a saved card at 1. Index 0
                    // gives add true; index 1 gives add false with editIndex 1.
                    pay.add = creditCardPicker.Picker.SelectedIndex > 0 ? false : true;
                    pay.editIndex = creditCardPicker.Picker.SelectedIndex;
                    pay.CreditCardNumber = newCardNumberEntry.EntryText;
                    // A blank expiry clears the month, the year and the security code, even if a
                    // CVV was typed.
                    if (string.IsNullOrWhiteSpace(newCardExpiryEntry.EntryText))
                    {
                        pay.ExpiryMonth = "";
                        pay.ExpiryYear = "";
                        pay.Security = "";
                    }
                    else
                    {
                        // The month and year are cut from fixed positions of the masked text. The
                        // text must have at least five characters. Shorter text throws, and the
                        // catch block turns that into the generic error alert.
                        pay.ExpiryMonth = newCardExpiryEntry.EntryText.Substring(0, 2);
                        pay.ExpiryYear = newCardExpiryEntry.EntryText.Substring(3, 2);
                        pay.Security = newCardCvvEntry.EntryText;
                    }
                    pay.NameOnCard = newCardNameEntry.EntryText;
                }

                // The request is built from every card, whether or not its section was shown, so
                // hidden sections send their prefilled or empty values. Country ids and names come
                // from the pickers when an item is selected. A province uses the picker's Location
                // only when its text card is exactly empty; otherwise the typed text is sent with
                // id 0. The pickers' selected items are cast to Location, so those pickers must
                // hold Location items.
                var newReq = new ParticipantRegisterRequest()
                {
                    ReferencesAgreeValue = referenceAgreementSwitch == null ? false : referenceAgreementSwitch.IsToggled,

                    PaymentDetails = pay,

                    Bidder = new Bidder()
                    {
                        FName = fNameEntry.EntryText,
                        LName = lNameEntry.EntryText,

                        CompanyName = companyNameEntry.EntryText,
                        CompanyTaxNumber = taxNumberEntry.EntryText,

                        BillingCountryLocationID = billingCountryPicker.SelectedIndex > -1 ? ((Location)billingCountryPicker.SelectedItem).LocationID : 0,
                        BillingProvinceLocationID = provinceEntry.EntryText == "" ? ((Location)billingProvincePicker.SelectedItem).LocationID : 0,
                        BillingAddress = addressEntry.EntryText,
                        BillingCity = cityEntry.EntryText,
                        BillingPostalCode = postalEntry.EntryText,
                        BillingCountry = billingCountryPicker.SelectedIndex > -1 ? billingCountryPicker.Picker.SelectedItem.ToString() : "",
                        BillingProvince = provinceEntry.EntryText == "" ? billingProvincePicker.Picker.SelectedItem.ToString() : provinceEntry.EntryText,

                        ShippingPreference = shippingPrefPicker.SelectedIndex == 0 ? "I prefer to pick up my items." : "I prefer to have my items shipped to me.",

                        ShippingCountryLocationID = shippingCountryPicker.SelectedIndex > -1 ? ((Location)shippingCountryPicker.SelectedItem).LocationID : 0,
                        ShippingProvinceLocationID = provinceSEntry.EntryText == "" ? ((Location)shippingProvincePicker.SelectedItem).LocationID : 0,
                        ShippingAddress = addressSEntry.EntryText,
                        ShippingCity = citySEntry.EntryText,
                        ShippingPostalCode = postalSEntry.EntryText,
                        ShippingCountry = shippingCountryPicker.SelectedIndex > -1 ? shippingCountryPicker.Picker.SelectedItem.ToString() : "",
                        ShippingProvince = provinceSEntry.EntryText == "" ? shippingProvincePicker.Picker.SelectedItem.ToString() : provinceSEntry.EntryText,

                        CellPhone = cellPhoneEntry.EntryText,
                        HomePhone = homePhoneEntry.EntryText,
                        WorkPhone = workPhoneEntry.EntryText,
                        Fax = faxEntry.EntryText,

                        IDType = idTypePicker.SelectedIndex > 0 ? idTypePicker.Picker.SelectedItem.ToString() : "",
                        IDNumber = idNumberEntry.EntryText,
                        IDCountryLocationID = idCountryPicker.SelectedIndex > -1 ? ((Location)idCountryPicker.SelectedItem).LocationID : 0,
                        IDProvinceLocationID = idProvinceEntry.EntryText == "" ? ((Location)idProvincePicker.SelectedItem).LocationID : 0,
                        IDCountry = idCountryPicker.SelectedIndex > -1 ? idCountryPicker.Picker.SelectedItem.ToString() : "",
                        IDProvince = idProvinceEntry.EntryText == "" ? idProvincePicker.Picker.SelectedItem.ToString() : idProvinceEntry.EntryText,
                        BirthDate = birthdateDatePicker.DatePickerDate == null ? new DateTime(1, 1, 1) : birthdateDatePicker.DatePickerDate,

                        BankName = bankNameEntry.EntryText,
                        BankAccountNumber = bankAccountEntry.EntryText,
                        BankContactName = contactPersonEntry.EntryText,
                        BankContactPhone = contactPhoneEntry.EntryText,
                        BankContactFax = contactFaxEntry.EntryText,


                        PreferredPaymentMethod = preferredPaymentPicker.Picker.SelectedIndex > 0 ? preferredPaymentPicker.Picker.SelectedItem.ToString() : "",
                        Reference = referencesEntry.EntryText,

                        //metadata
                        MetaData = referralRepEntry.EntryText,
                        SpendingLimit = spendingLimitEntry.EntryText,

                        //livestock extras
                        PICTailTagNumber = picTailTagEntry.EntryText,
                        SettlingAgent = settlingAgentEntry.EntryText,
                        SettlingAgentContactName = settlingAgentNameEntry.EntryText,
                        SettlingAgentContactPhone = settlingAgentPhoneEntry.EntryText,
                        ExternalMembershipID = membershipIdEntry.EntryText,

                        //Firearms
                        FirearmsShooter = shooterPicker.Picker.SelectedIndex > 0 ? shooterPicker.Picker.SelectedItem.ToString() : "",
                        FirearmsCollector = collectorPicker.Picker.SelectedIndex > 0 ? collectorPicker.Picker.SelectedItem.ToString() : "",
                        FirearmsGunClub = gunClubNameEntry.EntryText,

                        //ffl/Pal
                        FFLPALLicense = fflPalEntry.EntryText,
                        FFLPALExpiryDate = fflPalExpiryDatePicker.DatePickerDate,

                        HowHeardAboutAuction = howHeardEntry.EntryText,

                        EnableOutBidNotification = outbidEmail.radioButtonYes.IsChecked,
                        EnableAuctionSessionReminder = reminderEmail.radioButtonYes.IsChecked,
                        EnableOutbidSmsAlert = outbidText.radioButtonYes.IsChecked,
                    }
                };

                // Sends the request for the stored auction id. A null response is treated as a
                // generic failure below.
                var res = await ParticipantRegister(_auctionID, newReq);

                if (res != null)
                {
                    // Only a result of fail is treated as rejection, and the server's message is
                    // shown as is. Any other result counts as success and replaces the form.
                    if (res.result == "fail")
                    {
                        await DisplayAlert("Error", res.message, "Okay");
                    }
                    else
                    {
                        // The form is replaced with a fixed success layout built from AppResources
                        // texts. The cards are no longer shown, but they keep their values.
                        Content = new ScrollView
                        {
                            Content = new StackLayout
                            {
                                Children = {
                                    new Label {
                                        Text = AppResources.RegisterTitle,
                                        FontAttributes = FontAttributes.Bold,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    },
                                    new Label {
                                        Text = AppResources.RegisterSuccessText,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    },
                                    new Label {
                                        Text = AppResources.RegisterSuccessAlertText,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    },
                                    new Label {
                                        Text = AppResources.RegisterSuccessThanksText,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    },
                                    new Label {
                                        Text = AppResources.RegisterSuccessInquireText,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    }
                                }
                            },
                            Padding = new Thickness(5)
                        };
                        // The additional-instructions labels are appended by casting Content back
                        // to the ScrollView and StackLayout created just above.
                        if (!string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpAdditionalInstructions))
                        {
                            ((StackLayout)((ScrollView)Content).Content).Children.Add(new Label
                            {
                                Text = AppResources.GeneralAlsoNotedText,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });
                            ((StackLayout)((ScrollView)Content).Content).Children.Add(new Label
                            {
                                Text = AppResources.GeneralAddiitionalInstructionsByAuctionerText,
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });
                            ((StackLayout)((ScrollView)Content).Content).Children.Add(new Label
                            {
                                Text = getApprovedData.AuctionApproval.SignUpAdditionalInstructions,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });
                        }
                    }
                }
                else
                {
                    // A null response leaves the form in place and shows the generic error alert,
                    // so the user can submit again.
                    await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                }
            }
            catch (Exception ex)
            {
                // Any exception during building or sending is reported through
                // App.GoogleAnalytics.SendException and shown as the generic error, and the form
                // stays in place.
                App.GoogleAnalytics.SendException(ex);
                await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
            }
            finally
            {
                // Runs on every path after validation passes, so the indicator never stays
                // spinning after a failure.
                loadingIndicator.IsRunning = false;
            }
        }
    }
}
