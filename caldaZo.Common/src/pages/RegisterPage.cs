/*
 * Builds and runs an account-registration form that posts the user's details to the account
 * endpoint and turns the server's reply into alerts and navigation. The constructor shows only a
 * hidden spinner; each time the page appears, OnAppearing either pops the page when a user is
 * already logged in or calls RefreshData to rebuild the whole form. Entry handlers copy typed text
 * into private fields, so a rebuild refills name, username and email but leaves both password
 * boxes empty. The Create Account handler validates every field locally and reports all errors
 * together before sending anything. Server failures are read first as a JSON error/info object,
 * and when that throws, the raw body is compared against bare error codes.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using caldaZo.Common.components.elements;
using caldaZo.Common.components.views;
using caldaZo.Common.library.logic;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using Xamarin.Forms;
#pragma warning disable 1591

namespace caldaZo.Common.pages
{
    internal class BidResponseObj
    {
        public bool outbid { get; set; }
    }

    /// <summary>
    /// Shape for an error body with a string code and two decimal bounds named lower and higher.
    /// </summary>
    internal class BidErrorRespObj
    {
        public string error { get; set; }
        public decimal lower { get; set; }
        public decimal higher { get; set; }
    }

    public class RegisterPage : ContentPageExtendedView
    {
        /// <summary>
        /// Mirrors of the entry texts, updated on every keystroke; being fields, they outlive each
        /// RefreshData rebuild.
        /// </summary>
        private string _name;
        private string _username;
        private string _email;
        private string _password;
        private string _confirmPassword;

        /// <summary>
        /// Created already running but hidden, so showing progress only needs IsVisible toggled;
        /// RefreshData re-adds it first so it sits above the form.
        /// </summary>
        private readonly ActivityIndicator _activityIndicator =
            new ActivityIndicator {IsRunning = true, IsVisible = false};

        /// <summary>
        /// Root container of the page; RefreshData empties and refills it, and the error paths
        /// detach it by replacing Content with an ErrorView.
        /// </summary>
        private readonly StackLayout _mainStacklayout = new StackLayout();

        /// <summary>
        /// Builds only the toolbar and the spinner here; the form itself is created in OnAppearing
        /// through RefreshData, after the logged-in check.
        /// </summary>
        public RegisterPage()
        {
            Title = "Register";
            BackgroundColor = Color.White;

            // The Menu item opens the flyout by casting the application's MainPage to MainPage,
            // which throws InvalidCastException if the root page is any other type.
            ToolbarItems.Add(new ToolbarItem("Menu", "",
                    () => { ((MainPage) Application.Current.MainPage).IsPresented = true; }, ToolbarItemOrder.Default,
                    0)
            );

            _mainStacklayout.Children.Add(_activityIndicator);
            Content = _mainStacklayout;
        }

        /// <summary>
        /// Discards the current form and builds a new one. The entries, their TextChanged handlers
        /// and the Create Account closure all capture the new controls, so nothing from an earlier
        /// build is reused. Any exception while building replaces the page Content with an
        /// ErrorView.
        /// </summary>
        private void RefreshData()
        {
            // Clearing and re-adding the spinner keeps it as the first child, so the ScrollView
            // added at the end of the build always follows it.
            _mainStacklayout.Children.Clear();
            _mainStacklayout.Children.Add(_activityIndicator);

            try
            {
                var formLayout = new StackLayout
                {
                    Children =
                    {
                        new Label
                        {
                            Text = "Create Account!",
                            FontSize = 25,
                            Margin = new Thickness(0, 15, 0, 20),
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontFamily = Constants.FontFamily
                        }
                    },
                    Margin = 15
                };

                // Text is seeded from _name, so a rebuilt form shows what the user had typed
                // before the page was left and reopened.
                var NameEntry = new BaseEntry
                {
                    Placeholder = "Full Name",
                    Keyboard = Keyboard.Text,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    ReturnType = BaseEntry.ReturnTypes.Next,
                    FontFamily = Constants.FontFamily,
                    Text = _name
                };
                formLayout.Children.Add(NameEntry);
                // Keeps _name current so the next rebuild can restore it; the submit handler reads
                // NameEntry.Text directly, not this field.
                NameEntry.TextChanged += (sender, e) => { _name = e.NewTextValue; };

                var UsernameEntry = new BaseEntry
                {
                    Keyboard = Keyboard.Text,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Placeholder = "Username",
                    HorizontalOptions = LayoutOptions.Center,
                    ReturnType = BaseEntry.ReturnTypes.Next,
                    FontFamily = Constants.FontFamily,
                    Text = _username
                };
                formLayout.Children.Add(UsernameEntry);
                // Next links each entry to the one after it, forming the chain Name, Username,
                // Email, Password, Confirm Password, which matches the ReturnType Next set on the
                // first four.
                NameEntry.Next = UsernameEntry;
                UsernameEntry.TextChanged += (sender, e) => { _username = e.NewTextValue; };

                var EmailEntry = new BaseEntry
                {
                    Keyboard = Keyboard.Email,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Placeholder = "Email",
                    HorizontalOptions = LayoutOptions.Center,
                    ReturnType = BaseEntry.ReturnTypes.Next,
                    FontFamily = Constants.FontFamily,
                    Text = _email
                };
                formLayout.Children.Add(EmailEntry);
                UsernameEntry.Next = EmailEntry;
                EmailEntry.TextChanged += (sender, e) => { _email = e.NewTextValue; };

                // Unlike the three entries above, Text is not seeded from _password, so after a
                // rebuild both password boxes start empty while the fields still hold the old
                // values.
                var PasswordEntry = new BaseEntry
                {
                    Keyboard = Keyboard.Text,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Placeholder = "Password",
                    IsPassword = true,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    ReturnType = BaseEntry.ReturnTypes.Next
                };
                formLayout.Children.Add(PasswordEntry);
                EmailEntry.Next = PasswordEntry;
                PasswordEntry.TextChanged += (sender, e) => { _password = e.NewTextValue; };

                // Last entry in the chain, so it sets neither ReturnType nor a Next target.
                var ConfirmPasswordEntry = new BaseEntry
                {
                    Keyboard = Keyboard.Text,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Placeholder = "Confirm Password",
                    IsPassword = true,
                    FontFamily = Constants.FontFamily,
                    HorizontalOptions = LayoutOptions.Center
                };
                formLayout.Children.Add(ConfirmPasswordEntry);
                PasswordEntry.Next = ConfirmPasswordEntry;
                ConfirmPasswordEntry.TextChanged += (sender, e) => { _confirmPassword = e.NewTextValue; };

                // Starts toggled on; the submit handler builds its request without reading this
                // switch.
                var newsletterSwitch = new Switch
                {
                    VerticalOptions = LayoutOptions.Start,
                    IsToggled = true
                };

                // A 250-wide horizontal row holding the switch and its caption; the iOS check
                // gives 13-point text on iOS and 14 on every other platform, the same rule used
                // for the other small labels.
                formLayout.Children.Add(new StackLayout
                {
                    Children =
                    {
                        newsletterSwitch,
                        new Label
                        {
                            Text = "Keep me updated by email!",
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontFamily = Constants.FontFamily,
                            HeightRequest = 20,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
                        }
                    },
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 15, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center
                });

                // Only this span carries the tap recognizer, so within the agreement label only
                // the blue italic text opens the terms page.
                var userAgreementLink = new Span
                {
                    Text = "User Agreement and Privacy Policy",
                    TextColor = Color.FromHex(Constants.Color_Blue),
                    FontAttributes = FontAttributes.Italic,
                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            Command = new Command(() =>
                            {
                                // The push is not awaited, so the command returns at once and the
                                // new page appears asynchronously.
                                Navigation.PushAsync(new TermsAndConditonsPage());
                            })
                        }
                    }
                };

                // One label built from three spans; the first two end in newline characters, so
                // the link text lands on its own third line.
                formLayout.Children.Add(new Label
                {
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span
                            {
                                Text = "By clicking 'Create Account' I agree that:\n",
                                FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                TextColor = Color.Black
                            },
                            new Span
                            {
                                Text = "I have read and accepted the\n",
                                FontAttributes = FontAttributes.Italic,
                                FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                TextColor = Color.Black
                            },
                            userAgreementLink
                        }
                    },
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center
                });

                var RegisterButton = new Button
                {
                    Text = "Create Account",
                    BackgroundColor = Color.FromHex(Constants.Color_Blue),
                    FontSize = 20,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 10, 0, 10),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    CornerRadius = 10
                };
                // Runs asynchronously on each click. The button is disabled first so a second tap
                // cannot start another request while awaits are pending, and it is re-enabled at
                // the end after validation or server handling finishes.
                RegisterButton.Clicked += async (sender, e) =>
                {
                    RegisterButton.IsEnabled = false;
                    _activityIndicator.IsVisible = true;
                    // Given a placeholder two-slot array so it is never null; it is only read in
                    // the request branch, which is reached only after Split has replaced it.
                    var nameParts = new string[2];
                    var errorString = "";

                    if (string.IsNullOrWhiteSpace(NameEntry.Text))
                    {
                        errorString = "Full Name is required.";
                    }
                    else
                    {
                        // Splits only on spaces and drops empty pieces. For example, "  Ada   King
                        // Lovelace " gives ["Ada", "King", "Lovelace"], which passes.
                        // "Ada\tLovelace" gives a single piece, because tabs are not separators,
                        // so it fails the two-word rule.
                        nameParts = NameEntry.Text.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                        if (nameParts.Length < 2)
                        {
                            errorString = "Full Name must be 2 words separated by a space.";
                        }
                    }

                    // Every check below runs whatever the earlier results were, so one alert can
                    // list several problems.
                    if (string.IsNullOrWhiteSpace(UsernameEntry.Text))
                    {
                        // A newline is added only when a message already exists, so the combined
                        // text has one problem per line and no leading blank line.
                        errorString += errorString.Length > 0 ? "\n" : "";
                        errorString += "Username is required.";
                    }

                    if (string.IsNullOrWhiteSpace(EmailEntry.Text))
                    {
                        errorString += errorString.Length > 0 ? "\n" : "";
                        errorString += "Email is required.";
                    }

                    if (string.IsNullOrWhiteSpace(PasswordEntry.Text))
                    {
                        errorString += errorString.Length > 0 ? "\n" : "";
                        errorString += "Password is required.";
                    }

                    if (string.IsNullOrWhiteSpace(ConfirmPasswordEntry.Text))
                    {
                        errorString += errorString.Length > 0 ? "\n" : "";
                        errorString += "Confirm Password is required.";
                    }

                    // Runs even when one or both boxes are blank, so a typed password with an
                    // empty confirmation reports both "Confirm Password is required." and the
                    // mismatch.
                    if (PasswordEntry.Text != ConfirmPasswordEntry.Text)
                    {
                        errorString += errorString.Length > 0 ? "\n" : "";
                        errorString += "Password and Confirm Password do not match.";
                    }

                    // Any local error stops the request: the spinner is hidden and the combined
                    // message is shown, and nothing is sent to the server.
                    if (errorString.Length > 0)
                    {
                        _activityIndicator.IsVisible = false;
                        await DisplayAlert(AppResources.ErrorMessageTitle, errorString, AppResources.OkButtonText);
                    }
                    else
                        try
                        {
                            // FName is every word except the last, and LName is the last word; for
                            // "Ada King Lovelace" that gives FName "Ada King" and LName
                            // "Lovelace". SiteID comes from the branded app settings.
                            var registerRequest = new Dictionary<string, object>
                            {
                                {"FName", string.Join(" ", nameParts, 0, nameParts.Length - 1)},
                                {"LName", nameParts[nameParts.Length - 1]},
                                {"Email", EmailEntry.Text},
                                {"Username", UsernameEntry.Text},
                                {"Password", PasswordEntry.Text},
                                {"SiteID", App.ApplicationSetting.AppBranded.SiteID}
                            };

                            // The account endpoint URL is the configured CommonAPI base with
                            // Endpoints.Account appended.
                            var response = await Api.SendRequestAsync(HttpMethod.Post,
                                App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account, registerRequest);

                            // Hidden as soon as a response arrives, before either the success or
                            // the failure branch shows an alert.
                            _activityIndicator.IsVisible = false;

                            if (response.IsSuccessStatusCode)
                            {
                                // The analytics event carries the entered email and username
                                // together with the event name.
                                App.GoogleAnalytics.SendEvent("Account Registered",
                                    new Dictionary<string, string>
                                    {
                                        {"Email", EmailEntry.Text},
                                        {"Username", UsernameEntry.Text}
                                    });

                                // The success body is compared as exact text against OkCodes. Only
                                // the two account codes produce an alert, and any other body
                                // passes silently. In every case the handler then navigates to
                                // SignInPage, passing the entered username and password.
                                var registerResponse = await response.Content.ReadAsStringAsync();
                                switch (registerResponse)
                                {
                                    case OkCodes.AccountConfirmed:
                                        await DisplayAlert("Alert",
                                            "An account already exists with the username/email you provided. Go to the login page to login.",
                                            AppResources.OkButtonText);
                                        break;
                                    case OkCodes.AccountUnconfirmed:
                                        await DisplayAlert("Congratulations",
                                            "Congratulations! Account created but not confirmed. Check your email messages for a confirmation email. Click the confirmation link before attempting to sign in.",
                                            AppResources.OkButtonText);
                                        break;
                                }

                                ((MainPage) Application.Current.MainPage).NavigateTo(typeof(SignInPage),
                                    UsernameEntry.Text, PasswordEntry.Text);
                            }
                            else
                            {
                                // The failure body is read as text once and kept, because both the
                                // JSON attempt and the bare-code fallback below need it.
                                var failedResponse = await response.Content.ReadAsStringAsync();

                                try
                                {
                                    // Any exception in this block moves control to the catch
                                    // below: a body that is not a JSON object, a null result, or
                                    // an info value that Enum.Parse rejects. Only the error values
                                    // "username-invalid" and "password-invalid" get a specific
                                    // message, and any other JSON error value shows the general
                                    // unknown-error text.
                                    var error =
                                        JsonConvert.DeserializeObject<RegisterValidationError>(failedResponse);
                                    switch (error.error)
                                    {
                                        case "username-invalid":
                                            // Enum.Parse is case-sensitive here, so info must
                                            // exactly match a ResultValidateUsername name such as
                                            // "TooLong". An unknown or null info throws, and the
                                            // catch then compares the whole JSON text against the
                                            // bare codes. Valid has no case, so it shows nothing.
                                            switch ((ResultValidateUsername) Enum.Parse(
                                                typeof(ResultValidateUsername),
                                                error.info))
                                            {
                                                case ResultValidateUsername.Invalid:
                                                    await DisplayAlert(AppResources.ErrorMessageTitle,
                                                        "The username you entered is invalid.\n\nIt can only contain letters, numbers, dashes, periods, or underscores. It also cannot contain more than one dash, period, or underscore in a row.",
                                                        AppResources.OkButtonText);
                                                    break;
                                                case ResultValidateUsername.TooLong:
                                                    await DisplayAlert(AppResources.ErrorMessageTitle,
                                                        "The username you entered is too long. It must be 20 characters or less.",
                                                        AppResources.OkButtonText);
                                                    break;
                                                case ResultValidateUsername.TooShort:
                                                    await DisplayAlert(AppResources.ErrorMessageTitle,
                                                        "The username you entered is too short. It must 4 characters or more.",
                                                        AppResources.OkButtonText);
                                                    break;
                                                case ResultValidateUsername.Vulgar:
                                                    await DisplayAlert(AppResources.ErrorMessageTitle,
                                                        "The username you entered contains a vulgar word.",
                                                        AppResources.OkButtonText);
                                                    break;
                                            }

                                            break;
                                        case "password-invalid":
                                            // Works the same way as the username branch, with info
                                            // naming a ResultValidatePassword member; Valid again
                                            // shows no alert.
                                            switch ((ResultValidatePassword) Enum.Parse(
                                                typeof(ResultValidatePassword),
                                                error.info))
                                            {
                                                case ResultValidatePassword.NotStrong:
                                                    await DisplayAlert(AppResources.ErrorMessageTitle,
                                                        "The password you entered is not strong enough.\n\nIt must contain at least:\n1 uppercase characters\n1 lowercase characters\n1 numeric characters",
                                                        AppResources.OkButtonText);
                                                    break;
                                                case ResultValidatePassword.TooLong:
                                                    await DisplayAlert(AppResources.ErrorMessageTitle,
                                                        "The password you entered is too long. It must be 20 characters or less.",
                                                        AppResources.OkButtonText);
                                                    break;
                                                case ResultValidatePassword.TooShort:
                                                    await DisplayAlert(AppResources.ErrorMessageTitle,
                                                        "The password you entered is too short. It must 8 characters or more.",
                                                        AppResources.OkButtonText);
                                                    break;
                                            }

                                            break;
                                        default:
                                            await DisplayAlert(AppResources.ErrorMessageTitle,
                                                AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                            break;
                                    }
                                }
                                catch (Exception)
                                {
                                    // Fallback for bodies that are plain code strings such as
                                    // "email-exists". The comparison is exact and whole-body, so
                                    // surrounding quotes or whitespace fall through to the general
                                    // unknown-error message.
                                    switch (failedResponse)
                                    {
                                        case ErrorCodes.EmailInvalid:
                                            await DisplayAlert(AppResources.ErrorMessageTitle,
                                                "The email you entered is invalid. Ensure it was entered correctly and try again.",
                                                AppResources.OkButtonText);
                                            break;
                                        case ErrorCodes.EmailNoMX:
                                            await DisplayAlert(AppResources.ErrorMessageTitle,
                                                "The mail exchanger record for your email domain was not verified. Please use a different email and try again.",
                                                AppResources.OkButtonText);
                                            break;
                                        case ErrorCodes.AccountDisabled:
                                            await DisplayAlert(AppResources.ErrorMessageTitle,
                                                "An account already exists with the email you provided and it is disabled.",
                                                AppResources.OkButtonText);
                                            break;
                                        case ErrorCodes.EmailExists:
                                            await DisplayAlert(AppResources.ErrorMessageTitle,
                                                "An account already exists with the email you provided. Go to the login page to login.",
                                                AppResources.OkButtonText);
                                            break;
                                        case ErrorCodes.UsernameExists:
                                            await DisplayAlert(AppResources.ErrorMessageTitle,
                                                "An account already exists with the username you provided. Please choose a different username and try again.",
                                                AppResources.OkButtonText);
                                            break;
                                        default:
                                            await DisplayAlert(AppResources.ErrorMessageTitle,
                                                AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                            break;
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // Covers failures outside the status handling above, such as an
                            // exception from the request itself. The exception is logged and the
                            // page is replaced with an ErrorView; the button below is still
                            // re-enabled on the detached form.
                            App.GoogleAnalytics.SendException(exception);
                            Content = new ErrorView(this);
                        }

                    RegisterButton.IsEnabled = true;
                };
                formLayout.Children.Add(RegisterButton);

                // This link pushes a fresh SignInPage with two null arguments, while a successful
                // registration uses NavigateTo and passes the entered credentials.
                var signInLink = new Label
                {
                    Text = "Click here",
                    FontFamily = Constants.FontFamily,
                    TextColor = Color.FromHex(Constants.Color_Blue),
                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            Command = new Command(() =>
                            {
                                Navigation.PushAsync(new SignInPage(null, null));
                            })
                        }
                    }
                };

                formLayout.Children.Add(new StackLayout
                {
                    Children =
                    {
                        new Label
                        {
                            Text = "Already have an account?",
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontFamily = Constants.FontFamily,
                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
                        },
                        signInLink
                    },
                    Orientation = StackOrientation.Horizontal,
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 50)
                });

                // Wrapping the form in a ScrollView keeps the lower controls reachable on short
                // screens or when the keyboard is open.
                _mainStacklayout.Children.Add(new ScrollView {Content = formLayout});
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                Content = new ErrorView(this);
            }
        }

        /// <summary>
        /// Runs every time the page becomes visible, including when returning from the terms page
        /// or the sign-in page. Each visit therefore rebuilds the form from the saved fields,
        /// unless a login has happened in the meantime, in which case this page is popped instead.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (await Settings.IsLoggedIn())
            {
                await Navigation.PopAsync();
            }
            else
            {
                RefreshData();
            }
        }
        /// <summary>
        /// Member names are the exact strings the server must send in info for "password-invalid",
        /// because Enum.Parse maps them by name.
        /// </summary>
        public enum ResultValidatePassword
        {
            Valid,
            TooShort,
            TooLong,
            NotStrong
        }

        /// <summary>
        /// Parsed by name from info for "username-invalid"; renaming a member breaks the match with
        /// the server's text.
        /// </summary>
        public enum ResultValidateUsername
        {
            Valid,
            TooShort,
            TooLong,
            Invalid,
            Vulgar
        }
        /// <summary>
        /// JSON shape of a structured failure: error holds a code such as "username-invalid" and
        /// info holds an enum member name.
        /// </summary>
        public class RegisterValidationError
        {
            public string error { get; set; }
            public string info { get; set; }
        }
        /// <summary>
        /// Codes compared against raw response text. The UsernameInvalid and PasswordInvalid values
        /// equal the string literals used in the JSON switch, so changing either side alone breaks
        /// that match.
        /// </summary>
        private static class ErrorCodes
        {
            public const string InvalidParam = "invalid-param";
            public const string EmailMissing = "email-missing";
            public const string EmailInvalid = "email-invalid";
            public const string EmailExists = "email-exists";
            public const string EmailNoMX = "email-nomx";
            public const string NamesInvalid = "names-invalid";
            public const string CellPhoneInvalid = "cellPhone-invalid";
            public const string HomePhoneInvalid = "homePhone-invalid";
            public const string WorkPhoneInvalid = "workPhone-invalid";
            public const string UsernameInvalid = "username-invalid";
            public const string UsernameExists = "username-exists";
            public const string PasswordInvalid = "password-invalid";
            public const string PasswordWrong = "password-wrong";
            public const string AccountDisabled = "account-disabled";
            public const string Expired = "expired";
        }

        /// <summary>
        /// Plain-text success bodies; the submit handler shows an alert for AccountConfirmed and
        /// AccountUnconfirmed and then navigates to sign-in whichever code arrives.
        /// </summary>
        private static class OkCodes
        {
            public const string AccountUnconfirmed = "account-unconfirmed";
            public const string AccountConfirmed = "account-confirmed";
            public const string NoChange = "nochange";
        }
    }
}
