/*
 * Drives the app's Xamarin.Forms pages in-process with xUnit against a shared in-memory Store,
 * acting as a user would: menu picks, list selections, taps, picker choices, cells scrolling into
 * view and pull to refresh. Every test polls the UI through Ui.WaitFor until the expected page and
 * rows show, instead of sleeping for a fixed time. Tests change the store only under its Sync
 * lock, and put the data back in finally blocks because the store is shared by the whole "app"
 * collection. The helpers build on each other (Menu, then Sessions, then Session), and most tests
 * finish with Home so the next one starts from the upcoming list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using caldaZo.ApiServer;
using caldaZo.Common;
using caldaZo.Common.components.customrenderers;
using caldaZo.Common.components.elements;
using caldaZo.Common.components.views;
using caldaZo.Common.library.logic;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.pages;
using caldaZo.Stubs;
using DLToolkit.Forms.Controls;
using FFImageLoading.Forms;
using Plugin.Share;
using Xamarin.Forms;
using Xunit;
using Item = caldaZo.ApiServer.Item;
using ItemPage = caldaZo.Common.pages.ItemPage;
using SortOrder = caldaZo.Common.library.models.Item.ItemsListSortOrder;
using SessionItemListPage = caldaZo.SessionItemListPage;
using SessionListPage = caldaZo.SessionListPage;

namespace caldaZo.Tests
{
    /// <summary>
    /// Browsing: upcoming and past auctions, a session's items, the item page, search, the
    /// auctioneer's page and the terms.
    /// </summary>
    [Collection("app")]
    public class BrowsingTests
    {
        /// <summary>
        /// The fixture's store is shared by all tests in the collection, so every read or write
        /// below goes through Locked to hold store.Sync.
        /// </summary>
        readonly Store store;
        /// <summary>
        /// Waits until App.MaintenanceMode is set, which marks the end of the start-up version
        /// check, so no test runs against a half-started app.
        /// </summary>
        public BrowsingTests(AppFixture app)
        {
            store = app.Store;
            Ui.WaitFor(() => App.MaintenanceMode != null, "the start's version check");
        }

        // ---- what a user does ----

        /// <summary>Picks an entry of the menu's General or About list.</summary>
        static void Menu(string label)
        {
            // The General list is searched before the About list, and the first entry whose label
            // matches wins.
            foreach (var list in new[] { App.MasterPage.GeneralListView, App.MasterPage.AboutListView })
            {
                // ItemsSource is read as a non-generic IEnumerable and cast to MasterPageItem, and
                // labels are compared exactly, including case.
                var entry = ((IEnumerable)list.ItemsSource).Cast<MasterPageItem>().FirstOrDefault(i => i.LabelText == label);
                // Setting SelectedItem is how a tap on a menu entry is simulated; the menu's own
                // selection handler does the navigation.
                if (entry != null) { list.SelectedItem = entry; return; }
            }
            // An unknown label fails the test at once, with the label as the message, instead of
            // letting a later wait time out.
            throw new ArgumentException(label);
        }

        /// <summary>Menu "Upcoming Auctions" or "Past Auctions"; waits for the sessions to show.</summary>
        static SessionListPage Sessions(string label = "Upcoming Auctions")
        {
            Menu(label);
            // Returns only once the top page carries this title and its session list holds at
            // least one row, so this helper cannot be used when the list is meant to be empty.
            Ui.WaitFor(() => Ui.Top is SessionListPage p && p.Title == label && SessionList(p)?.ItemsSource is IList l && l.Count > 0, label);
            return (SessionListPage)Ui.Top;
        }

        /// <summary>
        /// The session list is found as the first ListView bound to AuctionSessionPublicMinimal
        /// items; it is null while the page is still loading, which is why callers use ?. or wait
        /// first.
        /// </summary>
        static ListView SessionList(Page page) => Ui.All<ListView>(page).FirstOrDefault(l => l.ItemsSource is IList<AuctionSessionPublicMinimal>);

        /// <summary>
        /// Throws if the list has not been built yet, so call it only after a wait has seen the
        /// list.
        /// </summary>
        static List<string> Titles(Page page) => ((IList<AuctionSessionPublicMinimal>)SessionList(page).ItemsSource).Select(s => s.SessionTitle).ToList();

        /// <summary>Whether the list's header notice with this heading shows.</summary>
        static bool Notice(Page page, string heading) =>
            Ui.All<Label>((Element)SessionList(page).Header).Any(l => l.Text == heading && ((View)l.Parent).IsVisible);

        /// <summary>Opens an upcoming session from the list, as a tap on its row does.</summary>
        static SessionItemListPage Session(string title)
        {
            // Always opens from the upcoming list, so only sessions that are not concluded can be
            // reached this way.
            var list = SessionList(Sessions());
            // First throws when no session has this title, which fails the test with a clear
            // exception.
            list.SelectedItem = ((IList<AuctionSessionPublicMinimal>)list.ItemsSource).First(s => s.SessionTitle == title);
            // Waits for at least one item row, so the returned page has already loaded its first
            // page of lots.
            Ui.WaitFor(() => Ui.Top is SessionItemListPage p && p.Title == title && Rows(p).Count > 0, title);
            return (SessionItemListPage)Ui.Top;
        }

        /// <summary>
        /// Takes the page's first FlowListView, which holds the item rows on session, search and
        /// item pages.
        /// </summary>
        static FlowListView Flow(Page page) => Ui.All<FlowListView>(page).First();
        /// <summary>
        /// Gives an empty list while the page has no FlowListView yet, so waits can poll Rows
        /// before the page builds its content.
        /// </summary>
        static IList<ItemListerPublic> Rows(Page page) => (IList<ItemListerPublic>)Ui.All<FlowListView>(page).FirstOrDefault()?.FlowItemsSource ?? new List<ItemListerPublic>();
        /// <summary>
        /// Joins lot and alternate lot for each row in shown order; lot 5 with ALot "A" reads "5A",
        /// so a list reads like "1,2,3,4,5,5A,6".
        /// </summary>
        static string Lots(Page page) => string.Join(",", Rows(page).Select(i => i.Lot + i.ALot));

        /// <summary>Row i scrolls into view.</summary>
        static void Appear(ListView list, int i) => list.SendCellAppearing(((ITemplatedItemsView<Cell>)list).TemplatedItems[i]);

        /// <summary>Chooses an entry of a picker and closes it, as the picker's dialog does.</summary>
        static void Pick(Picker picker, string text)
        {
            // IndexOf gives -1 for text that is not offered, and the assertion then lists every
            // offered entry to show what was there.
            picker.SelectedIndex = picker.Items.IndexOf(text);
            Assert.True(picker.SelectedIndex >= 0, text + " in " + string.Join(" | ", picker.Items));
            ((IElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            ((IElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        /// <summary>
        /// First throws if no LabelPicker carries this label.
        /// </summary>
        static Picker Picker(Element root, string label) => Ui.All<LabelPicker>(root).First(p => p.LabelText == label).Picker;

        /// <summary>
        /// Only the view's first gesture recognizer is fired, and the cast fails if that recognizer
        /// is not a tap.
        /// </summary>
        static void Tap(View view) => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view);

        /// <summary>The round filter button of a list page; waits for the filter page it opens.</summary>
        static T OpenFilters<T>(Page page) where T : Page
        {
            // The filter button is taken to be the first ImageButton on the page.
            var button = Ui.All<ImageButton>(page).First();
            // The click is sent only once the button is enabled, so it is not lost while the page
            // is still loading.
            Ui.WaitFor(() => button.IsEnabled, "the filter button");
            button.SendClicked();
            Ui.WaitFor(() => Ui.Top is T, typeof(T).Name);
            return (T)Ui.Top;
        }

        /// <summary>
        /// Waits through Ui.WaitFor until the task completes, so Result only reads a finished task;
        /// a faulted task then throws an AggregateException here.
        /// </summary>
        static T Await<T>(System.Threading.Tasks.Task<T> task)
        {
            Ui.WaitFor(() => task.IsCompleted);
            return task.Result;
        }

        /// <summary>Back to a fresh upcoming list, as the tests found the app.</summary>
        static void Home() => Sessions();

        // ---- the stand-in's store ----

        T Locked<T>(Func<Store, T> read) { lock (store.Sync) return read(store); }
        /// <summary>
        /// Both Locked overloads take store.Sync, the same lock the paging test holds with
        /// Monitor.Enter to stall the server's replies.
        /// </summary>
        void Locked(Action<Store> change) { lock (store.Sync) change(store); }

        /// <summary>Adds upcoming live sessions of auction 101, each a day after the last; returns what removes them.</summary>
        Action AddSessions(int count) => Locked(s =>
        {
            // With count 12 the IDs are 1901 to 1912 and the starts run from 31 to 42 days after
            // the store's Now, so the extra sessions sort after earlier sessions and keep their
            // numbered order.
            var added = Enumerable.Range(1, count).Select(n => new Session
            {
                SessionID = 1900 + n, AuctionID = 101, Title = "Extra session " + n, TypeID = 2, CategoryID = 3,
                StartUtc = s.Now.AddDays(30 + n), DurationMinutes = 60, City = "Toronto", CountryLocationID = 1, ProvinceLocationID = 11,
            }).ToList();
            s.Sessions.AddRange(added);
            // The undo removes exactly the added instances through List.Contains, and takes the
            // lock again when it is called.
            return (Action)(() => Locked(x => x.Sessions.RemoveAll(added.Contains)));
        });

        /// <summary>Adds open timed lots to a session; returns what removes them.</summary>
        Action AddItems(int sessionID, int count, int firstLot, string title) => Locked(s =>
        {
            // IDs and group IDs are 19000 plus the lot; for AddItems(1000, 5, 10, "Extra lot")
            // that gives IDs 19010 to 19014, lots 10 to 14, and titles "Extra lot 10" to "Extra
            // lot 14".
            var added = Enumerable.Range(0, count).Select(n => new Item
            {
                ItemID = 19000 + firstLot + n, ItemGroupID = 19000 + firstLot + n, SessionID = sessionID, Lot = firstLot + n, ALot = "",
                Title = title + " " + (firstLot + n), Description = "Added by a test.", CategoryID = 1, Quantity = 1, StartPrice = 10,
                EndsUtc = s.Now.AddHours(5), DateCreated = s.StartedUtc, DateUpdated = s.StartedUtc,
            }).ToList();
            s.Items.AddRange(added);
            // The removal closure captures the exact added items, so only those leave the store
            // even if other items were added meanwhile.
            return (Action)(() => Locked(x => x.Items.RemoveAll(added.Contains)));
        });

        // ---- job 2: upcoming and past auctions ----

        [Fact]
        public void UpcomingAndPastAuctionsListTheirSessionsRefreshAndOpen()
        {
            FormsHost.Init();
            var upcoming = Sessions();
            // The expected order is every session that is not concluded, sorted by start time,
            // which is the order the upcoming list must show.
            Assert.Equal(Locked(s => s.Sessions.Where(x => !s.IsConcluded(x)).OrderBy(x => x.StartUtc).Select(x => x.Title).ToList()), Titles(upcoming));

            var past = Sessions("Past Auctions");
            // Past Auctions lists only the concluded sessions.
            Assert.Equal(new[] { "Jewellery - Live Webcast", "Winter Antiques - Timed" }, Titles(past));

            // pull to refresh shows what changed on the server
            Locked(s => s.Session(1003).Title = "Winter Antiques - Closed");
            // The changed title is put back in finally, even if the wait fails, because later
            // tests expect the original title.
            try
            {
                // Executing RefreshCommand stands in for a pull-down gesture on the list.
                SessionList(past).RefreshCommand.Execute(null);
                // Waits both for the new title and for IsRefreshing to drop, so the spinner is
                // known to have stopped.
                Ui.WaitFor(() => Titles(past).Contains("Winter Antiques - Closed") && !SessionList(past).IsRefreshing, "the refreshed list");
            }
            finally { Locked(s => s.Session(1003).Title = "Winter Antiques - Timed"); }

            // A concluded session opens like an upcoming one; its page must list lots 1, 2 and 3.
            SessionList(past).SelectedItem = ((IList<AuctionSessionPublicMinimal>)SessionList(past).ItemsSource).First(s => s.SessionID == 1003);
            Ui.WaitFor(() => Ui.Top is SessionItemListPage p && Lots(p) == "1,2,3", "the past session's lots");
            // Concluded sessions show the concluded notice in the item list's header.
            Assert.Contains("Auction Concluded", Ui.Text((Element)Flow(Ui.Top).Header));
            Home();
        }

        [Fact]
        public void SessionListPagesWhileScrollingAndFromGotoPage()
        {
            FormsHost.Init();
            // The 12 extra sessions push the upcoming count past 10, so the list needs a second
            // page.
            var remove = AddSessions(12);
            try
            {
                // The total is counted from the store, so the asserts hold however many sessions
                // the data starts with.
                int total = Locked(s => s.Sessions.Count(x => !s.IsConcluded(x)));
                var page = Sessions();
                var firstPage = Titles(page);
                // The first page holds 10 sessions.
                Assert.Equal(10, firstPage.Count);

                // a pull to refresh while page 2 is slow to come waits for it, then shows page 1 alone
                // (a brand without the city list, so that page 2's own request is the slow one)
                App.ApplicationSetting.AppBranded.AuctionCityFilter = false;
                // Holding store.Sync blocks the server from reading the store, so the page 2
                // request sent by Appear and the refresh behind it both stay pending until the
                // lock is released.
                System.Threading.Monitor.Enter(store.Sync);
                try
                {
                    Appear(SessionList(page), 9);
                    SessionList(page).RefreshCommand.Execute(null);
                    // Settle gives both requests time to be sent and to queue behind the held
                    // lock.
                    Ui.Settle(1000);
                }
                finally
                {
                    // Releasing the lock in finally lets the queued requests finish and keeps the
                    // store usable even if a step inside failed.
                    System.Threading.Monitor.Exit(store.Sync);
                    App.ApplicationSetting.AppBranded.AuctionCityFilter = true;
                }
                // Page 1 alone, with no error view, shows that the late page 2 reply was not added
                // after the refresh.
                Ui.WaitFor(() => !(page.Content is ErrorView) && Titles(page).Count == 10, "page 1 after the refresh");
                Ui.Settle();
                // The refreshed list must match the titles seen before, in the same order.
                Assert.Equal(firstPage, Titles(page));

                Appear(SessionList(page), 9); // the last row: page 2 follows
                // Once page 2 arrives, every session that is not concluded is listed.
                Ui.WaitFor(() => Titles(page).Count == total, "page 2");
                Assert.Equal("Extra session 12", Titles(page).Last());

                var filters = OpenFilters<SessionFiltersView>(page);
                // The Goto Page picker offers one entry per page, so two pages give "1" and "2".
                Assert.Equal(new[] { "1", "2" }, Picker(filters, "Goto Page").Items);
                Picker(filters, "Goto Page").SelectedItem = "2";
                Ui.Button(filters, "Submit").SendClicked();
                // Going to page 2 replaces the list with only that page's sessions, total minus 10
                // of them.
                Ui.WaitFor(() => Ui.Top == page && Titles(page).Count == total - 10, "page 2 alone");
                Assert.Equal("Extra session 7", Titles(page).First());

                Appear(SessionList(page), 0); // the first row: page 1 goes above
                Ui.WaitFor(() => Titles(page).Count == total, "page 1 above page 2");
                // After page 1 is loaded above page 2, the full list matches the store's
                // start-time order again.
                Assert.Equal(Locked(s => s.Sessions.Where(x => !s.IsConcluded(x)).OrderBy(x => x.StartUtc).Select(x => x.Title).ToList()), Titles(page));
            }
            finally { remove(); }
            // Home runs after the extra sessions are removed, so the upcoming list it waits for
            // has only the original data.
            Home();
        }

        [Fact]
        public void CityPickerAndFiltersNarrowTheSessionsAndTheNoticesTellWhy()
        {
            FormsHost.Init();
            var page = Sessions();
            var filters = OpenFilters<SessionFiltersView>(page);
            // Each category entry shows its session count in brackets; the "All" entry shows 0.
            Assert.Equal(new[] { "All (0)", "Antiques (1)", "Art (1)", "Coins & Currency (1)", "Tools & Machinery (1)" }, Picker(filters, "Category").Items);
            Picker(filters, "Category").SelectedIndex = Picker(filters, "Category").Items.IndexOf("Coins & Currency (1)");
            Ui.Button(filters, "Submit").SendClicked();
            // Submitting returns to the list page, which then shows only the chosen category's
            // session.
            Ui.WaitFor(() => Ui.Top == page && Titles(page).SequenceEqual(new[] { "Coins - Live Webcast" }), "the category's sessions");

            // a category and a city that share no session
            var city = Picker(page, "City");
            // The city picker sits on the list page itself; choosing a city filters the list
            // without any Submit.
            city.SelectedIndex = city.Items.IndexOf("Detroit, MI");
            // A category and a city with no common session leave the list empty and show "No
            // Results!".
            Ui.WaitFor(() => Titles(page).Count == 0 && Notice(page, "No Results!"), "No Results!");
            // "Auctions Coming Soon!" is kept for a list that is empty with no filter, so it must
            // stay hidden here.
            Assert.False(Notice(page, "Auctions Coming Soon!"));

            // the filter page counts the city's sessions only
            filters = OpenFilters<SessionFiltersView>(page);
            // Once a city is chosen, the filter page counts only that city's sessions, so only one
            // category remains.
            Assert.Equal(new[] { "All (0)", "Tools & Machinery (1)" }, Picker(filters, "Category").Items);
            // The earlier category is no longer offered, so the picker falls back to "All (0)".
            Assert.Equal("All (0)", Picker(filters, "Category").Items[Picker(filters, "Category").SelectedIndex]);
            Ui.Button(filters, "Submit").SendClicked();
            // Submitting with "All" shows the city's one session and clears the no-results notice.
            Ui.WaitFor(() => Ui.Top == page && Titles(page).SequenceEqual(new[] { "Machine Shop - Timed" }), "Detroit's sessions");
            Assert.False(Notice(page, "No Results!"));

            // no session at all, with no filter
            List<Session> all = Locked(s => s.Sessions.ToList());
            // Only concluded sessions are left, so the upcoming list is empty without any filter.
            Locked(s => s.Sessions.RemoveAll(x => !s.IsConcluded(x)));
            try
            {
                // Menu is used directly, because Sessions waits for a list with rows.
                Menu("Upcoming Auctions");
                // p != page requires a fresh page instance, whose list and header notice come from
                // the emptied store.
                Ui.WaitFor(() => Ui.Top is SessionListPage p && p != page && SessionList(p) != null && Notice(p, "Auctions Coming Soon!"), "Auctions Coming Soon!");
                Assert.Empty(Titles(Ui.Top));
                // An empty list with no filter shows only the coming-soon notice, not the
                // no-results one.
                Assert.False(Notice(Ui.Top, "No Results!"));
            }
            finally { Locked(s => s.Sessions = all); }
            Home();
        }

        // ---- job 3: a session's items ----

        [Fact]
        public void SessionItemsShowTimeLeftDetailsAndRefresh()
        {
            FormsHost.Init();
            // The preview text holds an ampersand and a newline, to show how the header encodes
            // it.
            Locked(s => s.Auction(100).PreviewDetails = "Preview Friday & Saturday\nat the gallery.");
            try
            {
                var page = Session("Spring Estate - Timed");
                var header = (View)Flow(page).Header;
                Assert.Contains("Northern Lights Auctions - Ontario, Canada", Ui.Text(header));
                // The header gives the preview HTML-encoded, with the newline turned into <br/>,
                // followed by the other header text.
                Assert.Contains("Preview Friday &amp; Saturday<br/>at the gallery.<br/><br/>All items sold as is.", Ui.Text(header));

                // the timed lots count down
                var first = Rows(page).First(i => i.ItemID == 10001);
                string before = first.TimedItemMillisecondsRemainingFormatted;
                // A changed, non-null string shows that the countdown ticks on its own.
                Ui.WaitFor(() => first.TimedItemMillisecondsRemainingFormatted != null && first.TimedItemMillisecondsRemainingFormatted != before, "the countdown");

                // session details: the Details header opens them, the icons switch them
                Tap((View)Ui.All<Label>(header).First(l => l.Text == "Details").Parent);
                // The shipping icon is found by its image file name.
                var shipping = Ui.All<Image>(header).First(i => i.Source is FileImageSource f && f.File == "payship_icon.png");
                // The icon's container three levels up becomes visible once the Details header has
                // been tapped.
                Assert.True(((View)shipping.Parent.Parent.Parent).IsVisible);
                // Tapping an icon switches the details to that section.
                Tap(shipping);
                Assert.Contains("Shipping Details\nPick up within 5 days or ship via courier at the buyer's cost.", Ui.Text(header));

                // the server extends a lot: a refresh by ID (the list's timer) and a pull to refresh show it
                Locked(s => s.Item(10003).EndsUtc = s.Now.AddHours(3));
                // Items.LoadItemsByIDData is called with one row and the page's own collection, as
                // the list's timer calls it.
                var fresh = Await(Items.LoadItemsByIDData(Rows(page)[1], (System.Collections.ObjectModel.ObservableCollection<ItemListerPublic>)Rows(page)));
                // The refresh returns the same items in the same order as the page shows.
                Assert.Equal(Rows(page).Select(i => i.ItemID), fresh.Select(i => i.ItemID));
                // 2.9 hours is 10,440,000 ms, which leaves room for the time that passed since the
                // 3-hour extension.
                Assert.True(fresh.Single(i => i.ItemID == 10003).TimedItemMillisecondsRemaining > 2.9 * 3600 * 1000);

                Flow(page).RefreshCommand.Execute(null);
                // After a pull to refresh the lot's time left reads from 2h 59m, the extension
                // less the seconds that passed.
                Ui.WaitFor(() => Rows(page).Count == 10 && Rows(page).First(i => i.ItemID == 10003).TimedItemMillisecondsRemainingFormatted?.StartsWith("2h 59m") == true, "the refreshed time left");
            }
            finally
            {
                // Both changes go back to the values the other tests expect.
                Locked(s => { s.Auction(100).PreviewDetails = "Preview Friday 10am-4pm at the gallery."; s.Item(10003).EndsUtc = s.StartedUtc.AddMinutes(60); });
            }
            Home();
        }

        [Fact]
        public void SessionItemsSortInEachOrderOfTheFilterPage()
        {
            FormsHost.Init();
            // The chosen sort order is kept in Settings, so it is saved here and put back in
            // finally.
            int saved = Settings.ItemSortOrder;
            var page = Session("Spring Estate - Timed");
            // Keys come from the store: an alternate lot counts half a step (5A becomes 5.5), a
            // missing estimate or bid counts as 0, open lots get 0 and closed lots 1, and end
            // times are compared by ticks.
            var keys = Locked(s => s.ItemsOf(s.Session(1000)).ToDictionary(i => i.ItemID, i => (
                Lot: (decimal)i.Lot + (i.ALot == "" ? 0 : 0.5m), Start: i.StartPrice, Estimate: i.LowEstimate ?? 0,
                Bid: s.StandingOf(i).Amount ?? 0, Open: s.IsOpen(i) ? 0m : 1m, Ends: (decimal)s.ClosingUtc(i).Ticks)));
            // Each entry pairs the picker text with the order the setting must hold, a key per
            // item ID, and whether the rows must descend.
            var orders = new (string Text, SortOrder Order, Func<int, decimal> Key, bool Down)[]
            {
                ("Lot/Sale Order Ascending", SortOrder.LotAscending, id => keys[id].Lot, false),
                ("Lot/Sale Order Descending", SortOrder.LotDescending, id => keys[id].Lot, true),
                ("Start Price Ascending", SortOrder.StartPriceAscending, id => keys[id].Start, false),
                ("Start Price Descending", SortOrder.StartPriceDescending, id => keys[id].Start, true),
                ("Estimated Price Ascending", SortOrder.EstimatedPriceAscending, id => keys[id].Estimate, false),
                ("Estimated Price Descending", SortOrder.EstimatedPriceDescending, id => keys[id].Estimate, true),
                ("Current Bid Amount Ascending)", SortOrder.BidAmountAscending, id => keys[id].Bid, false),
                ("Current Bid Amount Descending", SortOrder.BidAmountDescending, id => keys[id].Bid, true),
                // open lots first, soonest to close at the top
                ("Ending Time Ascending", SortOrder.TimeEndingAscending, id => keys[id].Open * 1e19m + keys[id].Ends, false),
                ("Ending Time Descending", SortOrder.TimeEndingDescending, id => keys[id].Ends, true),
            };
            try
            {
                // Each order is set through the filter page, in the same way a user would pick it.
                foreach (var o in orders)
                {
                    var filters = OpenFilters<ItemFiltersView>(page);
                    Picker(filters, "Sort Order").SelectedItem = o.Text;
                    Ui.Button(filters, "Submit").SendClicked();
                    // Waits for the page to show all 10 lots again after the re-sort.
                    Ui.WaitFor(() => Ui.Top == page && Rows(page).Count == 10, o.Text);
                    // The choice must also be stored in Settings.ItemSortOrder.
                    Assert.Equal((int)o.Order, Settings.ItemSortOrder);
                    var shown = Rows(page).Select(i => o.Key(i.ItemID)).ToList();
                    // Only key order is checked, so lots with equal keys may come in any order;
                    // the message lists the lots as shown.
                    Assert.True(shown.SequenceEqual(o.Down ? shown.OrderByDescending(k => k) : shown.OrderBy(k => k)), o.Text + ": " + Lots(page));
                }
                // Whatever the last order was, all ten lots, including 5A, are still listed.
                Assert.Equal("1,2,3,4,5,5A,6,7,8,9", string.Join(",", Rows(page).OrderBy(i => i.Lot).ThenBy(i => i.ALot).Select(i => i.Lot + i.ALot)));
            }
            finally { Settings.ItemSortOrder = saved; }
            Home();
        }

        [Fact]
        public void SessionItemsPageFindByLotAndSearchInTheSession()
        {
            FormsHost.Init();
            int saved = Settings.ItemSortOrder;
            // Lot order makes the lot strings below predictable.
            Settings.ItemSortOrder = (int)SortOrder.LotAscending;
            // Adds lots 10 to 14, so the session has 15 lots and needs two pages at 10 per page.
            var remove = AddItems(1000, 5, 10, "Extra lot");
            try
            {
                var page = Session("Spring Estate - Timed");
                // All 15 lots show while the page size is larger than 15.
                Assert.Equal(15, Rows(page).Count);

                // 10 a page: the last row brings page 2
                var filters = OpenFilters<ItemFiltersView>(page);
                Picker(filters, "Items Per Page").SelectedItem = 10;
                // At 10 per page the 15 lots fill two pages.
                Assert.Equal(new[] { "1", "2" }, Picker(filters, "Goto Page").Items);
                Ui.Button(filters, "Submit").SendClicked();
                Ui.WaitFor(() => Ui.Top == page && Lots(page) == "1,2,3,4,5,5A,6,7,8,9", "page 1 of 10");
                // Raising the appearing event on the tenth row, the last of page 1, adds page 2
                // below.
                Appear(Flow(page), 9);
                Ui.WaitFor(() => Lots(page) == "1,2,3,4,5,5A,6,7,8,9,10,11,12,13,14", "page 2 below");

                // find by lot: the page that holds it
                filters = OpenFilters<ItemFiltersView>(page);
                Ui.All<LabelEntry>(filters).First(e => e.LabelText == "Find By Lot").Entry.Text = "12";
                Ui.Button(filters, "Find Lot").SendClicked();
                // Find Lot shows the page that holds lot 12, page 2, with lots 10 to 14.
                Ui.WaitFor(() => Ui.Top == page && Lots(page) == "10,11,12,13,14", "the page of lot 12");
                Appear(Flow(page), 0);
                // Showing the first row brings page 1 back above, 15 rows in all.
                Ui.WaitFor(() => Rows(page).Count == 15, "page 1 above");

                // a lot that does not exist says so
                int alerts = FormsHost.Alerts.Count;
                filters = OpenFilters<ItemFiltersView>(page);
                Ui.All<LabelEntry>(filters).First(e => e.LabelText == "Find By Lot").Entry.Text = "99";
                Ui.Button(filters, "Find Lot").SendClicked();
                Ui.WaitFor(() => FormsHost.Alerts.Count > alerts, "the not-found alert");
                // Ui.LastAlert joins the title and message of the alert.
                Assert.Equal("Not Found: No item found with the lot: 99", Ui.LastAlert);

                // search inside the session
                filters = OpenFilters<ItemFiltersView>(page);
                var query = Ui.All<LabelEntry>(filters).First(e => e.LabelText == "Search Query").Entry;
                query.Text = "chair";
                // Completed, as the return key sends it, runs the search inside the session.
                query.SendCompleted();
                // Only lots 3, 7, 8 and 9 match "chair".
                Ui.WaitFor(() => Ui.Top == page && Lots(page) == "3,7,8,9", "the session's chairs");

                // Find Lot after a search looks in the whole session, as return in its entry does
                filters = OpenFilters<ItemFiltersView>(page);
                Ui.All<LabelEntry>(filters).First(e => e.LabelText == "Find By Lot").Entry.Text = "12";
                Ui.Button(filters, "Find Lot").SendClicked();
                // Lot 12 is outside the search results, yet it is found and its page shown.
                Ui.WaitFor(() => Ui.Top == page && Lots(page) == "10,11,12,13,14", "the page of lot 12");
            }
            finally { remove(); Settings.ItemSortOrder = saved; }
            Home();
        }

        [Fact]
        public void ItemsHiddenBeforeThePreAuctionPeriodAreComingSoon()
        {
            FormsHost.Init();
            // This session is still inside its pre-auction period in the store, so its items are
            // hidden.
            var list = SessionList(Sessions());
            list.SelectedItem = ((IList<AuctionSessionPublicMinimal>)list.ItemsSource).First(s => s.SessionTitle == "Fine Art - Live Webcast");
            Ui.WaitFor(() => Ui.Top is SessionItemListPage p && Ui.Text(p).Contains("Auction items coming soon!"), "the coming-soon notice");
            Assert.Contains("Bidding will open at ", Ui.Text(Ui.Top));
            // While hidden, the page shows the notice and opening time but no rows.
            Assert.Empty(Rows(Ui.Top));

            // the items are released: the page shows them when it appears again
            var page = Ui.Top;
            // The session object from the store is kept so that the same instance can be changed
            // and restored.
            var session = Locked(s => s.Sessions.First(x => x.Title == "Fine Art - Live Webcast"));
            int? period = session.PreAuctionPeriod;
            // A null period releases the items.
            Locked(s => session.PreAuctionPeriod = null);
            try
            {
                // Pushing a blank page and popping it makes the item list page appear again, which
                // reloads its items.
                page.Navigation.PushAsync(new ContentPage());
                Ui.WaitFor(() => Ui.Top != page);
                page.Navigation.PopAsync();
                Ui.WaitFor(() => Ui.Top == page && Rows(page).Count > 0, "the released items");
                Assert.DoesNotContain("Auction items coming soon!", Ui.Text(page));
            }
            finally { Locked(s => session.PreAuctionPeriod = period); }
            Home();
        }

        [Fact]
        public void LiveBiddingLinkOpensTheLiveSaleForAnApprovedBidder()
        {
            FormsHost.Init();
            // The start is saved so that finally can restore it.
            DateTime start = Locked(s => s.Session(1001).StartUtc);
            // A start five minutes ago makes the session live, so the live button can show.
            Locked(s => s.Session(1001).StartUtc = s.Now.AddMinutes(-5));
            // Signs in an account that is an approved bidder in this session.
            Accounts.SignIn("alice", "Alice-Pass1");
            try
            {
                var page = Session("Coins - Live Webcast");
                Ui.WaitFor(() => Ui.All<Button>((Element)Flow(page).Header).Any(b => b.Text == "Join the live auction" && b.IsVisible), "the live button");
                // The number of opened links so far lets the wait spot the new one.
                int opened = CrossShare.Opened.Count;
                Ui.All<Button>((Element)Flow(page).Header).First(b => b.Text == "Join the live auction").SendClicked();
                Ui.WaitFor(() => CrossShare.Opened.Count > opened, "the browser");
                // The link passes the registrant ID and the saved Settings.TransferToken, and
                // returns to the session's live page.
                Assert.Equal("https://www.auctionsite.example/account/transfer-login?registrantID=1&token=" + Settings.TransferToken
                    + "&returnUrl=www.auctionsite.example/live/1001", CrossShare.Opened.Last());
            }
            finally
            {
                // Restores the start and signs out; this test does not call Home.
                Locked(s => s.Session(1001).StartUtc = start);
                Accounts.SignOut();
            }
        }

        // ---- job 4: the item page ----

        [Fact]
        public void ItemPageShowsDetailsGalleryZoomVideoAndStepsThroughLots()
        {
            FormsHost.Init();
            var list = Session("Spring Estate - Timed");
            // Finds the list cell bound to item 10001.
            var cell = Ui.All<ItemListCell>(list).First(c => ((ItemListerPublic)c.BindingContext).ItemID == 10001);
            // Runs the command that TappedEffect attaches to the cell's image, as a tap on the
            // thumbnail would.
            TappedEffect.GetCommand(Ui.All<CachedImage>(cell).First()).Execute(null);
            Ui.WaitFor(() => Ui.Top is ItemPage p && Ui.Text(p).Contains("Lot 1"), "the item page");
            var page = (ItemPage)Ui.Top;
            string text = Ui.Text(page);
            Assert.Equal("Victorian walnut writing desk", page.Title);
            // The page shows the current bid, the currency and the bidder's name.
            Assert.Contains("Current Bid: 275.00 CAD by alice", text);
            Assert.Contains("Fall-front desk with brass fittings, circa 1880.", text);
            Assert.Contains("Bidding Ends In: ", text);

            // the gallery: the video first, then the item's 3 images
            var gallery = Ui.All<MediaGalleryScroller>(page).Single();
            var images = Ui.All<Image>(gallery).ToList();
            Assert.Single(Ui.All<WebView>(gallery));
            Assert.Equal(3, images.Count);
            // images[1] is the second image, since the video is a WebView and not an Image.
            Assert.Contains("/items/10001-2.jpg", ((UriImageSource)images[1].Source).Uri.ToString());

            // the video opens in the browser through the share plugin
            int opened = CrossShare.Opened.Count;
            ((IWebViewController)Ui.All<WebView>(gallery).Single()).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "about:blank"));
            // The link starts with the store's media root and the video path; the value after
            // "?v=" is not checked.
            Assert.StartsWith(Locked(s => s.MediaRoot) + "/videos/10001.mp4?v=", CrossShare.Opened.Skip(opened).Single());

            // zoom: the tapped image, then the next ones until the last
            Tap(images[1]);
            Ui.WaitFor(() => Ui.Top != page && Ui.All<ZoomViewPage>(Ui.Top).Any(), "the zoom page");
            var zoom = Ui.All<ZoomViewPage>(Ui.Top).Single();
            // Reads the zoom page's only image each time, since Next swaps its source.
            string Shown() => ((UriImageSource)Ui.All<Image>(zoom).Single().Source).Uri.ToString();
            Assert.Contains("/items/10001-2.jpg", Shown());
            // From the second image Next moves to the third, which is the last.
            Ui.Button(zoom, "Next").SendClicked();
            Assert.Contains("/items/10001-3.jpg", Shown());
            // On the last image Next is disabled and Previous enabled.
            Assert.False(Ui.Button(zoom, "Next").IsEnabled);
            Assert.True(Ui.Button(zoom, "Previous").IsEnabled);
            Ui.Top.Navigation.PopAsync();
            Ui.WaitFor(() => Ui.Top == page);

            // previous and next lot, in the list's order
            Assert.False(Ui.Button(page, "Previous Lot").IsEnabled);
            Ui.Button(page, "Next Lot").SendClicked();
            // Next Lot follows the session list's order and loads lot 2 onto the same page.
            Ui.WaitFor(() => page.Title == "Pair of brass candlesticks" && Ui.Text(page).Contains("Lot 2"), "the next lot");
            Ui.Button(page, "Previous Lot").SendClicked();
            Ui.WaitFor(() => page.Title == "Victorian walnut writing desk", "the previous lot");
            Home();
        }

        [Fact]
        public void GroupedItemsOfferOneAllOrSomeOfTheGroup()
        {
            FormsHost.Init();
            // Opens the item page straight for item 10009, with no list behind it.
            Ui.Main.NavigateTo(typeof(ItemPage), 10009, "Windsor side chair", null);
            Ui.WaitFor(() => Ui.Top is ItemPage p && Ui.Text(p).Contains("Choose how many:"), "the group's choices");
            var page = Ui.Top;
            // A choice counts as chosen when its button has the highlight colour.
            bool Chosen(string n) => Ui.Button(page, n).BackgroundColor == Color.FromHex("#d4f8d4");
            // Of the group's three lots, the one being shown, "2", starts out chosen.
            Assert.Equal(new[] { false, true, false }, new[] { "1", "2", "3" }.Select(Chosen)); // the lot shown

            // All chooses every lot of the group.
            Ui.Button(page, "All").SendClicked();
            Assert.Equal(new[] { true, true, true }, new[] { "1", "2", "3" }.Select(Chosen));
            // Tapping a chosen lot's button clears it.
            Ui.Button(page, "1").SendClicked();
            Assert.Equal(new[] { false, true, true }, new[] { "1", "2", "3" }.Select(Chosen));
            // One chooses only the first lot.
            Ui.Button(page, "One").SendClicked();
            Assert.Equal(new[] { true, false, false }, new[] { "1", "2", "3" }.Select(Chosen));

            // a lot on its own has no choice
            Ui.Main.NavigateTo(typeof(ItemPage), 10002, "Pair of brass candlesticks", null);
            Ui.WaitFor(() => Ui.Top is ItemPage p && Ui.Text(p).Contains("Lot 2"), "a single lot");
            Assert.DoesNotContain("Choose how many:", Ui.Text(Ui.Top));
            // Opened without a list, the item page has no Next Lot button.
            Assert.DoesNotContain(Ui.All<Button>(Ui.Top), b => b.Text == "Next Lot"); // no list to step through
            Home();
        }

        // ---- job 6: search ----

        [Fact]
        public void SearchFindsItemsByTextNarrowsByFacetsAndEmptySearchAsksForInput()
        {
            FormsHost.Init();
            Menu("Search Items");
            // Before any query, the search page asks for input.
            Ui.WaitFor(() => Ui.Top is SearchPage p && Ui.All<Label>(p).Any(l => l.Text == "Enter a search query or set some filters to begin" && l.IsVisible), "the empty search");
            var page = Ui.Top;
            var query = Ui.All<Entry>(page).First();
            // Lists the shown item IDs in order, for compact comparisons.
            string Found() => string.Join(",", Rows(page).Select(i => i.ItemID));

            query.Text = "brass";
            query.SendCompleted();
            // Two items match "brass", item 10002 before item 10001.
            Ui.WaitFor(() => Found() == "10002,10001", "brass");
            // The category picker offers only the categories of the current results, each with its
            // count.
            Assert.Equal(new[] { "-- All --", "Antiques (1)", "Furniture (1)" }, Picker(page, "Category").Items);

            // an empty search clears the list and asks again
            query.Text = "";
            query.SendCompleted();
            // An empty query clears the rows and shows the prompt again.
            Ui.WaitFor(() => Rows(page).Count == 0 && Ui.All<Label>(page).Any(l => l.Text.StartsWith("Enter a search query") && l.IsVisible), "the cleared search");

            query.Text = "brass";
            query.SendCompleted();
            Ui.WaitFor(() => Found() == "10002,10001", "brass again");
            // Pick selects the facet and closes the picker, which runs the search again.
            Pick(Picker(page, "Category"), "Furniture (1)");
            Ui.WaitFor(() => Found() == "10001", "brass furniture");

            // a chosen category that the next query's facets lack is dropped
            query.Text = "zeppelin";
            query.SendCompleted();
            // "zeppelin" matches nothing, so the "No Items Found" label shows.
            Ui.WaitFor(() => Ui.All<Label>(page).Any(l => l.Text == "No Items Found" && l.IsVisible), "no zeppelin");
            query.Text = "brass";
            query.SendCompleted();
            // The Furniture choice was dropped when "zeppelin" returned no such facet, so "brass"
            // matches every category again.
            Ui.WaitFor(() => Found() == "10002,10001", "brass in every category");
            Pick(Picker(page, "Category"), "Furniture (1)");
            Ui.WaitFor(() => Found() == "10001", "brass furniture again");

            // finished items, sorted by bid
            Pick(Picker(page, "Category"), "-- All --");
            Ui.WaitFor(() => Found() == "10002,10001", "all brass");
            query.Text = "silver";
            // The page's only switch brings in finished items; Completed is sent after it so the
            // search uses it.
            Ui.All<Switch>(page).Single().IsToggled = true;
            query.SendCompleted();
            Ui.WaitFor(() => Found() == "10007", "finished silver");
            // Finished items show their sold price.
            Assert.Contains("Sold For: 1,400.00", Ui.Text(page));
            Home();
        }

        [Fact]
        public void SearchPagesWhileScrolling()
        {
            FormsHost.Init();
            // Adds 25 open lots, 200 to 224, to session 1002, so a search for "zebra" needs two
            // pages at 20 per page.
            var remove = AddItems(1002, 25, 200, "Zebra lamp");
            try
            {
                Menu("Search Items");
                Ui.WaitFor(() => Ui.Top is SearchPage p && Ui.All<FlowListView>(p).Any(), "the search page");
                var page = Ui.Top;
                // Lot order is chosen before searching so the rows come back in lot order.
                Pick(Picker(page, "Sort By"), "Lot Number: Ascending");
                var query = Ui.All<Entry>(page).First();
                query.Text = "zebra";
                query.SendCompleted();
                Ui.WaitFor(() => Rows(page).Count == 20, "page 1");
                // Page 1 holds lots 200 to 219.
                Assert.Equal(Enumerable.Range(200, 20), Rows(page).Select(i => i.Lot));
                // Raising the appearing event on the twentieth row, the last of page 1, loads page
                // 2 below it.
                Appear(Flow(page), 19);
                Ui.WaitFor(() => Rows(page).Count == 25, "page 2");
                // Page 2 adds lots 220 to 224 after page 1.
                Assert.Equal(Enumerable.Range(200, 25), Rows(page).Select(i => i.Lot));
            }
            finally { remove(); }
            Home();
        }

        // ---- job 7: auctioneer info; job 8: terms ----

        [Fact]
        public void AuctioneerInfoShowsTheSitesAuctioneerOrAnErrorWithRetry()
        {
            FormsHost.Init();
            Menu("Auctioneer Info");
            Ui.WaitFor(() => Ui.Top is AuctioneerPage p && p.Title == "Northern Lights Auctions", "the auctioneer");
            string text = Ui.Text(Ui.Top);
            // The address lines are joined with newlines.
            Assert.Contains("120 King Street West,\nToronto, Ontario,\nM5H 1A1, Canada", text);
            Assert.Contains("416-555-0142", text);
            Assert.Contains("Estate, antique and collector auctions in Toronto since 1998.", text);

            // the server cannot find it for a while
            var auctioneer = Locked(s => s.Auctioneer(1));
            Locked(s => s.Auctioneers.Remove(auctioneer));
            try
            {
                Menu("Auctioneer Info");
                // While it is missing, the page shows an ErrorView in place of its content.
                Ui.WaitFor(() => Ui.Top is AuctioneerPage p && p.Content is ErrorView, "the error view");
            }
            finally { Locked(s => s.Auctioneers.Insert(0, auctioneer)); }
            // Retry reloads the page, which now finds the auctioneer again.
            Ui.Button(Ui.Top, "Retry").SendClicked();
            Ui.WaitFor(() => Ui.Top.Title == "Northern Lights Auctions", "the auctioneer after Retry");
            Home();
        }

        [Fact]
        public void TermsShowTheBuiltInPolicyOrAnAuctionsOwnTerms()
        {
            FormsHost.Init();
            Menu("Terms And Conditions");
            // From the menu, the terms page shows the built-in policy.
            Ui.WaitFor(() => Ui.Top is TermsAndConditonsPage p && Ui.Text(p).Contains("Your guarantee of safety online."), "the built-in terms");
            // That page is titled "Privacy Policy".
            Assert.Equal("Privacy Policy", Ui.Top.Title);

            // Given an auction ID, the page shows that auction's own terms.
            Ui.Top.Navigation.PushAsync(new TermsAndConditonsPage(100)); // as the approval form's link does
            Ui.WaitFor(() => Ui.Top is TermsAndConditonsPage p && Ui.Text(p).Contains("Auction:"), "the auction's terms");
            // The text joins the auction name, the auctioneer's name and the terms, with no space
            // after each colon.
            Assert.Equal("Auction:Spring Estate Auction\nAuctioneer:Northern Lights Auctions\n\nBids are binding. The auctioneer's decision is final.", Ui.Text(Ui.Top));

            // For an auction ID the store does not hold, the page falls back to the built-in
            // policy.
            Ui.Top.Navigation.PushAsync(new TermsAndConditonsPage(999)); // no such auction
            Ui.WaitFor(() => Ui.Top is TermsAndConditonsPage p && Ui.Text(p).Contains("Your guarantee of safety online."), "the built-in terms again");
            Home();
        }
    }
}
