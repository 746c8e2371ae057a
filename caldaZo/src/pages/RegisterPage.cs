/*
 * Builds and runs a sign-up form. OnAppearing either pops the page when a login is already
 * recorded, or calls RefreshData, which rebuilds the whole form beneath a shared activity
 * indicator. Each entry's TextChanged handler copies its text into a backing field, so name,
 * username and email survive a rebuild. RegisterButton_Clicked checks the entries locally and
 * gathers every problem into one alert. It then posts the account details and turns the server's
 * reply into alerts: a plain success code, a JSON error/info pair parsed into the nested enums, or
 * a raw error string. A successful reply always ends by navigating to the sign-in page with the
 * entered username and password.
 */
using System;
using Xamarin.Forms;
using caldaZo.components.elements;
using System.Collections.Generic;
using caldaZo.components.extensions;
using caldaZo.library.models;
using caldaZo.library.logic;
using caldaZo.components.views;
using caldaZo.resources;
using System.Net.Http;
using caldaZo.library.providers;
using Plugin.Settings;
using caldaZo.components.interfaces;
using Plugin.Connectivity;
using Newtonsoft.Json;

namespace caldaZo.pages
{
    /// <summary>
    /// The layout is built in RefreshData rather than the constructor, so the form is recreated
    /// each time the page appears while no login is recorded.
    /// </summary>
    public class RegisterPage : ContentPageExtendedView
    {
        #region Fields

        /// <summary>
        /// Backing copies of the entry texts, updated by TextChanged handlers. RefreshData seeds
        /// the name, username and email entries from these, so typed values reappear after a
        /// rebuild; the two password entries are not seeded and start empty.
        /// </summary>
        private string _name;
        private string _username;
        private string _email;
        private string _password;
        private string _confirmPassword;

        /// <summary>
        /// Created running but hidden. It stays as the first child of _mainStacklayout across
        /// rebuilds and is made visible only while the click handler is validating or waiting for
        /// the server.
        /// </summary>
        ActivityIndicator _activityIndicator = new ActivityIndicator
        {
            IsRunning = true,
            IsVisible = false
        };

        /// <summary>
        /// Root layout assigned to Content in the constructor. RefreshData clears and refills it,
        /// so after a successful build it holds the indicator first and the scroll view second.
        /// </summary>
        private StackLayout _mainStacklayout = new StackLayout();

        #endregion

        #region Elements

        /// <summary>
        /// Assigned in RefreshData. The click handler disables it while validating and sending, so
        /// a disabled button raises no second Clicked, and re-enables it afterwards.
        /// </summary>
        Button RegisterButton;

        #endregion

        #region UI Components

        /// <summary>
        /// Recreated by every RefreshData call. The click handler reads their Text directly; this
        /// works because the button that raises the click is created in the same call.
        /// </summary>
        private BaseEntry NameEntry { get; set; }
        private BaseEntry UsernameEntry { get; set; }
        private BaseEntry EmailEntry { get; set; }
        private BaseEntry PasswordEntry { get; set; }
        private BaseEntry ConfirmPasswordEntry { get; set; }


        #endregion

        #region Inherited Methods

        /// <summary>
        /// Sets only the title, the menu toolbar item and a root holding the hidden indicator; the
        /// form itself waits for OnAppearing.
        /// </summary>
        public RegisterPage()
        {
            Title = "Register";
            BackgroundColor = Color.White;

            // The Menu item opens the flyout by casting the application's root page to FlyoutPage,
            // so it depends on the root being that type at the moment of the tap.
            ToolbarItems.Add(new ToolbarItem("Menu", "", () =>
            {
                ((FlyoutPage)Xamarin.Forms.Application.Current.MainPage).IsPresented = true;
            }, ToolbarItemOrder.Default, 0));

            _mainStacklayout.Children.Add(_activityIndicator);

            Content = _mainStacklayout;
        }

        /// <summary>
        /// Shape of a JSON error body from the registration endpoint. Its error and info keys map
        /// onto these properties: error holds one of ErrorCodes, and info holds the name or number
        /// of an enum member.
        /// </summary>
        public class RegisterValidationError
        {
            public string error { get; set; }
            public string info { get; set; }
        }

        /// <summary>
        /// Rebuilds the form from scratch. Clearing the root removes the previous scroll view, and
        /// re-adding the indicator keeps it above the new content. An exception while building is
        /// reported to analytics, and the page content is swapped for an ErrorView.
        /// </summary>
        void RefreshData()
        {
            _mainStacklayout.Children.Clear();

            _mainStacklayout.Children.Add(_activityIndicator);


            try
            {
                var stackDetails = new StackLayout()
                {
                    Margin = 15

                };

                var stackDetailsChildren = stackDetails.Children;


                stackDetailsChildren.Add(new Label()
                {
                    Text = "Create Account!",
                    FontSize = 25,
                    Margin = new Thickness(0, 15, 0, 20),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = Constants.FontFamily


                });

                #region NameEntry
                // Each entry starts from its backing field and writes every change back to it, so
                // text typed before the page was covered is restored when it reappears.
                NameEntry = new BaseEntry()
                {
                    Placeholder = "Full Name",
                    Keyboard = Keyboard.Text,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    ReturnType = BaseEntry.ReturnTypes.Next,
                    FontFamily = Constants.FontFamily,
                    Text = _name

                };
                stackDetails.Children.Add(NameEntry);
                NameEntry.TextChanged += (sender, e) => {
                    _name = e.NewTextValue;
                };

                #endregion

                #region UsernameEntry
                UsernameEntry = new BaseEntry()
                {
                    Keyboard = Keyboard.Text,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Placeholder = "Username",
                    HorizontalOptions = LayoutOptions.Center,
                    ReturnType = BaseEntry.ReturnTypes.Next,
                    FontFamily = Constants.FontFamily,
                    Text = _username
                };
                stackDetails.Children.Add(UsernameEntry);
                // Next is set on each entry to the entry added after it, in the order name,
                // username, email, password, confirm password; the last entry gets neither Next
                // nor a ReturnType.
                NameEntry.Next = UsernameEntry;


                UsernameEntry.TextChanged += (sender, e) => {
                    _username = e.NewTextValue;
                };


                #endregion

                #region EmailEntry


                EmailEntry = new BaseEntry()
                {
                    Keyboard = Keyboard.Email,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Placeholder = "Email",
                    HorizontalOptions = LayoutOptions.Center,
                    ReturnType = BaseEntry.ReturnTypes.Next,
                    FontFamily = Constants.FontFamily,
                    Text = _email

                };
                stackDetails.Children.Add(EmailEntry);
                UsernameEntry.Next = EmailEntry;
                EmailEntry.TextChanged += (sender, e) => {
                    _email = e.NewTextValue;
                };
                #endregion

                #region PasswordEntry

                // Unlike the entries above, neither password entry is given a starting Text, so
                // both come up empty after each rebuild.
                PasswordEntry = new BaseEntry()
                {
                    Keyboard = Keyboard.Text,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Placeholder = "Password",
                    IsPassword = true,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    ReturnType = BaseEntry.ReturnTypes.Next
                };
                stackDetails.Children.Add(PasswordEntry);
                EmailEntry.Next = PasswordEntry;
                PasswordEntry.TextChanged += (sender, e) => {
                    _password = e.NewTextValue;
                };

                #endregion

                #region ConfirmPasswordEntry

                ConfirmPasswordEntry = new BaseEntry()
                {
                    Keyboard = Keyboard.Text,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Placeholder = "Confirm Password",
                    IsPassword = true,
                    FontFamily = Constants.FontFamily,
                    HorizontalOptions = LayoutOptions.Center
                };
                stackDetails.Children.Add(ConfirmPasswordEntry);
                PasswordEntry.Next = ConfirmPasswordEntry;
                ConfirmPasswordEntry.TextChanged += (sender, e) => {
                    _confirmPassword = e.NewTextValue;
                };

                #endregion


                #region Email Confirmation Switch
                var DoNotSendEmailSwitch = new Switch()
                {
                    VerticalOptions = LayoutOptions.Start,
                    IsToggled = true
                };
                #endregion

                #region My Stack

                // Horizontal row pairing the switch with its caption. It is fixed at 250 wide like
                // the button and the sign-in row, so the three line up in the centre.
                var doNotSendEmailStack = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        DoNotSendEmailSwitch,
                        new Label
                        {
                            Text = "Keep me updated by email!",
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontFamily = Constants.FontFamily,
                            HeightRequest = 20d,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14

                        },
                    },
                    Margin = new Thickness(0, 15, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center
                };
                stackDetailsChildren.Add(doNotSendEmailStack);

                #endregion
                var termsOfUseFormatted = new FormattedString();

                // Only this span of the terms label is tappable, and tapping it pushes the terms
                // page. The font-size ternary used across the smaller text on this page gives 13
                // on iOS and 14 on every other platform.
                var termsOfUseAgree = new Span()
                {
                    Text = "User Agreement and Privacy Policy",
                    TextColor = Color.FromHex(Constants.Color_Blue),
                    FontAttributes = FontAttributes.Italic,
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                };
                termsOfUseAgree.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        Navigation.PushAsync(new TermsAndConditonsPage());
                    })
                });

                // Spans render in insertion order, and each lead-in line ends in a newline, so the
                // tappable link finishes the label on its own line.
                termsOfUseFormatted.Spans.Add(
                    new Span() { Text = "By clicking 'Create Account' I agree that:\n", FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextColor = Color.Black }
                );
                termsOfUseFormatted.Spans.Add(
                    new Span() { Text = "I have read and accepted the\n", FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, TextColor = Color.Black, FontAttributes = FontAttributes.Italic }
                );
                termsOfUseFormatted.Spans.Add(termsOfUseAgree);

                var termsOfUse = new Label()
                {
                    FormattedText = termsOfUseFormatted,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };


                stackDetailsChildren.Add(termsOfUse);

                #region RegisterButton

                RegisterButton = new Button()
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



                #endregion

                // Tapping Click here pushes a SignInPage built with two null arguments. The
                // success path instead navigates through the root page with the entered username
                // and password.
                var alreadyHaveAnAccount = new Label()
                {
                    Text = "Click here",
                    FontFamily = Constants.FontFamily,
                    TextColor = Color.FromHex(Constants.Color_Blue),
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                    GestureRecognizers =
                        {
                            new TapGestureRecognizer()
                            {
                                Command = new Command(() =>
                                {
                                        Navigation.PushAsync(new SignInPage(null, null));
                                })
                            }
                        }
                };


                var alreadyHaveAnAccountStack = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        new Label()
                        {
                            Text = "Already have an account?",
                            HorizontalTextAlignment= TextAlignment.Center,
                            FontFamily = Constants.FontFamily,
                            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                        },

                        alreadyHaveAnAccount

                    },
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 50)
                };

                // Attached once per build; the button is a new object on every rebuild, so
                // handlers never pile up on one instance.
                RegisterButton.Clicked += RegisterButton_Clicked;

                stackDetailsChildren.Add(RegisterButton);

                stackDetailsChildren.Add(alreadyHaveAnAccountStack);



                // Wrapping the form in a ScrollView keeps every field and the button reachable
                // when the form is taller than the screen.
                _mainStacklayout.Children.Add(
                    new ScrollView
                    {
                        Content = stackDetails

                    }
                );

            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                Content = new ErrorView(this);
            }
        }

        #region Button Events

        /// <summary>
        /// Runs in three stages: local validation that gathers all problems into one alert, the
        /// POST of the account details, and interpretation of the reply body. Exceptions from the
        /// request stage are caught inside and routed to analytics and ErrorView.
        /// </summary>
        async void RegisterButton_Clicked(object sender, EventArgs e)
        {
            #region Validation

            RegisterButton.IsEnabled = false;
            _activityIndicator.IsVisible = true;

            // Pre-sized to two null slots so the variable is assigned on every path. The request
            // code reads it only after the name has passed the split check, and by then it holds
            // the split result.
            string[] name = new string[2];

            string message = "";

            // Name must atleast two words 
            if (string.IsNullOrWhiteSpace(NameEntry.Text))
            {
                message = "Full Name is required.";
            }
            else
            {
                // Splitting on single spaces yields one item per space plus one. "Jane Doe" gives
                // ["Jane","Doe"]. "Jane Q Doe" gives three items, and only the first two are sent.
                // "Jane  Doe" with two spaces gives ["Jane","","Doe"], so the last name sent is
                // empty.
                name = NameEntry.Text.Split(' ');
                if (name.Length < 2)
                {
                    message = "Full Name must be 2 words separated by a space.";
                }
            }

            //Username cannot be empty
            if (string.IsNullOrWhiteSpace(UsernameEntry.Text))
            {
                // Each later check adds a newline only when message already has text, so the alert
                // lists one problem per line with no leading blank line. For example, an empty
                // username and email give "Username is required.\nEmail is required.".
                message += message.Length > 0 ? "\n" : "";
                message += "Username is required.";
            }

            //Email cannot be empty
            if (string.IsNullOrWhiteSpace(EmailEntry.Text))
            {
                message += message.Length > 0 ? "\n" : "";
                message += "Email is required.";
            }

            //Password cannot be empty
            if (string.IsNullOrWhiteSpace(PasswordEntry.Text))
            {
                message += message.Length > 0 ? "\n" : "";
                message += "Password is required.";
            }

            //Confirm Password cannot be empty
            if (string.IsNullOrWhiteSpace(ConfirmPasswordEntry.Text))
            {
                message += message.Length > 0 ? "\n" : "";
                message += "Confirm Password is required.";
            }

            //Passwords must match
            if (ConfirmPasswordEntry.Text != PasswordEntry.Text)
            {
                message += message.Length > 0 ? "\n" : "";
                message += "Password and Confirm Password do not match.";
            }

            // If message is not empty that means something had error.
            if (message.Length > 0)
            {
                await DisplayAlert(AppResources.ErrorMessageTitle, message, AppResources.OkButtonText);
                _activityIndicator.IsVisible = false;
                RegisterButton.IsEnabled = true;
                return;
            }

            #endregion

            try
            {

                // Keys name the fields sent to the account endpoint. SiteID comes from the branded
                // application settings, and the URL joins the common API base with the account
                // endpoint path.
                var queryString = new Dictionary<string, object>();
                queryString.Add("FName", name[0]);
                queryString.Add("LName", name[1]);
                queryString.Add("Email", EmailEntry.Text);
                queryString.Add("Username", UsernameEntry.Text);
                queryString.Add("Password", PasswordEntry.Text);

                queryString.Add("SiteID", App.ApplicationSetting.AppBranded.SiteID);

                var response = await Api.SendRequestAsync(HttpMethod.Post, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account, queryString);

                // Hidden as soon as any response arrives, before an alert is shown, whatever the
                // status code.
                _activityIndicator.IsVisible = false;

                if (response.IsSuccessStatusCode)
                {

                    // The registration is recorded in analytics with the email and username before
                    // the body is read.
                    App.GoogleAnalytics.SendEvent("Account Registered", new Dictionary<string, string>
                    {
                        { "Email", EmailEntry.Text },
                        { "Username", UsernameEntry.Text }
                    });

                    string result = await response.Content.ReadAsStringAsync();

                    // On success the body is a plain status string. account-confirmed means the
                    // username or email already belongs to a confirmed account, and
                    // account-unconfirmed means a new account awaits email confirmation; any other
                    // body shows no alert. In every success case the app then navigates to
                    // SignInPage with the entered username and password.
                    switch(result)
                    {
                        case OkCodes.AccountConfirmed:
                            await DisplayAlert("Alert", "An account already exists with the username/email you provided. Go to the login page to login.", AppResources.OkButtonText);
                            break;
                        case OkCodes.AccountUnconfirmed:
                            await DisplayAlert("Congratulations", "Congratulations! Account created but not confirmed. Check your email messages for a confirmation email. Click the confirmation link before attempting to sign in.", AppResources.OkButtonText);
                            break;
                    }

                    ((MainPage)Xamarin.Forms.Application.Current.MainPage).NavigateTo(typeof(SignInPage), UsernameEntry.Text, PasswordEntry.Text);
                }
                else
                {
                    // Error bodies take two forms. A JSON object with error and info is tried
                    // first. If that block throws for any reason (a bare string that is not JSON,
                    // a null result, or info not naming an enum member), the catch block compares
                    // the whole raw body against the known codes instead.
                    string result = await response.Content.ReadAsStringAsync();

                    try
                    {
                        RegisterValidationError x = JsonConvert.DeserializeObject<RegisterValidationError>(result);
                        switch(x.error)
                        {
                            case ErrorCodes.PasswordInvalid:
                                // Enum.Parse accepts a member name or its number, so info
                                // "NotStrong" and info "3" both select NotStrong. Valid, or any
                                // other value that parses, falls out of the inner switch with no
                                // alert.
                                switch((ResultValidatePassword)Enum.Parse(typeof(ResultValidatePassword),x.info))
                                {
                                    case ResultValidatePassword.NotStrong:
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "The password you entered is not strong enough.\n\nIt must contain at least:\n1 uppercase characters\n1 lowercase characters\n1 numeric characters" , AppResources.OkButtonText);
                                        break;
                                    case ResultValidatePassword.TooLong:
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "The password you entered is too long. It must be 20 characters or less.", AppResources.OkButtonText);
                                        break;
                                    case ResultValidatePassword.TooShort:
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "The password you entered is too short. It must 8 characters or more.", AppResources.OkButtonText);
                                        break;
                                }
                                break;
                            case ErrorCodes.UsernameInvalid:
                                // Same scheme for usernames: info "Vulgar" or "4" both select the
                                // vulgar-word message, and Valid shows nothing.
                                switch((ResultValidateUsername)Enum.Parse(typeof(ResultValidateUsername),x.info))
                                {
                                    case ResultValidateUsername.Invalid:
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "The username you entered is invalid.\n\nIt can only contain letters, numbers, dashes, periods, or underscores. It also cannot contain more than one dash, period, or underscore in a row." , AppResources.OkButtonText);
                                        break;
                                    case ResultValidateUsername.TooLong:
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "The username you entered is too long. It must be 20 characters or less.", AppResources.OkButtonText);
                                        break;
                                    case ResultValidateUsername.TooShort:
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "The username you entered is too short. It must 4 characters or more.", AppResources.OkButtonText);
                                        break;
                                    case ResultValidateUsername.Vulgar:
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "The username you entered contains a vulgar word.", AppResources.OkButtonText);
                                        break;
                                }
                                break;
                            // A JSON body whose error is neither password-invalid nor
                            // username-invalid gets the generic unknown-error message.
                            default:
                                await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        // Exact, case-sensitive match of the entire body. "email-exists" matches,
                        // but the same text with quotes or surrounding whitespace falls to the
                        // generic message.
                        switch(result)
                        {
                            case ErrorCodes.EmailInvalid:
                                await DisplayAlert(AppResources.ErrorMessageTitle, "The email you entered is invalid. Ensure it was entered correctly and try again." , AppResources.OkButtonText);
                                break;
                            case ErrorCodes.EmailNoMX:
                                await DisplayAlert(AppResources.ErrorMessageTitle, "The mail exchanger record for your email domain was not verified. Please use a different email and try again.", AppResources.OkButtonText);
                                break;
                            case ErrorCodes.AccountDisabled:
                                await DisplayAlert(AppResources.ErrorMessageTitle, "An account already exists with the email you provided and it is disabled.", AppResources.OkButtonText);
                                break;
                            case ErrorCodes.EmailExists:
                                await DisplayAlert(AppResources.ErrorMessageTitle, "An account already exists with the email you provided. Go to the login page to login.", AppResources.OkButtonText);
                                break;
                            case ErrorCodes.UsernameExists:
                                await DisplayAlert(AppResources.ErrorMessageTitle, "An account already exists with the username you provided. Please choose a different username and try again.", AppResources.OkButtonText);
                                break;
                            default:
                                await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the inner try, from the request, reading the body, alerts or
                // navigation, land here. The exception goes to analytics, and the page content is
                // replaced with an ErrorView.
                App.GoogleAnalytics.SendException(ex);
                Content = new ErrorView(this);
            }

            // Reached after every path except failed validation (success, server error or caught
            // exception), so the button becomes tappable again; the validation path re-enabled it
            // before returning.
            RegisterButton.IsEnabled = true;
        }

        /// <summary>
        /// Plain-text bodies of successful registration responses, compared against the whole
        /// response body in the click handler.
        /// </summary>
        private static class OkCodes
        {
            public const string AccountUnconfirmed = "account-unconfirmed";
            public const string AccountConfirmed = "account-confirmed";
            public const string NoChange = "nochange";
        }

        /// <summary>
        /// Error strings the server can return, either as the whole body or as the error property
        /// of a JSON body. The click handler matches only some of them and shows the generic
        /// message for any other.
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
        /// Names and numbers that info may carry with password-invalid; Enum.Parse maps info onto
        /// these, so the numbers must stay aligned with what the server sends.
        /// </summary>
        public enum ResultValidatePassword
        {
            Valid = 0,
            TooShort = 1,
            TooLong = 2,
            NotStrong = 3
        }

        /// <summary>
        /// Names and numbers that info may carry with username-invalid, from 0 for Valid to 4 for
        /// Vulgar, parsed the same way as the password results.
        /// </summary>
        public enum ResultValidateUsername
        {
            Valid = 0,
            TooShort = 1,
            TooLong = 2,
            Invalid = 3,
            Vulgar = 4
        }


        #endregion

        /// <summary>
        /// Runs every time the page becomes visible. If a login is already recorded, the page pops
        /// itself off the navigation stack; otherwise the whole form is rebuilt, and the backing
        /// fields restore the typed name, username and email.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (await Settings.IsLoggedIn())
                await Navigation.PopAsync();
            else
                RefreshData();
        }

        #endregion
    }
}
