/*
 * A filter-and-search page for an item list. Init seeds the page number, page size, total count
 * and search text, and OnAppearing rebuilds the whole form from those fields each time the page
 * shows. Each control writes back into a private field through its change handler. The lot entry,
 * the query entry, the Find Lot button and the Submit button all lead to submit, which stores the
 * sort order in Settings and raises SetFilters_Submitted with an ItemListFiltersData built from
 * the fields. The pages collection is shared with the page picker and is rebuilt from totalItems
 * and itemsPerPage.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using caldaZo.library.logic;
using caldaZo.library.Items;
using caldaZo.library.models.Item;
using caldaZo.components.interfaces;
using caldaZo.components.elements;
using caldaZo.resources;

namespace caldaZo.components.views
{
	public class ItemFiltersView : ContentPageExtendedView
	{

	    /// <summary>
	    /// Raised by the Cancel button with empty arguments.
	    /// </summary>
	    public event EventHandler SetFilters_Cancelled;
	    /// <summary>
	    /// Raised by submit, with an ItemListFiltersData passed as the EventArgs.
	    /// </summary>
	    public event EventHandler SetFilters_Submitted;

	    private int totalItems { get; set; }
	    private ItemsListSortOrder sortOrder { get; set; }
	    private List<int> perPage = new List<int>() {10, 25, 50, 100};
	    private int itemsPerPage { get; set; } = 25;
        private int currentPage { get; set; } = 1;
	    private string searchQuery { get; set; } = "";
	    private string lotQuery { get; set; } = "";
        /// <summary>
        /// Page numbers held as strings "1" to "n". This is the page picker's items source, so
        /// clearing and refilling it changes the picker's choices.
        /// </summary>
        private ObservableCollection<string> pages = new ObservableCollection<string>();
        private StackLayout stack = new StackLayout() { BackgroundColor = Color.White };
        private LabelPicker pagesPicker;

        public ItemFiltersView()
        {
			Content = new ScrollView() { Content = stack };
	        Title = "Filter and Search";
        }

	    /// <summary>
	    /// Call before the page appears, because OnAppearing builds its controls from these fields.
	    /// A saved sort order of -1 means none is stored, so AscLot is used. The lot text is
	    /// cleared on every call.
	    /// </summary>
	    public void Init(int page, int perPage, int totalItems, string searchQuery)
	    {
	        currentPage = page;
	        itemsPerPage = perPage;
	        sortOrder =  (ItemsListSortOrder)(Settings.ItemSortOrder != -1 ? Settings.ItemSortOrder : (int)ItemsListSortOrder.AscLot);
	        this.totalItems = totalItems;
	        this.searchQuery = searchQuery;
	        lotQuery = "";
	    }

	    protected override void OnAppearing()
	    {
	        base.OnAppearing();

	        // Removes the previous appearance's controls, and their handlers with them, so showing
	        // the page again does not stack a second copy of the form.
	        stack.Children.Clear();

            // LOT SEARCH

	         stack.Children.Add(new Label
	        {
	            Text =  "Find item by lot number",
                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 0)
            });

	        LabelEntry lotSearchEntry = new LabelEntry
	        {
                PlaceholderText = "Lot",
                LabelText = "Find By Lot",
                ReturnType = LabelEntry.ReturnTypes.Search,
                EntryText = lotQuery
            };

	        // Keeps lotQuery current on every keystroke, so the Find Lot button submits whatever
	        // is typed.
	        lotSearchEntry.Entry.TextChanged += (s, e) =>
	        {
	            lotQuery = e.NewTextValue;
	        };

	        // Pressing return in the lot field clears the free-text query and goes back to page 1
	        // before submitting. The lot lookup is therefore sent without the earlier text search.
	        lotSearchEntry.Entry.Completed += (s, e) =>
            {
	            lotQuery = lotSearchEntry.Entry.Text;
	            searchQuery = "";
                currentPage = 1;
	            submit();
            };

	        stack.Children.Add(lotSearchEntry);

	        Button lotSearchButton = new Button
	        {
	            Text = "Find Lot",
                BackgroundColor = Color.FromHex(Constants.Color_Green),
                TextColor = Color.White,
	            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 100
            };

	        // Uses the same handler as Submit. Unlike the return key, it keeps searchQuery and
	        // currentPage as they are.
	        lotSearchButton.Clicked += OnSubmitButton_Tapped;
	        stack.Children.Add(lotSearchButton);

	        // OR LABEL

	        stack.Children.Add(new Label
	        {
	            Text = " - OR - ",
	            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
	            HorizontalTextAlignment = TextAlignment.Center,
	            TextColor = Color.Black,
	            FontAttributes = FontAttributes.Bold,
	            Margin = new Thickness(10)
	        });

            // QUERY SEARCH

	        stack.Children.Add(new Label
	        {
	            Text = "Search by 'Title', 'Description', 'Lot', or 'Item Number'",
	            FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
	            HorizontalOptions = LayoutOptions.Center,
                
	        });

            LabelEntry queryEntry = new LabelEntry
            {
                PlaceholderText = "Title, Description, Lot",
                LabelText = "Search Query",
                ReturnType = LabelEntry.ReturnTypes.Search,
                EntryText = searchQuery
            };

            queryEntry.Entry.TextChanged += (s, e) =>
            {
                searchQuery = e.NewTextValue;
            };

            // Pressing return here submits without resetting currentPage, so the current page
            // number is sent with the new query.
            queryEntry.Entry.Completed += (s, e) =>
            {
                searchQuery = queryEntry.Entry.Text;
                submit();
            };

            stack.Children.Add(queryEntry);

            // PER PAGE

           LabelPicker perPagePicker = new LabelPicker { PickerTitle = "Items Per Page", LabelText = "Items Per Page", PickerItemsSource = perPage };
            // Preselects the current page size among the fixed choices.
            perPagePicker.Picker.SelectedItem = itemsPerPage;
            stack.Children.Add(perPagePicker);

            // PAGE PICKER

            pagesPicker = new LabelPicker {  PickerTitle = "Goto Page", LabelText = "Goto Page", PickerItemsSource = pages };
            // Must run before the selection below, because that selection matches currentPage's
            // string against the entries just added to pages.
            ReloadPagesList();
            pagesPicker.Picker.SelectedItem = currentPage.ToString();
            stack.Children.Add(pagesPicker);

            // The handlers are attached only after the initial selections, so setting SelectedItem
            // above does not fire them. A new page size rebuilds the page list and jumps to page
            // 1, since the old page may no longer exist. For example, 230 items at 25 per page
            // give 10 pages; switching to 100 per page gives 3.
            perPagePicker.Picker.SelectedIndexChanged += (s, e) =>
            {
                itemsPerPage = Convert.ToInt32(perPagePicker.Picker.SelectedItem.ToString());
                ReloadPagesList();
                pagesPicker.Picker.SelectedIndex = 0;
            };

            pagesPicker.Picker.SelectedIndexChanged += (s, e) =>
            {
                // Clearing pages in ReloadPagesList can leave no item selected while this handler
                // still runs, so a null selection is ignored.
                if (pagesPicker.Picker.SelectedItem != null)
                {
                    currentPage = Convert.ToInt32(pagesPicker.Picker.SelectedItem.ToString());
                }
            };


            // SORT FILTERS

            // ----- SORTING
            LabelPicker sortPicker = new LabelPicker { PickerTitle = "Sort Order", LabelText = "Sort Order" };
			// populate list items

			Dictionary<int, String> sortItems = new Dictionary<int, String>
			{
                {(int)ItemsListSortOrder.AscLot, "Lot/Sale Order Ascending" },
                {(int)ItemsListSortOrder.DescLot, "Lot/Sale Order Descending" },
                {(int)ItemsListSortOrder.AscStart, "Start Price Ascending" },
                {(int)ItemsListSortOrder.DescStart, "Start Price Descending" },
                {(int)ItemsListSortOrder.AscEstimated, "Estimated Price Ascending" },
                {(int)ItemsListSortOrder.DescEstimated, "Estimated Price Descending" },
                {(int)ItemsListSortOrder.AscCurrentBid, "Current Bid Amount Ascending" },
                {(int)ItemsListSortOrder.DescCurrentBid, "Current Bid Amount Descending" } ,
                {(int)ItemsListSortOrder.AscDate, "Ending Time Ascending" },
                {(int)ItemsListSortOrder.DescDate, "Ending Time Descending" }
            };

            // Fills the picker with the display labels only. The numeric keys are looked up again
            // when the selection changes.
            foreach (KeyValuePair<int, String> item in sortItems)
            {
                sortPicker.Picker.Items.Add(item.Value);
            }

			// set selected item
			sortPicker.Picker.SelectedItem = sortItems[Settings.ItemSortOrder != -1 ? Settings.ItemSortOrder : (int)ItemsListSortOrder.AscLot];
            stack.Children.Add(sortPicker);

            sortPicker.Picker.SelectedIndexChanged += (s, e) =>
            {
                // Reverse lookup from the chosen label to its enum key. This works because every
                // label in sortItems is distinct.
                sortOrder = (ItemsListSortOrder)sortItems.FirstOrDefault(x => x.Value == (string)sortPicker.Picker.SelectedItem).Key;
            };

	        // ----- BUTTONS

            StackLayout navStack = new StackLayout { Orientation = StackOrientation.Horizontal, WidthRequest = 200, HorizontalOptions = LayoutOptions.Center };

            Button cancelButton = new Button
            {
                Text = "Cancel",
                BackgroundColor = Color.FromHex(Constants.Color_LightGray),
                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 100
            };

            // Cancel raises the cancelled event and sends none of the edited values.
            cancelButton.Clicked += OnCloseButton_Tapped;
            navStack.Children.Add(cancelButton);

            Button submitButton = new Button
            {
                Text = "Submit",
                BackgroundColor = Color.FromHex(Constants.Color_Green),
                TextColor = Color.White,
                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 100
            };

            submitButton.Clicked += OnSubmitButton_Tapped;
            navStack.Children.Add(submitButton);

	        stack.Children.Add(navStack);
	    }

        // Event Handlers
        private void OnCloseButton_Tapped(object sender, EventArgs e)
        {

            SetFilters_Cancelled(this, EventArgs.Empty);
        }

        private void OnSubmitButton_Tapped(object sender, EventArgs e)
        {
            submit();
        }

        private void ReloadPagesList()
        {
            pages.Clear();

            // The division is done in decimal so it is not truncated as integer division would be.
            // For example, 230 / 25 = 9.2, which rounds up to 10 pages.
            var numOfPages = Math.Ceiling((decimal)totalItems / (decimal)itemsPerPage);
            // With zero items the count is 0. It is raised to 1 so the picker always offers page
            // "1".
            numOfPages = numOfPages > 0 ? numOfPages : 1;

            for (int i = 0; i < numOfPages; i++)
            {
                pages.Add((i + 1).ToString());
            }
        }

	    private void submit()
	    {
	        // Hides the on-screen keyboard through a platform service, since submit can be reached
	        // from an entry's return key.
	        DependencyService.Get<IKeyboardHelper>().HideKeyboard();
	        // Stores the sort order so the next Init and OnAppearing preselect it.
	        Settings.ItemSortOrder = (int) sortOrder;
	        // Hands every current field to subscribers. Lot and SearchQuery may be empty strings.
	        SetFilters_Submitted(this, new ItemListFiltersData()
            {
                ItemsPerPage = itemsPerPage,
	            CurrentPage = currentPage,
	            SortOrder = sortOrder,
	            SearchQuery = searchQuery,
                Lot = lotQuery
            });
	    }
	}

    /// <summary>
    /// Carries the chosen filters in the Submitted event. CurrentPage is 1-based and ItemsPerPage
    /// is the selected page size.
    /// </summary>
    public class ItemListFiltersData : EventArgs
    {
        public int ItemsPerPage { get; set; }
        public int CurrentPage { get; set; }
        public ItemsListSortOrder SortOrder { get; set; }
        public string SearchQuery { get; set; }
        public string Lot { get; set; }
    }
}
