/*
 * Drives the app end to end against the fixture's in-process store. The facts cover the contact
 * forms to the auctioneer and to support, opened push notifications, the device token sent at
 * sign-in, and listing, deleting and adding payment cards. Each fact resets the host with
 * FormsHost.Init and returns to the session list. It then acts through taps and field text, waits
 * on page state or the alert count, and reads the store back under its Sync lock. Facts that sign
 * in or change the stored cards undo this in finally blocks, because the fixture is shared by the
 * whole "app" collection.
 */
using System.Collections.Generic;
using System.Linq;
using caldaZo.AndroidApp;
using caldaZo.ApiServer;
using caldaZo.Common;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.pages;
using caldaZo.Stubs;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xunit;

namespace caldaZo.Tests
{
    /// <summary>
    /// Payment settings and add card, contact the auctioneer, technical support, push
    /// notifications opened and the device token stored at sign-in.
    /// </summary>
    [Collection("app")]
    public class PaymentsContactTests
    {
        /// <summary>
        /// The shared fixture. Its Store holds the questions, sessions, items, users, cards and
        /// devices that the facts inspect after the app acts.
        /// </summary>
        readonly AppFixture app;
        public PaymentsContactTests(AppFixture app) { this.app = app; }

        /// <summary>A fresh session list, its version check done, as after the app's start.</summary>
        static void Fresh()
        {
            // The wait blocks until MaintenanceMode is set by the version check, so each fact
            // starts from the same settled session list.
            Ui.Main.NavigateTo(typeof(caldaZo.SessionListPage));
            Ui.WaitFor(() => App.MaintenanceMode != null, "the version check");
        }

        /// <summary>
        /// Entries are found by placeholder. First throws when no entry matches, which fails the
        /// test at once.
        /// </summary>
        static Entry Field(Page page, string placeholder) => Ui.All<Entry>(page).First(e => e.Placeholder == placeholder);

        /// <summary>
        /// The contact forms are expected to hold one Editor, the message box, so the first one is
        /// taken.
        /// </summary>
        static Editor Message(Page page) => Ui.All<Editor>(page).First();

        /// <summary>Fills the contact form (name, phone, email, message) with what is given.</summary>
        static void FillContact(Page page, string name, string phone, string email, string message)
        {
            Field(page, "Full Name").Text = name;
            // The support page and the auctioneer page label phone and email differently, so the
            // placeholder is chosen by page type.
            Field(page, page is ContactUsPage ? "Contact Phone" : "Your Phone").Text = phone;
            Field(page, page is ContactUsPage ? "Contact Email" : "Email").Text = email;
            Message(page).Text = message;
        }

        /// <summary>Taps Send Message; returns the alert that answers it.</summary>
        static string Send(Page page)
        {
            // Counting alerts before the tap lets the wait tell this answer's alert apart from
            // earlier ones.
            int alerts = FormsHost.Alerts.Count;
            var button = Ui.Button(page, "Send Message");
            button.SendClicked();
            // Two conditions are awaited, a new alert and the button enabled again, so the next
            // step runs only after the page has finished handling the send.
            Ui.WaitFor(() => FormsHost.Alerts.Count > alerts && button.IsEnabled, "the answer");
            return Ui.LastAlert;
        }

        [Fact]
        public void ContactAuctioneerFromTheAuctioneerPageStoresTheQuestion()
        {
            FormsHost.Init();
            Fresh();
            // Setting the menu list's SelectedItem stands in for a user's tap on the Auctioneer
            // entry.
            App.MasterPage.GeneralListView.SelectedItem = App.MasterPageAuctionList.First(i => i.TargetType == typeof(AuctioneerPage));
            Ui.WaitFor(() => Ui.Current<AuctioneerPage>() != null && Ui.All<Button>(Ui.Top).Any(b => b.Text == "Contact Auctioneer"), "the auctioneer page");
            Ui.Button(Ui.Top, "Contact Auctioneer").SendClicked();
            Ui.WaitFor(() => Ui.Current<ContactAuctioneerPage>() != null, "the contact page");
            var page = Ui.Top;
            Assert.Contains("Northern Lights Auctions", Ui.Text(page));

            // The name is padded with spaces. The stored question below holds it without them.
            FillContact(page, " Carol Diaz ", "416-555-0199", "carol@example.com", "Is lot 3 signed?");
            Assert.StartsWith("Success:", Send(page));
            // A successful send takes the app back to the page it came from.
            Ui.WaitFor(() => Ui.Current<AuctioneerPage>() != null, "back on the auctioneer page");

            lock (app.Store.Sync)
            {
                var q = app.Store.Questions.Last();
                // A question sent from the auctioneer page is addressed to the auctioneer, with
                // AuctioneerID 1.
                Assert.Equal(("auctioneer", "Carol Diaz", "carol@example.com", "Is lot 3 signed?", 1), (q.To, q.Name, q.Email, q.Message, q.AuctioneerID));
                Assert.Null(q.AuctionID);
                Assert.Null(q.RegistrantID);
            }
            Ui.Main.NavigateTo(typeof(caldaZo.SessionListPage));
        }

        [Fact]
        public void ContactAuctioneerFromASessionCarriesTheSession()
        {
            FormsHost.Init();
            Fresh();
            var session = new AuctionSessionPublicMinimal();
            lock (app.Store.Sync)
            {
                // The session chosen is neither concluded nor has its items hidden, and its state
                // is copied from the store so the page shows it as the server would.
                var s = app.Store.Sessions.First(x => !app.Store.IsConcluded(x) && !app.Store.ItemsHidden(x));
                session.SessionID = s.SessionID;
                session.AuctionID = s.AuctionID;
                session.SessionTitle = s.Title;
                session.BiddingState = app.Store.SessionState(s);
            }
            // The minimal session object is the navigation parameter. It carries the IDs, title
            // and bidding state the page starts from.
            Ui.Main.NavigateTo(typeof(caldaZo.SessionItemListPage), session);
            // The session's details sit in the item list's header.
            Ui.WaitFor(() => Ui.Current<caldaZo.SessionItemListPage>() != null && Ui.All<ListView>(Ui.Top).Any(l => l.Header is Element), "the session page");
            var header = (Element)Ui.All<ListView>(Ui.Top).First().Header;
            // The contact icon is found by its image file. Its tap command runs before Contact
            // Auctioneer is tapped, as a user taps the icon first.
            var icon = Ui.All<Image>(header).First(i => i.Source is FileImageSource f && f.File == "contact_icon.png");
            ((TapGestureRecognizer)icon.GestureRecognizers[0]).Command.Execute(null);
            Ui.Button(header, "Contact Auctioneer").SendClicked();
            Ui.WaitFor(() => Ui.Current<ContactAuctioneerPage>() != null, "the contact page");

            FillContact(Ui.Top, "Carol Diaz", "416-555-0199", "carol@example.com", "When is pickup?");
            Assert.StartsWith("Success:", Send(Ui.Top));
            Ui.WaitFor(() => Ui.Current<caldaZo.SessionItemListPage>() != null, "back on the session page");
            lock (app.Store.Sync)
            {
                var q = app.Store.Questions.Last();
                // Null IDs are turned into 0, so a missing auction or session fails the comparison
                // instead of throwing. The session's auction and session IDs travel with the
                // question, and no item is set.
                Assert.Equal(("When is pickup?", session.AuctionID, session.SessionID), (q.Message, q.AuctionID ?? 0, q.SessionID ?? 0));
                Assert.Null(q.ItemID);
            }
            Ui.Main.NavigateTo(typeof(caldaZo.SessionListPage));
        }

        [Fact]
        public void TechnicalSupportFromTheMenuStoresTheQuestionAndClearsTheForm()
        {
            FormsHost.Init();
            Fresh();
            // Technical support is reached from the About menu list, not the auction list.
            App.MasterPage.AboutListView.SelectedItem = App.MasterPageAboutList.First(i => i.TargetType == typeof(ContactUsPage));
            Ui.WaitFor(() => Ui.Current<ContactUsPage>() != null, "the contact us page");
            var page = Ui.Top;
            Assert.Contains("1-555-010-0123", Ui.Text(page));

            FillContact(page, "Dan Ng", "555-0100", "dan@example.com", "The app shows the wrong time.");
            Assert.StartsWith("Success:", Send(page));
            // On success this page stays open and empties its fields, unlike the auctioneer form,
            // which navigates back.
            Ui.WaitFor(() => Field(page, "Full Name").Text == "", "the form cleared");
            lock (app.Store.Sync)
            {
                var q = app.Store.Questions.Last();
                // Support questions are stored with To set to "support" and keep the phone number.
                Assert.Equal(("support", "Dan Ng", "555-0100", "The app shows the wrong time."), (q.To, q.Name, q.Phone, q.Message));
            }
            Ui.Main.NavigateTo(typeof(caldaZo.SessionListPage));
        }

        [Fact]
        public void QuestionsWithMissingFieldsOrABadEmailAreRefused()
        {
            FormsHost.Init();
            Fresh();
            App.MasterPage.AboutListView.SelectedItem = App.MasterPageAboutList.First(i => i.TargetType == typeof(ContactUsPage));
            Ui.WaitFor(() => Ui.Current<ContactUsPage>() != null, "the contact us page");
            var page = Ui.Top;
            int stored;
            // The count taken before the attempts lets the last check show that neither refused
            // form stored anything.
            lock (app.Store.Sync) stored = app.Store.Questions.Count;

            // The page refuses empty fields itself, naming each one.
            FillContact(page, "Dan Ng", "  ", "", "Hello");
            // A phone of only spaces counts as empty. Each missing field adds its own line ending
            // in a newline, and fields that are filled add nothing.
            Assert.Equal("Error: Phone required.\nEmail required.\n", Send(page));

            // The server refuses an email that is not one.
            FillContact(page, "Dan Ng", "555-0100", "dan.example.com", "Hello");
            // This refusal comes from the server after the page's own checks pass, and it arrives
            // as a single line with no trailing newline.
            Assert.Equal("Error: Email is invalid.", Send(page));
            // After a refusal, the typed email stays in the field.
            Assert.Equal("dan.example.com", Field(page, "Contact Email").Text);

            lock (app.Store.Sync) Assert.Equal(stored, app.Store.Questions.Count);
            Ui.Main.NavigateTo(typeof(caldaZo.SessionListPage));
        }

        [Fact]
        public void OpenedNotificationOpensTheItemOrTheSession()
        {
            FormsHost.Init();
            Fresh();
            int itemID; string itemTitle; int sessionID; string sessionTitle;
            lock (app.Store.Sync)
            {
                // An open item and a session other than the item's own are chosen, so each
                // notification leads to a different page.
                var item = app.Store.Items.First(i => app.Store.IsOpen(i));
                (itemID, itemTitle) = (item.ItemID, item.Title);
                var s = app.Store.Sessions.First(x => x.SessionID != item.SessionID);
                (sessionID, sessionTitle) = (s.SessionID, s.Title);
            }

            // The item ID is sent as text and the session ID below as a number. The app accepts
            // both forms.
            FirebasePushNotificationManager.RaiseNotificationOpened(new Dictionary<string, object> { { "ItemID", itemID.ToString() } });
            Ui.WaitFor(() => Ui.Current<ItemPage>() != null && Ui.Top.Title == itemTitle, "the item page");
            // MainActivity.Shown records what the app logged or showed. The opened payload is
            // recorded together with the item's ID.
            Assert.Contains(MainActivity.Shown, l => l.Contains("Push Notification Opened") && l.Contains(itemID.ToString()));

            FirebasePushNotificationManager.RaiseNotificationOpened(new Dictionary<string, object> { { "SessionID", sessionID } });
            Ui.WaitFor(() => Ui.Current<caldaZo.SessionItemListPage>() != null && Ui.Top.Title == sessionTitle, "the session page");

            // A payload that names neither, or an ID that is not a number, leaves the page as it is.
            var shown = Ui.Top;
            FirebasePushNotificationManager.RaiseNotificationOpened(new Dictionary<string, object> { { "Title", "Hello" } });
            FirebasePushNotificationManager.RaiseNotificationOpened(new Dictionary<string, object> { { "ItemID", "abc" } });
            // Settle lets pending work finish, so any navigation the two bad payloads caused would
            // have happened before the comparison.
            Ui.Settle();
            // Comparing the same page instance shows that nothing navigated, not merely that the
            // page type is unchanged.
            Assert.Same(shown, Ui.Top);
            Ui.Main.NavigateTo(typeof(caldaZo.SessionListPage));
        }

        [Fact]
        public void RefreshedPushTokenIsStoredForTheUserAtSignIn()
        {
            FormsHost.Init();
            Fresh();
            // Raises a token refresh as the push service would. The app keeps the token in
            // FirebaseToken until a sign-in sends it.
            FirebasePushNotificationManager.RaiseTokenRefresh("push-token-bob");
            Assert.Equal("push-token-bob", App.FirebaseToken);

            Accounts.SignIn("bob", "Bob-Pass2");
            try
            {
                // The app clears FirebaseToken once the token has been sent, so an empty string
                // marks the upload as done.
                Ui.WaitFor(() => App.FirebaseToken == "", "the token sent");
                lock (app.Store.Sync)
                    Assert.Contains(app.Store.Devices, d => d.Token == "push-token-bob" && d.RegistrantID == 2 && !string.IsNullOrEmpty(d.Name));
            }
            finally
            {
                // Signing out in finally makes later facts start signed out, even when an
                // assertion fails.
                Accounts.SignOut();
            }
        }

        /// <summary>The card's block on the payment settings page: the layout holding its number.</summary>
        static StackLayout CardBlock(Page page, string maskedNumber) =>
            Ui.All<StackLayout>(page).Last(l => l.Children.OfType<Entry>().Any(e => e.Text == maskedNumber));

        [Fact]
        public void PaymentSettingsListsTheCardsAndDeletesOne()
        {
            FormsHost.Init();
            Fresh();
            List<Card> before;
            lock (app.Store.Sync)
            {
                // A copy of the cards lets the finally block restore the store after the add and
                // the delete below.
                before = app.Store.Cards.ToList();
                // The assert expects AddCard to return null, and the card is then listed, so null
                // marks acceptance here.
                Assert.Null(app.Store.AddCard(app.Store.Users.First(u => u.Username == "bob"), new Card
                {
                    CreditCardNumber = "4012888888881881", FullName = "Bob Kowalski", ExpiryMonth = 3, ExpiryYear = 2031,
                    Address = "88 Grand River Avenue", City = "Detroit", PostalCode = "48201", Province = "Michigan", Country = "United States",
                }));
            }
            Accounts.SignIn("bob", "Bob-Pass2");
            try
            {
                Accounts.SelectMenu(typeof(PaymentSettingsPage));
                // Waiting for the newly added card's masked number ensures the list has finished
                // loading.
                Ui.WaitFor(() => Ui.Current<PaymentSettingsPage>() != null && Ui.Text(Ui.Top).Contains("XXXX-XXXX-XXXX-1881"), "the cards");
                var page = Ui.Top;
                var text = Ui.Text(page);
                // The account's card already in the store, ending in 4444, is listed with its type
                // and its expiry as month/year.
                Assert.Contains("XXXX-XXXX-XXXX-4444", text);
                Assert.Contains("MasterCard", text);
                Assert.Contains("12/2030", text);
                Assert.Contains("Visa", text);

                // Cancel keeps the card; confirming deletes it and the list reloads without it.
                FormsHost.NextAlertAnswer.Enqueue(false);
                // The false queued above answers the delete confirmation with Cancel.
                int alerts = FormsHost.Alerts.Count;
                Ui.Button(CardBlock(page, "XXXX-XXXX-XXXX-4444"), "Delete").SendClicked();
                Ui.WaitFor(() => FormsHost.Alerts.Count > alerts, "the confirmation");
                // Settle lets any work from the answered confirmation finish before the cards are
                // counted.
                Ui.Settle();
                // Two cards remain for RegistrantID 2: the one added above and the 4444 card.
                lock (app.Store.Sync) Assert.Equal(2, app.Store.Cards.Count(c => c.RegistrantID == 2));

                // No answer is queued this time, and the delete goes through, as the wait that
                // follows shows.
                Ui.Button(CardBlock(page, "XXXX-XXXX-XXXX-4444"), "Delete").SendClicked();
                // The wait requires both the toast as the last shown line and the reloaded list
                // without the card.
                Ui.WaitFor(() => MainActivity.Shown.Last() == "[toast] Credit Card Deleted" && !Ui.Text(page).Contains("XXXX-XXXX-XXXX-4444"), "the card deleted");
                Assert.Contains("XXXX-XXXX-XXXX-1881", Ui.Text(page));
                lock (app.Store.Sync) Assert.Equal(new[] { "4012888888881881" }, app.Store.Cards.Where(c => c.RegistrantID == 2).Select(c => c.CreditCardNumber));
            }
            finally
            {
                // Restores the exact card list from before, dropping the added card and bringing
                // back the deleted one.
                lock (app.Store.Sync) { app.Store.Cards.Clear(); app.Store.Cards.AddRange(before); }
                Accounts.SignOut();
            }
        }

        /// <summary>Signed in as alice, without cards: Payment Settings, then Add Credit Card; returns the form.</summary>
        Page OpenAddCard()
        {
            Fresh();
            // Removing RegistrantID 1's cards produces the empty list the wait below looks for.
            lock (app.Store.Sync) app.Store.Cards.RemoveAll(c => c.RegistrantID == 1);
            Accounts.SignIn("alice", "Alice-Pass1");
            Accounts.SelectMenu(typeof(PaymentSettingsPage));
            Ui.WaitFor(() => Ui.Current<PaymentSettingsPage>() != null && Ui.Text(Ui.Top).Contains("No Credit Cards Found"), "no cards");
            Ui.Button(Ui.Top, "Add Credit Card").SendClicked();
            Ui.WaitFor(() => Ui.Current<caldaZo.Common.pages.account.AddCardPage>() != null && Ui.All<Button>(Ui.Top).Any(b => b.Text == "Add Credit Card"), "the card form");
            var page = Ui.Top;
            // The billing address: Canada, Ontario (the account's may already be filled in).
            var country = Ui.All<Picker>(page).First(p => p.Title == "Billing Country");
            // IndexOf gives -1 when the name is missing, which leaves the picker with no selection
            // rather than failing here.
            country.SelectedIndex = country.Items.IndexOf("Canada");
            var province = Ui.All<Picker>(page).First(p => p.Title == "Select a Province/State");
            province.SelectedIndex = province.Items.IndexOf("Ontario");
            Field(page, "Billing Address").Text = "12 Elm Street";
            Field(page, "Billing City").Text = "Toronto";
            Field(page, "Billing Postal Code").Text = "M4W 1A1";
            return page;
        }

        /// <summary>Types the card as a user does (the masks format it) and taps Add Credit Card; returns the alert.</summary>
        static string SubmitCard(Page page, string number, string expiry, string cvv, string name)
        {
            // Setting Text runs the field's mask as typing would, grouping the card number and
            // putting a slash into the expiry.
            Field(page, "Card Number").Text = number;
            Field(page, "Expiry Date (MMYY)").Text = expiry;
            Field(page, "CVV/CVC").Text = cvv;
            Field(page, "Full Name").Text = name;
            int alerts = FormsHost.Alerts.Count;
            // The same alert-count and enabled-button wait as in Send separates this answer from
            // earlier ones.
            var button = Ui.Button(page, "Add Credit Card");
            button.SendClicked();
            Ui.WaitFor(() => FormsHost.Alerts.Count > alerts && button.IsEnabled, "the answer");
            return Ui.LastAlert;
        }

        [Fact]
        public void AddCardKeepsTheCardForTheUserAndListsIt()
        {
            FormsHost.Init();
            var page = OpenAddCard();
            try
            {
                Field(page, "Card Number").Text = "5105105105105100";
                // The mask splits the 16 digits into four groups of four.
                Assert.Equal("5105 1051 0510 5100", Field(page, "Card Number").Text);

                Assert.Equal("Success: Card Added Successfully.", SubmitCard(page, "5105105105105100", "0930", "123", "Alice Martin"));
                // The MMYY text 0930 is shown as 09/30 once the mask has run.
                Assert.Equal("09/30", Field(page, "Expiry Date (MMYY)").Text);
                Ui.WaitFor(() => Ui.Current<PaymentSettingsPage>() != null && Ui.Text(Ui.Top).Contains("XXXX-XXXX-XXXX-5100"), "the new card listed");
                // The list shows the month without its leading zero and the year in four digits:
                // 0930 becomes 9/2030.
                Assert.Contains("9/2030", Ui.Text(Ui.Top));
                lock (app.Store.Sync)
                {
                    var card = app.Store.Cards.Single(c => c.RegistrantID == 1);
                    // The stored card's type, here MasterCard, comes from its number, and it keeps
                    // the billing city, province and country chosen in OpenAddCard.
                    Assert.Equal(("MasterCard", "5105105105105100", 9, 2030, "Alice Martin", "Toronto", "Ontario", "Canada"),
                        (card.PaymentMethodName, card.CreditCardNumber, card.ExpiryMonth, card.ExpiryYear, card.FullName, card.City, card.Province, card.Country));
                }
            }
            finally
            {
                lock (app.Store.Sync) app.Store.Cards.RemoveAll(c => c.RegistrantID == 1);
                Accounts.SignOut();
            }
        }

        [Fact]
        public void CardsThatFailThePageOrTheServerChecksAreRefused()
        {
            FormsHost.Init();
            var page = OpenAddCard();
            try
            {
                // The page's own checks: missing fields, a month that is none, a year gone by.
                Field(page, "Billing City").Text = "";
                Assert.Equal("Error: Card Number required.\nExpiry Date required.\nCVV/CVC required.\nFull Name required.\nBilling city required.\n",
                    SubmitCard(page, "", "", "", ""));
                Field(page, "Billing City").Text = "Toronto";
                // Month 13 and year 20 both fail: the month must be 1 to 12, and the year may not
                // be before the current one.
                Assert.Equal("Error: Expiry Date - Invalid Month. Must be between 1 and 12.\nExpiry Date - Invalid Year. Must be greater than or equal to current year.\n",
                    SubmitCard(page, "4111111111111111", "1320", "123", "Alice Martin"));

                // The server's: a number of no known type, one that fails its check digit, a one-word name.
                Assert.Equal("Error: Unknown/Unsupported card type. Please check the number or use a different credit card.",
                    SubmitCard(page, "9111111111111111", "0930", "123", "Alice Martin"));
                // A Visa-prefixed number whose check digit fails gets the general "Credit card
                // required." message.
                Assert.Equal("Error: Credit card required.", SubmitCard(page, "4111111111111112", "0930", "123", "Alice Martin"));
                // A single-word full name is refused by the server even when the card itself
                // passes.
                Assert.Equal("Error: Full Name field must be two words.", SubmitCard(page, "4111111111111111", "0930", "123", "Alice"));

                // Every refusal leaves the same form instance on top.
                Assert.Same(page, Ui.Top);
                // No card was stored for RegistrantID 1 by any of the refused attempts.
                lock (app.Store.Sync) Assert.DoesNotContain(app.Store.Cards, c => c.RegistrantID == 1);
            }
            finally
            {
                Accounts.SignOut();
            }
        }
    }
}
