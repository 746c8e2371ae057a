/*
 * Builds a form that lets a user change the account email: two instruction labels, a new-email
 * entry, a current-password entry and a submit button. The click handler first checks
 * `Settings.IsLoggedIn`, then requires both fields to be non-blank, then sends a PUT with the
 * entered values to the change-email endpoint. A failure response body is matched against known
 * codes to pick an alert. On success the page is popped and a toast is shown. The activity
 * indicator and the button's enabled state are shared between the constructor and the handler and
 * are toggled around the request.
 */
using System;
using caldaZo.components.elements;
using caldaZo.resources;
using Xamarin.Forms;

namespace caldaZo.pages
{
    public class ChangeEmailPage : ContentPage
    {		
        /// <summary>
        /// Created once and placed in the outer layout by the constructor. The click handler shows
        /// and hides it only through `IsVisible`.
        /// </summary>
        ActivityIndicator _activityIndicator = new ActivityIndicator { IsRunning = false };
        /// <summary>
        /// Becomes the page's `Content`. It first holds only the indicator and later the indicator
        /// plus the finished form.
        /// </summary>
        StackLayout _mainStacklayout = new StackLayout();

        public ChangeEmailPage()
        {
            BackgroundColor = Color.White;

            // Assigning `Content` before the form is built means the page still has the
            // indicator-only layout as content if building the form throws.
            _mainStacklayout.Children.Add(_activityIndicator);
            Content = _mainStacklayout;
            
            // Any exception while building the controls is only sent to analytics, so the page
            // then stays showing just the indicator.
            try
            {
                Title = "Change Email";
                var mainLayout = new StackLayout { Margin = new Thickness(30) };
                mainLayout.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Text = "To change your email, enter the new email and your current password, and press the 'Change Email Address' button below.",
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = Constants.FontFamily,
                    WidthRequest = 350
                });

                mainLayout.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Text = "A confirmation email will be sent to the new email address; you will need to click the confirmation link in the email to finish the process.",
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = Constants.FontFamily,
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
                mainLayout.Children.Add(newEmail);

                var currentPassword = new BaseEntry
                {
                    Placeholder = "Current Password",
                    IsPassword = true,
                    FontFamily = Constants.FontFamily,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    WidthRequest = 350
                };
                mainLayout.Children.Add(currentPassword);

                // Font size is 13 on iOS and 14 on every other platform.
                var submit = new Button
                {
                    Text = "Change Email Address",
                    BackgroundColor = Color.FromHex(Constants.Color_Green),
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 10, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    CornerRadius = 10
                };

                // The async lambda catches its own exceptions, so nothing it throws escapes into
                // the event invoker.
                submit.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // Disabled at the start so repeated taps cannot start overlapping requests
                        // while the awaits below run. It is turned back on after any normal path
                        // finishes, or in the catch.
                        submit.IsEnabled = false;
                        if (await library.logic.Settings.IsLoggedIn())
                        {
                            // Both checks run even when the first fails, so the alert can list
                            // every problem. With both fields blank, the message has two lines:
                            // the email line, then the password line.
                            var isInputValid = true;
                            var errorMessage = "";

                            // `IsNullOrWhiteSpace` treats null, empty and all-space text as
                            // missing. Text that passes is sent as typed, not trimmed.
                            if (string.IsNullOrWhiteSpace(newEmail.Text))
                            {
                                isInputValid = false;
                                errorMessage += "'New Email Address' required.\n";
                            }

                            if (string.IsNullOrWhiteSpace(currentPassword.Text))
                            {
                                isInputValid = false;
                                errorMessage += "'Current Password' required.\n";
                            }

                            if (isInputValid)
                            {
                                // The new address goes under the key `"Email"` and the current
                                // password under `"Password"` in the request body.
                                var signInDict = new System.Collections.Generic.Dictionary<string, object>();

                                signInDict.Add("Email", newEmail.Text);
                                signInDict.Add("Password", currentPassword.Text);
                                _activityIndicator.IsVisible = true;

                                // The URL is the common API base from app settings concatenated
                                // with the change-email path, and the verb is PUT.
                                var response = await library.logic.Api.SendRequestAsync(System.Net.Http.HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_ChangeEmail, signInDict);
                                // The indicator is hidden only after the request returns. If
                                // SendRequestAsync throws, control jumps to the catch, which
                                // hides the indicator.
                                _activityIndicator.IsVisible = false;
                                // On a non-success status, the body is read as plain text and
                                // compared exactly to the codes below. A body of `"email-exists"`
                                // shows the "already used" alert, while any other text, including
                                // an empty body, falls to the default general error.
                                if (response.IsSuccessStatusCode == false)
                                {
                                    var statusCode = await response.Content.ReadAsStringAsync();
                                    switch (statusCode)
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
                                else
                                {
                                    // The page is popped first, and then the confirmation toast is
                                    // shown through the platform's `IMessage` implementation from
                                    // `DependencyService`.
                                    await Navigation.PopAsync();
                                    DependencyService.Get<components.interfaces.IMessage>().LongAlert("Email Changed Successfully! Check your email for the confirmation email.");
                                }
                            }
                            else
                                await DisplayAlert("Invalid Field(s)", errorMessage, AppResources.OkButtonText);
                        }
                        else
                        {
                            // When not signed in, a sign-in page is pushed with two null arguments
                            // on top of this page. The button is re-enabled once the push
                            // completes.
                            await Navigation.PushAsync(new SignInPage(null, null));
                        }
                        // This line is skipped if anything above throws; the catch then re-enables
                        // the button.
                        submit.IsEnabled = true;
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are reported to analytics and the user sees a general error alert.
                        App.GoogleAnalytics.SendException(ex);
                        // Hides the indicator in case the exception came after it was made
                        // visible, such as from the request itself.
                        _activityIndicator.IsVisible = false;
                        submit.IsEnabled = true;
                        // The alert is awaited only after the button and indicator are restored,
                        // so the page is usable again behind the alert.
                        await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                    }
                };
                mainLayout.Children.Add(submit);

                // Clearing and re-adding the indicator keeps it as the first child, above the
                // form, in the outer layout.
                _mainStacklayout.Children.Clear();
                _mainStacklayout.Children.Add(_activityIndicator);
                _mainStacklayout.Children.Add(mainLayout);
            }
            catch (Exception ex)
            {
                // Only failures while building the form reach here. Click-time errors are handled
                // inside the handler.
                App.GoogleAnalytics.SendException(ex);
            }
        }
    }
}
