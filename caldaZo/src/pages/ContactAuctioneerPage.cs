/*
 * Builds a contact form that lets the user send a name, phone, email and message to one
 * auctioneer, optionally tied to an auction, and posts it as a dictionary to the questions
 * endpoint. The constructor first shows only a hidden activity indicator, then builds the form and
 * its handlers, and finally puts a scroll view holding the form beneath that indicator. The submit
 * handler checks the fields locally, posts through Api.SendRequestAsync, maps known server error
 * bodies to alerts, and closes the page on success. Exceptions are sent to the app's analytics
 * tracker, and a failed request replaces the page content with an ErrorView.
 */
using Xamarin.Forms;
using caldaZo.components.elements;
using System;
using caldaZo.resources;
using caldaZo.bindableObjects;
using caldaZo.components.views;
using caldaZo.library.logic;
using System.Collections.Generic;

namespace caldaZo.pages
{
    /// <summary>
    /// Keeps the indicator and root layout as fields because the submit handler runs after
    /// construction and still toggles the indicator and may replace Content.
    /// </summary>
    public class ContactAuctioneerPage : ContentPageExtendedView
    {
        /// <summary>
        /// Starts running but hidden, so only IsVisible needs toggling around a request to show or
        /// hide the spinner.
        /// </summary>
        ActivityIndicator _activityIndicator = new ActivityIndicator()
        {
            IsRunning = true,
            IsVisible = false
        };

        StackLayout _mainStacklayout = new StackLayout();

        /// <summary>
        /// auctioneerID is always sent, while auctionID, sessionID and itemID are nullable context
        /// for the message. The whole UI is built inside a try, so a construction failure is
        /// reported instead of propagating, and the page keeps only the hidden indicator.
        /// </summary>
        public ContactAuctioneerPage(string auctioneerName, int auctioneerID, int? auctionID, int? sessionID, int? itemID)
        {
            BackgroundColor = Color.White;

            // Content is set to the root layout before the form is built, so if construction
            // throws partway the page still shows an empty white layout.
            _mainStacklayout.Children.Add(_activityIndicator);

            Content = _mainStacklayout;

            try
            {
                Title = "Contact " + auctioneerName;

                BackgroundColor = Color.White;

                // Opens the flyout by setting IsPresented on the main page. This relies on
                // App.Current.MainPage being a MainPage, because the as cast gives null otherwise.
                ToolbarItems.Add(new ToolbarItem("Menu", "", () =>
                {
                    (App.Current.MainPage as MainPage).IsPresented = true;
                }, ToolbarItemOrder.Default, 0));


                // Only the Message label uses this 5-unit top margin.
                var defaultFieldMargin = new Thickness(0, 5, 0, 0);

                // Declared up front so the layout initializers can assign them inline and the
                // event handlers below can capture them.
                BaseEntry nameEntry;
                BaseEntry phoneEntry;
                BaseEntry emailEntry;
                Editor messageEntry;
                Button submitButton;

                StackLayout formStackLayout = new StackLayout()
                {
                    Margin = 30
                };
                formStackLayout.Children.Add(new Label()
                {
                    Text = "Contact Auctioneer",
                    FontSize = 25,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 5),
                    FontFamily = resources.Constants.FontFamily
                });

                formStackLayout.Children.Add(new Label()
                {
                    Text = auctioneerName,
                    FontSize = 15,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 20),
                    FontFamily = resources.Constants.FontFamily
                });


                formStackLayout.Children.Add(nameEntry = new BaseEntry()
                {
                    Placeholder = "Full Name",
                    ReturnType = BaseEntry.ReturnTypes.Next,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 250,
                    FontFamily = resources.Constants.FontFamily
                });

                formStackLayout.Children.Add(phoneEntry = new BaseEntry()
                {
                    Placeholder = "Your Phone",
                    Keyboard = Keyboard.Telephone,
                    ReturnType = BaseEntry.ReturnTypes.Next,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 250,
                    FontFamily = resources.Constants.FontFamily
                });

                // Chains name to phone here and phone to email below through Next. Email has no
                // Next and instead moves focus to the editor in its Completed handler.
                nameEntry.Next = phoneEntry;

                formStackLayout.Children.Add(emailEntry = new BaseEntry()
                {
                    Placeholder = "Email",
                    Keyboard = Keyboard.Email,
                    ReturnType = BaseEntry.ReturnTypes.Next,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 250,
                    FontFamily = resources.Constants.FontFamily
                });

                phoneEntry.Next = emailEntry;

                //Message
                formStackLayout.Children.Add(new Label()
                {
                    Text = "Message",
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                    Margin = defaultFieldMargin,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 250,
                    FontFamily = resources.Constants.FontFamily
                });
                // Wraps the white editor in a light gray layout with 1-unit padding, which draws a
                // one-unit gray border around it. The editor starts 100 high and grows as its text
                // changes.
                formStackLayout.Children.Add(new StackLayout()
                {
                    BackgroundColor = Color.FromHex(caldaZo.resources.Constants.Color_LightGray),
                    Padding = 1,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 250,
                    Children =
                    {
                        (messageEntry = new Editor
                        {
                            HeightRequest = 100,
                            AutoSize = EditorAutoSizeOption.TextChanges,
                            BackgroundColor = Color.White,
                            HorizontalOptions = LayoutOptions.Center,
                            WidthRequest = 250,
                            FontFamily = resources.Constants.FontFamily
                        })
                    }
                });


                // The 400-unit bottom margin adds blank space below the button inside the scroll
                // view.
                formStackLayout.Children.Add(submitButton = new Button()
                {
                    Text = "Send Message",
                    BackgroundColor = Color.FromHex(resources.Constants.Color_Blue),
                    FontSize = 20,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 10, 0, 400),
                    WidthRequest = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    CornerRadius = 10,
                    FontFamily = resources.Constants.FontFamily
                });


                // Email is the last BaseEntry in the chain, so its completion moves focus to the
                // multi-line message editor.
                emailEntry.Completed += delegate (object s, EventArgs e)
                {
                    messageEntry.Focus();
                };

                messageEntry.Completed += delegate (object s, EventArgs e)
                {
                    submitButton.Focus();
                };

                // Disables the button while a submission is in progress, so repeated taps during
                // the awaits below cannot send the form twice. It is enabled again after
                // validation fails or the request path ends.
                submitButton.Clicked += async delegate (object sender, EventArgs e)
                {
                    try
                    {
                        submitButton.IsEnabled = false;

                        // Every field is checked rather than stopping at the first blank one, so
                        // one alert lists all missing fields. For example, a blank name and
                        // message produce "Name required.\nMessage required.\n". Text that is only
                        // whitespace counts as blank.
                        var checkCompleted = true;
                        var errorMessage = "";


                        // Check entries

                        if (string.IsNullOrWhiteSpace(nameEntry.Text))
                        {
                            checkCompleted = false;
                            errorMessage += "Name required.\n";
                        }

                        if (string.IsNullOrWhiteSpace(phoneEntry.Text))
                        {
                            checkCompleted = false;
                            errorMessage += "Phone required.\n";
                        }

                        if (string.IsNullOrWhiteSpace(emailEntry.Text))
                        {
                            checkCompleted = false;
                            errorMessage += "Email required.\n";
                        }

                        

                        if (string.IsNullOrWhiteSpace(messageEntry.Text))
                        {
                            checkCompleted = false;
                            errorMessage += "Message required.\n";
                        }

                        if (checkCompleted)
                        {
                            // Trim is safe on each value because every field was checked as
                            // non-blank above. The key strings are what the endpoint receives.
                            Dictionary<String, Object> questionData = new Dictionary<string, object>();
                            questionData.Add("Name", nameEntry.Text.Trim());
                            questionData.Add("Email", emailEntry.Text.Trim());
                            questionData.Add("Phone", phoneEntry.Text.Trim());
                            questionData.Add("Message", messageEntry.Text.Trim());
                            questionData.Add("AuctioneerId", auctioneerID);

                            // AuctionId is sent only when the page was opened with an auction.
                            if (auctionID != null)
                            {
                                questionData.Add("AuctionId", auctionID);
                            }

                            if (auctionID != null)
                            {
                                questionData.Add("SessionId", sessionID);
                            }

                            if (auctionID != null)
                            {
                                questionData.Add("ItemId", itemID);
                            }

                            

                            try
                            {
                                // Shows the spinner above the form only while the post is awaited.
                                _activityIndicator.IsVisible = true;
                                // The URL is the configured common API base joined directly with
                                // the auctioneer-questions path.
                                var result = await Api.SendRequestAsync(System.Net.Http.HttpMethod.Post, App.ApplicationSetting.AppEndpoints.CommonAPI + resources.Endpoints.Questions_Auctioneer, questionData);
                                _activityIndicator.IsVisible = false;
                                if (result.IsSuccessStatusCode)
                                {
                                    await DisplayAlert(resources.AppResources.Success, "Message Sent. The auctioneer will get back to you as soon as possible.", resources.AppResources.OkButtonText);
                                    // Returns to the previous page once the user dismisses the
                                    // success alert.
                                    await Navigation.PopAsync();
                                }
                                else
                                {
                                    // On a non-success status the body is read as a plain string
                                    // and matched exactly against known error codes. Any other
                                    // body, including an empty one, gets the generic error
                                    // message.
                                    var content = await result.Content.ReadAsStringAsync();

                                    switch (content)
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
                                // If the request throws, the line that hides the indicator never
                                // runs, but replacing Content with an ErrorView removes the whole
                                // form and the spinner anyway.
                                App.GoogleAnalytics.SendException(ex);
                                Content = new ErrorView(this);
                            }

                        }
                        else
                        {
                            await DisplayAlert(resources.AppResources.ErrorMessageTitle, errorMessage, resources.AppResources.OkButtonText);
                        }


                        // Reached after a failed validation or after the request path, including
                        // after popping the page, so the form can be resubmitted if it is still
                        // shown.
                        submitButton.IsEnabled = true;
                    }
                    catch (Exception ex)
                    {
                        // Catches failures outside the request try, such as an alert that throws,
                        // and reports them instead of letting the event handler crash.
                        App.GoogleAnalytics.SendException(ex);
                    }
                };


                // The indicator was already added when construction began, so clearing first stops
                // it being added twice. Re-adding it keeps it above the scroll view.
                _mainStacklayout.Children.Clear();

                _mainStacklayout.Children.Add(_activityIndicator);

                _mainStacklayout.Children.Add(new ScrollView()
                {
                    Content = formStackLayout
                });

            }
            catch (Exception ex)
            {
                // Any failure while building the form is reported, and the page keeps the empty
                // layout with its hidden indicator.
                App.GoogleAnalytics.SendException(ex);
            }
        }
    }
}
