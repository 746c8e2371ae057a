/*
 * Shows a paged, filterable list of auction sessions in a Xamarin.Forms page. OnAppearing,
 * pull-to-refresh and a city change all run initialize, which checks the app version once, fetches
 * a page through loadData and builds the UI on the first success. Scrolling to either end of the
 * list loads the neighbouring page into the same observable collection, and pagesLoaded records
 * which pages are already there. Filter changes write to the shared page and filter fields and
 * call reset before the next load, so the emptied list is refilled from the new page rather than
 * appended to.
 */
namespace caldaZo
{
   

    public partial class SessionListPage : Common.components.views.ContentPageExtendedView
    {
        /// <summary>
        /// Stays null until buildUIElements runs; initialize reads null as "UI not built yet" and
        /// builds it at most once per success.
        /// </summary>
        private Xamarin.Forms.ListView sessionListView;
        /// <summary>
        /// Bound once as the ListView's ItemsSource, so pages are added, inserted or cleared in
        /// place and the view follows without rebinding.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Common.library.models.pub.AuctionSessionPublicMinimal> sessionsList = new System.Collections.ObjectModel.ObservableCollection<Common.library.models.pub.AuctionSessionPublicMinimal>();
       
        /// <summary>
        /// One-based number of the page last requested; loadData sends it and stamps it on each
        /// session, and scrolling moves it up or down.
        /// </summary>
        private int page = 1;
        private int perPage = 10;
        /// <summary>
        /// Total sessions the server reports for the current filters; with perPage it stops forward
        /// paging once page * perPage reaches it.
        /// </summary>
        private int availableItemsCount;

        /// <summary>
        /// Null means the filter is not applied; all five values go into the query, and the numeric
        /// ones also choose which empty-list message appears.
        /// </summary>
        private int? auctioneerID;
        private int? categoryID;
        private int? countryID;
        private int? auctionSessionTypeID;
        private string city;

        /// <summary>
        /// True lists upcoming sessions and false lists past ones; it sets the title and the
        /// query's "ic" value.
        /// </summary>
        private bool isCurrent = true;
        private bool isRefreshing;
        /// <summary>
        /// Set only inside loadData; canExecute waits on it, and OnItemAppearing skips paging while
        /// it is set.
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// Page numbers already fetched into sessionsList since the last reset, kept free of
        /// duplicates so scrolling never loads a page twice.
        /// </summary>
        private System.Collections.Generic.List<int> pagesLoaded = new System.Collections.Generic.List<int>();

        private Xamarin.Forms.RelativeLayout mainRelativeLayout = new Xamarin.Forms.RelativeLayout();
        private Xamarin.Forms.StackLayout mainStacklayout = new Xamarin.Forms.StackLayout();
        private Common.components.views.ErrorView errorView;
        private Common.components.views.MaintenanceBannerView maintenanceBannerView;

        private Common.components.views.SessionFiltersView filtersPage = new Common.components.views.SessionFiltersView();
        /// <summary>
        /// Filled by loadData with the server's city options, with an "All" entry added first.
        /// </summary>
        private SessionFilter sessionsFilter = new SessionFilter();
        public Common.library.models.SessionDetails.CompactItemList PrevNextData = new Common.library.models.SessionDetails.CompactItemList();



        /// <summary>
        /// Put in the ListView header; updateList shows it when the list is empty and no numeric
        /// filter is set.
        /// </summary>
        private Xamarin.Forms.StackLayout noSessionStack = new Xamarin.Forms.StackLayout { Margin= new Xamarin.Forms.Thickness( 5),
            Children = { new Xamarin.Forms.Label { Text = "Auctions Coming Soon!", HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center, FontAttributes = Xamarin.Forms.FontAttributes.Bold } ,
                         new Xamarin.Forms.Label { Text = "There are currently no sessions but they will be available here as soon as they are ready.", HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center }
            },
            IsVisible = false
        };

        /// <summary>
        /// Shown instead of noSessionStack when the list is empty while a numeric filter is active.
        /// </summary>
        private Xamarin.Forms.StackLayout noFiltersStack = new Xamarin.Forms.StackLayout {
            Margin = new Xamarin.Forms.Thickness(5),
            Children = { new Xamarin.Forms.Label { Text = "No Results!", HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center, FontAttributes = Xamarin.Forms.FontAttributes.Bold } ,
                         new Xamarin.Forms.Label { Text = "Your filter combination did not yield any results. Try changing your filters.", HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center }
            },
            IsVisible = false
        };

        /// <summary>
        /// Floating button that opens the filters page; buildUIElements positions it and wires its
        /// click.
        /// </summary>
        Xamarin.Forms.ImageButton showFiltersButton = new Xamarin.Forms.ImageButton
        {
            BackgroundColor = Xamarin.Forms.Color.ForestGreen,
            Source = "filters",
            CornerRadius = 30
        };

        /// <summary>
        /// Added to the layout only when the branded city filter is enabled.
        /// </summary>
        private Common.components.elements.LabelPicker cityPicker = new Common.components.elements.LabelPicker { PickerTitle = "City", LabelText = "City", HorizontalOptions = Xamarin.Forms.LayoutOptions.StartAndExpand };


        public SessionListPage()
        {
            // Read once here, so a later change to App.IsCurrent does not affect this page
            // instance.
            isCurrent = caldaZo.Common.App.IsCurrent;
            BackgroundColor = Xamarin.Forms.Color.White;
            errorView = new Common.components.views.ErrorView(this);



            // The layout is still empty at this point; buildUIElements fills it after the first
            // successful load.
            Content = mainRelativeLayout;
        }

        async System.Threading.Tasks.Task initialize()
        {
            // The short-circuit makes the version request only until one check passes; after that
            // the static flag skips it for the app's run.
            if (!caldaZo.Common.App.VersionChecked && ! await Common.library.logic.Api.CheckVersion())
            {
                Content = errorView;
                return;
            }
            caldaZo.Common.App.VersionChecked = true;

            // The banner view is created once and reused, and it is added on each initialize call
            // while maintenance is upcoming.
            if (Common.App.MaintenanceMode.UpComming)
            {
                if (maintenanceBannerView == null)
                {
                    maintenanceBannerView = new Common.components.views.MaintenanceBannerView();
                }
                mainStacklayout.Children.Add(maintenanceBannerView);
            }

            SessionList sessionObj = await loadData();

            // A failed load shows the error view; the first success builds the UI; later calls
            // refill the list only if reset emptied it, so returning from a detail page keeps the
            // scrolled list as it is.
            if (sessionObj == null)
            {
                Content = errorView;
            }
            else if (sessionListView == null)
            {
                buildUIElements(sessionObj);
            }
            else if((sessionsList?.Count ?? 0) == 0)
            {
                updateList(sessionObj.sessions);
            }
        }

        /// <summary>
        /// Lets a caller wait for a running load to finish, checking every 200 ms, so a refresh or
        /// an appearance during a slow page load waits for it instead of failing.
        /// </summary>
        async System.Threading.Tasks.Task<bool> canExecute()
        {
            while (isLoading)
            {
                await System.Threading.Tasks.Task.Delay(System.TimeSpan.FromMilliseconds(200));
            }
            return true;
        }

        /// <summary>
        /// Fetches the page in `page` using the current filters, after any running load. It returns
        /// null if the request fails or an exception is thrown. isLoading is always cleared in
        /// finally.
        /// </summary>
        async System.Threading.Tasks.Task<SessionList> loadData()
        {
            if (!await canExecute())
            {
                return null;
            }

            isLoading = true;
            try
            {
                // The city options are fetched on every load while the feature is on, so the
                // picker source is replaced each time; a failed status keeps the previous options.
                if (Common.App.ApplicationSetting.AppBranded.AuctionCityFilter)
                {
                    System.Net.Http.HttpResponseMessage response = await Common.library.logic.Api.SendRequestAsync(System.Net.Http.HttpMethod.Get, Common.App.ApplicationSetting.AppEndpoints.AuctionCityFilterUrl, null);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseText = await response.Content.ReadAsStringAsync();
                        sessionsFilter.CityFilter = Newtonsoft.Json.JsonConvert.DeserializeObject<CityFilter>(responseText);
                        // The "All" entry at index 0 has CountryLocationID 0, and it is the entry
                        // the picker handler treats as clearing the city filter.
                        sessionsFilter.CityFilter.CustomSessionFilters.Insert(0, new Common.library.models.SessionCityFilter { DisplayText = "All", CountryLocationID = 0, CityName = "All" });
                    }
                }

                // Null filter values are passed in the parameter dictionary as they are; the short
                // keys are the names the session list endpoint reads.
                System.Net.Http.HttpResponseMessage responseObj = await Common.library.logic.Api.SendRequestAsync(System.Net.Http.HttpMethod.Get, Common.App.ApplicationSetting.AppEndpoints.CommonAPI + Common.resources.Endpoints.Session_GetList, new System.Collections.Generic.Dictionary<string, object> {
                    { "p", page},
                    { "ps", perPage },
                    { "ic", isCurrent },
                    { "ae", auctioneerID },
                    { "ca", categoryID },
                    { "lo", countryID },
                    { "at", auctionSessionTypeID },
                    { "ci", city }
                });

                if (responseObj.IsSuccessStatusCode)
                {
                    SessionList sessionObj = Newtonsoft.Json.JsonConvert.DeserializeObject<SessionList> (await responseObj.Content.ReadAsStringAsync());
                    foreach (var s in sessionObj.sessions)
                    {
                        // The "?v=" suffix is DateUpdated's ticks in hex (255 ticks gives "FF"),
                        // so the image URL changes whenever the session is updated; custom
                        // thumbnails use the session's image, others the auctioneer's small image.
                        s.ImageUrl = s.CustomThumbnail ?
                                             Common.resources.Endpoints.Url_CustomSessionImage.Replace("{{sessionID}}", s.SessionID.ToString()).Replace("{{UrlMedia}}", Common.library.logic.Settings.UrlMedia) + "?v=" + s.DateUpdated.Ticks.ToString("X")
                                             : Common.resources.Endpoints.Url_AuctioneerImageSmall.Replace("{{aeid}}", s.AuctioneerID.ToString()).Replace("{{UrlMedia}}", Common.library.logic.Settings.UrlMedia) + "?v=" + s.DateUpdated.Ticks.ToString("X");
                        // Records which page each session came from.
                        s.OnPage = page;
                    }

                    availableItemsCount = sessionObj.availableSessionsCount;
                    // A page is recorded only after a successful response, so a failed page can be
                    // requested again.
                    if (!pagesLoaded.Contains(page))
                    {
                        pagesLoaded.Add(page);
                    }
                    return sessionObj;
                }
                return null;
            }
            catch (System.Exception e)
            {
                Common.App.GoogleAnalytics.SendException(e);
                return null;
            }
            finally
            {
                isLoading = false;
            }
        }

        void buildUIElements(SessionList sessionObj)
        {
            try
            {
                // Example: isCurrent false gives the title "Past Auctions".
                Title = (isCurrent ? "Upcoming" : "Past") + " Auctions";


                if (Common.App.ApplicationSetting.AppBranded.AuctionCityFilter)
                {

                    cityPicker.PickerItemsSource = sessionsFilter.CityFilter.CustomSessionFilters;
                    cityPicker.Picker.ItemDisplayBinding = new Xamarin.Forms.Binding(nameof(Common.library.models.SessionCityFilter.DisplayText));
                    // Restores a city chosen before a rebuild when it is still offered; otherwise
                    // the "All" entry at index 0 is selected.
                    if (!string.IsNullOrWhiteSpace(city) && sessionsFilter.CityFilter.CustomSessionFilters.Find(x => x.CityName == city) != null)
                    {
                        cityPicker.Picker.SelectedItem = sessionsFilter.CityFilter.CustomSessionFilters.Find(x => x.CityName == city);
                    }
                    else
                    {
                        cityPicker.Picker.SelectedItem = sessionsFilter.CityFilter.CustomSessionFilters[0];
                    }
                    mainStacklayout.Children.Add(cityPicker);
                    // The handler is attached after the initial selection is set, so setting it
                    // does not start a reload.
                    cityPicker.Picker.SelectedIndexChanged += (s, e) =>
                    {
                        // Choosing a city sets both city and countryID from the entry; choosing
                        // "All" clears both so no location filter is sent.
                        if (((Common.library.models.SessionCityFilter)cityPicker.Picker.SelectedItem)?.CityName != "All")
                        {
                            city = ((Common.library.models.SessionCityFilter)cityPicker.Picker.SelectedItem).CityName;
                            countryID = ((Common.library.models.SessionCityFilter)cityPicker.Picker.SelectedItem).CountryLocationID;
                        }
                        else
                        {
                            city = null;
                            countryID = null;
                        }
                        // Not awaited, because the event handler is synchronous.
                        HandleCityFilterChangeAsync();
                    };
                }

                // Both empty-state messages sit in the header, so they appear above the (empty)
                // rows without a separate layout.
                sessionListView = new Xamarin.Forms.ListView
                {
                    ItemTemplate = new Xamarin.Forms.DataTemplate(() => new Common.components.views.AuctionSessionCell(Navigation)),
                    ItemsSource = sessionsList,
                    Margin = new Xamarin.Forms.Thickness(0, 0, 0, 0),
                    IsPullToRefreshEnabled = true,
                    RefreshCommand = RefreshCommand,
                    IsRefreshing = IsRefreshing,
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    SeparatorVisibility = Xamarin.Forms.SeparatorVisibility.None,
                    HasUnevenRows = true,
                    Header = new Xamarin.Forms.StackLayout { Children = { noSessionStack, noFiltersStack } }
                   
                };

                // ItemAppearing drives paging in both directions; ItemSelected opens a session.
                sessionListView.ItemAppearing += OnItemAppearing;
                sessionListView.ItemSelected += OnItemSelectedAsync;
                mainStacklayout.Children.Add(sessionListView);
                updateList(sessionObj.sessions);

                // The stack fills the whole relative layout, and the filters button added later
                // overlays it.
                mainRelativeLayout.Children.Add(mainStacklayout,
                                             Xamarin.Forms.Constraint.Constant(0),
                                             Xamarin.Forms.Constraint.Constant(0),
                                             Xamarin.Forms.Constraint.RelativeToParent((parent) => parent.Width),
                                             Xamarin.Forms.Constraint.RelativeToParent((parent) => parent.Height));


                filtersPage.SetFilters_Cancelled += HandleFiltersClosed;
                filtersPage.SetFilters_Submitted += HandleFiltersSubmittedAsync;

                showFiltersButton.Clicked += async (object sender, System.EventArgs e) =>
                {
                    // The button stays disabled while filtersPage.Init runs, which stops a second
                    // tap from pushing the page twice.
                    showFiltersButton.IsEnabled = false;
                    // The filters page receives the current paging and filter state, and it
                    // reports its choices back through SetFilters_Submitted.
                    if (await filtersPage.Init(page, perPage, availableItemsCount, isCurrent, auctioneerID, categoryID, countryID, auctionSessionTypeID, city))
                    {
                        await Navigation.PushAsync(filtersPage);
                    }
                    else
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Failed to load the auction filters. Please try again.", Common.resources.AppResources.OkButtonText);
                    }
                    showFiltersButton.IsEnabled = true;
                };

                // The button's top-left corner is placed 70 units from the right and bottom edges,
                // so it floats over the list's lower-right corner.
                mainRelativeLayout.Children.Add(showFiltersButton, Xamarin.Forms.Constraint.RelativeToParent((layout) => layout.Width - 70), Xamarin.Forms.Constraint.RelativeToParent((layout) => layout.Height - 70), null, null);
            }
            catch (System.Exception e)
            {
                Common.App.GoogleAnalytics.SendException(e);
                Content = errorView;
            }
        }

        /// <summary>
        /// Replaces the whole list contents rather than appending, then chooses the empty-state
        /// message.
        /// </summary>
        void updateList(System.Collections.Generic.List<Common.library.models.pub.AuctionSessionPublicMinimal> sessions)
        {
            sessionsList.Clear();
            foreach (var s in sessions)
            {
                sessionsList.Add(s);
            }
            // City alone is not checked here, but choosing a city also sets countryID; for example
            // categoryID 3 with no results shows "No Results!", and no filters with no results
            // shows "Auctions Coming Soon!".
            if ((auctioneerID ?? 0) > 0 || (categoryID ?? 0) > 0 || (countryID ?? 0) > 0 || (auctionSessionTypeID ?? 0) > 0)
            {
                noFiltersStack.IsVisible = sessions.Count == 0;
                noSessionStack.IsVisible = false;
            }
            else
            {
                noSessionStack.IsVisible = sessions.Count == 0;
                noFiltersStack.IsVisible = false;
            }


        }

        private async void OnItemSelectedAsync(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is Common.library.models.pub.AuctionSessionPublicMinimal item)
            {
                // Clearing the selection lets the same row be tapped again; the ItemSelected event
                // this raises carries null and fails the type pattern above, so nothing happens.
                sessionListView.SelectedItem = null;

                try
                {
                    await Navigation.PushAsync(new SessionItemListPage(item));
                }

                catch (System.Exception ex)
                {
                    Common.App.GoogleAnalytics.SendException(ex);
                    await DisplayAlert(Common.resources.AppResources.ErrorMessageTitle, Common.resources.AppResources.GeneralUnknownErrorMessage, Common.resources.AppResources.OkButtonText);
                }
            }
        }

        private System.Windows.Input.ICommand RefreshCommand
        {
            get
            {
                // A new Command is made on each get, and the isRefreshing guard ignores pulls
                // while a refresh runs; reset empties the list so initialize takes its refill
                // branch.
                return new Xamarin.Forms.Command(async () =>
                {
                    if (!isRefreshing)
                    {
                        IsRefreshing = true;
                        reset();
                        await initialize();
                        IsRefreshing = false;
                        // The ListView got only the initial IsRefreshing value and is not bound to
                        // the property, so its spinner is turned off directly.
                        sessionListView.IsRefreshing = false;
                    }
                });
            }
        }

        /// <summary>
        /// Raises PropertyChanged so any binding to IsRefreshing sees the new value.
        /// </summary>
        private bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        private async void OnItemAppearing(object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            // Appearances during a load are dropped, not queued; the next appearance of an end
            // item tries again.
            if (!isLoading)
            {
                // Only the last row's appearance triggers forward paging; rows are compared by
                // SessionID.
                if (((Common.library.models.pub.AuctionSessionPublicMinimal)e.Item).SessionID == sessionsList[sessionsList.Count - 1].SessionID)
                {
                    // Skips past pages already loaded while more exist; example with perPage 10,
                    // 35 sessions, pages 1 and 2 loaded and page 2: page moves to 3 and stops,
                    // since page 3 is not loaded.
                    while (pagesLoaded.Contains(page) && page * perPage < availableItemsCount)
                    {
                        page++;
                    }

                    // If the loop stopped on a loaded page, such as page 4 with 35 sessions, every
                    // page is already present and nothing is fetched.
                    if (!pagesLoaded.Contains(page))
                    {
                        SessionList sessionObj = await loadData();
                        // An empty list was reset during the load; the reload that follows fills it.
                        if (sessionObj != null && sessionsList.Count > 0)
                        {
                            foreach (var s in sessionObj.sessions)
                            {
                                sessionsList.Add(s);
                            }
                        }
                    }
                }
                else if (((Common.library.models.pub.AuctionSessionPublicMinimal)e.Item).SessionID == sessionsList[0].SessionID && page > 1)
                {
                    // Reached when the list began above page 1, for example when the filters page
                    // set the starting page; page steps down to the nearest page not yet loaded.
                    while (pagesLoaded.Contains(page))
                    {
                        page--;
                    }
                    if (page > 0)
                    {
                        SessionList sessionObj = await loadData();
                        if (sessionObj != null && sessionsList.Count > 0)
                        {
                            // Inserting at index i keeps the new page in server order above the
                            // existing rows.
                            for (int i = 0; i < sessionObj.sessions.Count; i++)
                            {
                                sessionsList.Insert(i, sessionObj.sessions[i]);
                            }

                            // Scrolls back to the row that was first, so the view does not jump by
                            // the height of the inserted page.
                            sessionListView.ScrollTo((Common.library.models.pub.AuctionSessionPublicMinimal)e.Item, Xamarin.Forms.ScrollToPosition.Start, false);
                        }
                    }
                    else
                    {
                        // Page 0 means every lower page is loaded, so page returns to 1 and the
                        // forward loop skips loaded pages from there next time.
                        page = 1;
                    }
                }
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Reappearing after an error resets the list and clears all filters, including the
            // city, so the retry starts unfiltered.
            if (Content == errorView)
            {
                reset();
                auctioneerID = null;
                categoryID = null;
                countryID = null;
                auctionSessionTypeID = null;
                city = null;
            }
            // Also runs when returning from the filters page or a session page; initialize reloads
            // only if the list was emptied.
            await initialize();
        }

        private async void HandleFiltersClosed(object sender, System.EventArgs e)
        {
            // Cancelling only closes the filters page; page and filters stay as they were.
            await Navigation.PopAsync();
        }

        private async void HandleFiltersSubmittedAsync(object sender, System.EventArgs e)
        {
            // reset must come first because it sets page to 1, which the submitted CurrentPage
            // then overwrites.
            reset();
            // The event args carry the submitted filters; city is not taken from them, so a chosen
            // city is kept.
            Common.components.views.SessionListFiltersData data = (Common.components.views.SessionListFiltersData)e;
            page = data.CurrentPage;
            perPage = data.ItemsPerPage;
            auctioneerID = data.AuctioneerID;
            categoryID = data.CategoryID;
            countryID = data.CountryID;
            auctionSessionTypeID = data.AuctionSessionTypeID;
            // No load happens here; closing the filters page brings this page back, and
            // OnAppearing's initialize refills the emptied list with the new filters.
            await Navigation.PopAsync();
        }

        private async void HandleCityFilterChangeAsync()
        {
            // The city picker changes filters without navigating, so initialize is called
            // directly.
            reset();
            await initialize();
        }

        void reset()
        {
            // Switching back from a possible error view lets the next load show the list again,
            // and emptying sessionsList and pagesLoaded makes initialize refill from the current
            // page.
            Content = mainRelativeLayout;
            page = 1;
            availableItemsCount = 0;
            pagesLoaded.Clear();
            sessionsList?.Clear();
        }
    }
}
