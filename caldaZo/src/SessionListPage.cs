/*
 * Shows a paged list of auction sessions fetched from the common API, with pull-to-refresh,
 * loading of neighbouring pages as the user scrolls, and a filters page. OnAppearing and the
 * refresh command both go through initialize, which checks the app version, loads the current page
 * through loadData and then either builds the UI on first success or refills the emptied list. The
 * paging fields page, perPage, availableItemsCount and pagesLoaded are shared by loadData,
 * OnItemAppearing and reset. The filter IDs travel to the filters page and back through its
 * events. A load or build failure swaps the content for errorView, which the next appearance
 * clears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Collections.Generic;
using Newtonsoft.Json;
using caldaZo.components.views;
using System.Collections.ObjectModel;
using System.Net.Http;
using caldaZo.library.models.pub;
using caldaZo.library.utils;
using System.Threading.Tasks;
using caldaZo.resources;
using caldaZo.library.logic;

namespace caldaZo
{
    public class SessionListPage : ContentPageExtendedView
    {
        ListView sessionListView;
        ObservableCollection<AuctionSessionPublicMinimal> sessionsList;
        /// <summary>
        /// Page currently being fetched or last fetched. It is one-based and moves up and down as
        /// OnItemAppearing walks to the next unloaded page.
        /// </summary>
        int page;
        int perPage;
        /// <summary>
        /// Total matching sessions reported by the server. It is compared with page * perPage to
        /// decide whether another page exists.
        /// </summary>
        int availableItemsCount;
        int? auctioneerID;
        int? categoryID;
        int? countryID;
        int? auctionSessionTypeID;
        bool isCurrent;
        bool isRefreshing;
        bool isLoading;
        /// <summary>
        /// Pages already merged into sessionsList, so scrolling does not fetch the same page twice
        /// until reset clears this list.
        /// </summary>
        List<int> pagesLoaded;

        RelativeLayout mainRelativeLayout;
        StackLayout mainStacklayout;
        ErrorView errorView;
        SessionFiltersView filtersPage;

        StackLayout noSessionStack;
        StackLayout noFiltersStack;

        ImageButton showFiltersButton;

        #region ui
        public SessionListPage()
        {
            sessionsList = new ObservableCollection<AuctionSessionPublicMinimal>();
            page = 1;
            perPage = 10;
            isCurrent = true;
            pagesLoaded = new List<int>();

            mainRelativeLayout = new RelativeLayout();
            mainStacklayout = new StackLayout();
            filtersPage = new SessionFiltersView();

            noSessionStack = new StackLayout
            {
                Children =
                {
                    new Label
                    {
                        Text = "Auctions Coming Soon!",
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontAttributes = FontAttributes.Bold
                    },
                    new Label
                    {
                        Text = "There are currently no sessions but they will be available here as soon as they are ready.",
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                },
                Margin = new Thickness(5),
                IsVisible = false
            };

            noFiltersStack = new StackLayout
            {
                Children =
                {
                    new Label
                    {
                        Text = "No Results!",
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontAttributes = FontAttributes.Bold
                    },
                    new Label
                    {
                        Text = "Your filter combination did not yield any results. Try changing your filters.",
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                },
                Margin = new Thickness(5),
                IsVisible = false
            };
            
            showFiltersButton = new ImageButton
            {
                BackgroundColor = Color.ForestGreen,
                Source = "filters",
                CornerRadius = 30,
                Padding = 15
            };

            // Replaces the default of true set above, so the title and the "ic" query value follow
            // the app-wide setting.
            isCurrent = App.IsCurrent;

            BackgroundColor = Color.White;
            errorView = new ErrorView(this);
            // The relative layout stays empty here; its children are added in buildUIElements only
            // after the first successful load.
            Content = mainRelativeLayout;
        }

        async Task initialize()
        {
            // The version is checked once per app run. A failed check puts the shared errorView in
            // place of the page content, so the next appearance restores the main layout.
            if (!App.VersionChecked && !await library.logic.Api.CheckVersion())
            {
                Content = errorView;
                return;
            }
            else
            {
                App.VersionChecked = true;
            }

            // A null result covers a non-success status and a thrown exception alike.
            var data = await loadData();
            if (data == null)
            {
                Content = errorView;
                return;
            }

            // The ListView is created once. Later calls refill the list only when reset has
            // emptied it, and otherwise leave the fetched data unused.
            if (sessionListView == null)
            {
                buildUIElements(data);
            }
            else if ((sessionsList?.Count ?? 0) == 0)
            {
                updateList(data.sessions);
            }
        }

        void buildUIElements(SessionList sessionObj)
        {
            try
            {
                Title = isCurrent ? "Upcoming Auctions" : "Past Auctions";


                // IsRefreshing is copied once here rather than bound, which is why the refresh
                // command clears sessionListView.IsRefreshing itself.
                sessionListView = new ListView
                {
                    ItemTemplate = new DataTemplate(() => new AuctionSessionCell(Navigation)),
                    ItemsSource = sessionsList,
                    Margin = new Thickness(0, 0, 0, 0),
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
                            noSessionStack,
                            noFiltersStack,
                        }
                    }
                };


                sessionListView.ItemAppearing += OnItemAppearing;
                sessionListView.ItemSelected += OnItemSelectedAsync;

                mainStacklayout.Children.Add(sessionListView);

                updateList(sessionObj.sessions);
                mainRelativeLayout.Children.Add(mainStacklayout,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; }));

                filtersPage.SetFilters_Cancelled += HandleFiltersClosed;
                filtersPage.SetFilters_Submitted += HandleFiltersSubmittedAsync;
                // The button is disabled while the filters page loads, so repeated taps cannot
                // push it twice. The current paging and filter values are passed in, so the
                // filters page starts from this page's state.
                showFiltersButton.Clicked += async (object sender, EventArgs e) =>
                {
                    showFiltersButton.IsEnabled = false;
                    if (await filtersPage.Init(page, perPage, availableItemsCount, isCurrent, auctioneerID, categoryID, countryID, auctionSessionTypeID))
                    {
                        await Navigation.PushAsync(filtersPage);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Error", "Failed to load the auction filters. Please try again.", AppResources.OkButtonText);
                    }
                    showFiltersButton.IsEnabled = true;
                };
                // Pins the round filter button 70 units in from the right and bottom edges of the
                // layout.
                mainRelativeLayout.Children.Add(
                    showFiltersButton,
                    Constraint.RelativeToParent((RelativeLayout layout) =>
                    {
                        return layout.Width - 70;
                    }),
                    Constraint.RelativeToParent((RelativeLayout layout) =>
                    {
                        return layout.Height - 70;
                    }));
            }
            catch (Exception e)
            {
                // A failure while building leaves errorView showing, and OnAppearing later
                // replaces it after clearing the filters.
                App.GoogleAnalytics.SendException(e);
                Content = errorView;
            }
        }

        /// <summary>
        /// Replaces the whole list with one page of sessions and picks which empty-state header to
        /// show. Comparisons on the nullable IDs are false for null, so a null or zero ID counts as
        /// no filter. For example, categoryID = 4 with an empty result shows "No Results!" rather
        /// than "Auctions Coming Soon!".
        /// </summary>
        void updateList(List<AuctionSessionPublicMinimal> sessions)
        {
            sessionsList.Clear();
            foreach (var item in sessions)
            {
                sessionsList.Add(item);
            }

            if (auctioneerID > 0 || categoryID > 0 || countryID > 0 || auctionSessionTypeID > 0)
            {
                noFiltersStack.IsVisible = sessions.Count == 0;
                noSessionStack.IsVisible = false;
                return;
            }
            else
            {
                noSessionStack.IsVisible = sessions.Count == 0;
                noFiltersStack.IsVisible = false;
                return;
            }
        }

        async void OnItemSelectedAsync(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as AuctionSessionPublicMinimal;
            if (item != null)
            {
                // Clearing the selection lets the same row be tapped again. The ItemSelected event
                // this raises carries a null item, which the check above ignores.
                sessionListView.SelectedItem = null;
                try
                {
                    await Navigation.PushAsync(new SessionItemListPage(item));
                }
                catch (Exception ex)
                {
                    App.GoogleAnalytics.SendException(ex);
                    await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
                }
            }
        }
        #endregion

        #region events

        /// <summary>
        /// Fetches one page for the current paging and filter fields and returns null on failure.
        /// On success it also stamps each session with its image URL and page number, updates
        /// availableItemsCount and records the page in pagesLoaded.
        /// </summary>
        async Task<SessionList> loadData()
        {
            if (!await canExecute())
            {
                return null;
            }

            // Set only after canExecute has waited out an earlier load, and cleared in finally so
            // an exception cannot leave it set.
            isLoading = true;

            try
            {
                var s = await library.logic.Api.SendRequestAsync(
                    HttpMethod.Get,
                    App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Session_GetList,
                    new Dictionary<string, object>
                    {
                        { "p",  page},
                        { "ps", perPage},
                        { "ic", isCurrent},
                        { "ae", auctioneerID},
                        { "ca", categoryID},
                        { "lo", countryID},
                        { "at", auctionSessionTypeID},
                    }
                );

                if (!s.IsSuccessStatusCode)
                {
                    return null;
                }

                var responseObj = JsonConvert.DeserializeObject<SessionList>(await s.Content.ReadAsStringAsync());
                foreach (var item in responseObj.sessions)
                {
                    // Custom thumbnails use the session image and all others the small auctioneer
                    // image. The hex of DateUpdated.Ticks is appended as a version query, so a
                    // changed session gets a new URL.
                    item.ImageUrl = item.CustomThumbnail ?
                        Endpoints.Url_CustomSessionImage.Replace("{{sessionID}}", item.SessionID.ToString()).Replace("{{UrlMedia}}", library.logic.Settings.UrlMedia)
                        + "?v=" + item.DateUpdated.Ticks.ToString("X") :
                        Endpoints.Url_AuctioneerImageSmall.Replace("{{aeid}}", item.AuctioneerID.ToString()).Replace("{{UrlMedia}}", library.logic.Settings.UrlMedia)
                        + "?v=" + item.DateUpdated.Ticks.ToString("X");
                    // Records which page each session came from.
                    item.OnPage = page;
                }
                availableItemsCount = responseObj.availableSessionsCount;
                if (!pagesLoaded.Contains(page))
                {
                    pagesLoaded.Add(page);
                }

                return responseObj;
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

        /// <summary>
        /// Never returns false, so the guard in loadData only ever waits.
        /// </summary>
        async Task<bool> canExecute()
        {
            // Waits for an in-flight load to finish, checking every 200 ms, so a refresh or an
            // appearance during a slow page load waits for it instead of failing.
            while (isLoading)
            {
                await Task.Delay(200);
            }

            return true;
        }
        #endregion

        #region UIEvents
        bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }
            set
            {
                isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// A new Command is created on each read; the ListView reads it once when it is built.
        /// </summary>
        System.Windows.Input.ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (IsRefreshing)
                    {
                        return;
                    }

                    IsRefreshing = true;
                    // reset empties sessionsList and pagesLoaded first, so initialize refills the
                    // list from page 1 instead of keeping the old rows.
                    reset();
                    await initialize();

                    IsRefreshing = false;
                    // The ListView's own flag is cleared directly because it was copied, not
                    // bound, when the view was created.
                    sessionListView.IsRefreshing = false;
                });
            }
        }

        #endregion

        #region events

        /// <summary>
        /// Reaching the last row appends the next unloaded page. Reaching the first row while page
        /// is above 1 prepends the previous page. The handler returns at once while a load is
        /// running, so a row that appears mid-load triggers nothing.
        /// </summary>
        async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (isLoading)
            {
                return;
            }

            if ((e.Item as AuctionSessionPublicMinimal).SessionID == sessionsList[sessionsList.Count - 1].SessionID)
            {
                // Steps past pages already loaded while more items exist. With perPage 10, 25
                // available and page 1 loaded, page becomes 2, which is then fetched. Once page 3
                // is loaded, 3 * 10 < 25 fails, page stays at 3 and the check below returns
                // without fetching.
                while (pagesLoaded.Contains(page) && page * perPage < availableItemsCount)
                {
                    page++;
                }

                if (pagesLoaded.Contains(page))
                {
                    return;
                }

                var result = await loadData();
                // An empty list was reset during the load; the reload that follows fills it.
                if (result == null || sessionsList.Count == 0)
                {
                    return;
                }

                foreach (var session in result.sessions)
                {
                    sessionsList.Add(session);
                }
            }
            else if ((e.Item as AuctionSessionPublicMinimal).SessionID == sessionsList[0].SessionID && page > 1)
            {
                // Walks down to the first page not yet loaded. After the filters open the list at
                // page 3, page goes from 3 to 2 and page 2 is fetched.
                while (pagesLoaded.Contains(page))
                {
                    page--;
                }

                // Page reaches 0 only when every lower page is already loaded. In that case page
                // is restored to 1 and nothing is fetched.
                if (page > 0)
                {
                    var result = await loadData();
                    if (result == null || sessionsList.Count == 0)
                    {
                        return;
                    }

                    // Inserting at increasing indexes keeps the fetched page in server order ahead
                    // of the existing rows.
                    for (var i = 0; i < result.sessions.Count; i++)
                    {
                        sessionsList.Insert(i, result.sessions[i]);
                    }
                    // Scrolls back to the row that triggered the load, because the inserts push it
                    // down.
                    sessionListView.ScrollTo(e.Item, ScrollToPosition.MakeVisible, false);
                }
                else
                {
                    page = 1;
                }

            }
        }
        /// <summary>
        /// Runs initialize on each appearance, including the return from the filters page. When
        /// errorView is showing, paging and all four filter IDs are cleared first, so the retry
        /// starts unfiltered from page 1.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Content == errorView)
            {
                reset();
                auctioneerID = null;
                categoryID = null;
                countryID = null;
                auctionSessionTypeID = null;
            }

            await initialize();
        }

        async void HandleFiltersClosed(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Copies the submitted page and filters, then pops back. The reload happens in
        /// OnAppearing: reset has emptied the list, and initialize refills an empty list.
        /// </summary>
        async void HandleFiltersSubmittedAsync(object sender, EventArgs e)
        {
            // Runs before the assignments below, because reset sets page back to 1.
            reset();
            // The event's EventArgs must be SessionListFiltersData; any other type throws here.
            var filters = (SessionListFiltersData)e;
            page = filters.CurrentPage;
            perPage = filters.ItemsPerPage;

            auctioneerID = filters.AuctioneerID;
            categoryID = filters.CategoryID;
            countryID = filters.CountryID;
            auctionSessionTypeID = filters.AuctionSessionTypeID;
            await Navigation.PopAsync();
        }
        #endregion
        #region misc

        /// <summary>
        /// Returns the page to its first-load state: the main layout is shown, paging restarts and
        /// the list is emptied. Filter IDs are kept; only OnAppearing's error path clears them.
        /// </summary>
        void reset()
        {
            Content = mainRelativeLayout;
            page = 1;
            availableItemsCount = 0;
            pagesLoaded.Clear();
            sessionsList?.Clear();
        }

        /// <summary>
        /// Shape of the session-list response, deserialized by property name from the JSON body.
        /// </summary>
        class SessionList
        {
            public List<AuctionSessionPublicMinimal> sessions { get; set; }
            public int availableSessionsCount { get; set; }
        }
        #endregion
    }
}
