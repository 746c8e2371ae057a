/*
 * Shows a page where a signed-in user can permanently delete their account after confirming it.
 * Each time the page appears, initialize fetches a verification code and the list of sites tied to
 * the account, then calls LoadDeleteAccountPage to build the form. The submit handler checks the
 * typed confirmation and the stored code, and sends both to the delete endpoint as a DELETE
 * request. On success it clears the saved login and moves to the session list. Otherwise it maps
 * the response body to a specific alert.
 */
using caldaZo.Common.components.elements;
using caldaZo.Common.components.interfaces;
using caldaZo.Common.library.logic;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
    public class DeleteAccountPage : ContentPage
    {
        /// <summary>
        /// Set to true while initialize runs and reset in its finally block, so it drops back even
        /// when the request throws.
        /// </summary>
        private bool isLoading = false;

        /// <summary>
        /// Filled only from a successful verification response, and read by LoadDeleteAccountPage
        /// to decide whether to warn about other sites.
        /// </summary>
        private List<RegistrantSiteProfilePublic> Sites { set; get; }

        /// <summary>
        /// Stays empty until the verification request succeeds, and the submit handler refuses to
        /// send the delete while it is empty.
        /// </summary>
        private string verificationCode = "";

        /// <summary>
        /// Kept as the first child of the root layout across rebuilds, and made visible only while
        /// the delete request is in flight.
        /// </summary>
        private ActivityIndicator _activityIndicator = new ActivityIndicator { IsRunning = false};
        private StackLayout _mainStacklayout = new StackLayout();
        public DeleteAccountPage()
        {
            BackgroundColor = Color.White;
            _mainStacklayout.Children.Add(_activityIndicator);
            Content = _mainStacklayout;
        }

        /// <summary>
        /// Runs on every appearance, so returning to the page fetches a fresh verification code and
        /// rebuilds the form.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await initialize();
        }

        private async Task initialize()
        {
            isLoading = true;
            try
            {
                var response = await library.logic.Api.SendRequestAsync(System.Net.Http.HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_DeleteVerification);
                // On a non-success status nothing is built, so the page keeps showing only the
                // activity indicator and no message.
                if (response.IsSuccessStatusCode)
                {
                    var content = JsonConvert.DeserializeObject<DeleteAccount>(await response.Content.ReadAsStringAsync());
                    verificationCode = content.VerificationCode;
                    Sites = content.Sites;
                    LoadDeleteAccountPage();
                }
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Builds the whole form from Sites and verificationCode, so it must run after both are
        /// set. If Sites is null, Sites.Count throws and the catch reports it, leaving the previous
        /// content in place.
        /// </summary>
        public void LoadDeleteAccountPage()
        {
            try
            {
                Title = "Delete Account";

                var mainLayout = new StackLayout() { Margin = new Thickness(30) };
                mainLayout.Children.Add(new Label() 
                { 
                    Text = "Warning! \n Deleting your account is permanent and cannot be undone. Transaction data will be retained for audit purposes. \n",
                    FontFamily = Constants.FontFamily,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    WidthRequest = 350
                });

                // The extra notice appears only for more than one site. For example, two sites add
                // the notice plus two "Site:" labels, while a single site adds nothing.
                if (Sites.Count > 1)
                {
                    mainLayout.Children.Add(new Label()
                    {
                        Text = "Please note, User account associated with other auction sites will also be wiped.",
                        FontFamily = Constants.FontFamily,
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        WidthRequest = 350
                    });
                    foreach (var site in Sites)
                    {
                        mainLayout.Children.Add(new Label()
                        {
                            Text = "Site: " + site.SiteName,
                            FontFamily = Constants.FontFamily,
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Start,
                            WidthRequest = 350
                        });
                    }
                }
                var confirmDeleteText = new BaseEntry()
                {
                    Placeholder = "Confirm delete, please type: delete my account.",
                    FontFamily = Constants.FontFamily,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    WidthRequest = 350
                };
                mainLayout.Children.Add(confirmDeleteText);

                var submit = new Button
                {
                    Text = "Delete Account",
                    BackgroundColor = Color.FromHex(Constants.Color_Red),
                    FontSize = (Device.RuntimePlatform == "iOS" ? 13 : 14),
                    TextColor = Color.White,
                    Margin = new Thickness(0, 10, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily
                };

                submit.CornerRadius = 10;
                // The handler reads verificationCode at click time, so a code refreshed by a later
                // appearance is the one sent.
                submit.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // Disabled first to block repeated taps while the awaits below are
                        // pending.
                        submit.IsEnabled = false;

                        if (await Settings.IsLoggedIn())
                        {
                            var pass = true;
                            var errors = "";

                            // The input is lowercased before comparing, so "Delete My Account"
                            // passes, but the trailing period shown in the placeholder or any
                            // extra spaces fail the match.
                            if (string.IsNullOrEmpty(confirmDeleteText.Text) || confirmDeleteText.Text.ToLower() != "delete my account")
                            {
                                pass = false;
                                errors += "Verification text does not match, please enter verification text and try again.\n";
                            }
                            if (string.IsNullOrEmpty(verificationCode))
                            {
                                pass = false;
                                errors += "Verification code not loaded, please refresh page and try again.\n";
                            }
                            var payload = new Dictionary<string, object>();
                            payload.Add("VerificationCode", verificationCode);


                            // Both checks run before this point and append their messages, so
                            // failing both shows two lines in one alert.
                            if (pass)
                            {
                                _activityIndicator.IsVisible = true;
                                // The DELETE request carries the payload, a dictionary whose only
                                // entry is VerificationCode.
                                var response = await library.logic.Api.SendRequestAsync(System.Net.Http.HttpMethod.Delete, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_Delete, payload);
                                _activityIndicator.IsVisible = false;
                                if (response.IsSuccessStatusCode)
                                {
                                    DependencyService.Get<IMessage>().LongAlert("Successfully Deleted Account!");
                                    // Logged before ClearLoginCredentials so that
                                    // Settings.LoginUsername still holds the user's name.
                                    App.GoogleAnalytics.SendEvent("User Signed Out", new Dictionary<string, string> { { "Username", Settings.LoginUsername } });
                                    Settings.ClearLoginCredentials();
                                    DependencyService.Get<IMessage>().LongAlert("Successfully Signed Out!");

                                    // The main page's menu is refreshed after the credentials are
                                    // cleared, so it reflects the signed-out state before
                                    // navigating away.
                                    App.IsCurrent = true;
                                    ((MainPage)Application.Current.MainPage).UpdateMasterDetailList();
                                    ((MainPage)Application.Current.MainPage).NavigateTo(typeof(SessionListPage));
                                }
                                else
                                {
                                    // The raw body is compared as an exact string against known
                                    // codes. Anything else, including a JSON body, falls through
                                    // to the generic error.
                                    var resContent = await response.Content.ReadAsStringAsync();
                                    switch (resContent)
                                    {
                                        case "verificationCode-invalid":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, "Verification code not-valid/expired, please refresh and try again.", AppResources.OkButtonText);
                                            break;
                                        case "bids-exist":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, "Account cannot be deleted at this time, due to user's participation in an auction in progress. \n Account can be deleted 7 days after auction completion.", AppResources.OkButtonText);
                                            break;
                                        default:
                                            await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                await DisplayAlert("Invalid Field(s)", errors, AppResources.OkButtonText);
                            }
                        }
                        else
                        {
                            // A user who is not signed in is sent to sign in, and no checks or
                            // request run.
                            await Navigation.PushAsync(new SignInPage(null, null));
                        }

                        // Reached after every handled path. When an exception is thrown, the catch
                        // logs it and skips this line.
                        submit.IsEnabled = true;
                    }
                    catch (Exception ex)
                    {
                        App.GoogleAnalytics.SendException(ex);
                    }
                };

                mainLayout.Children.Add(submit);
                // Clearing and then re-adding the indicator replaces any form built on an earlier
                // appearance and keeps the indicator at the top.
                _mainStacklayout.Children.Clear();
                _mainStacklayout.Children.Add(_activityIndicator);
                _mainStacklayout.Children.Add(mainLayout);
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
            }
        }
        /// <summary>
        /// Matches the JSON body of the verification response, which gives the code to echo back
        /// and the sites linked to the account.
        /// </summary>
        private class DeleteAccount
        {
            public string VerificationCode { set; get; }
            public List<RegistrantSiteProfilePublic> Sites { set; get; }

        }
    }
    /// <summary>
    /// Holds a lowercase error and info pair, the shape of an error body with those two fields.
    /// </summary>
    internal class DeleteAccountErrorResponse
    {
        public string error { set; get; }
        public string info { set; get; }
    }
}
