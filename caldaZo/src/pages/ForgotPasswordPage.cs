/*
 * Builds a password-reset screen. The constructor sets the title, a toolbar item that opens the
 * side menu and a white background, then calls RefreshData once to lay out a heading,
 * instructions, an email entry and a button inside a scroll view. Pressing the button posts the
 * typed email to the reset endpoint and turns the HTTP result into an alert. Exceptions from
 * building the layout or from the click handler are sent to App.GoogleAnalytics and not rethrown.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using caldaZo.resources;
using caldaZo.components.elements;
using caldaZo.components.views;
using caldaZo.library.logic;
using System.Net.Http;
using Newtonsoft.Json;

namespace caldaZo.pages
{
    public class ForgotPasswordPage : ContentPageExtendedView
    {
        public ForgotPasswordPage()
        {
            Title = "Forgot Password";

            // The menu action casts the application's MainPage to MainPage and sets IsPresented,
            // so it depends on the root page being that type at the time of the tap.
            ToolbarItems.Add(new ToolbarItem(
              "Menu", "", () =>
              {
                  ((MainPage)Xamarin.Forms.Application.Current.MainPage).IsPresented = true;
              }));
            this.BackgroundColor = Color.White;
            // Content is assigned only at the end of RefreshData, so if anything before that
            // throws, the exception is reported and the page keeps no body.
            RefreshData();
        }

        private void RefreshData()
        {
            try
            {
                var stackLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center
                };
                stackLayout.Children.Add(new Label
                {
                    Text = "Forgot Password",
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(20,0)
                });
                stackLayout.Children.Add(new Label
                {
                    Text = "Enter your account's email address, click the button, and we will send you an email to reset your password.",
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                });

                // The click handler closes over this entry and reads its Text at click time, so
                // the value sent is whatever is typed when the button is pressed.
                var emailEntry = new ImageEntry
                {
                    Placeholder = "Email",
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    Image = "ic_email",
                    Margin = new Thickness(10, 0)
                };
                stackLayout.Children.Add(emailEntry);
                
                    var ForgotPasswordButton = new Button { Text = "Send Password Reset" };
                    ForgotPasswordButton.BackgroundColor = Color.ForestGreen;
                    ForgotPasswordButton.FontSize = 14;
                    ForgotPasswordButton.TextColor = Color.White;
                    ForgotPasswordButton.WidthRequest = 250;
                    ForgotPasswordButton.HorizontalOptions = LayoutOptions.Center;

                    stackLayout.Children.Add(ForgotPasswordButton);
                    // The handler is an async lambda, so it runs after RefreshData has returned
                    // and its own try is the only one that can catch failures from the request or
                    // the alerts.
                    ForgotPasswordButton.Clicked += async (sender, e) =>
                    {
                        try
                        {
                            // Empty or whitespace-only input, such as "   ", is rejected here with
                            // an alert, and no request is sent.
                            if (string.IsNullOrWhiteSpace(emailEntry.Text))
                            {
                                await DisplayAlert(AppResources.ErrorMessageTitle, "You must enter an email address", AppResources.OkButtonText);
                            }
                            else
                            {
                                var method = HttpMethod.Post;
                                // The base address and the reset path are joined as plain strings,
                                // so any separating slash must already be part of one of them.
                                var url = App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_PaswordReset;
                                var parameters = new Dictionary<string, object>();
                                // The body has a single "Email" key holding the text exactly as
                                // typed, without trimming.
                                parameters.Add("Email", emailEntry.Text);

                                HttpResponseMessage response = await Api.SendRequestAsync(method, url, parameters);

                                // Any 2xx status counts as success, and the response body is not
                                // read in that case.
                                if (response.IsSuccessStatusCode)
                                {
                                    await DisplayAlert(AppResources.Success, "Password reset email sent. Please follow the instructions in the email to reset your password.", AppResources.OkButtonText);
                                }
                                else
                                {
                                    // On failure the body is read as a raw string and matched
                                    // exactly against known codes. A body such as
                                    // "\"email-missing\"" with quotes, or one with trailing
                                    // whitespace, does not match and falls through to the general
                                    // error message.
                                    var error = await response.Content.ReadAsStringAsync();

                                    switch(error)
                                    {
                                        case "email-missing":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, "You must enter an email address", AppResources.OkButtonText);
                                            break;
                                        case "account-disabled":
                                            await DisplayAlert(AppResources.ErrorMessageTitle, "The account associated with this email has been disabled. Please contact us if you think this is a mistake.", AppResources.OkButtonText);
                                            break;
                                        default:
                                            await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                            break;
                                    }
                                
                                }
                            }
                        }
                        catch (Exception error)
                        {
                            // An exception thrown anywhere in the handler is only reported, so the
                            // user gets no alert and the screen stays as it was.
                            App.GoogleAnalytics.SendException(error);
                        }
                    };
                var forgotPasswordScroll = new ScrollView
                {
                    Content = stackLayout
                };
                forgotPasswordScroll.Padding = new Thickness(5);
                // The scroll view lets the centered stack scroll when the on-screen keyboard or a
                // small screen leaves too little height.
                Content = forgotPasswordScroll;
            }
            catch (Exception error)
            {
                App.GoogleAnalytics.SendException(error);
            }
        }
    }
}
