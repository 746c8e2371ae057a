/*
 * Builds a form page for changing the signed-in user's username and wires up its one button. On a
 * click, the button is disabled, the login is checked, both fields are validated, and the new
 * username and current password are sent as a PUT request. On success the page shows a long alert
 * and pops itself. On failure it parses the response body into ChangeUsernameErrorResponse and
 * maps the error code to a readable alert.
 */
using caldaZo.components.interfaces;
using caldaZo.library.logic;
using caldaZo.resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;

namespace caldaZo.pages
{
	public class ChangeUsernamePage : ContentPage
	{
		public ChangeUsernamePage()
		{
			try
			{
				Title = "Change Username";
				// Both field headers share this margin, which puts a 5-unit gap above each header.
				Thickness headerMargin = new Thickness(0, 5, 0, 0);

				var stackLayout = new StackLayout
				{
					Margin = new Thickness(5)
				};

				stackLayout.Children.Add(new Label
				{
					Text = @"To change your username, enter your new username and current password, then press the 'Save New Username' button below."
				});

				stackLayout.Children.Add(new Label
				{
					Text = "New Username",
					FontSize = 14,
					Margin = headerMargin
				});

				var newUsername = new Entry
				{
					Placeholder = "New Username"
				};

				stackLayout.Children.Add(newUsername);

				stackLayout.Children.Add(new Label
				{
					Text = "Current Password",
					FontSize = 14,
					Margin = headerMargin
				});

				var currentPassword = new Entry
				{
					Placeholder = "Current Password",
					IsPassword = true
				};

				stackLayout.Children.Add(currentPassword);

				var submit = new Button
				{
					Text = "Save New Username",
					IsEnabled = true
				};

				// The outer constructor try does not cover this handler, because the handler runs
				// later on a click. So the handler catches its own exceptions.
				submit.Clicked += async (sender, e) =>
				{
					try
					{
						// Disabled first, so that repeated taps during the awaits below cannot
						// send duplicate requests.
						submit.IsEnabled = false;

						if (await Settings.IsLoggedIn())
						{
							bool validated = true;
							// Gathers one line for each blank field. Whitespace-only text counts
							// as blank, so leaving both fields empty shows two lines in a single
							// alert.
							string missingField = "";

							if (string.IsNullOrWhiteSpace(newUsername.Text))
							{
								validated = false;
								missingField += "'New Username' required.\n";
							}

							if (string.IsNullOrWhiteSpace(currentPassword.Text))
							{
								validated = false;
								missingField += "'Current Password' required.\n";
							}

							if (validated)
							{
								Dictionary<string, object> data = new Dictionary<string, object>();
								data.Add("Username", newUsername.Text);
								data.Add("Password", currentPassword.Text);

								// The URL is the common API base joined to the change-username
								// path.
								HttpResponseMessage httpResponseMessage = await Api.SendRequestAsync(HttpMethod.Put, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Account_ChangeUsername, data);

								if (httpResponseMessage.IsSuccessStatusCode)
								{
									DependencyService.Get<IMessage>().LongAlert("Successfully Changed Username!");
									await Navigation.PopAsync();
								}
								else
								{
									string result = await httpResponseMessage.Content.ReadAsStringAsync();

									ChangeUsernameErrorResponse response = JsonConvert.DeserializeObject<ChangeUsernameErrorResponse>(result);

									// A null response falls to the default case through the
									// null-conditional, as does any error code not listed here.
									switch (response?.ErrorMessage)
									{
										case "account.username-invalid":
											await DisplayAlert(AppResources.ErrorMessageTitle, "Username must be 3-20 characters, letter and numbers and not vulgar.", AppResources.OkButtonText);
											break;
										case "account.username-same":
											await DisplayAlert(AppResources.ErrorMessageTitle, "New Username is same as your Current Username!", AppResources.OkButtonText);
											break;
										case "account.username-unknown":
											await DisplayAlert(AppResources.ErrorMessageTitle, "Failed to Save Username. Please try again.", AppResources.OkButtonText);
											break;
										case "account.username-inuse":
											await DisplayAlert(AppResources.ErrorMessageTitle, "Username already used by another user.", AppResources.OkButtonText);
											break;
										case "account.password-incorrect":
											await DisplayAlert(AppResources.ErrorMessageTitle, "Incorrect Password.", AppResources.OkButtonText);
											break;
										default:
											await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
											break;
									}
								}
							}
							else
							{
								await DisplayAlert("Invalid Field(s)", missingField, AppResources.OkButtonText);
							}
						}
						else
						{
							// A signed-out user is sent to sign in, and the typed fields are kept.
							await Navigation.PushAsync(new SignInPage(null, null));
						}

						// Reached after every branch that does not throw, including a validation
						// failure and a successful pop.
						submit.IsEnabled = true;
					}
					catch (Exception ex)
					{
						// Exceptions are reported to analytics, the button is enabled again and
						// the user is shown a general error.
						App.GoogleAnalytics.SendException(ex);
						submit.IsEnabled = true;
						await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
					}
				};

				stackLayout.Children.Add(submit);

				Content = stackLayout;
			}
			catch (Exception ex)
			{
				// A failure while building is only reported. Content may then stay unset, which
				// leaves the page without the form.
				App.GoogleAnalytics.SendException(ex);
			}
		}
	}
}
