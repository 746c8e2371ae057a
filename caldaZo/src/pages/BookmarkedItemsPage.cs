/*
 * Shows the user's bookmarked items from a paged API in a Xamarin.Forms list and switches between
 * current and past bookmarks. initialize cancels both background loops, loads the page that page
 * points to through loadData, and then either builds the UI on the first success or merges the
 * results into the existing list. After that it restarts the countdown and auto-refresh loops.
 * LoadMoreCommand fires as items appear and fetches neighbouring pages, appending or prepending
 * them, while page and pagesLoaded record what flvItems holds. The shared isLoading flag makes
 * requests wait for each other, and reset must run before initialize whenever the list should
 * start over from page 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Net.Http;
using Xamarin.Forms;
using caldaZo.library.models.pub;
using System.Threading;
using caldaZo.resources;
using caldaZo.components.views;
using System.Threading.Tasks;
using caldaZo.library.logic;
using caldaZo.library.utility;
using Newtonsoft.Json;
using static caldaZo.library.logic.Api;
using DLToolkit.Forms.Controls;
using caldaZo.library.subclasses;

namespace caldaZo.pages
{
    public class BookmarkedItemsPage : ContentPageExtendedView
    {
        /// <summary>
        /// Delay between fetches in startAutoRefreshTimer, which loops only while current bookmarks
        /// are shown.
        /// </summary>
        const int AUTO_REFRESH_INTERVAL_SECONDS = 20;
        FlowListView itemFlowListView { get; set; }
        /// <summary>
        /// Backing collection for the list view; later pages are appended and earlier pages
        /// inserted at the front, so items stay in page order.
        /// </summary>
        ObservableCollection<ItemListerPublic> flvItems;
        /// <summary>
        /// One-based page number sent by the next loadData call; LoadMoreCommand moves it up or
        /// down before loading.
        /// </summary>
        int page;
        int perPage;
        /// <summary>
        /// Total reported by the last successful response; it stops LoadMoreCommand from advancing
        /// page past the last page that can exist.
        /// </summary>
        int availableItemsCount;
        /// <summary>
        /// Sent as the current query value; it also decides whether auto-refresh loops and which
        /// button is highlighted.
        /// </summary>
        bool isCurrent;
        /// <summary>
        /// Pages already merged into flvItems, so LoadMoreCommand skips them; reset clears it.
        /// </summary>
        List<int> pagesLoaded;
        StackLayout mainStacklayout;
        /// <summary>
        /// Each start of a timer loop replaces these sources, and initialize and OnDisappearing
        /// cancel them so the loops stop.
        /// </summary>
        CancellationTokenSource countdownTokenSource, autoRefreshTokenSource;
        ErrorView errorView;
        bool isRefreshing;
        /// <summary>
        /// True while a request is in flight; canExecute waits on it and LoadMoreCommand ignores
        /// appearing items while it is set.
        /// </summary>
        bool isLoading;
        /// <summary>
        /// Latest appearing item with a positive ItemID, passed to Items.LoadItemsByIDData by
        /// auto-refresh.
        /// </summary>
        ItemListerPublic lastLoadedItem;
        Label noItemsFoundLabel;
        Button currentItemsButton, pastItemsButton;
        /// <summary>
        /// Builds only the empty shell and the buttons; the list and buttons are added to
        /// mainStacklayout by buildUIElements after the first successful load in OnAppearing.
        /// </summary>
        public BookmarkedItemsPage()
        {
            page = 1;
            perPage = 50;
            isCurrent = true;
            pagesLoaded = new List<int>();

            mainStacklayout = new StackLayout();

            noItemsFoundLabel = new Label
            {
                Text = "No Bookmarked Items Found",
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };

            // Both buttons share one style here; their colours depend on isCurrent and are set by
            // updateButtons.
            currentItemsButton = new Button
            {
                Text = "Current Items",
                FontSize = Device.RuntimePlatform == "iOS" ? 11 : 12,
                FontFamily = Constants.FontFamily,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 175,
                BorderWidth = 1,
                CornerRadius = 10
            };

            pastItemsButton = new Button
            {
                Text = "Past Items",
                FontSize = Device.RuntimePlatform == "iOS" ? 11 : 12,
                FontFamily = Constants.FontFamily,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 175,
                BorderWidth = 1,
                CornerRadius = 10
            };

            Title = isCurrent ? "Current Bookmarked Items" : "Past Bookmarked Items";
            BackgroundColor = Color.White;
            errorView = new ErrorView(this);
            Content = mainStacklayout;
        }

        async Task initialize()
        {
            try
            {
                // Cancelling the old sources first makes the pending Task.Delay of any running
                // loop end before new loops are started below.
                countdownTokenSource?.Cancel();
                autoRefreshTokenSource?.Cancel();

                var bookmarkedItems = await loadData();

                // A null result means canExecute refused, the status was not a success, or the
                // request threw; OnAppearing calls reset when it finds errorView showing.
                if (bookmarkedItems == null)
                {
                    Content = errorView;
                    return;
                }

                // The list view is built only once; every later call reuses it and merges the new
                // data into flvItems.
                if (itemFlowListView == null)
                {
                    buildUIElements(bookmarkedItems);
                }
                else
                {
                    updateList(bookmarkedItems.bookmarkedItems);
                    updateButtons();
                }

                // Neither task is awaited, so initialize returns while both loops keep running
                // until their sources are cancelled.
                startCountDownTimer(bookmarkedItems);
                startAutoRefreshTimer(bookmarkedItems);
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                Content = errorView;
            }
        }

        /// <summary>
        /// The selected set's button is drawn in the green constant and the other in black.
        /// </summary>
        void updateButtons()
        {
            //Update buttons
            currentItemsButton.TextColor = isCurrent ? (Color)Color.FromHex(Constants.Color_Green) : Color.Black;
            currentItemsButton.BorderColor = isCurrent ? (Color)Color.FromHex(Constants.Color_Green) : Color.Black;

            pastItemsButton.TextColor = !isCurrent ? (Color)Color.FromHex(Constants.Color_Green) : Color.Black;
            pastItemsButton.BorderColor = !isCurrent ? (Color)Color.FromHex(Constants.Color_Green) : Color.Black;
        }

        #region Declarations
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
        /// A new Command is created each time this is read, and buildUIElements reads it once. The
        /// isRefreshing check drops a pull while a refresh is already running. The list view's
        /// IsRefreshing was copied once, not bound, so it is cleared directly to hide the spinner.
        /// </summary>
        public System.Windows.Input.ICommand RefreshCommand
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
        /// The list passes the item that just appeared as sender. Only the last or the first item
        /// in flvItems starts a load, and the sender is cast without a type check.
        /// </summary>
        public System.Windows.Input.ICommand LoadMoreCommand
        {
            get
            {
                return new Command(async (sender) =>
                {
                    if (!isLoading)
                    {
                        // Get the last item
                        if (sender != null && ((ItemListerPublic)sender).ItemID > 0)
                        {
                            lastLoadedItem = (ItemListerPublic)sender;
                        }

                        // Scrolling down: page skips loaded pages while more exist. With perPage
                        // 50, 120 available and page 1 loaded, page goes to 2 because 50 < 120,
                        // stops there, and page 2 is loaded. Once pages 1 to 3 are loaded, the
                        // loop stops at 3 because 150 is not below 120, and nothing is fetched.
                        if (((ItemListerPublic)sender).ItemID == flvItems[flvItems.Count - 1].ItemID)
                        {
                            while (pagesLoaded.Contains(page) && page * perPage < availableItemsCount)
                            {
                                page += 1;
                            }

                            if (!pagesLoaded.Contains(page))
                            {
                                var items = await loadData();

                                // Add the items that weren't loaded
                                if (items != null)
                                {
                                    foreach (ItemListerPublic item in items.bookmarkedItems)
                                    {
                                        flvItems.Add(item);
                                    }
                                }
                                else
                                {
                                    await DisplayAlert("Error", "Something went wrong. Please try again.", AppResources.OkButtonText);
                                }
                            }
                        }
                        // Going Up
                        else if (((ItemListerPublic)sender).ItemID == flvItems[0].ItemID && page > 1)
                        {
                            while (pagesLoaded.Contains(page))
                            {
                                page -= 1;
                            }

                            if (page > 0)
                            {
                                var items = await loadData();

                                // Add the items that weren't loaded
                                if (items != null)
                                {
                                    // Inserting at index 0 onward keeps the fetched page in its
                                    // own order ahead of the existing items.
                                    for (var index = 0; index < items.bookmarkedItems.Count; index++)
                                    {
                                        flvItems.Insert(index, items.bookmarkedItems[index]);
                                    }

                                    // Scroll back to last loaded item
                                    itemFlowListView.FlowScrollTo((ItemListerPublic)sender, ScrollToPosition.MakeVisible, false);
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
        /// Checks isLoading up to three times, 200 ms apart, so it waits about 600 ms at most. If a
        /// load is still running it returns false and the caller returns null.
        /// </summary>
        async Task<bool> canExecute()
        {
            var attempts = 0;

            while (isLoading && attempts < 3)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(200));
                attempts++;
            }

            if (isLoading)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Auto-refresh uses this to get fresh data for lastLoadedItem and the whole current list
        /// through Items.LoadItemsByIDData; any exception is reported and turned into null.
        /// </summary>
        async Task<List<ItemListerPublic>> loadItemsByIDData()
        {
            try
            {
                if (await canExecute())
                {
                    isLoading = true;

                    return await Items.LoadItemsByIDData(lastLoadedItem, flvItems);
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
                isLoading = false;
            }
        }

        async Task<BookmarkedItemsObj> loadData()
        {
            try
            {
                if (await canExecute())
                {
                    isLoading = true;

                    // The query carries page, perPage and isCurrent, and bool.ToString gives
                    // "True" or "False".
                    var endpoint = App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Bookmarks_GetDetailedList + "?page=" + page.ToString() + "&perPage=" + perPage.ToString() + "&current=" + isCurrent.ToString();

                    var response = await SendRequestAsync(HttpMethod.Get, endpoint);

                    if (response.IsSuccessStatusCode)
                    {
                        var bookmarkedItems = JsonConvert.DeserializeObject<BookmarkedItemsObj>(await response.Content.ReadAsStringAsync());
                        // Stored before the items are processed so LoadMoreCommand can bound its
                        // page walk.
                        availableItemsCount = bookmarkedItems.availableItemsCount;

                        // Set the page of each unit to what was loaded from the API so we can use it later in the LoadMore action
                        if (bookmarkedItems.bookmarkedItems != null && bookmarkedItems.bookmarkedItems.Count > 0)
                        {
                            foreach (var unit in bookmarkedItems.bookmarkedItems)
                            {
                                // Each item is stamped with the page it came from.
                                unit.OnPage = page;
                            }
                        }

                        // Save the pages loaded
                        if (!pagesLoaded.Contains(page))
                        {
                            // Recording the page here lets LoadMoreCommand skip it later; a repeat
                            // load of the same page adds no duplicate entry.
                            pagesLoaded.Add(page);
                        }

                        return bookmarkedItems;
                    }
                    else
                    {
                        return null;
                    }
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
                isLoading = false;
            }
        }

        /// <summary>
        /// Runs only when itemFlowListView is still null, that is, after the first successful
        /// initialize. flvItems starts as a copy of the first page and is bound as FlowItemsSource,
        /// so later Add, Insert and Clear calls show in the list. LoadMoreCommand is wired to item
        /// appearance.
        /// </summary>
        void buildUIElements(BookmarkedItemsObj bookmarkedItems)
        {
            try
            {
                flvItems = new ObservableCollection<ItemListerPublic>(bookmarkedItems.bookmarkedItems);

                itemFlowListView = new FlowListView
                {
                    SeparatorVisibility = SeparatorVisibility.None,
                    HasUnevenRows = true,
                    FlowUseAbsoluteLayoutInternally = true,
                    FlowColumnExpand = FlowColumnExpand.Proportional,
                    FlowColumnTemplate = new DataTemplate(() =>
                    {
                        return new ItemListCell(Navigation, null);
                    }),
                    FlowItemsSource = flvItems,
                    Margin = 5,
                    IsPullToRefreshEnabled = true,
                    RefreshCommand = RefreshCommand,
                    FlowItemAppearingCommand = LoadMoreCommand,
                    IsRefreshing = IsRefreshing,
                    FlowColumnMinWidth = 300
                };

                var buttonStackLayout = new StackLayout();

                // These handlers are attached only here, and this method runs once, so each click
                // has one handler. Each click switches the set, resets paging and reloads from
                // page 1.
                currentItemsButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        isCurrent = true;

                        Title = "Current Bookmarked Items";

                        reset();

                        await initialize();
                    }
                    catch (Exception ex)
                    {
                        App.GoogleAnalytics.SendException(ex);
                    }
                };

                pastItemsButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        isCurrent = false;

                        Title = "Past Bookmarked Items";

                        reset();

                        await initialize();
                    }
                    catch (Exception ex)
                    {
                        App.GoogleAnalytics.SendException(ex);
                    }
                };

                updateButtons();

                buttonStackLayout.Children.Add(
                    new StackLayout
                    {
                        Children =
                        {
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    currentItemsButton,
                                    pastItemsButton
                                },
                                HorizontalOptions = LayoutOptions.Center,
                                WidthRequest = 350,
                                Margin = new Thickness(0, 20, 0, 10)
                            },
                            noItemsFoundLabel
                        }
                    });

                mainStacklayout.Children.Add(buttonStackLayout);
                mainStacklayout.Children.Add(itemFlowListView);

                // The empty-list label is shown only when the first page has no items; updateList
                // updates it on later loads.
                noItemsFoundLabel.IsVisible = bookmarkedItems.bookmarkedItems.Count == 0;
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                // If building fails, the page shows errorView in place of the partly built layout.
                Content = errorView;
            }
        }

        /// <summary>
        /// After reset the list is empty, so it is filled with every item. Otherwise only items
        /// already present, matched by ItemID, are updated in place; unknown items are not added
        /// and none are removed.
        /// </summary>
        void updateList(List<ItemListerPublic> items)
        {
            noItemsFoundLabel.IsVisible = items.Count == 0;

            if (flvItems.Count == 0)
            {
                foreach (ItemListerPublic item in items)
                {
                    flvItems.Add(item);
                }
            }
            else
            {
                foreach (ItemListerPublic item in items)
                {
                    ItemListerPublic itemFound = flvItems.FirstOrDefault(x => x.ItemID == item.ItemID);

                    if (itemFound != null)
                    {
                        itemFound.Update(item);
                    }
                }
            }
        }

        /// <summary>
        /// Every 500 ms it formats each visible countdown and then subtracts 500. For example, 1500
        /// remaining shows the text for 1500 and stores 1000. Cancelling the source makes
        /// Task.Delay throw, which ends the loop.
        /// </summary>
        async Task startCountDownTimer(BookmarkedItemsObj bookmarkedItems)
        {
            if (bookmarkedItems.bookmarkedItems.Count > 0)
            {
                countdownTokenSource = new CancellationTokenSource();

                var aSec = 500;

                while (!countdownTokenSource.Token.IsCancellationRequested)
                {
                    // Update times
                    foreach (var item in flvItems)
                    {
                        if (item.IsCountDownTimerLabelVisible)
                        {
                            item.TimedItemMillisecondsRemainingFormatted = Util.GetTimeLeftText(item.TimedItemMillisecondsRemaining);
                            item.TimedItemMillisecondsRemaining = item.TimedItemMillisecondsRemaining - aSec;
                        }
                    }

                    await Task.Delay(TimeSpan.FromMilliseconds(aSec), countdownTokenSource.Token);
                }
            }
        }

        /// <summary>
        /// Runs only for current bookmarks with at least one item. Every 20 seconds it fetches
        /// updated items and merges them with updateList, until the source is cancelled.
        /// </summary>
        async Task startAutoRefreshTimer(BookmarkedItemsObj bookmarkedItems)
        {
            if (bookmarkedItems.bookmarkedItems.Count > 0)
            {
                autoRefreshTokenSource = new CancellationTokenSource();

                // Loop to check for new data Only when showing current data
                if (isCurrent)
                {
                    // Hold on for the first auto refresh
                    if (bookmarkedItems.bookmarkedItems.Count > 0)
                    {
                        while (!autoRefreshTokenSource.Token.IsCancellationRequested)
                        {
                            await Task.Delay(TimeSpan.FromSeconds(AUTO_REFRESH_INTERVAL_SECONDS), autoRefreshTokenSource.Token);

                            var newItems = await loadItemsByIDData();

                            if (newItems != null)
                            {
                                updateList(newItems);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every appearance reloads the page that page points to and restarts both loops. Paging
        /// state is reset only after an error, so otherwise the loaded items stay and are merged in
        /// place.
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
        /// Stops both loops while the page is hidden; the next OnAppearing restarts them through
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

        #endregion

        /// <summary>
        /// Puts mainStacklayout back in place of errorView and clears the paging state and items.
        /// The next initialize then loads page 1, and updateList refills flvItems from empty.
        /// </summary>
        void reset()
        {
            Content = mainStacklayout;

            availableItemsCount = 0;
            page = 1;
            pagesLoaded.Clear();
            flvItems?.Clear();
            lastLoadedItem = null;
        }
    }
}
