/*
 * Lets a user confirm a cell phone number in two steps against the same account endpoint. The
 * "Send Code" button POSTs the number to request a code. The "Verify Code" button then PUTs the
 * number and the typed code. Every control is built in the constructor. The handlers share state
 * by capturing those controls in their closures rather than through fields. The code controls stay
 * hidden until a send succeeds, and a confirmed code swaps the input area for a success message
 * and a "Go Back" button.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using caldaZo.components.elements;
using caldaZo.components.views;
using caldaZo.library.logic;
using caldaZo.resources;
using Xamarin.Forms;

namespace caldaZo.pages
{
    /// <summary>
    /// Plain holder of three string properties with public getters and setters.
    /// </summary>
    internal class TermsAndConditionsObject
    {
        public string auctionTitle { get; set; }
        public string auctioneerName { get; set; }
        public string auctionTerms { get; set; }
    }

    /// <summary>
    /// Holds no per-instance state besides mainStack, because each control the handlers need is a
    /// local captured by its lambda.
    /// </summary>
    public class VerifyCellPhonePage : ContentPageExtendedView
    {
        /// <summary>
        /// Outer container that the ScrollView wraps; it ends up holding verifiedLabel, closeButton
        /// and then stack, so hiding stack leaves only the success message and button.
        /// </summary>
        StackLayout mainStack = new StackLayout();

        /// <summary>
        /// cellPhone pre-fills the number field. Content is assigned only as the last step of the
        /// try, so an exception anywhere during construction is reported to analytics and leaves
        /// the page without content.
        /// </summary>
        public VerifyCellPhonePage(string cellPhone)
        {
            try
            {
                this.Title = "Verify Cell Phone";
                this.BackgroundColor = Color.White;

                // Opens the flyout by casting the application's main page to MainPage, which
                // throws if the root page is of another type.
                ToolbarItems.Add(new ToolbarItem(@"Menu", "", () =>
                {
                    ((MainPage)Application.Current.MainPage).IsPresented = true;
                }));

                Thickness topMargin = new Thickness(0, 5, 0, 0);
                // Gives the header label and verifiedLabel 10 units of space above them.
                Thickness headerMargin = new Thickness(0, 10, 0, 0);

                // Every label and button uses font size 13 on iOS and 14 elsewhere.
                var stack = new StackLayout
                {
                    Spacing = 0,
                    Padding = 5,
                    Children =
                    {
                        new Label{ FontAttributes = FontAttributes.Bold, Text = "Verify Cell Phone", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, Margin = headerMargin, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14 },
                        new Label{ Text = "Your cell phone number must include the full number. Including the Country Code, Area Code, and Phone Number.\n", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14 },
                        new Label{ Text = "Examples:", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14 },
                        new Image{ Source = @"phone_example1.png", HorizontalOptions=LayoutOptions.Center },
                        new Image{ Source = @"phone_example2.png", HorizontalOptions=LayoutOptions.Center },
                        new Label{ Text = "\nA verification code will be sent to the follow number. You will need to enter this code into the field that appears below when you click 'Send Code'.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14 }
                    }
                };

                // Both click handlers read and trim the text of this control's inner Entry, not
                // the initial cellPhone argument.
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
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                    TextColor = Color.White,
                    WidthRequest = 250,
                    HorizontalOptions=LayoutOptions.Center
                };

                stack.Children.Add(submitButton);

                // Shown after a successful send; it stays visible for later sends.
                var codeSentLabel = new Label
                {
                    Text = "Code Sent. If you do not receive it within a minute, check to ensure that you included the Country Code, Area Code, and Phone Number. Correct the number and click 'Send Code' again.",
                    IsVisible = false,
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                };

                stack.Children.Add(codeSentLabel);

                // Hidden with the verify button until a code has been sent; the six-character
                // limit below applies to its inner Entry.
                var codeEntry = new LabelEntry
                {
                    PlaceholderText = "Verification Code",
                    EntryText = "",
                    LabelText = "Verification Code",
                    IsVisible = false,
                    Margin = new Thickness(0, 20, 0, 0),
                    EntryKeyboard = Keyboard.Numeric
                };

                codeEntry.Entry.TextChanged += OnEntryTextChanged;

                stack.Children.Add(codeEntry);

                var submitCodeButton = new Button
                {
                    Text = "Verify Code",
                    BackgroundColor = Color.ForestGreen,
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                    TextColor = Color.White,
                    WidthRequest = 250,
                    HorizontalOptions=LayoutOptions.Center,
                    IsVisible=false
                };

                stack.Children.Add(submitCodeButton);

                var verifiedLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Text = "Cell Phone Verified!",
                    Margin = headerMargin,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    IsVisible = false
                };

                // Added to mainStack rather than stack so it can stay visible once stack is
                // hidden.
                mainStack.Children.Add(verifiedLabel);


                var closeButton = new Button { Text = "Go Back", BackgroundColor = Color.ForestGreen, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextColor = Color.White, WidthRequest = 250, HorizontalOptions=LayoutOptions.Center, IsVisible = false };

                closeButton.Clicked += async (sdr, evnt) =>
                {
                    await Navigation.PopAsync();
                };

                mainStack.Children.Add(closeButton);

                // Rejects a blank or whitespace-only code with an alert before any request.
                // Otherwise it sends the trimmed number and code, so the number currently in the
                // field is the one that gets verified.
                submitCodeButton.Clicked += async (s, e) =>
                    {
                        try
                        {
                            if (codeEntry.Entry.Text.Trim().Length > 0)
                            {

                                var data = new Dictionary<string, object>
                                {
                                    {"CellPhone", cellphoneEntry.Entry.Text.Trim()},
                                    {"VerificationCode", codeEntry.Entry.Text.Trim()}
                                };
                                // Same URL as the send step; only the HTTP method (PUT versus
                                // POST) tells the server which step this is.
                                var response = await Api.SendRequestAsync(HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_VerifyCellPhone, data);

                                if (response.IsSuccessStatusCode)
                                {
                                    stack.IsVisible = false;
                                    verifiedLabel.IsVisible = true;
                                    closeButton.IsVisible = true;
                                }
                                else
                                {
                                    // Any non-success status is reported as a code mismatch,
                                    // whatever the actual cause.
                                    await DisplayAlert(AppResources.ErrorMessageTitle, "Verification Code did not match. Please check the code and try again.", AppResources.OkButtonText);
                                }
                            }
                            else
                            {
                                await DisplayAlert(AppResources.ErrorMessageTitle, "Verification Code required", AppResources.OkButtonText);
                            }
                        }
                        catch (Exception exc)
                        {
                            // Exceptions are only reported, so the user sees no message and the
                            // page stays as it was.
                            App.GoogleAnalytics.SendException(exc);
                        }
                    };

                // Disables the button for the whole handler so repeat taps cannot start
                // overlapping requests, then re-enables it at the end whatever the outcome.
                submitButton.Clicked += async (sdr, evnt) =>
                {
                    submitButton.IsEnabled = false;
                    var isSuccessfull = true;
                    var message = "";

                    // Null, empty and whitespace-only text all count as missing.
                    if (String.IsNullOrWhiteSpace(cellphoneEntry.Entry.Text))
                    {
                        isSuccessfull = false;
                        message += "Cell Phone Required.";
                    }

                    if (!isSuccessfull)
                    {
                        await DisplayAlert(AppResources.ErrorMessageTitle, message, AppResources.OkButtonText);
                    }
                    else
                    {
                        submitButton.IsEnabled = false;
                        // The number is sent trimmed but otherwise exactly as typed.
                        var data = new Dictionary<string, object>
                        {
                            {"CellPhone", cellphoneEntry.Entry.Text.Trim()}
                        };
                        try
                        {
                            var response = await Api.SendRequestAsync(HttpMethod.Post, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_VerifyCellPhone, data);

                            if (response.IsSuccessStatusCode)
                            {
                                // Pressing "Send Code" again re-sends to the current number; these
                                // controls simply remain visible.
                                codeEntry.IsVisible = true;
                                submitCodeButton.IsVisible = true;
                                codeSentLabel.IsVisible = true;
                            }
                            else
                            {
                                await DisplayAlert(AppResources.ErrorMessageTitle, "Failed to send the verification code to your cell phone number. Please check the number and try again.", AppResources.OkButtonText);
                            }
                        }
                        catch (Exception exc)
                        {
                            App.GoogleAnalytics.SendException(exc);
                            // Replaces the whole page content with the error view, so the form is
                            // no longer reachable on this page.
                            Content = new ErrorView(this);
                        }

                    }

                    // Also runs after the ErrorView swap, re-enabling a button that is no longer
                    // on screen.
                    submitButton.IsEnabled = true;
                };

                // Added after verifiedLabel and closeButton, so the form appears below them in
                // mainStack.
                mainStack.Children.Add(stack);
                // Wrapped in a ScrollView because the instructions, images and fields can be
                // taller than the screen.
                Content = new ScrollView { Content = mainStack };

            }
            catch (Exception exc)
            {
                App.GoogleAnalytics.SendException(exc);
            }
          
        }

        /// <summary>
        /// Caps the text at six characters by putting back the previous value. The handler is
        /// detached during the revert so that setting Text does not re-enter it. Example: typing a
        /// seventh digit onto "123456" raises the event with "1234567" (length 7 &gt; 6), and the
        /// text returns to "123456". A long paste is undone as a whole.
        /// </summary>
        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            if (entry.Text.Length > 6)
            {
                entry.TextChanged -= OnEntryTextChanged;
                entry.Text = e.OldTextValue;
                entry.TextChanged += OnEntryTextChanged;
            }
        }

        /// <summary>
        /// Removes spaces, dashes, parentheses, dots, commas and plus signs, trims any remaining
        /// outer whitespace, then prefixes one "+". Example: "+1 (555) 123-4567" becomes
        /// "+15551234567".
        /// </summary>
        private static string FixNumber(string number)
        {
            return "+" + number.Replace(" ", "").Replace("-", "").Replace("(", "").Replace(")", "").Replace(".", "").Replace(",", "").Replace("+", "").Trim();
        }
    }
}
