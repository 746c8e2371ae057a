/*
 * Shows a settings page where the signed-in account turns email, text message and push
 * notification options on or off. Each time the page appears, it fetches the subscription profile
 * and then the account from the common API. Only when both arrive does it build a scrolling form
 * of labelled switches, each seeded from a profile flag. The Save button collects every switch's
 * state into a dictionary and sends it back with a PUT to the same subscriptions endpoint it read
 * from. The account record decides whether the cell phone verification links show, and tapping one
 * opens the verification page with the stored phone number.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using caldaZo.Common.components.views;
using caldaZo.Common.library.logic;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
	/// <summary>
	/// The page content is rebuilt from the server on every appearance. The two loaded records are
	/// kept in fields so that the verify-link handler can still read the phone number after the
	/// build has finished.
	/// </summary>
	public class SubscriptionSettingsPage : ContentPageExtendedView
	{
		/// <summary>
		/// Subscription flags from the last fetch. This is null until the first load finishes, and
		/// null again when a load fails; its boolean flags set the initial state of every switch.
		/// </summary>
		RegistrantSiteProfilePublic _registrantSiteProfile;
		/// <summary>
		/// Account record from the last fetch. Its verification flag shows or hides the verify
		/// links, and its phone number is passed to the verification page.
		/// </summary>
		RegistrantPublic _accountDetails;
		/// <summary>
		/// The spinner is shared across refreshes: it stays in the root layout and is only hidden
		/// or shown, never recreated.
		/// </summary>
		ActivityIndicator _activityIndicator = new ActivityIndicator { IsRunning = true };
		/// <summary>
		/// Root layout that serves as the page content while loading. RefreshData clears and
		/// refills its children once both records arrive.
		/// </summary>
		StackLayout _mainStacklayout = new StackLayout();

		/// <summary>
		/// Sets only the title, the background and a layout holding just the spinner. No data is
		/// requested here; loading waits for OnAppearing.
		/// </summary>
		public SubscriptionSettingsPage()
		{
			Title = "Notification & Subscription Settings";
			BackgroundColor = Color.White;

			// Until the first refresh finishes, the spinner is the only child, so the page shows
			// progress while the requests run.
			_mainStacklayout.Children.Add(_activityIndicator);

			Content = _mainStacklayout;
		}

		/// <summary>
		/// Fetches the subscription profile. It returns null for a non-success status and also for
		/// any thrown exception, which is reported to analytics first. Callers see only null and
		/// cannot tell the two cases apart.
		/// </summary>
		async Task<RegistrantSiteProfilePublic> LoadSubscriptionData()
		{
			try
			{
				// A GET with no body against the subscriptions endpoint; the same endpoint later
				// receives the PUT from the Save button.
				var response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_Subscriptions, null);
				if (response.IsSuccessStatusCode)
				{
					// The body is parsed as JSON into the profile model. A malformed body throws,
					// is caught below, and also ends as null.
					return JsonConvert.DeserializeObject<RegistrantSiteProfilePublic>(await response.Content.ReadAsStringAsync());
				}
				return null;
			}
			catch (Exception ex)
			{
				App.GoogleAnalytics.SendException(ex);
				return null;
			}
		}

		/// <summary>
		/// Same shape as LoadSubscriptionData but against the account endpoint. Null means the
		/// request threw or returned a non-success status.
		/// </summary>
		async Task<RegistrantPublic> LoadAccountData()
		{
			try
			{
				var response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account, null);
				if (response.IsSuccessStatusCode)
				{
					return JsonConvert.DeserializeObject<RegistrantPublic>(await response.Content.ReadAsStringAsync());
				}
				return null;
			}
			catch (Exception ex)
			{
				App.GoogleAnalytics.SendException(ex);
				return null;
			}
		}

		/// <summary>
		/// Loads both records and rebuilds the whole settings form. It is started from OnAppearing,
		/// so it runs again each time the page comes back into view, including after returning from
		/// the verification page, which picks up a newly verified phone. Any exception while
		/// building is reported and replaces the content with an error view.
		/// </summary>
		async void RefreshData()
		{
			try
			{
				_activityIndicator.IsVisible = true;

				// The two requests run one after the other, not in parallel: the account request
				// starts only once the subscription request has completed.
				_registrantSiteProfile = await LoadSubscriptionData();
				_accountDetails = await LoadAccountData();

				// The spinner is hidden before the null check so that it stops on both the success
				// and the error path.
				_activityIndicator.IsVisible = false;

				// Both records are required. If either load returned null, the page shows the
				// error view instead of a partial form.
				if (_registrantSiteProfile != null && _accountDetails != null)
				{
					// A single command drives both verify links, so either link opens the same
					// verification page.
					var VerifyCellPhoneTapGesture = new TapGestureRecognizer { Command = new Command(() => viewVerificationPage()) };

					var mainView = new StackLayout { Margin = new Thickness(30) };

					// Top spacing: 5 above each option caption inside its frame, and 10 (next
					// line) above each section header.
					var thicknessPadding = new Thickness(0, 5, 0, 0);
					var thicknessMargin = new Thickness(0, 10, 0, 0);

					//Header
					mainView.Children.Add(new Label
					{
						Text = "Notification & Subscription Settings",
						TextColor = Color.FromHex(Constants.Color_Blue),
						Margin = thicknessMargin,
						HorizontalTextAlignment = TextAlignment.Center,
						HorizontalOptions = LayoutOptions.Center,
						WidthRequest = 250,
						FontFamily = Constants.FontFamily,
						FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
					});

					// The email-section flags are read with .Value. A profile whose flag is null
					// therefore throws here, and the outer catch shows the error view. The push
					// flags further down use GetValueOrDefault instead.
					var weeklyNewsletterSwitch = new Switch
					{
						HorizontalOptions = LayoutOptions.Center,
						IsToggled = _registrantSiteProfile.EnableNewsletter.Value,
						Margin = new Thickness(0, 0, 0, 10)
					};
					var auctionReminderSwitch = new Switch
					{
						HorizontalOptions = LayoutOptions.Center,
						IsToggled = _registrantSiteProfile.EnableAuctionSessionReminder.Value,
						Margin = new Thickness(0, 0, 0, 10)
					};
					// Each row is a horizontal stack of two frames, 175 wide each, that each hold
					// a centered caption and its switch. The switches are created before the row
					// so the save handler can read them later through the captured variables.
					mainView.Children.Add(
						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							Children = {
								new Frame
								{
									BorderColor = Color.Gray,
									HasShadow = false,
									CornerRadius = 0,
									WidthRequest = 175,
									HorizontalOptions = LayoutOptions.Center,
									Content = new StackLayout
									{
										Children = {
											new Label {
												Text = "Email me the Weekly Newsletter",
												Margin = thicknessPadding,
												HorizontalTextAlignment = TextAlignment.Center,
												HorizontalOptions = LayoutOptions.Center,
												FontFamily = Constants.FontFamily,
												FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
											},
											weeklyNewsletterSwitch
										}
									}
								},
								new Frame
								{
									BorderColor = Color.Gray,
									HasShadow = false,
									CornerRadius = 0,
									WidthRequest = 175,
									HorizontalOptions = LayoutOptions.Center,
									Content = new StackLayout
									{
										Children = {
											new Label {
												Text = "Email me reminders about my auctions",
												Margin = thicknessPadding,
												HorizontalTextAlignment = TextAlignment.Center,
												HorizontalOptions = LayoutOptions.Center,
												FontFamily = Constants.FontFamily,
												FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14 
											},
											auctionReminderSwitch
										}
									}
								}
							},
							HorizontalOptions = LayoutOptions.Center
						});

					var massEmailSwitch = new Switch
					{
						HorizontalOptions = LayoutOptions.Center,
						IsToggled = _registrantSiteProfile.EnableMassEmail.Value,
						Margin = new Thickness(0, 0, 0, 10)
					};
					var outbidSwitch = new Switch
					{
						HorizontalOptions = LayoutOptions.Center,
						IsToggled = _registrantSiteProfile.EnableOutBidNotification.Value,
						Margin = new Thickness(0, 0, 0, 10)
					};
					mainView.Children.Add(
						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							Children = {
								new Frame
								{
									BorderColor = Color.Gray,
									HasShadow = false,
									CornerRadius = 0,
									WidthRequest = 175,
									HorizontalOptions = LayoutOptions.Center,
									Content = new StackLayout
									{
										Children = {
											new Label {
												Text = "Email me notifications about auctions matching my history.",
												Margin = thicknessPadding,
												HorizontalTextAlignment = TextAlignment.Center,
												HorizontalOptions = LayoutOptions.Center,
												WidthRequest = 250,
												FontFamily = Constants.FontFamily,
												FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
											},
											massEmailSwitch
										}
									}
								},
								new Frame
								{
									BorderColor = Color.Gray,
									HasShadow = false,
									CornerRadius = 0,
									WidthRequest = 175,
									HorizontalOptions = LayoutOptions.Center,
									Content = new StackLayout
									{
										Children = {
											new Label {
												Text = "Email me notifications when I am outbid.",
												Margin = thicknessPadding,
												HorizontalTextAlignment = TextAlignment.Center,
												HorizontalOptions = LayoutOptions.Center,
												WidthRequest = 250,
												FontFamily = Constants.FontFamily,
												FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
											},
											outbidSwitch
										}
									}
								}
							},
							HorizontalOptions = LayoutOptions.Center
						});


					var itemWonSwitch = new Switch
					{
						HorizontalOptions = LayoutOptions.Center,
						IsToggled = _registrantSiteProfile.EnableWonItemNotification.Value,
						Margin = new Thickness(0, 0, 0, 10)
					};
					// Visible only while the account's phone is not verified. Its visibility is
					// fixed when the form is built, so a verification done elsewhere shows up only
					// after the next refresh.
					var verifyCellPhoneLabel = new Label
					{
						Text = "Verify Cell Phone",
						TextColor = Color.FromHex("0000EE"),
						HorizontalTextAlignment = TextAlignment.Center,
						HorizontalOptions = LayoutOptions.Center,
						WidthRequest = 250,
						FontFamily = Constants.FontFamily,
						FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
						IsVisible = !_accountDetails.CellPhoneVerified
					};
					verifyCellPhoneLabel.GestureRecognizers.Add(VerifyCellPhoneTapGesture);

					// The page does not disable the outbid text switch when the phone is
					// unverified; only the caption states the requirement.
					var outbidSmsSwitch = new Switch
					{
						HorizontalOptions = LayoutOptions.Center,
						IsToggled = _registrantSiteProfile.EnableOutBidSmsAlert.Value,
						Margin = new Thickness(0, 0, 0, 10)
					};
					mainView.Children.Add(
						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							Children = {
								new Frame
								{
									BorderColor = Color.Gray,
									HasShadow = false,
									CornerRadius = 0,
									WidthRequest = 175,
									HorizontalOptions = LayoutOptions.Center,
									Content = new StackLayout
									{
										Children = {
											new Label {
												Text = "Email me notifications when auctioneers send out won item emails.",
												Margin = thicknessPadding,
												HorizontalTextAlignment = TextAlignment.Center,
												HorizontalOptions = LayoutOptions.Center,
												WidthRequest = 250,
												FontFamily = Constants.FontFamily,
												FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
											},
											itemWonSwitch
										}
									}
								},
								new Frame
								{
									BorderColor = Color.Gray,
									HasShadow = false,
									CornerRadius = 0,
									WidthRequest = 175,
									HorizontalOptions = LayoutOptions.Center,
									Content = new StackLayout
									{
										Children = {
											new Label {
												Text = "Text me notifications when I am outbid (must have a verified cell phone number).",
												Margin = thicknessPadding,
												HorizontalTextAlignment = TextAlignment.Center,
												HorizontalOptions = LayoutOptions.Center,
												WidthRequest = 250,
												FontFamily = Constants.FontFamily,
												FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
											},
											verifyCellPhoneLabel,
											outbidSmsSwitch
										}
									}
								}
							},
							HorizontalOptions = LayoutOptions.Center
						});

					// This switch is seeded from, and saved back to, the EnableMyAgent flag.
					var emailAuctionButlerSwitch = new Switch
					{
						HorizontalOptions = LayoutOptions.Center,
						IsToggled = _registrantSiteProfile.EnableMyAgent.Value,
						Margin = new Thickness(0, 0, 0, 10)
					};
					mainView.Children.Add(
						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							Children = {
								new Frame
								{
									BorderColor = Color.Gray,
									HasShadow = false,
									CornerRadius = 0,
									WidthRequest = 175,
									HorizontalOptions = LayoutOptions.Center,
									Content = new StackLayout
									{
										Children = {
											new Label {
												Text = "Email me when one of my Saved Searches (with emailing enabled) matches new results.",
												Margin = thicknessPadding,
												HorizontalTextAlignment = TextAlignment.Center,
												HorizontalOptions = LayoutOptions.Center,
												WidthRequest = 250,
												FontFamily = Constants.FontFamily,
												FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
											},
											emailAuctionButlerSwitch
										}
									}
								}
							},
							HorizontalOptions = LayoutOptions.Center
						});

					//Item Subscription Notifications
					mainView.Children.Add(new Label
					{
						Text = "Item Subscription Notification Settings",
						TextColor = Color.FromHex(Constants.Color_Blue),
						Margin = thicknessMargin,
						HorizontalTextAlignment = TextAlignment.Center,
						HorizontalOptions = LayoutOptions.Center,
						WidthRequest = 250,
						FontFamily = Constants.FontFamily,
						FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
					});

					var SubscribedSmsSwitch = new Switch
					{
						HorizontalOptions = LayoutOptions.Center,
						IsToggled = _registrantSiteProfile.EnableItemNotificationSMS.Value,
						Margin = new Thickness(0, 0, 0, 10)
					};
					var emailSubscribedSwitch = new Switch
					{
						HorizontalOptions = LayoutOptions.Center,
						IsToggled = _registrantSiteProfile.EnableItemNotificationEmail.Value,
						Margin = new Thickness(0, 0, 0, 10)
					};
					// The text caption in this row is followed by a second verify link. It copies
					// the first link's text, color, size and visibility when it is built and
					// reuses the same command. It therefore behaves the same but does not follow
					// later changes to the first link.
					mainView.Children.Add(
						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							Children = {
								new Frame
								{
									BorderColor = Color.Gray,
									HasShadow = false,
									CornerRadius = 0,
									WidthRequest = 175,
									HorizontalOptions = LayoutOptions.Center,
									Content = new StackLayout
									{
										Children = {
											new Label {
												Text = "Text me notifications for items I have subscribed (must have a verified cell phone number).",
												Margin = thicknessPadding,
												HorizontalTextAlignment = TextAlignment.Center,
												HorizontalOptions = LayoutOptions.Center,
												WidthRequest = 250,
												FontFamily = Constants.FontFamily,
												FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
											},
											new Label
											{
												Text = verifyCellPhoneLabel.Text,
												TextColor = verifyCellPhoneLabel.TextColor,
												HorizontalTextAlignment = TextAlignment.Center,
												HorizontalOptions = LayoutOptions.Center,
												WidthRequest = 250,
												FontFamily = Constants.FontFamily,
												FontSize = verifyCellPhoneLabel.FontSize,
												IsVisible = verifyCellPhoneLabel.IsVisible,
												GestureRecognizers = { new TapGestureRecognizer { Command = VerifyCellPhoneTapGesture.Command } }
											},
											SubscribedSmsSwitch
										}
									}
								},
								new Frame
								{
									BorderColor = Color.Gray,
									HasShadow = false,
									CornerRadius = 0,
									WidthRequest = 175,
									HorizontalOptions = LayoutOptions.Center,
									Content = new StackLayout
									{
										Children = {
											new Label {
												Text = "Email me notifications for items I have subscribed.",
												Margin = thicknessPadding,
												HorizontalTextAlignment = TextAlignment.Center,
												HorizontalOptions = LayoutOptions.Center,
												WidthRequest = 250,
												FontFamily = Constants.FontFamily,
												FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
											},
											emailSubscribedSwitch
										}
									}
								}
							},
							HorizontalOptions = LayoutOptions.Center
						});


					// Push Notification Setting
					mainView.Children.Add(new Label
					{
						Text = "Push Notification Settings",
						TextColor = Color.FromHex(Constants.Color_Blue),
						Margin = thicknessMargin,
						HorizontalTextAlignment = TextAlignment.Center,
						HorizontalOptions = LayoutOptions.Center,
						WidthRequest = 250,
						FontFamily = Constants.FontFamily,
						FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
					});

					// Push flags use GetValueOrDefault, so a null flag shows as off and is saved
					// as false on the next Save.
					var outbidPushNotificationSwitch = new Switch
					{
						HorizontalOptions = LayoutOptions.Center,
						IsToggled = _registrantSiteProfile.EnableOutbidPushNotification.GetValueOrDefault(),
						Margin = new Thickness(0, 0, 0, 10)
					};

					var itemSubscriptionPushNotificationSwitch = new Switch
					{
						HorizontalOptions = LayoutOptions.Center,
						IsToggled = _registrantSiteProfile.EnableItemSubscriptionPushNotification.GetValueOrDefault(),
						Margin = new Thickness(0, 0, 0, 10)
					};

					mainView.Children.Add(
						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							Children = {
								new Frame
								{
									BorderColor = Color.Gray,
									HasShadow = false,
									CornerRadius = 0,
									WidthRequest = 175,
									HorizontalOptions = LayoutOptions.Center,
									Content = new StackLayout
									{
										Children = {
											new Label {
												Text = "Send me push notifications when I am outbid",
												Margin = thicknessPadding,
												HorizontalTextAlignment = TextAlignment.Center,
												HorizontalOptions = LayoutOptions.Center,
												FontFamily = Constants.FontFamily,
												FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
											},
											outbidPushNotificationSwitch
										}
									}
								},
								new Frame
								{
									BorderColor = Color.Gray,
									HasShadow = false,
									CornerRadius = 0,
									WidthRequest = 175,
									HorizontalOptions = LayoutOptions.Center,
									Content = new StackLayout
									{
										Children = {
											new Label {
												Text = "Send me push notifications for items I have subscribed",
												Margin = thicknessPadding,
												HorizontalTextAlignment = TextAlignment.Center,
												HorizontalOptions = LayoutOptions.Center,
												FontFamily = Constants.FontFamily,
												FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
											},
											itemSubscriptionPushNotificationSwitch
										}
									}
								}
							},
							HorizontalOptions = LayoutOptions.Center
						});

					var auctionSessionPushNotificationSwitch = new Switch
					{
						HorizontalOptions = LayoutOptions.Center,
						IsToggled = _registrantSiteProfile.EnableAuctionSessionPushNotificationReminder.GetValueOrDefault(),
						Margin = new Thickness(0, 0, 0, 10)
					};

					var sessionPublishedPushNotificationSwitch = new Switch
					{
						HorizontalOptions = LayoutOptions.Center,
						IsToggled = _registrantSiteProfile.EnableSessionPublishedPushNotificationReminder.GetValueOrDefault(),
						Margin = new Thickness(0, 0, 0, 10)
					};

					mainView.Children.Add(
						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							Children = {
								new Frame
								{
									BorderColor = Color.Gray,
									HasShadow = false,
									CornerRadius = 0,
									WidthRequest = 175,
									HorizontalOptions = LayoutOptions.Center,
									Content = new StackLayout
									{
										Children = {
											new Label {
												Text = "Send me push notifications when my auctions go live",
												Margin = thicknessPadding,
												HorizontalTextAlignment = TextAlignment.Center,
												HorizontalOptions = LayoutOptions.Center,
												FontFamily = Constants.FontFamily,
												FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
											},
											auctionSessionPushNotificationSwitch
										}
									}
								},
								new Frame
								{
									BorderColor = Color.Gray,
									HasShadow = false,
									CornerRadius = 0,
									WidthRequest = 175,
									HorizontalOptions = LayoutOptions.Center,
									Content = new StackLayout
									{
										Children = {
											new Label {
												Text = "Send me push notifications when auctions are added",
												Margin = thicknessPadding,
												HorizontalTextAlignment = TextAlignment.Center,
												HorizontalOptions = LayoutOptions.Center,
												FontFamily = Constants.FontFamily,
												FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
											},
											sessionPublishedPushNotificationSwitch
										}
									}
								}
							},
							HorizontalOptions = LayoutOptions.Center
						});

					// The last row holds a single frame, so this switch sits alone in the centre.
					var firstItemAddedPushNotificationSwitch = new Switch
					{
						HorizontalOptions = LayoutOptions.Center,
						IsToggled = _registrantSiteProfile.EnableFirstItemAddedPushNotificationReminder.GetValueOrDefault(),
						Margin = new Thickness(0, 0, 0, 10)
					};

					mainView.Children.Add(
						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							Children = {
								new Frame
								{
									BorderColor = Color.Gray,
									HasShadow = false,
									CornerRadius = 0,
									WidthRequest = 175,
									HorizontalOptions = LayoutOptions.Center,
									Content = new StackLayout
									{
										Children = {
											new Label {
												Text = "Send me push notifications items are added to an empty auction",
												Margin = thicknessPadding,
												HorizontalTextAlignment = TextAlignment.Center,
												HorizontalOptions = LayoutOptions.Center,
												FontFamily = Constants.FontFamily,
												FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14
											},
											firstItemAddedPushNotificationSwitch
										}
									}
								}
							},
							HorizontalOptions = LayoutOptions.Center
						});

					// Save Button
					var saveButton = new Button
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
					mainView.Children.Add(saveButton);
					// Builds the update from the switch states at click time, not at build time.
					// Each key names the profile property that seeded its switch, so every value
					// returns to the same flag. All fourteen flags are always sent, including ones
					// the user did not touch.
					saveButton.Clicked += async (sender, e) =>
					{
						//Save Settings

						Dictionary<string, object> json = new Dictionary<string, object>()
						{
							{ "EnableMassEmail",  massEmailSwitch.IsToggled },
							{ "EnableNewsletter",  weeklyNewsletterSwitch.IsToggled },
							{ "EnableAuctionSessionReminder",  auctionReminderSwitch.IsToggled },
							{ "EnableMyAgent",  emailAuctionButlerSwitch.IsToggled },
							{ "EnableOutBidSmsAlert",  outbidSmsSwitch.IsToggled },
							{ "EnableOutBidNotification",  outbidSwitch.IsToggled },
							{ "EnableItemNotificationSMS",  SubscribedSmsSwitch.IsToggled },
							{ "EnableItemNotificationEmail",  emailSubscribedSwitch.IsToggled },
							{ "EnableWonItemNotification",  itemWonSwitch.IsToggled },
							{ "EnableOutbidPushNotification",  outbidPushNotificationSwitch.IsToggled }, // Push Notification
							{ "EnableItemSubscriptionPushNotification",  itemSubscriptionPushNotificationSwitch.IsToggled }, // Push Notification

							{ "EnableAuctionSessionPushNotificationReminder",  auctionSessionPushNotificationSwitch.IsToggled }, // Push Notification
							{ "EnableSessionPublishedPushNotificationReminder",  sessionPublishedPushNotificationSwitch.IsToggled }, // Push Notification
							{ "EnableFirstItemAddedPushNotificationReminder",  firstItemAddedPushNotificationSwitch.IsToggled }, // Push Notification
						};

						// Declared outside the try so the status check below can use it. The catch
						// returns, so the variable is always assigned when it is read.
						HttpResponseMessage updateResponse;
						try
						{
							// A PUT to the subscriptions endpoint with the dictionary as the body.
							// The form is not reloaded after saving; the switches simply keep
							// their current positions.
							updateResponse = await Api.SendRequestAsync(HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_Subscriptions, json);
						}
						catch (Exception ex)
						{
							App.GoogleAnalytics.SendException(ex);
							// A thrown request and a non-success status both end in the same
							// generic error alert, and the switches keep their edited state either
							// way.
							await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
							return;
						}
						if (updateResponse.IsSuccessStatusCode)
						{
							await DisplayAlert(AppResources.Success, "Successfully Updated!", AppResources.OkButtonText);
						}
						else
						{
							await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
						}
					};

					// The old children are cleared so that a repeat refresh replaces the form
					// rather than stacking a second copy below the first.
					_mainStacklayout.Children.Clear();
					// The spinner goes back in first and is already hidden, so the next refresh
					// can show it above the existing form.
					_mainStacklayout.Children.Add(_activityIndicator);
					// The form is wrapped in a scroll view so that its many rows can scroll when
					// they are taller than the screen.
					_mainStacklayout.Children.Add(new ScrollView { Content = mainView });
				}
				else
				{
					// This replaces the page content rather than the root layout's children;
					// OnAppearing puts the root layout back on the next appearance.
					Content = new ErrorView(this);
				}
			}
			catch (Exception ex)
			{
				// Covers failures while building the form, such as a null flag read with .Value,
				// with the same error view as a failed load.
				App.GoogleAnalytics.SendException(ex);
				Content = new ErrorView(this);
			}
		}

		/// <summary>
		/// Resets the content to the root layout first, which undoes any error view from an earlier
		/// failed refresh, then starts a refresh without awaiting it.
		/// </summary>
		protected override void OnAppearing()
		{
			Content = _mainStacklayout;
			RefreshData();
		}

		/// <summary>
		/// Opens the verification page. It is reachable only from the verify links, which are built
		/// only after the account load returned a record.
		/// </summary>
		async void viewVerificationPage()
		{
			// The phone number passed is the one from the most recent account load, not re-read
			// from the server.
			await Navigation.PushAsync(new VerifyCellPhonePage(_accountDetails.CellPhone));
		}
	}
}
