/*
 * Submits the get-approved form for one auction and turns the server's answer into navigation or
 * an alert. submitForm checks the fields with validateFields and then sends getSubmitData() as a
 * PUT to the approval endpoint for the current auction. On a success status it logs an analytics
 * event, parses the body and hands it to handleSuccessSubmitResponse, which opens the terms page.
 * On any other status the raw body goes to handleFailSubmitResponse. That method maps a bare error
 * code, or a JSON list of field codes, to readable alert text. The submit button is disabled while
 * a submission is in flight.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using caldaZo.components.interfaces;
using caldaZo.components.notifications;
using caldaZo.components.views;
using caldaZo.library.logic;
using caldaZo.models;
using caldaZo.models.classes;
using caldaZo.resources;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace caldaZo.pages
{
    public partial class GetApprovedPage : ContentPageExtendedView
    {
        /// <summary>
        /// Button event handler, so it is async void and nothing awaits it. Every await below runs
        /// before the button is enabled again.
        /// </summary>
        public async void submitForm(object sender, EventArgs e)
        {
            // Disabled first so a second tap cannot start another validation or PUT while this one
            // is still awaiting.
            submitButton.IsEnabled = false;
            // validateFields returns a pair: whether the form is acceptable and the text to show
            // when it is not. Nothing is sent when it fails.
            var (isValid, invalidMessage) = validateFields();
            if (!isValid)
            {
                await DisplayAlert("Invalid Field(s)", invalidMessage, AppResources.OkButtonText);
                // Enabled again so the user can correct the fields and submit once more.
                submitButton.IsEnabled = true;
                return;
            }

            // The URL is the CommonAPI base followed by the GetApproved template, with its
            // "{{auctionID}}" placeholder replaced by the auction's ID. For an ID of 42 the
            // placeholder becomes "42". The request body comes from getSubmitData().
            var response = await Api.SendRequestAsync(
                HttpMethod.Put,
                App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.GetApproved.Replace("{{auctionID}}",
                    getApprovedData.AuctionApproval.AuctionID.ToString()),
                getSubmitData()
            );
            // IsSuccessStatusCode is true only for status codes 200 to 299. Every other status,
            // including redirects, takes the failure branch.
            if (response.IsSuccessStatusCode)
            {
                // Records the approval with the auction ID and the logged-in username. It is sent
                // before the body is read, so it fires even if parsing below throws.
                App.GoogleAnalytics.SendEvent("User Got Approved", new Dictionary<string, string>
                {
                    {"AuctionID", getApprovedData.AuctionApproval.AuctionID.ToString()},
                    {"Username", Settings.LoginUsername},
                });

                // The success body is read as text and deserialized into a
                // GetApprovedSubmitResultObject before being handed on.
                var submitResponse = JsonConvert.DeserializeObject<GetApprovedSubmitResultObject>(
                    await response.Content.ReadAsStringAsync());

                // handleSuccessSubmitResponse is async void, so this call returns once navigation
                // starts. The button is then enabled without waiting for the new page.
                handleSuccessSubmitResponse(submitResponse);
            }
            else
            {
                // The failure body is kept as a raw string because it can be either a single error
                // code or a JSON object. handleFailSubmitResponse decides which.
                var submitResponse = await response.Content.ReadAsStringAsync();
                await handleFailSubmitResponse(submitResponse);
            }
            // Reached after either branch has finished its alerts, so the user can try again.
            submitButton.IsEnabled = true;
        }

        /// <summary>
        /// Turns a failed response body into one alert. The order is: an empty body gives the
        /// generic message, an exact known code gives its own message, and anything else is parsed
        /// as a ValidationError with a list of field codes.
        /// </summary>
        private async System.Threading.Tasks.Task handleFailSubmitResponse(string submitString)
        {
            // An empty or whitespace-only body carries no code, so only the generic unknown-error
            // alert is possible.
            if (string.IsNullOrWhiteSpace(submitString))
            {
                await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                return;
            }
            // The whole body is compared to each case with exact, case-sensitive equality. A code
            // with extra whitespace or surrounding quotes matches nothing and falls to the JSON
            // attempt in default.
            switch (submitString)
            {
                // Card-related codes from here to payment-validation each get a specific message
                // telling the user what to check or change.
                case "payment-addcard-failed":
                    await DisplayAlert(
                        AppResources.ErrorMessageTitle,
                        "Failed to add the credit card. Double-check your address and card details, and try again. Please contact support if you continue to have issues.",
                        AppResources.OkButtonText
                    );
                    break;

                // Shown with the error title like the other codes. Nothing else changes, and the
                // button is still enabled again afterwards in submitForm.
                case "banned-ip":
                    await DisplayAlert(
                        AppResources.ErrorMessageTitle,
                        "You are permanently banned. Your IP Address and actions are being recorded.",
                        AppResources.OkButtonText
                    );
                    break;

                case "payment-authfail":
                    await DisplayAlert(
                        AppResources.ErrorMessageTitle,
                        "Card authorization failed. Please try again or try a different card.",
                        AppResources.OkButtonText
                    );
                    break;

                case "payment-type-invalid":
                    await DisplayAlert(
                        AppResources.ErrorMessageTitle,
                        "The card you are attempting to use is not accepted. Please use a different card.",
                        AppResources.OkButtonText
                    );
                    break;

                case "payment-number-invalid":
                    await DisplayAlert(
                        AppResources.ErrorMessageTitle,
                        "Invalid card number. Please check the number and try again.",
                        AppResources.OkButtonText
                    );
                    break;

                case "payment-expiry-invalid":
                    await DisplayAlert(
                        AppResources.ErrorMessageTitle,
                        "Invalid expiry date. Please check the date and try again.",
                        AppResources.OkButtonText
                    );
                    break;

                case "payment-expiry-expired":
                    await DisplayAlert(
                        AppResources.ErrorMessageTitle,
                        "An expired credit card expiry date was entered. Please check the date and try again.",
                        AppResources.OkButtonText
                    );
                    break;

                // Differs from payment-expiry-expired: the card is still valid, but the message
                // asks for a different card because it expires too soon.
                case "payment-expiry-expiring":
                    await DisplayAlert(
                        AppResources.ErrorMessageTitle,
                        "The credit card entered will expire too soon. Please use a different card and try again.",
                        AppResources.OkButtonText
                    );
                    break;

                case "payment-cvc-invalid":
                    await DisplayAlert(
                        AppResources.ErrorMessageTitle,
                        "Invalid CVC/CVV number was entered. Please check the number and try again.",
                        AppResources.OkButtonText
                    );
                    break;

                case "payment-validation":
                    await DisplayAlert(
                        AppResources.ErrorMessageTitle,
                        "Card Validation failed for an unknown reason. Please try again or try a different card.",
                        AppResources.OkButtonText
                    );
                    break;

                // These five codes share the generic unknown-error message, so the user gets no
                // detail for them.
                case "invalid-auction":
                case "invalid-param":
                case "invalid-user":
                case "payment-missing":
                case "payment-invalid":
                    await DisplayAlert(
                        AppResources.ErrorMessageTitle,
                        AppResources.GeneralUnknownErrorMessage,
                        AppResources.OkButtonText
                    );
                    break;

                // Any other non-empty body is treated as JSON describing one or more field errors.
                default:
                    try
                    {
                        // Text that is not valid JSON makes DeserializeObject throw, which lands
                        // in the catch below. A literal JSON null yields a null object and takes
                        // the else branch.
                        var submitErrors = JsonConvert.DeserializeObject<ValidationError>(submitString);
                        if (submitErrors != null)
                        {
                            // Messages are concatenated, each ending in a newline, so the alert
                            // shows one problem per line in the order the server listed them.
                            var errors = "";
                            // If info is null, reading Count throws and the catch reports it. With
                            // an empty list, errors stays "" and the alert below appears with an
                            // empty body.
                            if (submitErrors.info.Count > 0)
                            {
                                foreach (var info in submitErrors.info)
                                {
                                    // Each code maps to one sentence. A code listed twice by the
                                    // server appears twice in the alert.
                                    switch (info)
                                    {
                                        // The field codes follow the pattern field-missing or
                                        // field-invalid, named after the fields the server
                                        // checked.
                                        case "names-invalid":
                                            errors += "Your first and last names are required.\n";
                                            break;
                                        case "email-invalid":
                                            errors += "An email address is required.\n";
                                            break;
                                        case "phones-missing":
                                            errors += "Please provide at least one phone number.\n";
                                            break;
                                        case "cellPhone-invalid":
                                            errors += "Cell-phone number is invalid.\n";
                                            break;
                                        case "homePhone-invalid":
                                            errors += "Home-phone number is invalid.\n";
                                            break;
                                        case "workPhone-invalid":
                                            errors += "Work-phone number is invalid.\n";
                                            break;
                                        case "billingAddress-missing":
                                            errors += "Billing street address is missing.\n";
                                            break;
                                        case "billingCity-missing":
                                            errors += "Billing city is missing.\n";
                                            break;
                                        case "billingCountry-missing":
                                            errors += "Billing country is missing.\n";
                                            break;
                                        case "billingPostalCode-missing":
                                            errors += "Billing postal code is missing.\n";
                                            break;
                                        case "shippingAddress-missing":
                                            errors += "Shipping address is missing.\n";
                                            break;
                                        case "shippingCity-missing":
                                            errors += "Shipping city is missing.\n";
                                            break;
                                        case "shippingCountry-missing":
                                            errors += "Shipping country is missing.\n";
                                            break;
                                        case "shippingPostalCode-missing":
                                            errors += "Shipping postal code is missing.\n";
                                            break;
                                        case "companyName-missing":
                                            errors += "Company name is missing.\n";
                                            break;
                                        case "companyTaxNumber-missing":
                                            errors += "Company tax-number is missing.\n";
                                            break;
                                        case "birthDate-missing":
                                            errors += "Your birth-date is missing.\n";
                                            break;
                                        case "birthDate-invalid":
                                            errors += "The provided birth-date is invalid.\n";
                                            break;
                                        case "idType-missing":
                                            errors += "Type of ID is missing.\n";
                                            break;
                                        case "idNumber-missing":
                                            errors += "ID number is missing.\n";
                                            break;
                                        case "idCountry-missing":
                                            errors += "ID country is missing.\n";
                                            break;
                                        case "bankName-missing":
                                            errors += "Bank name is missing.\n";
                                            break;
                                        case "bankContactName-missing":
                                            errors += "Bank contact-name is missing.\n";
                                            break;
                                        case "bankContactPhone-missing":
                                            errors += "Bank contact-phone is missing.\n";
                                            break;
                                        case "bankContactPhone-invalid":
                                            errors += "Bank contact-phone is invalid.\n";
                                            break;
                                        case "externalMembershipId-missing":
                                            errors += "Membership is missing.\n";
                                            break;
                                        case "reference-missing":
                                            errors += "Please provide previous-auction references.\n";
                                            break;
                                        case "referralRepresentative-missing":
                                            errors += "Referral representative is missing.\n";
                                            break;
                                        case "fflpalLicense-missing":
                                            errors += "FFL/PAL license is missing.\n";
                                            break;
                                        case "fflpalLicenseExpiry-missing":
                                            errors += "FFL/PAL expiry is missing.\n";
                                            break;
                                        case "fflpalLicenseExpiry-invalid":
                                            errors += "FFL/PAL expiry is invalid.\n";
                                            break;
                                        case "picTailTagNumber-missing":
                                            errors += "PIC/Tail tag number is missing.\n";
                                            break;
                                        case "settlingAgent-missing":
                                            errors += "Livestock settling agent is missing.\n";
                                            break;
                                        case "settlingAgentContactName-missing":
                                            errors += "Livestock settling agent is missing.\n";
                                            break;
                                        case "settlingAgentContactPhone-missing":
                                            errors += "Livestock settling agent phone is missing.\n";
                                            break;
                                        case "settlingAgentContactPhone-invalid":
                                            errors += "Livestock settling agent phone is invalid.\n";
                                            break;
                                        case "shippingPreference-missing":
                                            errors += "Choose a shipping/pickup preference.\n";
                                            break;
                                        case "preferredPaymentMethod-missing":
                                            errors += "Choose your preferred method of payment.\n";
                                            break;
                                        case "paymentMethod-invalid":
                                            errors += "Credit-card information is invalid.\n";
                                            break;
                                        // A conflict on the payment method asks the user to
                                        // refresh rather than to correct any input.
                                        case "paymentMethod-conflict":
                                            errors += "An issue occurred on the page, refresh and try again.\n";
                                            break;
                                        case "paymentMethod-name-missing":
                                            errors += "Credit-card holder's name is missing.\n";
                                            break;
                                        case "paymentMethod-number-missing":
                                            errors += "Credit-card number is missing.\n";
                                            break;
                                        case "paymentMethod-address-missing":
                                            errors += "Credit-card street address is missing.\n";
                                            break;
                                        case "paymentMethod-city-missing":
                                            errors += "Credit-card (address) city is missing.\n";
                                            break;
                                        case "paymentMethod-country-missing":
                                            errors += "Credit-card (address) country is missing.\n";
                                            break;
                                        case "paymentMethod-postalCode-missing":
                                            errors += "Credit-card (address) postal-code is missing.\n";
                                            break;
                                        case "paymentMethod-expiry-invalid":
                                            errors +=
                                                "Credit-card expiry date is invalid. You may need to update your card in settings.\n";
                                            break;
                                        case "spendingLimit-missing":
                                            errors += "Provide your maximum spending-limit.\n";
                                            break;
                                        case "spendingLimit-invalid":
                                            errors += "Your requested spending-limit is invalid.\n";
                                            break;
                                        // Unrecognised codes are appended verbatim. For example,
                                        // info ["email-invalid", "foo"] produces "An email address
                                        // is required.\nfoo\n", so new server codes still reach
                                        // the user.
                                        default:
                                            errors += info + "\n";
                                            break;
                                    }
                                }
                            }
                            // All field problems go into a single alert titled "Error(s)", not one
                            // alert per code.
                            await DisplayAlert("Error(s)", errors, AppResources.OkButtonText);
                        }
                        else
                            await DisplayAlert(
                                AppResources.ErrorMessageTitle,
                                AppResources.GeneralUnknownErrorMessage,
                                AppResources.OkButtonText
                            );
                    }
                    catch (Exception e)
                    {
                        // Parse failures and null-list errors are reported to analytics before the
                        // user sees the generic message. The exception is not rethrown.
                        App.GoogleAnalytics.SendException(e);
                        await DisplayAlert(
                            AppResources.ErrorMessageTitle,
                            AppResources.GeneralUnknownErrorMessage,
                            AppResources.OkButtonText
                        );
                    }

                    // Ends the default case. Every path through this method shows exactly one
                    // alert.
                    break;
            }
        }

        /// <summary>
        /// Called only after a success status, once the body has been parsed.
        /// </summary>
        private async void handleSuccessSubmitResponse(GetApprovedSubmitResultObject submitResponse)
        {
            // Pushes the terms page on top of this one, so the user can navigate back to this
            // form.
            await Navigation.PushAsync(new TermsAndConditonsPage());
        }
    }
}
