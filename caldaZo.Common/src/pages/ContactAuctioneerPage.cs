/*
 * Builds a page where the user writes to an auctioneer, with the message optionally tied to an
 * auction. The constructor first shows a hidden activity indicator. It then builds a form with
 * name, phone and email entries and a message editor, links focus from one field to the next, and
 * places the form in a scroll view below the indicator. Tapping the send button checks that all
 * four fields hold non-blank text. It then posts them with the auctioneer ID through
 * Api.SendRequestAsync and either confirms and pops the page, or turns the server's response body
 * into an error alert. Exceptions are sent to Google Analytics, and a failure during the request
 * replaces the page content with an ErrorView.
 */
using System;
using Xamarin.Forms;
using Plugin.Connectivity;
using caldaZo.Common;
using caldaZo.Common.components.elements;
using caldaZo.Common.components.views;
using caldaZo.Common.library.logic;
using caldaZo.Common.resources;
using Xamarin.Essentials;

using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Net.Http;

using Newtonsoft.Json;

namespace caldaZo.Common.pages
{
    public class ContactAuctioneerPage :ContentPageExtendedView
    {
        /// <summary>
        /// Needed temporary objects.
        /// </summary>
        ActivityIndicator _activityIndicator;
        /// <summary>
        /// The indicator is created running but hidden, and only the click handler toggles its
        /// visibility. It stays the first child of _mainStacklayout, so it appears above the form.
        /// </summary>
        StackLayout _mainStacklayout;

        
        /// <summary>
        /// Constructor.
        /// Parameters contain appropriate auctioneer and auction/session/item IDs.
        /// Values are supplied by previous page.
        /// </summary>
        public ContactAuctioneerPage(string auctioneerName,int auctioneerID,int? auctionID = null,int? sessionID = null,int? itemID = null)
        {
            //Temporary objects, to be used later.
            _activityIndicator = new ActivityIndicator() { IsRunning=true,IsVisible=false};
            _mainStacklayout = new StackLayout();

            BackgroundColor = Xamarin.Forms.Color.White;

            _mainStacklayout.Children.Add(_activityIndicator);
            // Content is set before the try block, so the page still shows the layout with the
            // indicator if building the form throws.
            Content = _mainStacklayout;

            try
            {
                // Concatenation with a null auctioneerName yields just "Contact " rather than
                // throwing.
                Title = "Contact " + auctioneerName;
                //Init basic params.


                BackgroundColor = Color.White;

                //add Menu toolbar item.
                ToolbarItems.Add(new ToolbarItem("Menu", "", () =>
                {
                    ((MainPage)Application.Current.MainPage).IsPresented = true;

                }));

                // Gives 5 units of top space and is used only by the Message label.
                var margin0 = new Thickness(0, 5, 0, 0);
                
                
                var formStack = new StackLayout() { Margin = 30 };

               

                formStack.Children.Add(new Label() { Text = "Contact Auctioneer", FontSize = 25, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 0, 5), FontFamily = Constants.FontFamily });
                formStack.Children.Add(new Label() { Text = auctioneerName, FontSize = 15, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 0, 20), FontFamily = Constants.FontFamily });

                //init custom views



                var nameEntry = new BaseEntry()
                {
                    Placeholder = "Full Name",
                    ReturnType = BaseEntry.ReturnTypes.Next,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 250,

                    FontFamily = Constants.FontFamily
                   

                };

                formStack.Children.Add(nameEntry);
                var phoneEntry = new BaseEntry()
                {
                    Placeholder = "Your Phone",
                    Keyboard = Keyboard.Telephone,
                    ReturnType = BaseEntry.ReturnTypes.Next,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 250,
                    FontFamily = Constants.FontFamily
                };
                // Name entry's Next points at the phone entry, and phone's Next points at the
                // email entry. Email has no Next and moves focus to the editor through its
                // Completed handler instead.
                nameEntry.Next = phoneEntry;

                formStack.Children.Add(phoneEntry);
                var emailEntry = new BaseEntry()
                {
                    Placeholder = "Email",
                    Keyboard = Keyboard.Email,
                    ReturnType = BaseEntry.ReturnTypes.Next,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 250,
                    FontFamily = Constants.FontFamily
                };
                phoneEntry.Next = emailEntry;

                formStack.Children.Add(emailEntry);



                // The label font size is 13 on iOS and 14 on other platforms.
                formStack.Children.Add(new Label() { Text = "Message", FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, Margin = margin0, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.Center, WidthRequest = 250, FontFamily = Constants.FontFamily });




                var messageEntry = new Editor
                {


                    HeightRequest = 100,

                    AutoSize = EditorAutoSizeOption.TextChanges,
                    BackgroundColor = Color.White,
                   
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 250,
                    FontFamily=Constants.FontFamily
                };
                emailEntry.Completed += (s, e) => messageEntry.Focus();
                // The editor sits inside a light gray StackLayout of the same width with 1 unit of
                // padding, so the gray shows as a thin border around the white editor.
                formStack.Children.Add(new StackLayout()
                {   BackgroundColor=Color.FromHex(Constants.Color_LightGray),
                    
                    Padding=1, 
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 250,
                    Children = { messageEntry }

                });





                var submitButton = new Button
                {
                    Text = "Send Message",

                    BackgroundColor = Color.FromHex(Constants.Color_Blue),
                    FontSize = 20,
                    TextColor = Color.White,

                    Margin = new Thickness(0, 10, 0, 400),
                    WidthRequest = 250,
                   
                    HorizontalOptions = LayoutOptions.Center,
                    CornerRadius = 10,
                    FontFamily=Constants.FontFamily



                };
                // Completing the editor moves focus to the send button.
                messageEntry.Completed += (s, e) => submitButton.Focus();





                formStack.Children.Add(submitButton);



                submitButton.Clicked += async (sender, e) =>
                    {
                        

                        try
                        {
                            // While the button is disabled, further taps raise no Clicked event,
                            // so one tap sends at most one request until the button is re-enabled
                            // further down.
                            submitButton.IsEnabled = false;
                            bool isValid = true;
                            // Collects one line for each blank field. For example, a blank phone
                            // and a blank email give "Phone required.\nEmail required.\n", shown
                            // together in one alert.
                            string message = "";
                            if (string.IsNullOrWhiteSpace(nameEntry.Text)) { isValid = false; message += "Name required.\n"; }
                            if (string.IsNullOrWhiteSpace(phoneEntry.Text)) { isValid = false; message += "Phone required.\n"; }
                            if (string.IsNullOrWhiteSpace(emailEntry.Text)) { isValid = false; message += "Email required.\n"; }
                            if (string.IsNullOrWhiteSpace(messageEntry.Text)) { isValid = false; message += "Message required.\n"; }


                            if (isValid)
                            {

                                // The dictionary keys become the field names of the posted body.
                                // Validation already rejected whitespace-only text, so trimming
                                // never produces an empty value. AuctioneerId is always included.
                                Dictionary<string, object> postObject = new Dictionary<string, object>();
                                postObject.Add("Name", nameEntry.Text.Trim());
                                postObject.Add("Email", emailEntry.Text.Trim());
                                postObject.Add("Phone", phoneEntry.Text.Trim());
                                postObject.Add("Message", messageEntry.Text.Trim());
                                postObject.Add("AuctioneerId", auctioneerID);
                                // AuctionId is added only when the page was given an auction ID.
                                if (auctionID != null) { postObject.Add("AuctionId", auctionID); }
                                if (auctionID != null) { postObject.Add("SessionId", sessionID); }
                                if (auctionID != null) { postObject.Add("ItemId", itemID); }
                                //Send request to the server using the information gathered in the postObject.



                                try
                                {

                                    // The indicator is visible only while the request is awaited.
                                    // If SendRequestAsync throws, the hide step is skipped, but
                                    // the catch below replaces the whole Content anyway.
                                    _activityIndicator.IsVisible = true;
                                    var response = await Api.SendRequestAsync(HttpMethod.Post, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Questions_Auctioneer, postObject);
                                    _activityIndicator.IsVisible = false;
                                    // On a success status the user sees a confirmation, then
                                    // PopAsync returns to the previous page.
                                    if (response.IsSuccessStatusCode)
                                    {
                                        await DisplayAlert(AppResources.Success, "Message Sent. The auctioneer will get back to you as soon as possible.", AppResources.OkButtonText);
                                        await Navigation.PopAsync();
                                    }
                                    else
                                    {
                                        // The body is read as plain text and matched exactly
                                        // against the known codes. Any other text, including an
                                        // empty body, falls to the default branch and shows the
                                        // general unknown-error message.
                                        string errorCode = await response.Content.ReadAsStringAsync();
                                        switch (errorCode)
                                        {
                                            case "name-missing":
                                                await DisplayAlert(AppResources.ErrorMessageTitle, "Name Required.", AppResources.OkButtonText);
                                                break;
                                            case "email-missing":
                                                await DisplayAlert(AppResources.ErrorMessageTitle, "Email Required.", AppResources.OkButtonText);
                                                break;
                                            case "email-invalid":
                                                await DisplayAlert(AppResources.ErrorMessageTitle, "Email is invalid.", AppResources.OkButtonText);
                                                break;
                                            case "message-missing":
                                                await DisplayAlert(AppResources.ErrorMessageTitle, "Message Required.", AppResources.OkButtonText);
                                                break;
                                            default:
                                                await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                                                break;

                                        }
                                    
                                    }


                                }
                                catch (Exception exc)
                                {
                                    App.GoogleAnalytics.SendException(exc);
                                    // Replacing Content discards both the form and the indicator.
                                    // The ErrorView receives this page as its argument.
                                    Content = new ErrorView(this);
                                }

                            }
                            else
                            {
                                // Shows every missing-field line in one alert and sends nothing to
                                // the server.
                                await DisplayAlert(AppResources.ErrorMessageTitle, message, AppResources.OkButtonText);
                            }

                            // This line is reached after a validation failure and after any
                            // request outcome, including one caught by the inner catch.
                            submitButton.IsEnabled = true;
                        }
                        catch(Exception exc)
                        {
                            // Catches failures outside the request's own try, such as in
                            // validation or in showing the validation alert. These are only
                            // reported, and the page stays as it is.
                            App.GoogleAnalytics.SendException(exc);
                        }
                    };


                
                // The children are cleared and re-added so the layout holds exactly the indicator
                // followed by the scroll view. The scroll view lets the form, including the
                // 400-unit bottom margin under the button, extend past the screen height.
                _mainStacklayout.Children.Clear();
                _mainStacklayout.Children.Add(_activityIndicator);
                _mainStacklayout.Children.Add(new ScrollView() { Content = formStack });

            }
            catch (Exception exc)
            {
                // If form building fails, the page keeps only the hidden indicator set up before
                // the try block.
                App.GoogleAnalytics.SendException(exc);
            }
        }


      

    }
}
