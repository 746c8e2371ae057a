/*
 * Builds the bidder sign-up form for one auction, or a status message when the loaded data already
 * carries an approval result. buildUI awaits the approval data for _auctionID and then the
 * location list, and fills a single StackLayout that becomes the content of a ScrollView; when
 * either load returns null it alerts and pops the page, and any exception is reported and alerted.
 * Most controls are page fields that are prefilled from a matching page field when that holds
 * text, and otherwise from the bidder record, and their handlers write edits back into that field.
 * Which sections appear depends on the approval data's SignUpRequires flags and UserIsVIP, and the
 * country pickers decide whether a province picker or a free-text entry is visible.
 * Confirm_Clicked is attached to the submit button last, once every field and handler is in place.
 */
using System;
using System.Collections.Generic;
using caldaZo.Common.components.elements;
using caldaZo.Common.components.elements.behaviors;
using caldaZo.Common.components.views;
using caldaZo.Common.library.models;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.library.utility;
using caldaZo.Common.resources;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
    public partial class GetApprovedPage : ContentPageExtendedView
    {
        /// <summary>
        /// Runs as async void, so no caller can await it. Exceptions thrown inside are caught by
        /// the try/catch below rather than returned to a caller. The two loads run one after the
        /// other, and the form is built only when both come back non-null. Every reusable control
        /// it adds is a page field, so Confirm_Clicked and other members of the class work with the
        /// same controls and with the string and index fields that the handlers here keep up to
        /// date.
        /// </summary>
        private async void buildUI()
        {
            try
            {
                // The result goes into the getApprovedData field rather than a local. Handlers
                // attached further down, such as the country pickers' and the credit card
                // picker's, read it long after this method has returned.
                getApprovedData = await LoadData(_auctionID);

                // The location list is flat. Entries with ParentLocationID 0 are offered as
                // countries, and entries whose ParentLocationID equals a country's LocationID are
                // its provinces or states. The picker handlers below capture this local list, so
                // it stays reachable for as long as those handlers do.
                List<Location> locations = await LoadLocations();


                // If either load returned null, the whole build is skipped and control goes to the
                // alert and PopAsync in the else branch. From here on AuctionApproval is
                // dereferenced freely, so it must be present whenever getApprovedData is.
                if (getApprovedData != null && locations != null)
                {
                    Title = getApprovedData.AuctionApproval.Title;

                    // Controls appear on screen in the order they are added to this one vertical
                    // layout, so moving an Add call moves that control. The layout is wrapped in a
                    // ScrollView only at the end of this branch.
                    StackLayout layout = new StackLayout();
                    

                    // A blank result means the bidder still has to register, so the full form is
                    // built. Any non-blank result, including an unrecognised one, goes to the
                    // status switch further down instead.
                    if (string.IsNullOrWhiteSpace(getApprovedData.result))
                    {
                        // The image URL is built from a template: the auctioneer ID replaces the
                        // {{aeid}} placeholder and the media base URL from Settings replaces
                        // {{UrlMedia}}. For example, AuctioneerID 42 turns {{aeid}} into 42 before
                        // the image loads.
                        layout.Children.Add(new Image
                        {
                            Source = Endpoints.Url_AuctioneerImageSmall.Replace("{{aeid}}", getApprovedData.AuctionApproval.AuctioneerID.ToString()).Replace("{{UrlMedia}}", library.logic.Settings.UrlMedia),
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            HeightRequest = 150.0,
                            WidthRequest = 150.0
                        });

                        layout.Children.Add(new Label
                        {
                            Text = getApprovedData.AuctionApproval.AuctioneerName,
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Center
                        });

                        // The auction title is shown again here, in bold under the auctioneer
                        // name, as well as in the page Title set above.
                        layout.Children.Add(new Label
                        {
                            Text = getApprovedData.AuctionApproval.Title,
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Center
                        });

                        // This is the prefill rule most text fields use. A value already held in
                        // the page field wins, otherwise the bidder record supplies it, otherwise
                        // the entry gets an empty string. This field uses IsNullOrEmpty, so a
                        // firstName of only spaces is kept. The address fields below use
                        // IsNullOrWhiteSpace and would replace such a value with the bidder's.
                        fNameEntry.EntryText = string.IsNullOrEmpty(firstName) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.FName : "") : firstName;
                        // Each keystroke is copied into firstName. That copy is what lets the
                        // prefill rule above keep typed text, and the same pattern repeats for
                        // every entry on the page.
                        fNameEntry.Entry.TextChanged += (s, e) => { firstName = e.NewTextValue; };

                        // The middle name entry is prefilled and wired even when it is never
                        // shown. It is added to the layout only inside the editable-name branch,
                        // and there only when SignUpRequiresMName is set.
                        mNameEntry.EntryText = string.IsNullOrEmpty(middleName) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.MName : "") : middleName;
                        mNameEntry.Entry.TextChanged += (s, e) => { middleName = e.NewTextValue; };

                        lNameEntry.EntryText = string.IsNullOrEmpty(lastName) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.LName : "") : lastName;
                        lNameEntry.Entry.TextChanged += (s, e) => { lastName = e.NewTextValue; };

                        // Editable name fields appear only when a bidder record exists and its
                        // first or last name is blank. A complete name, or no bidder record at
                        // all, takes the else branch, which shows the name and email as plain
                        // labels. Example: FName "Ann" with LName "" gives editable fields, while
                        // FName "Ann" with LName "Lee" gives labels.
                        if (getApprovedData.Bidder != null && (string.IsNullOrWhiteSpace(getApprovedData.Bidder.FName) || string.IsNullOrWhiteSpace(getApprovedData.Bidder.LName)))
                        {
                            // The salutation picker is shown only when the auction asks for a
                            // salutation, and only within the editable-name branch.
                            if (getApprovedData.AuctionApproval.SignUpRequiresSalutation)
                            {
                                layout.Children.Add(new Label
                                {
                                    Text = "Salutation",
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                // The salutation keys become the picker items in the order
                                // salutationList yields them. An empty list leaves the picker with
                                // no items.
                                if (salutationList.Count > 0)
                                {
                                    foreach (string listItem in salutationList.Keys)
                                    {
                                        salutationPicker.Picker.Items.Add(listItem);
                                    }
                                }

                                // When the bidder has a salutation, the value salutationList maps
                                // it to becomes the selected item. A stored salutation that is not
                                // a key makes the indexer fail, and the catch block then shows the
                                // generic error instead of the form. Without a stored salutation,
                                // the selected item is set to an empty string.
                                salutationPicker.Picker.SelectedItem = getApprovedData.Bidder != null && !string.IsNullOrWhiteSpace(getApprovedData.Bidder.Salutation) ? salutationList[getApprovedData.Bidder.Salutation] : "";
                                layout.Children.Add(salutationPicker);
                                // The handler is attached after the initial selection above, so
                                // that assignment leaves salutation untouched. Only later picks by
                                // the user store the picked item's text, or an empty string when
                                // nothing is selected.
                                salutationPicker.Picker.SelectedIndexChanged += (s, e) => { salutation = salutationPicker.Picker.SelectedItem != null ? salutationPicker.Picker.SelectedItem.ToString() : ""; };
                            }

                            layout.Children.Add(new Label
                            {
                                Text = "Your Name (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center
                            });

                            layout.Children.Add(new Label
                            {
                                Text = "First Name",
                                FontSize = 14,
                                HorizontalTextAlignment = TextAlignment.Center
                            });

                            layout.Children.Add(fNameEntry);
                            // Next goes straight from first name to last name, even when the
                            // middle name entry is shown between them.
                            fNameEntry.Entry.Next = lNameEntry.Entry;

                            if (getApprovedData.AuctionApproval.SignUpRequiresMName)
                            {
                                layout.Children.Add(new Label
                                {
                                    Text = "Middle Name",
                                    FontSize = 14,
                                    HorizontalTextAlignment = TextAlignment.Center
                                });

                                layout.Children.Add(mNameEntry);
                            }

                            layout.Children.Add(new Label
                            {
                                Text = "Last Name",
                                FontSize = 14,
                                HorizontalTextAlignment = TextAlignment.Center
                            });

                            layout.Children.Add(lNameEntry);

                            // The suffix picker follows the same pattern as the salutation picker,
                            // controlled by its own SignUpRequiresSuffix flag.
                            if (getApprovedData.AuctionApproval.SignUpRequiresSuffix)
                            {
                                layout.Children.Add(new Label
                                {
                                    Text = "Suffix",
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                foreach (string listItem in suffixList.Keys)
                                {
                                    suffixPicker.Picker.Items.Add(listItem);
                                }

                                // This suffix lookup goes through suffixList.
                                // A stored suffix that is not a suffix key throws here.
                                suffixPicker.Picker.SelectedItem = getApprovedData.Bidder != null && !string.IsNullOrWhiteSpace(getApprovedData.Bidder.Suffix) ? suffixList[getApprovedData.Bidder.Suffix] : "";
                                layout.Children.Add(suffixPicker);
                                // As with salutation, the initial selection is made before this
                                // handler exists, so only the user's later changes reach suffix.
                                suffixPicker.Picker.SelectedIndexChanged += (s, e) => { suffix = suffixPicker.Picker.SelectedItem != null ? suffixPicker.Picker.SelectedItem.ToString() : ""; };
                            }
                        }
                        else
                        {
                            // Builds the full name from the parts that exist, adding a space only
                            // before a non-empty salutation, middle name or suffix. Example:
                            // Salutation "Dr", FName "Ann", MName "", LName "Lee" and Suffix "Jr"
                            // give "Dr Ann Lee Jr". With no bidder record every part is empty
                            // except the fixed space between first and last name, so the label
                            // shows a single space.
                            layout.Children.Add(new Label
                            {
                                Text = (getApprovedData.Bidder != null && !string.IsNullOrEmpty(getApprovedData.Bidder.Salutation) ? getApprovedData.Bidder.Salutation + " " : "") + (getApprovedData.Bidder != null ? getApprovedData.Bidder.FName : "") + (getApprovedData.Bidder != null && !string.IsNullOrEmpty(getApprovedData.Bidder.MName) ? " " + getApprovedData.Bidder.MName : "") + " " + (getApprovedData.Bidder != null ? getApprovedData.Bidder.LName : "") + (getApprovedData.Bidder != null && !string.IsNullOrEmpty(getApprovedData.Bidder.Suffix) ? " " + getApprovedData.Bidder.Suffix : ""),
                                HorizontalTextAlignment = TextAlignment.Center
                            });

                            // The email is read-only here; with no bidder record the label is
                            // empty.
                            layout.Children.Add(new Label
                            {
                                Text = (getApprovedData.Bidder != null ? getApprovedData.Bidder.Email : "") ,
                                HorizontalTextAlignment = TextAlignment.Center
                            });
                        }

                        // The company section appears when either company flag is set. Both
                        // entries are prefilled and wired whenever the section appears, but each
                        // is added to the layout only under its own flag.
                        if ((getApprovedData.AuctionApproval.SignUpRequiresCompanyDetails || getApprovedData.AuctionApproval.SignUpRequiresCompanyTaxNumberDetails))
                        {
                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(new Label
                            {
                                Text = "Company Info",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center
                            });
                            companyNameEntry.EntryText = string.IsNullOrEmpty(companyName) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.CompanyName : "") : companyName;
                            companyNameEntry.Entry.TextChanged += (s, e) => { companyName = e.NewTextValue; };

                            taxNumberEntry.EntryText = string.IsNullOrEmpty(taxNum) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.CompanyTaxNumber : "") : taxNum;
                            taxNumberEntry.Entry.TextChanged += (s, e) => { taxNum = e.NewTextValue; };

                            if (getApprovedData.AuctionApproval.SignUpRequiresCompanyDetails)
                            {
                                layout.Children.Add(companyNameEntry);
                                // The company name entry hands off to the tax number entry when
                                // that entry is shown, and otherwise straight to the billing
                                // country picker. This way the chain points only at controls that
                                // were added.
                                if(!getApprovedData.AuctionApproval.SignUpRequiresCompanyTaxNumberDetails)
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
                                layout.Children.Add(taxNumberEntry);
                                // The tax number is the last company field, so it always hands off
                                // to the billing country picker.
                                taxNumberEntry.Entry.NextPicker = billingCountryPicker.Picker;
                            }
                        }

                        layout.Children.Add(new Separator(50, 30));

                        layout.Children.Add(new Label
                        {
                            Text = "Billing Address Information (Required)",
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center
                        });

                        // The billing care-of entry exists only when SignUpRequiresCareOf is set.
                        // Its prefill uses the whitespace-aware check, as the other address fields
                        // do.
                        if (getApprovedData.AuctionApproval.SignUpRequiresCareOf)
                        {
                            bCareOfEntry.EntryText = string.IsNullOrWhiteSpace(bCareOf) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BillingCareOf : "") : bCareOf;
                            layout.Children.Add(bCareOfEntry);
                            bCareOfEntry.Entry.TextChanged += (s, e) => { bCareOf = e.NewTextValue; };
                        }


                        // Only top-level locations, those with ParentLocationID 0, are offered as
                        // countries. The same filter feeds the shipping and ID country pickers.
                        billingCountryPicker.PickerItemsSource = locations.FindAll(x => x.ParentLocationID == 0);

                        layout.Children.Add(billingCountryPicker);

                        // A saved index of 0 is not reapplied; only positions 1 and up are
                        // restored. Every saved picker index restored in this method uses the same
                        // greater-than-zero test.
                        if (bcountryIndex > 0)
                        {
                            // This runs before any of this method's handlers are attached to the
                            // billing country picker. So restoring the index does not, by itself,
                            // move focus or fill the province list.
                            billingCountryPicker.Picker.SelectedIndex = bcountryIndex;
                        }

                        addressEntry.EntryText = string.IsNullOrWhiteSpace(baddress) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BillingAddress : "") : baddress;
                        layout.Children.Add(addressEntry);

                        // Choosing a country moves focus to the address entry. This is the first
                        // of two SelectedIndexChanged handlers this method attaches to the billing
                        // country picker, and both run on each change.
                        billingCountryPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            addressEntry.Entry.Focus();
                        };

                        addressEntry.Entry.TextChanged += (s, e) => { baddress = e.NewTextValue; };

                        cityEntry.EntryText = string.IsNullOrWhiteSpace(bcity) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BillingCity : "") : bcity;
                        layout.Children.Add(cityEntry);
                        // Address hands off to city, whichever province control ends up visible.
                        addressEntry.Entry.Next = cityEntry.Entry;
                        
                        cityEntry.Entry.TextChanged += (s, e) => { bcity = e.NewTextValue; };

                        

                        // The saved province index is applied here, before the country handler
                        // below gives the province picker its items.
                        if (bprovinceIndex > 0)
                        {
                            billingProvincePicker.Picker.SelectedIndex = bprovinceIndex;
                        }

                        provinceEntry.EntryText = string.IsNullOrWhiteSpace(bprovince) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BillingProvince : "") : bprovince;
                        provinceEntry.Entry.TextChanged += (s, e) => { bprovince = e.NewTextValue; };

                        // This main country handler records the picked index in bcountryIndex and
                        // collects the locations whose ParentLocationID equals the picked
                        // country's LocationID. It is attached before the bidder's saved country
                        // is selected below, so that selection also runs it. The cast expects
                        // SelectedItem to be a Location from the country items source.
                        billingCountryPicker.Picker.SelectedIndexChanged += (sender, args) =>
                        {
                            bcountryIndex = billingCountryPicker.Picker.SelectedIndex;
                            var selectedItems = locations.FindAll(x => x.ParentLocationID == ((Location)billingCountryPicker.Picker.SelectedItem).LocationID);
                            // When the country has provinces, the province picker replaces the
                            // free-text entry. Clearing the entry text also resets bprovince to an
                            // empty string, through the TextChanged handler attached above, and
                            // the entry is then hidden. Example: a country with three child
                            // locations gets a three-item province picker titled "Select a
                            // Province/State".
                            if (selectedItems.Count > 0)
                            {
                                billingProvincePicker.Picker.ItemsSource = locations.FindAll(x => x.ParentLocationID == ((Location)billingCountryPicker.Picker.SelectedItem).LocationID);
                                billingProvincePicker.IsVisible = true;
                                billingProvincePicker.PickerTitle = "Select a Province/State";
                                provinceEntry.Entry.Text = "";
                                provinceEntry.IsVisible = false;

                                // After the items change, the bidder's saved province is
                                // reselected by LocationID or by name. Find returns the first
                                // location matching either test, and it searches the whole list
                                // rather than only this country's children.
                                if (getApprovedData.Bidder != null && ((getApprovedData.Bidder.BillingProvinceLocationID ?? 0) > 0 || !string.IsNullOrWhiteSpace(getApprovedData.Bidder.BillingProvince)))
                                {

                                    billingProvincePicker.Picker.SelectedItem = locations.Find(x => x.LocationID == getApprovedData.Bidder.BillingProvinceLocationID || x.Name == getApprovedData.Bidder.BillingProvince);
                                }
                                // City hands off to the province picker here, and to the free-text
                                // province entry in the else branch, so the chain follows
                                // whichever control is visible.
                                cityEntry.Entry.NextPicker = billingProvincePicker.Picker;
                            }
                            else
                            {
                                // A country without child locations shows the free-text province
                                // entry, and its text and bprovince are left as they were.
                                billingProvincePicker.IsVisible = false;
                                provinceEntry.IsVisible = true;
                                cityEntry.Entry.Next = provinceEntry.Entry;
                            }
                        };

                        // A saved country counts when it has a positive LocationID or a non-blank
                        // name; the ?? operator reads a null LocationID as 0. Example: a null
                        // BillingCountryLocationID together with a non-blank BillingCountry still
                        // leads to a selection by name.
                        if (getApprovedData.Bidder != null && ((getApprovedData.Bidder.BillingCountryLocationID ?? 0) > 0 || !string.IsNullOrWhiteSpace(getApprovedData.Bidder.BillingCountry)))
                        {

                            // When this assignment changes the selection, both billing country
                            // handlers run. Focus moves to the address entry, and the province
                            // picker is filled and set from the bidder record.
                            billingCountryPicker.Picker.SelectedItem = locations.Find(x => x.LocationID == getApprovedData.Bidder.BillingCountryLocationID || x.Name == getApprovedData.Bidder.BillingCountry);
                        }

                        // Both province controls are added to the layout, and the country handler
                        // decides which of the two is visible.
                        layout.Children.Add(billingProvincePicker);
                        layout.Children.Add(provinceEntry);

                        postalEntry.EntryText = string.IsNullOrWhiteSpace(bpostal) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BillingPostalCode : "") : bpostal;
                        layout.Children.Add(postalEntry);

                        // Picking a province moves focus to the postal code and stores the index
                        // in bprovinceIndex, which the restore step above reads.
                        billingProvincePicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            postalEntry.Entry.Focus();
                            bprovinceIndex = billingProvincePicker.Picker.SelectedIndex;
                        };

                        // The free-text province hands off to the postal code, matching the
                        // province picker's focus move.
                        provinceEntry.Entry.Next = postalEntry.Entry;

                        postalEntry.Entry.TextChanged += (s, e) => { bpostal = e.NewTextValue; };

                        layout.Children.Add(new Separator(50, 30));

                        var sameShippingLabelView = new Label
                        {
                            Text = "Same Shipping Address",
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center
                        };

                        layout.Children.Add(sameShippingLabelView);

                        // The switch is added ahead of the shipping fields. Its Toggled handler,
                        // near the end of this section, shows or hides them.
                        layout.Children.Add(sameShippingAddressSwitch);

                        // The shipping care-of entry is not among the controls the same-address
                        // switch hides, so it stays visible either way.
                        if (getApprovedData.AuctionApproval.SignUpRequiresCareOf)
                        {
                            sCareOfEntry.EntryText = string.IsNullOrWhiteSpace(sCareOf) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.ShippingCareOf : "") : sCareOf;
                            layout.Children.Add(sCareOfEntry);
                            sCareOfEntry.Entry.TextChanged += (s, e) => { sCareOf = e.NewTextValue; };
                        }

                        if (getApprovedData.AuctionApproval.SignUpRequiresShippingAddressType)
                        {

                            layout.Children.Add(new Label
                            {
                                Text = "Shipping Address Type",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            foreach (string listItem in addressTypeList.Keys)
                            {
                                addressTypePicker.Picker.Items.Add(listItem);
                            }

                            // The bidder's ShippingAddressType number is used directly as the
                            // picker index. It must therefore match the position of its key in
                            // addressTypeList; for example, a stored 1 selects the second item.
                            // Without a bidder record the first item is selected.
                            addressTypePicker.Picker.SelectedIndex = getApprovedData.Bidder != null ? getApprovedData.Bidder.ShippingAddressType : 0;

                            layout.Children.Add(addressTypePicker);

                            // Attached after the initial index above, so shippingAddressType
                            // changes only when the user picks.
                            addressTypePicker.Picker.SelectedIndexChanged += (s, e) => {
                                shippingAddressType = addressTypePicker.Picker.SelectedIndex;
                            };
                        }

                        // This label is a page field so that the switch handler can hide it
                        // together with the other shipping controls.
                        layout.Children.Add(shippingAddressLabel);

                        // The shipping address repeats the billing pattern with its own fields:
                        // scountryIndex, saddress, scity, sprovince, sprovinceIndex and spostal.
                        shippingCountryPicker.PickerItemsSource = locations.FindAll(x => x.ParentLocationID == 0);

                        layout.Children.Add(shippingCountryPicker);

                        if (scountryIndex > 0)
                        {
                            shippingCountryPicker.Picker.SelectedIndex = scountryIndex;
                        }

                        addressSEntry.EntryText = string.IsNullOrWhiteSpace(saddress) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.ShippingAddress : "") : saddress;
                        layout.Children.Add(addressSEntry);

                        // Choosing a shipping country moves focus to the shipping address. This is
                        // the first of two handlers on that picker.
                        shippingCountryPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            addressSEntry.Entry.Focus();
                        };

                        addressSEntry.Entry.TextChanged += (s, e) => { saddress = e.NewTextValue; };

                        citySEntry.EntryText = string.IsNullOrWhiteSpace(scity) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.ShippingCity : "") : scity;
                        layout.Children.Add(citySEntry);
                        addressSEntry.Entry.Next = citySEntry.Entry;

                        citySEntry.Entry.TextChanged += (s, e) => { scity = e.NewTextValue; };

                        provinceSEntry.EntryText = string.IsNullOrWhiteSpace(sprovince) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.ShippingProvince : "") : sprovince;
                        provinceSEntry.Entry.TextChanged += (s, e) => { sprovince = e.NewTextValue; };

                        if (sprovinceIndex > 0)
                        {
                            shippingProvincePicker.Picker.SelectedIndex = sprovinceIndex;
                        }

                        // Mirrors the billing country handler for the shipping controls. It
                        // records scountryIndex, swaps between the province picker and the
                        // free-text entry, clears provinceSEntry and with it sprovince when a list
                        // appears, and reselects the bidder's saved shipping province.
                        shippingCountryPicker.Picker.SelectedIndexChanged += (sender, args) => {
                            scountryIndex = shippingCountryPicker.Picker.SelectedIndex;
                            var selectedItems = locations.FindAll(x => x.ParentLocationID == ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID);
                            if (selectedItems.Count > 0)
                            {
                                shippingProvincePicker.Picker.ItemsSource = locations.FindAll(x => x.ParentLocationID == ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID);
                                shippingProvincePicker.IsVisible = true;
                                shippingProvincePicker.PickerTitle = "Select a Province/State";
                                provinceSEntry.Entry.Text = "";
                                provinceSEntry.IsVisible = false;
                                citySEntry.Entry.NextPicker = shippingProvincePicker.Picker;

                                if (getApprovedData.Bidder != null && ((getApprovedData.Bidder.ShippingProvinceLocationID ?? 0) > 0 || !string.IsNullOrWhiteSpace(getApprovedData.Bidder.ShippingProvince)))
                                    {
                                        shippingProvincePicker.Picker.SelectedItem = locations.Find(x => x.LocationID == getApprovedData.Bidder.ShippingProvinceLocationID || x.Name == getApprovedData.Bidder.ShippingProvince);
                                    }
                                }
                            else
                            {
                                shippingProvincePicker.IsVisible = false;
                                provinceSEntry.IsVisible = true;
                                citySEntry.Entry.Next = provinceSEntry.Entry;
                            }
                        };

                        // Placed after both shipping country handlers, so a change of selection
                        // here fills the shipping province picker from the bidder's saved
                        // province.
                        if (getApprovedData.Bidder != null && ((getApprovedData.Bidder.ShippingCountryLocationID ?? 0) > 0 || !string.IsNullOrWhiteSpace(getApprovedData.Bidder.ShippingCountry)))
                        {
                            shippingCountryPicker.Picker.SelectedItem = locations.Find(x => x.LocationID == getApprovedData.Bidder.ShippingCountryLocationID || x.Name == getApprovedData.Bidder.ShippingCountry);
                        }

                        layout.Children.Add(shippingProvincePicker);
                        layout.Children.Add(provinceSEntry);

                        postalSEntry.EntryText = string.IsNullOrWhiteSpace(spostal) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.ShippingPostalCode : "") : spostal;

                        // Province picks store sprovinceIndex and move focus to the shipping
                        // postal code.
                        shippingProvincePicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            sprovinceIndex = shippingProvincePicker.Picker.SelectedIndex;
                            postalSEntry.Entry.Focus();
                        };

                        provinceSEntry.Entry.Next = postalSEntry.Entry;

                        layout.Children.Add(postalSEntry);

                        postalSEntry.Entry.TextChanged += (s, e) => { spostal = e.NewTextValue; };

                        // When the switch is on, all seven shipping address controls are hidden.
                        // When it is off they are shown again, and the province picker or
                        // free-text entry is chosen the same way the country handler chooses: by
                        // whether the current country has child locations. A null SelectedItem
                        // counts as having no provinces, so the free-text entry is shown.
                        sameShippingAddressSwitch.Toggled += (o, e) =>
                        {
                            if (e.Value)
                            {
                                shippingAddressLabel.IsVisible = false;
                                shippingCountryPicker.IsVisible = false;
                                addressSEntry.IsVisible = false;
                                citySEntry.IsVisible = false;
                                provinceSEntry.IsVisible = false;
                                shippingProvincePicker.IsVisible = false;
                                postalSEntry.IsVisible = false;
                            }
                            else
                            {
                                shippingAddressLabel.IsVisible = true;
                                shippingCountryPicker.IsVisible = true;
                                addressSEntry.IsVisible = true;
                                citySEntry.IsVisible = true;
                                if(shippingCountryPicker.Picker.SelectedItem != null && locations.FindAll(x => x.ParentLocationID == ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID).Count > 0) { 
                                    shippingProvincePicker.IsVisible = true;
                                    provinceSEntry.IsVisible = false;
                                   }
                                else
                                {
                                    shippingProvincePicker.IsVisible = false;
                                    provinceSEntry.IsVisible = true;
                                }
                                postalSEntry.IsVisible = true;
                            }
                        };

                        // The switch starts on only when a bidder record exists and all seven
                        // shipping fields equal their billing counterparts; two null location IDs
                        // compare equal. It is set after the Toggled handler is attached, so
                        // turning it on here also hides the shipping controls. Example: identical
                        // addresses except for a different ShippingPostalCode give false.
                        sameShippingAddressSwitch.IsToggled = getApprovedData.Bidder != null && 
                        getApprovedData.Bidder.ShippingAddress == getApprovedData.Bidder.BillingAddress && 
                        getApprovedData.Bidder.ShippingCity == getApprovedData.Bidder.BillingCity && 
                        getApprovedData.Bidder.ShippingProvince == getApprovedData.Bidder.BillingProvince && 
                        getApprovedData.Bidder.ShippingProvinceLocationID == getApprovedData.Bidder.BillingProvinceLocationID && 
                        getApprovedData.Bidder.ShippingCountry == getApprovedData.Bidder.BillingCountry && 
                        getApprovedData.Bidder.ShippingCountryLocationID == getApprovedData.Bidder.BillingCountryLocationID && 
                        getApprovedData.Bidder.ShippingPostalCode == getApprovedData.Bidder.BillingPostalCode;

                        layout.Children.Add(new Separator(50, 30));

                        layout.Children.Add(new Label
                        {
                            Text = "Contact Information (At least 1 Required)",
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center
                        });

                        cellPhoneEntry.EntryText = string.IsNullOrWhiteSpace(cellPhone) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.CellPhone : "") : cellPhone;
                        layout.Children.Add(cellPhoneEntry);
                        // The contact numbers form a chain that starts from the shipping postal
                        // code: postal, then cell, home, work and fax.
                        postalSEntry.Entry.Next = cellPhoneEntry.Entry;
                        cellPhoneEntry.Entry.TextChanged += (s, e) => { cellPhone = e.NewTextValue; };

                        homePhoneEntry.EntryText = string.IsNullOrWhiteSpace(homePhone) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.HomePhone : "") : homePhone;
                        layout.Children.Add(homePhoneEntry);
                        cellPhoneEntry.Entry.Next = homePhoneEntry.Entry;
                        homePhoneEntry.Entry.TextChanged += (s, e) => { homePhone = e.NewTextValue; };

                        workPhoneEntry.EntryText = string.IsNullOrWhiteSpace(workPhone) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.WorkPhone : "") : workPhone;
                        layout.Children.Add(workPhoneEntry);
                        homePhoneEntry.Entry.Next = workPhoneEntry.Entry;
                        workPhoneEntry.Entry.TextChanged += (s, e) => { workPhone = e.NewTextValue; };

                        faxEntry.EntryText = string.IsNullOrWhiteSpace(fax) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.Fax : "") : fax;
                        layout.Children.Add(faxEntry);
                        workPhoneEntry.Entry.Next = faxEntry.Entry;
                        faxEntry.Entry.TextChanged += (s, e) => { fax = e.NewTextValue; };

                        // The ID pickers' handlers, saved indexes and prefills are set up even
                        // when the identification section is not shown, so the ID fields keep
                        // their values either way.
                        idTypePicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            idTypeIndex = idTypePicker.Picker.SelectedIndex;
                        };

                        if (idTypeIndex > 0)
                        {
                            idTypePicker.Picker.SelectedIndex = idTypeIndex;
                        }


                        idNumberEntry.EntryText = string.IsNullOrWhiteSpace(idNumber) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.IDNumber : "") : idNumber;
                        idNumberEntry.Entry.TextChanged += (s, e) => { idNumber = e.NewTextValue; };

                        // This second handler on the ID type picker moves focus to the ID number;
                        // both handlers run on each change.
                        idTypePicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            idNumberEntry.Entry.Focus();
                        };

                        // The ID number hands off to the ID country picker.
                        idNumberEntry.Entry.NextPicker = idCountryPicker.Picker;

                        idCountryPicker.PickerItemsSource = locations.FindAll(x => x.ParentLocationID == 0);

                        idCountryPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            idCountryIndex = idCountryPicker.Picker.SelectedIndex;
                        };

                        if (idCountryIndex > 0)
                        {
                            idCountryPicker.Picker.SelectedIndex = idCountryIndex;
                        }

                        idProvincePicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            idProvinceIndex = idProvincePicker.Picker.SelectedIndex;
                        };

                        if (idProvinceIndex > 0)
                        {
                            idProvincePicker.Picker.SelectedIndex = idProvinceIndex;
                        }

                        idProvinceEntry.EntryText = string.IsNullOrEmpty(idProvince) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.IDProvince : "") : idProvince;
                        idProvinceEntry.Entry.TextChanged += (s, e) => { idProvince = e.NewTextValue; };

                        // When the chosen ID country has child locations, this handler fills and
                        // shows the ID province picker and focuses it. Otherwise it shows the
                        // free-text entry and focuses that. Unlike the billing and shipping
                        // handlers, it neither clears idProvinceEntry nor reselects a saved
                        // province, and it sets the picker title to an empty string.
                        idCountryPicker.Picker.SelectedIndexChanged += (sender, args) =>
                        {
                            var selectedItems = locations.FindAll(x => x.ParentLocationID == ((Location)idCountryPicker.Picker.SelectedItem).LocationID);
                            if (selectedItems.Count > 0)
                            {
                                idProvincePicker.Picker.ItemsSource = locations.FindAll(x => x.ParentLocationID == ((Location)idCountryPicker.Picker.SelectedItem).LocationID);
                                idProvincePicker.Picker.Title = "";
                                idProvincePicker.IsVisible = true;
                                idProvinceEntry.IsVisible = false;
                                idProvincePicker.Picker.Focus();
                            }
                            else
                            {
                                idProvincePicker.IsVisible = false;
                                idProvinceEntry.IsVisible = true;
                                idProvinceEntry.Entry.Focus();
                            }
                        };

                        // Same saved-country test as for billing. A change of selection runs the
                        // handler above, which then focuses a province control.
                        if (getApprovedData.Bidder != null && ((getApprovedData.Bidder.IDCountryLocationID ?? 0) > 0 || !string.IsNullOrWhiteSpace(getApprovedData.Bidder.IDCountry)))
                        {
                            idCountryPicker.Picker.SelectedItem = locations.Find(x => x.LocationID == getApprovedData.Bidder.IDCountryLocationID || x.Name == getApprovedData.Bidder.IDCountry);
                        }

                        // Identification fields are added only for non-VIP users and only when the
                        // auction requires an ID number. Most sections from here on share this
                        // !UserIsVIP test; spending limit, additional instructions and the
                        // agreement do not.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresIDNumber)
                        {
                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(new Label
                            {
                                Text = "Identification Information (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            if (idTypeList.Count > 0)
                            {
                                foreach (string listItem in idTypeList.Keys)
                                {
                                    idTypePicker.Picker.Items.Add(listItem);
                                }
                            }

                            layout.Children.Add(idTypePicker);

                            // The indexer throws if the stored IDType is not a key. -1 leaves the
                            // picker with no selection. The items are added just above, so the
                            // index refers to them; the codes start at 1, so one is taken off.
                            idTypePicker.Picker.SelectedIndex = getApprovedData.Bidder != null && !string.IsNullOrWhiteSpace(getApprovedData.Bidder.IDType) ? idTypeList[getApprovedData.Bidder.IDType] - 1 : -1;
                            // All four ID location controls are added, and the ID country handler
                            // decides whether the province picker or the free-text entry is
                            // visible.
                            layout.Children.Add(idNumberEntry);
                            layout.Children.Add(idCountryPicker);
                            layout.Children.Add(idProvincePicker);
                            layout.Children.Add(idProvinceEntry);

                        }

                        // The birth date comes only from the birthdate field, with no fallback to
                        // the bidder record. DateSelected keeps that field current.
                        birthdateDatePicker.DatePickerDate = birthdate;
                        birthdateDatePicker.DatePicker.DateSelected += (s, e) => { birthdate = e.NewDate; };
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresBirthDate)
                        {
                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(new Label
                            {
                                Text = "Birth Date (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            layout.Children.Add(birthdateDatePicker);
                        }

                        // Prefilled with the whitespace-aware check and wired whether or not the
                        // birth place section is shown.
                        birthPlaceEntry.EntryText = string.IsNullOrWhiteSpace(birthPlace) ?  (getApprovedData.Bidder != null ? getApprovedData.Bidder.BirthPlace : "") : birthPlace;
                        birthPlaceEntry.Entry.TextChanged += (s, e) => { birthPlace = e.NewTextValue; };
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresBirthPlace)
                        {
                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(new Label
                            {
                                Text = "Birth Place (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            layout.Children.Add(birthPlaceEntry);
                        }

                        // All five bank fields are prefilled and wired up front. They are chained
                        // and added only when the bank section is required.
                        bankNameEntry.EntryText = string.IsNullOrEmpty(bankName) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BankName : "") : bankName;
                        bankNameEntry.Entry.TextChanged += (s, e) => { bankName = e.NewTextValue; };

                        bankAccountEntry.EntryText = string.IsNullOrEmpty(bankAccount) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BankAccountNumber : "") : bankAccount;
                        bankAccountEntry.Entry.TextChanged += (s, e) => { bankAccount = e.NewTextValue; };

                        contactPersonEntry.EntryText = string.IsNullOrEmpty(contactPerson) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BankContactName : "") : contactPerson;
                        contactPersonEntry.Entry.TextChanged += (s, e) => { contactPerson = e.NewTextValue; };

                        contactPhoneEntry.EntryText = string.IsNullOrEmpty(contactPhone) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BankContactPhone : "") : contactPhone;
                        contactPhoneEntry.Entry.TextChanged += (s, e) => { contactPhone = e.NewTextValue; };

                        contactFaxEntry.EntryText = string.IsNullOrEmpty(contactFax) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.BankContactFax : "") : contactFax;
                        contactFaxEntry.Entry.TextChanged += (s, e) => { contactFax = e.NewTextValue; };

                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresBankAccount)
                        {
                            layout.Children.Add(new Separator(50, 30));
                            layout.Children.Add(new Label
                            {
                                Text = "Bank Contact Information (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });
                            // The bank fields chain in display order, from bank name through
                            // contact fax.
                            bankNameEntry.Entry.Next = bankAccountEntry.Entry;
                            bankAccountEntry.Entry.Next = contactPersonEntry.Entry;
                            contactPersonEntry.Entry.Next = contactPhoneEntry.Entry;
                            contactPhoneEntry.Entry.Next = contactFaxEntry.Entry;
                            layout.Children.Add(bankNameEntry);
                            layout.Children.Add(bankAccountEntry);
                            layout.Children.Add(contactPersonEntry);
                            layout.Children.Add(contactPhoneEntry);
                            layout.Children.Add(contactFaxEntry);
                        }

                        // The payment picker lists optional choices first and saved cards after
                        // them. Its index tests depend on that order.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresPaymentDetails)
                        {
                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(new Label
                            {
                                Text = "Select / Add a Credit Card" + (getApprovedData.AuctionApproval.SignUpPaymentDetailsIsOptional ? " (Optional)" : " (Required)"),
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            // The picker items follow the order creditCardsList yields its keys,
                            // and the index checks below expect that to be insertion order. With
                            // optional payment, position 0 is "None" (mapped to -1) and position 1
                            // is "Add a New Credit Card" (mapped to 0). Without it, position 0 is
                            // the add-new entry.
                            if (getApprovedData.AuctionApproval.SignUpPaymentDetailsIsOptional)
                            {
                                creditCardsList.Add("None", -1);
                            }

                            creditCardsList.Add("Add a New Credit Card", 0);


                            if (getApprovedData.AuctionApproval.RegistrantPaymentMethods != null && getApprovedData.AuctionApproval.RegistrantPaymentMethods.Count > 0)
                            {
                                foreach (RegistrantPaymentMethodPublic rpm in getApprovedData.AuctionApproval.RegistrantPaymentMethods)
                                {
                                    // Each saved card is keyed by its CreditCardNumber text and
                                    // mapped to its RegistrantPaymentMethodID.
                                    creditCardsList.Add(rpm.CreditCardNumber, rpm.RegistrantPaymentMethodID);
                                }
                            }

                            if (creditCardsList.Count > 0)
                            {
                                foreach (string creditCard in creditCardsList.Keys)
                                {
                                    creditCardPicker.Picker.Items.Add(creditCard);
                                }
                            }
                            // The new-card entries chain from number to expiry to CVV to
                            // cardholder name.
                            newCardNumberEntry.Entry.Next = newCardExpiryEntry.Entry;
                            newCardExpiryEntry.Entry.Next = newCardCvvEntry.Entry;
                            newCardCvvEntry.Entry.Next = newCardNameEntry.Entry;
                            newCardExpiryEntry.Entry.Behaviors.Add(new MaskedBehavior("XX/XX"));

                            layout.Children.Add(creditCardPicker);
                            layout.Children.Add(newCardNumberEntry);
                            layout.Children.Add(newCardExpiryEntry);
                            layout.Children.Add(newCardCvvEntry);
                            layout.Children.Add(newCardNameEntry);

                            layout.Children.Add(new Label
                            {
                                Text = "Credit Card Message",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            // authForMsg starts hidden. The credit card picker handler shows it
                            // only while the add-new entry is selected and a charge is due.
                            var authForMsg = new Label
                            {
                                Text = "You may see an authorization request from '" + getApprovedData.AuctionApproval.InHouseStatementName + "' for 0.00 " + getApprovedData.AuctionApproval.MerchantCurrencyCode + " on your statement so that we can verify the billing address on the credit card.",
                                IsVisible = false,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            };
                            layout.Children.Add(authForMsg);

                            Label creditCardMsg = new Label
                            {
                                Text = "By clicking 'Confirm Your Information' below, you agree to the <b>Terms And Conditions</b> AND allow your credit card to be authorized for <b>$1.00 CAD</b> by '" + getApprovedData.AuctionApproval.InHouseStatementName + "' to ensure your card is valid. This amount will be held for 7 to 30 days before being automatically released.",
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            };

                            // The authorization message appears only when there is no event fee
                            // and no outstanding deposit. Example: a deposit minimum of 100 with
                            // 100 on file gives 0, so with EventFee 0 the message appears; with 40
                            // on file, the 60 still due hides it. The VIP and payment-details
                            // tests repeat those of the enclosing block.
                            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresPaymentDetails && (getApprovedData.AuctionApproval.EventFee <= 0) && ((getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum - getApprovedData.AuctionApproval.AmountOfDepositOnFile) <= 0))
                            {
                                layout.Children.Add(creditCardMsg);
                            }

                            // The add-new entry is index 1 when payment is optional and index 0
                            // otherwise, matching the list order above. Selecting it shows the
                            // four new-card entries and focuses the number entry. Any other
                            // choice, either a saved card or "None", hides those entries and the
                            // authorization note.
                            creditCardPicker.Picker.SelectedIndexChanged += (sender, args) =>
                            {
                                if ((getApprovedData.AuctionApproval.SignUpPaymentDetailsIsOptional && creditCardPicker.Picker.SelectedIndex == 1) || (!getApprovedData.AuctionApproval.SignUpPaymentDetailsIsOptional && creditCardPicker.Picker.SelectedIndex == 0))
                                {
                                    newCardNumberEntry.IsVisible = true;
                                    newCardExpiryEntry.IsVisible = true;
                                    newCardCvvEntry.IsVisible = true;
                                    newCardNameEntry.IsVisible = true;
                                    // Example: EventFee 0 with a deposit minimum of 200 and 50 on
                                    // file gives 150, which is above 0, so the note is shown.
                                    authForMsg.IsVisible = getApprovedData.AuctionApproval.EventFee > 0 || ((getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum - getApprovedData.AuctionApproval.AmountOfDepositOnFile) > 0);
                                    newCardNumberEntry.Focus();
                                }
                                else
                                {
                                    newCardNumberEntry.IsVisible = false;
                                    newCardExpiryEntry.IsVisible = false;
                                    newCardCvvEntry.IsVisible = false;
                                    newCardNameEntry.IsVisible = false;
                                    authForMsg.IsVisible = false;
                                }
                            };

                            // The initial choice is the first saved card when there is one, and
                            // otherwise the add-new entry. Example: optional payment with two
                            // saved cards gives a count of 4, so index 2, the first saved card;
                            // required payment with none gives a count of 1, so index 0. The
                            // handler above is already attached, so this selection also sets the
                            // new-card entries' visibility.
                            creditCardPicker.Picker.SelectedIndex = getApprovedData.AuctionApproval.SignUpPaymentDetailsIsOptional ? ((creditCardsList.Count > 2) ? 2 : 1) : ((creditCardsList.Count > 1) ? 1 : 0);
                        }

                        if (!getApprovedData.AuctionApproval.UserIsVIP)
                        {
                            // The charge notes appear for non-VIP users when there is an event fee
                            // or an outstanding deposit, whether or not the payment section was
                            // shown.
                            if (getApprovedData.AuctionApproval.EventFee > 0 || ((getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum - getApprovedData.AuctionApproval.AmountOfDepositOnFile) > 0))
                            {
                                if (getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum > 0)
                                {
                                    // The deposit note states only the outstanding part, formatted
                                    // with F. Example: a minimum of 250 with 100 on file shows
                                    // 150.00 under a culture with two decimal digits, followed by
                                    // the currency code. Util.DepositExplanation then adds text
                                    // built from DepositOnce and DepositCustomExplanation.
                                    layout.Children.Add(new Label
                                    {
                                        Text = "Note: A deposit of '" + (getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum - getApprovedData.AuctionApproval.AmountOfDepositOnFile).ToString("F") + "' " + getApprovedData.AuctionApproval.MerchantCurrencyCode + " will be charged to your credit card by '" + getApprovedData.AuctionApproval.MerchantStatementName + "'. " + Util.DepositExplanation(getApprovedData.AuctionApproval.DepositOnce, getApprovedData.AuctionApproval.DepositCustomExplanation),
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    });

                                    layout.Children.Add(new Label
                                    {
                                        Text = "This deposit can be used towards the payment of any items you win during this auction at the auctioneers discretion.",
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    });

                                    layout.Children.Add(new Label
                                    {
                                        Text = "When you are finished participating with this auctioneer, contact them for a refund of your deposit.",
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    });
                                }

                                // The event fee is formatted with F, in the same way as the
                                // deposit.
                                if (getApprovedData.AuctionApproval.EventFee > 0)
                                {
                                    layout.Children.Add(new Label
                                    {
                                        Text = "Note: You will be charged a non-refundable fee of " + getApprovedData.AuctionApproval.EventFee.ToString("F") + " USD in order to participate in this auction. This amount will be charged in CAD. You may also see a conversion fee if the credit card is not in CAD. The event fee charge will show up on your credit card statement as '" + getApprovedData.AuctionApproval.EventFeeStatementName +"'.",
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    });
                                }
                            }
                        }

                        // The references entry is prefilled and wired even when the references
                        // section is not shown.
                        referencesEntry.EntryText = string.IsNullOrEmpty(reference) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.Reference : "") : reference;
                        referencesEntry.Entry.TextChanged += (s, e) => { reference = e.NewTextValue; };

                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresReference)
                        {
                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(new Label
                            {
                                Text = "References (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            layout.Children.Add(new Label
                            {
                                Text = "Please supply a list of auctions from the past that you have participated in.",
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            layout.Children.Add(referencesEntry);


                            // The agreement text and referenceAgreementSwitch are added only when
                            // the auction supplies non-blank agreement text.
                            if (!string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpShowReferencesRequiredAgreement))
                            {

                                layout.Children.Add(new Label
                                {
                                    Text = "You are required to agree to the 'references' terms below:",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                layout.Children.Add(new Label
                                {
                                    Text = getApprovedData.AuctionApproval.SignUpShowReferencesRequiredAgreement,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center,
                                    FontSize = 16
                                });

                                layout.Children.Add(referenceAgreementSwitch);
                            }
                        }

                        // Saves the picked index in prefereredPaymentIndex. The restore below runs
                        // before any items are added further down.
                        preferredPaymentPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            prefereredPaymentIndex = preferredPaymentPicker.Picker.SelectedIndex;
                        };

                        if (prefereredPaymentIndex > 0)
                        {
                            preferredPaymentPicker.Picker.SelectedIndex = prefereredPaymentIndex;
                        }

                        // PreferredPaymentMethods is checked for null before its count is read.
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresPreferredPaymentType && getApprovedData.AuctionApproval.PreferredPaymentMethods != null && getApprovedData.AuctionApproval.PreferredPaymentMethods.Count > 0)
                        {
                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(new Label
                            {
                                Text = "Preferred Payment Method" + (getApprovedData.AuctionApproval.SignUpPreferredPaymentTypeIsOptional ? " (Optional)" : " (Required)"),
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            if (getApprovedData.AuctionApproval.PreferredPaymentMethods != null && getApprovedData.AuctionApproval.PreferredPaymentMethods.Count > 0)
                            {
                                foreach (PaymentMethodPublic pm in getApprovedData.AuctionApproval.PreferredPaymentMethods)
                                {
                                    // Methods are keyed by Name, and each maps to its
                                    // PaymentMethodID. The picker shows the names in the order
                                    // preferredPaymentList yields them.
                                    preferredPaymentList.Add(pm.Name, pm.PaymentMethodID);
                                }
                            }

                            if (preferredPaymentList.Count > 0)
                            {
                                foreach (string ppm in preferredPaymentList.Keys)
                                {
                                    preferredPaymentPicker.Picker.Items.Add(ppm);
                                }
                            }

                            layout.Children.Add(preferredPaymentPicker);
                        }

                        // The referral representative has no bidder fallback; the entry always
                        // starts from referralRep.
                        referralRepEntry.EntryText = referralRep;
                        referralRepEntry.Entry.TextChanged += (s, e) => { referralRep = e.NewTextValue; };

                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresReferralRepresentative)
                        {
                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(new Label
                            {
                                Text = "Referral Representative (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });
                            layout.Children.Add(referralRepEntry);
                        }

                        // The spending limit is derived in priority order. A deposit-based limit
                        // comes first: minimum times multiplier, for example 500 × 4 = 2000.
                        // Otherwise these are tried in turn: the new-bidder default, which also
                        // disables editing; the bidder's previous limit, when the auction defaults
                        // to the prior one; and the auction default, when prefill is on and the
                        // default is above 0. If none applies, the amount stays 0.
                        decimal spendingLimitAmount = 0;

                        if (getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum > 0 && getApprovedData.AuctionApproval.DepositSpendingLimitMultiplier > 0)
                        {
                            spendingLimitAmount = getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum * getApprovedData.AuctionApproval.DepositSpendingLimitMultiplier;
                        }
                        else
                        {
                            // Bidder is checked for null before each use, since a bidder record
                            // may be missing.
                            if (getApprovedData.Bidder != null && getApprovedData.Bidder.IsNewBidder
                            && getApprovedData.AuctionApproval.DefaultSpendingLimitNewBidder.HasValue)
                            {
                                spendingLimitAmount = getApprovedData.AuctionApproval.DefaultSpendingLimitNewBidder.Value;
                                // New bidders get the auctioneer's preset, and the entry is locked
                                // so they cannot change it here.
                                spendingLimitEntry.IsEnabled = false;
                            }
                            else if (getApprovedData.AuctionApproval.DefaultSpendingLimitToPrior
                            && getApprovedData.Bidder != null
                            && getApprovedData.Bidder.HasLastApprovedAuctionSpendingLimit
                            && getApprovedData.Bidder.PreviousBidderSpendingLimit.HasValue)
                            {
                                spendingLimitAmount = getApprovedData.Bidder.PreviousBidderSpendingLimit.Value;
                            }
                            else if (getApprovedData.AuctionApproval.SpendingLimitPrefill
                            && getApprovedData.AuctionApproval.DefaultSpendingLimit > 0)
                            {
                                spendingLimitAmount = getApprovedData.AuctionApproval.DefaultSpendingLimit;
                            }
                        }

                        // Entry text precedence is: spendingLimit typed earlier, then the derived
                        // amount formatted with F when it is above 0, then an empty string.
                        // Example: an empty spendingLimit with an amount of 2000 gives 2000.00
                        // under a two-decimal culture, while an amount of 0 leaves the entry
                        // empty.
                        spendingLimitEntry.EntryText = string.IsNullOrEmpty(spendingLimit) ? spendingLimitAmount > 0 ? spendingLimitAmount.ToString("F"): "" : spendingLimit;
                        spendingLimitEntry.Entry.TextChanged += (s, e) => { spendingLimit = e.NewTextValue; };

                        if (getApprovedData.AuctionApproval.EnableSpendingLimit)
                        {
                            // The section is skipped only when the auction defaults to the prior
                            // limit, a bidder exists, the bidder has a last approved limit, and
                            // that limit has no value. Any other combination passes this test.
                            if(!getApprovedData.AuctionApproval.DefaultSpendingLimitToPrior 
                            || getApprovedData.Bidder == null
                            || !getApprovedData.Bidder.HasLastApprovedAuctionSpendingLimit
                            || getApprovedData.Bidder.PreviousBidderSpendingLimit.HasValue)
                            {
                                // The second test skips the section only when prefill is on, the
                                // default limit is 0 or less, and editing is not allowed.
                                if (!getApprovedData.AuctionApproval.SpendingLimitPrefill 
                                || getApprovedData.AuctionApproval.DefaultSpendingLimit > 0
                                || getApprovedData.AuctionApproval.SpendingLimitAllowEdit)
                                {
                                    layout.Children.Add(new Separator(50, 30));

                                    layout.Children.Add(new Label
                                    {
                                        Text = "Spending Limit (Required)",
                                        FontAttributes = FontAttributes.Bold,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    });

                                    // There are three explanations, chosen in the same order as
                                    // the amount above: a deposit-based limit, a new-bidder
                                    // preset, or a requested limit that the auctioneer may change.
                                    if (getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum > 0 && getApprovedData.AuctionApproval.DepositSpendingLimitMultiplier > 0)
                                    {
                                        layout.Children.Add(new Label
                                        {
                                            Text = "Your 'Spending Limit' is the amount of money you are able to spend in this auction, pre-determined by the auctioneer.",
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center
                                        });

                                        layout.Children.Add(new Label
                                        {
                                            Text = "The system will not allow you to spend more than your approved 'Spending Limit'.",
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center
                                        });

                                        layout.Children.Add(new Label
                                        {
                                            Text = "The auctioneer may adjust your 'Spending Limit' as needed. If you require a higher limit, contact the auctioneer.",
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center
                                        });
                                    }
                                    else if (getApprovedData.Bidder != null && getApprovedData.Bidder.IsNewBidder)
                                    {
                                        layout.Children.Add(new Label
                                        {
                                            Text = "Your 'Spending Limit' is the amount of money you can spend in this auction.",
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center
                                        });

                                        layout.Children.Add(new Label
                                        {
                                            Text = "The system will not allow you to spend more than your approved 'Spending Limit'.",
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center
                                        });

                                        layout.Children.Add(new Label
                                        {
                                            Text = "Your 'Spending Limit' has been preset by the auctioneer becaues you are a New Bidder to them. If you require a higher limit, contact the auctioneer.",
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center
                                        });
                                    }
                                    else
                                    {
                                        layout.Children.Add(new Label
                                        {
                                            Text = "Your 'Spending Limit' is the amount of money you wish to spend in this auction.",
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center
                                        });

                                        layout.Children.Add(new Label
                                        {
                                            Text = "The system will not allow you to spend more than your approved 'Spending Limit'.",
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center
                                        });

                                        layout.Children.Add(new Label
                                        {
                                            Text = "The auctioneer may approve or deny you based on your requested 'Spending Limit', they also may adjust its value.",
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center
                                        });
                                    }


                                        // The entry is locked for deposit-based limits, and for
                                        // any positive amount when the auction does not allow
                                        // editing. EnableSpendingLimit is already true in this
                                        // block. Example: AllowEdit false with an amount of 1000
                                        // disables the entry, while an amount of 0 leaves it
                                        // editable unless the new-bidder branch locked it.
                                        if ((getApprovedData.AuctionApproval.EnableSpendingLimit && getApprovedData.AuctionApproval.SignUpRequiresDepositMinimum > 0 && getApprovedData.AuctionApproval.DepositSpendingLimitMultiplier > 0) || (!getApprovedData.AuctionApproval.SpendingLimitAllowEdit && spendingLimitAmount > 0))
                                        {
                                            spendingLimitEntry.IsEnabled = false;
                                        }

                                    layout.Children.Add(spendingLimitEntry);
                                }
                            }
                        }

                        // The four livestock fields are prefilled and wired up front. They are
                        // chained and added only when the livestock section is required.
                        picTailTagEntry.EntryText = string.IsNullOrEmpty(picTailTag) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.PICTailTagNumber : "") : picTailTag;
                        picTailTagEntry.Entry.TextChanged += (s, e) => { picTailTag = e.NewTextValue; };

                        settlingAgentEntry.EntryText = string.IsNullOrEmpty(settlingAgent) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.SettlingAgent : "") : settlingAgent;
                        settlingAgentEntry.Entry.TextChanged += (s, e) => { settlingAgent = e.NewTextValue; };

                        settlingAgentNameEntry.EntryText = string.IsNullOrEmpty(settlingAgentName) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.SettlingAgentContactName : "") : settlingAgentName;
                        settlingAgentNameEntry.Entry.TextChanged += (s, e) => { settlingAgentName = e.NewTextValue; };

                        settlingAgentPhoneEntry.EntryText = string.IsNullOrEmpty(settlingAgentPhone) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.SettlingAgentContactPhone : "") : settlingAgentPhone;
                        settlingAgentPhoneEntry.Entry.TextChanged += (s, e) => { settlingAgentPhone = e.NewTextValue; };
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresLivestockExtras)
                        {
                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(new Label
                            {
                                Text = "Livestock Extras (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            // The livestock fields chain in display order, from tail tag to
                            // settling agent phone.
                            picTailTagEntry.Entry.Next = settlingAgentEntry.Entry;
                            settlingAgentEntry.Entry.Next = settlingAgentNameEntry.Entry;
                            settlingAgentNameEntry.Entry.Next = settlingAgentPhoneEntry.Entry;

                            layout.Children.Add(picTailTagEntry);
                            layout.Children.Add(settlingAgentEntry);
                            layout.Children.Add(settlingAgentNameEntry);
                            layout.Children.Add(settlingAgentPhoneEntry);
                        }

                        // Prefilled and wired whether or not the membership section is shown.
                        membershipIdEntry.EntryText = string.IsNullOrEmpty(membershipId) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.ExternalMembershipID : "") : membershipId;
                        membershipIdEntry.Entry.TextChanged += (s, e) => { membershipId = e.NewTextValue; };
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresMembershipID)
                        {
                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(new Label
                            {
                                Text = "External Membership (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            if (!string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpMembershipExplanation))
                            {
                                layout.Children.Add(new Label
                                {
                                    Text = getApprovedData.AuctionApproval.SignUpMembershipExplanation,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                            }

                            layout.Children.Add(membershipIdEntry);
                        }

                        // The shooter and collector pickers each get two handlers: one saves the
                        // index, and one moves focus, from shooter to collector and from collector
                        // to gun club.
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

                        shooterPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            collectorPicker.Picker.Focus();
                        };

                        gunClubNameEntry.EntryText = string.IsNullOrEmpty(gunClubName) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.FirearmsGunClub : "") : gunClubName;
                        gunClubNameEntry.Entry.TextChanged += (s, e) => { gunClubName = e.NewTextValue; };

                        collectorPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            gunClubNameEntry.Entry.Focus();
                        };

                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresFirearmsDetails)
                        {
                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(new Label
                            {
                                Text = "Firearms Information (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            // The items are fixed as Not Specified, Yes, No, so picker indexes 0,
                            // 1 and 2 map to the values -1, 1 and 0, provided the list yields its
                            // keys in insertion order.
                            shooterList.Add("Not Specified", -1);
                            shooterList.Add("Yes", 1);
                            shooterList.Add("No", 0);

                            if (shooterList.Count > 0)
                            {
                                foreach (string listItem in shooterList.Keys)
                                {
                                    shooterPicker.Picker.Items.Add(listItem);
                                }
                            }

                            layout.Children.Add(shooterPicker);

                            // Same three items and values as the shooter list.
                            collectorList.Add("Not Specified", -1);
                            collectorList.Add("Yes", 1);
                            collectorList.Add("No", 0);

                            if (collectorList.Count > 0)
                            {
                                foreach (string listItem in collectorList.Keys)
                                {
                                    collectorPicker.Picker.Items.Add(listItem);
                                }
                            }

                            layout.Children.Add(collectorPicker);
                            layout.Children.Add(gunClubNameEntry);

                        }

                        // Prefilled and wired whether or not the licence section is shown.
                        fflPalEntry.EntryText = string.IsNullOrEmpty(fflPal) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.FFLPALLicense : "") : fflPal;
                        fflPalEntry.Entry.TextChanged += (s, e) => { fflPal = e.NewTextValue; };

                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresFFLPAL)
                        {
                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(new Label
                            {
                                Text = "FFL / PAL License (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            layout.Children.Add(new Label
                            {
                                Text = "A firearms license is required in order to participate in this auction. Please your enter your FFL / PAL license number below.",
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            layout.Children.Add(fflPalEntry);

                            if (!string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpFFLMessage))
                            {

                                layout.Children.Add(new Label
                                {
                                    Text = "Additional FFL/ PAL Instructions:",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                layout.Children.Add(new Label
                                {
                                    Text = getApprovedData.AuctionApproval.SignUpFFLMessage,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                            }
                        }

                        // The selected expiry date is kept in fflPalExpiryDate whether or not the
                        // expiry section is shown.
                        fflPalExpiryDatePicker.DatePicker.DateSelected += (s, e) => { fflPalExpiryDate = e.NewDate; };
                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresFFLPALExpiry)
                        {
                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(new Label
                            {
                                Text = "FFL / PAL License Expiry Date (Required)",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            layout.Children.Add(fflPalExpiryDatePicker);
                        }

                        // The index is saved as the user picks; the restore below runs before any
                        // items are added.
                        shippingPrefPicker.Picker.SelectedIndexChanged += (s, e) =>
                        {
                            shippingPrefIndex = shippingPrefPicker.Picker.SelectedIndex;
                        };

                        if (shippingPrefIndex > 0)
                        {
                            shippingPrefPicker.Picker.SelectedIndex = shippingPrefIndex;
                        }

                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresShippingPickUpOption)
                        {
                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(new Label
                            {
                                Text = "Shipping Preference" + (getApprovedData.AuctionApproval.SignUpShippingPickUpOptionIsOptional ? " (Optional)" : " (Required)"),
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            // Index 0 is "Not Specified" (mapped to -1), index 1 is pick-up (0)
                            // and index 2 is shipping (1).
                            shippingPrefList.Add("Not Specified", -1);
                            shippingPrefList.Add("I prefer to pick up my items.", 0);
                            shippingPrefList.Add("I prefer to have my items shipped to me.", 1);

                            if (shippingPrefList.Count > 0)
                            {
                                foreach (string listItem in shippingPrefList.Keys)
                                {
                                    shippingPrefPicker.Picker.Items.Add(listItem);
                                }
                            }

                            layout.Children.Add(shippingPrefPicker);
                        }

                        howHeardEntry.EntryText = string.IsNullOrEmpty(howHeard) ? (getApprovedData.Bidder != null ? getApprovedData.Bidder.HowHeardAboutAuction : "") : howHeard;
                        howHeardEntry.Entry.TextChanged += (s, e) => { howHeard = e.NewTextValue; };

                        if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresHowHeardAboutAuction)
                        {
                            layout.Children.Add(new Separator(50, 30));

                            // Inside this block SignUpRequiresHowHeardAboutAuction is true, so the
                            // suffix always reads " (Required)".
                            layout.Children.Add(new Label
                            {
                                Text = "How did you hear about our auction?" + (!getApprovedData.AuctionApproval.SignUpRequiresHowHeardAboutAuction ? " (Optional)" : " (Required)"),
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            layout.Children.Add(howHeardEntry);
                        }

                        

                        // The auctioneer's instructions are shown for every user who reaches the
                        // form, VIP or not, whenever the text is non-blank.
                        if (!string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpAdditionalInstructions))
                        {
                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(new Label
                            {
                                Text = "Additional Instructions from the Auctioneer",
                                FontAttributes = FontAttributes.Bold,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });

                            layout.Children.Add(new Label
                            {
                                Text = getApprovedData.AuctionApproval.SignUpAdditionalInstructions,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            });
                        }

                        // The three notification toggles are set from the bidder record when one
                        // exists, even when they are not added for VIPs.
                        if (getApprovedData.Bidder != null)
                        {
                            outbidEmail.radioButtonYes.IsChecked = getApprovedData.Bidder.EnableOutBidNotification;
                            outbidText.radioButtonYes.IsChecked = getApprovedData.Bidder.EnableOutbidSmsAlert;
                            reminderEmail.radioButtonYes.IsChecked = getApprovedData.Bidder.EnableAuctionSessionReminder;
                        }

                        // The three notification controls are added only for non-VIP users.
                        if (!getApprovedData.AuctionApproval.UserIsVIP)
                        {

                            layout.Children.Add(new Separator(50, 30));

                            layout.Children.Add(outbidEmail);
                            layout.Children.Add(outbidText);
                            layout.Children.Add(reminderEmail);
                        }

                        layout.Children.Add(new Separator(50, 30));

                        layout.Children.Add(new Label
                        {
                            Text = "Agreement",
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center
                        });

                        // The agreement switch comes before its explanatory labels and links.
                        layout.Children.Add(agreementSwitch);

                        layout.Children.Add(new Label
                        {
                            Text = "I accept the ",
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontSize = 16
                        });

                        Label userAgreementLabel = new Label
                        {
                            Text = "User Agreement & Privacy Policy",
                            TextColor = Color.FromHex("0000EE"),
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontSize = 16
                        };
                        // Tapping opens the terms page with null. The Terms & Conditions link
                        // below passes this auction's ID instead.
                        userAgreementLabel.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(async () => await Navigation.PushAsync(new TermsAndConditonsPage(null)))
                        });

                        layout.Children.Add(userAgreementLabel);

                        Label termsAndConditionslabel = new Label
                        {
                            Text = "Terms & Conditions",
                            TextColor = Color.FromHex("0000EE"),
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontSize = 16
                        };
                        termsAndConditionslabel.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(async () => await Navigation.PushAsync(new TermsAndConditonsPage(getApprovedData.AuctionApproval.AuctionID)))
                        });

                        layout.Children.Add(termsAndConditionslabel);

                        // The consent line has text only when payment details are required and the
                        // merchant type is not "Unspecified". Otherwise an empty label is still
                        // added to the layout.
                        layout.Children.Add(new Label
                        {
                            Text = getApprovedData.AuctionApproval.SignUpRequiresPaymentDetails && getApprovedData.AuctionApproval.MerchantTypeName != "Unspecified" ? "and I understand and agree to be charged for my purchases by " + getApprovedData.AuctionApproval.AuctioneerName + " which will appear on my credit card statement as '" + getApprovedData.AuctionApproval.MerchantStatementName + "'." : "",
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center
                        });
                        layout.Children.Add(submitButton);

                        layout.Children.Add(new Label
                        {
                            Text = "By submitting this form, you verify that the information is valid and true.",
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center
                        });

                        // Confirm_Clicked is subscribed only on the form branch, after every
                        // control and handler above exists, so the status pages have no submit
                        // action.
                        submitButton.Clicked += Confirm_Clicked;
                    }
                    else if (!string.IsNullOrWhiteSpace(getApprovedData.result))
                    {
                        // Each known result gets a fixed message. Any other non-blank value falls
                        // to the default case and shows ErrorView.
                        switch(getApprovedData.result)
                        {
                            case "Approved":
                                layout.Children.Add(new Label
                                {
                                    Text = "You're Already Approved For This Auction!",
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                layout.Children.Add(new Label
                                {
                                    Text = "You're already approved for this auction, no need to do it again!",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                layout.Children.Add(new Label
                                {
                                    Text = "Please sign in on Auction Day to Bid Live Online.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });
                                break;
                            case "Pending":
                                layout.Children.Add(new Label
                                {
                                    Text = "Auction Approval Pending...",
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                layout.Children.Add(new Label
                                {
                                    Text = "The auctioneer knows you want to bid, but they want to look over your details first...",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                layout.Children.Add(new Label
                                {
                                    Text = "The auctioneer will be looking over your details in the near future (usually within 24 hours), after looking over your information the auctioneer will either approve or deny you to bid in this auction.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                layout.Children.Add(new Label
                                {
                                    Text = "Once the auctioneer has made a decision about your approval you will be sent an email.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                layout.Children.Add(new Label
                                {
                                    Text = "Thank you for your patience.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                layout.Children.Add(new Label
                                {
                                    Text = "Further inquires into this approval process should be sent directly to the auctioneer.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                // Only the pending page repeats the auctioneer's additional
                                // instructions, and only when they are non-blank.
                                if (!string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpAdditionalInstructions))
                                {
                                    layout.Children.Add(new Label
                                    {
                                        Text = "Additional Instructions from the Auctioneer:",
                                        FontAttributes = FontAttributes.Bold,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    });

                                    layout.Children.Add(new Label
                                    {
                                        Text = getApprovedData.AuctionApproval.SignUpAdditionalInstructions,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        HorizontalOptions = LayoutOptions.Center
                                    });
                                }
                                break;
                            case "Denied":
                                layout.Children.Add(new Label
                                {
                                    Text = "Auction Approval Denied!",
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                layout.Children.Add(new Label
                                {
                                    Text = "The auctioneer has looked over your details and has decided to deny you from participating in this particular auction. The ability and decision to approve or deny a bidder is soley up to the auctioneer.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                layout.Children.Add(new Label
                                {
                                    Text = "Note that this denial is only for this specific auction.Your ability to bid in other auctions isn't impacted.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                layout.Children.Add(new Label
                                {
                                    Text = "For more information on the approval process for this auction and/or the reason you have been denied please contact the auctioneer directly.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                var blackBiddenContactAuctioneerLabel = new Label
                                {
                                    Text = "Contact Auctioneer",
                                    TextColor = Color.FromHex("0000EE"),
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                };

                                // Opens ContactAuctioneerPage with this auction's auctioneer name,
                                // auctioneer ID and auction ID; the last two arguments are null.
                                blackBiddenContactAuctioneerLabel.GestureRecognizers.Add(new TapGestureRecognizer
                                {
                                    Command = new Command(async () =>  await Navigation.PushAsync(new ContactAuctioneerPage(getApprovedData.AuctionApproval.AuctioneerName, getApprovedData.AuctionApproval.AuctioneerID, getApprovedData.AuctionApproval.AuctionID, null, null)))
                                });

                                layout.Children.Add(blackBiddenContactAuctioneerLabel);
                                break;
                            case "Blacklisted":
                                layout.Children.Add(new Label
                                {
                                    Text = "Auction Approval Denied!",
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                layout.Children.Add(new Label
                                {
                                    Text = "The auctioneer has decided to deny you from participating in all of their future auctions. The ability and decision to approve or deny a bidder is soley up to the auctioneer.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                layout.Children.Add(new Label
                                {
                                    Text = "Note that this denial is only for this specific auctioneer. Your ability to bid in other auctions from other auctioneers isn't impacted.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                layout.Children.Add(new Label
                                {
                                    Text = "For more information on the approval process for this auction and/or the reason you have been denied please contact the auctioneer directly.",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                });

                                var blackListedAuctionLabel = new Label
                                {
                                    Text = "Contact Auctioneer",
                                    TextColor = Color.FromHex("0000EE"),
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center
                                };

                                // Same contact link as the denied case, with the same arguments.
                                blackListedAuctionLabel.GestureRecognizers.Add(new TapGestureRecognizer
                                {
                                    Command = new Command(async () => await Navigation.PushAsync(new ContactAuctioneerPage(getApprovedData.AuctionApproval.AuctioneerName, getApprovedData.AuctionApproval.AuctioneerID, getApprovedData.AuctionApproval.AuctionID, null, null)))
                                });

                                layout.Children.Add(blackListedAuctionLabel);
                                break;
                            default:
                                // An unrecognised result shows ErrorView with this page passed to
                                // it.
                                layout.Children.Add(new ErrorView(this));
                                break;
                        }
                    }

                    // Content is replaced in one step once the layout is complete. It is wrapped
                    // in a ScrollView with 5 units of padding so that the long form can scroll.
                    Content = new ScrollView
                    {
                        Padding = new Thickness(5),
                        Content = layout
                    };
                    return;

                }
                else
                {
                    // Reached when the approval data or the location list is null. The user sees
                    // the generic error, and the page is then popped off the navigation stack.
                    await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                // Any exception during the build, including a failed salutation, suffix or ID type
                // lookup, is reported through App.GoogleAnalytics and shown as the generic error.
                // Unlike the null case, the page is not popped, so it keeps whatever content it
                // had before.
                App.GoogleAnalytics.SendException(ex);
                await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
            }
        }
    }
}
