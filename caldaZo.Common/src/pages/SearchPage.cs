/*
 * Item search page that builds a keyword entry, a collapsible filter panel and a paged,
 * multi-column item list, and drives them through two GET requests: one for matching items and one
 * for facet counts that fill the filter pickers. initialize runs on each appearance and after a
 * search or a picker change. It fetches items, then facets, and either builds the UI once or
 * refreshes the pickers and the list, then starts a countdown loop. The filter IDs, the paging
 * fields and the isLoading flag are shared by both requests, so each query string is built from
 * the same current state. When the first or last listed item appears on screen, LoadMoreCommand
 * pulls in the neighbouring page.
 */
using System;
using System.Linq;

namespace caldaZo.Common.pages
{
    public class SearchPage : components.views.ContentPageExtendedView
    {
        #region FIELDS / PROPERTIES

        /// <summary>
        /// Page size sent as ps. LoadMoreCommand also multiplies it by page and compares the result
        /// with totalItems to decide whether another page exists.
        /// </summary>
        const int ITEMS_PER_PAGE = 20;

        /// <summary>
        /// Backs the FlowListView. Pages are appended or inserted rather than replacing the
        /// contents, so it can hold several pages at once, each item stamped with its OnPage.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<library.models.pub.ItemListerPublic> flvItems = new System.Collections.ObjectModel.ObservableCollection<library.models.pub.ItemListerPublic>();
        /// <summary>
        /// Facet results from the last filters request. The picker handlers index into its lists,
        /// so they rely on it matching what the pickers currently show.
        /// </summary>
        CloudsearchFilters filtersObj;
        /// <summary>
        /// Holds only the result of the last items request, not the whole list. It is null when no
        /// request was sent, while a request is in flight, or after a failure.
        /// </summary>
        CloudsearchItems searchObj;
        /// <summary>
        /// Shared guard for both requests. Each request waits briefly on it and gives up, so the
        /// two never run at the same time.
        /// </summary>
        bool isLoading;
        /// <summary>
        /// Page numbers fetched successfully since the last clear. LoadMoreCommand steps past them
        /// to find the next or previous page not yet loaded.
        /// </summary>
        System.Collections.Generic.List<int> pagesLoaded = new System.Collections.Generic.List<int>();
        /// <summary>
        /// 1-based number of the most recently requested page, sent as p. LoadMoreCommand moves it
        /// before each extra fetch.
        /// </summary>
        int page = 1;
        int perPage = ITEMS_PER_PAGE;
        /// <summary>
        /// Sort code sent as so, taken from the sortByDic key of the chosen label.
        /// </summary>
        int sortOrder;
        /// <summary>
        /// For these filter IDs, null or a value of 0 or less means no filter, and the matching
        /// parameter is left out of both requests.
        /// </summary>
        int? categoryID;
        int? countryLocationID;
        int? auctionSessionTypeID;
        int? auctioneerID;
        /// <summary>
        /// Sent as ic. It is set to the inverse of currentSwitch, so the switch off means available
        /// items and on means finished ones.
        /// </summary>
        bool isCurrent = true;
        bool exactKeywords;

        /// <summary>
        /// Built once. A null value is how initialize knows the UI has not been built yet.
        /// </summary>
        DLToolkit.Forms.Controls.FlowListView itemFlowListView { get; set; }

        components.views.MaintenanceBannerView maintenanceBannerView;
        Xamarin.Forms.StackLayout mainStacklayout = new Xamarin.Forms.StackLayout();

        components.views.ErrorView errorView;

        #endregion

        #region COMPONENTS

        /// <summary>
        /// Controls the countdown loop. initialize and OnDisappearing cancel it so that only one
        /// loop updates item timers.
        /// </summary>
        System.Threading.CancellationTokenSource countdownTokenSource;

        Xamarin.Forms.StackLayout searchfieldStack = new Xamarin.Forms.StackLayout();
        /// <summary>
        /// Starts hidden with zero height, and toggleFilter always sets visibility and height
        /// together.
        /// </summary>
        Xamarin.Forms.StackLayout filtersStack = new Xamarin.Forms.StackLayout() { IsVisible = false, HeightRequest = 0, MinimumHeightRequest = 0 };

        Xamarin.Forms.Entry queryEntry = new Xamarin.Forms.Entry()
        {
            Placeholder = "Keywords",
            Margin = new Xamarin.Forms.Thickness(0, 10, 0, -5),
            WidthRequest = 220
        };

        Xamarin.Forms.Button searchButton = new Xamarin.Forms.Button()
        {
            ImageSource = "ic_search.png",
            Margin = new Xamarin.Forms.Thickness(0, 10, 0, 0)
        };

        Xamarin.Forms.Button toggleFilterVisible = new Xamarin.Forms.Button()
        {
            Text = "Show Filters",
            BackgroundColor = Xamarin.Forms.Color.Black,
            TextColor = Xamarin.Forms.Color.White,
            Margin = new Xamarin.Forms.Thickness(0, 10, 0, 0),
            WidthRequest = 250,
            HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
            HeightRequest = 40
        };

        /// <summary>
        /// The selected index is sent as the sf value, followed by "|1".
        /// </summary>
        components.elements.LabelPicker searchFieldsPicker = new components.elements.LabelPicker()
        {
            PickerItems = { "Title or Description", "Title Only", "Description Only", "Lot Number" },
            LabelText = "Search Fields",
            LabelClickToFocus = false
        };

        /// <summary>
        /// Maps the server's sort codes to picker labels. The picker holds only the labels, so the
        /// Unfocused handler maps back to a code by label text.
        /// </summary>
        System.Collections.Generic.Dictionary<int, string> sortByDic = new System.Collections.Generic.Dictionary<int, string>()
        {
            { 14, "Newest - Oldest" },
            { 15, "Oldest - Newest" },
            { 13, "Relevance" },
            { 7, "Bid: Low - High" },
            { 8, "Bid: High - Low" },
            { 16, "Ending: Sooner - Later" },
            { 17, "Ending: Later - Sooner" },
            { 1, "Lot Number: Ascending" },
            { 2, "Lot Number: Descending" }
        };

        components.elements.LabelPicker sortByPicker = new components.elements.LabelPicker()
        {
            LabelText = "Sort By",
            LabelClickToFocus = false
        };

        components.elements.LabelPicker categoryPicker = new components.elements.LabelPicker()
        {
            LabelText = "Category",
            LabelClickToFocus = false
        };

        components.elements.LabelPicker countryPicker = new components.elements.LabelPicker()
        {
            LabelText = "Country",
            LabelClickToFocus = false
        };

        components.elements.LabelPicker auctionTypePicker = new components.elements.LabelPicker()
        {
            LabelText = "Auction Type",
            LabelClickToFocus = false
        };

        components.elements.LabelPicker auctioneerPicker = new components.elements.LabelPicker()
        {
            LabelText = "Auctioneer",
            LabelClickToFocus = false
        };

        Xamarin.Forms.Label currentSwitchLabel = new Xamarin.Forms.Label()
        {
            Text = "Available Items / Finished Items",
            HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
            HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center
        };
        components.CustomSwitch currentSwitch = new components.CustomSwitch() { HorizontalOptions = Xamarin.Forms.LayoutOptions.Center };
        /// <summary>
        /// Doubles as a prompt: searchAPI swaps its text when there is nothing to search for, and
        /// resets it for a real search.
        /// </summary>
        Xamarin.Forms.Label noItemsFoundLabel = new Xamarin.Forms.Label()
        {
            Text = "No Items Found",
            HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
            VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
            FontAttributes = Xamarin.Forms.FontAttributes.Bold,
            VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
            HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
            IsVisible = false
        };

        #endregion

        #region CONSTRUCTORS

        public SearchPage()
        {
            // The main layout starts empty, and buildUIElements fills it on the first successful
            // initialize.
            Content = mainStacklayout;
            errorView = new components.views.ErrorView(this);

            Title = "Item Search";
            BackgroundColor = Xamarin.Forms.Color.White;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Cancels any running countdown before fetching, so the loop started at the end is the
        /// only one. Facets are fetched only when the items request succeeds. Either failure swaps
        /// in the error view and stops, and OnAppearing resets the page on the next appearance.
        /// </summary>
        async System.Threading.Tasks.Task initialize()
        {
            // When maintenance is upcoming, the banner is added to the main layout before the
            // search controls are added by buildUIElements.
            if (App.MaintenanceMode.UpComming)
            {
                if (maintenanceBannerView == null)
                {
                    maintenanceBannerView = new components.views.MaintenanceBannerView();
                }
                mainStacklayout.Children.Add(maintenanceBannerView);
            }

            if (countdownTokenSource != null && !countdownTokenSource.IsCancellationRequested)
            {
                countdownTokenSource.Cancel();
            }

            // Every refresh collapses the filter panel.
            toggleFilter(show: false);

            // The requests run one after the other. Started together, the second would find
            // isLoading set and wait or fail.
            bool error = !await searchAPI();
            if (!error)
            {
                error = !await getFiltersAPI();
            }

            if (error)
            {
                Content = errorView;
                return;
            }

            // The first success builds the controls and wires the handlers. Later calls only
            // refresh the picker contents and the list.
            if (itemFlowListView == null)
            {
                buildUIElements();
            }
            else
            {
                updateFilters();
                updateList();
            }

            // Not awaited, so the loop keeps running after initialize returns.
            startCountDownTimer();
        }

        /// <summary>
        /// With no argument the panel flips between shown and hidden, and with true or false it is
        /// forced. Height is 300 on iOS and 400 elsewhere when shown, and 0 when hidden so the
        /// collapsed panel takes no space.
        /// </summary>
        void toggleFilter(bool? show = null)
        {
            filtersStack.IsVisible = show ?? !filtersStack.IsVisible;

            toggleFilterVisible.Text = filtersStack.IsVisible ? "Hide Filters" : "Show Filters";

            filtersStack.HeightRequest = filtersStack.IsVisible ? (Xamarin.Forms.Device.RuntimePlatform == "iOS" ? 300 : 400) : 0;
            filtersStack.MinimumHeightRequest = filtersStack.IsVisible ? (Xamarin.Forms.Device.RuntimePlatform == "iOS" ? 300 : 400) : 0;
        }

        /// <summary>
        /// Fetches one page of items for the current query and filters into searchObj and returns
        /// true on success. With no query text and no positive filter it sends nothing, empties the
        /// list and returns true with searchObj null, so callers see success with no results.
        /// </summary>
        async System.Threading.Tasks.Task<bool> searchAPI()
        {
            if (string.IsNullOrWhiteSpace(queryEntry.Text))
            {
                if (!(categoryID > 0 || countryLocationID > 0 || auctionSessionTypeID > 0 || auctioneerID > 0))
                {
                    // Label visibility is not set here; updateList or buildUIElements show the
                    // label because the item count is then zero.
                    clear();
                    searchObj = null;
                    noItemsFoundLabel.Text = "Enter a search query or set some filters to begin";
                    return true;
                }
            }
            // Restores the no-results text so that the prompt does not appear for a real search
            // that finds nothing.
            noItemsFoundLabel.Text = "No Items Found";
            noItemsFoundLabel.IsVisible = false;

            // Waits up to three 200 ms delays, about 600 ms, for the other request to finish, then
            // returns false rather than running alongside it.
            if (isLoading)
            {
                for (int retryCount = 0; isLoading && retryCount < 3; retryCount++)
                {
                    await System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(200));
                }
                if (isLoading)
                {
                    return false;
                }
            }

            isLoading = true;
            try
            {
                // Cleared before the request so that a failure leaves no stale results from an
                // earlier page.
                searchObj = null;

                // Booleans are sent as True or False from ToString, the query text is escaped, and
                // filter IDs are added only when above zero. For example, page 2 with sort code
                // 14, the first search field and the query lamp gives
                // ?p=2&ps=20&ic=True&ex=False&so=14&sf=0|1&q=lamp.
                System.Net.Http.HttpResponseMessage response = await library.logic.Api.SendRequestAsync(
                    System.Net.Http.HttpMethod.Get,
                    App.ApplicationSetting.AppEndpoints.CommonAPI
                        + resources.Endpoints.CloudSearch_Items + "?p=" + page.ToString()
                    +              "&ps=" + perPage.ToString()
                    +              "&ic=" + isCurrent.ToString()
                    +              "&ex=" + exactKeywords.ToString()
                    +              "&so=" + sortOrder.ToString()
                    +              "&sf=" + searchFieldsPicker.Picker.SelectedIndex.ToString() + "|1"
                    + (string.IsNullOrWhiteSpace(queryEntry.Text)        ? "" : "&q=" + Uri.EscapeDataString(queryEntry.Text))
                    + (!categoryID           .HasValue || categoryID        <= 0 ? "" : "&ca=" + categoryID                    .Value.ToString())
                    + (!countryLocationID    .HasValue || countryLocationID <= 0 ? "" : "&lo_c=" + countryLocationID           .Value.ToString())
                    + (!auctionSessionTypeID .HasValue || auctionSessionTypeID  <= 0 ? "" : "&at=" + auctionSessionTypeID        .Value.ToString())
                    + (!auctioneerID         .HasValue || auctioneerID      <= 0 ? "" : "&ae=" + auctioneerID                  .Value.ToString())
                    );

                if (response.IsSuccessStatusCode)
                {
                    searchObj = Newtonsoft.Json.JsonConvert.DeserializeObject<CloudsearchItems>(await response.Content.ReadAsStringAsync());

                    // Each item is tagged with the page it came from, so items from different
                    // pages can be told apart in the shared list.
                    foreach (library.models.pub.ItemListerPublic item in searchObj.items)
                    {
                        item.OnPage = page;
                    }
                    // A page is recorded only on success, so a failed page can be requested again.
                    if (!pagesLoaded.Contains(page))
                    {
                        pagesLoaded.Add(page);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                return false;
            }
            finally
            {
                // Runs on every exit from the try block, including failures and exceptions, so the
                // guard cannot stay set.
                isLoading = false;
            }
        }

        /// <summary>
        /// Fetches facet counts for the pickers into filtersObj. It uses the same wait-then-give-up
        /// guard and the same filters as searchAPI, but without the page and page size parameters.
        /// </summary>
        async System.Threading.Tasks.Task<bool> getFiltersAPI()
        {
            if (isLoading)
            {
                for (int retryCount = 0; isLoading && retryCount < 3; retryCount++)
                {
                    await System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(200));
                }
                if (isLoading)
                {
                    return false;
                }
            }

            isLoading = true;
            // Nulled before the request. On failure it stays null, and initialize shows the error
            // view instead of reading it.
            filtersObj = null;
            try
            {

                System.Net.Http.HttpResponseMessage response = await library.logic.Api.SendRequestAsync(
                    System.Net.Http.HttpMethod.Get,
                    App.ApplicationSetting.AppEndpoints.CommonAPI
                        + resources.Endpoints.CloudSearch_Filters + "?ic=" + isCurrent.ToString()
                        + "&ex=" + exactKeywords.ToString()
                        + "&so=" + sortOrder.ToString()
                        + "&sf=" + searchFieldsPicker.Picker.SelectedIndex.ToString() + "|1"
                        + (string.IsNullOrWhiteSpace(queryEntry.Text) ? "" : "&q=" + Uri.EscapeDataString(queryEntry.Text))
                        + (!categoryID.HasValue || categoryID <= 0 ? "" : "&ca=" + categoryID.Value.ToString())
                        + (!countryLocationID.HasValue || countryLocationID <= 0 ? "" : "&lo_c=" + countryLocationID.Value.ToString())
                        + (!auctionSessionTypeID.HasValue || auctionSessionTypeID <= 0 ? "" : "&at=" + auctionSessionTypeID.Value.ToString())
                        + (!auctioneerID.HasValue || auctioneerID <= 0 ? "" : "&ae=" + auctioneerID.Value.ToString()));

                if (response.IsSuccessStatusCode)
                {
                    filtersObj = Newtonsoft.Json.JsonConvert.DeserializeObject<CloudsearchFilters>(await response.Content.ReadAsStringAsync());
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                return false;
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Builds the controls once, wires every handler and lays out the page. Sort labels come
        /// from sortByDic here, while the other filter pickers are filled from filtersObj in
        /// updateFilters. Any exception is reported and swaps in the error view.
        /// </summary>
        void buildUIElements()
        {
            try
            {
                // Each item that appears on screen fires LoadMoreCommand with that item, which is
                // how paging in both directions starts.
                itemFlowListView = new DLToolkit.Forms.Controls.FlowListView(Xamarin.Forms.ListViewCachingStrategy.RetainElement)
                {
                    SeparatorVisibility = Xamarin.Forms.SeparatorVisibility.None,
                    HasUnevenRows = true,
                    FlowUseAbsoluteLayoutInternally = true,
                    FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.Proportional,
                    FlowColumnTemplate = new Xamarin.Forms.DataTemplate(() => { return new components.views.ItemListCell(Navigation); }),
                    FlowItemsSource = flvItems,
                    FlowItemAppearingCommand = LoadMoreCommand,
                    Margin = 5,
                    FlowColumnMinWidth = 300,
                };

                // Only the labels go into the picker, and the Unfocused handler maps the chosen
                // label back to its key.
                foreach (System.Collections.Generic.KeyValuePair<int, string> sortByItem in sortByDic)
                {
                    sortByPicker.Picker.Items.Add(sortByItem.Value);
                }

                searchFieldsPicker.Picker.SelectedIndex = 0;
                sortByPicker.Picker.SelectedIndex = 0;

                // A new search starts from page 1 with an empty list, then initialize fetches both
                // items and facets. Filter IDs and the sort order are kept.
                searchButton.Clicked += async (s, e) =>
                {
                    App.GoogleAnalytics.SendEvent("SearchPage - Items Searched", new System.Collections.Generic.Dictionary<string, string> { { "Query Text", queryEntry.Text ?? "" } });

                    clear();
                    await initialize();
                };

                queryEntry.Completed += async (s, e) =>
                {
                    App.GoogleAnalytics.SendEvent("SearchPage - Items Searched", new System.Collections.Generic.Dictionary<string, string> { { "Query Text", queryEntry.Text ?? "" } });

                    clear();
                    await initialize();
                };

                toggleFilterVisible.Clicked += (s, e) =>
                {
                    toggleFilter();
                };

                // Changing the switch only sets the flag. It takes effect on the next search or
                // picker change.
                currentSwitch.Toggled += (s, e) =>
                {
                    isCurrent = !currentSwitch.IsToggled;
                };

                sortByPicker.Picker.Unfocused += async (s, e) =>
                {
                    // If no label matches, FirstOrDefault returns a default pair and sortOrder
                    // becomes 0.
                    sortOrder = sortByDic.FirstOrDefault(x => x.Value == sortByPicker.Picker.SelectedItem.ToString()).Key;

                    clear();
                    await initialize();
                };

                categoryPicker.Picker.Unfocused += async (s, e) =>
                {
                    // Index 0 is the "-- All --" entry, or "No Results Found" when the picker is
                    // disabled, so an index above 0 maps to CategoryResults at index - 1. For
                    // example, index 3 picks CategoryResults[2].
                    if (categoryPicker.Picker.SelectedIndex > 0)
                    {
                        categoryID = filtersObj.CategoryResults[categoryPicker.Picker.SelectedIndex - 1].Value;
                    }
                    else
                    {
                        categoryID = null;
                    }

                    // Every picker change restarts paging and refetches, so the facet counts
                    // reflect the new filter.
                    clear();
                    await initialize();
                };

                countryPicker.Picker.Unfocused += async (s, e) =>
                {
                    // Same index - 1 mapping as the category picker, applied to the country
                    // location facets.
                    if (countryPicker.Picker.SelectedIndex > 0)
                    {
                        countryLocationID = filtersObj.CountryLocationResults[countryPicker.Picker.SelectedIndex - 1].Value;
                    }
                    else
                    {
                        countryLocationID = null;
                    }

                    clear();
                    await initialize();
                };

                auctionTypePicker.Picker.Unfocused += async (s, e) =>
                {
                    // Same index - 1 mapping, applied to the session type facets.
                    if (auctionTypePicker.Picker.SelectedIndex > 0)
                    {
                        auctionSessionTypeID = filtersObj.SessionTypeResults[auctionTypePicker.Picker.SelectedIndex - 1].Value;
                    }
                    else
                    {
                        auctionSessionTypeID = null;
                    }

                    clear();
                    await initialize();
                };

                auctioneerPicker.Picker.Unfocused += async (s, e) =>
                {
                    // Same index - 1 mapping, applied to the auctioneer facets.
                    if (auctioneerPicker.Picker.SelectedIndex > 0)
                    {
                        auctioneerID = filtersObj.AuctioneerResults[auctioneerPicker.Picker.SelectedIndex - 1].Value;
                    }
                    else
                    {
                        auctioneerID = null;
                    }

                    clear();
                    await initialize();
                };

                // Layout order is: the search row and toggle button, the filter panel, the
                // empty-result label, then the list.
                searchfieldStack.Children.Add(new Xamarin.Forms.StackLayout() { Children = { queryEntry, searchButton }, Orientation = Xamarin.Forms.StackOrientation.Horizontal, HorizontalOptions = Xamarin.Forms.LayoutOptions.Center });
                searchfieldStack.Children.Add(toggleFilterVisible);

                filtersStack.Children.Add(currentSwitchLabel);
                filtersStack.Children.Add(currentSwitch);
                filtersStack.Children.Add(searchFieldsPicker);
                filtersStack.Children.Add(sortByPicker);
                filtersStack.Children.Add(categoryPicker);
                filtersStack.Children.Add(countryPicker);
                filtersStack.Children.Add(auctionTypePicker);
                filtersStack.Children.Add(auctioneerPicker);


                mainStacklayout.Children.Add(searchfieldStack);
                mainStacklayout.Children.Add(filtersStack);
                mainStacklayout.Children.Add(noItemsFoundLabel);
                mainStacklayout.Children.Add(itemFlowListView);

                // Shown when the first fetch produced no items, including the case where no
                // request was sent at all.
                noItemsFoundLabel.IsVisible = (searchObj?.items?.Count ?? 0) == 0;

                updateFilters();
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                Content = errorView;
            }
        }

        /// <summary>
        /// Rebuilds each of the four filter pickers from filtersObj. Each gets an "-- All --" entry
        /// followed by "Name (Count)" per facet, or a single disabled "No Results Found" entry. A
        /// chosen ID is then checked against the new facets, and the picker is pointed at its entry
        /// by rebuilding the same label text.
        /// </summary>
        void updateFilters()
        {
            categoryPicker.Picker.Items.Clear();
            // With a null list the ?. comparison is false, so the else branch covers both null and
            // empty lists.
            if (filtersObj.CategoryResults?.Count > 0)
            {
                categoryPicker.Picker.Items.Add("-- All --");
                foreach (CloudSearchNumericFacetDetail category in filtersObj.CategoryResults)
                {
                    categoryPicker.Picker.Items.Add(category.Name + " (" + category.Count.ToString() + ")");
                }
                categoryPicker.Picker.IsEnabled = true;
            }
            else
            {
                categoryPicker.Picker.Items.Add("No Results Found");
                categoryPicker.Picker.IsEnabled = false;
            }

            //Auto select category if only one is returned
            if (filtersObj.CategoryResults?.Count == 1)
            {
                // A single category facet becomes the active filter, so the next requests include
                // ca with its value.
                categoryID = filtersObj.CategoryResults[0].Value;
            }

            // A chosen ID that the facets no longer hold is dropped, as if none were chosen.
            categoryID = filtersObj.CategoryResults?.Find(x => x.Value == categoryID)?.Value;
            if (categoryID == null)
            {
                categoryPicker.Picker.SelectedIndex = 0;
            }
            else
            {
                CloudSearchNumericFacetDetail selectedCategory = filtersObj.CategoryResults.Find(x => x.Value == categoryID);
                // Selecting by text works only because this label is built in exactly the same
                // format as the entries added above.
                categoryPicker.Picker.SelectedItem = selectedCategory.Name + " (" + selectedCategory.Count.ToString() + ")";
            }



            countryPicker.Picker.Items.Clear();
            if (filtersObj.CountryLocationResults?.Count > 0)
            {
                countryPicker.Picker.Items.Add("-- All --");
                foreach (CloudSearchNumericFacetDetail country in filtersObj.CountryLocationResults)
                {
                    countryPicker.Picker.Items.Add(country.Name + " (" + country.Count.ToString() + ")");
                }
                countryPicker.Picker.IsEnabled = true;
            }
            else
            {
                countryPicker.Picker.Items.Add("No Results Found");
                countryPicker.Picker.IsEnabled = false;
            }
            // Same reconcile step as for categories; only categories get the single-result
            // auto-select.
            countryLocationID = filtersObj.CountryLocationResults?.Find(x => x.Value == countryLocationID)?.Value;
            if (countryLocationID == null)
            {
                countryPicker.Picker.SelectedIndex = 0;
            }
            else
            {
                CloudSearchNumericFacetDetail selectedCountry = filtersObj.CountryLocationResults.Find(x => x.Value == countryLocationID);
                countryPicker.Picker.SelectedItem = selectedCountry.Name + " (" + selectedCountry.Count.ToString() + ")";
            }



            auctionTypePicker.Picker.Items.Clear();
            if (filtersObj.SessionTypeResults?.Count > 0)
            {
                auctionTypePicker.Picker.Items.Add("-- All --");
                foreach (CloudSearchNumericFacetDetail auctionType in filtersObj.SessionTypeResults)
                {
                    auctionTypePicker.Picker.Items.Add(auctionType.Name + " (" + auctionType.Count.ToString() + ")");
                }
                auctionTypePicker.Picker.IsEnabled = true;
            }
            else
            {
                auctionTypePicker.Picker.Items.Add("No Results Found");
                auctionTypePicker.Picker.IsEnabled = false;
            }
            auctionSessionTypeID = filtersObj.SessionTypeResults?.Find(x => x.Value == auctionSessionTypeID)?.Value;
            if (auctionSessionTypeID == null)
            {
                auctionTypePicker.Picker.SelectedIndex = 0;
            }
            else
            {
                CloudSearchNumericFacetDetail selectedAuctionType = filtersObj.SessionTypeResults.Find(x => x.Value == auctionSessionTypeID);
                auctionTypePicker.Picker.SelectedItem = selectedAuctionType.Name + " (" + selectedAuctionType.Count.ToString() + ")";
            }



            auctioneerPicker.Picker.Items.Clear();
            if (filtersObj.AuctioneerResults?.Count > 0)
            {
                auctioneerPicker.Picker.Items.Add("-- All --");
                foreach (CloudSearchNumericFacetDetail auctioneer in filtersObj.AuctioneerResults)
                {
                    auctioneerPicker.Picker.Items.Add(auctioneer.Name + " (" + auctioneer.Count.ToString() + ")");
                }
                auctioneerPicker.Picker.IsEnabled = true;
            }
            else
            {
                auctioneerPicker.Picker.Items.Add("No Results Found");
                auctioneerPicker.Picker.IsEnabled = false;
            }
            auctioneerID = filtersObj.AuctioneerResults?.Find(x => x.Value == auctioneerID)?.Value;
            if (auctioneerID == null)
            {
                auctioneerPicker.Picker.SelectedIndex = 0;
            }
            else
            {
                CloudSearchNumericFacetDetail selectedAuctioneer = filtersObj.AuctioneerResults.Find(x => x.Value == auctioneerID);
                auctioneerPicker.Picker.SelectedItem = selectedAuctioneer.Name + " (" + selectedAuctioneer.Count.ToString() + ")";
            }
        }




        /// <summary>
        /// On an empty list it copies the fetched page in and sets the empty-result label. When the
        /// list already has items, it only refreshes those matching by ItemID in place through
        /// Update; fetched items not already listed are not added.
        /// </summary>
        void updateList()
        {
            if (flvItems.Count == 0)
            {
                if (searchObj?.items != null)
                {
                    foreach (library.models.pub.ItemListerPublic item in searchObj.items)
                    {
                        flvItems.Add(item);
                    }
                }
                noItemsFoundLabel.IsVisible = (searchObj?.items?.Count ?? 0) == 0;
            }
            else
            {
                if (searchObj?.items != null)
                {
                    foreach (library.models.pub.ItemListerPublic item in searchObj.items)
                    {
                        library.models.pub.ItemListerPublic foundItem = flvItems.FirstOrDefault(x => x.ItemID == item.ItemID);
                        if (foundItem != null)
                        {
                            foundItem.Update(item);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Bound to FlowItemAppearingCommand, and each get creates a new Command. It acts only when
        /// no request is running and the appearing item is the last or first in the list.
        /// </summary>
        public System.Windows.Input.ICommand LoadMoreCommand
        {
            get
            {
                return new Xamarin.Forms.Command(async e =>
                {
                    if (!isLoading)
                    {
                        if (((library.models.pub.ItemListerPublic)e).ItemID == flvItems[flvItems.Count - 1].ItemID)
                        {
                            // Example: with perPage 20, totalItems 45, pages {1,2} loaded and page
                            // 2, 40 < 45 moves page to 3, which is not yet loaded, so it is
                            // fetched and appended. Once page 3 is loaded, 60 < 45 fails, page
                            // stays on a loaded page and nothing is fetched.
                            while (pagesLoaded.Contains(page) && page * perPage < searchObj.totalItems)
                            {
                                page++;
                            }

                            if (!pagesLoaded.Contains(page))
                            {
                                if (await searchAPI() && searchObj?.items?.Count > 0)
                                {
                                    foreach (library.models.pub.ItemListerPublic item in searchObj.items)
                                    {
                                        flvItems.Add(item);
                                    }
                                }
                            }
                        }
                        else if (((library.models.pub.ItemListerPublic)e).ItemID == flvItems[0].ItemID && page > 1)
                        {
                            // Steps page down to the nearest page not yet loaded; for example,
                            // pages {3,4} loaded with page 4 gives page 2. If every page down to 1
                            // is loaded, page reaches 0 and is set back to 1 with no request.
                            while (pagesLoaded.Contains(page))
                            {
                                page--;
                            }
                            if (page > 0)
                            {
                                if (await searchAPI() && searchObj?.items?.Count > 0)
                                {
                                    // Inserting at positions 0 to n-1 places the earlier page, in
                                    // its own order, ahead of the existing items.
                                    for (int i = 0; i < searchObj.items.Count; i++)
                                    {
                                        flvItems.Insert(i, searchObj.items[i]);
                                    }
                                    // Scrolls back to the item that triggered the load, so the
                                    // view does not jump after the insert.
                                    itemFlowListView.FlowScrollTo((library.models.pub.ItemListerPublic)e, Xamarin.Forms.ScrollToPosition.MakeVisible, false);
                                }
                            }
                            else
                            {
                                page = 1;
                            }
                        }
                    }

                    return;
                });

            }
        }



        /// <summary>
        /// Every 500 ms, each item showing a countdown gets its text formatted from its remaining
        /// milliseconds, then that value drops by 500. For example, an item at 1500 is shown as
        /// 1500 ms left and then holds 1000 for the next tick. Returns at once when the last fetch
        /// had no items, and cancelling the token ends the delay early and stops the loop.
        /// </summary>
        async System.Threading.Tasks.Task startCountDownTimer()
        {
            if (searchObj.items.Count == 0)
            {
                return;
            }

            countdownTokenSource = new System.Threading.CancellationTokenSource();
            int waitTimeMS = 500;

            while (!countdownTokenSource.Token.IsCancellationRequested)
            {
                // Walks the whole bound list, not only the last fetched page.
                foreach (library.models.pub.ItemListerPublic item in flvItems)
                {
                    if (item.IsCountDownTimerLabelVisible)
                    {
                        item.TimedItemMillisecondsRemainingFormatted = library.utility.Util.GetTimeLeftText(item.TimedItemMillisecondsRemaining);
                        item.TimedItemMillisecondsRemaining = item.TimedItemMillisecondsRemaining - waitTimeMS;
                    }
                }

                await System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(waitTimeMS), countdownTokenSource.Token);
            }

            return;
        }

        #endregion

        #region EVENTS

        /// <summary>
        /// After a failed load the error view is showing. reset restores the main layout and clears
        /// the query, filters and paging before the retry.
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
        /// Stops the countdown loop while the page is hidden, and the next OnAppearing starts a new
        /// one through initialize.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (countdownTokenSource != null && !countdownTokenSource.IsCancellationRequested)
            {
                countdownTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Puts Content back on the main layout and clears the query text, all four filter IDs and
        /// the paging. Sort order, the search field choice, exactKeywords and the current-items
        /// flag are kept.
        /// </summary>
        void reset()
        {
            Content = mainStacklayout;

            clear();

            categoryID = null;
            countryLocationID = null;
            auctionSessionTypeID = null;
            auctioneerID = null;
            queryEntry.Text = "";

            searchObj = null;
        }

        /// <summary>
        /// Resets paging to page 1 with no pages recorded and empties the list, which the next
        /// searchAPI call refills from page 1.
        /// </summary>
        void clear()
        {
            page = 1;
            pagesLoaded.Clear();
            if (flvItems != null)
            {
                flvItems.Clear();
            }
        }
        #endregion
    }
}
