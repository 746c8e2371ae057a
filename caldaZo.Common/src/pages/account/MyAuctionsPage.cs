/*
 * Shows the signed-in user's auctions in a paged, pull-to-refresh list that can switch between
 * current and past sessions. The constructor builds only the toggle buttons and empty-state label;
 * the list view is created on the first successful load by initialize. loadData fetches one page
 * at a time from the Auctions_Mine endpoint and records it in pagesLoaded. OnItemAppearing then
 * fetches further pages as the first or last row scrolls into view. reset must run before
 * initialize whenever the filter changes or a refresh starts, because initialize only replaces the
 * rows while the collection is empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using caldaZo.Common.library.logic;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.resources;
using caldaZo.Common.components.views;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Windows.Input;

namespace caldaZo.Common.pages.account
{
    public class MyAuctionsPage : ContentPageExtendedView
    {
        /// <summary>
        /// Stays null until buildUIElements runs; initialize checks for null to decide whether the
        /// list view still has to be built.
        /// </summary>
        ObservableCollection<AuctionSessionPublicMinimal> myAuctionsList;

        /// <summary>
        /// page is the 1-based page sent in the next request, and loadData stamps it onto each
        /// fetched session as OnPage.
        /// </summary>
        int page = 1;
        int perPage = 10;
        /// <summary>
        /// Total item count reported by the API as PaginationCount; OnItemAppearing uses it to stop
        /// advancing past the last page.
        /// </summary>
        int totalItemsCount;
        bool isCurrent = true;
        bool isRefreshing;
        bool isLoading;
        /// <summary>
        /// Page numbers already fetched since the last reset, so a page is not requested twice
        /// while scrolling.
        /// </summary>
        List<int> pagesLoaded;

        StackLayout mainStacklayout;
        ListView myAuctionListView { get; set; }
        ErrorView errorView;
        Button currentItemsButton;
        Button pastItemsButton;
        StackLayout noSessionStack;

        public MyAuctionsPage()
        {
            pagesLoaded = new List<int>();
            mainStacklayout = new StackLayout();

            currentItemsButton = new Button
            {
                Text = "Current Auctions",
                FontSize = Device.RuntimePlatform == Device.iOS ? 11 : 12,
                FontFamily = Constants.FontFamily,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 175,
                BorderWidth = 1,
                CornerRadius = 10,
                TextColor = Color.FromHex(Constants.Color_Green),
                BorderColor = Color.FromHex(Constants.Color_Green)
            };

            pastItemsButton = new Button
            {
                Text = "Past Auctions",
                FontSize = Device.RuntimePlatform == Device.iOS ? 11 : 12,
                FontFamily = Constants.FontFamily,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 175,
                BorderWidth = 1,
                CornerRadius = 10,
                TextColor = Color.Black,
                BorderColor = Color.Black
            };

            // Sits in the list header and is shown by updateList only when a load returns no
            // sessions.
            noSessionStack = new StackLayout
            {
                Margin = new Thickness(5),
                Children = {
                    new Label
                    {
                        Text = "No Auctions Found",
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontAttributes = FontAttributes.Bold
                    }
                },
                IsVisible = false
            };

            // The starting filter comes from App.IsCurrent, overriding the field's default of
            // true.
            isCurrent = App.IsCurrent;

            BackgroundColor = Color.White;
            errorView = new ErrorView(this);
            Content = mainStacklayout;
        }

        /// <summary>
        /// Three outcomes: a failed load swaps in the error view, the first success builds the
        /// list, and later successes refill it only if reset has emptied it. If the list still
        /// holds items, the fetched page is not applied.
        /// </summary>
        async Task initialize()
        {
            MyAuctionsObject myAuctionsObj = await loadData();

            if (myAuctionsObj == null)
                Content = errorView;
            else if (myAuctionsList == null)
                buildUIElements(myAuctionsObj);
            else if (myAuctionsList?.Count == 0)
                updateList(myAuctionsObj.AuctionsList);
        }

        /// <summary>
        /// Waits for an in-flight load for at most three 200 ms delays (about 600 ms), then reports
        /// whether the load has finished.
        /// </summary>
        async Task<bool> canExecute()
        {
            int count = 0;

            while (isLoading && count < 3)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(200));
                count++;
            }

            return !isLoading;
        }

        /// <summary>
        /// Returns null when the previous load is still running after the wait, when the response
        /// is not a success status, or when any exception is thrown. Every one of these makes
        /// initialize show the error view.
        /// </summary>
        async Task<MyAuctionsObject> loadData()
        {
            if (!await canExecute())
                return null;
            // Set outside the try, and the finally block clears it on every path, so a failed
            // request cannot leave loading blocked.
            isLoading = true;

            try
            {
                // The page, perPage and current values are sent as query parameters; the bool is
                // formatted by ToString, giving True or False.
                var realResponse = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Auctions_Mine +
                                                                  "?page=" + page +
                                                                  "&perPage=" + perPage +
                                                                  "&current=" + isCurrent, null);

                if (realResponse.IsSuccessStatusCode)
                {
                    var resultString = await realResponse.Content.ReadAsStringAsync();

                    MyAuctionsObject myAuctionsObj = JsonConvert.DeserializeObject<MyAuctionsObject>(resultString);

                    foreach (AuctionSessionPublicMinimal session in myAuctionsObj.AuctionsList)
                    {
                        // Sessions with a custom thumbnail get the session image URL, and the
                        // others get the auctioneer's small image. In both cases the URL carries a
                        // v parameter holding DateUpdated ticks in hex, so the URL changes
                        // whenever the session is updated.
                        session.ImageUrl = session.CustomThumbnail ? Endpoints.Url_CustomSessionImage.Replace("{{sessionID}}", session.SessionID.ToString())
                                                                                                      .Replace("{{UrlMedia}}", Settings.UrlMedia)
                                                                                              + "?v=" + session.DateUpdated.Ticks.ToString("X") :
                                                                    Endpoints.Url_AuctioneerImageSmall.Replace("{{aeid}}", session.AuctioneerID.ToString())
                                                                                   .Replace("{{UrlMedia}}", Settings.UrlMedia)
                                                                                   + "?v=" + session.DateUpdated.Ticks.ToString("X");

                        session.OnPage = page;

                    };

                    // Overwritten on every successful page, so the latest response decides how far
                    // forward paging may go.
                    totalItemsCount = myAuctionsObj.PaginationCount;
                    if (!pagesLoaded.Contains(page))
                        pagesLoaded.Add(page);

                    return myAuctionsObj;
                }
                else
                    return null;

            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                return null;
            }
            finally { isLoading = false; }
        }

        void buildUIElements(MyAuctionsObject myAuctionsObj)
        {
            try
            {
                Title = isCurrent ? "My Current Auctions" :  "My Past Auctions";

                // The collection is created here and bound as ItemsSource; later loads change its
                // contents rather than replacing it.
                myAuctionsList = new ObservableCollection<AuctionSessionPublicMinimal>(myAuctionsObj.AuctionsList);

                // IsRefreshing is copied once into the ListView, not bound. For that reason
                // RefreshCommand clears myAuctionListView.IsRefreshing directly when it finishes.
                myAuctionListView = new ListView
                {
                    ItemTemplate = new DataTemplate(() => { return new MyAuctionsSessionCell(Navigation); }),
                    ItemsSource = myAuctionsList,
                    IsPullToRefreshEnabled = true,
                    RefreshCommand = RefreshCommand,
                    IsRefreshing = IsRefreshing,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    SeparatorVisibility = SeparatorVisibility.None,
                    HasUnevenRows = true,
                    Header = new StackLayout
                    {
                        Children =
                        {
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.Center,
                                WidthRequest = 350,
                                Children =
                                {
                                    currentItemsButton, pastItemsButton
                                },
                                Margin = new Thickness(0, 10, 0, 10)
                            },
                            noSessionStack
                        }
                    }
                };

                // These handlers are attached only here, and buildUIElements runs only while
                // myAuctionsList is null.
                myAuctionListView.ItemAppearing += OnItemAppearing;

                myAuctionListView.ItemSelected += OnItemSelectedAsync;

                // Each toggle sets the filter before reset, because reset uses isCurrent to
                // recolor the buttons. Clearing the list in reset lets initialize refill it with
                // the other filter's first page.
                currentItemsButton.Clicked += async delegate
                {
                    isCurrent = true;
                    Title = "My Current Auctions";
                    reset();

                    await initialize();
                };

                pastItemsButton.Clicked += async delegate
                {
                    isCurrent = false;
                    Title = "My Past Auctions";
                    reset();

                    await initialize();
                };

                mainStacklayout.Children.Add(myAuctionListView);

                // Clears and re-adds the same sessions, but its main effect on first build is
                // setting the visibility of the No Auctions Found label.
                updateList(myAuctionsObj.AuctionsList);
            }
            catch(Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                Content = errorView;
            }
        }

        /// <summary>
        /// Puts the main layout back in place of any error view and returns paging to page 1 with
        /// nothing recorded as loaded. Clearing the collection is what lets the next initialize
        /// apply its data.
        /// </summary>
        void reset()
        {
            Content = mainStacklayout;

            page = 1;
            totalItemsCount = 0;
            pagesLoaded.Clear();

            myAuctionsList?.Clear();

            currentItemsButton.TextColor = isCurrent ? Color.FromHex(Constants.Color_Green) : Color.Black;
            currentItemsButton.BorderColor = isCurrent ? Color.FromHex(Constants.Color_Green) : Color.Black;
            pastItemsButton.TextColor = !isCurrent ? Color.FromHex(Constants.Color_Green) : Color.Black;
            pastItemsButton.BorderColor = !isCurrent ? Color.FromHex(Constants.Color_Green) : Color.Black;
        }

        void updateList(List<AuctionSessionPublicMinimal> sessions)
        {
            myAuctionsList.Clear();
            foreach (AuctionSessionPublicMinimal session in sessions)
                myAuctionsList.Add(session);

            // An empty page shows the No Auctions Found label in the header; any rows hide it.
            noSessionStack.IsVisible = sessions.Count == 0;
        }

        async void OnItemSelectedAsync(object sender, SelectedItemChangedEventArgs e)
        {
            switch (e.SelectedItem)
            {
                case AuctionSessionPublicMinimal session:
                    // Clearing the selection lets the same row be tapped again after returning
                    // from the detail page.
                    myAuctionListView.SelectedItem = null;

                    try
                    {
                        await Navigation.PushAsync(new SessionItemListPage(session));
                    }
                    catch(Exception ex)
                    {
                        App.GoogleAnalytics.SendException(ex);
                        await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                    }

                    break;
            }
        }

        /// <summary>
        /// The property returns a new Command on each access. Only the one captured when the list
        /// view was built is ever used.
        /// </summary>
        ICommand RefreshCommand => new Command(async () =>
        {
            // Ignores a pull while a refresh started by this command is still running.
            if (isRefreshing) return;

            IsRefreshing = true;

            reset();

            await initialize();

            IsRefreshing = false;
            // The ListView's spinner must be stopped explicitly because it is not bound to the
            // IsRefreshing property.
            myAuctionListView.IsRefreshing = false;
        });

        /// <summary>
        /// Raises PropertyChanged on set, but nothing shown here binds to it.
        /// </summary>
        bool IsRefreshing
        {
            set
            {
                isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
            get { return isRefreshing; }
        }

        async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                // Skips scroll-triggered paging while any load is in flight; the row can trigger
                // it again the next time it appears.
                if (isLoading) return;

                // Paging forward only starts when the row that appeared is the last one in the
                // collection, compared by SessionID.
                if (((AuctionSessionPublicMinimal)e.Item).SessionID == myAuctionsList[myAuctionsList.Count - 1].SessionID)
                {
                    // Skips pages already loaded while more items remain. Example with perPage 10
                    // and 25 items: if pages 1 and 2 are loaded, page moves 2→3 because 20 < 25.
                    // Page 3 is not loaded, so it is fetched next.
                    while (pagesLoaded.Contains(page) && page * perPage < totalItemsCount)
                        page++;

                    // Stops here once the loop reaches a page that is already loaded and no
                    // further page exists (e.g. page 3 with 30 ≥ 25).
                    if (pagesLoaded.Contains(page)) return;

                    MyAuctionsObject searchAPIObj = await loadData();

                    if (searchAPIObj == null) return;

                    foreach (AuctionSessionPublicMinimal session in searchAPIObj.AuctionsList)
                        myAuctionsList.Add(session);
                }
                else if (((AuctionSessionPublicMinimal)e.Item).SessionID == myAuctionsList[0].SessionID && page > 1)
                {
                    // Moves backward past loaded pages. If pages 1 to 3 are loaded, page goes
                    // 3→2→1→0, and the check below resets it to 1 without fetching.
                    while (pagesLoaded.Contains(page))
                        page--;

                    if (page == 0)
                    {
                        page = 1;
                        return;
                    }

                    MyAuctionsObject searchAPIObj = await loadData();

                    if (searchAPIObj == null) return;

                    // Inserted in order at the top, so the earlier page keeps its own order ahead
                    // of the rows already shown.
                    for (int i = 0; i < searchAPIObj.AuctionsList.Count; i++)
                        myAuctionsList.Insert(i, searchAPIObj.AuctionsList[i]);

                    // Scrolls back to the row that triggered the load, so inserting rows above it
                    // does not move the visible position.
                    myAuctionListView.ScrollTo((AuctionSessionPublicMinimal)e.Item, ScrollToPosition.MakeVisible, false);
                }
            }
            catch(Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
            }
        }

        /// <summary>
        /// Runs on every appearance, including the return from SessionItemListPage. Because the
        /// list is then non-empty, that load is fetched but the rows stay unchanged.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // After a failed load, reset restores the main layout and clears state so initialize
            // can try again from page 1.
            if (Content == errorView)
                reset();

            await initialize();
        }
    }
}
