/*
 * Runs an item search page: it turns a keyword entry and several filter pickers into query strings
 * for a cloud search items endpoint and a matching filters endpoint, and shows the results in a
 * flow list. Each search goes through initialize, which stops the countdown loop, fetches items,
 * then fetches filter facets, and only if both succeed builds the UI once or refreshes it in
 * place. Both fetches share the isLoading flag, and the query state (page, filter IDs, sort order,
 * current/finished switch) is held in fields. Scrolling to either end of the list fetches
 * neighbouring pages through LoadMoreCommand, while a timer loop counts down the remaining time on
 * timed items.
 */
using System;
using caldaZo.components.views;
using Xamarin.Forms;
using System.Net.Http;
using caldaZo.library.logic;
using caldaZo.library.models.pub;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using caldaZo.resources;
using caldaZo.library.utility;
using DLToolkit.Forms.Controls;
using caldaZo.components;
using caldaZo.components.elements;
using caldaZo.components.interfaces;

namespace caldaZo.pages
{
    public class SearchPage : ContentPageExtendedView
    {
        /// <summary>
        /// Page size sent as the ps parameter; LoadMoreCommand also multiplies it by the page
        /// number to decide whether more pages exist.
        /// </summary>
        const int ITEMS_PER_PAGE = 20;
        //UI Components
        StackLayout mainStacklayout;
        ErrorView errorView;
        FlowListView itemFlowListView { get; set; }
        ObservableCollection<ItemListerPublic> flvItems = new ObservableCollection<ItemListerPublic>();
        CancellationTokenSource countdownTokenSource;
        StackLayout searchfieldStack, filtersStack;
        CloudsearchFilters filtersObj;
        CloudsearchItems searchObj;
        Entry queryEntry;
        Button searchButton, toggleFilterVisible;
        LabelPicker searchFieldsPicker;
        /// <summary>
        /// Keys are the sort codes sent as the so parameter and values are the picker texts; the
        /// sort handler maps the selected text back to its key, so every text must be unique.
        /// </summary>
        Dictionary<int, string> sortByDic = new Dictionary<int, string>() {
            {14, "Newest - Oldest"},
            {15, "Oldest - Newest"},
            {13, "Relevance"},
            {7, "Bid: Low - High"},
            {8, "Bid: High - Low"},
            {16, "Ending: Sooner - Later"},
            {17, "Ending: Later - Sooner"},
            {1, "Lot Number: Ascending"},
            {2, "Lot Number: Descending"}
        };
        LabelPicker sortByPicker = new LabelPicker { LabelText = "Sort By", LabelClickToFocus = false}, categoryPicker = new LabelPicker { LabelText = "Category", LabelClickToFocus = false},
        countryPicker = new LabelPicker { LabelText = "Country", LabelClickToFocus = false}, auctionTypePicker = new LabelPicker { LabelText = "Auction Type", LabelClickToFocus = false},
        auctioneerPicker = new LabelPicker { LabelText = "Auctioneer", LabelClickToFocus = false };
        Label noItemsFoundLabel, currentSwitchLabel;
        CustomSwitch currentSwitch;

        /// <summary>
        /// Pages fetched since the last clear; LoadMoreCommand steps past these so a page is not
        /// fetched twice.
        /// </summary>
        List<int> pagesLoaded = new List<int>();
        /// <summary>
        /// Shared by searchAPI, getFiltersAPI and LoadMoreCommand so only one request runs at a
        /// time.
        /// </summary>
        bool isLoading;
        /// <summary>
        /// page is 1-based; sortOrder stays 0 until the sort picker loses focus.
        /// </summary>
        int page = 1, perPage = ITEMS_PER_PAGE, sortOrder;
        /// <summary>
        /// A null or non-positive ID means no filter, and the query builders then leave that
        /// parameter out.
        /// </summary>
        Nullable<int> categoryID, countryLocationID, auctionSessionTypeID, auctioneerID;
        /// <summary>
        /// isCurrent true asks for available items; the switch sets it to false for finished items.
        /// </summary>
        bool isCurrent = true, exactKeywords;
        #region New Methods
        /// <summary>
        /// Creates the controls but does not add them to any layout; buildUIElements does that
        /// after the first successful fetch, and the filter stack starts hidden with zero height.
        /// </summary>
        public SearchPage()
        {
            mainStacklayout = new StackLayout();
            searchfieldStack = new StackLayout();
            filtersStack = new StackLayout { IsVisible = false, HeightRequest=0, MinimumHeightRequest=0};
            queryEntry = new Entry { Placeholder = "Keywords", Margin = new Thickness( 0, 10, 0, -5 ), WidthRequest = 220};
            searchButton = new Button { ImageSource = "ic_search.png", Margin = new Thickness( 0, 10, 0, 0 )};
            toggleFilterVisible = new Button { Text = "Show Filters", BackgroundColor = Color.Black, TextColor = Color.White, Margin = new Thickness( 0, 10, 0, 0 ), WidthRequest = 250, HorizontalOptions = LayoutOptions.Center, HeightRequest = 40};
            searchFieldsPicker = new LabelPicker { PickerItems = { "Title or Description", "Title Only", "Description Only", "Lot Number" }, LabelText = "Search Fields", LabelClickToFocus = false };
            currentSwitchLabel = new Label { Text = "Available Items / Finished Items", HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center};
            currentSwitch = new CustomSwitch { HorizontalOptions = LayoutOptions.Center };
            noItemsFoundLabel = new Label { Text = "No Items Found", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, IsVisible = false};

            Content = mainStacklayout;
            // OnAppearing compares Content with this instance to see whether the last load failed.
            errorView = new ErrorView(this);
            Title = "Item Search";
            BackgroundColor = Color.White;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <returns>The initialize.</returns>
        async Task initialize()
        {
            // Order matters: the old timer is stopped, filters are collapsed, items are fetched,
            // and only then are facets fetched for the same criteria. If either fetch fails or
            // anything throws, the page shows errorView, and the next OnAppearing then calls reset
            // to clear the search.
            try
            {
                //Cancel Timer
                if (countdownTokenSource != null && !countdownTokenSource.IsCancellationRequested)
                {
                    // startCountDownTimer is started again at the end, so stopping the old loop
                    // keeps two loops from each decrementing the same items.
                    countdownTokenSource.Cancel();
                }

                //Hide Filters first
                toggleFilter(false);

                //Perform Search request
                if (await searchAPI())
                {
                    //Get filters
                    if (await getFiltersAPI())
                    {
                        //UI Elements Buil
                        if (itemFlowListView == null)
                            buildUIElements();
                        else {
                            //Refresh
                            updateFilters();
                            // After clear() the collection is empty, so updateList refills it;
                            // when the page reappears without clearing, it only updates the items
                            // already shown.
                            updateList();
                        }

                        //Timer - For Shwoing the remining time on timed items
                        startCountDownTimer();
                    }
                    else
                    {
                        Content = errorView;
                    }
                }
                else
                {
                    Content = errorView;
                }
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                Content = errorView;
            }
        }

        /// <summary>
        /// Null flips the current visibility, while true or false forces it. The height is set
        /// along with IsVisible: 300 on iOS and 400 elsewhere when shown, 0 when hidden.
        /// </summary>
        void toggleFilter(bool? show = null)
        {
            filtersStack.IsVisible = show ?? !filtersStack.IsVisible;
            if (filtersStack.IsVisible)
            {
                toggleFilterVisible.Text = "Hide Filters";
                filtersStack.HeightRequest = (Device.RuntimePlatform == Device.iOS) ? 300 : 400;
                filtersStack.MinimumHeightRequest = (Device.RuntimePlatform == Device.iOS) ? 300 : 400;
            }
            else
            {
                toggleFilterVisible.Text = "Show Filters";
                filtersStack.HeightRequest = 0;
                filtersStack.MinimumHeightRequest = 0;  
            }
        }

        async Task<bool> searchAPI()
        {
            //Nothing to search for
            if (string.IsNullOrWhiteSpace(queryEntry.Text) && (categoryID == null || categoryID <= 0) && (countryLocationID == null || countryLocationID <= 0) && (auctionSessionTypeID == null || auctionSessionTypeID <= 0) && (auctioneerID == null || auctioneerID <= 0))
            {
                // With no keywords and no positive filter ID no request is made, yet true is
                // returned so initialize still builds or refreshes the UI. searchObj becomes null,
                // so updateList shows this prompt in the label.
                clear();
                searchObj = null;
                noItemsFoundLabel.Text = "Enter a search query or set some filters to begin";
                return true;
            }

            // Restores the normal empty-result text and hides it until the results are known.
            noItemsFoundLabel.Text = "No Items Found";
            noItemsFoundLabel.IsVisible = false;

            //Debounce multiple requests
            int attempts = 0;
            // Waits at most 3 × 200 ms = 600 ms for another request to finish, then returns false,
            // which initialize treats as a failure and answers with errorView.
            while (isLoading && attempts < 3)
            {
                await Task.Delay(200);
                attempts++;
            }
            if (isLoading)
                return false;

            isLoading = true;
            try
            {
                // Cleared first so that a failed request leaves no results from an earlier page.
                searchObj = null;

                //Use whichever url is set in settings
                string url = "" + App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.CloudSearch_Items + "?p=" + page + "&ps=" + perPage + "&ic=" + isCurrent + "&ex=" + exactKeywords + "&so=" + sortOrder + "&sf=" + searchFieldsPicker.Picker.SelectedIndex + "&sc=1" + (string.IsNullOrWhiteSpace(queryEntry.Text) ? "" : "&q=" + Uri.EscapeDataString(queryEntry.Text)) + (categoryID == null || categoryID <= 0 ? "" : "&ca=" + categoryID) + (countryLocationID == null || countryLocationID <= 0 ? "" : "&lo_c=" + countryLocationID) + (auctionSessionTypeID == null || auctionSessionTypeID <= 0 ? "" : "&at=" + auctionSessionTypeID) + (auctioneerID == null || auctioneerID <= 0 ? "" : "&ae=" + auctioneerID);

                // The URL above sends p=page, ps=perPage, ic and ex as C# bool text, so, sf as the
                // index of the search-field picker, and sc=1, and adds q and the filter IDs only
                // when they are set. Example: page 2 with keywords "red car" gives
                // ...?p=2&ps=20&ic=True&ex=False&so=0&sf=0&sc=1&q=red%20car.
                var response = await Api.SendRequestAsync(HttpMethod.Get, url);
                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    searchObj = JsonConvert.DeserializeObject<CloudsearchItems>(responseBody);

                    //Set Page
                    foreach (ItemListerPublic item in searchObj.items)
                    {
                        // Each item records the page it came from, and the page is added to
                        // pagesLoaded only once.
                        item.OnPage = page;
                    }
                    if (!pagesLoaded.Contains(page))
                    {
                        pagesLoaded.Add(page);
                    }
                    // Success means the request succeeded, even if it returned no items.
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                return false;
            }
            finally
            {
                // Runs on every exit from the try block, early returns included, so the flag
                // cannot stay set.
                isLoading = false;
            }
        }

        /// <summary>
        /// Uses the same criteria as searchAPI without p and ps, so the facet counts cover the
        /// whole result set and not one page; it waits on isLoading in the same way.
        /// </summary>
        async Task<bool> getFiltersAPI()
        {
            //Debounce multiple requests
            int attempts = 0;
            while (isLoading && attempts < 3)
            {
                await Task.Delay(200);
                attempts++;
            }
            if (isLoading)
                return false;

            isLoading = true;
            // Set before the try block, so filtersObj is null during the request and stays null if
            // it fails.
            filtersObj = null;
            try
            {
                //Use whichever url is set in settings
                string url = "" + App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.CloudSearch_Filters + "?ic=" + isCurrent + "&ex=" + exactKeywords + "&so=" + sortOrder + "&sf=" + searchFieldsPicker.Picker.SelectedIndex + "&sc=1" + (string.IsNullOrWhiteSpace(queryEntry.Text) ? "" : "&q=" + Uri.EscapeDataString(queryEntry.Text)) + (categoryID == null || categoryID <= 0 ? "" : "&ca=" + categoryID) + (countryLocationID == null || countryLocationID <= 0 ? "" : "&lo_c=" + countryLocationID) + (auctionSessionTypeID == null || auctionSessionTypeID <= 0 ? "" : "&at=" + auctionSessionTypeID) + (auctioneerID == null || auctioneerID <= 0 ? "" : "&ae=" + auctioneerID);
                var response = await Api.SendRequestAsync(HttpMethod.Get, url);
                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    filtersObj = JsonConvert.DeserializeObject<CloudsearchFilters>(responseBody);
                    return true;
                }
                return false;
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
        /// initialize calls this only while itemFlowListView is null, so the layout is built and
        /// each handler is attached just once.
        /// </summary>
        void buildUIElements()
        {
            try
            {
                // The list is bound to flvItems, and FlowItemAppearingCommand runs LoadMoreCommand
                // for each item that scrolls into view, which drives paging.
                itemFlowListView = new FlowListView { SeparatorVisibility = SeparatorVisibility.None, HasUnevenRows = true, FlowUseAbsoluteLayoutInternally = true, FlowColumnExpand = FlowColumnExpand.Both, FlowColumnTemplate = new DataTemplate(() => { return new ItemListCell(Navigation); }), FlowItemsSource = flvItems, FlowItemAppearingCommand = LoadMoreCommand, Margin = new Thickness(5), FlowColumnMinWidth = 300 };

                //Sort By Picker Handler
                foreach (KeyValuePair<int, string> keyValuePair in sortByDic)
                    sortByPicker.Picker.Items.Add(keyValuePair.Value);
                // The sort picker shows the first dictionary entry, but sortOrder keeps its own
                // value until the picker loses focus.
                searchFieldsPicker.Picker.SelectedIndex = 0;
                sortByPicker.Picker.SelectedIndex = 0;
                //Search Button
                searchButton.Clicked += async (s,e) => 
                {
                    // The search button and the Enter key do the same thing: log the query, clear
                    // the paging state and list, then run initialize from page 1.
                    App.GoogleAnalytics.SendEvent("SearchPage - Items Searched", new Dictionary<string, string>() {
                        { "Query Text", queryEntry.Text ?? "" }
                    });

                    //Perform Search
                    clear();
                    await initialize();
                };
                //Q press enter
                queryEntry.Completed += async (s,e) => 
                {
                    App.GoogleAnalytics.SendEvent("SearchPage - Items Searched", new Dictionary<string, string>() {
                        { "Query Text", queryEntry.Text ?? "" }
                    });

                    //Perform Search
                    clear();
                    await initialize();
                };
                //Toggle Filter BUtton
                toggleFilterVisible.Clicked += (s,e) => 
                { 
                    toggleFilter(); 
                };
                //Toggle current items
                currentSwitch.Toggled += (s, e) =>
                {
                    // The switch only changes the field; the new value is used when the next
                    // search runs.
                    isCurrent = !currentSwitch.IsToggled;
                };
                //Sort By Filter Change
                sortByPicker.Picker.Unfocused += async (s, e) =>  
                { 
                    // Finds the key whose text matches the selection, for example "Bid: Low -
                    // High" gives sort code 7, and then searches again from page 1.
                    sortOrder = sortByDic.FirstOrDefault(x => x.Value == sortByPicker.Picker.SelectedItem.ToString()).Key;

                    //Perform Search
                    clear();
                    await initialize(); 
                };
                //Category Filter Change
                categoryPicker.Picker.Unfocused += async (s, e) => 
                { 
                    // Picker index 0 is "-- All --", so index n maps to facet n - 1; for example,
                    // index 3 selects CategoryResults[2]. Choosing index 0 clears the filter.
                    if (categoryPicker.Picker.SelectedIndex > 0)
                        categoryID = filtersObj.CategoryResults[categoryPicker.Picker.SelectedIndex - 1].Value;
                    else
                        categoryID = null;
                    
                    //Perform Search
                    clear();
                    await initialize(); 
                };
                //Country Filter Change
                countryPicker.Picker.Unfocused += async (s, e) => 
                { 
                    // Same index shift as the category picker, applied to the country facets.
                    if (countryPicker.Picker.SelectedIndex > 0)
                        countryLocationID = filtersObj.CountryLocationResults[countryPicker.Picker.SelectedIndex - 1].Value;
                    else
                        countryLocationID = null;
                    
                    //Perform Search
                    clear();
                    await initialize(); 
                };
                //Auction Type Filter Change
                auctionTypePicker.Picker.Unfocused += async (s, e) => 
                { 
                    // Same index shift, applied to the session-type facets.
                    if (auctionTypePicker.Picker.SelectedIndex > 0)
                        auctionSessionTypeID = filtersObj.SessionTypeResults[auctionTypePicker.Picker.SelectedIndex - 1].Value;
                    else
                        auctionSessionTypeID = null;
                    
                    //Perform Search
                    clear();
                    await initialize(); 
                };
                //Auctioneer Filter Change
                auctioneerPicker.Picker.Unfocused += async (s, e) => 
                { 
                     // Same index shift, applied to the auctioneer facets.
                     if (auctioneerPicker.Picker.SelectedIndex > 0)
                        auctioneerID = filtersObj.AuctioneerResults[auctioneerPicker.Picker.SelectedIndex - 1].Value;
                    else
                        auctioneerID = null;
                    
                    //Perform Search
                    clear();
                    await initialize(); 
                };


                //Row 0 - Searchbar
                searchfieldStack.Children.Add(new StackLayout { Children = { queryEntry, searchButton }, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center});
                searchfieldStack.Children.Add(toggleFilterVisible);
                //Filters
                filtersStack.Children.Add(currentSwitchLabel);
                filtersStack.Children.Add(currentSwitch);
                filtersStack.Children.Add(searchFieldsPicker);
                filtersStack.Children.Add(sortByPicker);
                filtersStack.Children.Add(categoryPicker);
                filtersStack.Children.Add(countryPicker);
                filtersStack.Children.Add(auctionTypePicker);
                filtersStack.Children.Add(auctioneerPicker);

                // From top to bottom: the search row, the collapsible filters, the empty-result
                // label and the list.
                mainStacklayout.Children.Add(searchfieldStack);
                mainStacklayout.Children.Add(filtersStack);
                mainStacklayout.Children.Add(noItemsFoundLabel);
                mainStacklayout.Children.Add(itemFlowListView);

                // The label shows when there are no items, including when searchObj is null
                // because nothing was searched.
                noItemsFoundLabel.IsVisible = (searchObj?.items?.Count ?? 0) == 0;

                //Filters
                updateFilters();
            }
            catch (Exception ex)
            {
                App.GoogleAnalytics.SendException(ex);
                Content = errorView;
            }
        }

        /// <summary>
        /// Rebuilds all four pickers from filtersObj in the same way: clear, then either "-- All
        /// --" followed by "Name (Count)" entries with the picker enabled, or a single disabled "No
        /// Results Found". The stored ID is then selected again by matching that text, and an ID
        /// that is no longer among the facets is reset to null so the next query leaves it out.
        /// </summary>
        void updateFilters()
        {

            //Category Filter
            categoryPicker.Picker.Items.Clear();
            if (filtersObj.CategoryResults?.Count > 0)
            {
                //Add Default
                categoryPicker.Picker.Items.Add("-- All --");
                //Loop through results
                foreach (CloudSearchNumericFacetDetail item in filtersObj.CategoryResults)
                {
                    //Add to picker
                    categoryPicker.Picker.Items.Add(item.Name + " (" + item.Count + ")");
                }
                //Enable Picker
                categoryPicker.Picker.IsEnabled = true;
            }
            else
            {
                //No Results
                categoryPicker.Picker.Items.Add("No Results Found");
                //Disable Picker
                categoryPicker.Picker.IsEnabled = false;
            }
            //If only one result in this filter, auto select it
            if ((filtersObj.CategoryResults?.Count ?? 0) == 1)
            {
                // Of the four pickers, only category picks a lone result automatically; the ID is
                // kept, so the next search sends it as ca. For example, a single facet with Value
                // 12 sets categoryID to 12.
                categoryID = filtersObj.CategoryResults[0].Value;
            }
            //Select picker item
            if (categoryID == null)
            {
                categoryPicker.Picker.SelectedIndex = 0;
            }
            else
            {
                // Selects the entry by its display text, so the text must be built exactly as in
                // the loop above.
                var selectedItem = filtersObj.CategoryResults?.Find(x => x.Value == categoryID);
                if (selectedItem != null)
                    categoryPicker.Picker.SelectedItem = selectedItem.Name + " (" + selectedItem.Count + ")";
                else
                {
                    // The old ID is no longer among the facets, so it is cleared and the picker
                    // falls back to "-- All --".
                    categoryID = null;
                    categoryPicker.Picker.SelectedIndex = 0;
                }
            }



            //Country Filter
            countryPicker.Picker.Items.Clear();
            if (filtersObj.CountryLocationResults?.Count > 0)
            {
                //Add Default
                countryPicker.Picker.Items.Add("-- All --");
                //Loop through results
                foreach (CloudSearchNumericFacetDetail item in filtersObj.CountryLocationResults)
                {
                    //Add to picker
                    countryPicker.Picker.Items.Add(item.Name + " (" + item.Count + ")");
                }
                //Enable Picker
                countryPicker.Picker.IsEnabled = true;
            }
            else
            {
                //No Results
                countryPicker.Picker.Items.Add("No Results Found");
                //Disable Picker
                countryPicker.Picker.IsEnabled = false;
            }
            //Select picker item
            if (countryLocationID == null)
            {
                countryPicker.Picker.SelectedIndex = 0;
            }
            else
            {
                // Same reselection by display text, applied to the country facets.
                var selectedItem = filtersObj.CountryLocationResults?.Find(x => x.Value == countryLocationID);
                if (selectedItem != null)
                    countryPicker.Picker.SelectedItem = selectedItem.Name + " (" + selectedItem.Count + ")";
                else
                {
                    countryLocationID = null;
                    countryPicker.Picker.SelectedIndex = 0;
                }
            }

            //AUction TYpe Filter
            auctionTypePicker.Picker.Items.Clear();
            if (filtersObj.SessionTypeResults?.Count > 0)
            {
                //Add Default
                auctionTypePicker.Picker.Items.Add("-- All --");
                //Loop through results
                foreach (CloudSearchNumericFacetDetail item in filtersObj.SessionTypeResults)
                {
                    //Add to picker
                    auctionTypePicker.Picker.Items.Add(item.Name + " (" + item.Count + ")");
                }
                //Enable Picker
                auctionTypePicker.Picker.IsEnabled = true;
            }
            else
            {
                //No Results
                auctionTypePicker.Picker.Items.Add("No Results Found");
                //Disable Picker
                auctionTypePicker.Picker.IsEnabled = false;
            }
            //Select picker item
            if (auctionSessionTypeID == null)
            {
                auctionTypePicker.Picker.SelectedIndex = 0;
            }
            else
            {
                // Same reselection by display text, applied to the session-type facets.
                var selectedItem = filtersObj.SessionTypeResults?.Find(x => x.Value == auctionSessionTypeID);
                if (selectedItem != null)
                    auctionTypePicker.Picker.SelectedItem = selectedItem.Name + " (" + selectedItem.Count + ")";
                else
                {
                    auctionSessionTypeID = null;
                    auctionTypePicker.Picker.SelectedIndex = 0;
                }
            }

            //Auctioneer Filter
            auctioneerPicker.Picker.Items.Clear();
            if (filtersObj.AuctioneerResults?.Count > 0)
            {
                //Add Default
                auctioneerPicker.Picker.Items.Add("-- All --");
                //Loop through results
                foreach (CloudSearchNumericFacetDetail item in filtersObj.AuctioneerResults)
                {
                    //Add to picker
                    auctioneerPicker.Picker.Items.Add(item.Name + " (" + item.Count + ")");
                }
                //Enable Picker
                auctioneerPicker.Picker.IsEnabled = true;
            }
            else
            {
                //No Results
                auctioneerPicker.Picker.Items.Add("No Results Found");
                //Disable Picker
                auctioneerPicker.Picker.IsEnabled = false;
            }
            //Select picker item
            if (auctioneerID == null)
            {
                auctioneerPicker.Picker.SelectedIndex = 0;
            }
            else
            {
                // Same reselection by display text, applied to the auctioneer facets.
                var selectedItem = filtersObj.AuctioneerResults?.Find(x => x.Value == auctioneerID);
                if (selectedItem != null)
                    auctioneerPicker.Picker.SelectedItem = selectedItem.Name + " (" + selectedItem.Count + ")";
                else
                {
                    auctioneerID = null;
                    auctioneerPicker.Picker.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// An empty collection is filled from the current results and the empty label is updated. A
        /// non-empty one keeps its items and order: only items whose ItemID matches a result are
        /// updated, and new results are not added here.
        /// </summary>
        void updateList()
        {
            //Check if empty
            if (flvItems.Count == 0)
            {
                //Loop through search results and add to observable collection
                if (searchObj?.items != null)
                {
                    foreach (ItemListerPublic item in searchObj.items)
                    {
                        flvItems.Add(item);
                    }
                }
                noItemsFoundLabel.IsVisible = (searchObj?.items?.Count ?? 0) == 0;
                return;
            }

            //Loop through search results and update observable collection items with any new properties
            if (searchObj?.items != null)
            {
                foreach (ItemListerPublic item in searchObj.items)
                {
                    // An item with no match in the collection is skipped.
                    flvItems.FirstOrDefault(x => x.ItemID == item.ItemID)?.Update(item);
                }
            }
        }
        #endregion

        #region FlowList Collection Methods
        /// <summary>
        /// Builds a new Command on each get; buildUIElements binds it once. It runs for every
        /// appearing item but acts only when the item is the first or last one in the collection.
        /// </summary>
        public System.Windows.Input.ICommand LoadMoreCommand
        {
            get
            {
                return new Command(async e =>
                {
                    //Debounce multiple requests
                    if (isLoading)
                    {
                        return;
                    }

                    //Load more items                     
                    if (((ItemListerPublic)e).ItemID == flvItems[flvItems.Count - 1].ItemID)
                    {
                        while (pagesLoaded.Contains(page) && page * perPage < searchObj.totalItems)
                        {
                            page++;
                        }
                        if (!pagesLoaded.Contains(page))
                        {
                            if (await searchAPI() && (searchObj?.items?.Count ?? 0) > 0)
                            {
                                foreach (var item in searchObj.items)
                                {
                                    flvItems.Add(item);
                                }
                            }
                        }
                    }
                    //Load previous items                     
                    else if (((ItemListerPublic)e).ItemID == flvItems[0].ItemID && page > 1)
                    {
                        while (pagesLoaded.Contains(page))
                        {
                            page--;
                        }
                        if (page > 0)
                        {
                            if (await searchAPI() && (searchObj?.items?.Count ?? 0) > 0)
                            {
                                //Add at specific position
                                for (int i = 0; i < searchObj.items.Count; i++)
                                {
                                    // Inserting at index i puts the earlier page above the current
                                    // items in server order. The list then scrolls back to the
                                    // item that triggered the load so the view does not jump.
                                    flvItems.Insert(i, searchObj.items[i]);
                                }
                                //Scroll to last position
                                itemFlowListView.FlowScrollTo(e as ItemListerPublic, ScrollToPosition.Start, false);
                            }
                        }
                        else
                        {
                            //Something went wrong, go back to first page
                            page = 1;
                        }
                    }
                });
            }
        }
        #endregion

        #region Timer Timeout
        /// <summary>
        /// Controls the count down timer of items with a running sequence
        /// </summary>
        async Task startCountDownTimer()
        {
            //Check if any items
            if (searchObj.items.Count != 0)
            {
                // A new token source is made for each run; initialize and OnDisappearing cancel it
                // to end the loop.
                countdownTokenSource = new CancellationTokenSource();
                // Despite its name, this holds milliseconds: each tick takes 500 ms from every
                // visible countdown, so 90,000 ms becomes 89,000 after two ticks.
                int refreshSeconds = 500;
                while (!countdownTokenSource.Token.IsCancellationRequested)
                {
                    //Update Timers
                    foreach (var item in flvItems)
                    {
                        if (item.IsCountDownTimerLabelVisible)
                        {
                            // The text is formatted before the decrement, so it shows the value
                            // from the start of the tick.
                            item.TimedItemMillisecondsRemainingFormatted = Util.GetTimeLeftText(item.TimedItemMillisecondsRemaining);
                            item.TimedItemMillisecondsRemaining -= refreshSeconds;
                        }
                    }
                    // The delay uses the token, so cancelling ends the wait early and the loop
                    // stops.
                    await Task.Delay(TimeSpan.FromMilliseconds(refreshSeconds), countdownTokenSource.Token);
                }
            }
        }
        #endregion

        //Reload this page on appear, good for notification update
        protected override async void OnAppearing()
        {
            // After a failed load, reset restores the layout and drops every criterion. A search
            // then runs on every appearance; without a clear, existing items are updated in place.
            base.OnAppearing();
            if (Content == errorView)
                reset();

            await initialize();
        }

        protected override void OnDisappearing()
        {
            // Stops the countdown loop while the page is hidden; OnAppearing starts a new one
            // through initialize.
            base.OnDisappearing();

            //Cancel Timer
            if (countdownTokenSource != null && !countdownTokenSource.IsCancellationRequested)
            {
                countdownTokenSource.Cancel();
            }
        }
        /// <summary>
        /// Unlike clear, this also drops the keywords and all filter IDs, so the next search takes
        /// the empty-criteria path and shows the prompt.
        /// </summary>
        void reset()
        {
            Content = mainStacklayout;

            clear();

            //Reset IDs
            categoryID = null;
            countryLocationID = null;
            auctionSessionTypeID = null;
            auctioneerID = null;
            queryEntry.Text = "";
            searchObj = null;
        }
        /// <summary>
        /// Returns paging to page 1 and empties the list but keeps the search criteria, so the next
        /// initialize fetches from the start with the same settings.
        /// </summary>
        void clear()
        {
            page = 1;
            pagesLoaded.Clear();
            flvItems?.Clear();
        }
    }
}
