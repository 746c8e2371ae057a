/*
 * Shows either one auction's own terms or a fixed privacy policy and terms of service text. Both
 * constructors set the page title and pass an optional auction ID to _load, and _load is the only
 * place the page's Content is assigned. For a positive ID, _load requests JSON from a URL built
 * from the app's common API base and the auction policy endpoint, then deserializes it into a
 * TermsAndConditionsObject. If that succeeds, the auction title, auctioneer name and terms are
 * shown in one formatted label. With no usable ID, a non-success status or JSON that fails to
 * parse, it builds a long scrolling stack of hard-coded labels instead.
 */
using System;
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json;
using caldaZo.library.logic;
using caldaZo.resources;

namespace caldaZo.pages
{
	/// <summary>
	/// Page with no fields of its own. Its state is the Content that _load builds, plus the Title
	/// and BackgroundColor set by the constructors. Nothing here reloads the page or switches it to
	/// another auction after construction, so showing a different auction takes a new instance.
	/// </summary>
	public class TermsAndConditonsPage : ContentPage
	{
        /// <summary>
        /// Builds the generic page with no auction. Because _load receives null, it never reaches
        /// an await: it runs to the end synchronously, and Content already holds the static text
        /// when this constructor returns. The white background set by the other constructor is not
        /// set here, so this page keeps ContentPage's default background.
        /// </summary>
        public TermsAndConditonsPage ()
		{
            // Set before _load so the title is in place however _load ends. _load never changes
            // it, so the page is titled 'Privacy Policy' even when it shows an auction's own
            // terms.
            Title = "Privacy Policy";
            // With null, _load skips the request and builds the static layout at once. The call
            // cannot be awaited because _load is async void, but on this path it has already
            // finished when it returns.
            _load(null);
		}

        /// <summary>
        /// Builds the page for one auction. The nullable parameter lets a caller pass along an ID
        /// it may not have; null, zero and negative numbers all lead to the same static text as the
        /// parameterless constructor. A positive ID makes _load start a network request, and this
        /// constructor returns at the first await inside it. The page is therefore shown with no
        /// content until the response arrives and _load assigns Content.
        /// </summary>
        public TermsAndConditonsPage(int? auctionID)
        {
            // Set before _load so the title is visible while a request for a positive ID is still
            // pending and the page body is empty.
            Title = "Privacy Policy";
            // Set before the load so the empty page shown during the request is already white. The
            // auction branch draws every span in black on this background.
            BackgroundColor = Color.White;
            // Called last, after Title and BackgroundColor, so both are set whether _load finishes
            // at once (no usable ID) or only after its awaits. _load returns no task, so this
            // constructor cannot observe an exception thrown inside it after the first await.
            _load(auctionID);
        }


        /// <summary>
        /// Decides what the page shows and assigns Content at most once per call. It first tries to
        /// turn a positive auctionID into a TermsAndConditionsObject, leaving oResult null on each
        /// failure it handles. It then branches on oResult alone. Because it is async void, callers
        /// get nothing to await and cannot catch its errors. An exception from the request, from
        /// reading the body, or from deserialization other than JsonReaderException ends the method
        /// before Content is set, and the page stays empty.
        /// </summary>
        async void _load(int? auctionID)
        {
            // Starts as null so the no-ID path, which skips the request entirely, reaches the
            // check below with nothing and falls through to the static text.
            TermsAndConditionsObject oResult = null;
            // A value being present is not enough: 0 and negative numbers count as no auction. For
            // example, null, 0 and -3 all skip the request, while 42 fetches. The null test must
            // come first. The && short-circuits, so auctionID.Value is never read when there is no
            // value, which would throw InvalidOperationException.
            if (auctionID != null && auctionID.Value > 0)
            {
                // Builds the URL by appending the auction policy endpoint to the common API base
                // read from the app settings. Every '{{auctionID}}' placeholder in the endpoint
                // string is replaced with the ID; if the endpoint has no placeholder, Replace
                // returns it unchanged. For auctionID 42, the placeholder becomes '42'. The GET is
                // awaited here, so control returns to the constructor, and the rest of _load runs
                // once the response arrives.
                var response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI
                                                          + Endpoints.Auctions_Policy.Replace("{{auctionID}}", auctionID.Value.ToString()), null);

                // IsSuccessStatusCode is true only for status codes 200 through 299. A 404 or a
                // 500, for example, goes to the else branch: the body of the failed response is
                // never read, and the page shows the static text.
                if (response.IsSuccessStatusCode)
                {
                    // Reads the whole response body as one string. This is the second await, so
                    // the page is still empty while it runs. A failure while reading is not caught
                    // here and ends _load before Content is set.
                    var content = await response.Content.ReadAsStringAsync();

                    // The try covers only deserialization, so a malformed body from the server
                    // falls back to the static text instead of ending _load with no content.
                    try
                    {
                        // Maps the JSON onto TermsAndConditionsObject, whose auctionTitle,
                        // auctioneerName and auctionTerms are read in the auction branch. A body
                        // that is the JSON literal null gives null here, so it also falls back to
                        // the static text. Properties missing from the JSON keep their default
                        // values, and the auction branch is still chosen as long as the object
                        // itself is not null.
                        oResult = JsonConvert.DeserializeObject<TermsAndConditionsObject>(content);
                    }
                    catch (JsonReaderException)
                    {
                        // Only JsonReaderException, raised for text that is not well-formed JSON,
                        // is handled; other exception types from the deserializer pass this
                        // clause. Setting null leaves the check below as the single place where
                        // the choice between the two layouts is made.
                        oResult = null;
                    }
                }
                else
                {
                    // A non-success status is treated like a missing ID: oResult stays null and
                    // the static policy is shown. The assignment restates the initial value, so
                    // every handled failure path visibly ends with null.
                    oResult = null;
                }
            }

            // The one branch point for the layout: any non-null result shows the auction's terms,
            // and everything else shows the fixed text. The object's fields are not checked. An
            // object whose fields are all null still takes this branch and shows only the bold
            // 'Auction:' and 'Auctioneer:' headings on their own lines.
            if (oResult != null)
            {
                // Wraps the label in a ScrollView so terms longer than the screen can be scrolled;
                // the StackLayout puts 30 units of padding on every side of the single label.
                // Unlike the static branch, no font family or size is set anywhere in this layout,
                // so the label uses the platform's default text style.
                Content = new ScrollView()
                {
                    Content = new StackLayout
                    {
                        Padding = 30,
                        Children =
                        {
                            new Label
                            {
                                // FormattedText is used instead of Text so the headings can be
                                // bold and the values plain within one label. The spans run
                                // together in order. For auctionTitle 'Spring Sale',
                                // auctioneerName 'Example House' and terms 'No returns.', the
                                // label reads 'Auction:Spring Sale', then 'Auctioneer:Example
                                // House', a blank line, then 'No returns.'. The newline strings do
                                // all the line breaking. In C#, concatenating a null field with a
                                // newline yields just the newline, so a missing title leaves
                                // 'Auction:' alone on its line.
                                FormattedText = new FormattedString()
                                {
                                    Spans =
                                    {
                                        new Span{ Text="Auction:",
                                                  FontAttributes=FontAttributes.Bold,
                                                  TextColor=Color.Black},
                                        new Span { Text=oResult.auctionTitle+"\n",
                                                   TextColor=Color.Black},
                                        new Span{ Text="Auctioneer:",
                                                  FontAttributes=FontAttributes.Bold,
                                                  TextColor=Color.Black},
                                        new Span { Text=oResult.auctioneerName+"\n\n",
                                                   TextColor=Color.Black},
                                        new Span { Text=oResult.auctionTerms,
                                                   TextColor=Color.Black},
                                    },
                                },
                            },
                        }
                    }
                };
            }
            else
            {
                // Fallback layout, used with no ID, a non-positive ID, a non-success response or
                // unparsable JSON. It is one ScrollView over a StackLayout with 30 units of
                // padding, holding plain Labels in reading order: a centered title, then bold
                // headings followed by body paragraphs. Headings use Thickness(0,5), which adds 5
                // units above and below and none at the sides; body paragraphs have no margin.
                // Each label sets its own font family and picks its size from
                // Device.RuntimePlatform. Nothing is shared between labels, so a style change must
                // be repeated on every one.
                Content = new ScrollView
                {
                    Content = new StackLayout
                    {
                        Padding = 30,
                        Children =
                        {
                            // title
                            new Label {
                                // The page's top title, and the only label centered both as text
                                // and as a view; every later label aligns to the start edge.
                                // Thickness(0, 10, 0, 20) is left, top, right, bottom, so the
                                // title sits 10 units below the padding and leaves 20 before the
                                // first heading. Its size, like the 'Terms Of Service' heading, is
                                // 15 on iOS and 16 elsewhere, against 13 and 14 for all other
                                // text.
                                Text = "Privacy Policy",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 15 : 16,
                                FontFamily = Constants.FontFamily,
                                Margin = new Thickness(0, 10, 0, 20),
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            },

                            // sub title
                            new Label {
                                Text = "Your guarantee of safety online.",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "In the ongoing operation of our seldelix.example, belritix.example, galrerio.example and seltatra.example websites and its country specific URLs (hereinafter referred to as “platforms”) ABC Live Auction World (hereinafter referred to as “ABC”) " +
                                "collects and, in some cases, discloses information about our Users. This Privacy Policy describes where and what we collect and how we use your information. Moreover, some of your personally identifiable information is disclosed to " +
                                "and may be used by third parties.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "Where does ABC collect information?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "We collect information from many areas on our platforms. These include when you register with any or all of the platforms in order to participate in our services, " +
                                "submit a form or e-mail requesting information from one of the listed dealers, galleries, or auction houses and whenever you subscribe to our Newsletter, " +
                                "enter a competition, complete a questionnaire, leave comments in the Feedback or Contact sections which are available throughout the platforms.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "What information does ABC collect?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "The types of personal information we may gather among the different areas of the platforms may include the following: your name, contact name, billing address, shipping address, phone number, fax number, e-mail address, relevant password, User ID, credit card information.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "Log Files",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "We also automatically track certain information about you just in the course of using our platforms. This information includes the URL that you just came from and the URL you go to next, " +
                                "the browser you are using and your IP address. This information is gathered for system administration and to report aggregate information to our advertisers. It is common practice for most websites to collect this information automatically. " +
                                "We do not gather personally identifiable information from this type of user tracking.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "Cookies",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "As part of providing our services, ABC uses cookies to store and sometimes track information about you. A cookie is a small amount of data that is sent to your browser from a Web server " +
                                "and stored on your computer's hard drive. ABC uses cookies with regards to the following areas: Registration and MyAccount. No personally identifiable information is tied to our use of cookies.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "How does ABC use your information?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "In areas that require you to submit personal information such as our registration form, this is to allow you to participate in certain offerings " +
                                "such as online bidding services. For a full account of the use of personally identifying information, please see the sections below: 'Who does ABC disclose your information to?' and the section " +
                                "'ABC only discloses personal information in limited circumstances as outlined in the following sections.'",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "Cookies are used to measure certain traffic patterns, such as which area of seldelix.example you have visited, and your visiting patterns in the aggregate.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "Your information is important for ABC for internal purposes. It helps us analyze, improve and tailor our platforms to meet your needs. " +
                                "More specifically, ABC may use your information to analyze site usage, to help in developing our marketing and public relations, " +
                                "and to improve the site's content, commercial offerings, layout and usability. If we reveal any user information for " +
                                "marketing or PR purposes, it is only in aggregate form and no personally identifying information that could be specifically " +
                                "tied to an individual is ever revealed in these circumstances.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "Who does ABC disclose your information to?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "We do not sell or rent any personally identifiable information about our users to any third party. For the purpose of advertising, visitor " +
                                "and user information is aggregated for reporting to advertisers and prospective partners. However, in these situations, we never disclose to " +
                                "these entities any information that could be used to personally identify you, such as your name, address, User ID, password, and credit card number.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "ABC only discloses personal information in limited circumstances as outlined in the following sections:",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "(i)Live Auctions",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontAttributes = FontAttributes.Bold,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "ABC’s core business model is to provide you with live bidding access technology on auction house sales. From the platforms, we provide a link to an auction house catalog for you to register to bid, sign up for the sale of your choice, and place live or absentee bids. Registration on our platforms is necessary to perform certain functions and participate in a live auction bidding process and we may collect or track any user information as described above. However, all customer service related enquiries are handled by the seldelix.example customer services team at support@seldelix.example whereby personally identifying information such as your email address may be disclosed by yourselves in order to answer your enquiry. The auction houses participating in Live Auctions will only receive personal identifying information in the following circumstances: (1) to complete a sale if you are the winning bidder on a lot; (2) if the auction house has requested ahead of time and you have agreed to register with them prior to a live sale. Such personally identifying information could include your name, email address, home address, phone number, fax number and credit card information.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "(ii)Absentee Bidding on Auction Catalogs",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontAttributes = FontAttributes.Bold,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "We have designed absentee bidding on Auction Catalogs so that no personal identifying information is displayed online or is accessible to the general public. In absentee bidding, your bids are not disclosed as it is a 'closed bidding' system.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "The only time any personal identifiable information is released is when you submit an absentee bid on an item in an auction house sale. Such personally " +
                                "identifying information could include your name, email address, home address, phone number, fax number, credit card information, bid amount and lot number.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "We never disclose your password and you may not disclose your password to any third parties or share it with any third parties without risking compromise of your User identity.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "Disclaimer",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "Except as described in the areas listed above, ABC will only disclose personal information when required by law or in the good-faith belief that such action is necessary in order to conform to the edicts of the law or comply with a legal process served on our Web site.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "When and how does ABC contact Users?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "We will contact you by email (and in rare circumstances by phone or fax) in the following circumstances: (1) To confirm your registration on our site, (2) to confirm any bids you place, (3) if you are the winner of a competition on seldelix.example, (4) if a problem arises with your account, (5) we may contact you from time to time to ask for specific feedback on the site, and (6) in response to a direct enquiry or suggestion from you. ABC may use your e-mail address and, where applicable, your mailing address, to contact you regarding administrative notices from time to time.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "What is ABC's policy on Direct Mailings?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "We will use your information for a direct mailing only if you expressly give us prior permission, which will be indicated to you. If you decide you no longer want to receive such mailings, you can remove yourself by sending an e-mail to support@seldelix.example.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "Where can you change or update your information on the site?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "Registered Users may change their information in the following instances: If you need to change your password for any reason, please email support@seldelix.example including 'Forgot Password' in the subject line. If you need to update or change your registration information, please send a request to support@seldelix.example or alternatively login to our 'MyAccount' section where you will find an area to upgrade your registration.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "Platform Security",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "Security is of upmost importance to ABC. In order to demonstrate our commitment to security of your personal information we strictly limit access to any " +
                                "information of a private or personal nature received in the company through use of passwords and Usernames.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "Your Registration Information is password-protected so that only you have access to this personal information. We recommend that you do not divulge your password to anyone. We will never ask you for your password in an unsolicited phone call or in an unsolicited email.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "IP addresses are not linked to any personally identified information. Please note that we use credit card information only to verify your account when you register with seldelix.example. It is sent over our secure server using SSL Technology, industry-wide encryption software.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "How can you be responsible for your information?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "This privacy policy only covers ABC's use and disclosure of information that ABC collects from you. Please be aware, ABC’s clients and third-party Internet sites that are accessible through our platforms have independent privacy and data collection practices. ABC specifically disclaims any responsibility or liability for these independent policies or actions. Moreover, any personal information disclosed online between users in areas such as communities, e-mail, and forums, can be collected and used by others. Be aware, if you post personal information online that is accessible to the public, you may receive unsolicited messages from other parties in return.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "Terms Of Service",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform == Device.iOS ? 15 : 16,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "ABC Live Auction World, seldelix.example, belritix.example, galrerio.example, seltatra.example, subsidiary brands, afiliate platforms and its country specific URLs (hereinafter referred to as “ABC”) " +
                                "SOFTWARE AND SERVICES AGREEMENT: THIS AGREEMENT (THE 'AGREEMENT') IS A LEGAL AGREEMENT BETWEEN YOU (EITHER AN INDIVIDUAL OR AN ENTITY) AND ABC REGARDING THE USE OF its " +
                                "SOFTWARE AND/OR SERVICES. BEFORE YOU CLICK ON THE 'I AGREE' BUTTON BELOW THIS AGREEMENT, CAREFULLY READ THE TERMS AND CONDITIONS OF THIS AGREEMENT. BY CLICKING ON THE 'I AGREE' BUTTON, YOU ARE CONSENTING TO BE BOUND BY AND ARE BECOMING A PARTY TO THIS AGREEMENT. IF YOU DO NOT AGREE TO BE BOUND BY ALL OF THE TERMS AND CONDITIONS OF THIS AGREEMENT, CLICK THE 'I DISAGREE' BUTTON.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "General: " +
                                "Who am I contracting with? I agree that the ABC Site is a website and a mere conduit for offers and acceptance to be exchanged in relation to auctions of products posted for sale " +
                                "or for auction on the ABC Site ('Product(s)'). When making an offer to purchase a Product or Products which is accepted, I agree that ABC will not be a party to that agreement " +
                                "and will have no responsibility whatsoever for performance of the sale or delivery of the Product or Product(s) upon payment. I further agree that, when making an offer to purchase a " +
                                "Product or Products, I will enter into a contract of purchase with the person identified as the 'Seller' on the ABC Site and on the terms set out on the ABC Site for payment, delivery and other material issues. " +
                                "Who is Responsible for Product Descriptions and Warranties? " +
                                "The ABC Site enables individuals, companies and professional auctioneers to list Products for sale. It is those persons who prepare the product descriptions which appear on the site and it is those " +
                                "persons who are responsible for the accuracy of the descriptions and for all contractual and other warranties made with respect to the product sold. I agree and fully understand that ABC will not be responsible " +
                                "or liable to me for any of the factual and other content of the information posted on the ABC Site. If I have any complaint or claim to make in relation to the purchase of a Product on the ABC Site, " +
                                "I can only make it against the person identified as the 'Seller' on the Site. " +
                                "The Following are the terms of my agreement with ABC with respect to my use of the ABC Site as a 'Buyer': " +
                                "DEFINITIONS: 'Live Auction' means an auction wherein remote users can bid either through absentee bids or real time bids through the internet using ABC technology on items being auctioned on the floor of an auction house or in another such live event. 'Seller' means an auction house, company or individual listing product for sale through ABC or ABC Services. 'Buyer' means an auction house, company or individual (you) purchasing product posted for sale through ABC or ABC Services.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "1. ABC is Only a Venue. The Buyer hereby agrees and acknowledges that (i) ABC has no control over the Buyers or Sellers, their identities, the quality or accuracy of products being offered by the Seller or the ability of the Buyer to complete any transaction; (ii) ABC facilitates online participation in live auctions but is not a party to any actual transaction between the Buyers and Sellers; and (iii) ABC does not control whether an item is actually sold and to which bidder an item is sold.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "2. Services. The Buyer agrees and acknowledges that (i) ABC is not a certified Auction House and therefore does not conduct the Live Auctions (ii) ABC is solely a passive conduit to facilitate the live auctions and communication between the buyers and Sellers and that (iii) ABC reserves the right in its sole discretion to change some or all of its services at any time.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "3. No Guarantee. ABC does not guarantee or covenant the accuracy of the product description or that the images used to illustrate products are correct or do not violate trademarks or copyrights. ABC does not guarantee or covenant that the Live Auction technology, the ABC site or any related services will meet your requirements or be uninterrupted or error-free. ABC does not guarantee real-time performance of any service or that it will execute all online or absentee bids. ABC HAS NOT UNDERTAKEN ANY REVIEW OR DUE DILIGENCE WITH RESPECT TO THE INFORMATION CONTAINED ON THE ABC SITE AND PROVIDES NO GUARANTEES, COVENANTS, REPRESENTATIONS OR WARRANTIES WITH RESPECT TO THE SAID INFORMATION AND ITS ACCURACY OR WITH RESPECT TO THE INTEGRITY OR SOLVENCY OF THE 'SELLERS' WHO POST PROPERTY FOR SALE THROUGH THE ABC SITE.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "4. NO WARRANTIES. YOU AS BUYER AGREE THAT ABC IS NOT PROVIDING ANY WARRANTY, COVENANT OR REPRESENTATION WITH RESPECT TO THE PRODUCTS SOLD OR AUCTIONED THROUGH THE ABC SITE AND THAT ALL SUCH WARRANTIES, COVENANTS AND REPRESENTATIONS ARE PROVIDED BY THE 'SELLER' IDENTIFIED IN THE SITE. WITHOUT LIMITING THE GENERALITY OF THE FOREGOING, ONLY THE 'SELLER' CAN PROVIDE YOU WITH WARRANTIES OF TITLE, NON-INFRINGEMENT, MERCHANTABILITY OR FITNESS FOR A PARTICULAR PURPOSE. YOU HEREBY ACKNOWLEDGE AS BUYER THAT THE ABC SOFTWARE, THE DATA ENTERED INTO THE SOFTWARE, THE SELLER’S AUCTION INFORMATION, OR ANY OF THE ABC SERVICES TO BE PROVIDED MAY BE INCORRECT, OR MAY BE PUBLICLY AVAILABLE, OR MAY NOT BE OR BECOME AVAILABLE DUE TO ANY NUMBER OF FACTORS INCLUDING WITHOUT LIMITATION PERIODIC SYSTEM MAINTENANCE, SCHEDULED OR UNSCHEDULED, ACTS OF GOD, TECHNICAL FAILURE OF THE SOFTWARE, ERRORS AND OMISSIONS MADE IN UPLOADING AUCTION DATA, FAILURE OF TELECOMMUNICATIONS INFRASTRUCTURE, OR DELAY OR DISRUPTION ATTRIBUTABLE TO VIRUSES, DENIAL OF SERVICE ATTACKS, INCREASED OR FLUCTUATING DEMAND, POWER FAILURES, SYSTEM OR SERVER FAILURE, THE TURN OF THE MILLENNIUM, TRAVEL DELAYS, INTERNET FAILURE, HACKERS, AND ACTIONS AND OMISSIONS OF THIRD PARTIES.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "6. Bidder Services. ABC offers Buyers the opportunity to participate online as bidders in live auctions run by professional auctioneers and to compete with other online bidders and traditional on-site bidders ('Bidder Services'). ABC reserves the right, in our sole discretion, to add, delete or change some or all of our services at any time without notice.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "7. No Cost. Currently, use of ABC Bidder Services is free. ABC reserves the right, in our sole discretion and upon reasonable notice, to charge for Bidder Services in the future.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "8. General Eligibility for Bidder Services. Because Buyers using Bidder Services may enter into binding legal agreements to purchase goods or services being auctioned, you must be able to form a legally binding contract under applicable law to use ABC Bidder Services and software. As a result, and without limiting the generality of the foregoing, ABC's services are not available to minors.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "9. Eligibility for Specific Auctions. Sellers may have different standards for approving individual auction participants, you may be required to apply for and obtain approval to participate in a specific auction. Approved Buyers will receive a Bidder Number. Approval to participate in one auction does not guarantee approval to participate in any other auction. ABC and each Auction House reserve the right to refuse to approve any person applying to participate in any auction.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "10. Auction Dates and Times. Auction dates and times are set by the Seller and are subject to change without notice.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "11. By signing up for an individual auction with seldeLix/ ABC, you agree to the terms and conditions set forth by the auction house you wish to bid with in addition to agreeing with the terms in this document.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "12. Bidder Information. Bidder Information includes any information you provide to us during the registration or bidding, in any public message area or through any email feature. You hereby represent and warrant that your Bidder Information: (a) is true and accurate; and (b) does not contain any viruses, Trojan horses, worms, time bombs, cancelbots or other computer programming routines which may damage, detrimentally interfere with, intercept or expropriate any system, data or personal information.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "13. Bids. By placing a successful bid, you are entering a binding agreement between yourself and the Seller. Bids for a particular item are subject to a minimum bid increment as posted. If you bid an amount below the minimum increment your bid will not be accepted. If you bid an amount between increments, ABC will automatically round your bid down to the nearest increment. Once accepted, bids may not be retracted or cancelled and, upon acceptance by the Seller, constitute a binding agreement between the Buyer and Seller. Bids for an item do not apply to subsequent offerings of identical or similar items. A bid that was unsuccessful may be reinstated if a problem arises with a higher bid. Bidders placing a winning bid through Bidder Services will be notified by e-mail. Reserve bid amounts are displayed at the discretion of the Seller.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "14. Taxes/ Buyer’s Premium/ Commissions. You are responsible for any taxes, buyer’s premium and commission charges applicable to the purchase of auctioned goods or services obtained through the use of Bidder Services.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "15. Auction Data. You hereby agree not to record, store, duplicate, reproduce, re-broadcast or otherwise exploit any data or audio/video content transmitted to you as part of Bidder Services during a live auction (collectively, 'Auction Data'). ABC owns all right title and interest in and to all Auction Data, including all intellectual property rights therein and thereto.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "16. Termination. Without limiting any other remedies, ABC reserves the right to terminate your use of Bidder Services at its sole discretion.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "17. Release. Because ABC is not a party to any actual transaction between bidders and Auction Houses, in the event that you have a dispute with one or more Auction Houses arising out of your use of Bidder Services, you hereby release ABC, the NAA, its agents, employees, officers and directors from any claims, demands and damages (whether direct or indirect) of any kind and nature, known and unknown, suspected and unsuspected, disclosed and undisclosed, arising out of or in any way connected with such disputes.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "18. No Agency. This Agreement does not give rise to any agency, partnership, joint venture, employee-employer or franchisor-franchisee relationship between yourself and ABC.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "19. Notices. Except as explicitly stated otherwise, any notices shall be given by email to the email address you provide to ABC during the registration process. Notice shall be deemed given 24 hours after email is sent, unless the sending party is notified that the email address is invalid.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "20. Governing Law and Language. This Agreement will be governed and construed in accordance with the laws of British Columbia and the laws of Canada applicable therein. All parties agree that any claim under this Agreement shall be brought in a court of competent jurisdiction in British Columbia.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "21. Assignment. You will not assign or transfer this Agreement, or any of its rights and obligations hereunder without ABC’s prior written consent.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label {
                                Text = "22. Contact Information. Should you have any questions concerning this Agreement, or if you desire to contact ABC for any reason, please call (555)-010-0123, Fax (555) 010 - 0199.",
                                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                        }
                    }
                };
            }
        }
    }
}
