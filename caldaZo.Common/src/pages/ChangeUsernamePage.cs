/*
 * Builds a Xamarin.Forms page where a signed-in user changes their username by submitting a new
 * name and their current password as a PUT to the common API. The constructor builds the layout in
 * code, and all request logic runs in the button's click handler. That handler disables the
 * button, checks sign-in, validates both fields, sends the request, then either shows a toast and
 * pops the page or maps the server's error code to an alert. The button is re-enabled in every
 * outcome through the finally block.
 */
using caldaZo.Common.components.interfaces;
using caldaZo.Common.library.logic;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
    public class ChangeUsernamePage : ContentPage
    {
        public ChangeUsernamePage()
        {
            try
            {
                Title = "Change Username";

                // One shared top margin of 5 for both field labels, so each sits slightly below
                // the control above it.
                Thickness thickness = new Thickness(0, 5, 0, 0);

                StackLayout layout = new StackLayout()
                {
                    Margin = new Thickness(5)
                };
                layout.Children.Add(new Label()
                {
                    Text = "To change your username, enter your new username and current password, then press the 'Save New Username' button below."
                });
                layout.Children.Add(new Label()
                {
                    Text = "New Username",
                    FontSize = 14,
                    Margin = thickness
                });

                Entry newUsername = new Entry()
                {
                    Placeholder = "New Username"
                };
                layout.Children.Add(newUsername);

                layout.Children.Add(new Label()
                {
                    Text = "Current Password",
                    FontSize = 14,
                    Margin = thickness
                });

                Entry currentPassword = new Entry()
                {
                    Placeholder = "Current Password",
                    IsPassword = true
                };
                layout.Children.Add(currentPassword);

                Button submit = new Button()
                {
                    Text = "Save New Username"
                };

                // The async handler reads both entries when the button is clicked, not when the
                // page is built, so it always sends whatever the user has typed at that moment.
                submit.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // Disabling the button before the first await stops repeated taps from
                        // sending duplicate requests while one is still pending.
                        submit.IsEnabled = false;
                        // A signed-out user goes straight to sign-in without any field validation.
                        if (await Settings.IsLoggedIn())
                        {
                            bool validInput = true;
                            // Messages accumulate rather than stopping at the first failure, so
                            // leaving both fields empty produces one alert listing two lines.
                            string validationLogs = "";

                            // IsNullOrWhiteSpace rejects null, empty and whitespace-only text such
                            // as "   ", but accepted values are sent as typed, without trimming.
                            if (string.IsNullOrWhiteSpace(newUsername.Text))
                            {
                                validInput = false;
                                validationLogs += "'New Username' required.\n";
                            }

                            if (string.IsNullOrWhiteSpace(currentPassword.Text))
                            {
                                validInput = false;
                                validationLogs += "'Current Password' required.\n";
                            }

                            if (validInput)
                            {
                                // These key names form the request body and must match what the
                                // endpoint expects; the password is sent exactly as entered.
                                var requestValue = new System.Collections.Generic.Dictionary<string, object>
                                {
                                    { "Username", newUsername.Text },
                                    { "Password", currentPassword.Text }
                                };

                                // The full URL is the configured base address with the endpoint
                                // path appended by plain string concatenation.
                                HttpResponseMessage changeUsernameResponse = await Api.SendRequestAsync(
                                    HttpMethod.Put,
                                    App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_ChangeUsername,
                                    requestValue);

                                if (changeUsernameResponse.IsSuccessStatusCode)
                                {
                                    DependencyService.Get<IMessage>().LongAlert("Successfully Changed Username!");
                                    // Popping returns to the page that pushed this one, so the
                                    // page is expected to sit on a navigation stack.
                                    await Navigation.PopAsync();
                                }
                                else
                                {
                                    // A failed response is read as JSON with an ErrorMessage
                                    // field. An empty body gives the general error; if parsing
                                    // throws, the catch below logs it and shows the same.
                                    ChangeUsernameErrorResponse errorResponse = JsonConvert.DeserializeObject<ChangeUsernameErrorResponse>(await changeUsernameResponse.Content.ReadAsStringAsync());

                                    // The null-conditional lets a null deserialization result
                                    // reach the default branch instead of throwing.
                                    switch (errorResponse?.ErrorMessage)
                                    {
                                        // Each case compares against an exact server error code;
                                        // any code not listed here, differing in case or with
                                        // extra text, falls to default.
                                        case "account.username-invalid":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, "Username must be 3-20 characters, letter and numbers and not vulgar.", AppResources.OkButtonText);
                                            break;

                                        case "account.username-same":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, "New Username is same as your Current Username!", AppResources.OkButtonText);
                                            break;

                                        case "account.username-unknown":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, "Failed to Save Username. Please try again.", AppResources.OkButtonText);
                                            break;

                                        case "account.username-inuse":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, "Username already used by another user.", AppResources.OkButtonText);
                                            break;

                                        case "account.password-incorrect":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, "Incorrect Password.", AppResources.OkButtonText);
                                            break;

                                        // Covers unrecognised codes and a null ErrorMessage alike.
                                        default:
                                            await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // Lists every missing field gathered above; no request is sent in
                                // this branch.
                                await DisplayAlert("Invalid Field(s)", validationLogs, AppResources.OkButtonText);
                            }
                        }
                        else
                        {
                            // Sign-in opens on top of this page, so after signing in the user can
                            // come back and submit again.
                            await Navigation.PushAsync(new SignInPage(null, null));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are reported to analytics and the user sees a general error.
                        App.GoogleAnalytics.SendException(ex);
                        await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                    }
                    finally
                    {
                        // Runs after success, failure and exceptions alike, including after the
                        // page has already been popped.
                        submit.IsEnabled = true;
                    }
                };
                layout.Children.Add(submit);

                Content = layout;
            }
            catch (Exception ex)
            {
                // If building the layout throws, the error is reported but Content may never be
                // set, leaving the page blank.
                App.GoogleAnalytics.SendException(ex);
            }
        }
    }

    /// <summary>
    /// Minimal shape for the error body; Newtonsoft matches the JSON property to ErrorMessage
    /// case-insensitively, and unrecognised fields are ignored.
    /// </summary>
    class ChangeUsernameErrorResponse
    {
        public string ErrorMessage { get; set; }
    }
}
