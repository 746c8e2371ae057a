/*
 * Shows the user's subscribed items in a paged, pull-to-refresh flow list, loaded 50 at a time
 * from the subscriptions item-notifications endpoint. OnAppearing and the refresh command call
 * initialize. It cancels any running timers, fetches the current page, builds the list the first
 * time or merges into it later, and then starts a 500 ms countdown loop and a 20 s auto-refresh
 * loop. LoadMoreCommand runs as each item comes into view: the last item pulls the next page and
 * the first item pulls an earlier one. All loads share the isLoading flag through canExecute,
 * which makes a new load wait for a running one or give up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DLToolkit.Forms.Controls;
using caldaZo.Common.components.views;
using caldaZo.Common.library.logic;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.library.utility;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
    public class SubscribedItemsPage : ContentPageExtendedView
    {
        private const int AUTO_REFRESH_INTERVAL_SECONDS = 20;

        /// <summary>
        /// Backing collection of the flow list. It is created in buildUIElements and afterwards
        /// changed in place, so the view follows it through collection change notifications.
        /// </summary>
        private ObservableCollection<ItemListerPublic> flvItems;

        /// <summary>
        /// Page number to request next; loadData uses it both in the query string and to tag each
        /// item's OnPage.
        /// </summary>
        private int page = 1;
        private int perPage = 50;
        /// <summary>
        /// Taken from the response's PaginationCount; LoadMoreCommand compares it with page *
        /// perPage to stop paging forward.
        /// </summary>
        private int availableItemsCount;
        /// <summary>
        /// Page numbers fetched since the last reset, used to skip pages whose items are already in
        /// the list.
        /// </summary>
        private List<int> pagesLoaded = new List<int>();
        private StackLayout mainStacklayout = new StackLayout();
        private ErrorView errorView;
        private Label noItemsFoundLabel = new Label {Text = "No Subscribed Items Found", HorizontalTextAlignment = TextAlignment.Center, IsVisible = false};
        /// <summary>
        /// Each loop creates its own source when it starts; initialize and OnDisappearing cancel
        /// them, which ends the previous loop at its pending delay.
        /// </summary>
        private CancellationTokenSource countdownTokenSource;
        private CancellationTokenSource autoRefreshTokenSource;

        private FlowListView itemFlowListView {get; set;}
        private bool isRefreshing;
        private bool isLoading;
        /// <summary>
        /// The last item reported by the appearing command that has a positive ItemID; the
        /// auto-refresh passes it to Items.LoadItemsByIDData.
        /// </summary>
        private ItemListerPublic lastLoadedItem;

        public SubscribedItemsPage()
        {
            Title = "Subscribed Items";
            BackgroundColor = Color.White;

            errorView = new ErrorView(this);

            Content = mainStacklayout;
        }

        /// <summary>
        /// Cancelling before the load ends a loop left over from an earlier appearance or refresh,
        /// instead of letting it run next to the new one.
        /// </summary>
        private async Task initialize()
        {
            if (countdownTokenSource != null && !countdownTokenSource.IsCancellationRequested)
            {
                countdownTokenSource.Cancel();
            }

            if (autoRefreshTokenSource != null && !autoRefreshTokenSource.IsCancellationRequested)
            {
                autoRefreshTokenSource.Cancel();
            }
            
            var subscribedItems = await loadData();

            // Null covers a failed status, an exception, and a load that never started because
            // isLoading stayed set.
            if (subscribedItems == null)
            {
                Content = errorView;

                return;
            }

            // The list view is built only once; later calls just merge into flvItems.
            if (itemFlowListView == null)
            {
                buildUIElements(subscribedItems);
            }
            else
            {
                updateList(subscribedItems.Items);
            }

            // Neither call is awaited. Each returns at its first Task.Delay and keeps looping on
            // its own, so initialize completes without waiting for them.
            startCountDownTimer(subscribedItems);

            startAutoRefreshTimer(subscribedItems);
        }

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// Pull-to-refresh: reset clears the paging state and the items, then initialize loads page
        /// 1 again. The list view's own IsRefreshing is cleared separately so its spinner stops.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (!isRefreshing)
                    {
                        IsRefreshing = true;

                        reset();

                        await initialize();

                        IsRefreshing = false;

                        itemFlowListView.IsRefreshing = false;
                    }
                });
            }
        }

        /// <summary>
        /// Bound as FlowItemAppearingCommand, so sender is the item that just came into view.
        /// </summary>
        public ICommand LoadMoreCommand
        {
            get
            {
                return new Command<object>(async (sender) =>
                {
                    if (!isLoading)
                    {
                        //record last loaded files index to reposition if something is loaded at top
                        if (sender != null && ((ItemListerPublic)sender).ItemID > 0)
                        {
                            lastLoadedItem = (ItemListerPublic)sender;
                        }

                        //load more
                        if (((ItemListerPublic)sender).ItemID == flvItems[flvItems.Count - 1].ItemID)
                        {
                            // Skips forward past pages already loaded. Example: with pages 1 and 2
                            // loaded, page 2, perPage 50 and 120 available, 2*50 < 120 moves page
                            // to 3, which is not loaded, so page 3 is fetched. With 100 available
                            // the loop stops at 2, which is loaded, so nothing is fetched.
                            while (pagesLoaded.Contains(page) && page * perPage < availableItemsCount)
                            {
                                page += 1;
                            }
                            
                            if (!pagesLoaded.Contains(page))
                            {
                                var subscribedItems = await loadData();

                                if (subscribedItems != null)
                                {
                                    foreach (var i in subscribedItems.Items)
                                    {
                                        // Items of the next page are appended at the end.
                                        flvItems.Add(i);
                                    }
                                }
                                else
                                {
                                    await DisplayAlert("Error", "Something went wrong. Please try again.", AppResources.OkButtonText);
                                }
                            }
                        }
                        //load new items at top
                        else if (((ItemListerPublic)sender).ItemID == flvItems[0].ItemID && page > 1)
                        {
                            // Walks back past pages already loaded. Example: with pages 1 and 2
                            // loaded, page goes 2, 1, 0; page 0 fails the check below, so page
                            // goes back to 1 and nothing is fetched.
                            while (pagesLoaded.Contains(page))
                            {
                                page -= 1;
                            }

                            if (page > 0)
                            {
                                var subscribedItems = await loadData();

                                if (subscribedItems != null)
                                {
                                    for (var i = 0; i < subscribedItems.Items.Count; i++)
                                    {
                                        // Inserting each item at index i puts the fetched page at
                                        // the top in its own order.
                                        flvItems.Insert(i, subscribedItems.Items[i]);
                                    }

                                    // Scrolls back to the item that triggered the load, so the
                                    // view stays on it after the rows are inserted above it.
                                    itemFlowListView.FlowScrollTo(((ItemListerPublic)sender), ScrollToPosition.MakeVisible, false);
                                }
                            }
                            else
                            {
                                page = 1;
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// If a load is running, waits up to three 200 ms delays for isLoading to clear. It returns
        /// false if the flag is still set, and the caller then gives up instead of starting a
        /// second request.
        /// </summary>
        private async Task<bool> canExecute()
        {
            if (isLoading)
            {
                for (var retryCount = 0; isLoading && retryCount < 3; retryCount++)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(200));
                }

                if (isLoading)
                {
                    return false;
                }
            }

            return true;
        }

        private async Task<List<ItemListerPublic>> loadItemsByIDData()
        {
            try
            {
                if (await canExecute())
                {
                    isLoading = true;

                    // Fetches fresh data for the shown items by ID, using lastLoadedItem and the
                    // current list; the auto-refresh loop merges the result through updateList.
                    return await Items.LoadItemsByIDData(lastLoadedItem, flvItems);
                }

                return null;
            }
            catch (Exception e)
            {
                App.GoogleAnalytics.SendException(e);

                return null;
            }
            finally
            {
                isLoading = false;
            }
        }

        private async Task<SubscribedItemsObj> loadData()
        {
            if (!await canExecute())
            {
                return null;
            }

            // The flag is set only after the check and cleared in the finally block, so every way
            // out of the request releases it.
            isLoading = true;

            try
            {
                var response = await Api.SendRequestAsync(HttpMethod.Get,
                    App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Subscriptions_GetItemNotifications + "?page=" + page + "&perPage=" + perPage);

                if (response.IsSuccessStatusCode)
                {
                    var subscribedItemsObj = JsonConvert.DeserializeObject<SubscribedItemsObj>(await response.Content.ReadAsStringAsync());

                    foreach (var i in subscribedItemsObj.Items)
                    {
                        // Each item is tagged with the page it came from.
                        i.OnPage = page;
                    }

                    if (!pagesLoaded.Contains(page))
                    {
                        pagesLoaded.Add(page);
                    }

                    // Treated as the total number of available items, since LoadMoreCommand
                    // compares it with page * perPage.
                    availableItemsCount = subscribedItemsObj.PaginationCount;

                    return subscribedItemsObj;
                }

                return null;
            }
            catch (Exception e)
            {
                App.GoogleAnalytics.SendException(e);

                return null;
            }
            finally
            {
                isLoading = false;
            }
        }

        private void buildUIElements(SubscribedItemsObj subscribedItems)
        {
            try
            {
                // The collection starts with the first page, and FlowItemsSource then follows its
                // later changes.
                flvItems = new ObservableCollection<ItemListerPublic>(subscribedItems.Items);

                // Columns are at least 300 wide and widen proportionally. Pull-to-refresh and
                // item-appearing are wired to this page's commands, and the empty-list label sits
                // in the header above the rows.
                itemFlowListView = new FlowListView
                {
                    SeparatorVisibility = SeparatorVisibility.None,
                    HasUnevenRows = true,
                    FlowUseAbsoluteLayoutInternally = true,
                    FlowColumnTemplate = new DataTemplate(() => { return new ItemListCell(Navigation); }),
                    FlowItemsSource = flvItems,
                    Margin = new Thickness(5, 5, 5, 5),
                    IsPullToRefreshEnabled = true,
                    RefreshCommand = RefreshCommand,
                    FlowColumnExpand = FlowColumnExpand.Proportional,
                    FlowItemAppearingCommand = LoadMoreCommand,
                    IsRefreshing = IsRefreshing,
                    FlowColumnMinWidth = 300,
                    Header = new StackLayout {Children = {noItemsFoundLabel}}
                };

                mainStacklayout.Children.Add(itemFlowListView);

                noItemsFoundLabel.IsVisible = subscribedItems.Items.Count == 0;
            }
            catch (Exception e)
            {
                App.GoogleAnalytics.SendException(e);

                Content = errorView;
            }
        }

        /// <summary>
        /// Merges rather than replaces. Into an empty collection every item is appended; otherwise
        /// only items already present are updated in place through Update, and unknown items are
        /// ignored. An empty items list only shows the label and keeps the existing rows.
        /// </summary>
        private void updateList(List<ItemListerPublic> items)
        {
            noItemsFoundLabel.IsVisible = items.Count == 0;

            if (flvItems.Count == 0)
            {
                foreach (var i in items)
                {
                    flvItems.Add(i);
                }
            }
            else
            {
                foreach (var item in items)
                {
                    var ilp = flvItems.FirstOrDefault(x => x.ItemID == item.ItemID);
                    if (ilp != null)
                    {
                        ilp.Update(item);
                    }
                }
            }
        }

        /// <summary>
        /// Every 500 ms, refreshes the formatted text of each item whose countdown label is visible
        /// and then takes 500 from its remaining time. The text is formatted before the
        /// subtraction, so it shows the value from the start of the tick; an item with 60000 ms
        /// left reaches 0 after 120 ticks.
        /// </summary>
        private async Task startCountDownTimer(SubscribedItemsObj subscribedItems)
        {
            if (subscribedItems.Items.Count == 0)
            {
                return;
            }

            // A new source for each run; the earlier, cancelled source is not reused.
            countdownTokenSource = new CancellationTokenSource();

            const int waitTimeMS = 500;

            //loop per wait time (ms) while tab is focused
            while (!countdownTokenSource.Token.IsCancellationRequested)
            {
                foreach(var i in flvItems)
                {
                    if (i.IsCountDownTimerLabelVisible)
                    {
                        i.TimedItemMillisecondsRemainingFormatted = Util.GetTimeLeftText(i.TimedItemMillisecondsRemaining);

                        i.TimedItemMillisecondsRemaining = i.TimedItemMillisecondsRemaining - waitTimeMS;
                    }
                }

                // A cancellation during this delay ends the wait by throwing, not through the loop
                // condition.
                await Task.Delay(TimeSpan.FromMilliseconds(waitTimeMS), countdownTokenSource.Token);
            }
        }

        /// <summary>
        /// Every 20 seconds, fetches the shown items by ID and merges them through updateList. A
        /// null result, from a failure or a busy loader, just waits for the next interval.
        /// </summary>
        private async Task startAutoRefreshTimer(SubscribedItemsObj subscribedItems)
        {
            if (subscribedItems.Items.Count == 0)
            {
                return;
            }

            autoRefreshTokenSource = new CancellationTokenSource();

            if (subscribedItems.Items.Count > 0)
            {
                //loop per wait time (ms) while tab is focused
                while (!autoRefreshTokenSource.Token.IsCancellationRequested)
                {
                    await Task.Delay(TimeSpan.FromSeconds(AUTO_REFRESH_INTERVAL_SECONDS), autoRefreshTokenSource.Token);

                    var items = await loadItemsByIDData();
                    if (items != null)
                    {
                        updateList(items);
                    }
                }
            }
        }

        /// <summary>
        /// After an error, reset restores the list container and clears the paging state before
        /// loading again; otherwise the existing items are kept and merged.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Content == errorView)
            {
                reset();
            }

            await initialize();
        }

        /// <summary>
        /// Stops both loops while the page is hidden; OnAppearing starts them again through
        /// initialize.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (countdownTokenSource != null && !countdownTokenSource.IsCancellationRequested)
            {
                countdownTokenSource.Cancel();
            }

            if (autoRefreshTokenSource != null && !autoRefreshTokenSource.IsCancellationRequested)
            {
                autoRefreshTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Goes back to page 1 with no loaded pages or items. The list view and its collection
        /// object are kept, so the next initialize goes through updateList and appends into the
        /// empty collection.
        /// </summary>
        private void reset()
        {
            Content = mainStacklayout;

            page = 1;
            pagesLoaded.Clear();
            flvItems?.Clear();
            lastLoadedItem = null;
            availableItemsCount = 0;
        }
    }

    /// <summary>
    /// Response of the item-notifications endpoint: one page of items plus PaginationCount.
    /// </summary>
    public class SubscribedItemsObj
    {
        public List<ItemListerPublic> Items { get; set; }
        public int PaginationCount { get; set; }
    }
}
