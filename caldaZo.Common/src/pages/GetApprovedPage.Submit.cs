/*
 * Validates and submits the auction approval form. Confirm_Clicked disables the submit button and
 * runs validateFields; if anything fails, it shows every collected problem in one alert. Otherwise
 * it builds the request body with getSubmitData and sends it as a PUT to the approval endpoint for
 * the current auction. Both helpers read the same shared state: the getApprovedData settings,
 * which decide which optional sections are checked and sent, and the page's entries, pickers and
 * switches. A successful response is logged to analytics, parsed and handed to the success
 * handler; any other response body goes to the failure handler.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using caldaZo.Common.components.views;
using caldaZo.Common.library.logic;
using caldaZo.Common.library.models;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.library.utility;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Location = caldaZo.Common.library.models.Location;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace caldaZo.Common.pages
{
    public partial class GetApprovedPage : ContentPageExtendedView
    {

        /// <summary>
        /// Event handler for the submit button, declared async void as event handlers must be, so
        /// exceptions thrown after an await are not returned to the caller. The steps are ordered
        /// so that no request is sent unless validation passes, and the auction ID in the URL and
        /// in the analytics event comes from the same getApprovedData.AuctionApproval.
        /// </summary>
        private async void Confirm_Clicked(object sender, System.EventArgs e)
        {
            // The button stays disabled across every await below, so repeated taps cannot start a
            // second validation or a second PUT while one is in progress.
            this.submitButton.IsEnabled = false;

            // Validate fields
            var (validationOutcome, validationMessage) = validateFields();

            // A failed check stops before any network call. The alert shows the accumulated
            // message, which holds one newline-terminated line per failed rule.
            if (!validationOutcome)
            {
                await DisplayAlert("Invalid Field(s)", validationMessage, AppResources.OkButtonText);
                // This early return skips the re-enable at the end of the method, so the button
                // has to be turned back on here or the form would stay locked.
                this.submitButton.IsEnabled = true;
                return;
            }

            // Send request to submit sign up form
            var response = await Api.SendRequestAsync(
                HttpMethod.Put,
                App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.GetApproved.Replace("{{auctionID}}", getApprovedData.AuctionApproval.AuctionID.ToString()),
                getSubmitData()
            );

            // The body is only parsed as GetApprovedSubmitResultObject for a 2xx status. Error
            // bodies may have a different shape, so they are passed on as a raw string.
            if (response.IsSuccessStatusCode)
            {
                // Analytics - User Got Approved.
                App.GoogleAnalytics.SendEvent("User Got Approved", new Dictionary<string, string> { { "AuctionID", getApprovedData.AuctionApproval.AuctionID.ToString() }, { "Username", Settings.LoginUsername } });

                // handleSuccessSubmitResponse is called without await, so the button is re-enabled
                // right after it is called and not after anything it may start asynchronously has
                // finished.
                var result = JsonConvert.DeserializeObject<GetApprovedSubmitResultObject>(await response.Content.ReadAsStringAsync());

                // Handle successful submit response
                handleSuccessSubmitResponse(result);

            }
            else
            {
                // The raw error body is read as text and passed on unparsed, leaving its
                // interpretation to handleFailSubmitResponse.
                string responseMessage = await response.Content.ReadAsStringAsync();

                // Handle unsuccessful submit response
                await handleFailSubmitResponse(responseMessage);
            }

            // This point is reached after both the success and the failure branch, so the user can
            // resubmit after any server reply.
            this.submitButton.IsEnabled = true;
        }


        #region Helpers

        /// <summary>
        /// Runs every rule without stopping at the first failure, so the user sees all problems at
        /// once. Returns (false, lines) when any rule fails and (true, "") when all pass. Most
        /// optional sections are checked only when the user is not VIP and the matching
        /// SignUpRequires flag is set. The address, phone, spending limit and terms-agreement
        /// checks ignore VIP status.
        /// </summary>
        private (bool, string) validateFields()
        {
            // Starts true and can only be set to false, so one failed rule marks the whole form
            // invalid no matter what later rules find.
            var result = true;
            // Each failed rule appends its own line ending in a newline, so two failures give two
            // lines in the alert.
            var message = "";

            // The name entries are checked only for an existing bidder whose stored first name,
            // last name or email is blank. When Bidder is null, no name is required here.
            if (this.getApprovedData.Bidder != null)
            {
                // A blank stored email alone is enough to trigger the name checks, but only the
                // first-name and last-name entries are then required.
                if (string.IsNullOrWhiteSpace(this.getApprovedData.Bidder.FName) || string.IsNullOrWhiteSpace(this.getApprovedData.Bidder.LName) || string.IsNullOrWhiteSpace(this.getApprovedData.Bidder.Email))
                {
                    if (string.IsNullOrWhiteSpace(this.fNameEntry.Entry.Text))
                    {
                        result = false;
                        message += "First name required.\n";
                    }

                    if (string.IsNullOrWhiteSpace(this.lNameEntry.Entry.Text))
                    {
                        result = false;
                        message += "Last name required.\n";
                    }
                }
            }

            // Billing
            if (this.billingCountryPicker.Picker.SelectedIndex == -1 || ((Location)this.billingCountryPicker.Picker.SelectedItem).LocationID <= 0)
            {
                // The country counts as missing either when nothing is selected (index -1) or when
                // the selected Location has a LocationID of zero or less.
                result = false;
                message += "Billing country required.\n";
            }

            if (string.IsNullOrWhiteSpace(addressEntry.EntryText))
            {
                result = false;
                message += "Billing address required.\n";
            }

            // Uses EntryText, while the shipping fields further down read Entry.Text. The two
            // control kinds are read differently, so keep the matching accessor when moving
            // fields.
            if (string.IsNullOrWhiteSpace(cityEntry.EntryText))
            {
                result = false;
                message += "Billing city required.\n";
            }

            // Provience will be readonly text field if there are no listed provices for a country
            if (this.billingProvincePicker.Picker.SelectedIndex == -1 || ((Location)this.billingProvincePicker.Picker.SelectedItem).LocationID <= 0)
            {
                // The free-text province entry is only required when the picker has no usable
                // selection. A valid picker choice satisfies the rule even if the text entry is
                // empty.
                if (string.IsNullOrWhiteSpace(provinceEntry.EntryText))
                {
                    result = false;
                    message += "Billing province/state required.\n";
                }
            }

            if (string.IsNullOrWhiteSpace(this.postalEntry.EntryText))
            {
                result = false;
                message += "Billing postal code required.\n";
            }

            // Shipping
            if (!this.sameShippingAddressSwitch.IsToggled)
            {
                // Shipping fields are validated only when the same-as-billing switch is off. When
                // it is on, getSubmitData copies the billing values instead.
                if (this.shippingCountryPicker.Picker.SelectedIndex == -1 || ((Location)this.shippingCountryPicker.Picker.SelectedItem).LocationID <= 0)
                {
                    result = false;
                    message += "Shipping country required.\n";
                }

                if (string.IsNullOrWhiteSpace(this.addressSEntry.Entry.Text))
                {
                    result = false;
                    message += "Shipping address required.\n";
                }

                if (string.IsNullOrWhiteSpace(this.citySEntry.Entry.Text))
                {
                    result = false;
                    message += "Shipping city required.\n";
                }

                // Provience will be readonly text field if there are no listed provices for a country
                if (this.shippingProvincePicker.Picker.SelectedIndex == -1 || ((Location)this.shippingProvincePicker.Picker.SelectedItem).LocationID <= 0)
                {
                    // Same fallback as billing: a usable picker selection makes the shipping
                    // province text optional.
                    if (string.IsNullOrWhiteSpace(this.provinceSEntry.Entry.Text))
                    {
                        result = false;
                        message += "Shipping province/state required.\n";
                    }
                }

                if (string.IsNullOrWhiteSpace(this.postalSEntry.Entry.Text))
                {
                    result = false;
                    message += "Shipping postal code required.\n";
                }
            }

            // Only one phone number is needed. The rule fails only when cell, home and work phone
            // are all blank.
            if (string.IsNullOrWhiteSpace(this.cellPhoneEntry.Entry.Text) && string.IsNullOrWhiteSpace(this.homePhoneEntry.Entry.Text) && string.IsNullOrWhiteSpace(this.workPhoneEntry.Entry.Text))
            {
                result = false;
                message += "Cell phone, home phone, or work phone required.\n";
            }

            //***** OPTIONAL Required Fields validation - Only when registered via "Get Approved" and Not VIP*****//
            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresIDNumber)
            {
                // The ID type is checked by selection index only. The province check below has the
                // same picker-or-text fallback as the addresses.
                if (this.idTypePicker.Picker.SelectedIndex == -1)
                {
                    result = false;
                    message += "ID type required.\n";
                }

                if (string.IsNullOrWhiteSpace(this.idNumberEntry.Entry.Text))
                {
                    result = false;
                    message += "ID number required.\n";
                }

                if (this.idCountryPicker.Picker.SelectedIndex == -1 || ((Location)this.idCountryPicker.Picker.SelectedItem).LocationID <= 0)
                {
                    result = false;
                    message += "ID country required.\n";
                }

                if ((this.idProvincePicker.Picker.SelectedIndex == -1 || ((Location)this.idProvincePicker.Picker.SelectedItem).LocationID <= 0))
                {
                    if (string.IsNullOrWhiteSpace(this.idProvinceEntry.Entry.Text))
                    {
                        result = false;
                        message += "ID province/state required.\n";
                    }
                }
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresBirthDate)
            {
                // The birthdate must fall at least ten years before the current moment. For
                // example, a date nine years ago is later than Now minus ten years and fails,
                // while a date eleven years ago passes.
                if (this.birthdateDatePicker.DatePicker.Date > DateTime.Now.AddYears(-10))
                {
                    result = false;
                    message += "Birthdate is invalid.\n";
                }
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresBirthPlace && string.IsNullOrWhiteSpace(this.birthPlaceEntry.Entry.Text))
            {
                result = false;
                message += "Birth Place is required.\n";
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresBankAccount)
            {
                if (string.IsNullOrWhiteSpace(this.bankAccountEntry.Entry.Text))
                {
                    result = false;
                    message += "Bank account number required.\n";
                }

                if (string.IsNullOrWhiteSpace(this.bankNameEntry.Entry.Text))
                {
                    result = false;
                    message += "Bank name required.\n";
                }

                if (string.IsNullOrWhiteSpace(this.contactPersonEntry.Entry.Text))
                {
                    result = false;
                    message += "Bank contact person required.\n";
                }

                if (string.IsNullOrWhiteSpace(this.contactPhoneEntry.Entry.Text))
                {
                    result = false;
                    message += "Bank contact phone required.\n";
                }
            }

            // Card details are required only when the selected card maps to 0 in creditCardsList,
            // which getSubmitData also treats as "enter a new card". Any non-zero value is an
            // existing card ID, and those fields are not checked.
            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresPaymentDetails && creditCardsList[(string)this.creditCardPicker.Picker.SelectedItem] == default(int))
            {
                if (string.IsNullOrWhiteSpace(this.newCardNumberEntry.Entry.Text))
                {
                    result = false;
                    message += "Credit card number required.\n";
                }

                // The expiry is read as MM?YY. It must be at least five characters long,
                // characters 0-1 must parse as the month and characters 3-4 as the year, and the
                // character at index 2 is not checked. For example, "07/26" passes (7 and 26),
                // "7/26" fails the length check and "ab/26" fails the month parse. The
                // short-circuit order stops Substring from running on text that is too short.
                if (string.IsNullOrWhiteSpace(this.newCardExpiryEntry.Entry.Text) || (this.newCardExpiryEntry.Entry.Text.Length < 5) || !int.TryParse(this.newCardExpiryEntry.Entry.Text.Substring(0, 2), out _) || !int.TryParse(this.newCardExpiryEntry.Entry.Text.Substring(3, 2), out _))
                {
                    result = false;
                    message += "Credit card expiry required or invalid.\n";
                }

                if (string.IsNullOrWhiteSpace(this.newCardCvvEntry.Entry.Text))
                {
                    result = false;
                    message += "Credit card CVV/CVC required.\n";
                }

                if (string.IsNullOrWhiteSpace(this.newCardNameEntry.Entry.Text))
                {
                    result = false;
                    message += "Credit card name required.\n";
                }
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresReference)
            {
                if (string.IsNullOrWhiteSpace(this.referencesEntry.Entry.Text))
                {
                    result = false;
                    message += "References required.\n";
                }

                // The references agreement switch is only required when the auction supplies
                // non-blank agreement text for it.
                if (!string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpShowReferencesRequiredAgreement) && !this.referenceAgreementSwitch.CustomSwitch.IsToggled)
                {
                    result = false;
                    message += "You must agree to the 'References' agreement terms.\n";
                }
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresReferralRepresentative && string.IsNullOrWhiteSpace(this.referralRepEntry.Entry.Text))
            {
                result = false;
                message += "Referral Representative is required.\n";
            }

            // Preferred payment is required only if all of these hold: the user is not VIP, the
            // auction requires the field, the field is not marked optional, and at least one
            // payment method is offered. An empty method list turns the rule off even when the
            // field is required.
            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresPreferredPaymentType && !getApprovedData.AuctionApproval.SignUpPreferredPaymentTypeIsOptional && getApprovedData.AuctionApproval.PreferredPaymentMethods.Count > 0 && this.preferredPaymentPicker.Picker.SelectedIndex < 0)
            {
                result = false;
                message += "Preferred payment required.\n";
            }

            if (getApprovedData.AuctionApproval.EnableSpendingLimit)
            {
                // The first condition holds unless defaulting to a prior limit applies. That case
                // needs DefaultSpendingLimitToPrior to be set, a bidder with a last approved
                // limit, and no previous limit value.
                if (getApprovedData.AuctionApproval.DefaultSpendingLimitToPrior == false || getApprovedData.Bidder == null || getApprovedData.Bidder.HasLastApprovedAuctionSpendingLimit == false || getApprovedData.Bidder.PreviousBidderSpendingLimit != null)
                {
                    // Not using default spending 
                    if (!getApprovedData.AuctionApproval.SpendingLimitPrefill || !(getApprovedData.AuctionApproval.DefaultSpendingLimit <= Decimal.Zero) || getApprovedData.AuctionApproval.SpendingLimitAllowEdit)
                    {
                        // validate the data
                        if (string.IsNullOrWhiteSpace(this.spendingLimitEntry.Entry.Text))
                        {
                            result = false;
                            message += "Spending limit required.\n";
                        }
                    }
                }

                // The format check runs whenever any text is entered, even if the limit is not
                // required. This lets getSubmitData convert the text to a decimal. For example,
                // "1,500" or "abc" are reported here.
                if (!string.IsNullOrWhiteSpace(this.spendingLimitEntry.Entry.Text) && !decimal.TryParse(this.spendingLimitEntry.Entry.Text, out _))
                {
                    result = false;
                    message += "Spending limit is invalid.\n";
                }
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresLivestockExtras)
            {
                if (string.IsNullOrWhiteSpace(this.picTailTagEntry.Entry.Text))
                {
                    result = false;
                    message += "PIC/Tail tag number required.\n";
                }

                if (string.IsNullOrWhiteSpace(this.settlingAgentEntry.Entry.Text))
                {
                    result = false;
                    message += "Settling agent required.\n";
                }

                if (string.IsNullOrWhiteSpace(this.settlingAgentNameEntry.Entry.Text))
                {
                    result = false;
                    message += "Settling agent name required.\n";
                }

                if (string.IsNullOrWhiteSpace(this.settlingAgentPhoneEntry.Entry.Text))
                {
                    result = false;
                    message += "Settling agent phone required.\n";
                }
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresMembershipID && string.IsNullOrWhiteSpace(this.membershipIdEntry.Entry.Text))
            {
                result = false;
                message += "Membership ID required.\n";
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresFFLPAL && string.IsNullOrWhiteSpace(this.fflPalEntry.Entry.Text))
            {
                result = false;
                message += "FFL / PAL License required.\n";
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresFFLPALExpiry)
            {
                // The license expiry fails when it is at or before one day before the current
                // moment. A date from last week fails, while a date next month passes.
                if (DateTime.Compare(this.fflPalExpiryDatePicker.DatePicker.Date, DateTime.Now.AddDays(-1)) <= 0)
                {
                    result = false;
                    message += "FFL / PAL License Expiry Invalid.\n";
                }
            }

            // Like preferred payment, a shipping preference is only demanded when the field is
            // required and not marked optional. An unselected picker then gives index -1.
            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresShippingPickUpOption && !getApprovedData.AuctionApproval.SignUpShippingPickUpOptionIsOptional && this.shippingPrefPicker.Picker.SelectedIndex == -1)
            {
                result = false;
                message += "Shipping preferrence required.\n";
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresHowHeardAboutAuction && string.IsNullOrWhiteSpace(this.howHeardEntry.Entry.Text))
            {
                result = false;
                message += "'How did you hear about our auction?' is required.\n";
            }

            // Required Agreement
            if (!this.agreementSwitch.IsToggled)
            {
                // The terms agreement is checked for every user, VIP included, and is the only
                // consent that is not conditional.
                result = false;
                message += "You must agree to the terms & conditions.\n";
            }

            // Email, Text and Reminder Required
            if (!getApprovedData.AuctionApproval.UserIsVIP)
            {
                // Each subscription option is a yes/no pair. Leaving both buttons unchecked fails,
                // so the user must make an explicit choice instead of being given a default. VIP
                // users skip all three.
                if (this.outbidEmail.radioButtonYes.IsChecked == false && this.outbidEmail.radioButtonNo.IsChecked == false)
                {
                    result = false;
                    message += "You must select 'Yes' or 'No' for the outbid email subscription option.\n";
                }

                if (this.outbidText.radioButtonYes.IsChecked == false && this.outbidText.radioButtonNo.IsChecked == false)
                {
                    result = false;
                    message += "You must select 'Yes' or 'No' for the outbid text message subscription option.\n";
                }

                if (this.reminderEmail.radioButtonYes.IsChecked == false && this.reminderEmail.radioButtonNo.IsChecked == false)
                {
                    result = false;
                    message += "You must select 'Yes' or 'No' for the Auction Reminder email subscription option.\n";
                }
            }

            // The message keeps its trailing newline, and the alert shows it as is.
            return (result, message);
        }

        /// <summary>
        /// Maps the page controls to the two request parts, "Bidder" and "PaymentMethod". Each
        /// optional section is written only under the same VIP and SignUpRequires flags that
        /// validateFields checks, so the values read here have normally been validated first. It
        /// reads selected picker items and converts text directly, so it relies on validateFields
        /// having passed.
        /// </summary>
        private Dictionary<string, object> getSubmitData()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            // Bidder (Sign Up or Get Approved)
            PutBidderPublic bidderData = new PutBidderPublic();
            // An existing bidder is reused so that fields this form does not edit are sent back as
            // they were. Without one, a new BidderPublic is filled only from the form.
            bidderData.Bidder = this.getApprovedData.Bidder ?? new BidderPublic();

            if (this.getApprovedData.Bidder != null)
            {
                // The names are taken from the entries only when the stored first or last name is
                // blank. Otherwise the stored names are sent as they are and the entries are
                // ignored.
                if (string.IsNullOrWhiteSpace(this.getApprovedData.Bidder.FName) || string.IsNullOrWhiteSpace(this.getApprovedData.Bidder.LName))
                {
                    bidderData.Bidder.FName = this.fNameEntry.Entry.Text;
                    bidderData.Bidder.LName = this.lNameEntry.Entry.Text;
                }
            }

            // The company fields are only written when the auction requires them. validateFields
            // has no matching check, so they may be sent blank.
            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresCompanyDetails)
            {
                bidderData.Bidder.CompanyName = this.companyNameEntry.EntryText;
                bidderData.Bidder.CompanyTaxNumber = this.taxNumberEntry.EntryText;
            }

            // Billing
            bidderData.Bidder.BillingCountryLocationID = ((Location)this.billingCountryPicker.Picker.SelectedItem).LocationID;
            // The picker's SelectedItem is cast to Location to send both its ID and its display
            // name. validateFields has already rejected an empty selection or a LocationID of zero
            // or less.
            bidderData.Bidder.BillingCountry = ((Location)this.billingCountryPicker.Picker.SelectedItem).Name;
            bidderData.Bidder.BillingAddress = this.addressEntry.EntryText;
            bidderData.Bidder.BillingCity = this.cityEntry.EntryText;

            // If province list is available
            if (this.billingProvincePicker.IsVisible)
            {
                // Visibility, not the selection, decides which province source is used. When the
                // picker is shown, its Location supplies both name and ID. When it is hidden, the
                // text entry is sent with a null location ID.
                bidderData.Bidder.BillingProvince = ((Location)this.billingProvincePicker.Picker.SelectedItem).Name;
                bidderData.Bidder.BillingProvinceLocationID = ((Location)this.billingProvincePicker.Picker.SelectedItem).LocationID;
            }
            else
            {
                bidderData.Bidder.BillingProvince = this.provinceEntry.EntryText;
                bidderData.Bidder.BillingProvinceLocationID = null;
            }

            bidderData.Bidder.BillingPostalCode = this.postalEntry.EntryText;
            if (getApprovedData.AuctionApproval.SignUpRequiresShippingAddressType)
            {
                // The selected index itself is sent as the address type, so the order of the
                // picker items has to match the values the server expects.
                bidderData.Bidder.ShippingAddressType = this.addressTypePicker.Picker.SelectedIndex;
            }

            if (getApprovedData.AuctionApproval.SignUpRequiresCareOf)
            {
                bidderData.Bidder.BillingCareOf = this.bCareOfEntry.EntryText;
            }

            if (getApprovedData.AuctionApproval.SignUpRequiresMName)
            {
                bidderData.Bidder.MName = this.mNameEntry.EntryText;
            }

            // Shipping Info
            if (this.sameShippingAddressSwitch.IsToggled)
            {
                // With the switch on, every shipping field is copied from the billing values set
                // above. Billing must therefore be filled in before this block runs.
                bidderData.Bidder.ShippingCountry = bidderData.Bidder.BillingCountry;
                bidderData.Bidder.ShippingCountryLocationID = bidderData.Bidder.BillingCountryLocationID;
                bidderData.Bidder.ShippingAddress = bidderData.Bidder.BillingAddress;
                bidderData.Bidder.ShippingCity = bidderData.Bidder.BillingCity;
                bidderData.Bidder.ShippingProvince = bidderData.Bidder.BillingProvince;
                bidderData.Bidder.ShippingProvinceLocationID = bidderData.Bidder.BillingProvinceLocationID;
                bidderData.Bidder.ShippingPostalCode = bidderData.Bidder.BillingPostalCode;
                bidderData.Bidder.IsSameAddressForBillingAndShipping = true;

                if (getApprovedData.AuctionApproval.SignUpRequiresCareOf)
                {
                    bidderData.Bidder.ShippingCareOf = bidderData.Bidder.BillingCareOf;
                }
            }
            else
            {
                // With separate shipping, the province uses the same visibility rule as billing.
                // IsSameAddressForBillingAndShipping is not assigned in this branch.
                bidderData.Bidder.ShippingCountry = ((Location)this.shippingCountryPicker.Picker.SelectedItem).Name;
                bidderData.Bidder.ShippingCountryLocationID = ((Location)this.shippingCountryPicker.Picker.SelectedItem).LocationID;
                bidderData.Bidder.ShippingAddress = this.addressSEntry.Entry.Text;
                bidderData.Bidder.ShippingCity = this.citySEntry.Entry.Text;

                // If province list is available
                if (this.shippingProvincePicker.IsVisible)
                {
                    bidderData.Bidder.ShippingProvince = ((Location)this.shippingProvincePicker.Picker.SelectedItem).Name;
                    bidderData.Bidder.ShippingProvinceLocationID = ((Location)this.shippingProvincePicker.Picker.SelectedItem).LocationID;
                }
                else
                {
                    bidderData.Bidder.ShippingProvince = this.provinceSEntry.Entry.Text;
                    bidderData.Bidder.ShippingProvinceLocationID = null;
                }
                bidderData.Bidder.ShippingPostalCode = this.postalSEntry.Entry.Text;
                if (getApprovedData.AuctionApproval.SignUpRequiresCareOf)
                {
                    bidderData.Bidder.ShippingCareOf = this.sCareOfEntry.EntryText;
                }
            }

            // Contact
            bidderData.Bidder.CellPhone = this.cellPhoneEntry.Entry.Text;
            bidderData.Bidder.HomePhone = this.homePhoneEntry.Entry.Text;
            bidderData.Bidder.WorkPhone = this.workPhoneEntry.Entry.Text;
            bidderData.Bidder.Fax = this.faxEntry.Entry.Text;

            //***** OPTIONAL Required Fields validation - Only when registered via "Get Approved" and Not VIP*****//
            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresIDNumber)
            {
                // ID
                bidderData.Bidder.IDType = this.idTypePicker.Picker.SelectedItem.ToString();
                bidderData.Bidder.IDNumber = this.idNumberEntry.Entry.Text;
                bidderData.Bidder.IDCountry = ((Location)this.idCountryPicker.Picker.SelectedItem).Name;
                bidderData.Bidder.IDCountryLocationID = ((Location)this.idCountryPicker.Picker.SelectedItem).LocationID;
                // A null picker selection falls back to the typed province and a null location ID.
                // Otherwise the picker's Location supplies both values.
                bidderData.Bidder.IDProvince = this.idProvincePicker.Picker.SelectedItem == null ? this.idProvinceEntry.Entry.Text : ((Location)this.idProvincePicker.Picker.SelectedItem).Name;
                bidderData.Bidder.IDProvinceLocationID = this.idProvincePicker.Picker.SelectedItem == null ? (int?)null : ((Location)this.idProvincePicker.Picker.SelectedItem).LocationID;
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresBirthDate)
            {
                // Birthdate
                bidderData.Bidder.BirthDate = birthdateDatePicker.DatePicker.Date;
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresBirthPlace)
            {
                // Birth Place
                bidderData.Bidder.BirthPlace = this.birthPlaceEntry.Entry.Text;
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresBankAccount)
            {
                // Bank
                bidderData.Bidder.BankName = this.bankNameEntry.Entry.Text;
                bidderData.Bidder.BankAccountNumber = this.bankAccountEntry.Entry.Text;
                bidderData.Bidder.BankContactName = this.contactPersonEntry.Entry.Text;
                bidderData.Bidder.BankContactPhone = this.contactPhoneEntry.Entry.Text;
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresPaymentDetails)
            {
                // The selected card's display text is looked up in creditCardsList to get its ID.
                // A value of 0 means a new card, and the block below fills in its details.
                bidderData.PaymentMethod.RegistrantPaymentMethodID = creditCardsList[this.creditCardPicker.Picker.SelectedItem.ToString()];

                if (creditCardsList[(string)this.creditCardPicker.Picker.SelectedItem] == default(int))
                {
                    // Credit Card
                    bidderData.PaymentMethod.CreditCardNumber = this.newCardNumberEntry.Entry.Text;
                    // Month and year are cut from the same fixed positions that validateFields
                    // checked. For example, "07/26" gives ExpiryMonth 7 and ExpiryYear 26.
                    bidderData.PaymentMethod.ExpiryMonth = Convert.ToInt32(this.newCardExpiryEntry.Entry.Text.Substring(0, 2));
                    bidderData.PaymentMethod.ExpiryYear = Convert.ToInt32(this.newCardExpiryEntry.Entry.Text.Substring(3, 2));
                    bidderData.PaymentMethod.Cvc = this.newCardCvvEntry.Entry.Text;
                    bidderData.PaymentMethod.FullName = this.newCardNameEntry.Entry.Text;
                    // The card type name is derived from the card number by Util.GetCreditCardType
                    // and is not chosen by the user.
                    bidderData.PaymentMethod.PaymentMethodName = Util.GetCreditCardType(this.newCardNumberEntry.Entry.Text);

                    // Bidder Billing Address as Credit Card Address
                    bidderData.PaymentMethod.Address = bidderData.Bidder.BillingAddress;
                    bidderData.PaymentMethod.City = bidderData.Bidder.BillingCity;
                    bidderData.PaymentMethod.Country = bidderData.Bidder.BillingCountry;
                    bidderData.PaymentMethod.PostalCode = bidderData.Bidder.BillingPostalCode;
                    bidderData.PaymentMethod.Province = bidderData.Bidder.BillingProvince;
                }
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresReference)
            {
                bidderData.Bidder.Reference = this.referencesEntry.Entry.Text;
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresPreferredPaymentType && getApprovedData.AuctionApproval.PreferredPaymentMethods.Count > 0)
            {
                // The selected payment label is mapped to its ID through preferredPaymentList.
                // With no selection, null is sent, which is allowed when the field is optional.
                bidderData.Bidder.PreferredPaymentMethodID = this.preferredPaymentPicker.Picker.SelectedItem == null ? (int?)null : preferredPaymentList[this.preferredPaymentPicker.Picker.SelectedItem.ToString()];
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresReferralRepresentative)
            {
                bidderData.Bidder.ReferralRepresentative = this.referralRepEntry.Entry.Text;
            }

            if (getApprovedData.AuctionApproval.EnableSpendingLimit)
            {
                // Blank text gives null, and a positive number is sent as is. For example,
                // "250.50" gives 250.50, while "0" or "-5" gives null, so zero or negative limits
                // are never sent. The conversion relies on the decimal format check in
                // validateFields.
                bidderData.Bidder.SpendingLimit = string.IsNullOrWhiteSpace(spendingLimitEntry.Entry.Text) ? (decimal?)null : Convert.ToDecimal(spendingLimitEntry.Entry.Text) > 0 ? Convert.ToDecimal(spendingLimitEntry.Entry.Text) : (decimal?)null;
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresLivestockExtras)
            {
                bidderData.Bidder.PICTailTagNumber = this.picTailTagEntry.Entry.Text;
                bidderData.Bidder.SettlingAgent = this.settlingAgentEntry.Entry.Text;
                bidderData.Bidder.SettlingAgentContactName = this.settlingAgentNameEntry.Entry.Text;
                bidderData.Bidder.SettlingAgentContactPhone = this.settlingAgentPhoneEntry.Entry.Text;
            }

            // The membership ID is sent whenever it is required or a membership explanation exists.
            if (!getApprovedData.AuctionApproval.UserIsVIP && (getApprovedData.AuctionApproval.SignUpRequiresMembershipID || !string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpMembershipExplanation)))
            {
                bidderData.Bidder.ExternalMembershipID = this.membershipIdEntry.Entry.Text;
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresFirearmsDetails)
            {
                // The picker label maps to an int in shooterList. -1 stands for no answer and
                // gives null; any other value goes through Convert.ToBoolean, so 0 gives false and
                // any non-zero value gives true. No selection also gives null. The collector
                // picker uses the same mapping.
                bidderData.Bidder.FirearmsShooter = this.shooterPicker.Picker.SelectedItem == null ? (bool?)null : shooterList[this.shooterPicker.Picker.SelectedItem.ToString()] == -1 ? (bool?)null : Convert.ToBoolean(shooterList[this.shooterPicker.Picker.SelectedItem.ToString()]);
                bidderData.Bidder.FirearmsCollector = this.collectorPicker.Picker.SelectedItem == null ? (bool?)null : collectorList[this.collectorPicker.Picker.SelectedItem.ToString()] == -1 ? (bool?)null : Convert.ToBoolean(collectorList[this.collectorPicker.Picker.SelectedItem.ToString()]);
                bidderData.Bidder.FirearmsGunClub = this.gunClubNameEntry.Entry.Text;
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresFFLPAL)
            {
                bidderData.Bidder.FFLPALLicense = this.fflPalEntry.Entry.Text;
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresFFLPALExpiry)
            {
                bidderData.Bidder.FFLPALLicenseExpiry = this.fflPalExpiryDatePicker.DatePicker.Date;
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresShippingPickUpOption)
            {
                // The shipping preference uses the same int-to-nullable-bool mapping: no selection
                // or -1 gives null, 0 gives false and any other value gives true.
                bidderData.Bidder.ShippingPreference = this.shippingPrefPicker.Picker.SelectedItem == null ? (bool?)null : shippingPrefList[this.shippingPrefPicker.Picker.SelectedItem.ToString()] == -1 ? (bool?)null : Convert.ToBoolean(shippingPrefList[this.shippingPrefPicker.Picker.SelectedItem.ToString()]);
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP && getApprovedData.AuctionApproval.SignUpRequiresHowHeardAboutAuction)
            {
                bidderData.Bidder.HowHeardAboutAuction = this.howHeardEntry.Entry.Text;
            }

            if (!getApprovedData.AuctionApproval.UserIsVIP)
            {
                // Email, Text and Reminder
                bidderData.Bidder.EnableOutBidNotification = this.outbidEmail.radioButtonYes.IsChecked;
                bidderData.Bidder.EnableOutbidSmsAlert = this.outbidText.radioButtonYes.IsChecked;
                bidderData.Bidder.EnableAuctionSessionReminder = this.reminderEmail.radioButtonYes.IsChecked;
            }

            // The two parts are sent as separate top-level keys, so the server receives the bidder
            // fields and the payment method side by side rather than nested inside each other.
            data.Add("Bidder", bidderData.Bidder);
            data.Add("PaymentMethod", bidderData.PaymentMethod);

            return data;
        }
        #endregion
    }
}
