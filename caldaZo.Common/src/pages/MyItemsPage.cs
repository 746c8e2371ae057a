/*
 * Shows one bidder's items in one session for a single filter mode, fetched from the server one
 * page at a time into a FlowListView. OnAppearing and pull-to-refresh both call reset and then
 * initialize. The first successful load builds the view; later loads refill the same bound
 * collection, and LoadMoreCommand appends further pages to it. The fields page, pagesLoaded and
 * availableItemsCount are shared by loadData and LoadMoreCommand to track what is held. isLoading
 * keeps loads from overlapping, and each load cancels the previous countdown loop before starting
 * a new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
    /// <summary>
    /// Paged grid of the bidder's items in one session that are winning, losing, won or lost. It
    /// loads more as the last item appears and ticks countdowns every 500 ms while visible.
    /// </summary>
    public class MyItemsPage : ContentPageExtendedView
    {
        /// <summary>
        /// Sent in the request by member name (for example "filterMode=WINNING"), so renaming a
        /// member changes the query; ItemListerPublic also reads it to colour the status label.
        /// </summary>
        public enum RegistrantFilterMode
        {
            WINNING,
            LOSING,
            WON,
            LOST
        }

        private readonly RegistrantFilterMode filterMode;
        private readonly int sessionID;
        private readonly int bidderID;

        private FlowListView itemFlowListView { get; set; }
        private ObservableCollection<ItemListerPublic> flvItems;

        /// <summary>
        /// The page number, counted from 1, that the next loadData call fetches.
        /// </summary>
        private int page = 1;
        private readonly int perPage = 50;
        /// <summary>
        /// Total items over all pages as last reported by the server; LoadMoreCommand stops
        /// advancing page once page * perPage reaches it.
        /// </summary>
        private int availableItemsCount;

        /// <summary>
        /// Pages whose items are already in flvItems, so LoadMoreCommand never fetches the same
        /// page twice.
        /// </summary>
        private readonly List<int> pagesLoaded = new List<int>();

        private readonly StackLayout mainStacklayout = new StackLayout();

        /// <summary>
        /// Replaced by each startCountDownTimer call and cancelled by initialize and
        /// OnDisappearing.
        /// </summary>
        private CancellationTokenSource countdownTokenSource;

        private readonly ErrorView errorView;

        private bool isRefreshing;
        /// <summary>
        /// True while loadData is running; canExecute waits on it.
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// Sits in the list header, so it shows above an empty grid.
        /// </summary>
        private readonly Label noItemsFoundLabel = new Label {Text = "No Items Found", HorizontalTextAlignment = TextAlignment.Center, IsVisible = false};

        public MyItemsPage(RegistrantFilterMode filterMode, int sessionID, int bidderID)
        {
            this.filterMode = filterMode;
            this.sessionID = sessionID;
            this.bidderID = bidderID;

            // No default case: the title is left unset only for a value outside the four modes.
            switch (filterMode)
            {
                case RegistrantFilterMode.WINNING:
                    Title = "Winning Items";
                    break;
                case RegistrantFilterMode.LOSING:
                    Title = "Losing Items";
                    break;
                case RegistrantFilterMode.WON:
                    Title = "Won Items";
                    break;
                case RegistrantFilterMode.LOST:
                    Title = "Lost Items";
                    break;
            }
            BackgroundColor = Color.White;

            errorView = new ErrorView(this);

            Content = mainStacklayout;
        }

        private async Task initialize()
        {
            // Stops the countdown of the previous load before fetching again.
            if ((countdownTokenSource != null) && (!countdownTokenSource.IsCancellationRequested)) countdownTokenSource.Cancel();

            // On failure the built list stays behind the error view, and the next reset puts it
            // back.
            var result = await loadData();
            if (result == null)
            {
                Content = errorView;
                return;
            }

            // The view is built only once; later calls refill the existing collection.
            if (itemFlowListView == null)
                buildUIElements(result);
            else
                updateList(result.items);

            // Not awaited: the loop runs until cancelled.
            startCountDownTimer(result);
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                OnPropertyChanged();
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Ignores a refresh while another is in progress; both flags are cleared
                    // afterwards so the pull spinner stops.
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

        public ICommand LoadMoreCommand
        {
            get
            {
                return new Command(async sender =>
                {
                    // The last item has appeared, so the next page not yet held is appended while
                    // page * perPage is below availableItemsCount.
                    if (!isLoading && (((ItemListerPublic) sender).ItemID == flvItems[flvItems.Count - 1].ItemID))
                    {
                        // Example with perPage 50, 120 items and pages {1} held: page moves to 2
                        // and page 2 is fetched. Next time page moves to 3 and is fetched. After
                        // that, 3 * 50 is not below 120, so page stays at 3, which is already
                        // held, and nothing is fetched.
                        while (pagesLoaded.Contains(page) && (page * perPage < availableItemsCount))
                            page++;

                        if (!pagesLoaded.Contains(page))
                        {
                            // loadData reads the page field, so it fetches the page chosen above.
                            var result = await loadData();
                            if (result != null)
                            {
                                foreach (var item in result.items)
                                    flvItems.Add(item);
                            }
                            else
                                await DisplayAlert("Error", "Something went wrong. Please try again.", AppResources.OkButtonText);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Waits for an in-flight load for at most 3 × 200 ms and returns false if it is still
        /// running.
        /// </summary>
        private async Task<bool> canExecute()
        {
            // The longest wait is about 600 ms before loadData gives up and returns null.
            for (var retryCount = 0; isLoading && retryCount < 3; retryCount++)
                await Task.Delay(200);

            return !isLoading;
        }

        /// <summary>
        /// Fetches the current page of the session's items in this filter mode and tags each item
        /// with the mode, which the cells read. Returns null on a busy timeout, a non-success
        /// status or any exception.
        /// </summary>
        private async Task<MyItemsObj> loadData()
        {
            if (!await canExecute()) return null;

            // Cleared in the finally block, so a failed request does not block later loads.
            isLoading = true;

            try
            {
                var response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Items_MyItems + "?sessionID=" + sessionID + "&bidderID=" + bidderID + "&filterMode=" + filterMode + "&page=" + page + "&perPage=" + perPage, null);

                if (response.IsSuccessStatusCode)
                {
                    var myItems = JsonConvert.DeserializeObject<MyItemsObj>(await response.Content.ReadAsStringAsync());

                    foreach (var item in myItems.items)
                    {
                        item.FilterMode = filterMode;
                        // Records which page each item came from.
                        item.OnPage = page;
                    }

                    if (!pagesLoaded.Contains(page))
                        pagesLoaded.Add(page);

                    // Overwritten on every successful load, so the latest count from the server
                    // wins.
                    availableItemsCount = myItems.availableItemsCount;

                    return myItems;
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

        private void buildUIElements(MyItemsObj myItems)
        {
            try
            {
                // Later loads add to or refill this same collection instead of replacing it, which
                // keeps the grid bound to it.
                flvItems = new ObservableCollection<ItemListerPublic>(myItems.items);

                itemFlowListView = new FlowListView()
                {
                    SeparatorVisibility = SeparatorVisibility.None,
                    HasUnevenRows = true,
                    FlowUseAbsoluteLayoutInternally = true,
                    FlowColumnExpand = FlowColumnExpand.Proportional,
                    FlowColumnTemplate = new DataTemplate(() => new MyItemsListCell(Navigation, this)),
                    FlowItemsSource = flvItems,
                    Margin = new Thickness(5),
                    IsPullToRefreshEnabled = true,
                    RefreshCommand = RefreshCommand,
                    FlowItemAppearingCommand = LoadMoreCommand,
                    IsRefreshing = IsRefreshing,
                    FlowColumnMinWidth = 300,
                    Header = new StackLayout {Children = {noItemsFoundLabel}}
                };

                mainStacklayout.Children.Add(itemFlowListView);

                noItemsFoundLabel.IsVisible = myItems.items.Count == 0;
            }
            catch (Exception e)
            {
                App.GoogleAnalytics.SendException(e);
                // A failure while building shows the error view instead of a partial list.
                Content = errorView;
            }
        }

        /// <summary>
        /// Replaces the shown items with the given ones.
        /// </summary>
        private void updateList(List<ItemListerPublic> items)
        {
            noItemsFoundLabel.IsVisible = items.Count == 0;

            // Clears and refills one item at a time to keep the collection instance that the list
            // view is bound to.
            flvItems.Clear();
            foreach (var item in items)
                flvItems.Add(item);
        }

        private async Task startCountDownTimer(MyItemsObj myItems)
        {
            // With no items no loop starts, and the token source left over from the last load
            // stays cancelled.
            if (myItems.items.Count == 0) return;

            countdownTokenSource = new CancellationTokenSource();
            var waitTimeMS = 500;

            while (!countdownTokenSource.Token.IsCancellationRequested)
            {
                foreach (var item in flvItems)
                {
                    if (item.IsCountDownTimerLabelVisible)
                    {
                        // The text is set before the decrement. Example: at 1200 ms left it shows
                        // "1s", then "0s" at 700 and 200. At -300 the item is no longer visible to
                        // this check, so its text stops changing.
                        item.TimedItemMillisecondsRemainingFormatted = Util.GetTimeLeftText(item.TimedItemMillisecondsRemaining);
                        item.TimedItemMillisecondsRemaining -= waitTimeMS;
                    }
                }

                // Cancelling during the wait ends the delay with a cancellation exception, which
                // ends the loop.
                await Task.Delay(TimeSpan.FromMilliseconds(waitTimeMS), countdownTokenSource.Token);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Each appearance reloads from page 1, since bids may have moved items between modes.
            reset();
            // OnAppearing is async void, so the page appears before this load finishes.
            await initialize();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops the countdown so it does not tick while the page is off screen.
            if ((countdownTokenSource != null) && (!countdownTokenSource.IsCancellationRequested)) countdownTokenSource.Cancel();
        }

        /// <summary>
        /// Returns to page 1 with nothing loaded, and puts the list back in place of the error view.
        /// </summary>
        private void reset()
        {
            // Undoes the error view that a failed load may have shown.
            Content = mainStacklayout;

            availableItemsCount = 0;
            page = 1;
            pagesLoaded.Clear();
            // flvItems is still null until the first successful build.
            flvItems?.Clear();
        }
    }
}
