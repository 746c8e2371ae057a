/*
 * Builds a Xamarin.Forms sign-in screen that offers email and password login and, on platforms
 * other than iOS, Facebook and Google sign-in through the system browser. The constructor builds
 * the whole form and wires every handler, and the entries' TextChanged handlers keep the _username
 * and _password fields in step with what is typed. Password submit sends the form to
 * Api.LoginOrReAuth and branches on its response. Social login passes the callback's transfer
 * token and user ID to OnAuthCompleted, which exchanges them for an auth token saved in Settings.
 * Both success paths then run additionalCalls, leave the page and show a toast.
 */
using caldaZo.components.interfaces;
using caldaZo.library.logic;
using caldaZo.library.models;
using caldaZo.resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Settings = caldaZo.library.logic.Settings;
using Constants = caldaZo.resources.Constants;
using caldaZo.components.elements;
using Xamarin.Essentials;

namespace caldaZo.pages
{
    public class SignInPage : ContentPage
    {
        #region Definitions & Constructor

        /// <summary>
        /// Created already running but hidden; it is shown only while the password login request is
        /// in flight, and it sits above the form in _mainStacklayout.
        /// </summary>
        ActivityIndicator _activityIndicator = new ActivityIndicator
        {
            IsRunning = true,
            IsVisible = false
        };

        #endregion

        #region Properties

        /// <summary>
        /// Member names are put verbatim into the authorize URL through Enum.GetName, so renaming
        /// or recasing a member changes the provider segment sent to the server.
        /// </summary>
        private enum LoginType
        {
            facebook,
            google,
            apple
        }

        /// <summary>
        /// Set by each social tap just before its URL is built, and read only there.
        /// </summary>
        private LoginType loginType;

        /// <summary>
        /// Seeded from the constructor arguments, then overwritten by the entries' TextChanged
        /// handlers on every keystroke.
        /// </summary>
        private string _username;
        private string _password;

        /// <summary>
        /// Outer container holding the activity indicator above the form; the constructor wraps it
        /// in a ScrollView so the form can scroll on small screens.
        /// </summary>
        StackLayout _mainStacklayout = new StackLayout();

        #endregion

        /// <summary>
        /// Optional credentials prefill the entries, and when both are non-null, a successful
        /// password sign-in navigates to SessionListPage instead of popping this page.
        /// </summary>
        public SignInPage(string username = null, string password = null)
        {
            // The tap handler casts Application.Current.MainPage to MainPage to open its menu, so
            // it needs MainPage to be the root page when tapped.
            ToolbarItems.Add(new ToolbarItem("Menu", "", () =>
                                            ((MainPage)Application.Current.MainPage).IsPresented = true, ToolbarItemOrder.Default, 0));

            _username = username;
            _password = password;

            // Any exception while building the page is reported to analytics and not rethrown, so
            // construction still completes.
            try
            {
                Title = "Sign In";
                BackgroundColor = Color.White;

                var mainLayout = new StackLayout()
                {
                    Margin = 15,
                    Children =
                    {
                        new Label()
                        {
                            Text = "Welcome Back!",
                            FontSize = 25,
                            Margin = new Thickness(0,15,0,20),
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontFamily = Constants.FontFamily
                        }
                    }
                };

                // Tapping the Facebook image runs the whole browser sign-in flow inside this
                // command.
                var facebook = new Image
                {
                    Source = "social_facebook.png",
                    WidthRequest = 100,
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            Command = new Command(async(obj) =>
                            {
                                try
                                {
                                    this.loginType = LoginType.facebook;

                                    // With a template of the form base/{{provider}}/path and
                                    // SiteID 7, this yields base/facebook/path?site=7&returnurl=
                                    // followed by the redirect URI's string form, which this code
                                    // adds without further encoding.
                                    string url = Constants.App_AuthorizeUrl.Replace("{{provider}}", Enum.GetName(typeof(LoginType), loginType)) + string.Format("?site={0}&returnurl={1}", App.ApplicationSetting.AppBranded.SiteID, new Uri(Constants.App_RedirectUrl));

                                    // Waits until the browser flow returns to CallbackUrl; the
                                    // result's Properties hold the values sent back in that
                                    // callback, and a user cancelling throws, landing in the catch
                                    // below.
                                    WebAuthenticatorResult r = await WebAuthenticator.AuthenticateAsync(
                                    new WebAuthenticatorOptions()
                                    {
                                        Url = new Uri(url),
                                        CallbackUrl = new Uri(Constants.App_RedirectUrl)
                                    });

                                    // TryGetValue sets the out string to null when the key is
                                    // missing, which is why the next check tests for null; if r
                                    // itself is null the call is skipped and the value stays
                                    // empty.
                                    string success = "";
                                    r?.Properties.TryGetValue("status", out success);

                                    // Matches case-insensitively as a substring, so "Success" and
                                    // any status containing "success" both count.
                                    if (success != null && success.ToLower().Contains("success"))
                                    {
                                        // A missing "t" or "u" key leaves the matching variable
                                        // null after TryGetValue.
                                        string transferToken = "";
                                        string userID = "";

                                        r?.Properties.TryGetValue("t", out transferToken);
                                        r?.Properties.TryGetValue("u", out userID);

                                        // OnAuthCompleted is async void, so it is not awaited;
                                        // this handler returns at once, and errors raised inside
                                        // it never reach the catch below.
                                        this.OnAuthCompleted(transferToken, userID);
                                        return;
                                    }

                                    // Reached when the status is missing or does not contain
                                    // "success".
                                    await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                }
                                catch (Exception ex)
                                {
                                    App.GoogleAnalytics.SendException(ex);
                                    await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                }
                            })
                        }
                    }
                };

                // Same flow as the Facebook image; only the loginType value, and so the provider
                // segment of the URL, differs.
                var google = new Image
                {
                    Source = "social_google.png",
                    WidthRequest = 100,
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            Command = new Command(async(obj) =>
                            {
                                try
                                {
                                    this.loginType = LoginType.google;

                                    string url = Constants.App_AuthorizeUrl.Replace("{{provider}}", Enum.GetName(typeof(LoginType), loginType)) + string.Format("?site={0}&returnurl={1}", App.ApplicationSetting.AppBranded.SiteID, new Uri(Constants.App_RedirectUrl));

                                    WebAuthenticatorResult r = await WebAuthenticator.AuthenticateAsync(
                                    new WebAuthenticatorOptions()
                                    {
                                        Url = new Uri(url),
                                        CallbackUrl = new Uri(Constants.App_RedirectUrl)
                                    });

                                    string success = "";
                                    r?.Properties.TryGetValue("status", out success);

                                    if (success != null && success.ToLower().Contains("success"))
                                    {
                                        string transferToken = "";
                                        string userID = "";

                                        r?.Properties.TryGetValue("t", out transferToken);
                                        r?.Properties.TryGetValue("u", out userID);

                                        this.OnAuthCompleted(transferToken, userID);
                                        return;
                                    }

                                    await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                }
                                catch (Exception ex)
                                {
                                    App.GoogleAnalytics.SendException(ex);
                                    await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                }
                            })
                        }
                    }
                };

                // On iOS the social buttons and the "or" separator are never added, leaving only
                // the email and password form.
                if(Device.RuntimePlatform != Device.iOS)
                {
                    mainLayout.Children.Add(new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            facebook,
                            google
                        },
                        WidthRequest = 200,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    });

                    mainLayout.Children.Add(
                    new Label()
                    {
                        Margin = new Thickness(0,10,0,10),
                        Text = "or",
                        FontSize = 12,
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextColor = Color.Gray,
                        FontFamily = Constants.FontFamily,
                        WidthRequest = 250,
                        HorizontalOptions = LayoutOptions.Center
                    });
                }

                // Prefill order: the constructor's username if given, otherwise
                // Settings.LoginUsernameStored.
                EmailEntry = new BaseEntry()
                {
                    Placeholder = "Email",
                    HorizontalOptions = LayoutOptions.Center,
                    Text = (_username != null) ? _username : Settings.LoginUsernameStored,
                    ReturnType = BaseEntry.ReturnTypes.Next,
                    FontFamily = Constants.FontFamily
                };

                mainLayout.Children.Add(EmailEntry);

                EmailEntry.TextChanged += (s, e) =>
                {
                    // Keeps the field current; the submit handler itself reads EmailEntry.Text
                    // directly.
                    _username = e.NewTextValue;
                };

                // Prefill comes from the constructor's password or, failing that,
                // Settings.LoginPassword, which the remember-me logic writes after a successful
                // sign-in.
                PasswordEntry = new BaseEntry()
                {
                    Keyboard = Keyboard.Text,
                    Placeholder = "Password",
                    IsPassword = true,
                    HorizontalOptions = LayoutOptions.Center,
                    Text = (_password != null) ? _password : Settings.LoginPassword,
                    FontFamily = Constants.FontFamily
                };

                mainLayout.Children.Add(PasswordEntry);

                EmailEntry.Next = PasswordEntry;

                PasswordEntry.TextChanged += (s, e) =>
                {
                    _password = e.NewTextValue;
                };

                showPasswordLabel = new Label
                {
                    Text = "Show Password",
                    TextColor = Color.FromHex(Constants.Color_Blue),
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 13,
                    FontFamily = Constants.FontFamily,
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            // Flips masking and then sets the label from the new state, so it
                            // always names the action a further tap would perform.
                            Command = new Command(() =>
                            {
                                PasswordEntry.IsPassword = !PasswordEntry.IsPassword;
                                showPasswordLabel.Text = PasswordEntry.IsPassword ? "Show Password" : "Hide Password";
                            })
                        }
                    }
                };

                mainLayout.Children.Add(showPasswordLabel);

                // Starts on, so a successful sign-in stores the password unless the user switches
                // this off first.
                rememberMeSwitch = new Switch()
                {
                    VerticalOptions = LayoutOptions.Start,
                    IsToggled = true
                };

                SubmitButton = new Button()
                {
                    Text = "Sign in",
                    BackgroundColor = Color.FromHex(Constants.Color_Blue),
                    FontSize = 20,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 10, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    CornerRadius = 10
                };

                // Pressing return in the password entry only moves focus to the button; it does
                // not submit.
                PasswordEntry.Completed += (s, e) =>
                {
                    SubmitButton.Focus();
                };

                SubmitButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // Disabled for the whole attempt to block repeat submits while requests
                        // are awaited; it is re-enabled after the normal flow and again in the
                        // catch.
                        SubmitButton.IsEnabled = false;
                        string errorMessage = string.Empty;

                        if (string.IsNullOrWhiteSpace(EmailEntry.Text))
                        {
                            // Adds a newline only when a message is already present, so with both
                            // fields blank the alert reads "Email is required." then "Password is
                            // required." on two lines.
                            errorMessage += (errorMessage.Length > 0) ? "\n" : "";
                            errorMessage += "Email is required.";
                        }

                        if (string.IsNullOrWhiteSpace(PasswordEntry.Text))
                        {
                            errorMessage += (errorMessage.Length > 0) ? "\n" : "";
                            errorMessage += "Password is required.";
                        }

                        if(errorMessage.Length > 0)
                        {
                            await DisplayAlert("Error", errorMessage, AppResources.OkButtonText);
                        }
                        else
                        {
                            // Both credentials are trimmed before sending, and SiteId is sent as
                            // its string form.
                            var formData = new Dictionary<string, string>();
                            formData.Add("User", EmailEntry.Text.Trim());
                            formData.Add("Pass", PasswordEntry.Text.Trim());
                            formData.Add("SiteId", App.ApplicationSetting.AppBranded.SiteID.ToString());

                            // loading indicator
                            _activityIndicator.IsVisible = true;

                            // The response has a success case, an invalid-credentials case, and
                            // every other value, which falls to the generic error.
                            var success = await Api.LoginOrReAuth(formData);

                            switch (success)
                            {
                                case Api.SigninAuthResponse.SigninAuthSuccess:
                                    // The analytics event carries the email text as typed, not
                                    // trimmed.
                                    App.GoogleAnalytics.SendEvent("User Signed In", new Dictionary<string, string>() { { "Username/Email", EmailEntry.Text } });
                                    ((MainPage)Xamarin.Forms.Application.Current.MainPage).UpdateMasterDetailList();
                                    // Push registration and first-launch subscriptions run before
                                    // the password is saved and before navigation; the returned
                                    // value is ignored.
                                    await additionalCalls();

                                    // A trimmed password is stored only when remember-me is on;
                                    // switching it off writes an empty string, so the next visit
                                    // prefills an empty password box.
                                    if (rememberMeSwitch.IsToggled)
                                        Settings.LoginPassword = PasswordEntry.Text.Trim();
                                    else
                                        Settings.LoginPassword = String.Empty;

                                    // Tests the constructor's parameters captured by this lambda,
                                    // not the fields, so the route depends on how the page was
                                    // opened even if the user retyped both boxes.
                                    if (username != null && password != null)
                                        ((MainPage)Xamarin.Forms.Application.Current.MainPage).NavigateTo(typeof(SessionListPage));
                                    else
                                        await Navigation.PopAsync();

                                    DependencyService.Get<IMessage>().LongAlert("Successfully Signed In!");
                                    break;
                                case Api.SigninAuthResponse.InvalidCreds:
                                    await DisplayAlert("Invalid", "Invalid Username/Password.", AppResources.OkButtonText);
                                    break;
                                default:
                                    await DisplayAlert("Error", "An unknown error has occurred. Please try again.", AppResources.OkButtonText);
                                    break;
                            }
                            // Runs after every outcome of the switch; when an exception is thrown
                            // first, the catch hides the indicator instead.
                            _activityIndicator.IsVisible = false;
                        }

                        SubmitButton.IsEnabled = true;
                    }
                    catch(Exception ex)
                    {
                        App.GoogleAnalytics.SendException(ex);
                        _activityIndicator.IsVisible = false;
                        SubmitButton.IsEnabled = true;
                        await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                    }
                };

                mainLayout.Children.Add(SubmitButton);

                var forgotPasswordLabel = new Label()
                {
                    Text = "Forgot Password",
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 13,
                    FontFamily = Constants.FontFamily,
                    TextColor = Color.FromHex(Constants.Color_Blue),
                    Margin = new Thickness(0, 10, 0, 0),
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            Command = new Command(() =>
                            {
                                // PushAsync is not awaited, so the command returns before the push
                                // finishes.
                                Navigation.PushAsync(new ForgotPasswordPage());
                            })
                        }
                    }
                };

                mainLayout.Children.Add(forgotPasswordLabel);

                var rememberMeLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        new Label()
                        {
                            Text = "Remember Me?",
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontFamily = Constants.FontFamily,
                            HeightRequest = 20,
                            VerticalOptions = LayoutOptions.Center
                        },
                        rememberMeSwitch
                    },
                    Margin = new Thickness(0, 15, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center
                };

                mainLayout.Children.Add(rememberMeLayout);

                var createAccountLabel = new Label()
                {
                    Text = "Click here",
                    FontFamily = Constants.FontFamily,
                    TextColor = Color.FromHex(Constants.Color_Blue),
                    Margin = new Thickness(0, 10),
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            Command = new Command(() =>
                            {
                                Navigation.PushAsync(new RegisterPage());
                            })
                        }
                    }
                };

                mainLayout.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        new Label()
                        {
                            Text = "Need an account?",
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontFamily = Constants.FontFamily,
                            Margin = new Thickness(0, 10)
                        },
                        createAccountLabel
                    },
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center
                });

                // Adding the indicator first places it above the form in the vertical stack.
                _mainStacklayout.Children.Add(_activityIndicator);
                _mainStacklayout.Children.Add(mainLayout);

                Content = new ScrollView
                {
                    Content = _mainStacklayout
                };
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
            }
        }

        /// <summary>
        /// Exchanges a social-login transfer token for an app session; an empty token skips all
        /// work with no message, and every exception is only logged, with no alert shown.
        /// </summary>
        private async void OnAuthCompleted(string transferToken, string userID)
        {
            try
            {
                if (transferToken.Length > 0)
                {
                    // Sends a PUT to the provider-login endpoint with SiteId, the transfer token
                    // and the user ID.
                    var result = await Api.SendRequestAsync(HttpMethod.Put, App.ApplicationSetting.AppEndpoints.AuthAPI_ProviderLogin,
                                    new Dictionary<string, object> { { "SiteId", App.ApplicationSetting.AppBranded.SiteID }, { "TransferToken", transferToken }, { "UserId", userID } }
                                    );

                    if (result.IsSuccessStatusCode)
                    {
                        var responseString = await result.Content.ReadAsStringAsync();
                        var response = JsonConvert.DeserializeObject<SigninResponse>(responseString);

                        // These Settings values define the stored session; expiry is the current
                        // UTC time plus RefreshPeriodMS, so 3,600,000 ms yields a time one hour
                        // from now.
                        Settings.AuthToken = response.AuthToken;
                        Settings.LoginUsername = response.DisplayName;
                        Settings.AuthTokenExpires = DateTime.UtcNow.AddMilliseconds(response.RefreshPeriodMS);
                        Settings.LoginID = response.UniqueId.ToString();
                        Settings.TransferToken = response.TransferToken;

                        ((MainPage)Xamarin.Forms.Application.Current.MainPage).UpdateMasterDetailList();

                        // Same follow-up as password sign-in: push registration, then first-launch
                        // subscriptions.
                        await additionalCalls();

                        // Pops when the navigation stack holds any page; otherwise MainPage is
                        // asked to open SessionListPage.
                        if (this.Navigation.NavigationStack.Count > 0)
                            await this.Navigation.PopAsync();
                        else
                            ((MainPage)Xamarin.Forms.Application.Current.MainPage).NavigateTo(typeof(SessionListPage));

                        DependencyService.Get<IMessage>().LongAlert("Successfully Signed In!");
                    }
                    else
                    {
                        // Shown for any non-success status code; the response body is not read.
                        await DisplayAlert("Login Failed", "Failed to login. Please try again.", AppResources.OkButtonText);
                    }
                }
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
            }
        }

        /// <summary>
        /// Each time the page appears, it pops itself if Settings.IsLoggedIn reports an existing
        /// login; being async void, exceptions here are not caught by this method.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (await Settings.IsLoggedIn())
                await Navigation.PopAsync();
        }

        /// <summary>
        /// Kept as a field because the password toggle command inside its own initializer updates
        /// its text.
        /// </summary>
        Label showPasswordLabel;

        /// <summary>
        /// Assigned in the constructor; the password entry's Completed handler and the click
        /// handler both refer to it.
        /// </summary>
        Button SubmitButton;

        /// <summary>
        /// Assigned in the constructor; the submit handler validates and reads its text directly.
        /// </summary>
        BaseEntry EmailEntry;

        /// <summary>
        /// Assigned in the constructor and toggled between masked and visible by the show-password
        /// label.
        /// </summary>
        BaseEntry PasswordEntry;

        /// <summary>
        /// Read on successful password sign-in to decide whether the password is stored.
        /// </summary>
        Switch rememberMeSwitch;

        /// <summary>
        /// Runs two independent requests after sign-in and returns true on every path that
        /// finishes; a non-success status leaves its setting untouched so the request repeats after
        /// the next sign-in, while an exception propagates to the caller.
        /// </summary>
        private async Task<bool> additionalCalls()
        {
            // A pending FirebaseToken is sent with the device name, and it is cleared only after a
            // success response, so later sign-ins do not send it again.
            if (!string.IsNullOrWhiteSpace(App.FirebaseToken))
            {
                var request = await Api.SendRequestAsync(HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Subscriptions_StoreDeviceID,
                new Dictionary<string, object> {
                    { "TargetToken", App.FirebaseToken },
                    { "TargetName", Plugin.DeviceInfo.CrossDeviceInfo.Current.DeviceName }
                });

                if (request.IsSuccessStatusCode)
                {
                    App.FirebaseToken = string.Empty;
                }
            }

            // IsFirstLaunch is kept as the string "yes" or "no"; while it is "yes", each sign-in
            // asks the server to enable both push notification options.
            if (Settings.IsFirstLaunch == "yes")
            {
                var request = await Api.SendRequestAsync(HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_Subscriptions,
                new Dictionary<string, object> {
                    { "EnableOutbidPushNotification", true },
                    { "EnableItemSubscriptionPushNotification", true }
                });

                if (request.IsSuccessStatusCode)
                {
                    // Flipped only after a success response, so a failed request is retried on the
                    // next sign-in.
                    Settings.IsFirstLaunch = "no";
                }
            }

            return true;
        }
    }
}
