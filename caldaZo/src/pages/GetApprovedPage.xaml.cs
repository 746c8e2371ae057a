/*
 * Shows the outcome of an auction sign-up request and keeps the sign-up form's entered values in
 * page fields. After a submission, handleSuccessSubmitResponse picks a layout from the result
 * string and replaces the page Content with messages, a return button and, for some results, a
 * tap-to-email link. handleFailSubmitResponse fetches contact settings and then shows an error
 * alert that can open an email. Both email paths load FROM, TO, BCC, SUBJECT and BODY values
 * through CrossFTPClient and hand a MailOptions to the share plugin. The remaining handlers copy
 * each control's latest text, date or picker index into a field and move focus between entries, so
 * the fields track what is on screen.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Threading.Tasks;

using caldaZo.resources;
using caldaZo.library.interfaces;
using caldaZo.library.models;
using caldaZo.library.utilities;
using caldaZo.library.queries;
using caldaZo.components.elements;
using caldaZo.components.views;
using caldaZo.components.elements.button;

namespace caldaZo.pages
{
    public partial class GetApprovedPage : ContentPageExtendedView
    {

        /// <summary>
        /// Builds a fresh StackLayout for the result and assigns it to Content, which replaces the
        /// form on screen.
        /// </summary>
        private void handleSuccessSubmitResponse(GetApprovedSubmitResultObject submitResponseData)
        {
            StackLayout parentContent = new StackLayout() { Padding = 5 };
            // One button instance is shared by every branch, and each branch adds it as its last
            // child, so it sits below that branch's messages.
            Button returnBtn = new Button
            {
                Text = "Return to previous page",
                BackgroundColor = Color.FromHex(Constants.Color_Green),
                FontSize = 14,
                TextColor = Color.White,
                Margin = new Thickness(0, 10, 0, 0),
                WidthRequest = 250,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 10
            };
            returnBtn.Clicked += async (senderObj, eventObj) =>
            {

                // Pops this page off the navigation stack, returning the user to the page that
                // pushed it.
                await Navigation.PopAsync();
            };
            // Matching on Result is exact and case-sensitive. "Approved", "Pending", "Denied",
            // "CCBlacklisted" and "Blacklisted" each produce a page. Any other value, null
            // included, matches no case and leaves the current Content in place.
            switch (submitResponseData.Result)
            {
                case "Approved":
                    {
                        parentContent.Children.Add(new Label { Text = "Congratulations! You are now approved for the auction.", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });
                        parentContent.Children.Add(new Label { Text = "Now that you're approved you can participate in the auction and bid on its items!", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });
                        parentContent.Children.Add(returnBtn);
                        // Assigning Content is what switches the screen from the form to the
                        // result; without it the built layout is never shown.
                        Content = parentContent;
                        break;
                    }
                case "Pending":
                    {
                        parentContent.Children.Add(new Label { Text = "Auction Approval Pending...", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        parentContent.Children.Add(new Label { Text = "The auctioneer knows you want to bid, but they want to look over your details first...", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        parentContent.Children.Add(new Label { Text = "The auctioneer will be looking over your details in the near future (usually within 24 hours). After looking over your information the auctioneer will either approve or deny you to bid in this auction.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        parentContent.Children.Add(new Label { Text = "Once the auctioneer has made a decision about your approval you will be sent an email. Thank you for your patience.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        parentContent.Children.Add(new Label { Text = "Further inquires into this approval process should be sent directly to the auctioneer.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        // The auctioneer's extra sign-up instructions come from the page's
                        // getApprovedData. They are shown only when that text is non-blank; null,
                        // empty or whitespace-only values add neither the heading nor the text
                        // label.
                        if (!string.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpAdditionalInstructions))
                        {
                            parentContent.Children.Add(new Label { Text = "Additional Instructions from the Auctioneer:", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });
                            parentContent.Children.Add(new Label { Text = getApprovedData.AuctionApproval.SignUpAdditionalInstructions, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });
                        }
                        parentContent.Children.Add(returnBtn);
                        Content = parentContent;
                        break;
                    }
                case "Denied":
                    {
                        parentContent.Children.Add(new Label { Text = "Auction Approval Denied!", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        parentContent.Children.Add(new Label { Text = "The auctioneer has looked over your details and has decided to deny you from participating in this particular auction. The ability and decision to approve or deny a bidder is soley up to the auctioneer.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        parentContent.Children.Add(new Label { Text = "Note that this denial is only for this specific auction. Your ability to bid in other auctions isn't impacted.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        parentContent.Children.Add(new Label { Text = "For more information on the approval process for this auction and/or the reason you have been denied please contact the auctioneer directly.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        // A Label rather than a Button carries the contact link; the tap
                        // recognizer added below is what makes it respond.
                        Label contactAuctioneerButton = new Label
                        {
                            Text = "Contact Auctioneer",
                            TextColor = Color.FromHex("0000EE"),
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center
                        };
                        contactAuctioneerButton.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(async () =>
                            {
                                // The contact settings are fetched on each tap, not when the page
                                // is built. Each tap therefore makes a new CrossFTPClient request
                                // and waits for it before composing the mail.
                                CrossFTPClient ftpClient = new CrossFTPClient();
                                // Only the first returned row is read, and it must contain the TO,
                                // BCC, FROM and BODY keys. An empty list or a missing key throws
                                // inside the command, so the mail is never composed.
                                List<Dictionary<string, string>> contactValues = await ftpClient.pullJiraMappings(new List<string> { "FROM", "TO", "BCC", "SUBJECT", "BODY" });
                            MailOptions mo = new MailOptions();
                            mo.To = new List<string> { contactValues[0]["TO"] };
                            mo.Bcc = new List<string> { contactValues[0]["BCC"] };
                            mo.From = contactValues[0]["FROM"];
                            // The subject is a fixed string in this branch. The failure path
                            // differs: it prefixes the fetched SUBJECT value instead.
                            mo.Subject = "Auctioneer Contact";
                            // Here the fetched BODY value acts as a switch rather than as mail
                            // text. If it equals "blocked" ignoring case, for example "BLOCKED" or
                            // "Blocked", the template asks for first name, last name and account
                            // name. Any other value gives the template asking for account name,
                            // auction number and reason.
                            if (contactValues[0]["BODY"].ToLower() == "blocked")
                            {
                                mo.Body = "Please put the appropriate information below.\nHere is my first name: \nHere is my last name: \nHere is the name of the account I created: ";
                            }
                            else
                            {
                                mo.Body = "Please put the appropriate information below.\nHere is the name of the account I created: \nHere is the auction number with the problem: \nHere is the reason you cannot approve me? ";
                            }
                            // Hands the composed message to the share plugin's SendEmail, which
                            // passes it to the platform's email support.
                            Plugin.Share.CrossShare.Current.SendEmail(mo);
                        })
                        });

                        parentContent.Children.Add(contactAuctioneerButton);

                        parentContent.Children.Add(returnBtn);
                        Content = parentContent;
                        break;
                    }
                // This result shows a support phone line in its text and adds no contact link or
                // tap recognizer.
                case "CCBlacklisted":
                    {
                        parentContent.Children.Add(new Label { Text = "Credit Card Blacklisted.", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        parentContent.Children.Add(new Label { Text = "The credit card that was used at signup has been used by a different user that was blocked by this auctioneer. If you think this is a mistake, please contact the support staff by calling 1-800-555-0199 and we will investigate and resolve this issue.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        parentContent.Children.Add(new Label { Text = "The ability and decision to approve or deny a bidder is soley up to the auctioneer.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        parentContent.Children.Add(new Label { Text = "Note that this denial is only for this specific auctioneer. Your ability to bid in other auctions from other auctioneers isn't impacted.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        parentContent.Children.Add(returnBtn);
                        Content = parentContent;
                        break;
                    }
                case "Blacklisted":
                    {
                        parentContent.Children.Add(new Label { Text = "Auction Approval Denied!", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        parentContent.Children.Add(new Label { Text = "The auctioneer has decided to deny you from participating in all of their future auctions. The ability and decision to approve or deny a bidder is soley up to the auctioneer.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        parentContent.Children.Add(new Label { Text = "Note that this denial is only for this specific auctioneer. Your ability to bid in other auctions from other auctioneers isn't impacted.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        parentContent.Children.Add(new Label { Text = "For more information on the approval process for this auction and/or the reason you have been denied please contact the auctioneer directly.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });

                        // This is the same link as in the Denied case, but its tap uses the
                        // fetched BODY value verbatim as the mail body rather than choosing a
                        // template from it.
                        Label contactAuctioneerButton = new Label
                        {
                            Text = "Contact Auctioneer",
                            TextColor = Color.FromHex("0000EE"),
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center
                        };
                        contactAuctioneerButton.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(async () =>
                            {
                                CrossFTPClient ftpClient = new CrossFTPClient();
                                List<Dictionary<string, string>> contactValues = await ftpClient.pullJiraMappings(new List<string> { "FROM", "TO", "BCC", "SUBJECT", "BODY" });
                            MailOptions mo = new MailOptions();
                            mo.To = new List<string> { contactValues[0]["TO"] };
                            mo.Bcc = new List<string> { contactValues[0]["BCC"] };
                            mo.From = contactValues[0]["FROM"];
                            mo.Subject = "Auctioneer Contact";
                            mo.Body = contactValues[0]["BODY"];
                            Plugin.Share.CrossShare.Current.SendEmail(mo);
                        })
                        });
                        parentContent.Children.Add(contactAuctioneerButton);
                        parentContent.Children.Add(returnBtn);
                        Content = parentContent;
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles the failed-submission path, placing submitString at the top of the email body.
        /// The contact settings are fetched before the alert, so the alert appears only after that
        /// request completes. If the request throws, the method ends before any alert is shown.
        /// </summary>
        private async Task handleFailSubmitResponse(string submitString)
        {
            CrossFTPClient ftpClient = new CrossFTPClient();
            List<Dictionary<string, string>> contactValues = await ftpClient.pullJiraMappings(new List<string> { "FROM", "TO", "BCC", "SUBJECT", "BODY" });
            // The alert is posted to the main thread because the awaited fetch may resume
            // elsewhere, and UI calls must run on the main thread. The method's task completes
            // once the work is queued, not when the user answers.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // DisplayAlert returns true for the accept button ("Retry") and false for the
                // cancel button ("Contact"), so answer is false when the user asks to contact.
                var answer = await DisplayAlert("API Error", "There was an error when trying to sign you up to this auction. Please try again or contact the Auctioneer.", "Retry", "Contact");
                // Choosing Retry only closes the alert; nothing in this method submits again.
                if (!answer)
                {
                    MailOptions mo = new MailOptions();
                    mo.To = new List<string> { contactValues[0]["TO"] };
                    mo.Bcc = new List<string> { contactValues[0]["BCC"] };
                    mo.From = contactValues[0]["FROM"];
                    // Example: a fetched SUBJECT of "Support" gives the subject "Support: Issue
                    // Signing User Up For Auction".
                    mo.Subject = contactValues[0]["SUBJECT"] + ": Issue Signing User Up For Auction";
                    // The body puts submitString first, then a blank line, then the fetched BODY
                    // text.
                    mo.Body = submitString + "\n\n" + contactValues[0]["BODY"];
                    await Plugin.Share.CrossShare.Current.SendEmail(mo);
                }
            });
        }






        #region Individual Getter/Setter Functions

        /// <summary>
        /// Each handler below copies its control's newest value into a page field, so the fields
        /// hold the form's current input without reading the controls again.
        /// </summary>
        private void FirstName_TextChanged(object s, TextChangedEventArgs e) { firstName = e.NewTextValue; }
        private void LastName_TextChanged(object s, TextChangedEventArgs e) { lastName = e.NewTextValue; }
        private void CompanyName_TextChanged(object s, TextChangedEventArgs e) { companyName = e.NewTextValue; }
        private void TaxNum_TextChanged(object s, TextChangedEventArgs e) { taxNum = e.NewTextValue; }

        /// <summary>
        /// When the address entry completes, focus moves to addressEntry so the user can keep
        /// typing without tapping.
        /// </summary>
        private void OnAddressCompleted(object s, EventArgs e) { addressEntry.Entry.Focus(); }
        private void billingAddress_TextChanged(object s, TextChangedEventArgs e) { baddress = e.NewTextValue; }
        private void bCity_TextChanged(object s, TextChangedEventArgs e) { bcity = e.NewTextValue; }

        private void bProvinceTxt_TextChanged(object s, TextChangedEventArgs e) { bprovince = e.NewTextValue; }
        /// <summary>
        /// Predicate for picking a Location. It compares against the bidder's billing country and
        /// matches on LocationID or on Name; either match is enough, so a Location whose name
        /// equals the country but whose ID differs still matches.
        /// </summary>
        private bool bProvinceTxt_SelectedItem(Location x) { return x.LocationID == getApprovedData.Bidder.BillingCountryLocationID || x.Name == getApprovedData.Bidder.BillingCountry; }

        /// <summary>
        /// Moves focus to the postal entry and records the billing picker's index. SelectedIndex is
        /// -1 when nothing is chosen, so bprovinceIndex can hold -1.
        /// </summary>
        private void OnBillingProvinceCompleted(object s, EventArgs e)
        {
            postalEntry.Entry.Focus();
            bprovinceIndex = billingProvincePicker.Picker.SelectedIndex;
        }
        private void bPostal_TextChanged(object s, TextChangedEventArgs e) { bpostal = e.NewTextValue; }


        private void OnShippingAddressCompleted(object s, EventArgs e) { addressSEntry.Entry.Focus(); }
        private void sAddress_TextChanged(object s, TextChangedEventArgs e) { saddress = e.NewTextValue; }
        private void sCity_TextChanged(object s, TextChangedEventArgs e) { scity = e.NewTextValue; }
        private void sProvinceTxt_TextChanged(object s, TextChangedEventArgs e) { sprovince = e.NewTextValue; }
        /// <summary>
        /// Applies the same ID-or-name rule as the billing predicate, checked against the bidder's
        /// shipping country fields.
        /// </summary>
        private bool sProvinceTxt_SelectedItem(Location x) { return x.LocationID == getApprovedData.Bidder.ShippingCountryLocationID || x.Name == getApprovedData.Bidder.ShippingCountry; }

        /// <summary>
        /// Stores the shipping picker index before moving focus to the shipping postal entry. The
        /// index is -1 if no item is selected.
        /// </summary>
        private void OnShippingProvinceCompleted(object s, EventArgs e) { sprovinceIndex = shippingProvincePicker.Picker.SelectedIndex; postalSEntry.Entry.Focus(); }
        private void sPostal_TextChanged(object s, TextChangedEventArgs e) { spostal = e.NewTextValue; }

        private void cPhone_TextChanged(object s, TextChangedEventArgs e) { cellPhone = e.NewTextValue; }
        private void hPhone_TextChanged(object s, TextChangedEventArgs e) { homePhone = e.NewTextValue; }
        private void wPhone_TextChanged(object s, TextChangedEventArgs e) { workPhone = e.NewTextValue; }
        private void fax_TextChanged(object s, TextChangedEventArgs e) { fax = e.NewTextValue; }

        /// <summary>
        /// Reads SelectedIndex each time the event fires, so the stored value matches the picker
        /// whatever change raised it.
        /// </summary>
        private void idTypePicker_PropertyChanged(object s, EventArgs e) { idTypeIndex = idTypePicker.Picker.SelectedIndex; }

        private void idNumberTxt_TextChanged(object s, TextChangedEventArgs e) { idNumber = e.NewTextValue; }
        private void OnidNumberTxtCompleted(object s, EventArgs e) { idNumberEntry.Entry.Focus(); }

        /// <summary>
        /// Both ID pickers store positions, not Location objects, so each index is meaningful only
        /// against the list that picker was filled from.
        /// </summary>
        private void idCountryPicker_SelectIndexChanged(object s, EventArgs e) { idCountryIndex = idCountryPicker.Picker.SelectedIndex; }
        private void idProvincePicker_SelectIndexChanged(object s, EventArgs e) { idProvinceIndex = idProvincePicker.Picker.SelectedIndex; }
        private void OnidProvinceTxtChanged(object s, TextChangedEventArgs e) { idProvince = e.NewTextValue; }
        /// <summary>
        /// Matches a Location to the bidder's ID country by ID or by name, like the billing and
        /// shipping predicates.
        /// </summary>
        private bool idProvinceCompare(Location x) { return x.LocationID == getApprovedData.Bidder.IDCountryLocationID || x.Name == getApprovedData.Bidder.IDCountry; }


        /// <summary>
        /// Stores the date chosen in the date picker as the birth date.
        /// </summary>
        private void OnBirthdateSelected(object s, DateChangedEventArgs e) { birthdate = e.NewDate; }

        private void bankTxt_TextChanged(object s, TextChangedEventArgs e) { bankName = e.NewTextValue; }
        private void bankAcctTxt_TextChanged(object s, TextChangedEventArgs e) { bankAccount = e.NewTextValue; }

        private void OncontactNameTxt_TextChanged(object s, TextChangedEventArgs e) { contactPerson = e.NewTextValue; }
        private void OncontactPhoneTxt_TextChanged(object s, TextChangedEventArgs e) { contactPhone = e.NewTextValue; }
        private void OncontactFaxTxt_TextChanged(object s, TextChangedEventArgs e) { contactFax = e.NewTextValue; }
        private void OnReferenceTxt_TextChanged(object s, TextChangedEventArgs e) { reference = e.NewTextValue; }
        /// <summary>
        /// The chosen payment option is stored by its position in the picker, -1 meaning none.
        /// </summary>
        private void OnpreferredPaymentPicker_SelectIndexChanged(object s, EventArgs e) { prefereredPaymentIndex = preferredPaymentPicker.Picker.SelectedIndex; }
        private void OnReferalRepTxt_TextChanged(object s, TextChangedEventArgs e) { referralRep = e.NewTextValue; }

        /// <summary>
        /// The spending limit is stored as raw text; no number parsing happens here, so any typed
        /// characters are kept.
        /// </summary>
        private void OnspendingLimitTxt_TextChanged(object s, TextChangedEventArgs e) { spendingLimit = e.NewTextValue; }

        private void OnpicTailTagNumTxt_TextChanged(object s, TextChangedEventArgs e) { picTailTag = e.NewTextValue; }

        private void OnsettlingAgentNumTxt_TextChanged(object s, TextChangedEventArgs e) { settlingAgent = e.NewTextValue; }
        private void OnsettlingAgentTxt_TextChanged(object s, TextChangedEventArgs e) { settlingAgentName = e.NewTextValue; }
        private void OnsettlingAgentPhoneTxt_TextChanged(object s, TextChangedEventArgs e) { settlingAgentPhone = e.NewTextValue; }

        private void OnMemberIdTxt_TextChanged(object s, TextChangedEventArgs e) { membershipId = e.NewTextValue; }
        /// <summary>
        /// Shooter and collector choices are stored as picker positions, -1 meaning no selection.
        /// </summary>
        private void OnShooterPicker_SelectIndexChanged(object s, EventArgs e) { shooterIndex = shooterPicker.Picker.SelectedIndex; }
        private void OnCollectorPicker_SelectIndexChanged(object s, EventArgs e) { collectorIndex = collectorPicker.Picker.SelectedIndex; }
        /// <summary>
        /// Completion puts focus back on collectorPicker itself.
        /// </summary>
        private void OnCollectorPicker_Completed(object s, EventArgs e) { collectorPicker.Picker.Focus(); }
        private void OnGunClubNameTxt_TextChanged(object s, TextChangedEventArgs e) { gunClubName = e.NewTextValue; }
        /// <summary>
        /// Completion moves focus to gunClubNameEntry.
        /// </summary>
        private void OnGunClubNameTxt_Completed(object s, EventArgs e) { gunClubNameEntry.Entry.Focus(); }

        private void OnFflPalTxt_TextChanged(object s, TextChangedEventArgs e) { fflPal = e.NewTextValue; }
        /// <summary>
        /// Stores the date chosen in the picker paired with fflPal.
        /// </summary>
        private void OnFflPalTxt_Selected(object s, DateChangedEventArgs e) { fflPalExpiryDate = e.NewDate; }

        /// <summary>
        /// Like the ID type handler, it reads SelectedIndex on each event, so shippingPrefIndex
        /// follows the current choice.
        /// </summary>
        private void OnshippingPrefPicker_PropertyChanged(object s, EventArgs e) { shippingPrefIndex = shippingPrefPicker.Picker.SelectedIndex; }

        /// <summary>
        /// The free-text answer is kept exactly as typed.
        /// </summary>
        private void OnHowHeardTxt_TextChanged(object s, TextChangedEventArgs e) { howHeard = e.NewTextValue; }
        #endregion
    }
}
