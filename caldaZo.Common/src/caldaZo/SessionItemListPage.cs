/*
 * Shows one auction session's items as a paged list under a header. The header holds session
 * facts, the bidder's approval state and tabbed auction details. Each time the page appears,
 * initialize stops both timer loops and fetches a page of items, resolving a lot search or running
 * a keyword search first when one is set. On its first success it builds the UI; after that it
 * updates the header and items in place, then restarts the countdown and auto-refresh loops.
 * Scrolling to the first or last shown item loads the neighbouring page, and pagesLoaded keeps a
 * page from being fetched twice. Refresh, filter submission and error recovery call reset before
 * initialize, and the isLoading flag, checked through canExecute, keeps loaders from overlapping.
 */
namespace caldaZo
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using DLToolkit.Forms.Controls;
    using caldaZo.Common;
    using caldaZo.Common.components.elements;
    using caldaZo.Common.components.views;
    using caldaZo.Common.library.logic;
    using caldaZo.Common.library.models;
    using static caldaZo.Common.library.models.BiddingState;
    using static caldaZo.Common.library.models.Item;
    using caldaZo.Common.library.models.pub;
    using caldaZo.Common.library.utility;
    using caldaZo.Common.pages;
    using caldaZo.Common.resources;
    using Newtonsoft.Json;
    using Plugin.Share;
    using Xamarin.Forms;

    /// <summary>
    /// One instance serves one session and is kept across appearances. The UI tree is built once,
    /// and later appearances reuse it and refresh only its data. All mutable state lives in the
    /// fields below, and it is shared by the page's event handlers, its commands and the two timer
    /// loops.
    /// </summary>
    public class SessionItemListPage : ContentPageExtendedView
    {
        /// <summary>
        /// Seconds between auto-refresh passes in startAutoRefreshTimer. The delay comes before
        /// each fetch, so the first refresh happens one full interval after a load.
        /// </summary>
        private const int AUTO_REFRESH_INTERVAL_SECONDS = 20;
        /// <summary>
        /// Created in buildUIElements on the first successful load. It stays null after a failed
        /// first load, and initialize uses that null to tell a first build from an update.
        /// </summary>
        private FlowListView itemFlowListView;
        /// <summary>
        /// Backing collection of the list. Pages are appended at the end when scrolling down and
        /// inserted at the front when scrolling up. updateList changes existing entries in place,
        /// and reset empties the collection.
        /// </summary>
        private ObservableCollection<ItemListerPublic> flvItems = new ObservableCollection<ItemListerPublic>();
        /// <summary>
        /// One-based page number sent with the next request. LoadMoreCommand moves it forward or
        /// back, findByLot can jump it to the page holding a lot, and the filters page can set it
        /// directly.
        /// </summary>
        private int page = 1;
        /// <summary>
        /// Page size for both the item list request and the search request. It is 25 until the
        /// filters page submits another value, and reset leaves it unchanged.
        /// </summary>
        private int perPage = 25;
        /// <summary>
        /// Total matching items reported by the last successful load. LoadMoreCommand stops
        /// advancing once page times perPage reaches it; with 25 per page and 60 items, page 3 (3 ×
        /// 25 = 75) is the last page.
        /// </summary>
        private int availableItemsCount = 0;
        /// <summary>
        /// Item ID found by a lot search. When no item was last selected, initialize scrolls to it
        /// after loading. reset does not clear it.
        /// </summary>
        private int focusItemID = 0;
        /// <summary>
        /// Keyword filter from the filters page. When it is not blank, loadData replaces the
        /// session's items with search results.
        /// </summary>
        private string searchQuery = "";
        /// <summary>
        /// Lot number from the filters page. findByLot consumes it and clears it whether or not a
        /// match is found.
        /// </summary>
        private string lotQuery = "";
        /// <summary>
        /// Page numbers already fetched since the last reset, including pages fetched in search
        /// mode. Both paging directions in LoadMoreCommand skip over these.
        /// </summary>
        private List<int> pagesLoaded = new List<int>();

        /// <summary>
        /// Root layout kept as the page Content. It holds mainStacklayout at full size and the
        /// floating filters button near the lower-right corner, and reset puts it back in place of
        /// the error view.
        /// </summary>
        private RelativeLayout mainRelativeLayout = new RelativeLayout();
        /// <summary>
        /// Vertical stack holding the optional maintenance banner, followed by either the item list
        /// or the items-coming-soon scroll view.
        /// </summary>
        private StackLayout mainStacklayout = new StackLayout();
        private ErrorView errorView;
        /// <summary>
        /// A single filters page reused for every visit; its events are subscribed once in
        /// buildUIElements.
        /// </summary>
        private ItemFiltersView filtersPage = new ItemFiltersView();
        /// <summary>
        /// Cancellation source for the countdown loop. A new one is made each time the loop is
        /// started, and both initialize and OnDisappearing cancel the current one.
        /// </summary>
        private CancellationTokenSource countdownTokenSource;
        /// <summary>
        /// Cancellation source for the auto-refresh loop, handled the same way as the countdown
        /// source.
        /// </summary>
        private CancellationTokenSource autoRefreshTokenSource;
        private MaintenanceBannerView maintenanceBannerView;
        /// <summary>
        /// Most recent details passed to updateTopSection. The top button's click handler reads the
        /// approval status from here, so it reflects the latest load and not the first one.
        /// </summary>
        private SessionDetails latestSessionDetails;
        /// <summary>
        /// Floating button that opens the filters page. It is disabled while initialize loads data
        /// and while the filters page is being pushed.
        /// </summary>
        private ImageButton showFiltersButton = new ImageButton()
        {
            BackgroundColor = Color.ForestGreen,
            Source = "filters",
            CornerRadius = 30,
            Padding = 15,
        };

        /// <summary>
        /// Only stores the session and sets up the page chrome. No data is loaded here; OnAppearing
        /// runs initialize each time the page is shown.
        /// </summary>
        public SessionItemListPage(AuctionSessionPublicMinimal session)
        {
            this.Session = session;

            this.Title = this.Session.SessionTitle;
            // The menu item opens the app's side menu by setting IsPresented on the application's
            // main page, which must be a MainPage for this cast to succeed.
            this.ToolbarItems.Add(new ToolbarItem("Menu", string.Empty, () => { ((MainPage)Xamarin.Forms.Application.Current.MainPage).IsPresented = true; }));
            // The error view is built once and swapped in as Content whenever loading fails.
            // OnAppearing compares Content to it to decide whether to reset.
            this.errorView = new ErrorView(this);

            this.BackgroundColor = Color.White;

            // Content starts as the root layout, which stays empty until buildUIElements fills it
            // after the first successful load.
            this.Content = this.mainRelativeLayout;

            // If first time opening a timed auction then sort items by time left
            if (Settings.ItemSortOrder == -1 && (BiddingStateType)Enum.Parse(typeof(BiddingStateType), session.BiddingState) == BiddingStateType.TimedBidding)
            {
                // Enum.Parse throws if the session's BiddingState string can't be parsed as a
                // BiddingStateType. Once the order is written here, the stored value is no longer
                // -1, so this default applies only while the sort order is still unset.
                Settings.ItemSortOrder = (int)ItemsListSortOrder.TimeLeftOpenFirst;
            }
        }

        // Define private properties used on this page
        private AuctionSessionPublicMinimal Session { get; set; }

        /// <summary>
        /// Action button for approved bidders in live sessions, labelled "Join the live auction".
        /// Its click handler is attached in buildUIElements, and it stays hidden until
        /// updateTopSection shows it.
        /// </summary>
        private Button topButton = new Button()
        {
            WidthRequest = 250,
            HorizontalOptions = LayoutOptions.Center,
            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
            Margin = new Thickness(0, 5, 0, 0),
            CornerRadius = 10,
            IsVisible = false
        };

        /// <summary>
        /// Second action button, used for "Get Approved to Bid!". Its click opens the approval
        /// page, or sign-in when the user is logged out.
        /// </summary>
        private Button top2Button = new Button()
        {
            WidthRequest = 250,
            HorizontalOptions = LayoutOptions.Center,
            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
            Margin = new Thickness(0, 5, 0, 0),
            CornerRadius = 10,
            IsVisible = false
        };

        /// <summary>
        /// Main status label in the header. updateTopSection sets its text and colour from the
        /// bidding state and the approval status.
        /// </summary>
        private Label topLabel = new Label()
        {
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 5),
            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
            IsVisible = false
        };

        /// <summary>
        /// Secondary status label, used only for the approved case of timed, silent and pre-live
        /// sessions. That case narrows its margin, so updateTopSection restores the margin on every
        /// call.
        /// </summary>
        private Label top2Label = new Label()
        {
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 5),
            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
            IsVisible = false
        };

        /// <summary>
        /// Shown inside the list header when a load returns no items. initialize recomputes its
        /// visibility on each later load.
        /// </summary>
        private Label noResults = new Label()
        {
            Text = "No Results Found",
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = 18,
            Margin = new Thickness(0, 50),
            IsVisible = false
        };

        /// <summary>
        /// Banner giving the time bidding opens before the pre-auction period. It joins the header
        /// only when the first load falls before that period, though updateTopSection keeps
        /// updating its text and visibility.
        /// </summary>
        private Label preAuctionLabel = new Label()
        {
            Text = string.Empty,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            HorizontalTextAlignment = TextAlignment.Center,
            FontFamily = Constants.FontFamily,
            FontAttributes = FontAttributes.Bold,
            BackgroundColor = Color.OrangeRed,
            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
            IsVisible = false
        };

        /// <summary>
        /// Called from OnAppearing and from the refresh command. If the load returns null, the
        /// error view replaces Content and the filters button stays disabled until a later run
        /// succeeds.
        /// </summary>
        private async Task initialize()
        {
            this.showFiltersButton.IsEnabled = false;

            if (App.MaintenanceMode.UpComming)
            {
                // The banner view is created once and reused on later runs.
                if (this.maintenanceBannerView == null)
                {
                    this.maintenanceBannerView = new MaintenanceBannerView();
                }

                this.mainStacklayout.Children.Add(this.maintenanceBannerView);
            }

            // Both loops are cancelled before loading so that they stop before the calls further
            // down start new ones with fresh token sources.
            if (this.countdownTokenSource != null && !this.countdownTokenSource.IsCancellationRequested)
            {
                this.countdownTokenSource.Cancel();
            }

            if (this.autoRefreshTokenSource != null && !this.autoRefreshTokenSource.IsCancellationRequested)
            {
                this.autoRefreshTokenSource.Cancel();
            }

            // loadData may first run a lot search that changes page and focusItemID, then fetches
            // that page. A null result means a failed request, a loader still busy after the wait,
            // or an exception.
            SessionDetails loadedSessionDetails = await this.loadData();
            if (loadedSessionDetails == null)
            {
                this.Content = this.errorView;
                return;
            }
            else
            {
                // If its the first time this page is being rendered then create the UI elements and add to page
                if (this.itemFlowListView == null)
                {
                    // First success: builds the list, header, handlers and layout, and fills
                    // flvItems along the way.
                    this.buildUIElements(loadedSessionDetails);
                }
                else
                {
                    // Later runs keep the existing UI. After reset, flvItems is empty, so
                    // updateList adds the new page; otherwise, for example when returning from
                    // another page, only items already in the list are updated.
                    this.updateTopSection(loadedSessionDetails);

                    this.updateList(loadedSessionDetails.items);

                    // A session first shown without items moves its top section onto the list once
                    // items arrive.
                    if (this.itemFlowListView.Parent == null && loadedSessionDetails.items.Count > 0
                        && this.mainStacklayout.Children.OfType<ScrollView>().FirstOrDefault() is ScrollView emptyScrollView
                        && emptyScrollView.Content is StackLayout emptyStack
                        && emptyStack.Children.FirstOrDefault() is StackLayout topSectionStack)
                    {
                        // The match relies on the layout buildUIElements builds for an empty
                        // session, where the first ScrollView in mainStacklayout wraps a
                        // StackLayout whose first child is the header stack. The header is
                        // detached from that stack before it becomes part of the list header.
                        emptyStack.Children.Remove(topSectionStack);
                        this.mainStacklayout.Children.Remove(emptyScrollView);
                        this.itemFlowListView.Header = new StackLayout() { HorizontalOptions = LayoutOptions.Center, WidthRequest = Xamarin.Forms.Application.Current.MainPage.Width, Children = { topSectionStack } };
                        this.mainStacklayout.Children.Add(this.itemFlowListView);
                        topSectionStack.Children.Add(this.noResults);
                    }
                    // isNowBeforePreAuctionPeriod is nullable. When it has a value, "No Results"
                    // can show only outside the pre-auction window; when it is null, only if the
                    // session doesn't hide items. The list must also be empty, so a null flag,
                    // PreAuctionPeriodHidesItems false and zero items shows the label.
                    this.noResults.IsVisible = (!loadedSessionDetails.isNowBeforePreAuctionPeriod ?? !loadedSessionDetails.PreAuctionPeriodHidesItems) && loadedSessionDetails.items.Count == 0;
                    this.preAuctionLabel.IsVisible = loadedSessionDetails.isNowBeforePreAuctionPeriod == true;
                }

                // Start timer for countdown ticking
                this.startCountDownTimer(loadedSessionDetails);

                // Start timer for refreshing auction items
                this.startAutoRefreshTimer(loadedSessionDetails);
            }

            // Reached only on the successful path; the early return above leaves the button
            // disabled while the error view is shown.
            this.showFiltersButton.IsEnabled = true;

            if (this.LastSelectedItem != null)
            {
                // LastSelectedItem takes precedence over a lot-search focus. Within this class
                // only reset changes it, by clearing it. The scroll is immediate, without
                // animation.
                this.itemFlowListView.FlowScrollTo(this.LastSelectedItem, ScrollToPosition.Start, false);
            }
            else if (this.focusItemID > 0)
            {
                // Scroll to the item found by the lot search.
                var item = loadedSessionDetails.items.Find(x => x.ItemID == this.focusItemID);
                // The lot search set page to the page containing this item, so the item is looked
                // up among the items just loaded.
                this.itemFlowListView.FlowScrollTo(item, ScrollToPosition.Start, false);
            }
        }

        /// <summary>
        /// Last size seen by OnSizeAllocated; a call whose width and height match it is ignored.
        /// </summary>
        private double screenWidth;
        private double screenHeight;
        /// <summary>
        /// Most recent appearing item with a positive ID, recorded by LoadMoreCommand. It is the
        /// scroll anchor after a size change and is passed to the auto-refresh fetch.
        /// </summary>
        private ItemListerPublic lastLoadedItem = null;
        /// <summary>
        /// Acts only on iOS. A change of size, such as an orientation change, scrolls the list back
        /// to lastLoadedItem. When nothing has loaded yet, the call just records the new size.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Device.RuntimePlatform != Device.iOS)
            {
                return;
            }

            // Due to issue with iOS rendering after screen orientation change we have to re-render same list again to flow list view auto scrolls to appropriate element.
            if (this.screenWidth != width || this.screenHeight != height)
            {
                this.screenWidth = width;
                this.screenHeight = height;

                if (width > height)
                {
                    if (this.lastLoadedItem != null)
                    {
                        this.itemFlowListView.FlowScrollTo(this.lastLoadedItem, ScrollToPosition.Start, false);
                    }
                }
                else
                {
                    if (this.lastLoadedItem != null)
                    {
                        this.itemFlowListView.FlowScrollTo(this.lastLoadedItem, ScrollToPosition.Start, false);
                    }
                }
            }
        }

        /// <summary>
        /// Backing field for IsRefreshing. RefreshCommand checks it to ignore pull-to-refresh
        /// gestures while a refresh is already running.
        /// </summary>
        private bool isRefreshing;

        /// <summary>
        /// Raises PropertyChanged so bindings can follow it. The list copies this value only once,
        /// when it is created in buildUIElements.
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return this.isRefreshing;
            }

            set
            {
                this.isRefreshing = value;
                this.OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// A new Command is built on each get, and the list keeps the instance it received in
        /// buildUIElements. A refresh clears paging state and items, reloads from page 1 with the
        /// current filters, then stops the spinner.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (!this.isRefreshing)
                    {
                        this.IsRefreshing = true;
                        this.reset();
                        await this.initialize();
                        this.IsRefreshing = false;
                        // The list shows its own spinner after a pull, so that spinner has to be
                        // cleared directly here.
                        this.itemFlowListView.IsRefreshing = false;
                    }
                });
            }
        }

        /// <summary>
        /// True while a loader's request is in flight. loadData, findByLot and loadItemsByIDData
        /// set it and clear it in their finally blocks.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// Item to scroll back to after initialize. It is public so it can be set from outside this
        /// class, and reset clears it.
        /// </summary>
        public ItemListerPublic LastSelectedItem = null;

        /// <summary>
        /// Bound to the list's item-appearing command, so it runs for every item that comes into
        /// view, with that item as the parameter. Only the last and first items in flvItems trigger
        /// loads; any other item only updates lastLoadedItem.
        /// </summary>
        public ICommand LoadMoreCommand
        {
            get
            {
                return new Command(async (sender) =>
                {
                    if (!this.isLoading)
                    {
                        // Items without a positive ID are not kept as scroll anchors.
                        if (sender != null && ((ItemListerPublic)sender).ItemID > 0)
                        {
                            this.lastLoadedItem = (ItemListerPublic)sender;
                        }

                        // If last item appears
                        if (((ItemListerPublic)sender).ItemID == this.flvItems[this.flvItems.Count - 1].ItemID)
                        {
                            // Check to make sure we didn't swipe too fast, without this it tries to load page that got loaded already
                            while (this.pagesLoaded.Contains(this.page))
                            {
                                // Also, stop at max page if all items are already on screen
                                if (this.page * this.perPage >= this.availableItemsCount)
                                {
                                    // Cap for fast scrolling: once this page reaches the reported
                                    // total, the page stops advancing. With 25 per page and 60
                                    // items it stops at page 3, and since that page is already
                                    // loaded, nothing is fetched.
                                    break;
                                }

                                // Skips pages that are already loaded. With pages 1 and 2 loaded
                                // and page at 1, page moves to 3 before the fetch.
                                this.page++;
                            }

                            // Throttling to avoid getting data again
                            if (!this.pagesLoaded.Contains(this.page))
                            {
                                // loadData requests this.page, so the page chosen above is the one
                                // fetched. A busy loader or a failure returns null, and nothing is
                                // added.
                                SessionDetails auctionSessionDetails = await this.loadData();
                                if (auctionSessionDetails != null)
                                {
                                    foreach (var item in auctionSessionDetails.items)
                                    {
                                        // New items are appended in server order after the ones
                                        // already shown.
                                        this.flvItems.Add(item);
                                    }
                                }
                            }
                        }
                        else if (((ItemListerPublic)sender).ItemID == this.flvItems[0].ItemID && this.page > 1)
                        {
                            // Scrolling up from a later page, for example after a lot search
                            // jumped to page 4, walks back to the nearest unloaded page. With
                            // pages 3 and 4 loaded and page at 4, it stops at 2.
                            while (this.pagesLoaded.Contains(this.page))
                            {
                                this.page--;
                            }

                            // Reaching 0 means every earlier page is already loaded.
                            if (this.page > 0)
                            {
                                var auctionSessionDetails = await this.loadData();
                                if (auctionSessionDetails != null)
                                {
                                    for (int index = 0; index < auctionSessionDetails.items.Count; index++)
                                    {
                                        // Inserting each item at its own index keeps the fetched
                                        // page in order, ahead of the existing items.
                                        this.flvItems.Insert(index, auctionSessionDetails.items[index]);
                                    }

                                    // Scrolls back to the item that was on top, so the view
                                    // doesn't jump by the height of the inserted page.
                                    this.itemFlowListView.FlowScrollTo((ItemListerPublic)sender, ScrollToPosition.Start, false);
                                }
                            }
                            else
                            {
                                // Returns page to a valid one-based value. A later forward scroll
                                // then steps past the loaded pages from there.
                                this.page = 1;
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Waits for an in-flight loader through at most three 200 ms delays, about 600 ms in all,
        /// and returns false if isLoading is still set. Callers set isLoading themselves after it
        /// returns true.
        /// </summary>
        private async Task<bool> canExecute()
        {
            // Wait if an existing item data loading task is going on.
            if (this.isLoading)
            {
                int retryCount = 0;

                while (this.isLoading && retryCount < 3)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(200));
                    retryCount += 1;
                }

                if (this.isLoading)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Used by the auto-refresh loop to refetch the shown items, passing the last appearing
        /// item and the current list. It returns null when another load is still running after
        /// canExecute's wait, or after logging an exception.
        /// </summary>
        private async Task<List<ItemListerPublic>> loadItemsByIDData()
        {
            try
            {
                if (await this.canExecute())
                {
                    this.isLoading = true;

                    return await Items.LoadItemsByIDData(this.lastLoadedItem, this.flvItems);
                }

                return null;
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                return null;
            }
            finally
            {
                this.isLoading = false;
            }
        }

        /// <summary>
        /// Asks the API which page of the session holds the lot in lotQuery, using the current page
        /// size and sort order. On a match it sets page and focusItemID for the load that follows;
        /// otherwise it shows an alert. lotQuery is cleared in finally, so each submitted lot is
        /// looked up once.
        /// </summary>
        private async Task findByLot()
        {
            // Check if there is any Lot query
            if (string.IsNullOrWhiteSpace(this.lotQuery))
            {
                return;
            }

            // When another load is still running, the method returns before the finally block, so
            // lotQuery is kept and tried again on the next loadData.
            if (!await this.canExecute())
            {
                return;
            }

            this.isLoading = true;

            try
            {
                // Find Item by Lot
                var response = await Api.SendRequestAsync(
                    System.Net.Http.HttpMethod.Get,
                    App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Items_FindByLot,
                    new Dictionary<string, object>() {
                    { "aus", this.Session.SessionID },
                    { "ps", this.perPage },
                    { "lot", this.lotQuery },
                    { "so", (ItemsListSortOrder)Settings.ItemSortOrder }
                    });

                if (response.IsSuccessStatusCode)
                {
                    var itemFindLotResult = JsonConvert.DeserializeObject<ItemFindLotResult>(await response.Content.ReadAsStringAsync());

                    if (itemFindLotResult != null && itemFindLotResult.ItemID > 0)
                    {
                        // The return still runs the finally block, which clears isLoading and
                        // lotQuery.
                        this.page = itemFindLotResult.PageNumber;
                        this.focusItemID = itemFindLotResult.ItemID;
                        return;
                    }
                }

                // Reached for a non-success status, a null result or a non-positive item ID. In
                // that case page keeps the value it already had.
                await this.DisplayAlert("Not Found", "No item found with the lot: " + this.lotQuery, "Okay");
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                await this.DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
            }
            finally
            {
                this.isLoading = false;
                this.lotQuery = string.Empty;
            }
        }

        /// <summary>
        /// Fetches one page of the session's items for the current page, page size and sort order,
        /// and records the page in pagesLoaded. With a keyword search it first fetches the session
        /// with a one-item page, then takes the items and the total from the search endpoint. It
        /// returns null on failure, on a busy loader or on a logged exception.
        /// </summary>
        private async Task<SessionDetails> loadData()
        {
            // If lot query is there, try to find page number from Lot number and load work on that.
            if (!string.IsNullOrWhiteSpace(this.lotQuery))
            {
                // Runs before the busy check below. findByLot clears isLoading in its finally
                // block, so the item request can follow straight after it.
                await this.findByLot();
            }

            // Get items for current Auction
            try
            {
                if (!await this.canExecute())
                {
                    return null;
                }

                this.isLoading = true;

                // In search mode, page and page size are both 1 because only the session fields of
                // this response are kept; the items come from the search request further down.
                var response = await Api.SendRequestAsync(
                    System.Net.Http.HttpMethod.Get,
                    App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Auctions_GetSessionItemList.Replace("{{auctionID}}", this.Session.AuctionID.ToString()),
                    new Dictionary<string, object>() {
                    { "sessionId", this.Session.SessionID },
                    { "p", string.IsNullOrWhiteSpace(this.searchQuery) ? this.page : 1 },
                    { "ps", string.IsNullOrWhiteSpace(this.searchQuery) ? this.perPage : 1 },
                    { "so", (ItemsListSortOrder)Settings.ItemSortOrder },
                    { "v", 1 }
                        });

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    var auctionSessionDetails = JsonConvert.DeserializeObject<SessionDetails>(result);

                    // Set additional data attributes not returned from API
                    auctionSessionDetails.items.ForEach(i =>
                    {
                        // Copies the session's pre-auction fields and session date onto each item.
                        // In search mode these items are then replaced.
                        i.PreAuctionPeriod = auctionSessionDetails.PreAuctionPeriod;
                        i.PreAuctionPeriodHidesItems = auctionSessionDetails.PreAuctionPeriodHidesItems;
                        i.SessionDate = auctionSessionDetails.auction.SessionDate;
                    });

                    // Keep track of all the pages that have been loaded from memory already.
                    if (!this.pagesLoaded.Contains(this.page))
                    {
                        // The page is recorded before the search branch, so it also counts as
                        // loaded in search mode, even when the search request then fails.
                        this.pagesLoaded.Add(this.page);
                    }

                    // If doing a keyword search then return those results instead
                    if (!string.IsNullOrWhiteSpace(this.searchQuery))
                    {
                        // Each search page load sends an analytics event with the query text and
                        // the session ID.
                        App.GoogleAnalytics.SendEvent("SessionItemList - Items Searched", new Dictionary<string, string>() { { "Query Text", this.searchQuery }, { "SessionID", this.Session.SessionID.ToString() } });

                        var searchResponse = await Api.SendRequestAsync(
                                System.Net.Http.HttpMethod.Get,
                                App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.CloudSearch_Items,
                                new Dictionary<string, object>() {
                                { "asi", this.Session.SessionID },
                                { "p", this.page },
                                { "ps", this.perPage },
                                { "so", (ItemsListSortOrder)Settings.ItemSortOrder },
                                { "q", this.searchQuery }
                                    });

                        if (searchResponse.IsSuccessStatusCode)
                        {
                            var searchResults = JsonConvert.DeserializeObject<SessionDetails>(await searchResponse.Content.ReadAsStringAsync());
                            // The search results replace both the session's items and its total,
                            // so paging follows the search count.
                            auctionSessionDetails.items = searchResults.items;
                            auctionSessionDetails.availableItemsCount = searchResults.totalItems;

                            // Set data attributes for search results items as well
                            foreach (ItemListerPublic item in auctionSessionDetails.items)
                            {
                                // Search items are separate objects from the ones the ForEach
                                // above updated, so they get the page number, the approval status
                                // and the pre-auction fields here.
                                item.OnPage = this.page;
                                item.BidderApprovalStatus = auctionSessionDetails.auction.BidderApprovalStatus;
                                item.PreAuctionPeriod = auctionSessionDetails.PreAuctionPeriod;
                                item.PreAuctionPeriodHidesItems = auctionSessionDetails.PreAuctionPeriodHidesItems;
                                item.SessionDate = auctionSessionDetails.auction.SessionDate;
                            }

                            // This total caps forward paging in LoadMoreCommand.
                            this.availableItemsCount = auctionSessionDetails.availableItemsCount;

                            return auctionSessionDetails;
                        }
                    }
                    else
                    {
                        // Or just return regular items
                        foreach (ItemListerPublic item in auctionSessionDetails.items)
                        {
                            // OnPage records which page each item came from; every item also takes
                            // the bidder's approval status for the auction.
                            item.OnPage = this.page;
                            item.BidderApprovalStatus = auctionSessionDetails.auction.BidderApprovalStatus;
                        }

                        this.availableItemsCount = auctionSessionDetails.availableItemsCount;

                        return auctionSessionDetails;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                return null;
            }
            finally
            {
                this.isLoading = false;
            }

            // Reached only when the search request fails, because every other path returns inside
            // the try.
            return null;
        }

        /// <summary>
        /// Rebuilds the header's status area from a load. It hides both buttons and both status
        /// labels, then shows the ones that match the bidding state and the approval status. It
        /// also stores the details for the top button's handler and updates the pre-auction label.
        /// </summary>
        private void updateTopSection(SessionDetails auctionSessionDetails)
        {
            this.latestSessionDetails = auctionSessionDetails;

            this.topButton.IsVisible = false;
            this.top2Button.IsVisible = false;
            this.topLabel.IsVisible = false;
            this.top2Label.IsVisible = false;
            // Restores the default margin, because the approved timed case below pulls this label
            // closer with negative margins.
            this.top2Label.Margin = new Thickness(0, 0, 0, 5);

            // If the auction is already closed then skip logic below but show "Conculded" message
            switch (auctionSessionDetails.auction.BiddingState)
            {
                // Live sessions: approved bidders get the join button, and denied or
                // card-blacklisted bidders get a red notice. Anyone else, including a bidder with
                // no status, gets the approval button.
                case BiddingStateType.LiveBidding:
                case BiddingStateType.LiveBiddingOnly:
                    // If bidder got type with auctioner then show approved
                    if (auctionSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.Approved)
                    {
                        this.topButton.Text = "Join the live auction";
                        this.topButton.BackgroundColor = Color.FromHex(Constants.Color_Green);
                        this.topButton.TextColor = Color.White;
                        this.topButton.IsVisible = true;
                    }
                    else if (auctionSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.Denied ||
                        auctionSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.CreditCardBlackListed)
                    {
                        this.topLabel.Text = "Approval Denied. The auctioneer of this auction has denied your request to participate in this auction!";
                        this.topLabel.TextColor = Color.FromHex(Constants.Color_Red);
                        this.topLabel.IsVisible = true;
                    }
                    else
                    {
                        this.top2Button.Text = "Get Approved to Bid!";
                        this.top2Button.BackgroundColor = Color.FromHex(Constants.Color_Green);
                        this.top2Button.TextColor = Color.White;
                        this.top2Button.IsVisible = true;
                    }

                    break;
                case BiddingStateType.TimedBidding:
                case BiddingStateType.SilentBidding:
                case BiddingStateType.PreLiveBidding:
                case BiddingStateType.PreLiveBiddingOnly:
                    // Timed, silent and pre-live sessions: a null status shows the approval
                    // button. Any status other than approved, denied or blacklisted falls through
                    // to the pending message.
                    if (auctionSessionDetails.auction.BidderApprovalStatus == null)
                    {
                        this.top2Button.Text = "Get Approved to Bid!";
                        this.top2Button.BackgroundColor = Color.FromHex(Constants.Color_Green);
                        this.top2Button.TextColor = Color.White;
                        this.top2Button.IsVisible = true;
                    }
                    else if (auctionSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.Approved)
                    {
                        this.topLabel.Text = "You're Approved!";
                        this.topLabel.TextColor = Color.FromHex(Constants.Color_Green);
                        this.topLabel.IsVisible = true;

                        this.top2Label.Text = "You are approved to bid in the auction.";
                        this.top2Label.IsVisible = true;
                        this.top2Label.Margin = new Thickness(0, -3, 0, -3);
                    }
                    else if (auctionSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.Denied ||
                          auctionSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.CreditCardBlackListed)
                    {
                        this.topLabel.Text = "Approval Denied. The auctioneer of this auction has denied your request to participate in this auction!";
                        this.topLabel.TextColor = Color.FromHex(Constants.Color_Red);
                        this.topLabel.IsVisible = true;
                    }
                    else
                    {
                        this.topLabel.Text = "Approval Pending. You already submitted your info but you need to wait for the auctioneer to approve you before you can participate in the auction.";
                        this.topLabel.TextColor = Color.FromHex(Constants.Color_Green);
                        this.topLabel.IsVisible = true;
                    }

                    break;
                case BiddingStateType.Finished:
                    // "Concluded" shows only when there is no different following session, that
                    // is, when NextSessionID is null, 0 or equal to this session's ID. Otherwise
                    // all top controls stay hidden.
                    if (auctionSessionDetails.auction.NextSessionID == null ||
                        auctionSessionDetails.auction.NextSessionID == 0 ||
                        auctionSessionDetails.auction.NextSessionID == auctionSessionDetails.auction.SessionID)
                    {
                        this.topLabel.Text = "Auction Concluded";
                        this.topLabel.TextColor = Color.FromHex(Constants.Color_Red);
                        this.topLabel.IsVisible = true;
                    }

                    break;
                case BiddingStateType.BiddingLocked:
                    this.topLabel.Text = "Bidding Currently Locked! Absentee bidding has been disabled while an associated live auction is in progress.";
                    this.topLabel.TextColor = Color.FromHex(Constants.Color_Red);
                    this.topLabel.IsVisible = true;
                    break;
                case BiddingStateType.NoBidding:
                default:
                    // Special handling for auctioneers that take bids on their own website
                    if (new int[] { 1201, 1593, 1793, 1801, 1629, 1882, 1982, 2001, 1021 }.Contains(auctionSessionDetails.auction.AuctioneerID))
                    {
                        // For auctioneers in the ID list above, a future session that has a
                        // website shows that address. The break leaves the switch, so the generic
                        // no-bidding text below is skipped.
                        if (auctionSessionDetails.auction.SessionDate > DateTime.Now && auctionSessionDetails.auction.AuctioneerWebsite != null && auctionSessionDetails.auction.AuctioneerWebsite.Length > 0)
                        {
                            string url = (auctionSessionDetails.auction.AuctioneerWebsite.StartsWith("http://") ? string.Empty : "http://") + auctionSessionDetails.auction.AuctioneerWebsite;

                            this.topLabel.Text = "Bidding Available on Auctioneer's Website. " + url;
                            this.topLabel.TextColor = Color.FromHex(Constants.Color_Red);
                            this.topLabel.IsVisible = true;
                            break;
                        }
                    }

                    // Reached for NoBidding, for unlisted states, and for listed auctioneers whose
                    // session is past or has no website.
                    this.topLabel.Text = "No Online Bidding. This auction doesn't have online bidding.";
                    this.topLabel.TextColor = Color.FromHex(Constants.Color_Red);
                    this.topLabel.IsVisible = true;
                    break;
            }

            // Show pre-auction label only if prelive bidding is set
            if (auctionSessionDetails.isNowBeforePreAuctionPeriod == true)
            {
                // Builds the opening time from the pre-auction date: the year, then month and day
                // with a suffix from Util.GetDaySuffix, then the hour with AM/PM, then the
                // auction's time zone name.
                this.preAuctionLabel.Text = "Bidding will open at " + auctionSessionDetails.PreAuctionPeriodDate.Year + " " + auctionSessionDetails.PreAuctionPeriodDate.ToString("MMMM dd") + Util.GetDaySuffix(auctionSessionDetails.PreAuctionPeriodDate.Day) + auctionSessionDetails.PreAuctionPeriodDate.ToString(", htt ") + auctionSessionDetails.auction.TimeZoneName;
                this.preAuctionLabel.IsVisible = true;
            }
            else
            {
                this.preAuctionLabel.IsVisible = false;
            }
        }

        /// <summary>
        /// Runs once, on the first successful load. The click handlers and the cell template
        /// capture this first auctionSessionDetails, so their NextPrevData does not change on later
        /// refreshes; the approval status is read from the latest load. Any exception replaces the
        /// page with the error view.
        /// </summary>
        private void buildUIElements(SessionDetails auctionSessionDetails)
        {
            try
            {
                // The column template creates an ItemListCell for each item and hands it the
                // navigation and this page. FlowItemAppearingCommand passes every appearing item
                // to LoadMoreCommand. A 300 minimum column width with proportional expansion lets
                // wider screens fit several columns.
                this.itemFlowListView = new FlowListView
                {
                    SeparatorVisibility = SeparatorVisibility.None,
                    HasUnevenRows = true,
                    FlowUseAbsoluteLayoutInternally = true,
                    FlowColumnExpand = FlowColumnExpand.Proportional,
                    FlowColumnTemplate = new DataTemplate(() => new ItemListCell(this.Navigation, this, auctionSessionDetails.NextPrevData)), // Pass in next prev data so the cell can tell user if they reach the end
                    FlowItemsSource = this.flvItems,
                    IsPullToRefreshEnabled = true,
                    RefreshCommand = this.RefreshCommand,
                    IsRefreshing = this.IsRefreshing,
                    FlowItemAppearingCommand = this.LoadMoreCommand,
                    FlowColumnMinWidth = 300,
                };

                // Fills flvItems from the first page before the header is put together.
                this.updateList(auctionSessionDetails.items);

                var topSectionStack = new StackLayout() { HorizontalOptions = LayoutOptions.Center };

                // Build section that shows in top of auction items
                this.updateTopSection(auctionSessionDetails);

                // Set Button Events
                this.topButton.Clicked += async (sender, e) =>
                {
                    // Logged-out users go to sign-in. Logged-in users whose latest status is
                    // denied, pending or card-blacklisted get an explanation page, and anyone else
                    // launches live bidding.
                    if (await Settings.IsLoggedIn())
                    {
                        if (this.latestSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.Denied)
                        {
                            await this.Navigation.PushAsync(new ShowMessagePage("Approval Denied", "You have been denied from bidding in this auction.", "The auctioneer has looked over your details and has decided to deny you from participating in this particular auction.\n\nNote that this denial is only for this specific auction, your ability to bid in other auctions isn't impacted.\n\nFor more information on the approval process for this auction and / or the reason you have been denied please contact the auctioneer directly."));
                        }
                        else if (this.latestSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.Pending)
                        {
                            await this.Navigation.PushAsync(new ShowMessagePage("Approval Pending", "Your approval to bid in this auction is currently pending.", "The auctioneer knows you want to bid, but they want to check your details first.\n\nAfter the auctioneer checks your submitted information they will either approve or deny your request to bid in this auction.You will be sent an email to notify you when you have been approved(or denied).\n\nThank you for your patience. ", auctionSessionDetails.auction.SessionID));
                        }
                        else if (this.latestSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.CreditCardBlackListed)
                        {
                            await this.Navigation.PushAsync(new ShowMessagePage("Approval Denied", "You have been denied from bidding in this auction.", "The credit card that was used at signup has been used by a different user that was blocked by this auctioneer. If you think this is a mistake, please contact the support staff by calling 1-800-555-0100 and we will investigate and resolve this issue.\n\nThe ability and decision to approve or deny a bidder is soley up to the auctioneer.\n\nNote that this denial is only for this specific auctioneer. Your ability to bid in other auctions from other auctioneers isn't impacted."));
                        }
                        else
                        {
                            // Live bidding records an analytics event and refreshes the login
                            // token. It then builds a redirect URL by filling the registrant ID,
                            // transfer token, session ID and URL roots into the endpoint template.
                            App.GoogleAnalytics.SendEvent("SessionItemList - Launched Live Bidding", new Dictionary<string, string>() { { "Username", Settings.LoginUsername }, { "SessionID", auctionSessionDetails.auction.SessionID.ToString() } });

                            // Get a fresh login token first so we don't get logged out from the browser
                            await Api.LoginOrReAuth();

                            // Redirect to live bidding page in browser and log user in
                            if (CrossShare.IsSupported)
                            {
                                // For platforms that support the sharing API
                                string redirectUrl = Endpoints.Url_LoginAndRedirectLiveBidding.Replace("{{registrantID}}", Settings.LoginID).Replace("{{token}}", Settings.TransferToken).Replace("{{sessionID}}", auctionSessionDetails.auction.SessionID.ToString()).Replace("{{UrlRoot}}", Settings.UrlRoot).Replace("{{UrlRootClean}}", Util.CleanUrl(Settings.UrlRoot));

                                // Where the share plugin is supported, the URL opens through its
                                // browser; otherwise it opens through the app's embedded browser
                                // service.
                                await CrossShare.Current.OpenBrowser(redirectUrl);
                            }
                            else
                            {
                                string redirectUrl = Endpoints.Url_LoginAndRedirectLiveBidding.Replace("{{registrantID}}", Settings.LoginID).Replace("{{token}}", Settings.TransferToken).Replace("{{sessionID}}", auctionSessionDetails.auction.SessionID.ToString()).Replace("{{UrlRoot}}", Settings.UrlRoot).Replace("{{UrlRootClean}}", Util.CleanUrl(Settings.UrlRoot));

                                // For deprecating plugins
                                App.WebViewService.LaunchNativeEmbeddedBrowser(redirectUrl);
                            }
                        }
                    }
                    else
                    {
                        await this.Navigation.PushAsync(new SignInPage());
                    }
                };

                this.top2Button.Clicked += async (sender, e) =>
                {
                    // The approval page is keyed by the auction rather than the session, so it
                    // receives AuctionID.
                    if (await Settings.IsLoggedIn())
                    {
                        await this.Navigation.PushAsync(new GetApprovedPage(auctionSessionDetails.auction.AuctionID));
                    }
                    else
                    {
                        await this.Navigation.PushAsync(new SignInPage());
                    }
                };

                // Header order: the two buttons and the two status labels, then the session title,
                // date and auctioneer lines. After those come an optional pre-auction label, the
                // Details toggle and its hidden panel, and, when items exist, the no-results
                // label.
                topSectionStack.Children.Add(this.topButton);
                topSectionStack.Children.Add(this.top2Button);
                topSectionStack.Children.Add(this.topLabel);
                topSectionStack.Children.Add(this.top2Label);

                topSectionStack.Children.Add(new Label()
                {
                    Text = auctionSessionDetails.auction.SessionTitle,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = Constants.FontFamily,
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                });

                // Date line built from SessionDateLocal: month and day with a suffix, then hours
                // and minutes with AM/PM and the time zone name.
                topSectionStack.Children.Add(new Label()
                {
                    Text = auctionSessionDetails.auction.SessionDateLocal.ToString("MMMM dd") + Util.GetDaySuffix(auctionSessionDetails.auction.SessionDateLocal.Day) + auctionSessionDetails.auction.SessionDateLocal.ToString(", hh:mmtt ") + auctionSessionDetails.auction.TimeZoneName,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontFamily = Constants.FontFamily,
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                });

                // Auctioneer name followed by the province and country.
                topSectionStack.Children.Add(new Label()
                {
                    Text = auctionSessionDetails.auction.AuctioneerName + " - " + auctionSessionDetails.auction.Province + ", " + auctionSessionDetails.auction.Country,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontFamily = Constants.FontFamily,
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                });

                if (auctionSessionDetails.isNowBeforePreAuctionPeriod == true)
                {
                    // Overwrites the text updateTopSection has just set, with a form that includes
                    // minutes; later loads go back through updateTopSection. The label joins the
                    // header only in this branch.
                    this.preAuctionLabel.Text = "Bidding will open at " + auctionSessionDetails.PreAuctionPeriodDate.Year + " " + auctionSessionDetails.PreAuctionPeriodDate.ToString("MMMM dd") + Util.GetDaySuffix(auctionSessionDetails.PreAuctionPeriodDate.Day) + auctionSessionDetails.PreAuctionPeriodDate.ToString(", hh:mmtt ") + auctionSessionDetails.auction.TimeZoneName;
                    this.preAuctionLabel.IsVisible = true;
                    topSectionStack.Children.Add(this.preAuctionLabel);
                }

                // Hidden until the auctioneer tab is chosen in the details panel. It opens the
                // contact page for this auctioneer, auction and session.
                Button contactAuctioneerButton = new Button()
                {
                    Text = "Contact Auctioneer",
                    BackgroundColor = Color.FromHex(Constants.Color_Blue),
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    IsVisible = false,
                    CornerRadius = 10,
                    WidthRequest = 200
                };

                contactAuctioneerButton.Clicked += async (sender, e) =>
                {
                    await this.Navigation.PushAsync(new ContactAuctioneerPage(auctionSessionDetails.auction.AuctioneerName, auctionSessionDetails.auction.AuctioneerID, auctionSessionDetails.auction.AuctionID, auctionSessionDetails.auction.SessionID));
                };

                Label detailsTitleLabel = new Label()
                {
                    Text = "General Details",
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontFamily = Constants.FontFamily,
                    Margin = new Thickness(30, 0, 30, 0),
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                    FontAttributes = FontAttributes.Bold
                };

                // The preview markup is parsed once and reused when the preview tab is chosen
                // again; the other details are parsed again each time.
                ContentMarkup previewDetailsMarkup = new ContentMarkup(auctionSessionDetails.auction.PreviewDetails);
                // General details render as HTML: the preview details, two line breaks, then the
                // other details.
                Label detailsTextLabel = new Label()
                {
                    Text = previewDetailsMarkup.ToHTML() + "<br/><br/>" + new ContentMarkup(auctionSessionDetails.auction.OtherDetails).ToHTML(),
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontFamily = Constants.FontFamily,
                    Margin = new Thickness(30, 0, 30, 0),
                    TextType = TextType.Html,
                    FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
                };

                // Six tab icons, and each tap below swaps the details title and text. The fee and
                // terms icons get an extra white frame inside their grey border.
                var iconPreview = new Image() { Source = "eye_black.png", WidthRequest = 36, HeightRequest = 36 };
                var iconShipping = new Image() { Source = "payship_icon.png", WidthRequest = 36, HeightRequest = 36 };
                var iconPayment = new Image() { Source = "dollar_sign.png", WidthRequest = 36, HeightRequest = 36 };
                var iconFee = new Image() { Source = "dollar_sign.png", WidthRequest = 36, HeightRequest = 36 };
                var iconTerms = new Image() { Source = "ic_info_outline.png", WidthRequest = 36, HeightRequest = 36 };
                var iconContact = new Image() { Source = "contact_icon.png", WidthRequest = 36, HeightRequest = 36 };

                // Details panel holding the icon row, title, text, contact button and a separator.
                // It starts hidden, and the Details header below toggles it.
                var innerDetailsStack = new StackLayout()
                {
                    Children = {
                        new StackLayout() {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.Center,
                            Children = {
                                new StackLayout(){
                                    Children={
                                        iconPreview,
                                    },
                                    BackgroundColor = Color.LightGray,
                                    Padding = 1,
                                    HorizontalOptions = LayoutOptions.Center
                                },
                                new StackLayout(){
                                    Children={
                                        iconShipping,
                                    },
                                    BackgroundColor = Color.LightGray,
                                    Padding = 1,
                                    HorizontalOptions = LayoutOptions.Center,
                                     Margin = new Thickness(15, 0, 0, 0)
                                },
                                new StackLayout(){
                                    Children={
                                        iconPayment,
                                    },
                                    BackgroundColor = Color.LightGray,
                                    Padding = 1,
                                    HorizontalOptions = LayoutOptions.Center,
                                    Margin = new Thickness(15, 0, 0, 0)
                                },
                                new StackLayout(){
                                    Children={
                                        new StackLayout(){
                                        Children={
                                            iconFee
                                        },
                                        BackgroundColor = Color.White,
                                        Padding = 1,
                                        HorizontalOptions = LayoutOptions.Center
                                        }
                                    },
                                    BackgroundColor = Color.LightGray,
                                    Padding = 1,
                                    HorizontalOptions = LayoutOptions.Center,
                                    Margin = new Thickness(15, 0, 0, 0)
                                },
                                new StackLayout(){
                                    Children={
                                        new  StackLayout(){
                                            Children={
                                              iconTerms
                                                },
                                            BackgroundColor = Color.White,
                                        Padding = 1,
                                        HorizontalOptions = LayoutOptions.Center
                                        }
                                    },
                                    BackgroundColor = Color.LightGray,
                                    Padding = 1,
                                    HorizontalOptions = LayoutOptions.Center,
                                    Margin = new Thickness(15, 0, 0, 0)
                                },
                                new StackLayout(){
                                    Children={
                                        iconContact
                                    },
                                    BackgroundColor = Color.LightGray,
                                    Padding = 1,
                                    HorizontalOptions = LayoutOptions.Center,
                                    Margin = new Thickness(15, 0, 0, 0)
                                },
                            }
                        },
                        detailsTitleLabel,
                        detailsTextLabel,
                        contactAuctioneerButton,
                        new Separator(300, 10)
                    },
                    IsVisible = false,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Fill
                };

                var detailsArrow = new Image() { Source = "arrow_down_grey.png", HeightRequest = 15 };
                var detailView = new StackLayout()
                {
                    Children =
                    {
                        new Label() { Text = "Details", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, FontFamily = Constants.FontFamily, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14},
                        detailsArrow,
                        new Separator(100, 0)
                    }, HorizontalOptions = LayoutOptions.Center,
                };

                // Tapping the Details header flips the panel's visibility and swaps the arrow
                // image to match.
                detailView.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { innerDetailsStack.IsVisible = !innerDetailsStack.IsVisible; detailsArrow.Source = innerDetailsStack.IsVisible ? "arrow_up_grey.png" : "arrow_down_grey"; }) });

                topSectionStack.Children.Add(detailView);
                topSectionStack.Children.Add(innerDetailsStack);

                iconPreview.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        // The preview tab restores the HTML text type and the combined general
                        // details.
                        detailsTitleLabel.Text = "General Details";
                        detailsTextLabel.Text = previewDetailsMarkup.ToHTML() + "<br/><br/>" + new ContentMarkup(auctionSessionDetails.auction.OtherDetails).ToHTML();
                        detailsTextLabel.TextType = TextType.Html;
                        contactAuctioneerButton.IsVisible = false;
                    })
                });

                iconShipping.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        // The shipping, payment, tax and terms tabs assign the raw field values
                        // and hide the contact button; the auctioneer tab shows the name and
                        // reveals the button.
                        detailsTitleLabel.Text = "Shipping Details";
                        detailsTextLabel.Text = auctionSessionDetails.auction.ShippingDetails;
                        contactAuctioneerButton.IsVisible = false;
                    })
                });

                iconPayment.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        detailsTitleLabel.Text = "Payment Details";
                        detailsTextLabel.Text = auctionSessionDetails.auction.PaymentDetails;
                        contactAuctioneerButton.IsVisible = false;
                    })
                });

                iconFee.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        detailsTitleLabel.Text = "Tax / Fee Details";
                        detailsTextLabel.Text = auctionSessionDetails.auction.TaxDetails;
                        contactAuctioneerButton.IsVisible = false;
                    })
                });

                iconTerms.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        detailsTitleLabel.Text = "Terms and Conditions";
                        detailsTextLabel.Text = auctionSessionDetails.auction.Terms;
                        contactAuctioneerButton.IsVisible = false;
                    })
                });

                iconContact.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        detailsTitleLabel.Text = "Auctioneer Details";
                        detailsTextLabel.Text = auctionSessionDetails.auction.AuctioneerName;
                        contactAuctioneerButton.IsVisible = true;
                    })
                });

                // With items, the top section becomes the list header and "No Results" lives
                // inside it. Without items, a static scroll view is shown until a later load brings
                // items.
                if (auctionSessionDetails.items.Count > 0)
                {
                    // The list header takes its width from the main page's width at this moment.
                    this.itemFlowListView.Header = new StackLayout() { HorizontalOptions = LayoutOptions.Center, WidthRequest = Xamarin.Forms.Application.Current.MainPage.Width, Children = { topSectionStack } };

                    this.mainStacklayout.Children.Add(this.itemFlowListView);
                    topSectionStack.Children.Add(this.noResults);
                }
                else
                {
                    // Empty session: a scroll view holds the header and a message. The longer
                    // message is used only when the session is before the pre-auction period and
                    // hides items. initialize swaps this for the list once items arrive.
                    this.mainStacklayout.Children.Add(new ScrollView() { Content = new StackLayout() { Children = { topSectionStack, new Label() { Text = auctionSessionDetails.isNowBeforePreAuctionPeriod == true && auctionSessionDetails.PreAuctionPeriodHidesItems ? "Auction items coming soon!\r\nThis auction's items are not yet available to view online.\r\nThey will be listed here as soon as they are ready." : "Items Coming Soon!", HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = 18, Margin = new Thickness(0, 50) } } } });
                }

                // mainStacklayout fills the root layout by following its width and height.
                this.mainRelativeLayout.Children.Add(
                        this.mainStacklayout,
                        Constraint.Constant(0),
                        Constraint.Constant(0),
                        Constraint.RelativeToParent((parent) => { return parent.Width; }),
                        Constraint.RelativeToParent((parent) => { return parent.Height; }));

                // Set Filter Events
                this.filtersPage.SetFilters_Cancelled += this.HandleFiltersClosed;
                // Handlers are subscribed here and never removed. Since this method runs once per
                // page instance, each handler fires once per filters event.
                this.filtersPage.SetFilters_Submitted += this.HandleFiltersSubmittedAsync;

                // Set FAB events
                this.showFiltersButton.Clicked += async (sender, e) =>
                {
                    this.showFiltersButton.IsEnabled = false;
                    // Passes the current paging and search values to the filters page so it can
                    // show them.
                    this.filtersPage.Init(this.page, this.perPage, this.availableItemsCount, this.searchQuery);
                    // The button is re-enabled only after the push completes, so repeated taps
                    // can't push the page twice while the push is under way.
                    await this.Navigation.PushAsync(this.filtersPage);
                    this.showFiltersButton.IsEnabled = true;
                };

                // Placed 70 units in from the right and bottom edges of the root layout.
                this.mainRelativeLayout.Children.Add(this.showFiltersButton, Constraint.RelativeToParent((layout) => layout.Width - 70), Constraint.RelativeToParent((layout) => layout.Height - 70));
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                // OnAppearing calls reset when it finds the error view as Content.
                this.Content = this.errorView;
            }
        }

        /// <summary>
        /// When the list is empty, as on the first load or after reset, the items are added.
        /// Otherwise each item is matched by ItemID and the existing object is updated through
        /// Update, so cells keep the same objects; items not already shown are ignored.
        /// </summary>
        private void updateList(List<ItemListerPublic> items)
        {
            // Its the first time calling this page so added items to the list
            if (this.flvItems.Count == 0)
            {
                foreach (ItemListerPublic item in items)
                {
                    this.flvItems.Add(item);
                }
            }
            else
            {
                foreach (ItemListerPublic item in items)
                {
                    var existingItem = this.flvItems.FirstOrDefault(x => x.ItemID == item.ItemID);
                    if (existingItem != null)
                    {
                        existingItem.Update(item);
                    }
                }
            }
        }

        /// <summary>
        /// Called without await from initialize, so the loop keeps running after initialize moves
        /// on. A new token source is made whenever the load has items, even when the loop doesn't
        /// run; the loop runs only for timed sessions that haven't concluded.
        /// </summary>
        private async Task startCountDownTimer(SessionDetails auctionSessionDetails)
        {
            if (auctionSessionDetails.items.Count > 0)
            {
                this.countdownTokenSource = new CancellationTokenSource();

                if (auctionSessionDetails.auction.BiddingState == BiddingStateType.TimedBidding && !auctionSessionDetails.auction.Concluded)
                {
                    int waitTimeMS = 500;

                    while (!this.countdownTokenSource.Token.IsCancellationRequested)
                    {
                        // Update countdown timer
                        foreach (var item in this.flvItems)
                        {
                            if (item.IsCountDownTimerLabelVisible)
                            {
                                // Formats before subtracting, so the label shows the value from
                                // the start of this tick. Each tick takes 500 ms off; for example,
                                // 61000 becomes 60500.
                                item.TimedItemMillisecondsRemainingFormatted = Util.GetTimeLeftText(item.TimedItemMillisecondsRemaining);
                                item.TimedItemMillisecondsRemaining -= waitTimeMS;
                            }
                        }

                        // Cancelling the token makes this delay throw TaskCanceledException, which
                        // ends the loop and the task.
                        await Task.Delay(TimeSpan.FromMilliseconds(waitTimeMS), this.countdownTokenSource.Token);
                    }
                }
            }
        }

        /// <summary>
        /// Like the countdown loop, it is called without await and stopped through its token
        /// source. Only timed sessions that are not live-switched and not concluded refresh.
        /// </summary>
        private async Task startAutoRefreshTimer(SessionDetails auctionSessionDetails)
        {
            if (auctionSessionDetails.items.Count > 0)
            {
                this.autoRefreshTokenSource = new CancellationTokenSource();

                // If this is a timed auction and time left isnt 0 then set auto refresh timer
                if (auctionSessionDetails.items.Count > 0
                    && auctionSessionDetails.auction.BiddingState == BiddingStateType.TimedBidding
                    && !auctionSessionDetails.auction.LiveSwitch
                    && !auctionSessionDetails.auction.Concluded)
                {
                    while (!this.autoRefreshTokenSource.Token.IsCancellationRequested)
                    {
                        // Run every 20 seconds
                        await Task.Delay(TimeSpan.FromSeconds(AUTO_REFRESH_INTERVAL_SECONDS), this.autoRefreshTokenSource.Token);

                        // Refetches the shown items after each wait. A null result, from a busy
                        // loader or an error, skips this pass.
                        var items = await this.loadItemsByIDData();

                        if (items != null)
                        {
                            // The list is not empty here, so updateList only updates matching
                            // items, and a refresh never adds or removes rows.
                            this.updateList(items);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancel only closes the filters page. OnAppearing then runs initialize with the state
        /// unchanged, which refreshes the items in place.
        /// </summary>
        private async void HandleFiltersClosed(object sender, EventArgs e)
        {
            await this.Navigation.PopAsync();
        }

        /// <summary>
        /// Resets first, then applies the submitted page, page size, keyword and lot. Popping the
        /// filters page makes this page appear again, and OnAppearing's initialize loads with the
        /// new values, running a lot search first when a lot was given.
        /// </summary>
        private async void HandleFiltersSubmittedAsync(object sender, EventArgs e)
        {
            this.reset();

            // The event args must be ItemListFiltersData; the cast throws otherwise.
            var filtersData = (ItemListFiltersData)e;
            this.page = filtersData.CurrentPage;
            this.perPage = filtersData.ItemsPerPage;
            this.searchQuery = filtersData.SearchQuery;
            this.lotQuery = filtersData.Lot;

            await this.Navigation.PopAsync();
        }

        /// <summary>
        /// Runs on the first show and on every return from another page, so each appearance reloads
        /// data.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // If error page was loaded then reset so items gets fetched again.
            if (this.Content == this.errorView)
            {
                // Clears paging state and items and restores the root layout as Content, so
                // initialize starts again from page 1.
                this.reset();
            }

            await this.initialize();
        }

        /// <summary>
        /// Cancelling both loops stops countdown ticks and server refreshes while the page isn't
        /// visible; initialize starts them again.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Stop Timers
            if (this.countdownTokenSource != null && !this.countdownTokenSource.IsCancellationRequested)
            {
                this.countdownTokenSource.Cancel();
            }

            if (this.autoRefreshTokenSource != null && !this.autoRefreshTokenSource.IsCancellationRequested)
            {
                this.autoRefreshTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Clears the per-load state used for paging and scrolling and restores the root layout as
        /// Content. The page size, keyword, lot and focusItemID are kept, and the UI tree is not
        /// rebuilt.
        /// </summary>
        private void reset()
        {
            this.Content = this.mainRelativeLayout;
            this.lastLoadedItem = null;
            this.page = 1;
            this.availableItemsCount = 0;
            this.pagesLoaded.Clear();
            this.flvItems?.Clear();
            this.LastSelectedItem = null;
        }
    }
}
