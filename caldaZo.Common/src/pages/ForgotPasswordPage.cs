/*
 * Builds a forgot-password screen in code and sends the entered email to the account
 * password-reset endpoint. The constructor sets the title, a menu toolbar item and a white
 * background, then calls RefreshData once to assemble the layout. Clicking the button checks the
 * email locally, posts it, and picks an alert from the status code or the plain-text response
 * body. Exceptions are sent to analytics instead of being shown.
 */
using Refractored.XamForms.PullToRefresh;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
    public class ForgotPasswordPage : components.views.ContentPageExtendedView
    {
        public ForgotPasswordPage()
        {
            Title = "Forgot Password";
            // Opens the side menu by setting IsPresented on the application's main page, which the
            // cast requires to be a MainPage.
            this.ToolbarItems.Add(new ToolbarItem("Menu", "", () => {
                ((MainPage)Application.Current.MainPage).IsPresented = true;
            }, ToolbarItemOrder.Default));
            BackgroundColor = Color.White;
            RefreshData();
        }

        private void RefreshData()
        {
            try
            {
                // Centered vertically; the ScrollView added below still lets the column scroll on
                // small screens.
                var stackLayout = new StackLayout() { VerticalOptions = LayoutOptions.Center };

                stackLayout.Children.Add(new Label() { Text = "Forgot Password", FontSize = 14, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(20, 0) });
                stackLayout.Children.Add(new Label() { Text = "Enter your account's email address, click the button, and we will send you an email to reset your password.", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });
                var emailEntry = new components.elements.ImageEntry() { Placeholder = "Email", WidthRequest = 250, HorizontalOptions = LayoutOptions.Center, Image = "ic_email", Margin = new Thickness(10, 0) };
                stackLayout.Children.Add(emailEntry);
                var sendResetBtn = new Button() { Text = "Send Password Reset", BackgroundColor = Color.ForestGreen, FontSize = 14, TextColor = Color.White, WidthRequest = 250, HorizontalOptions = LayoutOptions.Center };
                stackLayout.Children.Add(sendResetBtn);

                // The handler captures emailEntry and reads its text at each click.
                sendResetBtn.Clicked += async (object sender, EventArgs e) =>
                {
                    try
                    {
                        // Empty or whitespace-only input is rejected without sending any request.
                        if (string.IsNullOrWhiteSpace(emailEntry.Text))
                        {
                            await DisplayAlert(resources.AppResources.ErrorMessageTitle, "You must enter an email address", resources.AppResources.OkButtonText);
                            return;
                        }
                        // The URL joins the CommonAPI base with the reset path, and the body
                        // carries the email under the key "Email".
                        var message = await library.logic.Api.SendRequestAsync(HttpMethod.Post, App.ApplicationSetting.AppEndpoints.CommonAPI + resources.Endpoints.Account_PaswordReset, new Dictionary<string, object>() { { "Email", emailEntry.Text } });
                        if (message.IsSuccessStatusCode)
                        {
                            await DisplayAlert(resources.AppResources.Success, "Password reset email sent. Please follow the instructions in the email to reset your password.", resources.AppResources.OkButtonText);
                            return;
                        }
                        // On a non-success status the body is compared exactly with known codes,
                        // so "account-disabled" shows the disabled-account alert and any other
                        // text, including empty, shows the generic error.
                        var result = await message.Content.ReadAsStringAsync();
                        switch (result)
                        {
                            // Uses the same wording as the local check, covering a server-side
                            // rejection of the email.
                            case "email-missing":
                                await DisplayAlert(resources.AppResources.ErrorMessageTitle, "You must enter an email address", resources.AppResources.OkButtonText);
                                break;
                            case "account-disabled":
                                await DisplayAlert(resources.AppResources.ErrorMessageTitle, "The account associated with this email has been disabled. Please contact us if you think this is a mistake.", resources.AppResources.OkButtonText);
                                break;
                            default:
                                await DisplayAlert(resources.AppResources.ErrorMessageTitle, resources.AppResources.GeneralUnknownErrorMessage, resources.AppResources.OkButtonText);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Request or alert failures are reported without any message to the user.
                        App.GoogleAnalytics.SendException(ex);
                    }
                };

                var scrollView = new ScrollView() { Content = stackLayout, Padding = new Thickness(5) };
                Content = scrollView;
            }
            catch (Exception ex)
            {
                // If building fails, the page keeps whatever Content it had.
                App.GoogleAnalytics.SendException(ex);
            }
        }
    }
}
