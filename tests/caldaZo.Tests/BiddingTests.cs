/*
 * Drives the running app through its pages as a signed-in user and checks both what the screens
 * show and what the API server's store holds afterwards. Each test makes its thread the main
 * thread, then signs in with SignedIn inside a using block, which snapshots the store's bidding
 * lists first and, on dispose, signs out and puts those lists back, so tests do not leave bids,
 * bookmarks, alerts, sign-ups or cards for one another. Helpers find views by their text, label,
 * icon file or bound item, and fire taps through buttons, gesture commands or the tapped effect.
 * Store reads and writes always go through the store's Sync lock, since the server handles the
 * app's requests on its own threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using caldaZo.AndroidApp;
using caldaZo.ApiServer;
using caldaZo.Common;
using caldaZo.Common.components.customrenderers;
using caldaZo.Common.components.elements;
using caldaZo.Common.components.views;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.pages;
using caldaZo.Common.pages.account;
using caldaZo.Stubs;
using DLToolkit.Forms.Controls;
using Xamarin.Forms;
using Xunit;

namespace caldaZo.Tests
{
    /// <summary>
    /// Getting approved for an auction, placing max bids, bookmarks, item alerts, and the user's
    /// auctions and items (winning, losing, won, lost).
    /// </summary>
    [Collection("app")]
    public class BiddingTests
    {
        /// <summary>
        /// The one fixture of the "app" collection, injected by xunit: every test here shares the
        /// same running app and the same server store.
        /// </summary>
        readonly AppFixture app;
        public BiddingTests(AppFixture app) { this.app = app; }

        /// <summary>
        /// Signs in and returns what puts the store's bidding state back as it was. The test's thread
        /// becomes the main thread first, so what a tap starts comes back to the main loop after each
        /// await, as on a phone, rather than running beside it.
        /// </summary>
        IDisposable SignedIn(string user, string password)
        {
            // The snapshot is taken before signing in, so whatever the sign-in or the test adds to
            // these lists is dropped on restore.
            Store s = app.Store;
            List<Bidder> bidders; List<MaxBid> bids; List<UserItem> bookmarks, alerts; List<SignUp> signUps; List<Card> cards;
            // ToList gives new lists holding the same elements, so later adds and removals in the
            // store leave the snapshot as it was.
            lock (s.Sync)
            {
                bidders = s.Bidders.ToList(); bids = s.MaxBids.ToList(); bookmarks = s.Bookmarks.ToList();
                alerts = s.ItemNotifications.ToList(); signUps = s.SignUps.ToList(); cards = s.Cards.ToList();
            }
            Accounts.SignIn(user, password);
            // The using block disposes this on the way out even when an assertion throws, so a
            // failed test still signs out and restores the lists.
            return new Restore(() =>
            {
                // Sign-out goes through the menu first, while the app still runs against the
                // store; the saved lists are put back only after the signed-out menu and session
                // list show.
                Accounts.SignOut();
                lock (s.Sync)
                {
                    // Whole list references are swapped back under the lock, so a request handled
                    // meanwhile sees either the old lists or the restored ones.
                    s.Bidders = bidders; s.MaxBids = bids; s.Bookmarks = bookmarks;
                    s.ItemNotifications = alerts; s.SignUps = signUps; s.Cards = cards;
                }
            });
        }

        /// <summary>
        /// Wraps a closure as IDisposable so SignedIn can hand its undo step to a using block.
        /// </summary>
        sealed class Restore : IDisposable
        {
            readonly Action undo;
            public Restore(Action undo) { this.undo = undo; }
            public void Dispose() => undo();
        }

        /// <summary>
        /// Looks the user up by username under the store's lock; First throws if no such user
        /// exists.
        /// </summary>
        User U(string name) { lock (app.Store.Sync) return app.Store.Users.First(u => u.Username == name); }

        /// <summary>
        /// Ui.Text joins the texts of every label, span, button and entry on the top page with
        /// newlines, so this is a substring match over the whole page.
        /// </summary>
        static bool Shows(string text) => Ui.Text(Ui.Top).Contains(text);

        /// <summary>
        /// The text searched for also names the wait, so a timeout says which text never appeared.
        /// </summary>
        static void WaitShows(string text) => Ui.WaitFor(() => Shows(text), text);

        /// <summary>Opens an item page as a link to it does, and waits until it has loaded.</summary>
        static ItemPage OpenItem(int itemID)
        {
            // Navigates directly with the item's ID and an empty string, as a link does, without
            // going through any list.
            Ui.Main.NavigateTo(typeof(ItemPage), itemID, "", null);
            // The item page may be on top before its data loads; "Lot Details" only shows once it
            // has, so both are required.
            Ui.WaitFor(() => Ui.Top is ItemPage && Shows("Lot Details"), "item " + itemID);
            return (ItemPage)Ui.Top;
        }

        /// <summary>
        /// Matches on the image file name; passing both file names of an icon finds it whatever
        /// state it shows, and First throws if none matches.
        /// </summary>
        static Image Icon(Element root, params string[] files) =>
            Ui.All<Image>(root).First(i => i.Source is FileImageSource f && files.Contains(f.File));

        /// <summary>
        /// Throws if the image's source is not a file source.
        /// </summary>
        static string FileOf(Image image) => ((FileImageSource)image.Source).File;

        /// <summary>A tap on an item page's icon (its tap gesture).</summary>
        static void TapIcon(Image image) => ((TapGestureRecognizer)image.GestureRecognizers[0]).Command.Execute(null);

        /// <summary>
        /// Cells in the lists take taps through the TappedEffect's command, not a gesture
        /// recognizer, so this is the list-cell counterpart of TapIcon.
        /// </summary>
        static void Tap(View view) => TappedEffect.GetCommand(view).Execute(null);

        /// <summary>Waits for a toast shown after the given count of lines.</summary>
        static void WaitToast(int before, string toast) =>
            Ui.WaitFor(() => MainActivity.Shown.Skip(before).Contains("[toast] " + toast), toast);

        /// <summary>
        /// Keeps only elements bound to an item lister, which drops other elements of the same type
        /// in the page, such as those in list headers.
        /// </summary>
        static IEnumerable<T> Cells<T>(Element page) where T : Element => Ui.All<T>(page).Where(c => c.BindingContext is ItemListerPublic);

        /// <summary>
        /// Finds the row of one item; First throws when the item is not listed.
        /// </summary>
        static T Cell<T>(Element page, int itemID) where T : Element =>
            Cells<T>(page).First(c => ((ItemListerPublic)c.BindingContext).ItemID == itemID);

        /// <summary>
        /// Finds a labelled entry by its label text; First throws if the form has no such field.
        /// </summary>
        static LabelEntry Entry(Page page, string label) => Ui.All<LabelEntry>(page).First(e => e.LabelText == label);

        /// <summary>
        /// Finds a labelled picker by its label text, as Entry does for entries.
        /// </summary>
        static LabelPicker Picker(Page page, string label) => Ui.All<LabelPicker>(page).First(p => p.LabelText == label);

        /// <summary>
        /// Pickers bound to an items source hold Location objects and are matched by Name; plain
        /// pickers are matched by their item strings. A name not found gives -1 from either
        /// FindIndex or IndexOf, which leaves the picker with no selection.
        /// </summary>
        static void Choose(LabelPicker picker, string name) =>
            picker.Picker.SelectedIndex = picker.Picker.ItemsSource != null
                ? picker.Picker.ItemsSource.Cast<object>().ToList().FindIndex(o => o is caldaZo.Common.library.models.Location l && l.Name == name)
                : picker.Picker.Items.IndexOf(name);

        /// <summary>Taps "Place Max Bid" on the item page with an amount, then "Confirm Bid" (after what is given runs).</summary>
        static void PlaceMaxBid(int itemID, string amount, Action beforeConfirm = null)
        {
            // Opens the item afresh each time, so each bid starts from the item page's current
            // state.
            var item = OpenItem(itemID);
            // The amount box is the item page's only numeric entry.
            Ui.All<Entry>(item).First(e => e.Keyboard == Keyboard.Numeric).Text = amount;
            Ui.Button(item, "Place Max Bid").SendClicked();
            // Waits for the confirm button itself, not only the page type, so the hook below runs
            // on a built form.
            Ui.WaitFor(() => Ui.Top is PlaceMaxBidPage && Ui.All<Button>(Ui.Top).Any(b => b.Text == "Confirm Bid"), "the confirm bid page");
            // Runs while the confirm page shows, before the bid is sent: tests use it to read the
            // page or to change the store between the two steps.
            beforeConfirm?.Invoke();
            Ui.Button(Ui.Top, "Confirm Bid").SendClicked();
            // "Go Back" or "Return to item" ends the wait whether the bid was accepted or refused;
            // callers then check which text shows.
            Ui.WaitFor(() => Ui.All<Button>(Ui.Top).Any(b => b.Text == "Go Back" || b.Text == "Return to item"), "the bid's answer");
        }

        /// <summary>Fills what auction 102 asks for beyond the prefilled profile: ID, licence, a new card, the choices and the terms.</summary>
        static void FillApproval(Page page, string cardNumber)
        {
            // Index 0 selects the first identification type in the list.
            Picker(page, "Identification Type").Picker.SelectedIndex = 0;
            Entry(page, "ID Number").Entry.Text = "D1234-56789";
            // Country and province pickers are bound to Location objects, so Choose matches them
            // by name.
            Choose(Picker(page, "ID Country"), "Canada");
            Choose(Picker(page, "ID Province/State"), "Ontario");
            Entry(page, "FFL / PAL License").Entry.Text = "PAL-778812";
            // The card number may carry spaces; the store keeps it without them, as the first
            // approval test checks.
            Entry(page, "Credit Card Number").Entry.Text = cardNumber;
            Entry(page, "Expiry Date (MM/YY)").Entry.Text = "12/30";
            Entry(page, "CVV/CVC Code").Entry.Text = "321";
            Entry(page, "Card Holder Name").Entry.Text = "Alice Martin";
            // Every yes/no group on the form is answered No, the outbid email option included.
            foreach (var group in Ui.All<LabelRadioButtonGroup>(page)) group.radioButtonNo.IsChecked = true;
            Ui.All<Switch>(page).Last().IsToggled = true; // the terms
        }

        /// <summary>Runs what opens the approval page and waits for its form or its status.</summary>
        static Page OpenApproval(Action open)
        {
            // The caller decides how the page is reached: from an item's button or by navigating
            // with an auction ID.
            open();
            // Either the confirm button of a fresh form or the "Auction Approval" status text ends
            // the wait, so this also returns for an auction already applied for.
            Ui.WaitFor(() => Ui.Top is GetApprovedPage && (Ui.All<Button>(Ui.Top).Any(b => b.Text == "Confirm Your Information") || Shows("Auction Approval")), "the approval form");
            return Ui.Top;
        }

        [Fact]
        public void GetApprovedFromTheItemPageThenTheItemTakesBids()
        {
            // Makes this thread the main thread before anything taps, so the app's awaits come
            // back to the main loop.
            FormsHost.Init();
            using (SignedIn("alice", "Alice-Pass1"))
            {
                var item = OpenItem(10202);
                // The user is not yet approved for this item's auction, so the item offers Get
                // Approved.
                Assert.Contains(Ui.All<Button>(item), b => b.Text == "Get Approved");
                var page = OpenApproval(() => Ui.Button(item, "Get Approved").SendClicked());
                // The name comes prefilled from the profile, and the auction's own requirement
                // text shows on the form.
                Assert.Contains("Alice Martin", Ui.Text(page));
                Assert.Contains("The shop's gunsmithing lots need a firearms licence on file.", Ui.Text(page));

                FillApproval(page, "4111 1111 1111 1111");
                Ui.Button(page, "Confirm Your Information").SendClicked();
                WaitShows("Congratulations! You are now approved for the auction.");

                var alice = U("alice");
                lock (app.Store.Sync)
                {
                    // Canada and Ontario were chosen by name; the sign-up stores their location
                    // IDs, 1 and 11.
                    Assert.Equal("Approved", app.Store.BidderOf(alice, 102).ApprovalStatus);
                    var form = app.Store.LastSignUp(alice);
                    Assert.Equal(("Picture ID / Driver's License", "D1234-56789", 1, 11, "PAL-778812"), (form.IDType, form.IDNumber, form.IDCountryLocationID, form.IDProvinceLocationID, form.FFLPALLicense));
                    var card = app.Store.Cards.Single(c => c.RegistrantPaymentMethodID == form.RegistrantPaymentMethodID);
                    // The spaced number "4111 1111 1111 1111" is stored as sixteen digits, and the
                    // card takes its address from the profile.
                    Assert.Equal(("4111111111111111", 2, "12 Elm Street"), (card.CreditCardNumber, card.AuctioneerID.Value, card.Address));
                }

                Ui.Button(Ui.Top, "Return to previous page").SendClicked();
                // Back on the item, approval replaces Get Approved and the bid box's row is
                // visible.
                Ui.WaitFor(() => Ui.Top is ItemPage && !Ui.All<Button>(Ui.Top).Any(b => b.Text == "Get Approved"), "the item without Get Approved");
                Assert.True(((View)Ui.Button(Ui.Top, "Place Max Bid").Parent).IsVisible);

                // Session 1002 now heads the user's auctions, ahead of the two listed before
                // approval.
                OpenMyAuctions(1002, 1000, 1001);
                var row = Ui.All<MyAuctionsSessionCell>(Ui.Top).First(c => ((AuctionSessionPublicMinimal)c.BindingContext).SessionID == 1002);
                Ui.All<Button>(row).First(b => b.Text == "View Lots").SendClicked();
                // The lot list of the approved session carries the approval notice in its list
                // header.
                Ui.WaitFor(() => Ui.Top is caldaZo.SessionItemListPage && Ui.All<FlowListView>(Ui.Top).Any(l => l.Header is View h && Ui.Text(h).Contains("You're Approved!")), "the session's approval notice");
            }
        }

        [Fact]
        public void GetApprovedChecksTheFormRefusesABadCardAndTakesASavedOne()
        {
            // Makes this thread the main thread, as each test here does first.
            FormsHost.Init();
            using (SignedIn("alice", "Alice-Pass1"))
            {
                var saved = new Card { CreditCardNumber = "4012888888881881", Cvc = "111", FullName = "Alice Martin", ExpiryMonth = 6, ExpiryYear = 2031,
                                       Address = "12 Elm Street", City = "Toronto", PostalCode = "M4W 1A1", Province = "Ontario", Country = "Canada" };
                // Saves a card for the user in the store before the form opens; the test expects
                // AddCard to return null for it.
                lock (app.Store.Sync) Assert.Null(app.Store.AddCard(U("alice"), saved));
                var page = OpenApproval(() => Ui.Main.NavigateTo(typeof(GetApprovedPage), 102));
                var cards = Picker(page, "Credit Cards");
                // The saved card is preselected and shown masked to its last four digits.
                Assert.Equal("XXXX-XXXX-XXXX-1881", cards.Picker.SelectedItem);
                // Switching to a new card brings up the empty card fields that the checks below
                // complain about.
                Choose(cards, "Add a New Credit Card");

                int alerts = FormsHost.Alerts.Count;
                // Submitting with nothing filled gives one alert that lists every failed check.
                Ui.Button(page, "Confirm Your Information").SendClicked();
                Ui.WaitFor(() => FormsHost.Alerts.Count > alerts, "the form's checks");
                foreach (var check in new[] { "ID type required.", "ID number required.", "ID country required.", "FFL / PAL License required.",
                                              "Credit card number required.", "Credit card expiry required or invalid.", "You must agree to the terms & conditions.",
                                              "You must select 'Yes' or 'No' for the outbid email subscription option." })
                    Assert.Contains(check, Ui.LastAlert);

                // A number ending 1112 passes the form's own checks but is refused by the server.
                FillApproval(page, "4111 1111 1111 1112");
                alerts = FormsHost.Alerts.Count;
                Ui.Button(page, "Confirm Your Information").SendClicked();
                Ui.WaitFor(() => FormsHost.Alerts.Count > alerts, "the server's answer");
                // The refusal changes nothing: no bidder record for auction 102 and still only the
                // saved card.
                Assert.Equal("Error: Invalid card number. Please check the number and try again.", Ui.LastAlert);
                lock (app.Store.Sync)
                {
                    Assert.Null(app.Store.BidderOf(U("alice"), 102));
                    Assert.Single(app.Store.CardsOf(U("alice")));
                }

                // Choosing the saved card again lets the same form go through without retyping it.
                Choose(cards, "XXXX-XXXX-XXXX-1881");
                Ui.Button(page, "Confirm Your Information").SendClicked();
                WaitShows("Congratulations! You are now approved for the auction.");
                lock (app.Store.Sync)
                {
                    Assert.Equal("Approved", app.Store.BidderOf(U("alice"), 102).ApprovalStatus);
                    // The sign-up points at the saved card's ID and no new card is stored.
                    Assert.Equal(saved.RegistrantPaymentMethodID, app.Store.LastSignUp(U("alice")).RegistrantPaymentMethodID);
                    Assert.Single(app.Store.CardsOf(U("alice")));
                }
            }
        }

        [Fact]
        public void GetApprovedWithoutAutoApprovalIsPendingAndPrefillsTheLastForm()
        {
            FormsHost.Init();
            using (SignedIn("alice", "Alice-Pass1"))
            {
                // Seeds an earlier sign-up for registrant 1 for auction 102; the form for auction
                // 105 is expected to prefill from the last sign-up.
                lock (app.Store.Sync)
                    app.Store.SignUps.Add(new SignUp { RegistrantID = 1, AuctionID = 102, FName = "Alice", LName = "Martin", BillingAddress = "12 Elm Street",
                        BillingCity = "Toronto", BillingCountryLocationID = 1, BillingCountry = "Canada", BillingProvinceLocationID = 11, BillingProvince = "Ontario",
                        BillingPostalCode = "M4W 1A1", ShippingAddress = "12 Elm Street", ShippingCity = "Toronto", ShippingCountryLocationID = 1,
                        ShippingCountry = "Canada", ShippingProvinceLocationID = 11, ShippingProvince = "Ontario", ShippingPostalCode = "M4W 1A1",
                        CellPhone = "416-555-0101", IDType = "Picture ID / Driver's License", IDNumber = "D1234-56789", IDCountryLocationID = 1,
                        IDCountry = "Canada", IDProvince = "Ontario" });
                var page = OpenApproval(() => Ui.Main.NavigateTo(typeof(GetApprovedPage), 105));
                // ID type and number come back from that earlier sign-up, so only the choices and
                // the terms are left to fill.
                Assert.Equal("Picture ID / Driver's License", Picker(page, "Identification Type").Picker.SelectedItem);
                Assert.Equal("D1234-56789", Entry(page, "ID Number").EntryText);

                // Answering Yes everywhere turns on the outbid notification, which the store shows
                // below.
                foreach (var group in Ui.All<LabelRadioButtonGroup>(page)) group.radioButtonYes.IsChecked = true;
                Ui.All<Switch>(page).Last().IsToggled = true;
                Ui.Button(page, "Confirm Your Information").SendClicked();
                // Auction 105 does not approve on its own, so the answer is a pending status with
                // the auction's note.
                WaitShows("Auction Approval Pending...");
                WaitShows("The gallery reviews new bidders within a day.");
                lock (app.Store.Sync)
                {
                    Assert.Equal("Pending", app.Store.BidderOf(U("alice"), 105).ApprovalStatus);
                    Assert.Equal("Picture ID / Driver's License", app.Store.LastSignUp(U("alice")).IDType);
                    Assert.True(app.Store.LastSignUp(U("alice")).EnableOutBidNotification);
                }

                // Opening the form again shows only the pending status and no confirm button.
                OpenApproval(() => Ui.Main.NavigateTo(typeof(GetApprovedPage), 105));
                WaitShows("Auction Approval Pending...");
                Assert.DoesNotContain(Ui.All<Button>(Ui.Top), b => b.Text == "Confirm Your Information");
            }
        }

        [Fact]
        public void PlaceMaxBidShowsPremiumFeesAndTheNewBid()
        {
            // Makes this thread the main thread before the test taps anything.
            FormsHost.Init();
            using (SignedIn("alice", "Alice-Pass1"))
            {
                // Counts bid events logged so far, so a second submission from one tap would show
                // as an extra line.
                int events = MainActivity.Shown.Count(l => l.Contains("User Placed Bid"));
                PlaceMaxBid(10004, "60", () =>
                {
                    var text = Ui.Text(Ui.Top);
                    // With no bids yet, the confirm page shows the first increment, the handling
                    // fee and the approved spending limit.
                    Assert.Contains("Item's Current Bid: No Bids Yet", text);
                    Assert.Contains("Next Bid Increment: 40.00 CAD", text);
                    Assert.Contains("Handling Fee: 5.00 CAD", text);
                    Assert.Contains("The buyer's premium & other applicable fees, taxes, & shipping costs are added after the item is sold.", text);
                    Assert.Contains("Your Approved Spending Limit: 5,000.00 CAD", text);

                    // the page appears again, as on return from another page: the form is built anew, once
                    var confirm = Ui.Top;
                    // The amount on the confirm page shows with two decimals: "60" becomes
                    // "60.00".
                    var amount = Ui.All<Entry>(confirm).First(e => e.Text == "60.00");
                    amount.Text = "65";
                    // Pushing and popping another page makes the confirm page appear again, as on
                    // return from elsewhere.
                    confirm.Navigation.PushAsync(new ContentPage());
                    Ui.WaitFor(() => Ui.Top != confirm);
                    confirm.Navigation.PopAsync();
                    // The edited amount goes back to "60.00" and a single "Confirm Bid" label
                    // shows, so the form was rebuilt rather than added to.
                    Ui.WaitFor(() => Ui.Top == confirm && amount.Text == "60.00", "the form built again");
                    Assert.Single(Ui.All<Label>(confirm), l => l.Text == "Confirm Bid");
                });
                WaitShows("Bid placed successfully");
                // Lets queued work finish before counting, so a late second bid event would be
                // caught.
                Ui.Settle();
                Assert.Equal(events + 1, MainActivity.Shown.Count(l => l.Contains("User Placed Bid"))); // one tap, one bid
                // With no rival, the user leads at the first increment, 40, while holding a
                // maximum of 60.
                Assert.Contains("You are currently winning the item at 40.00 CAD", Ui.Text(Ui.Top));
                Assert.Contains("Your Maximum Bid: 60.00", Ui.Text(Ui.Top));
                lock (app.Store.Sync) Assert.Equal(60m, app.Store.UsersMaxBid(U("alice"), app.Store.Item(10004)));

                Ui.Button(Ui.Top, "Go Back").SendClicked();
                // Back on the item, the current bid shows 40.00 with the user as bidder.
                Ui.WaitFor(() => Ui.Top is ItemPage && Shows("Current Bid: 40.00 CAD by alice"), "the new bid on the item");
                Assert.Contains("You are winning with your bid of: 40.00 CAD", Ui.Text(Ui.Top));
                Assert.Contains("Applicable fees & taxes are added at checkout", Ui.Text(Ui.Top));
            }
        }

        [Fact]
        public void MaxBidsCompeteByIncrementRangesAndWrongAmountsAreRefused()
        {
            // Makes this thread the main thread first, as the other tests do.
            FormsHost.Init();
            using (SignedIn("alice", "Alice-Pass1"))
            {
                var bob = U("bob");
                // The second user's max bid of 100 goes straight into the store, not through the
                // app.
                lock (app.Store.Sync) app.Store.PlaceMaxBid(bob, app.Store.Item(10004), 100);

                // bob's max holds: he leads one increment (5, up to 100) over alice's 45
                PlaceMaxBid(10004, "45");
                WaitShows("Your Bid was placed successfully but another bid was higher and therefore has outbid you!");
                // Current bid 50 is the user's 45 plus one increment of 5, held by the second
                // user's higher max.
                Assert.Contains("Item's Current Bid: 50.00 CAD", Ui.Text(Ui.Top));

                // 57 is off the increment steps, so it is refused and the stored max stays 45.
                PlaceMaxBid(10004, "57");
                WaitShows("OFF-INCREMENT BIDS NOT ACCEPTED");
                lock (app.Store.Sync) Assert.Equal(45m, app.Store.UsersMaxBid(U("alice"), app.Store.Item(10004)));

                // over 100 the increment is 25: alice leads at bob's 100 + 25
                PlaceMaxBid(10004, "150");
                // 125 is the rival's 100 plus the 25 increment above 100; the user's 150 max
                // leads.
                WaitShows("You are currently winning the item at 125.00 CAD");

                // bob raises while alice confirms: her amount is now under the minimum
                PlaceMaxBid(10004, "175", () => { lock (app.Store.Sync) app.Store.PlaceMaxBid(bob, app.Store.Item(10004), 1000); });
                WaitShows("YOU MUST BID MORE THAN THE MINIMUM");
                lock (app.Store.Sync)
                {
                    Assert.Equal(150m, app.Store.UsersMaxBid(U("alice"), app.Store.Item(10004)));
                    // The refused bid leaves the user's max at 150; the rival now leads at 175,
                    // which is 150 plus 25.
                    Assert.Equal((175m, "bob"), (app.Store.StandingOf(app.Store.Item(10004)).Amount.Value, app.Store.StandingOf(app.Store.Item(10004)).Leader.Username));
                }

                int alerts = FormsHost.Alerts.Count;
                var item = OpenItem(10004);
                // 180 is under the new minimum of 200, which is 175 plus 25.
                Ui.All<Entry>(item).First(e => e.Keyboard == Keyboard.Numeric).Text = "180";
                Ui.Button(item, "Place Max Bid").SendClicked();
                // The item page checks the minimum itself and alerts before any confirm page
                // opens.
                Ui.WaitFor(() => FormsHost.Alerts.Count > alerts, "the minimum check");
                Assert.Equal("Alert: You must bid at least the minimum amount (200.00).", Ui.LastAlert);
            }
        }

        [Fact]
        public void BookmarksFromTheItemPageAndTheListCell()
        {
            // Makes this thread the main thread first, as the other tests do.
            FormsHost.Init();
            using (SignedIn("alice", "Alice-Pass1"))
            {
                // Seeds a bookmark on 10301 in the store, which the past bookmark list shows
                // later.
                lock (app.Store.Sync) Store.Toggle(app.Store.Bookmarks, U("alice"), app.Store.Item(10301), true);
                var item = OpenItem(10004);
                int shown = MainActivity.Shown.Count;
                // Tapping the outline icon bookmarks the item and turns the icon into the filled
                // one.
                TapIcon(Icon(item, "bookmark.png"));
                WaitToast(shown, "Item Bookmarked");
                Assert.Equal("bookmarked.png", FileOf(Icon(item, "bookmark.png", "bookmarked.png")));
                lock (app.Store.Sync) Assert.True(app.Store.IsBookmarked(U("alice"), app.Store.Item(10004)));

                Accounts.SelectMenu(typeof(BookmarkedItemsPage));
                // Item 10002 is listed beside 10004, though this test never bookmarked it.
                Ui.WaitFor(() => Ui.Top is BookmarkedItemsPage && Cells<ItemListCell>(Ui.Top).Count() == 2, "the current bookmarks");
                Assert.Equal(new[] { 10002, 10004 }, Cells<ItemListCell>(Ui.Top).Select(c => ((ItemListerPublic)c.BindingContext).ItemID));

                shown = MainActivity.Shown.Count;
                var cell = Cell<ItemListCell>(Ui.Top, 10002);
                // Unbookmarking from a list cell goes through the cell's tap effect, and the
                // cell's own icon flips back.
                Tap(Icon(cell, "bookmarked.png"));
                WaitToast(shown, "Removed Item Bookmark");
                Assert.Equal("bookmark.png", FileOf(Icon(cell, "bookmark.png", "bookmarked.png")));
                lock (app.Store.Sync) Assert.False(app.Store.IsBookmarked(U("alice"), app.Store.Item(10002)));

                Ui.Button(Ui.Top, "Past Items").SendClicked();
                // The past list holds only the seeded 10301, and its title changes to say so.
                Ui.WaitFor(() => Ui.Top.Title == "Past Bookmarked Items" && Cells<ItemListCell>(Ui.Top).Select(c => ((ItemListerPublic)c.BindingContext).ItemID).SequenceEqual(new[] { 10301 }), "the past bookmarks");
                Ui.Button(Ui.Top, "Current Items").SendClicked();
                // After the removal from the cell, the current list holds 10004 alone.
                Ui.WaitFor(() => Cells<ItemListCell>(Ui.Top).Select(c => ((ItemListerPublic)c.BindingContext).ItemID).SequenceEqual(new[] { 10004 }), "the current bookmarks after the removal");

                item = OpenItem(10004);
                shown = MainActivity.Shown.Count;
                // The icon now shows its filled file, and tapping it removes the bookmark again.
                TapIcon(Icon(item, "bookmarked.png"));
                WaitToast(shown, "Removed Item Bookmark");
                lock (app.Store.Sync) Assert.False(app.Store.IsBookmarked(U("alice"), app.Store.Item(10004)));
            }
        }

        [Fact]
        public void ItemAlertsFromTheItemPageAndTheListCell()
        {
            // Makes this thread the main thread first, as the other tests do.
            FormsHost.Init();
            using (SignedIn("alice", "Alice-Pass1"))
            {
                var item = OpenItem(10002);
                int shown = MainActivity.Shown.Count;
                // The item alert icon switches between the two speaker images to show whether the
                // user is subscribed.
                TapIcon(Icon(item, "ic_speaker_phone.png"));
                WaitToast(shown, "Subscribed to Item Notification");
                lock (app.Store.Sync) Assert.True(app.Store.IsSubscribed(U("alice"), app.Store.Item(10002)));

                Accounts.SelectMenu(typeof(SubscribedItemsPage));
                // Item 10003 is listed with 10002, though this test never subscribed to it.
                Ui.WaitFor(() => Ui.Top is SubscribedItemsPage && Cells<ItemListCell>(Ui.Top).Count() == 2, "the subscribed items");
                Assert.Equal(new[] { 10002, 10003 }, Cells<ItemListCell>(Ui.Top).Select(c => ((ItemListerPublic)c.BindingContext).ItemID));

                shown = MainActivity.Shown.Count;
                // Unsubscribing from the list goes through the cell's tap effect on the subscribed
                // icon.
                Tap(Icon(Cell<ItemListCell>(Ui.Top, 10003), "ic_speaker_phone_subbed.png"));
                WaitToast(shown, "Unsubscribed from Item Notification");
                lock (app.Store.Sync) Assert.False(app.Store.IsSubscribed(U("alice"), app.Store.Item(10003)));

                item = OpenItem(10002);
                shown = MainActivity.Shown.Count;
                TapIcon(Icon(item, "ic_speaker_phone_subbed.png"));
                WaitToast(shown, "Unsubscribed from Item Notification");
                // After unsubscribing on the item page the icon shows the unsubscribed image
                // again.
                Assert.Equal("ic_speaker_phone.png", FileOf(Icon(item, "ic_speaker_phone.png", "ic_speaker_phone_subbed.png")));

                Accounts.SelectMenu(typeof(SubscribedItemsPage));
                Ui.WaitFor(() => Ui.Top is SubscribedItemsPage && Ui.All<FlowListView>(Ui.Top).Any(), "the subscribed items");
                // With nothing subscribed, the list header's "No Subscribed Items Found" label is
                // visible and there are no item rows.
                var header = (Layout<View>)Ui.All<FlowListView>(Ui.Top).Single().Header;
                Assert.True(header.Children.OfType<Label>().Single(l => l.Text == "No Subscribed Items Found").IsVisible);
                Assert.Empty(Cells<ItemListCell>(Ui.Top));
            }
        }

        /// <summary>Taps one of the item buttons of a My Auctions row and waits for the items it lists.</summary>
        static List<string> MyItems(int sessionID, string button)
        {
            // My Auctions rows load asynchronously, so the wait is for this session's row first.
            Ui.WaitFor(() => Ui.All<MyAuctionsSessionCell>(Ui.Top).Any(c => ((AuctionSessionPublicMinimal)c.BindingContext).SessionID == sessionID), "session " + sessionID);
            var row = Ui.All<MyAuctionsSessionCell>(Ui.Top).First(c => ((AuctionSessionPublicMinimal)c.BindingContext).SessionID == sessionID);
            // Keeps the list page so the wait after popping can tell it is back on top.
            var list = Ui.Top;
            Ui.All<Button>(row).First(b => b.Text == button).SendClicked();
            // Waits for the item list to exist; its rows are then read at once.
            Ui.WaitFor(() => Ui.Top is MyItemsPage && Ui.All<FlowListView>(Ui.Top).Any(), button);
            var items = Cells<MyItemsListCell>(Ui.Top).Select(c =>
            {
                var lines = Ui.Text(c).Split('\n');
                // The third text line of a row carries its status; any "Sold For" line is added in
                // parentheses, as in "Cranberry glass lamp: You have lost this item to another
                // bidder".
                return ((ItemListerPublic)c.BindingContext).Title + ": " + lines[2] + string.Concat(lines.Where(l => l.StartsWith("Sold For")).Select(l => " (" + l + ")"));
            }).ToList();
            // Pops back, so each call starts and ends on My Auctions.
            Ui.Top.Navigation.PopAsync();
            Ui.WaitFor(() => Ui.Top == list, "My Auctions again");
            return items;
        }

        /// <summary>Opens My Auctions from the menu (as on the upcoming list) and waits for the rows of the given sessions.</summary>
        static void OpenMyAuctions(params int[] sessionIDs)
        {
            // Selects Upcoming Auctions in the general menu first, so My Auctions opens as it does
            // from that list.
            App.MasterPage.GeneralListView.SelectedItem = App.MasterPageAuctionList.First(i => i.LabelText == "Upcoming Auctions");
            Accounts.SelectMenu(typeof(MyAuctionsPage));
            // The session IDs must match in number and order, not only be present.
            Ui.WaitFor(() => Ui.Top is MyAuctionsPage && Ui.All<MyAuctionsSessionCell>(Ui.Top).Select(c => ((AuctionSessionPublicMinimal)c.BindingContext).SessionID).SequenceEqual(sessionIDs), "my current auctions");
        }

        [Fact]
        public void MyAuctionsListItemsWinningLosingWonAndLost()
        {
            // Makes this thread the main thread first, as the other tests do.
            FormsHost.Init();
            using (SignedIn("alice", "Alice-Pass1"))
            {
                OpenMyAuctions(1000, 1001);
                Assert.Equal(new[] { "Spring Estate Auction", "Coins and Banknotes" }, Ui.All<MyAuctionsSessionCell>(Ui.Top).Select(c => ((AuctionSessionPublicMinimal)c.BindingContext).AuctionTitle));
                // The Past Auctions button sits in the list view's header.
                Ui.Button((View)Ui.All<ListView>(Ui.Top).Single().Header, "Past Auctions").SendClicked();
                Ui.WaitFor(() => Ui.All<MyAuctionsSessionCell>(Ui.Top).Select(c => ((AuctionSessionPublicMinimal)c.BindingContext).SessionID).SequenceEqual(new[] { 1003 }), "my past auctions");
                // A won item shows its winning amount and also its sold price.
                Assert.Equal(new[] { "Group of Seven style landscape: You WON this item for 675.00 (Sold For: 675.00)" }, MyItems(1003, "Won Items"));
                // This item is lost though no one else won it, so no sold price shows.
                Assert.Equal(new[] { "Cranberry glass lamp: You have lost this item to another bidder" }, MyItems(1003, "Lost Items")); // reserve not met

                OpenMyAuctions(1000, 1001);
                Assert.Equal(new[] { "Victorian walnut writing desk: You currently have the high bid at 275.00" }, MyItems(1000, "Winning Items"));
                Assert.Equal(new[] { "Silver tea service: You have lost this item to another bidder (Sold For: 1,400.00)" }, MyItems(1000, "Lost Items"));
                // Before the rival's bid, nothing of this session is losing.
                Assert.Empty(MyItems(1000, "Losing Items"));

                lock (app.Store.Sync) app.Store.PlaceMaxBid(U("bob"), app.Store.Item(10001), 400);
                // The rival's max of 400 outbids the user's 300; the current bid, 325, is 300 plus
                // 25.
                Assert.Equal(new[] { "Victorian walnut writing desk: Your bid of 300.00 has been outbid. Current Bid: 325.00" }, MyItems(1000, "Losing Items"));
                // The same item has left Winning Items, since it is now losing.
                Assert.Empty(MyItems(1000, "Winning Items"));
            }
        }
    }
}
