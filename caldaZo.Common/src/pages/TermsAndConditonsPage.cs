/*
 * Builds a page that shows either the terms for one auction fetched from the common API or,
 * failing that, a fixed block of privacy-policy and terms-of-service text. Both constructors set
 * the title and hand off to the asynchronous loader, which picks the body once and assigns it to
 * the page's Content. A positive auction id leads to a GET request whose JSON body is deserialized
 * into a TermsAndConditionsObject. A null object, whether from no id, a non-success status,
 * malformed JSON or a JSON null, selects the static layout instead. When no id is given, the
 * static content is in place before the constructor returns; otherwise the page stays empty until
 * the request completes.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using caldaZo.Common.library.logic;

namespace caldaZo.Common.pages
{
    /// <summary>
    /// Page whose visible body is chosen once, while the page is being constructed, and then never
    /// changed by this class. It keeps no fields: the only state passed between steps is the
    /// auction id argument and the local parsed object inside the loader. Callers choose the
    /// behaviour purely by which constructor they use and whether the id they pass is positive. A
    /// caller that needs the content refreshed for another auction has to construct a new page,
    /// because nothing here triggers a second load.
    /// </summary>
    public class TermsAndConditonsPage : ContentPage
    {
        /// <summary>
        /// Parameterless form used when no particular auction applies, so the page always ends up
        /// showing the static policy text. Because the loader receives null, it never reaches an
        /// await, runs to completion synchronously and sets Content before this constructor
        /// returns. Unlike the id-taking constructor, this one leaves BackgroundColor at its
        /// default, so the page background comes from the platform or any style rather than being
        /// forced to white.
        /// </summary>
        public TermsAndConditonsPage()
        {
            // The title is fixed here regardless of which body the loader later picks, so it stays
            // the same even when auction-specific terms are displayed instead of the static policy
            // text.
            Title = "Privacy Policy";

            // Passing null sends the loader straight to the static branch, since the id test fails
            // before any request is attempted. The call returns only after Content has been
            // assigned, because there is no asynchronous step on this path.
            _load(null);
        }

        /// <summary>
        /// Id-taking form: a value greater than zero triggers a request for that auction's terms,
        /// while null, zero or a negative number behave exactly like the parameterless constructor
        /// and show the static text. For example, 42 starts a fetch, while 0 or -3 skips it
        /// entirely. When a fetch starts, the constructor returns as soon as the loader reaches its
        /// first await, so the page can be pushed before its Content exists.
        /// </summary>
        public TermsAndConditonsPage(int? auctionID)
        {
            // Set before the load begins so the navigation bar shows this title immediately, even
            // while the auction request is still outstanding and the page body is empty.
            Title = "Privacy Policy";
            // Explicit white background; both content layouts draw their text in black or the
            // default label colour, so this keeps the text readable whatever the platform's
            // default page background is.
            BackgroundColor = Color.White;

            // Starts the load without awaiting it, because a constructor cannot be async. For a
            // positive id, control comes back here at the first await inside the loader, and the
            // rest of the method, including the Content assignment, runs later as a continuation.
            // When the page is built on the UI thread, that continuation resumes through the
            // captured synchronization context, so Content is still assigned from the UI thread.
            _load(auctionID);
        }

        /// <summary>
        /// Decides and builds the page body in two stages: first it tries to obtain a
        /// TermsAndConditionsObject for the auction, then it assigns one of two view trees
        /// depending on whether that object is null. It is async void, so callers cannot await it
        /// or observe when it finishes. Each call replaces Content wholesale. For a positive id it
        /// awaits the HTTP call and then reading the body, and each await can hand control back to
        /// the caller before the method continues.
        /// </summary>
        async void _load(int? auctionID)
        {
            // Starts as null and becomes non-null only when the id is positive, the response
            // status is a success and the body deserializes to an object. Every other outcome
            // leaves or resets it to null, and the single null check further down uses that to
            // choose the static fallback, so the fetch code never builds any UI itself.
            TermsAndConditionsObject termsAndCondtions = null;

            // if the auction id is provided
            if (auctionID != null && auctionID > 0)
            {
                // send the request
                var response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Auctions_Policy.Replace("{{auctionID}}", auctionID.Value.ToString()));

                // if successful
                if (response.IsSuccessStatusCode)
                {
                    // read the response body
                    var responseJSON = await response.Content.ReadAsStringAsync();

                    // parse any json
                    try
                    {
                        // The request URL is the common API base plus the auction-policy endpoint,
                        // with the {{auctionID}} placeholder replaced by the id's decimal text;
                        // with id 42, every occurrence of that placeholder becomes 42. A body that
                        // is the JSON literal null deserializes to null, which also selects the
                        // static text. Values read from the object are used as-is later, and
                        // string concatenation there turns a null title or name into just the
                        // trailing newlines.
                        termsAndCondtions = JsonConvert.DeserializeObject<TermsAndConditionsObject>(responseJSON);
                    }
                    catch (JsonReaderException)
                    {
                        // A body that is not well-formed JSON raises JsonReaderException; catching
                        // it and resetting to null routes the page to the static text instead of
                        // leaving it blank. The assignment is explicit even though the variable is
                        // still null at this point, so the fallback decision reads the same in
                        // every failure branch.
                        termsAndCondtions = null;
                    }

                }
                else
                {
                   // Any status outside the success range, for example 404 or 500, skips reading
                   // the body altogether and falls through to the static layout, exactly as if no
                   // auction id had been given.
                   termsAndCondtions = null;
                }
            }

            // if terms and conditions object is set
            if (termsAndCondtions != null)
            {

                // Auction-specific view: a scroll view holding a stack with 30 units of padding on
                // every side and a single label, so long terms text scrolls instead of being
                // clipped. Using one label keeps the heading, the names and the terms flowing as
                // one wrapped block. The title and auctioneer values follow their bold captions
                // directly, with no separator added by this code. One newline ends the title line
                // and two newlines after the auctioneer name leave a blank line before the terms
                // text.
                Content = new ScrollView
                {
                    Content = new StackLayout
                    {
                        Padding = new Thickness(30),
                        Children =
                        {
                            new Label
                            {
                                // FormattedText with spans lets the bold captions and plain values
                                // share one label while carrying different font attributes. Each
                                // span sets TextColor to black on its own, because spans here do
                                // not take a colour from a label-level setting. The spans are
                                // rendered in the order listed, so reordering them reorders the
                                // visible text.
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        new Span
                                        {
                                            // Caption spans, bold, alternate with value spans,
                                            // plain: caption, title, caption, auctioneer name,
                                            // then the terms body. Changing a caption only means
                                            // editing its literal, while the values always come
                                            // from the deserialized object.
                                            Text = "Auction:", FontAttributes = FontAttributes.Bold, TextColor = Color.Black
                                        },
                                        new Span
                                        {
                                            Text = termsAndCondtions.auctionTitle + "\n", TextColor = Color.Black
                                        },
                                        new Span
                                        {
                                            Text = "Auctioneer:", FontAttributes = FontAttributes.Bold, TextColor = Color.Black
                                        },
                                        new Span
                                        {
                                            Text = termsAndCondtions.auctioneerName + "\n\n", TextColor = Color.Black
                                        },
                                        new Span
                                        {
                                            Text = termsAndCondtions.auctionTerms, TextColor = Color.Black
                                        }
                                        
                                    }
                                }
                            }
                        }
                    }
                };
            }
            else
            {
                // Static fallback view, used when no auction object is available. It has the same
                // scroll view and 30-unit padded stack as the auction view, but holds a long
                // series of separate labels. Section headings are bold with Thickness(0,5),
                // meaning no horizontal margin and 5 above and below, and body paragraphs have no
                // margin. Text size is chosen per label from Device.RuntimePlatform: 13 on iOS and
                // 14 elsewhere for body text and headings, 15 or 16 for the opening title and the
                // terms-of-service heading. Every label also uses Constants.FontFamily and start
                // alignment, except the centred title.
                Content = new ScrollView
                {
                    Content = new StackLayout
                    {
                        Padding = new Thickness(30),
                        Children =
                        {
                            new Label
                            {
                                // Opening title label, the only one centred, both in its text
                                // alignment and in its own position in the stack.
                                // Thickness(0,10,0,20) is read as left, top, right, bottom, so it
                                // adds 10 units above and 20 below to separate the title from the
                                // first heading. Its size of 15 on iOS and 16 elsewhere makes it
                                // one step larger than the body labels, which use 13 and 14.
                                Text = "Privacy Policy",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 15 : 16,
                                FontFamily = Constants.FontFamily,
                                Margin = new Thickness(0,10,0,20),
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.Center
                            },
                            new Label
                            {
                                Text = "Your guarantee of safety online.",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "In the ongoing operation of our brightgate.example, brightgate-sales.example, brightgate-hub.example and brightgate-bids.example websites and its country specific URLs (hereinafter referred to as “platforms”) Brightgate Holdings (hereinafter referred to as “Brightgate”) collects and, in some cases, discloses information about our Users. This Privacy Policy describes where and what we collect and how we use your information. Moreover, some of your personally identifiable information is disclosed to and may be used by third parties.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Where does Brightgate collect information?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "We collect information from many areas on our platforms. These include when you register with any or all of the platforms in order to participate in our services, submit a form or e-mail requesting information from one of the listed dealers, galleries, or auction houses and whenever you subscribe to our Newsletter, enter a competition, complete a questionnaire, leave comments in the Feedback or Contact sections which are available throughout the platforms.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "What information does Brightgate collect?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "The types of personal information we may gather among the different areas of the platforms may include the following: your name, contact name, billing address, shipping address, phone number, fax number, e-mail address, relevant password, User ID, credit card information.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Log Files",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "We also automatically track certain information about you just in the course of using our platforms. This information includes the URL that you just came from and the URL you go to next, the browser you are using and your IP address. This information is gathered for system administration and to report aggregate information to our advertisers. It is common practice for most websites to collect this information automatically. We do not gather personally identifiable information from this type of user tracking.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Cookies",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "As part of providing our services, Brightgate uses cookies to store and sometimes track information about you. A cookie is a small amount of data that is sent to your browser from a Web server and stored on your computer's hard drive. Brightgate uses cookies with regards to the following areas: Registration and MyAccount. No personally identifiable information is tied to our use of cookies.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "How does Brightgate use your information?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "In areas that require you to submit personal information such as our registration form, this is to allow you to participate in certain offerings such as online bidding services. For a full account of the use of personally identifying information, please see the sections below: 'Who does Brightgate disclose your information to?' and the section 'Brightgate only discloses personal information in limited circumstances as outlined in the following sections.'",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Cookies are used to measure certain traffic patterns, such as which area of brightgate.example you have visited, and your visiting patterns in the aggregate.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Your information is important for Brightgate for internal purposes. It helps us analyze, improve and tailor our platforms to meet your needs. More specifically, Brightgate may use your information to analyze site usage, to help in developing our marketing and public relations, and to improve the site's content, commercial offerings, layout and usability. If we reveal any user information for marketing or PR purposes, it is only in aggregate form and no personally identifying information that could be specifically tied to an individual is ever revealed in these circumstances.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Who does Brightgate disclose your information to?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "We do not sell or rent any personally identifiable information about our users to any third party. For the purpose of advertising, visitor and user information is aggregated for reporting to advertisers and prospective partners. However, in these situations, we never disclose to these entities any information that could be used to personally identify you, such as your name, address, User ID, password, and credit card number.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Brightgate only discloses personal information in limited circumstances as outlined in the following sections:",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "(i)Live Auctions",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontAttributes = FontAttributes.Bold,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Brightgate’s core business model is to provide you with live bidding access technology on auction house sales. From the platforms, we provide a link to an auction house catalog for you to register to bid, sign up for the sale of your choice, and place live or absentee bids. Registration on our platforms is necessary to perform certain functions and participate in a live auction bidding process and we may collect or track any user information as described above. However, all customer service related enquiries are handled by the brightgate.example customer services team at support@brightgate.example whereby personally identifying information such as your email address may be disclosed by yourselves in order to answer your enquiry. The auction houses participating in Live Auctions will only receive personal identifying information in the following circumstances: (1) to complete a sale if you are the winning bidder on a lot; (2) if the auction house has requested ahead of time and you have agreed to register with them prior to a live sale. Such personally identifying information could include your name, email address, home address, phone number, fax number and credit card information.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "(ii)Absentee Bidding on Auction Catalogs",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontAttributes = FontAttributes.Bold,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "We have designed absentee bidding on Auction Catalogs so that no personal identifying information is displayed online or is accessible to the general public. In absentee bidding, your bids are not disclosed as it is a 'closed bidding' system.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "The only time any personal identifiable information is released is when you submit an absentee bid on an item in an auction house sale. Such personally identifying information could include your name, email address, home address, phone number, fax number, credit card information, bid amount and lot number.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "We never disclose your password and you may not disclose your password to any third parties or share it with any third parties without risking compromise of your User identity.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Disclaimer",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Except as described in the areas listed above, Brightgate will only disclose personal information when required by law or in the good-faith belief that such action is necessary in order to conform to the edicts of the law or comply with a legal process served on our Web site.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "When and how does Brightgate contact Users?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "We will contact you by email (and in rare circumstances by phone or fax) in the following circumstances: (1) To confirm your registration on our site, (2) to confirm any bids you place, (3) if you are the winner of a competition on brightgate.example, (4) if a problem arises with your account, (5) we may contact you from time to time to ask for specific feedback on the site, and (6) in response to a direct enquiry or suggestion from you. Brightgate may use your e-mail address and, where applicable, your mailing address, to contact you regarding administrative notices from time to time.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "What is Brightgate's policy on Direct Mailings?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "We will use your information for a direct mailing only if you expressly give us prior permission, which will be indicated to you. If you decide you no longer want to receive such mailings, you can remove yourself by sending an e-mail to support@brightgate.example.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Where can you change or update your information on the site?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Registered Users may change their information in the following instances: If you need to change your password for any reason, please email support@brightgate.example including 'Forgot Password' in the subject line. If you need to update or change your registration information, please send a request to support@brightgate.example or alternatively login to our 'MyAccount' section where you will find an area to upgrade your registration.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Platform Security",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Security is of upmost importance to Brightgate. In order to demonstrate our commitment to security of your personal information we strictly limit access to any information of a private or personal nature received in the company through use of passwords and Usernames.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Your Registration Information is password-protected so that only you have access to this personal information. We recommend that you do not divulge your password to anyone. We will never ask you for your password in an unsolicited phone call or in an unsolicited email.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "IP addresses are not linked to any personally identified information. Please note that we use credit card information only to verify your account when you register with brightgate.example. It is sent over our secure server using SSL Technology, industry-wide encryption software.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "How can you be responsible for your information?",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "This privacy policy only covers Brightgate's use and disclosure of information that Brightgate collects from you. Please be aware, Brightgate’s clients and third-party Internet sites that are accessible through our platforms have independent privacy and data collection practices. Brightgate specifically disclaims any responsibility or liability for these independent policies or actions. Moreover, any personal information disclosed online between users in areas such as communities, e-mail, and forums, can be collected and used by others. Be aware, if you post personal information online that is accessible to the public, you may receive unsolicited messages from other parties in return.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Terms Of Service",
                                FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness(0,5),
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 15 : 16,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "Brightgate Holdings, brightgate.example, brightgate-sales.example, brightgate-hub.example, brightgate-bids.example, subsidiary brands, afiliate platforms and its country specific URLs (hereinafter referred to as “Brightgate”) SOFTWARE AND SERVICES AGREEMENT: THIS AGREEMENT (THE 'AGREEMENT') IS A LEGAL AGREEMENT BETWEEN YOU (EITHER AN INDIVIDUAL OR AN ENTITY) AND BRIGHTGATE REGARDING THE USE OF its SOFTWARE AND/OR SERVICES. BEFORE YOU CLICK ON THE 'I AGREE' BUTTON BELOW THIS AGREEMENT, CAREFULLY READ THE TERMS AND CONDITIONS OF THIS AGREEMENT. BY CLICKING ON THE 'I AGREE' BUTTON, YOU ARE CONSENTING TO BE BOUND BY AND ARE BECOMING A PARTY TO THIS AGREEMENT. IF YOU DO NOT AGREE TO BE BOUND BY ALL OF THE TERMS AND CONDITIONS OF THIS AGREEMENT, CLICK THE 'I DISAGREE' BUTTON.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "General: Who am I contracting with? I agree that the Brightgate Site is a website and a mere conduit for offers and acceptance to be exchanged in relation to auctions of products posted for sale or for auction on the Brightgate Site ('Product(s)'). When making an offer to purchase a Product or Products which is accepted, I agree that Brightgate will not be a party to that agreement and will have no responsibility whatsoever for performance of the sale or delivery of the Product or Product(s) upon payment. I further agree that, when making an offer to purchase a Product or Products, I will enter into a contract of purchase with the person identified as the 'Seller' on the Brightgate Site and on the terms set out on the Brightgate Site for payment, delivery and other material issues. Who is Responsible for Product Descriptions and Warranties? The Brightgate Site enables individuals, companies and professional auctioneers to list Products for sale. It is those persons who prepare the product descriptions which appear on the site and it is those persons who are responsible for the accuracy of the descriptions and for all contractual and other warranties made with respect to the product sold. I agree and fully understand that Brightgate will not be responsible or liable to me for any of the factual and other content of the information posted on the Brightgate Site. If I have any complaint or claim to make in relation to the purchase of a Product on the Brightgate Site, I can only make it against the person identified as the 'Seller' on the Site. The Following are the terms of my agreement with Brightgate with respect to my use of the Brightgate Site as a 'Buyer': DEFINITIONS: 'Live Auction' means an auction wherein remote users can bid either through absentee bids or real time bids through the internet using Brightgate technology on items being auctioned on the floor of an auction house or in another such live event. 'Seller' means an auction house, company or individual listing product for sale through Brightgate or Brightgate Services. 'Buyer' means an auction house, company or individual (you) purchasing product posted for sale through Brightgate or Brightgate Services.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "1. Brightgate is Only a Venue. The Buyer hereby agrees and acknowledges that (i) Brightgate has no control over the Buyers or Sellers, their identities, the quality or accuracy of products being offered by the Seller or the ability of the Buyer to complete any transaction; (ii) Brightgate facilitates online participation in live auctions but is not a party to any actual transaction between the Buyers and Sellers; and (iii) Brightgate does not control whether an item is actually sold and to which bidder an item is sold.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "2. Services. The Buyer agrees and acknowledges that (i) Brightgate is not a certified Auction House and therefore does not conduct the Live Auctions (ii) Brightgate is solely a passive conduit to facilitate the live auctions and communication between the buyers and Sellers and that (iii) Brightgate reserves the right in its sole discretion to change some or all of its services at any time.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "3. No Guarantee. Brightgate does not guarantee or covenant the accuracy of the product description or that the images used to illustrate products are correct or do not violate trademarks or copyrights. Brightgate does not guarantee or covenant that the Live Auction technology, the Brightgate site or any related services will meet your requirements or be uninterrupted or error-free. Brightgate does not guarantee real-time performance of any service or that it will execute all online or absentee bids. BRIGHTGATE HAS NOT UNDERTAKEN ANY REVIEW OR DUE DILIGENCE WITH RESPECT TO THE INFORMATION CONTAINED ON THE BRIGHTGATE SITE AND PROVIDES NO GUARANTEES, COVENANTS, REPRESENTATIONS OR WARRANTIES WITH RESPECT TO THE SAID INFORMATION AND ITS ACCURACY OR WITH RESPECT TO THE INTEGRITY OR SOLVENCY OF THE 'SELLERS' WHO POST PROPERTY FOR SALE THROUGH THE BRIGHTGATE SITE.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "4. NO WARRANTIES. YOU AS BUYER AGREE THAT BRIGHTGATE IS NOT PROVIDING ANY WARRANTY, COVENANT OR REPRESENTATION WITH RESPECT TO THE PRODUCTS SOLD OR AUCTIONED THROUGH THE BRIGHTGATE SITE AND THAT ALL SUCH WARRANTIES, COVENANTS AND REPRESENTATIONS ARE PROVIDED BY THE 'SELLER' IDENTIFIED IN THE SITE. WITHOUT LIMITING THE GENERALITY OF THE FOREGOING, ONLY THE 'SELLER' CAN PROVIDE YOU WITH WARRANTIES OF TITLE, NON-INFRINGEMENT, MERCHANTABILITY OR FITNESS FOR A PARTICULAR PURPOSE. YOU HEREBY ACKNOWLEDGE AS BUYER THAT THE BRIGHTGATE SOFTWARE, THE DATA ENTERED INTO THE SOFTWARE, THE SELLER’S AUCTION INFORMATION, OR ANY OF THE BRIGHTGATE SERVICES TO BE PROVIDED MAY BE INCORRECT, OR MAY BE PUBLICLY AVAILABLE, OR MAY NOT BE OR BECOME AVAILABLE DUE TO ANY NUMBER OF FACTORS INCLUDING WITHOUT LIMITATION PERIODIC SYSTEM MAINTENANCE, SCHEDULED OR UNSCHEDULED, ACTS OF GOD, TECHNICAL FAILURE OF THE SOFTWARE, ERRORS AND OMISSIONS MADE IN UPLOADING AUCTION DATA, FAILURE OF TELECOMMUNICATIONS INFRASTRUCTURE, OR DELAY OR DISRUPTION ATTRIBUTABLE TO VIRUSES, DENIAL OF SERVICE ATTACKS, INCREASED OR FLUCTUATING DEMAND, POWER FAILURES, SYSTEM OR SERVER FAILURE, THE TURN OF THE MILLENNIUM, TRAVEL DELAYS, INTERNET FAILURE, HACKERS, AND ACTIONS AND OMISSIONS OF THIRD PARTIES.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "6. Bidder Services. Brightgate offers Buyers the opportunity to participate online as bidders in live auctions run by professional auctioneers and to compete with other online bidders and traditional on-site bidders ('Bidder Services'). Brightgate reserves the right, in our sole discretion, to add, delete or change some or all of our services at any time without notice.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "7. No Cost. Currently, use of Brightgate Bidder Services is free. Brightgate reserves the right, in our sole discretion and upon reasonable notice, to charge for Bidder Services in the future.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "8. General Eligibility for Bidder Services. Because Buyers using Bidder Services may enter into binding legal agreements to purchase goods or services being auctioned, you must be able to form a legally binding contract under applicable law to use Brightgate Bidder Services and software. As a result, and without limiting the generality of the foregoing, Brightgate's services are not available to minors.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "9. Eligibility for Specific Auctions. Sellers may have different standards for approving individual auction participants, you may be required to apply for and obtain approval to participate in a specific auction. Approved Buyers will receive a Bidder Number. Approval to participate in one auction does not guarantee approval to participate in any other auction. Brightgate and each Auction House reserve the right to refuse to approve any person applying to participate in any auction.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "10. Auction Dates and Times. Auction dates and times are set by the Seller and are subject to change without notice.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "11. By signing up for an individual auction with Brightgate Portal/ Brightgate, you agree to the terms and conditions set forth by the auction house you wish to bid with in addition to agreeing with the terms in this document.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "12. Bidder Information. Bidder Information includes any information you provide to us during the registration or bidding, in any public message area or through any email feature. You hereby represent and warrant that your Bidder Information: (a) is true and accurate; and (b) does not contain any viruses, Trojan horses, worms, time bombs, cancelbots or other computer programming routines which may damage, detrimentally interfere with, intercept or expropriate any system, data or personal information.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "13. Bids. By placing a successful bid, you are entering a binding agreement between yourself and the Seller. Bids for a particular item are subject to a minimum bid increment as posted. If you bid an amount below the minimum increment your bid will not be accepted. If you bid an amount between increments, Brightgate will automatically round your bid down to the nearest increment. Once accepted, bids may not be retracted or cancelled and, upon acceptance by the Seller, constitute a binding agreement between the Buyer and Seller. Bids for an item do not apply to subsequent offerings of identical or similar items. A bid that was unsuccessful may be reinstated if a problem arises with a higher bid. Bidders placing a winning bid through Bidder Services will be notified by e-mail. Reserve bid amounts are displayed at the discretion of the Seller.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "14. Taxes/ Buyer’s Premium/ Commissions. You are responsible for any taxes, buyer’s premium and commission charges applicable to the purchase of auctioned goods or services obtained through the use of Bidder Services.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "15. Auction Data. You hereby agree not to record, store, duplicate, reproduce, re-broadcast or otherwise exploit any data or audio/video content transmitted to you as part of Bidder Services during a live auction (collectively, 'Auction Data'). Brightgate owns all right title and interest in and to all Auction Data, including all intellectual property rights therein and thereto.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "16. Termination. Without limiting any other remedies, Brightgate reserves the right to terminate your use of Bidder Services at its sole discretion.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "17. Release. Because Brightgate is not a party to any actual transaction between bidders and Auction Houses, in the event that you have a dispute with one or more Auction Houses arising out of your use of Bidder Services, you hereby release Brightgate, the NAA, its agents, employees, officers and directors from any claims, demands and damages (whether direct or indirect) of any kind and nature, known and unknown, suspected and unsuspected, disclosed and undisclosed, arising out of or in any way connected with such disputes.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "18. No Agency. This Agreement does not give rise to any agency, partnership, joint venture, employee-employer or franchisor-franchisee relationship between yourself and Brightgate.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "19. Notices. Except as explicitly stated otherwise, any notices shall be given by email to the email address you provide to Brightgate during the registration process. Notice shall be deemed given 24 hours after email is sent, unless the sending party is notified that the email address is invalid.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "20. Governing Law and Language. This Agreement will be governed and construed in accordance with the laws of British Columbia and the laws of Canada applicable therein. All parties agree that any claim under this Agreement shall be brought in a court of competent jurisdiction in British Columbia.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "21. Assignment. You will not assign or transfer this Agreement, or any of its rights and obligations hereunder without Brightgate’s prior written consent.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            },
                            new Label
                            {
                                Text = "22. Contact Information. Should you have any questions concerning this Agreement, or if you desire to contact Brightgate for any reason, please call (555)-010-0123, Fax (555) 010 - 0199.",
                                FontSize = Device.RuntimePlatform.Equals("iOS") ? 13 : 14,
                                FontFamily = Constants.FontFamily,
                                HorizontalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.Start
                            }
                        }
                    }
                };
            }
        }
    }
}
