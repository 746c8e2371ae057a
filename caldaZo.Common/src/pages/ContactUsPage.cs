/*
 * Builds a contact form in code: name, phone and email entries, a bordered multi-line editor, a
 * send button, two tap-to-call labels and a static address. Pressing Return in each entry moves
 * focus to the next field, ending at the editor. On send, the handler checks every field for blank
 * text. Only when all four are filled does it trim them into a dictionary, post it to the support
 * endpoint through Api.SendRequestAsync, and turn known error strings in the response body into
 * alerts. The activity indicator is visible only while the request is awaited.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using caldaZo.Common.components.elements;
using caldaZo.Common.components.views;
using caldaZo.Common.library.logic;
using caldaZo.Common.resources;

namespace caldaZo.Common.pages
{
    /// <summary>
    /// A page whose whole layout is built in its constructor. Its only state is the root layout and
    /// the spinner, which the send handler reaches through the fields.
    /// </summary>
    public class ContactUsPage : ContentPageExtendedView
    {
        /// <summary>
        /// Spinner that stays the first child of the root layout. Only its visibility changes, so
        /// it shows just while the request runs.
        /// </summary>
        private ActivityIndicator _activityIndicator;
        /// <summary>
        /// Root layout of the page. It holds the spinner and, once the form is built, a scroll view
        /// that wraps the form.
        /// </summary>
        private StackLayout _mainStacklayout;

        public ContactUsPage()
        {
            // Made running but hidden, so later code only has to flip IsVisible to show a live
            // spinner.
            _activityIndicator = new ActivityIndicator {IsRunning = true, IsVisible = false};
            _mainStacklayout = new StackLayout();

            BackgroundColor = Color.White;

            // Content is set before the form is built. If building throws, the page still has a
            // layout (the hidden spinner) instead of no content.
            _mainStacklayout.Children.Add(_activityIndicator);
            Content = _mainStacklayout;

            // Any exception while building the form is reported to analytics and swallowed. The
            // page then keeps the spinner-only layout from above.
            try
            {
                Title = "Contact Us";
                BackgroundColor = Color.White;

                var _optionsStackContainer = new StackLayout
                {
                    Margin = new Thickness(0, 20),
                    BackgroundColor = Color.White
                };

                var nameEntry = new BaseEntry
                {
                    Placeholder = "Full Name",
                    Text = "",
                    HorizontalOptions = LayoutOptions.Center,
                    Keyboard = Keyboard.Text,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = Constants.FontFamily,
                    ReturnType = BaseEntry.ReturnTypes.Next,
                    FontSize = 14
                };
                _optionsStackContainer.Children.Add(nameEntry);

                var phoneEntry = new BaseEntry
                {
                    Placeholder = "Contact Phone",
                    Text = "",
                    Keyboard = Keyboard.Telephone,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = Constants.FontFamily,
                    FontSize = 14,
                    ReturnType = BaseEntry.ReturnTypes.Next
                };
                _optionsStackContainer.Children.Add(phoneEntry);

                // Return on the name entry moves focus to phone. Phone then moves to email, and
                // email to the message editor.
                nameEntry.Completed += (s, e) => { phoneEntry.Focus(); };

                var emailEntry = new BaseEntry
                {
                    Placeholder = "Contact Email",
                    Text = "",
                    Keyboard = Keyboard.Email,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = Constants.FontFamily,
                    FontSize = 14,
                    ReturnType = BaseEntry.ReturnTypes.Next
                };
                _optionsStackContainer.Children.Add(emailEntry);
                phoneEntry.Completed += (s, e) => { emailEntry.Focus(); };
                // The label and the later info labels use font size 13 on iOS and 14 on every
                // other platform.
                _optionsStackContainer.Children.Add(new Label
                {
                    Text = "Message",
                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = Constants.FontFamily,
                    HorizontalOptions = LayoutOptions.Center
                });

                var messageEntry = new Editor
                {
                    HeightRequest = 100,
                    BackgroundColor = Color.White,
                    WidthRequest = 300,
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The white editor sits in a dark gray layout with padding 1. The gray shows only
                // at the edges, which draws a one-unit border around the editor.
                _optionsStackContainer.Children.Add(new StackLayout
                    {
                        BackgroundColor = Color.DarkGray,
                        Padding = 1,
                        Children = {messageEntry},
                        HorizontalOptions = LayoutOptions.Center
                    }
                );
                emailEntry.Completed += (s, e) => { messageEntry.Focus(); };

                var submitButton = new Button
                {
                    Text = "Send Message",
                    BackgroundColor = Color.FromHex(Constants.Color_Blue),
                    FontSize = 20,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 10, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    CornerRadius = 10
                };
                _optionsStackContainer.Children.Add(submitButton);
                // The button is disabled at the start of the handler so repeated taps cannot send
                // the same message twice while alerts or the request are pending.
                submitButton.Clicked += async (sender, e) =>
                {
                    submitButton.IsEnabled = false;
                    var errorFound = false;
                    // Collects one line per blank field so a single alert lists them all. For
                    // example, a blank name and email give "Name required.\nEmail required.\n".
                    var errors = "";

                    // IsNullOrWhiteSpace counts null, empty and whitespace-only input such as "
                    // " as missing. The same check is applied to each of the four fields.
                    if (string.IsNullOrWhiteSpace(nameEntry.Text))
                    {
                        errorFound = true;
                        errors += "Name required.\n";
                    }

                    if (string.IsNullOrWhiteSpace(phoneEntry.Text))
                    {
                        errorFound = true;
                        errors += "Phone required.\n";
                    }

                    if (string.IsNullOrWhiteSpace(emailEntry.Text))
                    {
                        errorFound = true;
                        errors += "Email required.\n";
                    }

                    if (string.IsNullOrWhiteSpace(messageEntry.Text))
                    {
                        errorFound = true;
                        errors += "Message required.\n";
                    }

                    if (!errorFound)
                    {
                        // The dictionary keys Name, Email, Phone and Message are the field names
                        // sent in the request. Trim cannot hit a null value here, because every
                        // field passed the blank checks above.
                        var content = new Dictionary<String, Object>();
                        content.Add("Name", nameEntry.Text.Trim());
                        content.Add("Email", emailEntry.Text.Trim());
                        content.Add("Phone", phoneEntry.Text.Trim());
                        content.Add("Message", messageEntry.Text.Trim());

                        try
                        {
                            // The spinner is shown before the await and hidden again once the
                            // response arrives.
                            _activityIndicator.IsVisible = true;
                            // The URL is the CommonAPI base from the app settings joined with the
                            // Questions_Support path, posted with the dictionary as the body.
                            var response = await Api.SendRequestAsync(HttpMethod.Post,
                                App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Questions_Support, content);
                            _activityIndicator.IsVisible = false;

                            if (response.IsSuccessStatusCode)
                            {
                                await DisplayAlert(AppResources.Success,
                                    "Message Sent. We will get back to you as soon as possible.",
                                    AppResources.OkButtonText);
                                // Fields are cleared only after a successful send. On any error
                                // they keep their text so the user can correct it and send again.
                                nameEntry.Text = "";
                                emailEntry.Text = "";
                                phoneEntry.Text = "";
                                messageEntry.Text = "";
                            }
                            else
                            {
                                var apiErrorMessage = "";
                                // On a non-success status, the body is read as plain text and
                                // matched exactly against known codes. Any other body, empty
                                // included, falls to the default branch and shows the general
                                // unknown-error message.
                                apiErrorMessage = await response.Content.ReadAsStringAsync();
                                switch (apiErrorMessage)
                                {
                                    case "name-missing":
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Name Required.",
                                            AppResources.OkButtonText);
                                        break;
                                    case "email-missing":
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Email Required.",
                                            AppResources.OkButtonText);
                                        break;
                                    case "email-invalid":
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Email is invalid.",
                                            AppResources.OkButtonText);
                                        break;
                                    case "message-missing":
                                        await DisplayAlert(AppResources.ErrorMessageTitle, "Message Required.",
                                            AppResources.OkButtonText);
                                        break;
                                    default:
                                        await DisplayAlert(AppResources.ErrorMessageTitle,
                                            AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                        break;
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            App.GoogleAnalytics.SendException(exception);
                            // An exception from the request or from reading the body is sent to
                            // analytics. The whole page content is then replaced with an ErrorView
                            // built for this page, so the form is no longer shown.
                            Content = new ErrorView(this);
                        }
                    }
                    else
                    {
                        // Shown only when a blank field was found. It lists every missing field
                        // from the accumulated error text in one alert.
                        await DisplayAlert(AppResources.ErrorMessageTitle, errors,
                            AppResources.OkButtonText);
                    }

                    // Re-enabled after whichever branch ran, so the user can send again.
                    submitButton.IsEnabled = true;
                };

                // Two phone labels: black caption text followed by the number in the app's blue.
                // Each label gets its own tap handler below.
                var lblCall = new Label
                {
                    Margin = new Thickness(0, 20, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span {Text = "Toll-Free: ", TextColor = Color.Black},
                            new Span {Text = "1-555-010-0123\n", TextColor = Color.FromHex(Constants.Color_Blue)}
                        }
                    }
                };

                var lblCall2 = new Label
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span {Text = "Local: ", TextColor = Color.Black},
                            new Span {Text = "1-555-010-0199", TextColor = Color.FromHex(Constants.Color_Blue)}
                        }
                    }
                };

                // A tap opens a tel: URI through Launcher.TryOpenAsync. The call is not awaited,
                // so whether a dialer opened is ignored. The interpolated numeric literal becomes
                // its digits, giving "tel:+15550100123".
                lblCall.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => { Launcher.TryOpenAsync(new Uri($"tel:+1{5550100123}")); })
                });
                lblCall2.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => { Launcher.TryOpenAsync(new Uri($"tel:+1{5550100199}")); })
                });

                _optionsStackContainer.Children.Add(lblCall);
                _optionsStackContainer.Children.Add(lblCall2);

                // The address block is plain text with no gesture attached. The spans that contain
                // "\n" start the next span on a new line.
                _optionsStackContainer.Children.Add(new Label
                {
                    Margin = new Thickness(0, 15, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span {Text = "Address:\n", TextColor = Color.Black},
                            new Span {Text = "100 - 1 Sample Street,\n", TextColor = Color.Black},
                            new Span {Text = "Sampletown, Sample Province,", TextColor = Color.Black},
                            new Span {Text = "A1A 1A1, Sampleland", TextColor = Color.Black}
                        }
                    }
                });


                // The layout is cleared and the spinner added back first, so it stays above the
                // form. The form goes in a ScrollView so it can scroll when it is taller than the
                // screen.
                _mainStacklayout.Children.Clear();
                _mainStacklayout.Children.Add(_activityIndicator);
                _mainStacklayout.Children.Add(new ScrollView {Content = _optionsStackContainer});
            }
            catch (Exception exception)
            {
                // The exception is only reported here. No error view is shown, unlike the failure
                // path in the send handler.
                App.GoogleAnalytics.SendException(exception);
            }
        }
    }
}
