/*
 * Builds a page where a signed-in user asks the account API to change their email address by
 * entering the new address and their current password. The constructor builds the layout. An outer
 * stack holds the activity indicator and an inner stack with the instructions, two entries and a
 * button. The button's click handler checks the sign-in state and requires both fields to be
 * filled. It then sends a PUT request with both values. On success it closes the page and shows a
 * toast. On failure it turns the response body into a specific alert. Signed-out users are sent to
 * the sign-in page instead.
 */
using caldaZo.Common.resources;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using caldaZo.Common.library.logic;
using caldaZo.Common.components.elements;

namespace caldaZo.Common.pages
{
    public class ChangeEmailPage : ContentPage
    {
        /// <summary>
        /// Shared by the constructor and the click handler, which toggles only its IsVisible around
        /// the request.
        /// </summary>
        private ActivityIndicator _activityIndicator;
        private StackLayout _mainStacklayout;

        public ChangeEmailPage()
        {
            _activityIndicator = new ActivityIndicator
            {
                IsRunning = false
            };

            _mainStacklayout = new StackLayout();

            // Content is assigned before the try block, so if building the form throws, the page
            // still shows the outer stack holding just the indicator.
            Content = _mainStacklayout;
            BackgroundColor = Color.White;

            // Add to the parent layout
            _mainStacklayout.Children.Add(_activityIndicator);

            try
            {
                Title = "Change Email";

                var stackLayout = new StackLayout
                {
                    Margin = new Thickness(30)
                };

                stackLayout.Children.Add(new Label
                {
                    Text = "To change your email, enter the new email and your current password, and press the 'Change Email Address' button below.",
                    FontFamily = Constants.FontFamily,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    WidthRequest = 350
                });


                stackLayout.Children.Add(new Label
                {
                    Text = "A confirmation email will be sent to the new email address; you will need to click the confirmation link in the email to finish the process.",
                    FontFamily = Constants.FontFamily,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    WidthRequest = 350
                });

                var newEmail = new BaseEntry
                {
                    Placeholder = "New Email Address",
                    FontFamily = Constants.FontFamily,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    WidthRequest = 350
                };

                stackLayout.Children.Add(newEmail);

                var currentPassword = new BaseEntry
                {
                    Placeholder = "Current Password",
                    IsPassword = true,
                    FontFamily = Constants.FontFamily,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    WidthRequest = 350
                };

                stackLayout.Children.Add(currentPassword);

                var submit = new Button
                {
                    Text = "Change Email Address",
                    BackgroundColor = Color.FromHex(Constants.Color_Green),
                    FontSize = (Device.RuntimePlatform == "iOS" ? 13 : 14),
                    TextColor = Color.White,
                    Margin = new Thickness(0, 10, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    CornerRadius = 10
                };

                // The button is disabled first so repeated taps cannot send a second request while
                // this one is awaited. Every path that finishes normally reaches the re-enable at
                // the end, and the catch re-enables it too.
                submit.Clicked += async (sender, e) =>
                {
                    try
                    {
                        submit.IsEnabled = false;

                        // Sign-in is checked on each click rather than once when the page is
                        // built, so a session that has ended since then leads to the sign-in page.
                        if (await Settings.IsLoggedIn())
                        {
                            bool valid = true;
                            // Collects one line per empty field so the user sees every problem in
                            // a single alert. For example, two blank fields give two lines.
                            string errorMessage = "";

                            // IsNullOrWhiteSpace treats null, empty and space-only text as
                            // missing. Any other text is sent unchanged, with no trimming or
                            // format check, so a badly formed address is left to the server's
                            // "email-invalid" reply.
                            if (string.IsNullOrWhiteSpace(newEmail.Text))
                            {
                                valid = false;
                                errorMessage += "'New Email Address' required.\n";
                            }

                            if (string.IsNullOrWhiteSpace(currentPassword.Text))
                            {
                                valid = false;
                                errorMessage += "'Current Password' required.\n";
                            }

                            if (valid)
                            {
                                // The keys "Email" and "Password" name the request fields. How
                                // they are serialized is up to Api.SendRequestAsync.
                                var keyPair = new Dictionary<string, dynamic>();
                                keyPair.Add("Email", newEmail.Text);
                                keyPair.Add("Password", currentPassword.Text);

                                // The indicator is shown only while the request is in flight. If
                                // the request throws, the catch hides it again.
                                _activityIndicator.IsVisible = true;
                                HttpResponseMessage result = await Api.SendRequestAsync(HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_ChangeEmail, keyPair);
                                _activityIndicator.IsVisible = false;
                                // Any 2xx status counts as success.
                                if (result.IsSuccessStatusCode)
                                {
                                    // The page is popped before the toast, so the message appears
                                    // over the page underneath.
                                    await Navigation.PopAsync();
                                    DependencyService.Get<components.interfaces.IMessage>().LongAlert("Email Changed Successfully! Check your email for the confirmation email.");
                                }
                                else
                                {
                                    // The error body is read as plain text and matched exactly
                                    // against known codes. Any other text, including a code with
                                    // different casing or extra quotes, falls through to the
                                    // generic message.
                                    string resultString = await result.Content.ReadAsStringAsync();

                                    switch (resultString)
                                    {
                                        case "email-invalid":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, "Invalid email address.", AppResources.OkButtonText);
                                            break;
                                        case "email-same":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, "New Email is the same as your Current Email!", AppResources.OkButtonText);
                                            break;
                                        case "email-exists":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, "Email address already used by another user.", AppResources.OkButtonText);
                                            break;
                                        // This code means the change went through but the
                                        // confirmation mail failed. It is still shown under the
                                        // error title, and the page stays open.
                                        case "email-changed-error":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, "Email Changed Successfully but was unable to send the confirmation Email.", AppResources.OkButtonText);
                                            break;
                                        case "password-wrong":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, "Password is invalid", AppResources.OkButtonText);
                                            break;
                                        default:
                                            await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                            break;
                                    }
                                }
                            }
                            else
                                await DisplayAlert("Invalid Field(s)", errorMessage, AppResources.OkButtonText);
                        }
                        else
                            await Navigation.PushAsync(new SignInPage(null, null));

                        // Also runs after a successful pop, so the button is re-enabled on a page
                        // that has already left the navigation stack.
                        submit.IsEnabled = true;

                    }
                    catch (Exception ex)
                    {
                        // An exception in the handler is reported to analytics, and the user
                        // sees the generic error message.
                        App.GoogleAnalytics.SendException(ex);
                        _activityIndicator.IsVisible = false;
                        submit.IsEnabled = true;
                        await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                    }
                };
                stackLayout.Children.Add(submit);

                // The indicator was already added once above, so the list is cleared before the
                // indicator and form are re-added. Without this the indicator would appear twice,
                // and it ends up above the form.
                _mainStacklayout.Children.Clear();
                _mainStacklayout.Children.Add(_activityIndicator);
                _mainStacklayout.Children.Add(stackLayout);
            }
            catch (Exception ex)
            {
                // A failure while building the form is only reported to analytics. No alert is
                // shown, and the page keeps just the indicator.
                App.GoogleAnalytics.SendException(ex);
            }
        }
    }
}
