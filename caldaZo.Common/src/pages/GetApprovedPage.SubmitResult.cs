/*
 * Turns the outcome of an auction-approval submission into what the bidder sees on this page. A
 * parsed result whose Result is one of five known strings goes to handleSuccessSubmitResponse.
 * That method replaces the page Content with a centred stack of labels and a button that pops the
 * page. Its Pending, Denied and Blacklisted layouts also read the page's getApprovedData for
 * auctioneer instructions and contact details, so getApprovedData and its AuctionApproval must be
 * set before those cases run. A raw error string goes to handleFailSubmitResponse, which awaits
 * one alert: fixed codes get fixed messages, and any other string is parsed as a JSON
 * ValidationError whose info codes are joined into one message.
 */
using caldaZo.Common.library.models;
using caldaZo.Common.library.models.pub;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using caldaZo.Common.components.views;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace caldaZo.Common.pages
{
    public partial class GetApprovedPage : ContentPageExtendedView
    {
        /// <summary>
        /// Groups a bidder, an approval status string, the auction approval details and a result
        /// string into one object, so they can be read or passed around together.
        /// </summary>
        public class GetApprovedObject
        {
            public BidderPublic Bidder { get; set; }
            /// <summary>
            /// Plain text rather than an enum, so any comparison against it depends on exact
            /// spelling and case.
            /// </summary>
            public string ApprovalStatus { get; set; }
            public AuctionApprovalPublic AuctionApproval { get; set; }
            /// <summary>
            /// Newtonsoft.Json matches JSON keys to property names without regard to case when
            /// deserializing, so this lowercase name still binds to a key spelled result or Result.
            /// </summary>
            public string result { get; set; }
        }

        /// <summary>
        /// Carries the outcome of a submission. handleSuccessSubmitResponse switches on Result with
        /// C#'s ordinal, case-sensitive string matching, so "approved" in lower case would match
        /// none of its cases.
        /// </summary>
        public class GetApprovedSubmitResultObject
        {
            public string Result { get; set; }
            /// <summary>
            /// handleSuccessSubmitResponse does not read this property; the instructions and
            /// contact details it shows come from getApprovedData.AuctionApproval instead.
            /// </summary>
            public AuctionApprovalPublicMinimal AuctionApproval { get; set; }
        }

        /// <summary>
        /// Shape that handleFailSubmitResponse tries to read any unrecognised error string into.
        /// The lowercase names line up with JSON keys error and info, and Newtonsoft would bind
        /// differently cased keys as well.
        /// </summary>
        public class ValidationError
        {
            /// <summary>
            /// Deserialized but never shown; the alert text is built from info alone.
            /// </summary>
            public string error { get; set; }
            /// <summary>
            /// Field-level codes such as email-invalid, each turned into one line of the alert. If
            /// the JSON has no info key this stays null, reading Count on it throws, and the
            /// handler's catch then shows the generic error instead.
            /// </summary>
            public List<string> info { get; set; }
        }

        /// <summary>
        /// Named cases with explicitly pinned integer values, so inserting or reordering members
        /// keeps each existing member's number unchanged.
        /// </summary>
        public enum SignupLoadType
        {
            /// <summary>
            /// Zero is what an unassigned field or default(SignupLoadType) holds, so Normal is the
            /// value this type starts at until something sets another.
            /// </summary>
            Normal = 0,
            SignupNotAvailable = 1,
            AlreadyApproved = 2,
            SignupApproved = 3,
            SignupPending = 4,
            SignupDenied = 5,
            AccountBlacklisted = 6,
            CreditCardBlacklisted = 7,
            InvalidParams = 8,
            UnknownApprovalStatus = 9,
            NoAuction = 10,
            NoRegistrant = 11,
            SaveFailed = 12
        }

        /// <summary>
        /// Builds a result view for a successful submission and makes it the page's Content. The
        /// layout is picked by the exact Result string. Each case adds a bold heading, explanatory
        /// labels, any extra parts that case needs, and finally the shared return button, then
        /// assigns the stack to Content. For "Pending", "Denied" and "Blacklisted", data is read
        /// from getApprovedData rather than from submitResponseData.
        /// </summary>
        private void handleSuccessSubmitResponse(GetApprovedSubmitResultObject submitResponseData)
        {
            // A new stack is made on each call, so a second call builds a fresh view rather than
            // adding to the earlier one; the 5-unit padding keeps the labels off the screen edges.
            var gridView = new StackLayout { Padding = new Thickness(5) };
            // Built once before the switch and added as the last child in whichever case runs, so
            // every result view ends with the same way back.
            var returnButton = new Button
            {
                Text = "Return to previous page",
                BackgroundColor = Color.FromHex(Constants.Color_Green),
                FontSize = 14,
                TextColor = Color.White,
                Margin = new Thickness(0,10,0,0),
                WidthRequest = 250,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 10
            };

            // Pops this page off the navigation stack, returning the bidder to the page beneath
            // it. The handler is an async lambda on an event, so nothing awaits it and an
            // exception from PopAsync is not returned to the button.
            returnButton.Clicked += async (senderObj, eventObj) => 
            {
                await this.Navigation.PopAsync();
            };

            // A null Result or any string other than the five listed matches no case. Nothing is
            // then built, and Content keeps whatever it showed before the call.
            switch (submitResponseData.Result)
            {
                // Approved needs no data beyond the result itself: two labels and the return
                // button.
                case "Approved":
                    gridView.Children.Add(new Label()
                    {
                        Text = "Congratulations! You are now approved for the auction.",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(new Label()
                    {
                        Text =
                            "Now that you're approved you can participate in the auction and bid on its items!",
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(returnButton);
                    // Assigning Content replaces the page's whole current view with this stack in
                    // one step.
                    Content = gridView;
                    break;
                // Pending explains that the auctioneer still has to decide, then optionally shows
                // the auctioneer's own instructions.
                case "Pending":
                    gridView.Children.Add(new Label()
                    {
                        Text = "Auction Approval Pending...",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(new Label()
                    {
                        Text = "The auctioneer knows you want to bid, but they want to look over your details first...",
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(new Label()
                    {
                        Text = "The auctioneer will be looking over your details in the near future (usually within 24 hours). After looking over your information the auctioneer will either approve or deny you to bid in this auction.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(new Label()
                    {
                        Text = "Once the auctioneer has made a decision about your approval you will be sent an email. Thank you for your patience.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(new Label()
                    {
                        Text = "Further inquires into this approval process should be sent directly to the auctioneer.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });

                    // Reads getApprovedData, so getApprovedData and its AuctionApproval must be
                    // non-null here or this line throws. IsNullOrWhiteSpace skips null, empty and
                    // spaces-only instructions, so the heading below never appears without text
                    // under it.
                    if (!String.IsNullOrWhiteSpace(getApprovedData.AuctionApproval.SignUpAdditionalInstructions))
                    {
                        // Heading and instruction text are added together inside the same check,
                        // so neither appears alone.
                        gridView.Children.Add(new Label()
                        {
                            Text =
                                "Additional Instructions from the Auctioneer:",
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center
                        });
                        gridView.Children.Add(new Label()
                        {
                            Text =
                                getApprovedData.AuctionApproval.SignUpAdditionalInstructions,
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center
                        });
                    }

                    // Added after the optional instructions, so the button stays last in the stack
                    // whether or not they were shown.
                    gridView.Children.Add(returnButton);
                    Content = gridView;
                    break;
                // Denied covers this one auction only, and adds a tappable link to contact the
                // auctioneer.
                case "Denied":
                    gridView.Children.Add(new Label()
                    {
                        Text = "Auction Approval Denied!",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(new Label()
                    {
                        Text =
                            "The auctioneer has looked over your details and has decided to deny you from participating in this particular auction. The ability and decision to approve or deny a bidder is soley up to the auctioneer.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(new Label()
                    {
                        Text = "Note that this denial is only for this specific auction. Your ability to bid in other auctions isn't impacted.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(new Label()
                    {
                        Text = "For more information on the approval process for this auction and/or the reason you have been denied please contact the auctioneer directly.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    // A plain label given a distinct text colour and, below, a tap recognizer, so
                    // it behaves like a link without being a Button.
                    var contactAuctioneerTextLabel = new Label()
                    {
                        Text = "Contact Auctioneer",
                        TextColor = Color.FromHex("0000EE"),
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    // The lambda reads getApprovedData.AuctionApproval when the label is tapped,
                    // not when it is built, so ContactAuctioneerPage receives whatever those
                    // fields hold at tap time. PushAsync stacks the contact page on top of this
                    // one, so going back from it lands on this denial view again.
                    contactAuctioneerTextLabel.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(async () => await Navigation.PushAsync(new ContactAuctioneerPage(getApprovedData.AuctionApproval.AuctioneerName, getApprovedData.AuctionApproval.AuctioneerID, getApprovedData.AuctionApproval.AuctionID)))
                    });
                    // The link goes before the return button, keeping the button as the last child
                    // as in every other case.
                    gridView.Children.Add(contactAuctioneerTextLabel);
                    gridView.Children.Add(returnButton);
                    Content = gridView;
                    break;
                // CCBlacklisted has no contact link, unlike Denied and Blacklisted; the only
                // action offered is the return button.
                case "CCBlacklisted":
                    gridView.Children.Add(new Label()
                    {
                        Text = "Credit Card Blacklisted.",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(new Label()
                    {
                        Text =
                            "The credit card that was used at signup has been used by a different user that was blocked by this auctioneer. If you think this is a mistake, please contact the support staff by calling 1-800-555-0100 and we will investigate and resolve this issue.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(new Label()
                    {
                        Text = "The ability and decision to approve or deny a bidder is soley up to the auctioneer.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(new Label()
                    {
                        Text = "Note that this denial is only for this specific auctioneer. Your ability to bid in other auctions from other auctioneers isn't impacted.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(returnButton);
                    Content = gridView;
                    break;
                // Uses the same heading as Denied; the body text is what tells the bidder the
                // block covers all of this auctioneer's future auctions, not just this one.
                case "Blacklisted":
                    gridView.Children.Add(new Label()
                    {
                        Text = "Auction Approval Denied!",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(new Label()
                    {
                        Text =
                            "The auctioneer has decided to deny you from participating in all of their future auctions. The ability and decision to approve or deny a bidder is soley up to the auctioneer.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(new Label()
                    {
                        Text =
                            "Note that this denial is only for this specific auctioneer. Your ability to bid in other auctions from other auctioneers isn't impacted.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    gridView.Children.Add(new Label()
                    {
                        Text =
                            "For more information on the approval process for this auction and/or the reason you have been denied please contact the auctioneer directly.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    });
                    // Built the same way as the Denied case's link label, as a separate local
                    // because both live in the same switch scope.
                    var auctioneerContactLabel = new Label()
                    {
                        Text = "Contact Auctioneer",
                        TextColor = Color.FromHex("0000EE"),
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    // Same deferred read of getApprovedData.AuctionApproval as the Denied link:
                    // the auctioneer name and IDs are taken when the label is tapped.
                    auctioneerContactLabel.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(async () => await Navigation.PushAsync(new ContactAuctioneerPage(getApprovedData.AuctionApproval.AuctioneerName, getApprovedData.AuctionApproval.AuctioneerID, getApprovedData.AuctionApproval.AuctionID)))
                    });
                    gridView.Children.Add(auctioneerContactLabel);
                    gridView.Children.Add(returnButton);
                    Content = gridView;
                    break;
            }
        }

        /// <summary>
        /// Shows one awaited alert for a failed submission, chosen from the raw string. Known fixed
        /// codes map to fixed messages. Any other non-blank string is treated as JSON for
        /// ValidationError, and its info codes become a multi-line message. Null, blank or
        /// unparseable input falls back to the generic error text. The task completes only after
        /// the user dismisses the alert.
        /// </summary>
        private async Task handleFailSubmitResponse(string submitString)
        {
            // Null, empty and whitespace-only strings all take the else branch below, so the
            // switch only ever sees text with content.
            if (!String.IsNullOrWhiteSpace(submitString))
            {
                // Matching is exact and case-sensitive, so "Payment-AuthFail" would fall to the
                // default branch and be tried as JSON.
                switch (submitString)
                {
                    // These five codes share the generic unknown-error text, so the user is not
                    // given a specific reason for any of them.
                    case "invalid-auction":
                    case "payment-missing":
                    case "payment-invalid":
                    case "invalid-param":
                    case "invalid-user":
                        await DisplayAlert(
                            AppResources.ErrorMessageTitle,
                            AppResources.GeneralUnknownErrorMessage,
                            AppResources.OkButtonText);
                        break;
                    // Card could not be added; the message points the user at address and card
                    // details.
                    case "payment-addcard-failed":
                        await DisplayAlert(
                            AppResources.ErrorMessageTitle,
                            "Failed to add the credit card. Double-check your address and card details, and try again. Please contact support if you continue to have issues.",
                            AppResources.OkButtonText);
                        break;
                    // Fixed text for this code; the message is shown as-is and the method does
                    // nothing else for it.
                    case "banned-ip":
                        await DisplayAlert(
                            AppResources.ErrorMessageTitle,
                            "You are permanently banned. Your IP Address and actions are being recorded.",
                            AppResources.OkButtonText);
                        break;
                    // Authorization failure; the user is asked to retry or change cards.
                    case "payment-authfail":
                        await DisplayAlert(
                            AppResources.ErrorMessageTitle,
                            "Card authorization failed. Please try again or try a different card.",
                            AppResources.OkButtonText);
                        break;
                    // The card type itself is not accepted, so the text asks for a different card
                    // rather than a retry.
                    case "payment-type-invalid":
                        await DisplayAlert(
                            AppResources.ErrorMessageTitle,
                            "The card you are attempting to use is not accepted. Please use a different card.",
                            AppResources.OkButtonText);
                        break;
                    case "payment-number-invalid":
                        await DisplayAlert(
                            AppResources.ErrorMessageTitle,
                            "Invalid card number. Please check the number and try again.",
                            AppResources.OkButtonText);
                        break;
                    // The next three codes separate an unreadable expiry date, a past one, and one
                    // that is too close to expiring.
                    case "payment-expiry-invalid":
                        await DisplayAlert(
                            AppResources.ErrorMessageTitle,
                            "Invalid expiry date. Please check the date and try again.",
                            AppResources.OkButtonText);
                        break;
                    case "payment-expiry-expired":
                        await DisplayAlert(
                            AppResources.ErrorMessageTitle,
                            "An expired credit card expiry date was entered. Please check the date and try again.",
                            AppResources.OkButtonText);
                        break;
                    case "payment-expiry-expiring":
                        await DisplayAlert(
                            AppResources.ErrorMessageTitle,
                            "The credit card entered will expire too soon. Please use a different card and try again.",
                            AppResources.OkButtonText);
                        break;
                    // Security-code problem; the user is asked to re-check the number.
                    case "payment-cvc-invalid":
                        await DisplayAlert(
                            AppResources.ErrorMessageTitle,
                            "Invalid CVC/CVV number was entered. Please check the number and try again.",
                            AppResources.OkButtonText);
                        break;
                    // Catch-all for card validation failures that have no more specific code
                    // above.
                    case "payment-validation":
                        await DisplayAlert(
                            AppResources.ErrorMessageTitle,
                            "Card Validation failed for an unknown reason. Please try again or try a different card.",
                            AppResources.OkButtonText);
                        break;
                    // Anything not listed is assumed to be a ValidationError JSON body. For
                    // example, {"error":"validation","info":["email-invalid","foo"]} produces the
                    // message "An email address is required.\nfoo\n".
                    default:
                        try
                        {
                            // A string that is not JSON, such as a bare unknown code, makes
                            // DeserializeObject throw, which the catch below handles. The JSON
                            // literal null yields null and takes the else branch.
                            var validationError = JsonConvert.DeserializeObject<ValidationError>(submitString);
                            // Only a non-null object reaches the per-code loop; null falls through
                            // to the generic alert.
                            if (validationError != null)
                            {
                                // Starts empty, and each code appends one line ending in a
                                // newline, so the alert lists one problem per line.
                                var errorMessage = "";
                                // With an empty info list, errorMessage stays empty and the
                                // "Error(s)" alert below is shown with no body text.
                                if (validationError.info.Count > 0)
                                {
                                    // Codes are handled in the order the server sent them; a
                                    // repeated code adds its line again each time it appears.
                                    foreach(var errorCode in validationError.info)
                                    {
                                        // Each known code maps to a sentence naming the field to
                                        // fix; the cases are independent and any number of them
                                        // can contribute lines.
                                        switch (errorCode)
                                        {
                                            // Name, email and phone checks come first; a
                                            // missing-phones code and a per-phone invalid code can
                                            // both appear in the same list.
                                            case "names-invalid":
                                                errorMessage += "Your first and last names are required.\n";
                                                break;
                                            case "email-invalid":
                                                errorMessage += "An email address is required.\n";
                                                break;
                                            case "phones-missing":
                                                errorMessage += "Please provide at least one phone number.\n";
                                                break;
                                            case "cellPhone-invalid":
                                                errorMessage += "Cell-phone number is invalid.\n";
                                                break;
                                            case "homePhone-invalid":
                                                errorMessage += "Home-phone number is invalid.\n";
                                                break;
                                            case "workPhone-invalid":
                                                errorMessage += "Work-phone number is invalid.\n";
                                                break;
                                            // Billing and shipping address parts are each reported
                                            // separately, so a wholly empty address produces up to
                                            // four lines.
                                            case "billingAddress-missing":
                                                errorMessage += "Billing street address is missing.\n";
                                                break;
                                            case "billingCity-missing":
                                                errorMessage += "Billing city is missing.\n";
                                                break;
                                            case "billingCountry-missing":
                                                errorMessage += "Billing country is missing.\n";
                                                break;
                                            case "billingPostalCode-missing":
                                                errorMessage += "Billing postal code is missing.\n";
                                                break;
                                            case "shippingAddress-missing":
                                                errorMessage += "Shipping address is missing.\n";
                                                break;
                                            case "shippingCity-missing":
                                                errorMessage += "Shipping city is missing.\n";
                                                break;
                                            case "shippingCountry-missing":
                                                errorMessage += "Shipping country is missing.\n";
                                                break;
                                            case "shippingPostalCode-missing":
                                                errorMessage += "Shipping postal code is missing.\n";
                                                break;
                                            case "companyName-missing":
                                                errorMessage += "Company name is missing.\n";
                                                break;
                                            case "companyTaxNumber-missing":
                                                errorMessage += "Company tax-number is missing.\n";
                                                break;
                                            // Missing and invalid birth dates get different lines,
                                            // so the user can tell an empty field from a bad
                                            // value.
                                            case "birthDate-missing":
                                                errorMessage += "Your birth-date is missing.\n";
                                                break;
                                            case "birthDate-invalid":
                                                errorMessage += "The provided birth-date is invalid.\n";
                                                break;
                                            case "idType-missing":
                                                errorMessage += "Type of ID is missing.\n";
                                                break;
                                            case "idNumber-missing":
                                                errorMessage += "ID number is missing.\n";
                                                break;
                                            case "idCountry-missing":
                                                errorMessage += "ID country is missing.\n";
                                                break;
                                            case "bankName-missing":
                                                errorMessage += "Bank name is missing.\n";
                                                break;
                                            case "bankContactName-missing":
                                                errorMessage += "Bank contact-name is missing.\n";
                                                break;
                                            case "bankContactPhone-missing":
                                                errorMessage += "Bank contact-phone is missing.\n";
                                                break;
                                            case "bankContactPhone-invalid":
                                                errorMessage += "Bank contact-phone is invalid.\n";
                                                break;
                                            case "externalMembershipId-missing":
                                                errorMessage += "Membership is missing.\n";
                                                break;
                                            case "reference-missing":
                                                errorMessage += "Please provide previous-auction references.\n";
                                                break;
                                            case "referralRepresentative-missing":
                                                errorMessage += "Referral representative is missing.\n";
                                                break;
                                            // Licence codes cover a missing licence, a missing
                                            // expiry and an invalid expiry as three separate
                                            // lines.
                                            case "fflpalLicense-missing":
                                                errorMessage += "FFL/PAL license is missing.\n";
                                                break;
                                            case "fflpalLicenseExpiry-missing":
                                                errorMessage += "FFL/PAL expiry is missing.\n";
                                                break;
                                            case "fflpalLicenseExpiry-invalid":
                                                errorMessage += "FFL/PAL expiry is invalid.\n";
                                                break;
                                            case "picTailTagNumber-missing":
                                                errorMessage += "PIC/Tail tag number is missing.\n";
                                                break;
                                            case "settlingAgent-missing":
                                                errorMessage += "Livestock settling agent is missing.\n";
                                                break;
                                            case "settlingAgentContactName-missing":
                                                errorMessage += "Livestock settling agent is missing.\n";
                                                break;
                                            case "settlingAgentContactPhone-missing":
                                                errorMessage += "Livestock settling agent phone is missing.\n";
                                                break;
                                            case "settlingAgentContactPhone-invalid":
                                                errorMessage += "Livestock settling agent phone is invalid.\n";
                                                break;
                                            case "shippingPreference-missing":
                                                errorMessage += "Choose a shipping/pickup preference.\n";
                                                break;
                                            case "preferredPaymentMethod-missing":
                                                errorMessage += "Choose your preferred method of payment.\n";
                                                break;
                                            case "paymentMethod-invalid":
                                                errorMessage += "Credit-card information is invalid.\n";
                                                break;
                                            // A conflict code is not something the user can fix in
                                            // a field, so the text asks them to refresh and try
                                            // again.
                                            case "paymentMethod-conflict":
                                                errorMessage += "An issue occurred on the page, refresh and try again.\n";
                                                break;
                                            case "paymentMethod-name-missing":
                                                errorMessage += "Credit-card holder's name is missing.\n";
                                                break;
                                            case "paymentMethod-number-missing":
                                                errorMessage += "Credit-card number is missing.\n";
                                                break;
                                            case "paymentMethod-address-missing":
                                                errorMessage += "Credit-card street address is missing.\n";
                                                break;
                                            case "paymentMethod-city-missing":
                                                errorMessage += "Credit-card (address) city is missing.\n";
                                                break;
                                            case "paymentMethod-country-missing":
                                                errorMessage += "Credit-card (address) country is missing.\n";
                                                break;
                                            case "paymentMethod-postalCode-missing":
                                                errorMessage += "Credit-card (address) postal-code is missing.\n";
                                                break;
                                            // This line also points the user to their saved card
                                            // in settings, not just the form on this page.
                                            case "paymentMethod-expiry-invalid":
                                                errorMessage += "Credit-card expiry date is invalid. You may need to update your card in settings.\n";
                                                break;
                                            case "spendingLimit-missing":
                                                errorMessage += "Provide your maximum spending-limit.\n";
                                                break;
                                            case "spendingLimit-invalid":
                                                errorMessage += "Your requested spending-limit is invalid.\n";
                                                break;
                                            // Unrecognised codes are appended verbatim, so a code
                                            // with no mapping still shows up rather than being
                                            // dropped.
                                            default:
                                                // The raw code gets the same trailing newline as
                                                // mapped messages, keeping one entry per line.
                                                errorMessage += $"{errorCode}\n";
                                                break;
                                        }
                                    }
                                }

                                // Uses a literal "Error(s)" title instead of
                                // AppResources.ErrorMessageTitle, and shows every collected line
                                // in one alert.
                                await DisplayAlert(
                                    "Error(s)",
                                    errorMessage,
                                    AppResources.OkButtonText);
                            }
                            else
                                await DisplayAlert(
                                    AppResources.ErrorMessageTitle,
                                    AppResources.GeneralUnknownErrorMessage,
                                    AppResources.OkButtonText);
                        }
                        catch (Exception ex)
                        {
                            // The exception is reported through App.GoogleAnalytics before the
                            // alert is awaited, so it is sent even if the user never dismisses the
                            // alert.
                            App.GoogleAnalytics.SendException(ex);
                            // After a parse or processing failure the user still gets a response,
                            // the same generic text used for unknown codes.
                            await DisplayAlert(
                                AppResources.ErrorMessageTitle,
                                AppResources.GeneralUnknownErrorMessage,
                                AppResources.OkButtonText);
                        }
                        // Reached after the try or the catch has shown its alert, so every default
                        // path shows exactly one alert.
                        break;
                }
            }
            else
            {
                // Null or blank input gives the same generic error as unknown codes, so every call
                // to this method shows an alert.
                await DisplayAlert(
                    AppResources.ErrorMessageTitle,
                    AppResources.GeneralUnknownErrorMessage,
                    AppResources.OkButtonText);
            }
        }
    }
}
