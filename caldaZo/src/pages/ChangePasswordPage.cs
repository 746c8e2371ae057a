/*
 * Builds a form with three masked entries for changing the signed-in user's password, and handles
 * its save button. The constructor first shows a layout holding only the activity indicator, then
 * replaces its children with the indicator plus the finished form. On a tap, the handler checks
 * the login state, validates the fields locally and sends the old and new passwords in a PUT
 * request. A success shows a toast and pops the page, and any other reply becomes an alert. Server
 * rejections arrive either as the plain body password-wrong or as JSON whose info code, read
 * through ChangePasswordErrorResponse, picks the message.
 */
namespace caldaZo.pages
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;
    using caldaZo.components.elements;
    using caldaZo.components.interfaces;
    using caldaZo.library.logic;
    using caldaZo.resources;
    using System.Net.Http;

    public class ChangePasswordPage : ContentPage
    {
        /// <summary>
        /// Shared by the constructor and the click handler, which shows it before the request and
        /// hides it after the reply or in the catch. Only IsVisible is changed there.
        /// </summary>
        private ActivityIndicator _activityIndicator;
        private StackLayout _mainStacklayout;
        public ChangePasswordPage()
        {
            // The content is set before the try, so if building the form throws, the page still
            // shows this bare layout instead of nothing.
            _activityIndicator = new ActivityIndicator { IsRunning = false };
            _mainStacklayout = new StackLayout();
            _mainStacklayout.Children.Add(_activityIndicator);
            this.Content = _mainStacklayout;
            this.BackgroundColor = Color.White;

            try
            {
                this.Title = "Change Password";
                StackLayout stackLayout = new StackLayout()
                {
                    Margin = new Thickness(30)
                };
                stackLayout.Children.Add(new Label()
                {
                    Text = "To change your password, enter your current and new password and press the 'Save New Password' button below.",

                    FontFamily = caldaZo.resources.Constants.FontFamily,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    WidthRequest = 350
                });

                var oldPassword = new BaseEntry
                {
                    Placeholder = "Old Password",
                    FontFamily = caldaZo.resources.Constants.FontFamily,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    WidthRequest = 350,
                    IsPassword = true
                };
                var newPassword = new BaseEntry
                {
                    Placeholder = "New Password",
                    FontFamily = caldaZo.resources.Constants.FontFamily,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    WidthRequest = 350,
                    IsPassword = true
                };
                var confirmNewPassword = new BaseEntry
                {
                    Placeholder = "Confirm New Password",
                    IsPassword = true,
                    FontFamily = caldaZo.resources.Constants.FontFamily,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    WidthRequest = 350
                };
                stackLayout.Children.Add(oldPassword);
                stackLayout.Children.Add(newPassword);
                stackLayout.Children.Add(confirmNewPassword);

                // FontSize is 13 when Device.RuntimePlatform is "iOS" and 14 on every other
                // platform.
                var submit = new Button
                {
                    Text = "Save New Password",
                    BackgroundColor = Color.FromHex(Constants.Color_Green),
                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 10, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    CornerRadius = 10
                };

                submit.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // A disabled button raises no further Clicked events, so a second tap
                        // while this handler awaits cannot start a parallel request.
                        submit.IsEnabled = false;

                        // When no user is signed in, nothing is validated or sent. The sign-in
                        // page is pushed and the button is enabled again at the end.
                        if (await Settings.IsLoggedIn())
                        {
                            bool v = true;
                            // Every failed check appends its own line, so the single alert lists
                            // all problems at once. For example, an empty old password plus new
                            // "abc1" and confirm "abd1" produces two lines.
                            string error = "";
                            if (string.IsNullOrWhiteSpace(oldPassword.Text))
                            {
                                v = false;
                                error += "'Old Password' required.\n";
                            }
                            if (string.IsNullOrWhiteSpace(newPassword.Text))
                            {
                                v = false;
                                error += "'New Password' required.\n";
                            }
                            if (string.IsNullOrWhiteSpace(confirmNewPassword.Text))
                            {
                                v = false;
                                error += "'Confirm New Password' required.\n";
                            }
                            // This plain equality treats two nulls as equal. With both new fields
                            // untouched, only the two "required" lines appear and no mismatch
                            // line. A null new password with confirm "x" adds both "required" and
                            // "must match".
                            if (!(newPassword.Text == confirmNewPassword.Text))
                            {
                                v = false;
                                error += "'New Password' and 'Confirm New Password' must match.\n";
                            }
                            if (v)
                            {
                                // Only the old and new passwords are sent. The confirmation is
                                // checked on the device and never leaves it. The page enforces no
                                // length or character rules itself, and such limits reach the user
                                // only through the server's info codes below.
                                var formup = new Dictionary<string, object>();
                                formup.Add("OldPassword", oldPassword.Text);
                                formup.Add("NewPassword", newPassword.Text);

                                _activityIndicator.IsVisible = true;

                                // The URL is the CommonAPI base string joined directly with the
                                // change-password path, and the request uses the PUT method.
                                var data = await caldaZo.library.logic.Api.SendRequestAsync(HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_ChangePassword, formup);

                                // Skipped if the request throws. The catch below then hides
                                // the indicator.
                                _activityIndicator.IsVisible = false;

                                if (data.IsSuccessStatusCode)
                                {
                                    DependencyService.Get<IMessage>().LongAlert("Successfully Changed Password!");

                                    // On success, the page removes itself from the navigation
                                    // stack and returns the user to the page that pushed it.
                                    await Navigation.PopAsync();
                                }
                                else
                                {
                                    string result = await data.Content.ReadAsStringAsync();
                                    // This is an exact, case-sensitive comparison of the whole raw
                                    // body. Any other body, including JSON, falls through to the
                                    // parsing branch.
                                    if (result == "password-wrong")
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Invalid Old Password.", AppResources.OkButtonText);
                                    else
                                    {
                                        try
                                        {
                                            // A body that is not valid JSON makes JsonConvert
                                            // throw, and a body of the literal null yields a null
                                            // object, so reading info throws. Both cases land in
                                            // the inner catch and show the general error.
                                            ChangePasswordErrorResponse errorer = JsonConvert.DeserializeObject<ChangePasswordErrorResponse>(result);
                                            // Only the three known codes get specific texts. Any
                                            // other info value, including a missing one, shows the
                                            // general unknown-error message.
                                            switch (errorer.info)
                                            {
                                                case "TooLong":
                                                    await DisplayAlert(AppResources.ErrorMessageTitle, "New Password must be 20 characters or less.", AppResources.OkButtonText);
                                                    break;
                                                case "NotStrong":
                                                    await DisplayAlert(AppResources.ErrorMessageTitle, "New Password must contain at least 1 number, 1 Uppercase letter, and 1 Lowercase letter", AppResources.OkButtonText);
                                                    break;
                                                case "TooShort":
                                                    await DisplayAlert(AppResources.ErrorMessageTitle, "New Password must be 8 characters or more.", AppResources.OkButtonText);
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
                                // The error text ends with a newline after each line, so the alert
                                // body carries a trailing blank line.
                                await DisplayAlert("Invalid Field(s)", error, AppResources.OkButtonText);
                            }
                        }
                        else
                        {
                            await Navigation.PushAsync(new SignInPage());
                        }

                        // Reached only when nothing above throws. An exception skips this line,
                        // and the catch below enables the button again.
                        submit.IsEnabled = true;
                    }
                    catch (Exception ex)
                    {
                        // The exception is reported before the UI is restored. The indicator is
                        // hidden and the button enabled here because the matching lines in the try
                        // were skipped.
                        App.GoogleAnalytics.SendException(ex);
                        _activityIndicator.IsVisible = false;
                        submit.IsEnabled = true;
                        await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                    }
                };

                stackLayout.Children.Add(submit);
                // Clearing and re-adding keeps the indicator as the first child, above the form,
                // in place of the indicator-only layout shown during construction.
                _mainStacklayout.Children.Clear();
                _mainStacklayout.Children.Add(_activityIndicator);
                _mainStacklayout.Children.Add(stackLayout);
            }
            catch (Exception ex)
            {
                // A failure while building the form is only reported. The page keeps the bare
                // indicator layout with no entries or button.
                App.GoogleAnalytics.SendException(ex);
            }
        }
    }

    /// <summary>
    /// Maps the JSON error body returned on a failed change. Only info is read, and its value
    /// selects the alert text.
    /// </summary>
    internal class ChangePasswordErrorResponse
    {
        public string error { get; set; }
        public string info { get; set; }
    }
}
