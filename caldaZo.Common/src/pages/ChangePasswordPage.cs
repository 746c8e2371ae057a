/*
 * Builds a Xamarin.Forms page where a signed-in user types the old password, a new password and
 * its confirmation, checks them locally, and sends a PUT to the account change-password endpoint.
 * The constructor lays out the controls and attaches one click handler that holds the whole flow;
 * the three entries are captured by that lambda rather than kept in fields. On success an alert is
 * raised through the IMessage dependency service and the page is popped. On failure the response
 * body is matched against a plain-text marker or parsed as JSON into ChangePasswordErrorResponse,
 * whose info value picks the alert text; a user who is not logged in is pushed to the sign-in page
 * instead.
 */
using caldaZo.Common.components.elements;
using caldaZo.Common.components.interfaces;
using caldaZo.Common.library.logic;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
    public class ChangePasswordPage : ContentPage
    {
        /// <summary>
        /// Shared by the constructor and the click handler. The handler shows it around the request
        /// only by toggling IsVisible.
        /// </summary>
        private ActivityIndicator _activityIndicator;
        private StackLayout _mainStacklayout;

        public ChangePasswordPage()
        {
            // Content is first set to a layout holding only the indicator, so if the form building
            // below throws, the page still has this layout as its content.
            _activityIndicator = new ActivityIndicator { IsRunning = false };
            _mainStacklayout = new StackLayout();
            _mainStacklayout.Children.Add(_activityIndicator);

            Content = _mainStacklayout;

            BackgroundColor = Color.White;

            try
            {
                Title = "Change Password";

                var stack = new StackLayout { Margin = new Thickness(30) };

                stack.Children.Add
                (
                    new Label
                    {
                        Text = "To change your password, enter your current and new password and press the 'Save New Password' button below.",
                        FontFamily = Constants.FontFamily,
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        WidthRequest = 350
                    }
                );

                var oldPassword = new BaseEntry { Placeholder = "Old Password", FontFamily = Constants.FontFamily, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, WidthRequest = 350, IsPassword = true };
                stack.Children.Add(oldPassword);

                var newPassword = new BaseEntry { Placeholder = "New Password", FontFamily = Constants.FontFamily, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, WidthRequest = 350, IsPassword = true };
                stack.Children.Add(newPassword);

                var confirmNewPassword = new BaseEntry { Placeholder = "Confirm New Password", IsPassword = true, FontFamily = Constants.FontFamily, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, WidthRequest = 350 };
                stack.Children.Add(confirmNewPassword);

                var submit = new Button
                {
                    Text = "Save New Password",
                    BackgroundColor = Color.FromHex(Constants.Color_Green),
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 10, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    CornerRadius = 10
                };

                // Runs on every tap. Login state is checked here at tap time, not when the page is
                // built.
                submit.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // The button is disabled while the request is awaited so a second tap
                        // cannot send a second change. It is re-enabled only after the whole flow
                        // below finishes or fails.
                        submit.IsEnabled = false;

                        if (await Settings.IsLoggedIn())
                        {
                            // Each check appends its own line instead of stopping at the first
                            // failure. For example, an empty old password plus "Abc12345" against
                            // "abc12345" gives two lines, since != compares strings
                            // case-sensitively.
                            bool isValid = true;
                            string errorMessage = "";

                            if (string.IsNullOrWhiteSpace(oldPassword.Text))
                            {
                                isValid = false;
                                errorMessage += "'Old Password' required.\n";
                            }

                            if (string.IsNullOrWhiteSpace(newPassword.Text))
                            {
                                isValid = false;
                                errorMessage += "'New Password' required.\n";
                            }

                            if (string.IsNullOrWhiteSpace(confirmNewPassword.Text))
                            {
                                isValid = false;
                                errorMessage += "'Confirm New Password' required.\n";
                            }

                            // This runs even when the fields are empty. Two empty entries compare
                            // equal, so they produce only the three "required" lines and no
                            // mismatch line.
                            if (newPassword.Text != confirmNewPassword.Text)
                            {
                                isValid = false;
                                errorMessage += "'New Password' and 'Confirm New Password' must match.\n";
                            }

                            if (isValid)
                            {
                                // Only the old and new passwords are sent; the confirmation is
                                // used only by the local match check above.
                                var request = new Dictionary<string, object>();
                                request.Add("OldPassword", oldPassword.Text);
                                request.Add("NewPassword", newPassword.Text);

                                _activityIndicator.IsVisible = true;

                                // The URL is the CommonAPI base from the app settings joined
                                // directly with the change-password path constant.
                                var response = await Api.SendRequestAsync(HttpMethod.Put, $"{App.ApplicationSetting.AppEndpoints.CommonAPI}{Endpoints.Account_ChangePassword}", request);

                                // If the request throws, this line is skipped; the outer catch
                                // hides the indicator instead.
                                _activityIndicator.IsVisible = false;

                                if (response.IsSuccessStatusCode)
                                {
                                    DependencyService.Get<IMessage>().LongAlert("Successfully Changed Password!");

                                    // After the pop, control still reaches the re-enable step
                                    // below, on a page that is no longer shown.
                                    await Navigation.PopAsync();
                                }
                                else
                                {
                                    var messageContent = await response.Content.ReadAsStringAsync();

                                    // Exact, case-sensitive match on the raw body. It is checked
                                    // before JSON parsing because this marker arrives as a plain
                                    // string.
                                    if (messageContent == "password-wrong")
                                    {
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Invalid Old Password.", AppResources.OkButtonText);
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // A body that is not valid JSON makes
                                            // DeserializeObject throw. An empty body makes it
                                            // return null, so reading message.info throws. Both
                                            // end in the catch below with the general error alert.
                                            var message = JsonConvert.DeserializeObject<ChangePasswordErrorResponse>(messageContent);

                                            // Unknown or null info values fall to the default
                                            // branch. The 8 and 20 limits and the strength rule
                                            // exist here only as alert text; the page checks none
                                            // of them before sending.
                                            switch (message.info)
                                            {
                                                case "TooShort":
                                                    await DisplayAlert(AppResources.ErrorMessageTitle, "New Password must be 8 characters or more.", AppResources.OkButtonText);
                                                    break;
                                                case "TooLong":
                                                    await DisplayAlert(AppResources.ErrorMessageTitle, "New Password must be 20 characters or less.", AppResources.OkButtonText);
                                                    break;
                                                case "NotStrong":
                                                    await DisplayAlert(AppResources.ErrorMessageTitle, "New Password must contain at least 1 number, 1 Uppercase letter, and 1 Lowercase letter", AppResources.OkButtonText);
                                                    break;
                                                default:
                                                    await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                                    break;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // errorMessage ends with a trailing newline from the last failed
                                // check.
                                await DisplayAlert("Invalid Field(s)", errorMessage, AppResources.OkButtonText);
                            }
                        }
                        else
                        {
                            // The sign-in page is pushed on top of this one, and the button is
                            // then re-enabled by the line below.
                            await Navigation.PushAsync(new SignInPage(null, null));
                        }

                        // Sits after both branches, so every path that does not throw re-enables
                        // the button.
                        submit.IsEnabled = true;
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the click flow are reported to analytics and the user
                        // sees a general error alert.
                        App.GoogleAnalytics.SendException(ex);
                        // Needed because the exception may come after the indicator was shown but
                        // before the line that hides it.
                        _activityIndicator.IsVisible = false;
                        submit.IsEnabled = true;
                        await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                    }
                };

                stack.Children.Add(submit);

                // assign to layout
                _mainStacklayout.Children.Clear();
                // The layout is cleared and the indicator added again, so it stays first, above
                // the form.
                _mainStacklayout.Children.Add(_activityIndicator);
                _mainStacklayout.Children.Add(stack);
            }
            catch (Exception ex)
            {
                // Constructor failures are only reported, not rethrown, so the page still opens
                // and shows just the indicator layout.
                App.GoogleAnalytics.SendException(ex);
            }
        }
    }

    /// <summary>
    /// Shape of a JSON error body from the change-password call. The page reads only info.
    /// </summary>
    internal class ChangePasswordErrorResponse
    {
        public string error { get; set; }

        public string info { get; set; }
    }
}
