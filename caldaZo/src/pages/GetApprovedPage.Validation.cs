/*
 * Checks the bidder approval form and, separately, turns the same form into the data to submit.
 * validateFields runs every rule rather than stopping at the first failure, so a single call
 * reports all problems at once as one newline-separated message. getSubmitData reads the same
 * entries, pickers and switches into a PutBidderPublic and returns its Bidder and PaymentMethod in
 * a dictionary. Both methods read the shared page state: getApprovedData with its AuctionApproval
 * flags, the control fields and the lookup dictionaries. The flags, UserIsVIP above all, decide
 * which sections each method touches. getSubmitData casts picker selections and slices text
 * without its own checks, so its reads assume the selections and lengths that validateFields
 * demands.
 */
using caldaZo.components.elements;
using caldaZo.components.views;
using caldaZo.library.models;
using caldaZo.library.utility;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace caldaZo.pages
{
    public partial class GetApprovedPage : ContentPageExtendedView
    {
        /// <summary>
        /// Returns (true, "") only when no rule fails. Otherwise valid is false and the string
        /// holds one line per failed rule, in the order the checks appear below. For example, an
        /// empty billing city and no phone number give "Billing city required.\nCell phone, home
        /// phone, or work phone required.\n".
        /// </summary>
        private (bool, string) validateFields()
        {
            bool valid = true;
            string validationErrors = "";

            // Name entries are checked only when a bidder record was loaded and it lacks a first
            // name, last name or email. A bidder with all three already set never sees these two
            // messages, and neither does one with no record at all.
            if (getApprovedData.Bidder != null)
            {
                // Any one of the three stored values being blank triggers both entry checks. The
                // email entry is not read here.
                if (string.IsNullOrWhiteSpace(getApprovedData.Bidder.FName) || 
                    string.IsNullOrWhiteSpace(getApprovedData.Bidder.LName) ||
                    string.IsNullOrWhiteSpace(getApprovedData.Bidder.Email))
                {
                    if (string.IsNullOrWhiteSpace(fNameEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "First name required.\n";
                    }

                    if (string.IsNullOrWhiteSpace(lNameEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "Last name required.\n";
                    }
                }
            }

            // A country counts as chosen only when something is selected and its Location has a
            // LocationID above zero. A list item with ID 0 or less therefore fails the same way as
            // an empty picker.
            if (billingCountryPicker.Picker.SelectedIndex == -1 ||
                ((Location)billingCountryPicker.Picker.SelectedItem).LocationID <= 0)
            {
                valid = false;
                validationErrors += "Billing country required.\n";
            }

            if (string.IsNullOrWhiteSpace(addressEntry.EntryText))
            {
                valid = false;
                validationErrors += "Billing address required.\n";
            }

            if (string.IsNullOrWhiteSpace(cityEntry.EntryText))
            {
                valid = false;
                validationErrors += "Billing city required.\n";
            }

            // The province rule is met by either source. A valid picker selection passes, and so
            // does non-blank free text in provinceEntry when the picker has none. The message
            // appears only when both are missing.
            if (billingProvincePicker.Picker.SelectedIndex == -1 ||
                ((Location)billingProvincePicker.Picker.SelectedItem).LocationID <= 0)
            {
                if (string.IsNullOrWhiteSpace(provinceEntry.EntryText))
                {
                    valid = false;
                    validationErrors += "Billing province/state required.\n";
                }
            }

            if (string.IsNullOrWhiteSpace(postalEntry.EntryText))
            {
                valid = false;
                validationErrors += "Billing postal code required.\n";
            }

            // The shipping block is skipped while the same-address switch is on. getSubmitData
            // then copies billing into shipping instead.
            if (!sameShippingAddressSwitch.IsToggled)
            {
                // Uses the same country rule as billing: no selection, or a LocationID of zero or
                // less, fails.
                if (shippingCountryPicker.Picker.SelectedIndex == -1 ||
                    ((Location)shippingCountryPicker.Picker.SelectedItem).LocationID <= 0)
                {
                    valid = false;
                    validationErrors += "Shipping country required.\n";
                }

                if (string.IsNullOrWhiteSpace(addressSEntry.Entry.Text))
                {
                    valid = false;
                    validationErrors += "Shipping address required.\n";
                }

                if (string.IsNullOrWhiteSpace(citySEntry.Entry.Text))
                {
                    valid = false;
                    validationErrors += "Shipping city required.\n";
                }

                // As with billing, free text in provinceSEntry satisfies the rule when no valid
                // shipping province is picked.
                if (shippingProvincePicker.Picker.SelectedIndex == -1 ||
                    ((Location)shippingProvincePicker.Picker.SelectedItem).LocationID <= 0)
                {
                    if (string.IsNullOrWhiteSpace(provinceSEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "Shipping province/state required.\n";
                    }   
                }

                if (string.IsNullOrWhiteSpace(postalSEntry.Entry.Text))
                {
                    valid = false;
                    validationErrors += "Shipping postal code required.\n";
                }
            }

            // One phone of any kind is enough. The error is added only when all three entries are
            // blank, and the fax is not considered.
            if (string.IsNullOrWhiteSpace(cellPhoneEntry.Entry.Text) &&
                string.IsNullOrWhiteSpace(homePhoneEntry.Entry.Text) &&
                string.IsNullOrWhiteSpace(workPhoneEntry.Entry.Text))
            {
                valid = false;
                validationErrors += "Cell phone, home phone, or work phone required.\n";
            }

            // VIP users skip every sign-up extra in this block. The spending limit below is
            // checked regardless of VIP status.
            if (!getApprovedData.AuctionApproval.UserIsVIP)
            {
                // Each of the four ID rules below is independent, so a partly filled ID section
                // can add up to four messages.
                if (getApprovedData.AuctionApproval.SignUpRequiresIDNumber)
                {
                    if (idTypePicker.Picker.SelectedIndex == -1)
                    {
                        valid = false;
                        validationErrors += "ID type required.\n";
                    }

                    if (string.IsNullOrWhiteSpace(idNumberEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "ID number required.\n";
                    }

                    if (idCountryPicker.Picker.SelectedIndex == -1 ||
                        ((Location)idCountryPicker.Picker.SelectedItem).LocationID <= 0)
                    {
                        valid = false;
                        validationErrors += "ID country required.\n";
                    }

                    // The ID province follows the same picker-or-text rule as the billing and
                    // shipping provinces.
                    if (idProvincePicker.Picker.SelectedIndex == -1 ||
                        ((Location)idProvincePicker.Picker.SelectedItem).LocationID <= 0)
                    {
                        if (string.IsNullOrWhiteSpace(idProvinceEntry.Entry.Text))
                        {
                            valid = false;
                            validationErrors += "ID province/state required.\n";
                        }
                    }
                }


                if (getApprovedData.AuctionApproval.SignUpRequiresBirthDate)
                {
                    // Rejects any date later than the current moment minus ten years. A date nine
                    // years back fails and one eleven years back passes. No other lower or upper
                    // bound is checked.
                    if (birthdateDatePicker.DatePicker.Date > DateTime.Now.AddYears(-10))
                    {
                        valid = false;
                        validationErrors += "Birthdate is invalid.\n";
                    }
                }

                if (getApprovedData.AuctionApproval.SignUpRequiresBankAccount)
                {
                    if (string.IsNullOrWhiteSpace(bankAccountEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "Bank account number required.\n";
                    }

                    if (string.IsNullOrWhiteSpace(bankNameEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "Bank name required.\n";
                    }

                    if (string.IsNullOrWhiteSpace(contactPersonEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "Bank contact person required.\n";
                    }

                    if (string.IsNullOrWhiteSpace(contactPhoneEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "Bank contact phone required.\n";
                    }
                }

                // Only the new-card path is checked. A picked saved card passes without further
                // entry checks.
                if (getApprovedData.AuctionApproval.SignUpRequiresPaymentDetails)
                {
                    // creditCardsList maps the picker's display text to a payment method ID, and
                    // an ID of 0 selects new-card entry. The lookup casts SelectedItem to string
                    // directly, with no guard for an empty picker.
                    if (creditCardsList[(string)creditCardPicker.Picker.SelectedItem] == 0)
                    {
                        if (string.IsNullOrWhiteSpace(newCardNumberEntry.Entry.Text))
                        {
                            valid = false;
                            validationErrors += "Credit card number required.\n";
                        }

                        // Needs at least five characters because getSubmitData reads the month
                        // from positions 0–1 and the year from positions 3–4. The digits
                        // themselves are not checked here.
                        if (string.IsNullOrWhiteSpace(newCardExpiryEntry.Entry.Text) ||
                            newCardExpiryEntry.Entry.Text.Length < 5)
                        {
                            valid = false;
                            validationErrors += "Credit card expiry required or invalid.\n";
                        }

                        if (string.IsNullOrWhiteSpace(newCardCvvEntry.Entry.Text))
                        {
                            valid = false;
                            validationErrors += "Credit card CVV/CVC required.\n";
                        }

                        if (string.IsNullOrWhiteSpace(newCardNameEntry.Entry.Text))
                        {
                            valid = false;
                            validationErrors += "Credit card name required.\n";
                        }
                    }
                }

                if (getApprovedData.AuctionApproval.SignUpRequiresReference)
                {
                    if (string.IsNullOrWhiteSpace(referencesEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "References required.\n";
                    }

                    // The references agreement switch is required only when the agreement text is
                    // non-blank, the same condition under which there is something to agree to.
                    if (!string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpShowReferencesRequiredAgreement))
                    {
                        if (!referenceAgreementSwitch.CustomSwitch.IsToggled)
                        {
                            valid = false;
                            validationErrors += "You must agree to the 'References' agreement terms.\n";
                        }
                    }
                }

                if (getApprovedData.AuctionApproval.SignUpRequiresReferralRepresentative)
                {
                    if (string.IsNullOrWhiteSpace(referralRepEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "Referral Representative is required.\n";
                    }
                }

                // A selection is required only when all three conditions hold: the field is
                // required, it is not marked optional, and there is at least one method to pick.
                // With an empty list no error is raised.
                if (getApprovedData.AuctionApproval.SignUpRequiresPreferredPaymentType &&
                    !getApprovedData.AuctionApproval.SignUpPreferredPaymentTypeIsOptional &&
                    getApprovedData.AuctionApproval.PreferredPaymentMethods.Count > 0)
                {
                    // Tests SelectedIndex < 0, which also covers the -1 of an empty picker.
                    if (preferredPaymentPicker.Picker.SelectedIndex < 0)
                    {
                        valid = false;
                        validationErrors += "Preferred payment required.\n";
                    }
                }
            }

            if (getApprovedData.AuctionApproval.EnableSpendingLimit)
            {
                // Must be non-blank and parse as a decimal. A value of zero or less passes here,
                // and getSubmitData turns it into null.
                if (string.IsNullOrWhiteSpace(spendingLimitEntry.Entry.Text) ||
                    !decimal.TryParse(spendingLimitEntry.Entry.Text, out _))
                {
                    valid = false;
                    validationErrors += "Spending limit required or invalid.\n";
                }
            }

            // A second non-VIP block, placed after the spending limit. It follows the same VIP
            // skip as the one above.
            if (!getApprovedData.AuctionApproval.UserIsVIP)
            {
                // All four livestock fields are required together whenever the flag is set.
                if (getApprovedData.AuctionApproval.SignUpRequiresLivestockExtras)
                {
                    if (string.IsNullOrWhiteSpace(picTailTagEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "PIC/Tail tag number required.\n";
                    }

                    if (string.IsNullOrWhiteSpace(settlingAgentEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "Settling agent required.\n";
                    }

                    if (string.IsNullOrWhiteSpace(settlingAgentNameEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "Settling agent name required.\n";
                    }

                    if (string.IsNullOrWhiteSpace(settlingAgentPhoneEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "Settling agent phone required.\n";
                    }
                }

                if (getApprovedData.AuctionApproval.SignUpRequiresMembershipID)
                {
                    if (string.IsNullOrWhiteSpace(membershipIdEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "Membership ID required.\n";
                    }
                }

                if (getApprovedData.AuctionApproval.SignUpRequiresFFLPAL)
                {
                    if (string.IsNullOrWhiteSpace(fflPalEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "FFL / PAL License required.\n";
                    }
                }

                if (getApprovedData.AuctionApproval.SignUpRequiresFFLPALExpiry)
                {
                    // Fails when the picked date is at or before one day before the current
                    // moment. For a date picked at midnight, today or later passes and yesterday
                    // or earlier fails.
                    if (DateTime.Compare(fflPalExpiryDatePicker.DatePicker.Date, DateTime.Now.AddDays(-1)) <= 0)
                    {
                        valid = false;
                        validationErrors += "FFL / PAL License Expiry Invalid.\n";
                    }
                }

                // Required only when the option is enabled and not marked optional. getSubmitData
                // still sends a chosen value when it is optional.
                if (getApprovedData.AuctionApproval.SignUpRequiresShippingPickUpOption &&
                    !getApprovedData.AuctionApproval.SignUpShippingPickUpOptionIsOptional)
                {
                    if (shippingPrefPicker.Picker.SelectedIndex == -1)
                    {
                        valid = false;
                        validationErrors += "Shipping preferrence required.\n";
                    }
                }

                if (getApprovedData.AuctionApproval.SignUpRequiresHowHeardAboutAuction)
                {
                    if (string.IsNullOrWhiteSpace(howHeardEntry.Entry.Text))
                    {
                        valid = false;
                        validationErrors += "'How did you hear about our auction?' is required.\n";
                    }
                }
            }

            // The terms agreement applies to every user, VIP or not.
            if (!agreementSwitch.IsToggled)
            {
                valid = false;
                validationErrors += "You must agree to the terms & conditions.\n";
            }

            // Each of the three subscription questions is a Yes/No pair, and leaving both buttons
            // unchecked counts as unanswered. VIP users skip this.
            if (!getApprovedData.AuctionApproval.UserIsVIP)
            {
                if (!outbidEmail.radioButtonYes.IsChecked && !outbidEmail.radioButtonNo.IsChecked)
                {
                    valid = false;
                    validationErrors += "You must select 'Yes' or 'No' for the outbid email subscription option.\n";
                }

                if (!outbidText.radioButtonYes.IsChecked && !outbidText.radioButtonNo.IsChecked)
                {
                    valid = false;
                    validationErrors += "You must select 'Yes' or 'No' for the outbid text message subscription option.\n";
                }

                if (!reminderEmail.radioButtonYes.IsChecked && !reminderEmail.radioButtonNo.IsChecked)
                {
                    valid = false;
                    validationErrors += "You must select 'Yes' or 'No' for the Auction Reminder email subscription option.\n";
                }
            }

            return (valid, validationErrors);
        }

        /// <summary>
        /// Builds the payload from the current control values. The dictionary keys "Bidder" and
        /// "PaymentMethod" hold the two parts of the PutBidderPublic built here. Apart from the
        /// spending limit and firearms answers, most fields are copied as raw entry text.
        /// </summary>
        private Dictionary<string, object> getSubmitData()
        {
            var submitData = new Dictionary<string, object>();
            // Starts from the loaded bidder when one exists, so fields not set below keep their
            // loaded values. Otherwise it starts from a new BidderPublic.
            var putBidderPublic = new library.models.pub.PutBidderPublic
            {
                Bidder = (getApprovedData.Bidder != null) ? getApprovedData.Bidder : new library.models.pub.BidderPublic()
            };

            if (getApprovedData.Bidder != null)
            {
                // Entry names are copied when the stored first or last name is blank. Unlike
                // validation, a missing Email alone does not trigger the copy.
                if (string.IsNullOrWhiteSpace(getApprovedData.Bidder.FName) || string.IsNullOrWhiteSpace(getApprovedData.Bidder.LName))
                {
                    putBidderPublic.Bidder.FName = fNameEntry.Entry.Text;
                    putBidderPublic.Bidder.LName = lNameEntry.Entry.Text;
                }
            }
            if (!getApprovedData.AuctionApproval.UserIsVIP)
            {
                // Company details are sent when required, but validateFields has no rule for them,
                // so they may be blank.
                if (getApprovedData.AuctionApproval.SignUpRequiresCompanyDetails)
                {
                    putBidderPublic.Bidder.CompanyName = companyNameEntry.EntryText;
                    putBidderPublic.Bidder.CompanyTaxNumber = taxNumberEntry.EntryText;
                }
            }
            // Casts the selection without a check, relying on a country having been selected.
            putBidderPublic.Bidder.BillingCountryLocationID = ((Location)billingCountryPicker.Picker.SelectedItem).LocationID;
            putBidderPublic.Bidder.BillingCountry = ((Location)billingCountryPicker.Picker.SelectedItem).Name;
            putBidderPublic.Bidder.BillingAddress = addressEntry.EntryText;
            putBidderPublic.Bidder.BillingCity = cityEntry.EntryText;
            // Which province source is sent depends on the picker's visibility, not on which of
            // the two sources satisfied validation. When the picker is hidden, the free text is
            // sent and the location ID is cleared to null.
            if (billingProvincePicker.IsVisible)
            {
                putBidderPublic.Bidder.BillingProvince = ((Location)billingProvincePicker.Picker.SelectedItem).Name;
                putBidderPublic.Bidder.BillingProvinceLocationID = ((Location)billingProvincePicker.Picker.SelectedItem).LocationID;
            }
            else
            {
                putBidderPublic.Bidder.BillingProvince = provinceEntry.EntryText;
                putBidderPublic.Bidder.BillingProvinceLocationID = null;
            }
            putBidderPublic.Bidder.BillingPostalCode = postalEntry.EntryText;
            // With the switch on, every shipping field is copied from the billing values set
            // above, so the billing assignments must come first. The flag is set to true only
            // here; the else branch does not assign it.
            if (sameShippingAddressSwitch.IsToggled)
            {
                putBidderPublic.Bidder.ShippingCountry = putBidderPublic.Bidder.BillingCountry;
                putBidderPublic.Bidder.ShippingCountryLocationID = putBidderPublic.Bidder.BillingCountryLocationID;
                putBidderPublic.Bidder.ShippingAddress = putBidderPublic.Bidder.BillingAddress;
                putBidderPublic.Bidder.ShippingCity = putBidderPublic.Bidder.BillingCity;
                putBidderPublic.Bidder.ShippingProvince = putBidderPublic.Bidder.BillingProvince;
                putBidderPublic.Bidder.ShippingProvinceLocationID = putBidderPublic.Bidder.BillingProvinceLocationID;
                putBidderPublic.Bidder.ShippingPostalCode = putBidderPublic.Bidder.BillingPostalCode;
                putBidderPublic.Bidder.IsSameAddressForBillingAndShipping = true;
            }
            else
            {
                putBidderPublic.Bidder.ShippingCountry = ((Location) shippingCountryPicker.Picker.SelectedItem).Name;
                putBidderPublic.Bidder.ShippingCountryLocationID = ((Location) shippingCountryPicker.Picker.SelectedItem).LocationID;
                putBidderPublic.Bidder.ShippingAddress = addressSEntry.Entry.Text;
                putBidderPublic.Bidder.ShippingCity = citySEntry.Entry.Text;
                // Mirrors the billing rule: a visible picker supplies name and ID, otherwise the
                // free text is sent with a null ID.
                if (shippingProvincePicker.IsVisible)
                {
                    putBidderPublic.Bidder.ShippingProvince = ((Location) shippingProvincePicker.Picker.SelectedItem).Name;
                    putBidderPublic.Bidder.ShippingProvinceLocationID = ((Location)shippingProvincePicker.Picker.SelectedItem).LocationID;
                }
                else
                {
                    putBidderPublic.Bidder.ShippingProvince = provinceSEntry.Entry.Text;
                    putBidderPublic.Bidder.ShippingProvinceLocationID = null;
                }
                putBidderPublic.Bidder.ShippingPostalCode = postalSEntry.Entry.Text;
            }
            putBidderPublic.Bidder.CellPhone = cellPhoneEntry.Entry.Text;
            putBidderPublic.Bidder.HomePhone = homePhoneEntry.Entry.Text;
            putBidderPublic.Bidder.WorkPhone = workPhoneEntry.Entry.Text;
            putBidderPublic.Bidder.Fax = faxEntry.Entry.Text;
            if (!getApprovedData.AuctionApproval.UserIsVIP)
            {
                if (getApprovedData.AuctionApproval.SignUpRequiresIDNumber)
                {
                    // The ID type is sent as the selected item's ToString text.
                    putBidderPublic.Bidder.IDType = idTypePicker.Picker.SelectedItem.ToString();
                    putBidderPublic.Bidder.IDNumber = idNumberEntry.Entry.Text;
                    putBidderPublic.Bidder.IDCountry = ((Location)idCountryPicker.Picker.SelectedItem).Name;
                    putBidderPublic.Bidder.IDCountryLocationID = ((Location)idCountryPicker.Picker.SelectedItem).LocationID;
                    // Unlike billing and shipping, the ID province source is chosen by whether the
                    // picker has any selected item, not by visibility. With no selection, the text
                    // entry and a null ID are used.
                    putBidderPublic.Bidder.IDProvince = idProvincePicker.Picker.SelectedItem != null ? 
                        ((Location)idProvincePicker.Picker.SelectedItem).Name : idProvinceEntry.Entry.Text;
                    putBidderPublic.Bidder.IDProvinceLocationID = idProvincePicker.Picker.SelectedItem != null ?
                        ((Location)idProvincePicker.Picker.SelectedItem).LocationID : (int?) null;
                }

                if (getApprovedData.AuctionApproval.SignUpRequiresBirthDate)
                {
                    putBidderPublic.Bidder.BirthDate = birthdateDatePicker.DatePicker.Date;
                }

                if (getApprovedData.AuctionApproval.SignUpRequiresBankAccount)
                {
                    putBidderPublic.Bidder.BankName = bankNameEntry.Entry.Text;
                    putBidderPublic.Bidder.BankAccountNumber = bankAccountEntry.Entry.Text;
                    putBidderPublic.Bidder.BankContactName = contactPersonEntry.Entry.Text;
                    putBidderPublic.Bidder.BankContactPhone = contactPhoneEntry.Entry.Text;
                }

                // The card choice is sent before the new-card branch. A saved card sends only its
                // ID, while ID 0 also sends the new card's details.
                if (getApprovedData.AuctionApproval.SignUpRequiresPaymentDetails)
                {
                    putBidderPublic.PaymentMethod.RegistrantPaymentMethodID = creditCardsList[creditCardPicker.Picker.SelectedItem.ToString()];
                    if (creditCardsList[(string)creditCardPicker.Picker.SelectedItem] == 0)
                    {
                        putBidderPublic.PaymentMethod.CreditCardNumber = newCardNumberEntry.Entry.Text;
                        // Takes the first two and the fourth and fifth characters of the expiry
                        // text. For example, "12/34" gives month 12 and year 34. Convert.ToInt32
                        // throws if either slice is not numeric.
                        putBidderPublic.PaymentMethod.ExpiryMonth = Convert.ToInt32(newCardExpiryEntry.Entry.Text.Substring(0, 2));
                        putBidderPublic.PaymentMethod.ExpiryYear = Convert.ToInt32(newCardExpiryEntry.Entry.Text.Substring(3, 2));
                        putBidderPublic.PaymentMethod.Cvc = newCardCvvEntry.Entry.Text;
                        putBidderPublic.PaymentMethod.FullName = newCardNameEntry.Entry.Text;
                        putBidderPublic.PaymentMethod.PaymentMethodName = Util.GetCreditCardType(newCardNumberEntry.Entry.Text);
                        // The new card's address fields reuse the billing values set earlier in
                        // this method.
                        putBidderPublic.PaymentMethod.Address = putBidderPublic.Bidder.BillingAddress;
                        putBidderPublic.PaymentMethod.City = putBidderPublic.Bidder.BillingCity;
                        putBidderPublic.PaymentMethod.Country = putBidderPublic.Bidder.BillingCountry;
                        putBidderPublic.PaymentMethod.PostalCode = putBidderPublic.Bidder.BillingPostalCode;
                        putBidderPublic.PaymentMethod.Province = putBidderPublic.Bidder.BillingProvince;
                    }
                }

                if (getApprovedData.AuctionApproval.SignUpRequiresReference)
                {
                    putBidderPublic.Bidder.Reference = referencesEntry.Entry.Text;
                }

                // Unlike validation, this ignores the optional flag. If nothing is picked, null is
                // sent; otherwise the ID is looked up in preferredPaymentList by the item's text.
                if (getApprovedData.AuctionApproval.SignUpRequiresPreferredPaymentType &&
                    getApprovedData.AuctionApproval.PreferredPaymentMethods.Count > 0)
                {
                    putBidderPublic.Bidder.PreferredPaymentMethodID =
                        preferredPaymentPicker.Picker.SelectedItem != null
                            ? preferredPaymentList[preferredPaymentPicker.Picker.SelectedItem.ToString()]
                            : (int?) null;
                }

                if (getApprovedData.AuctionApproval.SignUpRequiresReferralRepresentative)
                {
                    putBidderPublic.Bidder.ReferralRepresentative = referralRepEntry.Entry.Text;
                }
            }

            // Runs for VIP users too, matching the spending-limit rule in validateFields.
            if (getApprovedData.AuctionApproval.EnableSpendingLimit)
            {
                // Parses the text twice. Zero or a negative amount becomes null, so "0" sends no
                // limit and "250" sends 250.
                putBidderPublic.Bidder.SpendingLimit = Convert.ToDecimal(spendingLimitEntry.Entry.Text) > 0
                    ? Convert.ToDecimal(spendingLimitEntry.Entry.Text)
                    : (decimal?) null;
            }

            // The remaining non-VIP fields, set after the spending limit to match the order in
            // validateFields.
            if (!getApprovedData.AuctionApproval.UserIsVIP)
            {
                if (getApprovedData.AuctionApproval.SignUpRequiresLivestockExtras)
                {
                    putBidderPublic.Bidder.PICTailTagNumber = picTailTagEntry.Entry.Text;
                    putBidderPublic.Bidder.SettlingAgent = settlingAgentEntry.Entry.Text;
                    putBidderPublic.Bidder.SettlingAgentContactName = settlingAgentNameEntry.Entry.Text;
                    putBidderPublic.Bidder.SettlingAgentContactPhone = settlingAgentPhoneEntry.Entry.Text;
                }

                // The membership ID is sent whenever an explanation text exists or
                // SignUpRequiresMembershipID is set, so it can be sent even when validation never
                // required it.
                if (getApprovedData.AuctionApproval.SignUpRequiresMembershipID ||
                    !string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpMembershipExplanation))
                {
                    putBidderPublic.Bidder.ExternalMembershipID = membershipIdEntry.Entry.Text;
                }

                // Firearms answers have no validation rule. Each list maps the picked text to an
                // int where -1 means unanswered and gives null. Any other value goes through
                // Convert.ToBoolean, so 0 becomes false and nonzero becomes true.
                if (getApprovedData.AuctionApproval.SignUpRequiresFirearmsDetails)
                {
                    putBidderPublic.Bidder.FirearmsShooter = (shooterPicker.Picker.SelectedItem != null && 
                                                              shooterList[shooterPicker.Picker.SelectedItem.ToString()] != -1) ?
                        Convert.ToBoolean(shooterList[shooterPicker.Picker.SelectedItem.ToString()]) : (bool?)null;

                    putBidderPublic.Bidder.FirearmsCollector = (collectorPicker.Picker.SelectedItem != null &&
                                                                collectorList[collectorPicker.Picker.SelectedItem.ToString()] != -1) ?
                        Convert.ToBoolean(collectorList[collectorPicker.Picker.SelectedItem.ToString()]) : (bool?)null;

                    putBidderPublic.Bidder.FirearmsGunClub = gunClubNameEntry.Entry.Text;
                }

                if (getApprovedData.AuctionApproval.SignUpRequiresFFLPAL)
                {
                    putBidderPublic.Bidder.FFLPALLicense = fflPalEntry.Entry.Text;
                }

                if (getApprovedData.AuctionApproval.SignUpRequiresFFLPALExpiry)
                {
                    putBidderPublic.Bidder.FFLPALLicenseExpiry = fflPalExpiryDatePicker.DatePicker.Date;
                }

                if (getApprovedData.AuctionApproval.SignUpRequiresShippingPickUpOption)
                {
                    // Uses the same int-to-bool mapping as the firearms answers: -1 or no
                    // selection gives null, 0 gives false, and any other value gives true.
                    putBidderPublic.Bidder.ShippingPreference = (shippingPrefPicker.Picker.SelectedItem != null && 
                                                                 shippingPrefList[shippingPrefPicker.Picker.SelectedItem.ToString()] != -1) ?
                        Convert.ToBoolean(shippingPrefList[shippingPrefPicker.Picker.SelectedItem.ToString()]) : (bool?)null;

                }

                if (getApprovedData.AuctionApproval.SignUpRequiresHowHeardAboutAuction)
                {
                    putBidderPublic.Bidder.HowHeardAboutAuction = howHeardEntry.Entry.Text;
                }

                // Only the "Yes" buttons are read. An unchecked Yes is sent as false, which
                // validation guarantees means "No" was picked.
                putBidderPublic.Bidder.EnableOutBidNotification = outbidEmail.radioButtonYes.IsChecked;
                putBidderPublic.Bidder.EnableOutbidSmsAlert = outbidText.radioButtonYes.IsChecked;
                putBidderPublic.Bidder.EnableAuctionSessionReminder = reminderEmail.radioButtonYes.IsChecked;
            }

            // Both parts are added under fixed keys. The PaymentMethod entry holds whatever
            // PutBidderPublic provides even when payment details were not required.
            submitData.Add("Bidder", putBidderPublic.Bidder);
            submitData.Add("PaymentMethod", putBidderPublic.PaymentMethod);

            return submitData;
        }
    }
}
