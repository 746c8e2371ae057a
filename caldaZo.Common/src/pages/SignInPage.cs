/*
 * Builds a sign-in screen that offers social login through a web authenticator and email and
 * password login through the API, with its whole form laid out in code inside a scroll view that
 * has an activity indicator above it. A social tap opens a provider authorization URL. A
 * successful callback passes a transfer token and user id to OnAuthCompleted, which exchanges them
 * for an auth token and stores it in Settings. The password path posts the credentials and site id
 * to Api.LoginOrReAuth. After a successful login on either path, the page refreshes the main menu,
 * runs additionalCalls to register the push token and default subscriptions, and then navigates
 * away.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using caldaZo.Common.components.elements;
using caldaZo.Common.components.interfaces;
using caldaZo.Common.library.logic;
using caldaZo.Common.library.models;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
    public class SignInPage : ContentPage
    {
        /// <summary>
        /// Set by each social tap handler just before its URL is built, so the provider name in the
        /// URL follows the image that was tapped.
        /// </summary>
        LoginType loginType = new LoginType();
        private string _username;
        private string _password;
        /// <summary>
        /// Created already running but hidden, so showing or hiding it is the only step needed to
        /// signal that a password sign-in request is in progress.
        /// </summary>
        ActivityIndicator _activityIndicator = new ActivityIndicator()
        {
            IsRunning = true,
            IsVisible = false
        };
        /// <summary>
        /// Outer container holding the indicator and the form; it becomes the ScrollView content at
        /// the end of the constructor.
        /// </summary>
        StackLayout _mainStacklayout = new StackLayout();

        /// <summary>
        /// Optional credentials prefill the entries ahead of stored settings, and passing both also
        /// sends a successful password sign-in to SessionListPage instead of popping the page.
        /// </summary>
        public SignInPage(string username = null, string password = null)
        {
            //Create our top nav item
            var menu_ToolbarItem = new ToolbarItem("Menu", "", () => { ((MainPage)App.Current.MainPage).IsPresented = true; }, ToolbarItemOrder.Default, 0);
            // The tap opens the side menu by setting IsPresented on the app's root page, and the
            // cast throws if that root is not a MainPage.
            this.ToolbarItems.Add(menu_ToolbarItem);
            
            _username = username;
            _password = password;

            // Any exception while the page is built is only reported to analytics; Content is
            // assigned last, so a failure before then leaves the page without content.
            try
            {
                this.Title = "Sign In";
                
                BackgroundColor = Color.White;

                StackLayout stackLayout = new StackLayout() { Margin = 15 };

                stackLayout.Children.Add(new Label()
                {
                    Text = "Welcome Back!",
                    FontSize = 25,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0,15,0,20),
                    FontFamily = Constants.FontFamily
                    
                });

                var facebook = new Image()
                {
                    Source = "social_facebook.png",
                    WidthRequest = 100,
                    
                };

                facebook.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async (arg) =>
                        {
                            try
                            {
                                loginType = LoginType.facebook;
                                
                                // Enum.GetName turns the login type into its member name, for
                                // example "facebook", which replaces the "{{provider}}" token in
                                // the authorize URL; the site id and redirect URL are then added
                                // as the site and returnurl query values.
                                string oauthUrl = string.Format("{0}?site={1}&returnurl={2}", Constants.App_AuthorizeUrl.Replace("{{provider}}", Enum.GetName(typeof(LoginType), loginType)), App.ApplicationSetting.AppBranded.SiteID, new Uri(Constants.App_RedirectUrl));
                                WebAuthenticatorResult result = await WebAuthenticator.AuthenticateAsync(
                                    new WebAuthenticatorOptions
                                    {
                                        Url = new Uri(oauthUrl),
                                        CallbackUrl = new Uri(Constants.App_RedirectUrl)
                                    }
                                );
                                
                                string status = "";
                                // If result is null the call is skipped and status stays empty; if
                                // the key is missing, the out parameter sets status to null; both
                                // cases fall through to the error alert.
                                result?.Properties.TryGetValue("status", out status);
                                // Lowercasing before Contains makes the match case-insensitive, so
                                // "Success" or any status containing "success" counts as a
                                // successful login.
                                if (status != null && status.ToLower().Contains("success"))
                                {
                                    string tokenValue = "";
                                    string userID = "";
                                    // Values under the "t" and "u" keys carry the transfer token
                                    // and user id; a missing key leaves its value null.
                                    result?.Properties.TryGetValue("t", out tokenValue);
                                    result?.Properties.TryGetValue("u", out userID);
                                    // OnAuthCompleted is async void and is not awaited, so its
                                    // exceptions never reach the catch below and are handled
                                    // inside it.
                                    OnAuthCompleted(tokenValue, userID);
                                }
                                else
                                {
                                    await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                }
                            }catch(Exception ex)
                            {
                                App.GoogleAnalytics.SendException(ex);
                                await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                            }
                        }
                    )
                });

                var google = new Image()
                {
                    Source = "social_google.png",
                    WidthRequest = 100
                };

                google.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async (arg) =>
                        {
                            try
                            {
                                // Same flow as the Facebook handler, with only the login type
                                // changed so that the provider segment reads "google".
                                loginType = LoginType.google;

                                string oauthUrl = string.Format("{0}?site={1}&returnurl={2}", Constants.App_AuthorizeUrl.Replace("{{provider}}", Enum.GetName(typeof(LoginType), loginType)), App.ApplicationSetting.AppBranded.SiteID, new Uri(Constants.App_RedirectUrl));
                                WebAuthenticatorResult result = await WebAuthenticator.AuthenticateAsync(
                                    new WebAuthenticatorOptions
                                    {
                                        Url = new Uri(oauthUrl),
                                        CallbackUrl = new Uri(Constants.App_RedirectUrl)
                                    }
                                );

                                string status = "";
                                result?.Properties.TryGetValue("status", out status);
                                if (status != null && status.ToLower().Contains("success"))
                                {
                                    string tokenValue = "";
                                    string userID = "";
                                    result?.Properties.TryGetValue("t", out tokenValue);
                                    result?.Properties.TryGetValue("u", out userID);
                                    OnAuthCompleted(tokenValue, userID);
                                }
                                else
                                {
                                    await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                }
                            }
                            catch(Exception ex)
                            {
                                App.GoogleAnalytics.SendException(ex);
                                await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                            }
                        }
                    )
                });

                // Social buttons and the "or" separator are added only on platforms other than
                // iOS; on iOS the images and their handlers are built but never shown.
                if (Device.RuntimePlatform != Device.iOS)
                {
                    if (library.logic.Settings.FacebookLoginEnabled)
                    {
                        // The row width of 200 fits two 100-wide images, and the Google-only row
                        // below uses 100 for one.
                        stackLayout.Children.Add(new StackLayout(){ Orientation = StackOrientation.Horizontal, Children = { facebook, google }, WidthRequest=200, HorizontalOptions=LayoutOptions.CenterAndExpand});
                    }
                    else
                    {
                        stackLayout.Children.Add(new StackLayout() { Orientation = StackOrientation.Horizontal, Children = { google }, WidthRequest = 100, HorizontalOptions = LayoutOptions.Center});
                    }

                    

                    stackLayout.Children.Add(new Label()
                    {
                        Margin = new Thickness(0, 10, 0, 10),
                        Text = "or",
                        FontSize = 12,
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextColor = Color.Gray,
                        FontFamily = Constants.FontFamily,
                        WidthRequest = 250,
                        HorizontalOptions = LayoutOptions.Center
                    });
                }

                var EmailEntry = new BaseEntry()
                {
                    Placeholder = "Email",
                    HorizontalOptions = LayoutOptions.Center,
                    Text = _username ?? library.logic.Settings.LoginUsernameStored,
                    ReturnType = BaseEntry.ReturnTypes.Next,
                    FontFamily = Constants.FontFamily
                };

                stackLayout.Children.Add(EmailEntry);

                EmailEntry.TextChanged += (s, e) =>
                {
                    // Keeps _username in step with the entry, though the submit handler reads the
                    // entry text directly.
                    _username = e.NewTextValue;
                };

                var PasswordEntry = new BaseEntry()
                {
                    Keyboard = Keyboard.Text,
                    Placeholder = "Password",
                    IsPassword = true,
                    HorizontalOptions = LayoutOptions.Center,
                    Text = _password ?? library.logic.Settings.LoginPassword,
                    FontFamily = Constants.FontFamily
                };

                stackLayout.Children.Add(PasswordEntry);

                EmailEntry.Next = PasswordEntry;

                PasswordEntry.TextChanged += (s, e) =>
                {
                    _password = e.NewTextValue;
                };

                var showPasswordLabel = new Label()
                {
                    Text = "Show Password",
                    TextColor = Color.FromHex(Constants.Color_Blue),
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 13,
                    FontFamily = Constants.FontFamily
                };

                showPasswordLabel.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        // Flipping IsPassword toggles masking, and the label text is set from the
                        // new state so it always names the action the next tap will perform.
                        PasswordEntry.IsPassword = !PasswordEntry.IsPassword;
                        showPasswordLabel.Text = PasswordEntry.IsPassword ? "Show Password" : "Hide Password";
                    })
                });

                stackLayout.Children.Add(showPasswordLabel);
                Switch rememberMeSwitch = new Switch()
                {
                    VerticalOptions = LayoutOptions.Start,
                    IsToggled = true
                };
                var SubmitButton = new Button()
                {
                    Text = "Sign in",
                    BackgroundColor = Color.FromHex(Constants.Color_Blue),
                    FontSize = 20,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 10, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    CornerRadius=10
                };

                PasswordEntry.Completed += (s, e) =>
                {
                    // Pressing return in the password field only moves focus to the Sign in button
                    // and does not submit the form.
                    SubmitButton.Focus();
                };

                SubmitButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // Disabling the button blocks repeated taps while validation and the
                        // request run; it is enabled again after the request or in the catch.
                        SubmitButton.IsEnabled = false;
                        string validationMessage = "";
                        if (string.IsNullOrWhiteSpace(EmailEntry.Text))
                        {
                            // A newline is added only when a message already exists, so with both
                            // fields blank the alert reads "Email is required." then "Password is
                            // required." on the next line.
                            validationMessage += validationMessage.Length > 0 ? "\n" : "";
                            validationMessage += "Email is required.";

                        }

                        if (string.IsNullOrWhiteSpace(PasswordEntry.Text))
                        {
                            validationMessage += validationMessage.Length > 0 ? "\n" : "";
                            validationMessage += "Password is required.";
                        }

                        if (validationMessage.Length > 0)
                        {
                            await DisplayAlert("Error", validationMessage, AppResources.OkButtonText);
                        }
                        else
                        {
                            var postArg = new Dictionary<string, string>()
                            {
                                { "User", EmailEntry.Text.Trim() },
                                { "Pass", PasswordEntry.Text.Trim() }
                            };

                            //Always add siteID if available
                            postArg.Add("SiteId", App.ApplicationSetting.AppBranded.SiteID.ToString());


                            // The indicator is shown only around the network call and is hidden
                            // after the switch, or in the catch if anything throws.
                            _activityIndicator.IsVisible = true;

                            // The result is an Api.SigninAuthResponse value; success, invalid
                            // credentials and every other value each take their own branch.
                            var results = await Api.LoginOrReAuth(postArg);
                            switch (results)
                            {
                                case Api.SigninAuthResponse.SigninAuthSuccess:
                                    App.GoogleAnalytics.SendEvent("User Signed In", new Dictionary<string, string>
                                    {
                                        {"Username/Email", EmailEntry.Text}
                                    });

                                    ((MainPage)App.Current.MainPage).UpdateMasterDetailList();
                                    // Runs after the menu refresh and before navigation, so device
                                    // registration and subscriptions complete while this page is
                                    // still on screen.
                                    await additionalCalls();

                                    // Only the password is written here, and it is cleared when
                                    // Remember Me is off so it will not prefill next time.
                                    if (rememberMeSwitch.IsToggled)
                                    {
                                        Settings.LoginPassword = PasswordEntry.Text.Trim();
                                    }
                                    else
                                    {
                                        Settings.LoginPassword = string.Empty;
                                    }

                                    // This checks the constructor arguments as passed, not the
                                    // fields the entries update, so editing the text does not
                                    // change which navigation path is taken.
                                    if (username != null && password != null)
                                    {
                                        ((MainPage)App.Current.MainPage).NavigateTo(typeof(SessionListPage));
                                    }
                                    else
                                    {
                                        await Navigation.PopAsync();
                                    }

                                    DependencyService.Get<IMessage>().LongAlert("Successfully Signed In!");
                                    break;
                                case Api.SigninAuthResponse.InvalidCreds:
                                    // Invalid credentials get their own message so they are told
                                    // apart from other failures.
                                    await DisplayAlert("Invalid", "Invalid Username/Password.", AppResources.OkButtonText);
                                    break;
                                default:
                                    await DisplayAlert("Error", "An unknown error has occurred. Please try again.", AppResources.OkButtonText);
                                    break;
                            }
                            // Reached for every switch branch, so the indicator is hidden whether
                            // the sign-in succeeded or failed.
                            _activityIndicator.IsVisible = false;
                        }

                        // Also reached after a failed validation, where the button was disabled
                        // without any request being sent.
                        SubmitButton.IsEnabled = true;

                    }
                    catch (Exception ex)
                    {
                        // An exception anywhere in the handler is logged, and the indicator and
                        // button are reset so the form stays usable.
                        App.GoogleAnalytics.SendException(ex);
                        _activityIndicator.IsVisible = false;
                        SubmitButton.IsEnabled = true;
                        await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                    }
                };

                stackLayout.Children.Add(SubmitButton);

                var forgotPasswordLabel = new Label()
                {
                    Text = "Forgot Password",
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    TextColor = Color.FromHex(Constants.Color_Blue),
                    Margin = new Thickness(0, 10, 0, 0)
                };

                forgotPasswordLabel.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        // PushAsync is not awaited, so the command returns before the navigation
                        // finishes.
                        Navigation.PushAsync(new ForgotPasswordPage());
                    })
                });

                stackLayout.Children.Add(forgotPasswordLabel);

                stackLayout.Children.Add(new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                        {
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
                });

                var signupLabel = new Label()
                {
                    Text = "Click here",
                    FontFamily = Constants.FontFamily,
                    TextColor = Color.FromHex(Constants.Color_Blue),
                    Margin = new Thickness(0, 10)
                };

                signupLabel.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        // As with Forgot Password, the push is started without waiting for it to
                        // finish.
                        Navigation.PushAsync(new RegisterPage());
                    })
                });

                stackLayout.Children.Add(new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                        {
                            new Label(){
                                Text = "Need an account?",
                                HorizontalTextAlignment = TextAlignment.Center,
                                FontFamily = Constants.FontFamily,
                                Margin = new Thickness(0,10)
                            },
                            signupLabel
                        },
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center
                });

                // Adding the indicator before the form places it above the form inside the scroll
                // view.
                _mainStacklayout.Children.Add(_activityIndicator);
                _mainStacklayout.Children.Add(stackLayout);


                Content = new ScrollView()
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
        /// Member names are used as text by Enum.GetName to fill the provider segment of the
        /// authorize URL, so renaming a member changes the URL.
        /// </summary>
        private enum LoginType
        {
            facebook = 0,
            google,
            apple
        }

        /// <summary>
        /// Exchanges a social transfer token for an app session by sending a PUT with the site id,
        /// token and user id to the provider login endpoint. On success it stores the returned
        /// session values in Settings, refreshes the menu, runs additionalCalls and leaves the
        /// page. As async void it cannot be awaited, so every exception is caught here and only
        /// reported to analytics.
        /// </summary>
        async void OnAuthCompleted(string transferToken, string userID)
        {
            try
            {
                // An empty token skips the exchange entirely, and no alert is shown.
                if (transferToken.Length > 0)
                {
                    HttpResponseMessage httpResponse = await Api.SendRequestAsync(System.Net.Http.HttpMethod.Put, App.ApplicationSetting.AppEndpoints.AuthAPI_ProviderLogin, new Dictionary<string, object> { { "SiteId", App.ApplicationSetting.AppBranded.SiteID }, { "TransferToken", transferToken }, {"UserId", userID } });
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        // The response body is deserialized from JSON into a SigninResponse, whose
                        // fields fill the session values below.
                        SigninResponse signinResponse = JsonConvert.DeserializeObject<SigninResponse>(await httpResponse.Content.ReadAsStringAsync());
                        Settings.AuthToken = signinResponse.AuthToken;
                        Settings.LoginUsername = signinResponse.DisplayName;
                        // Expiry is the current UTC time plus the refresh period; a period of
                        // 3600000 ms, for example, sets it one hour ahead.
                        Settings.AuthTokenExpires = DateTime.UtcNow.AddMilliseconds(signinResponse.RefreshPeriodMS);
                        Settings.LoginID = signinResponse.UniqueId.ToString();
                        Settings.TransferToken = signinResponse.TransferToken;
                        ((MainPage)App.Current.MainPage).UpdateMasterDetailList();
                        await additionalCalls();
                        // If other pages lie below this one, it pops back to them; if it is the
                        // only page on the stack, it navigates to SessionListPage through the main
                        // page.
                        if (Navigation.NavigationStack.Count > 1)
                        {
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            ((MainPage)App.Current.MainPage).NavigateTo(typeof(SessionListPage));
                        }

                        DependencyService.Get<IMessage>().LongAlert("Successfully Signed In!");
                    }
                    else
                    {
                        // A non-success status shows a login failure alert, and nothing is written
                        // to Settings.
                        await DisplayAlert("Login Failed", "Failed to login. Please try again.", AppResources.OkButtonText);
                    }
                }
            }catch(Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
            }
        }

        /// <summary>
        /// Leaves the page as soon as it appears if a session already exists; being async void, its
        /// result cannot be awaited by the caller.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (await Settings.IsLoggedIn())
            {
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Runs two optional follow-up requests after a successful sign-in and returns true in
        /// every case, since failures are not reported to the caller. The Firebase token is cleared
        /// only after the server accepts it, and the first-launch flag is flipped only after the
        /// subscription request succeeds, so a failed request is tried again on the next sign-in.
        /// </summary>
        private async Task<bool> additionalCalls()
        {
            // A blank token means there is nothing to register, either because none was received
            // or because it was already stored.
            if (!string.IsNullOrWhiteSpace(App.FirebaseToken))
            {
                var deviceArgs = new Dictionary<string, object>
                {
                    {"TargetToken", App.FirebaseToken},
                    {"TargetName", CrossDeviceInfo.Current.DeviceName}
                };

                HttpResponseMessage httpRes = await Api.SendRequestAsync(System.Net.Http.HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Subscriptions_StoreDeviceID, deviceArgs);
                if (httpRes.IsSuccessStatusCode)
                {
                    App.FirebaseToken = string.Empty;
                }
            }

            // The flag is compared as the string "yes", so any other value, including null, skips
            // the default subscription request.
            if (library.logic.Settings.IsFirstLaunch == "yes")
            {
                var subArgs = new Dictionary<string, object>();
                // Both push notification kinds are turned on by default for a user signing in on
                // first launch.
                subArgs.Add("EnableOutbidPushNotification", true);
                subArgs.Add("EnableItemSubscriptionPushNotification", true);

                HttpResponseMessage httpRes = await Api.SendRequestAsync(System.Net.Http.HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_Subscriptions, subArgs);
                if (httpRes.IsSuccessStatusCode)
                {
                    library.logic.Settings.IsFirstLaunch = "no";
                }
            }

            return true;
        }
    }
}
