/*
 * Builds a settings screen that loads a user's notification and subscription preferences and
 * account details from the common API, shows each preference as a switch, and writes all switches
 * back in one PUT. OnAppearing restores the root layout and calls RefreshData, which awaits
 * LoadSubscriptionData and then LoadAccountData; each returns null on a non-success status or an
 * exception. The form is built only when both results are non-null; otherwise the page content
 * becomes an ErrorView. The loaded profile seeds the starting state of every switch, and the
 * account details decide whether the cell phone verification links show and which number they pass
 * on.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using caldaZo.components.views;
using caldaZo.library.logic;
using caldaZo.library.models.pub;
using caldaZo.resources;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace caldaZo.pages
{
    /// <summary>
    /// Page that owns one root StackLayout for its whole life and swaps its children between a
    /// loading spinner and the built form each time the page appears.
    /// </summary>
    public class SubscriptionSettingsPage : ContentPageExtendedView
    {
        #region Init

        /// <summary>
        /// Latest profile returned by the subscriptions GET. It is set again on every refresh, and
        /// each switch on the form takes its starting position from it.
        /// </summary>
        RegistrantSiteProfilePublic _registrantSiteProfile;
        /// <summary>
        /// Latest account record from the account GET. The form reads CellPhoneVerified to show or
        /// hide the verify links, and the tap command reads CellPhone when the link is tapped.
        /// </summary>
        RegistrantPublic _accountDetails;

        /// <summary>
        /// Spinner that is created already running and is never stopped. Loading is shown and
        /// hidden only through IsVisible, so the same instance can be put back into the root layout
        /// on every refresh.
        /// </summary>
        ActivityIndicator _activityIndicator = new ActivityIndicator() { IsRunning = true };
        /// <summary>
        /// Root container that is kept across refreshes. OnAppearing points Content back to it,
        /// because a failed load replaces Content with an ErrorView.
        /// </summary>
        StackLayout _mainStacklayout = new StackLayout();

        #endregion

        #region Constructor

        /// <summary>
        /// Shows only the spinner when the page is created; no data is requested here, because
        /// loading waits until OnAppearing runs.
        /// </summary>
        public SubscriptionSettingsPage()
        {
            Title = "Notification & Subscription Settings";

            BackgroundColor = Color.White;

            // The spinner starts as the only child, so until the first refresh finishes the user
            // sees loading and no empty form.
            _mainStacklayout.Children.Add(_activityIndicator);
            Content = _mainStacklayout;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fetches the notification and subscription profile. The result is null when the status is
        /// not a success or when any step throws, so the caller can treat null as one failure
        /// signal.
        /// </summary>
        private async Task<RegistrantSiteProfilePublic> LoadSubscriptionData()
        {
            try
            {
                // GET with no body, against the same Account_Subscriptions path that the Save
                // Settings handler later PUTs the edited values to.
                var request = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_Subscriptions, null);

                // Only 2xx responses are parsed; any other status returns null without reading the
                // body, so a server error page is never fed to the JSON parser.
                if (request.IsSuccessStatusCode)
                {
                    var content = await request.Content.ReadAsStringAsync();

                    // A body of literal JSON null deserializes to null here, which RefreshData
                    // treats the same as a failed request.
                    var deserializedContent = JsonConvert.DeserializeObject<RegistrantSiteProfilePublic>(content);

                    return deserializedContent;
                }
                else
                {
                    // A non-success status is not logged to analytics; only exceptions are.
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Network, parsing or other exceptions are reported to analytics and then
                // swallowed, so this method never throws to RefreshData.
                App.GoogleAnalytics.SendException(ex);

                return null;
            }
        }

        /// <summary>
        /// Fetches the user's account record in the same way as LoadSubscriptionData: the parsed
        /// object on success, and null on a non-success status or an exception.
        /// </summary>
        private async Task<RegistrantPublic> LoadAccountData()
        {
            try
            {
                // Uses the Account path, not Account_Subscriptions, because this record holds the
                // cell phone number and its verified flag, which the profile call does not give.
                var request = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account, null);

                if (request.IsSuccessStatusCode)
                {
                    var content = await request.Content.ReadAsStringAsync();

                    // Parsed into RegistrantPublic. Only CellPhoneVerified and CellPhone are used
                    // on this page.
                    var deserializedContent = JsonConvert.DeserializeObject<RegistrantPublic>(content);

                    return deserializedContent;
                }
                else
                {
                    // Returning null here is enough on its own to block the whole form, because
                    // RefreshData requires both loads to succeed.
                    return null;
                }
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);

                return null;
            }
        }
        /// <summary>
        /// Loads both records, then rebuilds the whole form from nothing and swaps it into the root
        /// layout. It is async void and is started without being awaited from OnAppearing, so the
        /// outer try is the only place its errors are caught.
        /// </summary>
        private async void RefreshData()
        {
            try
            {
                // Shows the spinner again on later appearances, when the old form is still below
                // it, so the user can see that fresh data is being fetched.
                _activityIndicator.IsVisible = true;

                // The two loads run one after the other, not in parallel: the account request
                // starts only after the subscription request has finished.
                _registrantSiteProfile = await LoadSubscriptionData();

                // Still runs even when the subscription load returned null, and the check below
                // rejects the pair as a whole.
                _accountDetails = await LoadAccountData();

                // Hidden before the success check, so the spinner is also cleared on the failure
                // path, where the root layout is replaced anyway.
                _activityIndicator.IsVisible = false;

                // Both objects must be present, because the switches read the profile and the
                // verify links read the account; if either is null, the error view is shown
                // instead of a partly filled form.
                if (_registrantSiteProfile != null && _accountDetails != null)
                {
                    // New content container with a 30-unit margin on all sides, built fresh on
                    // each refresh so that the switches always start from the values just loaded.
                    StackLayout mainLayout = new StackLayout() { Margin = new Thickness(30) };

                    // Shared top margins: 5 units above each option caption inside a frame, and 10
                    // units above each blue section heading.
                    Thickness smallSpacerMargin = new Thickness(0, 5, 0, 0);
                    Thickness largeSpacerMargin = new Thickness(0, 10, 0, 0);

                    #region Notification & Subscription Settings Sections

                    #region Notification & Subscription Settings

                    // First section heading. As with every label here, the font size is 13 when
                    // Device.RuntimePlatform is "iOS" and 14 on any other platform.
                    mainLayout.Children.Add(new Label()
                    {
                        Text = "Notification & Subscription Settings",
                        TextColor = Color.FromHex(Constants.Color_Blue),
                        Margin = largeSpacerMargin,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        WidthRequest = 250,
                        FontFamily = Constants.FontFamily,
                        FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                    });

                    #endregion

                    #region Email Me Weekly Newsletter

                    // Every switch is kept in a local variable, not built inline, because the Save
                    // handler below has to read its IsToggled value when the button is clicked.
                    var weeklyNewsletterSwitch = new Switch()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        IsToggled = (bool)_registrantSiteProfile.EnableNewsletter,
                        Margin = new Thickness(0, 0, 0, 10),
                    };

                    #endregion

                    #region Email Me Reminders About My Auctions

                    // Seeded from EnableAuctionSessionReminder and sent back under the same key,
                    // so the switch and the server field stay paired by name.
                    var auctionReminderSwitch = new Switch()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        IsToggled = (bool)_registrantSiteProfile.EnableAuctionSessionReminder,
                        Margin = new Thickness(0, 0, 0, 10),
                    };

                    #endregion

                    #region Horizontal Stack Layout For Weekly Newsletter & Auction Reminder

                    // Row of two bordered, shadowless, square-cornered frames, each 175 units wide
                    // and each holding a caption above its switch; every following option row uses
                    // this same pattern.
                    mainLayout.Children.Add(new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Frame()
                            {
                                // The Gray border and CornerRadius 0 give each option box a flat
                                // outline, because HasShadow is turned off.
                                BorderColor = Color.Gray,
                                Content = new StackLayout()
                                { Children =
                                    {
                                        new Label()
                                        {
                                            Text = "Email me the Weekly Newsletter",
                                            Margin = smallSpacerMargin,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            FontFamily = Constants.FontFamily,
                                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                        },
                                        weeklyNewsletterSwitch,
                                    }
                                },

                                WidthRequest = 175,
                                HorizontalOptions = LayoutOptions.Center,
                                HasShadow = false,
                                CornerRadius = 0,
                            },
                            new Frame()
                            {
                                BorderColor = Color.Gray,
                                Content = new StackLayout()
                                { Children =
                                    {
                                        new Label()
                                        {
                                            Text = "Email me reminders about my auctions",
                                            Margin = smallSpacerMargin,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            FontFamily = Constants.FontFamily,
                                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                        },
                                        auctionReminderSwitch,
                                    }
                                },

                                WidthRequest = 175,
                                HorizontalOptions = LayoutOptions.Center,
                                HasShadow = false,
                                CornerRadius = 0,
                            },
                        },

                        HorizontalOptions = LayoutOptions.Center,
                    });

                    #endregion

                    #region Send me mass emails from Auctions under my name

                    // The caption shown with this switch talks about auctions matching the user's
                    // history, but the value is read from and saved to EnableMassEmail.
                    var massEmailSwitch = new Switch()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        IsToggled = (bool)_registrantSiteProfile.EnableMassEmail,
                        Margin = new Thickness(0, 0, 0, 10),
                    };

                    #endregion

                    #region Outbid Email Notification

                    // Outbid email switch, seeded from EnableOutBidNotification and saved under
                    // that same key.
                    var outbidSwitch = new Switch()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        IsToggled = (bool)_registrantSiteProfile.EnableOutBidNotification,
                        Margin = new Thickness(0, 0, 0, 10),
                    };

                    #endregion

                    #region Horizontal Stack Layout For Mass Email & Outbid Email Notification

                    // Second row, pairing the history-matching email option with the outbid email
                    // option.
                    mainLayout.Children.Add(new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Frame()
                            {
                                BorderColor = Color.Gray,
                                Content = new StackLayout()
                                { Children =
                                    {
                                        new Label()
                                        {
                                            Text = "Email me notifications about auctions matching my history.",
                                            Margin = smallSpacerMargin,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            WidthRequest = 250,
                                            FontFamily = Constants.FontFamily,
                                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                        },
                                        massEmailSwitch,
                                    }
                                },

                                WidthRequest = 175,
                                HorizontalOptions = LayoutOptions.Center,
                                HasShadow = false,
                                CornerRadius = 0,
                            },
                            new Frame()
                            {
                                BorderColor = Color.Gray,
                                Content = new StackLayout()
                                { Children =
                                    {
                                        new Label()
                                        {
                                            Text = "Email me notifications when I am outbid.",
                                            Margin = smallSpacerMargin,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            WidthRequest = 250,
                                            FontFamily = Constants.FontFamily,
                                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                        },
                                        outbidSwitch,
                                    }
                                },

                                WidthRequest = 175,
                                HorizontalOptions = LayoutOptions.Center,
                                HasShadow = false,
                                CornerRadius = 0,
                            },
                        },

                        HorizontalOptions = LayoutOptions.Center,
                    });

                    #endregion

                    #region Won Item Notifications

                    // Won item email switch, shown in the next row with the caption about
                    // auctioneers' won item emails.
                    var itemWonSwitch = new Switch()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        IsToggled = (bool)_registrantSiteProfile.EnableWonItemNotification,
                        Margin = new Thickness(0, 0, 0, 10),
                    };

                    #endregion

                    #region Verify Cell Phone Label

                    // Tappable link-styled label shown only when the account's cell phone is not
                    // yet verified; its IsVisible is set once when the form is built, so it
                    // changes only on the next refresh.
                    var verifyCellPhoneLabel = new Label()
                    {
                        Text = "Verify Cell Phone",
                        TextColor = Color.FromHex("0000EE"),
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        WidthRequest = 250,
                        FontFamily = Constants.FontFamily,
                        FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                        IsVisible = _accountDetails.CellPhoneVerified ? false : true,
                    };

                    // Tapping opens the verification page. A later OnAppearing rebuilds the form,
                    // so the link hides once the server reports the phone as verified.
                    verifyCellPhoneLabel.GestureRecognizers.Add(
                        new TapGestureRecognizer()
                        {
                            Command = new Command(async () =>
                            {
                                // Reads _accountDetails when the tap happens, not when the form is
                                // built, so it passes the phone number from the most recent load.
                                await Navigation.PushAsync(new VerifyCellPhonePage(_accountDetails.CellPhone));
                            }),
                        });

                    #endregion

                    #region Outbid Text Message Switch

                    // Outbid SMS switch. It stays usable even when the phone is unverified; the
                    // caption is the only place the need for a verified number is stated.
                    var outbidSmsSwitch = new Switch()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        IsToggled = (bool)_registrantSiteProfile.EnableOutBidSmsAlert,
                        Margin = new Thickness(0, 0, 0, 10),
                    };

                    #endregion

                    #region Horizontal Stack Layout For Won & Outbid SMS Notification

                    // Third row: the won item email option next to the outbid SMS option, which
                    // also holds the verify link.
                    mainLayout.Children.Add(new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Frame()
                            {
                                BorderColor = Color.Gray,
                                Content = new StackLayout()
                                { Children =
                                    {
                                        new Label()
                                        {
                                            Text = "Email me notifications when auctioneers send out won item emails.",
                                            Margin = smallSpacerMargin,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            WidthRequest = 250,
                                            FontFamily = Constants.FontFamily,
                                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                        },
                                        itemWonSwitch,
                                    }
                                },

                                WidthRequest = 175,
                                HorizontalOptions = LayoutOptions.Center,
                                HasShadow = false,
                                CornerRadius = 0,
                            },
                            new Frame()
                            {
                                BorderColor = Color.Gray,
                                Content = new StackLayout()
                                { Children =
                                    {
                                        new Label()
                                        {
                                            // In this frame the verify link is placed between the
                                            // caption and the switch, so it shows right under the
                                            // requirement it names.
                                            Text = "Text me notifications when I am outbid (must have a verified cell phone number).",
                                            Margin = smallSpacerMargin,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            WidthRequest = 250,
                                            FontFamily = Constants.FontFamily,
                                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                        },
                                        verifyCellPhoneLabel,
                                        outbidSmsSwitch,
                                    }
                                },

                                WidthRequest = 175,
                                HorizontalOptions = LayoutOptions.Center,
                                HasShadow = false,
                                CornerRadius = 0,
                            },
                        },

                        HorizontalOptions = LayoutOptions.Center,
                    });

                    #endregion

                    #region Email Auction Butler Notifications

                    // Seeded from EnableMyAgent and saved under that key; the caption shown with
                    // it talks about saved search results.
                    var emailAuctionButlerSwitch = new Switch()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        IsToggled = (bool)_registrantSiteProfile.EnableMyAgent,
                        Margin = new Thickness(0, 0, 0, 10),
                    };

                    #endregion

                    #region Email My Auction Butler Results

                    // A row with a single frame, which HorizontalOptions Center places in the
                    // middle of the page.
                    mainLayout.Children.Add(new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Frame()
                            {
                                BorderColor = Color.Gray,
                                Content = new StackLayout()
                                { Children =
                                    {
                                        new Label()
                                        {
                                            Text = "Email me when one of my Saved Searches (with emailing enabled) matches new results.",
                                            Margin = smallSpacerMargin,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            WidthRequest = 250,
                                            FontFamily = Constants.FontFamily,
                                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                        },
                                        emailAuctionButlerSwitch,
                                    }
                                },

                                WidthRequest = 175,
                                HorizontalOptions = LayoutOptions.Center,
                                HasShadow = false,
                                CornerRadius = 0,
                            },
                        },

                        HorizontalOptions = LayoutOptions.Center,
                    });

                    #endregion

                    #endregion

                    #region Item Subscription Notification Settings Section

                    #region Item Subscription Notification Settings

                    // Heading for the item subscription section, styled the same as the first
                    // heading and with the larger 10-unit top margin.
                    mainLayout.Children.Add(new Label()
                    {
                        Text = "Item Subscription Notification Settings",
                        TextColor = Color.FromHex(Constants.Color_Blue),
                        Margin = largeSpacerMargin,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        WidthRequest = 250,
                        FontFamily = Constants.FontFamily,
                        FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                    });

                    #endregion

                    #region Subscribed Item SMS

                    // SMS switch for subscribed items. Its local name starts with a capital
                    // letter, and that name is the one the Save handler reads.
                    var SubscribedSmsSwitch = new Switch()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        IsToggled = (bool)_registrantSiteProfile.EnableItemNotificationSMS,
                        Margin = new Thickness(0, 0, 0, 10),
                    };

                    #endregion

                    #region Subscribed Item Email

                    // Email switch for subscribed items, seeded from EnableItemNotificationEmail.
                    var emailSubscribedSwitch = new Switch()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        IsToggled = (bool)_registrantSiteProfile.EnableItemNotificationEmail,
                        Margin = new Thickness(0, 0, 0, 10),
                    };

                    #endregion
               
                    #region Horizontal Stack Layout For Subscribed Items

                    // Row for the item subscription SMS and email options; the SMS frame holds a
                    // second copy of the verify link.
                    mainLayout.Children.Add(new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Frame()
                            {
                                BorderColor = Color.Gray,
                                Content = new StackLayout()
                                { Children =
                                    {
                                        new Label()
                                        {
                                            // Caption for the subscribed item SMS option, which
                                            // also notes the need for a verified cell phone.
                                            Text = "Text me notifications for items I have subscribed (must have a verified cell phone number).",
                                            Margin = smallSpacerMargin,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            WidthRequest = 250,
                                            FontFamily = Constants.FontFamily,
                                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                        },
                                        new Label()
                                        {
                                            Text = verifyCellPhoneLabel.Text,
                                            TextColor = verifyCellPhoneLabel.TextColor,
                                            HorizontalTextAlignment = verifyCellPhoneLabel.HorizontalTextAlignment,
                                            HorizontalOptions = verifyCellPhoneLabel.HorizontalOptions,
                                            WidthRequest = verifyCellPhoneLabel.WidthRequest,
                                            FontFamily = verifyCellPhoneLabel.FontFamily,
                                            FontSize = verifyCellPhoneLabel.FontSize,
                                            IsVisible = verifyCellPhoneLabel.IsVisible,
                                            GestureRecognizers =
                                            {
                                                new TapGestureRecognizer()
                                                {
                                                    // Reuses the first link's command, not a new one.
                                                    // This depends on the recognizer added to
                                                    // verifyCellPhoneLabel being at index 0 and being a
                                                    // TapGestureRecognizer, and on that label being
                                                    // built before this row; the copied IsVisible and
                                                    // text are taken once at build time.
                                                    Command = ((TapGestureRecognizer)verifyCellPhoneLabel.GestureRecognizers[0]).Command,
                                                },
                                            },
                                        },
                                        SubscribedSmsSwitch,
                                    },
                                },

                                WidthRequest = 175,
                                HorizontalOptions = LayoutOptions.Center,
                                HasShadow = false,
                                CornerRadius = 0,
                            },
                            new Frame()
                            {
                                BorderColor = Color.Gray,
                                Content = new StackLayout()
                                { Children =
                                    {
                                        new Label()
                                        {
                                            Text = "Email me notifications for items I have subscribed.",
                                            Margin = smallSpacerMargin,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            WidthRequest = 250,
                                            FontFamily = Constants.FontFamily,
                                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                        },
                                        emailSubscribedSwitch,
                                    }
                                },

                                WidthRequest = 175,
                                HorizontalOptions = LayoutOptions.Center,
                                HasShadow = false,
                                CornerRadius = 0,
                            },
                        },

                        HorizontalOptions = LayoutOptions.Center,
                    });

                    #endregion

                    #endregion

                    #region Push Notification Settings Section

                    #region Push Notification Settings

                    // Heading for the push notification section.
                    mainLayout.Children.Add(new Label()
                    {
                        Text = "Push Notification Settings",
                        TextColor = Color.FromHex(Constants.Color_Blue),
                        Margin = largeSpacerMargin,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        WidthRequest = 250,
                        FontFamily = Constants.FontFamily,
                        FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                    });

                    #endregion

                    #region Outbid Notification

                    // GetValueOrDefault turns a missing value into false, so a profile without
                    // this push setting shows the switch off and no exception is thrown; all five
                    // push switches do this.
                    var outbidPushNotificationSwitch = new Switch()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        IsToggled = (bool)_registrantSiteProfile.EnableOutbidPushNotification.GetValueOrDefault(),
                        Margin = new Thickness(0, 0, 0, 10),
                    };

                    #endregion

                    #region Item Subscription Notification

                    // Push switch for subscribed items, seeded the same way, so a null setting
                    // shows as off.
                    var itemSubscriptionPushNotificationSwitch = new Switch()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        IsToggled = (bool)_registrantSiteProfile.EnableItemSubscriptionPushNotification.GetValueOrDefault(),
                        Margin = new Thickness(0, 0, 0, 10),
                    };

                    #endregion

                    #region Horizontal Stack Layout For Outbid & Item Subscription Notification

                    // Row for the outbid and item subscription push options. These captions have
                    // no WidthRequest, unlike the email and SMS captions.
                    mainLayout.Children.Add(new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Frame()
                            {
                                BorderColor = Color.Gray,
                                Content = new StackLayout()
                                { Children =
                                    {
                                        new Label()
                                        {
                                            Text = "Send me push notifications when I am outbid",
                                            Margin = smallSpacerMargin,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            FontFamily = Constants.FontFamily,
                                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                        },
                                        outbidPushNotificationSwitch,
                                    }
                                },

                                WidthRequest = 175,
                                HorizontalOptions = LayoutOptions.Center,
                                HasShadow = false,
                                CornerRadius = 0,
                            },
                            new Frame()
                            {
                                BorderColor = Color.Gray,
                                Content = new StackLayout()
                                { Children =
                                    {
                                        new Label()
                                        {
                                            Text = "Send me push notifications for items I have subscribed",
                                            Margin = smallSpacerMargin,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            FontFamily = Constants.FontFamily,
                                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                        },
                                        itemSubscriptionPushNotificationSwitch,
                                    }
                                },

                                WidthRequest = 175,
                                HorizontalOptions = LayoutOptions.Center,
                                HasShadow = false,
                                CornerRadius = 0,
                            },
                        },

                        HorizontalOptions = LayoutOptions.Center,
                    });

                    #endregion

                    #region Auction Session Push Notification

                    // Push switch for auctions going live, read from
                    // EnableAuctionSessionPushNotificationReminder.
                    var auctionSessionPushNotificationSwitch = new Switch()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        IsToggled = (bool)_registrantSiteProfile.EnableAuctionSessionPushNotificationReminder.GetValueOrDefault(),
                        Margin = new Thickness(0, 0, 0, 10),
                    };

                    #endregion

                    #region Lotting Published Push Notification

                    // Push switch for newly added auctions, read from
                    // EnableSessionPublishedPushNotificationReminder.
                    var sessionPublishedPushNotificationSwitch = new Switch()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        IsToggled = (bool)_registrantSiteProfile.EnableSessionPublishedPushNotificationReminder.GetValueOrDefault(),
                        Margin = new Thickness(0, 0, 0, 10),
                    };

                    #endregion

                    #region Horzintal Stack Layout For Auction Session & Lotting Published

                    // Row for the auction live and auction added push options.
                    mainLayout.Children.Add(new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Frame()
                            {
                                BorderColor = Color.Gray,
                                Content = new StackLayout()
                                { Children =
                                    {
                                        new Label()
                                        {
                                            Text = "Send me push notifications when my auctions go live",
                                            Margin = smallSpacerMargin,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            FontFamily = Constants.FontFamily,
                                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                        },
                                        auctionSessionPushNotificationSwitch,
                                    }
                                },

                                WidthRequest = 175,
                                HorizontalOptions = LayoutOptions.Center,
                                HasShadow = false,
                                CornerRadius = 0,
                            },
                            new Frame()
                            {
                                BorderColor = Color.Gray,
                                Content = new StackLayout()
                                { Children =
                                    {
                                        new Label()
                                        {
                                            Text = "Send me push notifications when auctions are added",
                                            Margin = smallSpacerMargin,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            FontFamily = Constants.FontFamily,
                                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                        },
                                        sessionPublishedPushNotificationSwitch,
                                    }
                                },

                                WidthRequest = 175,
                                HorizontalOptions = LayoutOptions.Center,
                                HasShadow = false,
                                CornerRadius = 0,
                            },
                        },

                        HorizontalOptions = LayoutOptions.Center,
                    });

                    #endregion

                    #region First Item Added Push Notification

                    // Push switch for the first item added to an empty auction.
                    var firstItemAddedPushNotificationSwitch = new Switch()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        IsToggled = (bool)_registrantSiteProfile.EnableFirstItemAddedPushNotificationReminder.GetValueOrDefault(),
                        Margin = new Thickness(0, 0, 0, 10),
                    };

                    #endregion

                    #region Horizontal Stack Layout For First Item Added Push Notification 

                    // Last option row, with one centered frame.
                    mainLayout.Children.Add(new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Frame()
                            {
                                BorderColor = Color.Gray,
                                Content = new StackLayout()
                                { Children =
                                    {
                                        new Label()
                                        {
                                            Text = "Send me push notifications items are added to an empty auction",
                                            Margin = smallSpacerMargin,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            FontFamily = Constants.FontFamily,
                                            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
                                        },
                                        firstItemAddedPushNotificationSwitch,
                                    }
                                },

                                WidthRequest = 175,
                                HorizontalOptions = LayoutOptions.Center,
                                HasShadow = false,
                                CornerRadius = 0,
                            },
                        },

                        HorizontalOptions = LayoutOptions.Center,
                    });

                    #endregion

                    #endregion

                    // Save button. Its local name is registerButton, but it only submits these
                    // settings; the 30-unit bottom margin leaves space below it at the end of the
                    // scroll.
                    Button registerButton = new Button()
                    {
                        Text = "Save Settings",
                        WidthRequest = 250,
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = Constants.FontFamily,
                        CornerRadius = 10,
                        BackgroundColor = Color.FromHex(Constants.Color_Green),
                        TextColor = Color.White,
                        Margin = new Thickness(0, 15, 0, 30),
                    };

                    // Added after the last option row so the button sits at the bottom of the
                    // form.
                    mainLayout.Children.Add(registerButton);

                    // Each rebuild creates a new button with its own handler, so handlers never
                    // stack up on one button across refreshes.
                    registerButton.Clicked += async (sender, e) =>
                    {
                        // All fourteen settings are always sent together, read from the switches
                        // when the button is clicked, so the request holds the user's edits and
                        // not the loaded values. Each key matches the profile property that seeded
                        // its switch.
                        var request = new Dictionary<string, object>
                        {
                            { "EnableMassEmail", massEmailSwitch.IsToggled },
                            { "EnableNewsletter", weeklyNewsletterSwitch.IsToggled },
                            { "EnableAuctionSessionReminder", auctionReminderSwitch.IsToggled },
                            { "EnableMyAgent", emailAuctionButlerSwitch.IsToggled },
                            { "EnableOutBidSmsAlert", outbidSmsSwitch.IsToggled },
                            { "EnableOutBidNotification", outbidSwitch.IsToggled },
                            { "EnableItemNotificationSMS", SubscribedSmsSwitch.IsToggled },
                            { "EnableItemNotificationEmail", emailSubscribedSwitch.IsToggled },
                            { "EnableWonItemNotification", itemWonSwitch.IsToggled },
                            { "EnableOutbidPushNotification", outbidPushNotificationSwitch.IsToggled },
                            { "EnableItemSubscriptionPushNotification", itemSubscriptionPushNotificationSwitch.IsToggled },
                            { "EnableAuctionSessionPushNotificationReminder", auctionSessionPushNotificationSwitch.IsToggled },
                            { "EnableSessionPublishedPushNotificationReminder", sessionPublishedPushNotificationSwitch.IsToggled },
                            { "EnableFirstItemAddedPushNotificationReminder", firstItemAddedPushNotificationSwitch.IsToggled },
                        };

                        // Guards the PUT so that a network or serialization failure becomes an
                        // alert and not a crash of the async event handler.
                        try
                        {
                            // PUT to the same Account_Subscriptions endpoint that
                            // LoadSubscriptionData reads, with the dictionary as the body.
                            var requestMessage = await Api.SendRequestAsync(HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_Subscriptions, request);

                            // The form is not reloaded after a successful save; the switches
                            // already show the state that was just sent.
                            if (requestMessage.IsSuccessStatusCode)
                            {
                                await DisplayAlert(AppResources.Success, "Successfully Updated!", AppResources.OkButtonText);
                            }
                            else
                            {
                                // A non-success status gets the same generic message as an
                                // exception, and it is not logged.
                                await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions are reported to analytics before the user sees the alert.
                            App.GoogleAnalytics.SendException(ex);

                            await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                        }
                    };
                             
                    // Clear removes the spinner and any form from an earlier appearance, so
                    // repeated refreshes do not pile up old forms.
                    _mainStacklayout.Children.Clear();
                    // Putting the spinner back first keeps it above the form, where the next
                    // refresh makes it visible again; it is hidden at this point, having been
                    // hidden earlier in this method.
                    _mainStacklayout.Children.Add(_activityIndicator);
                    // Wrapped in a ScrollView because the form is taller than most screens.
                    _mainStacklayout.Children.Add(new ScrollView() { Content = mainLayout });
                }
                else
                {
                    // Replaces the whole page content, including the root layout. The ErrorView
                    // gets this page, and OnAppearing puts the root layout back next time.
                    Content = new ErrorView(this);
                }
            }
            catch (Exception ex)
            {
                // Catches anything thrown while building the form or by the awaited loads, so the
                // async void method does not let an exception escape.
                App.GoogleAnalytics.SendException(ex);

                // Any exception ends in the same error view as a failed load.
                Content = new ErrorView(this);
            }
        }

        #endregion
        
        #region Overrides Functions

        /// <summary>
        /// Runs each time the page becomes visible, so returning from VerifyCellPhonePage reloads
        /// the data and updates the verify links.
        /// </summary>
        protected override void OnAppearing()
        {
            // Content has to be set back first, because a previous failure may have left an
            // ErrorView as the page content.
            Content = _mainStacklayout;

            // Started without await, since RefreshData is async void; the page shows the spinner
            // and keeps responding while the requests run.
            RefreshData();
        }

        #endregion
    }
}
