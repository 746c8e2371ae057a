/*
 * Runs a two-step cell phone verification against one account endpoint. The constructor builds the
 * whole form and wires its handlers. Send Code posts the number so that a code is sent, and on
 * success reveals the code entry, the Verify Code button and a hint label. Verify Code then sends
 * the number together with the entered code and, on success, hides the form and reveals a
 * confirmation label and a Go Back button. Both steps read the current phone entry text, so the
 * number can be edited between them, and OnEntryTextChanged caps the code's length.
 */
using caldaZo.Common.components.elements;
using caldaZo.Common.components.views;
using caldaZo.Common.library.logic;
using caldaZo.Common.resources;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
    public class VerifyCellPhonePage : ContentPageExtendedView
    {
        /// <summary>
        /// Holds, in order, the confirmation label, the Go Back button and the form stack; at first
        /// only the form is visible.
        /// </summary>
        StackLayout mainStack = new StackLayout();

        /// <summary>
        /// The given number pre-fills the phone entry. Any exception while building the page is
        /// only reported to analytics.
        /// </summary>
        public VerifyCellPhonePage(string cellPhone)
        {
            try
            {
                Title = "Verify Cell Phone";
                BackgroundColor = Color.White;

                
                ToolbarItems.Add(new ToolbarItem("Menu", "", () =>
                {
                    ((MainPage)Application.Current.MainPage).IsPresented = true;
                }));
                
                // Top margin shared by the heading and the confirmation label.
                var labelsMargin = new Thickness(0.0, 10, 0.0, 0.0);

                StackLayout stack = new StackLayout
                {
                    Padding = 5,
                    Spacing = 0,
                    Children = {
                        new Label { FontAttributes = FontAttributes.Bold, Text = "Verify Cell Phone", Margin = labelsMargin, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14 },
                        new Label { Text = "Your cell phone number must include the full number. Including the Country Code, Area Code, and Phone Number.\n", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14 },
                        new Label { Text = "Examples:", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14 },
                        new Image { Source = "phone_example1.png", HorizontalOptions = LayoutOptions.Center }, 
                        new Image { Source = "phone_example2.png", HorizontalOptions = LayoutOptions.Center }, 
                        new Label { Text = "\nA verification code will be sent to the follow number. You will need to enter this code into the field that appears below when you click 'Send Code'.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14 }
                    }
                };

                var cellphoneEntry = new LabelEntry
                {
                    PlaceholderText = "Your Cell Phone Number",
                    EntryText = cellPhone,
                    LabelText = "Your Cell Phone",
                    EntryKeyboard = Keyboard.Telephone
                };

                stack.Children.Add(cellphoneEntry);

                var submitButton = new Button
                {
                    Text = "Send Code",
                    BackgroundColor = Color.ForestGreen,
                    FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14,
                    TextColor = Color.White,
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center
                };

                stack.Children.Add(submitButton);

                var codeSentLabel = new Label { Text = "Code Sent. If you do not receive it within a minute, check to ensure that you included the Country Code, Area Code, and Phone Number. Correct the number and click 'Send Code' again.", IsVisible = false, FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14 };
                stack.Children.Add(codeSentLabel);

                // Starts hidden and is shown only after a code has been sent successfully.
                var codeEntry = new LabelEntry
                {
                    PlaceholderText = "Verification Code",
                    EntryText = "",
                    LabelText = "Verification Code",
                    IsVisible = false,
                    Margin = new Thickness(0, 20, 0, 0),
                    EntryKeyboard = Keyboard.Numeric
                };

                // Only the code entry is length-limited; the phone entry has no such handler.
                codeEntry.Entry.TextChanged += OnEntryTextChanged;

                stack.Children.Add(codeEntry);

                var submitCodeButton = new Button
                {
                    Text = "Verify Code",
                    BackgroundColor = Color.ForestGreen,
                    FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14,
                    TextColor = Color.White,
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    IsVisible = false
                };

                stack.Children.Add(submitCodeButton);

                var verifiedLabel = new Label { FontAttributes = FontAttributes.Bold, Text = "Cell Phone Verified!", Margin = labelsMargin, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };
                // Added to mainStack rather than to the form stack, so it can still be shown after
                // the form stack is hidden on success.
                mainStack.Children.Add(verifiedLabel);

                var closeButton = new Button
                {
                    Text = "Go Back",
                    BackgroundColor = Color.ForestGreen,
                    FontSize = (Device.RuntimePlatform == "iOS") ? 13 : 14,
                    TextColor = Color.White,
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    IsVisible = false
                };

                // Returns to the previous page on the navigation stack.
                closeButton.Clicked += async (sdr, evnt) =>
                {
                    await this.Navigation.PopAsync();
                };

                mainStack.Children.Add(closeButton);

                submitCodeButton.Clicked += async (s, e) =>
                {
                    try
                    {
                        // Whitespace-only input trims to length 0 and gets the 'required' alert
                        // instead of a request.
                        if (codeEntry.Entry.Text.Trim().Length > 0)
                        {
                            Dictionary<String, object> par = new Dictionary<string, object> {
                                { "CellPhone", cellphoneEntry.Entry.Text.Trim() },
                                { "VerificationCode", codeEntry.Entry.Text.Trim() }
                            };
                            // PUT to the same endpoint that sent the code; the body pairs the
                            // trimmed phone text with the trimmed code, so " 123456 " is sent as
                            // "123456".
                            var res = await Api.SendRequestAsync(HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_VerifyCellPhone, par);
                            // Any non-success status is shown to the user as a code mismatch,
                            // while exceptions are only logged and leave the form as it was.
                            if (res.IsSuccessStatusCode)
                            {
                                stack.IsVisible = false;
                                verifiedLabel.IsVisible = true;
                                closeButton.IsVisible = true;
                            }
                            else
                            {
                                await DisplayAlert(AppResources.ErrorMessageTitle, "Verification Code did not match. Please check the code and try again.", AppResources.OkButtonText);
                            }
                        }
                        else
                        {
                            await DisplayAlert(AppResources.ErrorMessageTitle, "Verification Code required", AppResources.OkButtonText);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.GoogleAnalytics.SendException(ex);
                    }
                };

                // The button is disabled on entry and re-enabled at the end of every path through
                // the handler, so a second tap cannot start another request while one is awaited.
                submitButton.Clicked += async (sender, evt) =>
                {

                    //disable the confirm button to prevent multiple clicks
                    ((Button)sender).IsEnabled = false;

                    // errorMessages gathers the text for the single alert that is shown when
                    // validation fails.
                    bool isValid = true;
                    string errorMessages = "";

                    //check if all fields are filled in
                    if (string.IsNullOrWhiteSpace(cellphoneEntry.Entry.Text))
                    {
                        isValid = false;
                        errorMessages += "Cell Phone Required.";
                    }

                    //check if valid
                    if (isValid)
                    {
                        //disable the confirm button to prevent multiple clicks
                        (sender as Button).IsEnabled = false;

                        //create paramter collection
                        Dictionary<string, object> parameters = new Dictionary<string, object>
                        {
                            {"CellPhone", cellphoneEntry.Entry.Text.Trim() }
                        };

                        try
                        {

                            //Send request to send the verification code
                            var response = await Api.SendRequestAsync(HttpMethod.Post, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_VerifyCellPhone, parameters);
                            // Success only reveals the second step; Send Code stays usable to
                            // resend a code after correcting the number.
                            if (response.IsSuccessStatusCode)
                            {
                                codeEntry.IsVisible = true;
                                submitCodeButton.IsVisible = true;
                                codeSentLabel.IsVisible = true;
                            }
                            else
                            {
                                await DisplayAlert(AppResources.ErrorMessageTitle, "Failed to send the verification code to your cell phone number. Please check the number and try again.", AppResources.OkButtonText);
                            }
                        }
                        catch (Exception ex)
                        {
                            App.GoogleAnalytics.SendException(ex);
                            // A thrown request error replaces the whole page with an error view,
                            // whereas a failed status keeps the form and shows an alert.
                            Content = new ErrorView(this);
                        }
                    }
                    else
                    {
                        await DisplayAlert(AppResources.ErrorMessageTitle, errorMessages, AppResources.OkButtonText);
                    }

                    // Runs only after any alert has been dismissed, because each DisplayAlert is
                    // awaited first.
                    submitButton.IsEnabled = true;
                };

                mainStack.Children.Add(stack);

                Content = new ScrollView { Content = mainStack };
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
            }
        }

        /// <summary>
        /// Limits the text to 6 characters by restoring the previous value: typing a seventh digit
        /// after "123456" puts "123456" back, and pasting a longer string restores whatever was
        /// there before. The handler is detached while it sets Text so that assignment does not
        /// re-enter it.
        /// </summary>
        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            if (entry.Text.Length > 6)
            {
                ((Entry)sender).TextChanged -= OnEntryTextChanged;
                ((Entry)sender).Text = e.OldTextValue;
                ((Entry)sender).TextChanged += OnEntryTextChanged;
                return;
            }
        }

        /// <summary>
        /// Strips spaces, dashes, parentheses, dots, commas and plus signs, then prefixes a single
        /// plus, so "+1 (555) 010-0199" becomes "+15550100199".
        /// </summary>
        private static string FixNumber(string number)
        {
            return "+" + number.Replace(" ", "").Replace("-", "").Replace("(", "").Replace(")", "").Replace(".", "").Replace(",", "").Replace("+", "").Trim();
        }
    }
   
}
