/*
 * Builds a contact form page with name, phone and email entries, a bordered multi-line message
 * editor, a send button, tappable phone-number labels and a static address block. Everything is
 * built in the constructor: the page content starts as an outer stack holding only a hidden
 * activity indicator, and once the form is built that stack is refilled with the indicator plus a
 * scroll view holding the form. Pressing return moves focus from name to phone to email to the
 * message editor. The send handler checks all four fields, posts them to a support endpoint
 * through Api.SendRequestAsync, and turns the server's plain-text error body into alerts.
 * Exceptions are sent to App.GoogleAnalytics, and a failed request replaces the page content with
 * an ErrorView.
 */
using System;
using caldaZo.components.elements;
using caldaZo.components.views;
using caldaZo.resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace caldaZo.pages
{
    public class ContactUsPage : ContentPageExtendedView
    {
        /// <summary>
        /// IsRunning is true from the start, so only IsVisible is switched; it is made visible only
        /// while the send request is awaited.
        /// </summary>
        private ActivityIndicator _activityIndicator;
        /// <summary>
        /// Outer container used as the page Content; the indicator is kept as its first child so it
        /// sits above the scrolling form.
        /// </summary>
        private StackLayout _mainStacklayout;

        public ContactUsPage()
        {
            _activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = false
            };
            _mainStacklayout = new StackLayout();
            BackgroundColor = Color.White;
            _mainStacklayout.Children.Add(_activityIndicator);

            // Content is assigned before the try block, so if building the form throws, the page
            // still shows this stack with only the hidden indicator.
            Content = _mainStacklayout;
            try
            {
                Title = "Contact Us";
                BackgroundColor = Color.White;

                var mainStack = new StackLayout
                {
                    Margin = new Thickness(0, 20),
                    BackgroundColor = Color.White
                };

                // These fields are declared at the bottom of the class; they are assigned here and
                // read later by the Completed and Clicked lambdas.
                nameEntry = new caldaZo.components.elements.BaseEntry { Placeholder = "Full Name", Text = "", HorizontalOptions = LayoutOptions.Center, Keyboard = Keyboard.Text, HorizontalTextAlignment = TextAlignment.Start, FontFamily = Constants.FontFamily, ReturnType = components.elements.BaseEntry.ReturnTypes.Next, FontSize = 14 };

                mainStack.Children.Add(nameEntry);
                phoneEntry = new caldaZo.components.elements.BaseEntry { Placeholder = "Contact Phone", Text = "", Keyboard = Keyboard.Telephone, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Start, FontFamily = Constants.FontFamily, FontSize = 14, ReturnType = components.elements.BaseEntry.ReturnTypes.Next };

                mainStack.Children.Add(phoneEntry);

                // Completed fires when the user presses the return key; moving focus here matches
                // the Next return type set on each entry.
                nameEntry.Completed += (s, e) => {
                    phoneEntry.Focus();
                };

                emailEntry = new caldaZo.components.elements.BaseEntry { Placeholder = "Contact Email", Text = "", Keyboard = Keyboard.Email, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Start, FontFamily = Constants.FontFamily, FontSize = 14, ReturnType = components.elements.BaseEntry.ReturnTypes.Next };

                mainStack.Children.Add(emailEntry);

                phoneEntry.Completed += (s, e) =>
                {
                    emailEntry.Focus();
                };

                // Font size is 13 on iOS and 14 elsewhere; the same rule is used for the contact
                // and address labels below.
                mainStack.Children.Add(new Label
                {
                    Text = "Message",
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = Constants.FontFamily,
                    HorizontalOptions = LayoutOptions.Center
                });
                messageEntry = new Editor
                {
                    HeightRequest = 100,
                    BackgroundColor = Color.White,
                    WidthRequest = 300,
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.Center
                };

                // The dark gray stack with Padding 1 shows as a one-unit border around the white
                // editor.
                mainStack.Children.Add(new StackLayout
                {
                    BackgroundColor = Color.DarkGray,
                    Padding = 1,
                    Children =
                    {
                        messageEntry
                    },
                    HorizontalOptions = LayoutOptions.Center
                });


                // The editor has no Completed handler of its own, so the form is sent only by
                // tapping the button.
                emailEntry.Completed += (s, e) =>
                {
                    messageEntry.Focus();
                };


                submitButton = new Button
                {
                    Text = "Send Message",
                    BackgroundColor = Color.FromHex(Constants.Color_Blue),
                    FontSize = 20,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 10, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    CornerRadius = 10,
                };
                mainStack.Children.Add(submitButton);
                // The button is disabled at once so it can't be tapped again during the awaits
                // below; it is re-enabled at the end of the handler on the success, error and
                // exception paths alike.
                submitButton.Clicked += async (sender, e) => {
                    submitButton.IsEnabled = false;
                    // All four checks run instead of stopping at the first failure, so the alert
                    // lists every missing field; for example, blank name and email give "Name
                    // required.\nEmail required.\n".
                    bool success = true;
                    string errorMessage = "";

                    if (string.IsNullOrWhiteSpace(nameEntry.Text))
                    {
                        success = false;
                        errorMessage += "Name required.\n";
                    }
                    if (string.IsNullOrWhiteSpace(phoneEntry.Text))
                    {
                        success = false;
                        errorMessage += "Phone required.\n";
                    }
                    if (string.IsNullOrWhiteSpace(emailEntry.Text))
                    {
                        success = false;
                        errorMessage += "Email required.\n";
                    }
                    if (string.IsNullOrWhiteSpace(messageEntry.Text))
                    {
                        success = false;
                        errorMessage += "Message required.\n";
                    }

                    if (success)
                    {

                        // Whitespace-only values were rejected above, so every trimmed value here
                        // has at least one character; the keys are the field names the support
                        // endpoint receives.
                        var data = new System.Collections.Generic.Dictionary<string, object> {
                    { "Name", nameEntry.Text.Trim() },
                    { "Email", emailEntry.Text.Trim() },
                    { "Phone", phoneEntry.Text.Trim() },
                    { "Message", messageEntry.Text.Trim() },
                };
                        try
                        {
                            // If SendRequestAsync throws, the hide on the next line is skipped,
                            // but the catch then replaces Content, so the visible indicator is no
                            // longer shown.
                            _activityIndicator.IsVisible = true;
                            // The request URL is the CommonAPI base joined directly to the
                            // Questions_Support path.
                            var message = await library.logic.Api.SendRequestAsync(System.Net.Http.HttpMethod.Post, App.ApplicationSetting.AppEndpoints.CommonAPI + resources.Endpoints.Questions_Support, data);
                            _activityIndicator.IsVisible = false;
                            if (message.IsSuccessStatusCode)
                            {
                                // Fields are cleared only after a successful send; on any error
                                // they keep the user's input for another try.
                                await DisplayAlert(resources.AppResources.Success, "Message Sent. We will get back to you as soon as possible.", resources.AppResources.OkButtonText);
                                nameEntry.Text = "";
                                emailEntry.Text = "";
                                phoneEntry.Text = "";
                                messageEntry.Text = "";
                            }
                            else
                            {
                                // The raw body is matched exactly against the known codes, so any
                                // other text, including a code with extra whitespace or wrapped in
                                // JSON, falls to the generic message. No case covers phone, so a
                                // phone error from the server also shows the generic message.
                                var errorMessage2 = await message.Content.ReadAsStringAsync();
                                switch (errorMessage2)
                                {
                                    case "name-missing":
                                        await DisplayAlert(resources.AppResources.ErrorMessageTitle, "Name Required.", resources.AppResources.OkButtonText);
                                        break;
                                    case "email-missing":
                                        await DisplayAlert(resources.AppResources.ErrorMessageTitle, "Email Required.", resources.AppResources.OkButtonText);
                                        break;
                                    case "email-invalid":
                                        await DisplayAlert(resources.AppResources.ErrorMessageTitle, "Email is invalid.", resources.AppResources.OkButtonText);
                                        break;
                                    case "message-missing":
                                        await DisplayAlert(resources.AppResources.ErrorMessageTitle, "Message Required.", resources.AppResources.OkButtonText);
                                        break;
                                    default:
                                        await DisplayAlert(resources.AppResources.ErrorMessageTitle, resources.AppResources.GeneralUnknownErrorMessage, resources.AppResources.OkButtonText);
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is reported and the whole form is replaced by an
                            // ErrorView given this page; the typed input is no longer shown.
                            App.GoogleAnalytics.SendException(ex);
                            Content = new components.views.ErrorView(this);
                        }
                    }
                    else
                    {
                        // Shows the combined list of missing fields built by the checks above.
                        await DisplayAlert(resources.AppResources.ErrorMessageTitle, errorMessage, resources.AppResources.OkButtonText);
                    }
                    submitButton.IsEnabled = true;
                };

                // A two-span label: black prefix text and the number in the app's blue; tapping
                // anywhere on the label opens the dialer.
                var tollFreeNumberLabel = new Label();
                tollFreeNumberLabel.FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span
                        {
                            Text = "Toll-Free: ",
                            TextColor = Color.Black,
                        },
                        new Span
                        {
                            Text = "1-800-555-0100\n",
                            TextColor = Color.FromHex(Constants.Color_Blue)
                        }
                    }
                };
                tollFreeNumberLabel.Margin = new Thickness(0, 20, 0, 0);
                tollFreeNumberLabel.WidthRequest = 250;
                tollFreeNumberLabel.HorizontalOptions = LayoutOptions.Center;
                tollFreeNumberLabel.FontFamily = Constants.FontFamily;
                tollFreeNumberLabel.FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14;
                tollFreeNumberLabel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        // TryOpenAsync is not awaited and its result is ignored, so if the device
                        // can't handle the tel URI, the tap does nothing visible.
                        Launcher.TryOpenAsync(new Uri("tel:+18005550100"));
                    })
                });

                // Built the same way as the toll-free label, with zero margin so it sits right
                // below it; the trailing newline in the toll-free number gives the gap between the
                // two.
                var localNumberLabel = new Label();
                localNumberLabel.FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span
                        {
                            Text = "Local: ",
                            TextColor = Color.Black,
                        },
                        new Span
                        {
                            Text = "1-555-555-0199",
                            TextColor = Color.FromHex(Constants.Color_Blue)
                        }
                    }
                };
                localNumberLabel.Margin = new Thickness(0, 0, 0, 0);
                localNumberLabel.WidthRequest = 250;
                localNumberLabel.HorizontalOptions = LayoutOptions.Center;
                localNumberLabel.FontFamily = Constants.FontFamily;
                localNumberLabel.FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14;
                localNumberLabel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        Launcher.TryOpenAsync(new Uri("tel:+15555550199"));
                    })
                });



                mainStack.Children.Add(tollFreeNumberLabel);
                mainStack.Children.Add(localNumberLabel);

                // The address is split over spans whose text includes newline characters, which
                // produce the line breaks inside the one label.
                mainStack.Children.Add(new Label
                {
                    FormattedText = new FormattedString
                    {
                        Spans =
                    {
                        new Span
                        {
                                    Text = "Address:\n",
                            TextColor = Color.Black,
                        },
                        new Span
                        {
                                    Text = "100 - 1234 Example Street,\n",
                                    TextColor = Color.Black,
                        },
                        new Span
                        {
                                    Text = "Sample City, Sample Province," ,
                            TextColor = Color.Black
                        },
                        new Span
                        {
                                    Text = "A1A 1A1, Canada" ,
                                    TextColor = Color.Black
                        }
                    }
                    },
                    Margin = new Thickness(0, 15, 0, 0),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Constants.FontFamily,
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,

                });


                // Clearing first and then re-adding the indicator leaves it as the first child
                // exactly once, with the scroll view after it.
                _mainStacklayout.Children.Clear();
                _mainStacklayout.Children.Add(_activityIndicator);
                _mainStacklayout.Children.Add(new ScrollView { Content = mainStack});

            }
            catch (Exception ex)
            {
                // The error is reported and swallowed, so the page stays on the stack that holds
                // only the hidden indicator.
                App.GoogleAnalytics.SendException(ex);
            }

        }

        /// <summary>
        /// Declared here but set in the constructor; the event lambdas capture them through this,
        /// so they always see the current controls.
        /// </summary>
        BaseEntry nameEntry, phoneEntry, emailEntry;
        Editor messageEntry;
        Button submitButton;


    }

}
