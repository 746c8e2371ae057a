/*
 * Builds a filter-and-search page for an item list and reports the user's choices back to its
 * owner through two events. The owner calls Init to load the current paging, total count and
 * search text into private fields. OnAppearing then rebuilds every control from those fields, and
 * each control's handler writes changes back into the same fields. Submitting hides the keyboard,
 * saves the sort order to Settings and raises SetFilters_Submitted with an ItemListFiltersData
 * snapshot, while Cancel raises SetFilters_Cancelled with no data.
 */
using caldaZo.Common.components.interfaces;
using caldaZo.Common.components.elements;
using caldaZo.Common.library.logic;
using caldaZo.Common.resources;
using Plugin.FirebasePushNotification;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace caldaZo.Common.components.views
{
    /// <summary>
    /// Holds filter state in private fields that outlive each OnAppearing rebuild, so values typed
    /// before the page disappears are shown again when it reappears.
    /// </summary>
    public class ItemFiltersView : ContentPageExtendedView
    {
        private int itemsPerPage { get; set; } = 25;
        private int currentPage { get; set; } = 1;
        /// <summary>
        /// Used only to work out how many pages the "Goto Page" picker offers.
        /// </summary>
        private int totalItems { get; set; }
        private string searchQuery { get; set; } = "";
        private string lotQuery { get; set; } = "";
        private library.models.Item.ItemsListSortOrder sortOrder { get; set; }
        public event EventHandler SetFilters_Cancelled;
        public event EventHandler SetFilters_Submitted;

        /// <summary>
        /// The only page sizes offered; the per-page picker binds to this list directly.
        /// </summary>
        private List<int> perPage = new List<int>() { 10, 25, 50, 100 };
        private LabelPicker pagesPicker;
        /// <summary>
        /// Page numbers are kept as strings so picker selections can be compared with
        /// currentPage.ToString() and parsed back with Convert.ToInt32.
        /// </summary>
        ObservableCollection<string> pages = new ObservableCollection<string>();
        StackLayout stack = new StackLayout()
        {
            BackgroundColor = Color.White
        };


        /// <summary>
        /// The scroll view and stack are attached once here; their children are rebuilt in
        /// OnAppearing.
        /// </summary>
        public ItemFiltersView()
        {
            Content = new ScrollView()
            {
                Content = stack
            };

            Title = "Filter and Search";
        }

        /// <summary>
        /// Call before the page is shown, since OnAppearing builds its controls from these fields.
        /// The lot filter always starts empty, and the sort order comes from Settings rather than
        /// from a parameter.
        /// </summary>
        public void Init(int page, int perPage, int totalItems, string searchQuery)
        {
            this.currentPage = page;
            itemsPerPage = perPage;
            // A stored value of -1 means no saved order, so Lot ascending is used instead.
            sortOrder = (library.models.Item.ItemsListSortOrder)(library.logic.Settings.ItemSortOrder != -1 ? library.logic.Settings.ItemSortOrder : (int)library.models.Item.ItemsListSortOrder.LotAscending);
            this.totalItems = totalItems;
            this.searchQuery = searchQuery;
            lotQuery = "";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing runs each time the page is shown; without clearing, a second appearance
            // would add a duplicate set of controls.
            stack.Children.Clear();


            // Find Lot
            stack.Children.Add(new Label { Text = "Find item by lot number", FontSize = (Device.RuntimePlatform == "iOS" ? 13 : 14), HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0,10,0,0) });

            var lotSearchEntry = new LabelEntry
            {
                PlaceholderText = "Lot",
                LabelText = "Find By Lot",
                ReturnType = BaseEntry.ReturnTypes.Search,
                EntryText = lotQuery
            };
            // Keeps lotQuery current as the user types, so the Find Lot button and Submit use the
            // text without needing Completed to fire.
            lotSearchEntry.Entry.TextChanged += (s, e) => { lotQuery = e.NewTextValue; };
            lotSearchEntry.Entry.Completed += (s, e) =>
            {
                lotQuery = lotSearchEntry.Entry.Text;
                // A lot lookup from the keyboard clears the text search and resets to page 1, so
                // the two filters are not combined. The Find Lot button does the same before
                // submitting.
                searchQuery = "";
                currentPage = 1;
                submit();
            };
            stack.Children.Add(lotSearchEntry);


            var lotButton = new Button
            {
                Text = "Find Lot",
                BackgroundColor = Color.FromHex(Constants.Color_Green),
                TextColor = Color.White,
                FontSize = (Device.RuntimePlatform == "iOS" ? 13 : 14),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 100
            };
            // Uses lotQuery as already updated by TextChanged on the lot entry.
            lotButton.Clicked += (s, e) =>
            {
                searchQuery = "";
                currentPage = 1;
                submit();
            };

            stack.Children.Add(lotButton);



            stack.Children.Add(new Label { Text = " - OR - ", FontSize = (Device.RuntimePlatform == "iOS" ? 13 : 14), HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, Margin = (Thickness)10 });


            // Query   
            stack.Children.Add(new Label { Text = "Search by 'Title', 'Description', 'Lot', or 'Item Number'", FontSize = (Device.RuntimePlatform == "iOS" ? 13 : 14), HorizontalOptions = LayoutOptions.Center });

            var queryEntry = new LabelEntry
            {
                PlaceholderText = "Title, Description, Lot",
                LabelText = "Search Query",
                ReturnType = BaseEntry.ReturnTypes.Search,
                EntryText = searchQuery
            };
            // Keeps searchQuery current so Submit sends what is on screen.
            queryEntry.Entry.TextChanged += (s, e) => { searchQuery = e.NewTextValue; };
            // Unlike the lot entry, this keeps currentPage and lotQuery as they are, so a lot
            // typed earlier is still sent with the search.
            queryEntry.Entry.Completed += (s, e) =>
            {
                searchQuery = queryEntry.Entry.Text;
                submit();
            };
            stack.Children.Add(queryEntry);


            // Items Per Page
            var perPagePicker = new LabelPicker
            {
                PickerTitle = "Items Per Page",
                LabelText = "Items Per Page",
                PickerItemsSource = perPage
            };
            // Set before the SelectedIndexChanged handler is attached below, so this initial
            // selection does not reset the page picker.
            perPagePicker.Picker.SelectedItem = itemsPerPage;
            stack.Children.Add(perPagePicker);


            // Pages Picker
            pagesPicker = new LabelPicker
            {
                PickerTitle = "Goto Page",
                LabelText = "Goto Page",
                PickerItemsSource = pages
            };
            // Fills the page list before selecting currentPage, because the string selection can
            // only match an item that already exists.
            ReloadPagesList();
            pagesPicker.Picker.SelectedItem = currentPage.ToString();
            stack.Children.Add(pagesPicker);

            // Handle picker change for items per page to reload pages picker
            perPagePicker.Picker.SelectedIndexChanged += (s, e) =>
            {
                itemsPerPage = Convert.ToInt32(perPagePicker.Picker.SelectedItem.ToString());
                ReloadPagesList();
                pagesPicker.Picker.SelectedIndex = 0;
            };
            pagesPicker.Picker.SelectedIndexChanged += (s, e) =>
            {
                // SelectedItem can be null when no page is selected; currentPage is then left
                // unchanged.
                if (pagesPicker.Picker.SelectedItem != null)
                    currentPage = Convert.ToInt32(pagesPicker.Picker.SelectedItem.ToString());
            };


            // Sort Picker
            var sortPicker = new LabelPicker
            {
                PickerTitle = "Sort Order",
                LabelText = "Sort Order"
            };
            // Maps each sort-order value to its display text. The picker holds only the text, so
            // the chosen value is recovered by looking up that text.
            var sortItems = new Dictionary<int, string>()
            {
                { (int)library.models.Item.ItemsListSortOrder.LotAscending, "Lot/Sale Order Ascending" },
                { (int)library.models.Item.ItemsListSortOrder.LotDescending, "Lot/Sale Order Descending" },
                { (int)library.models.Item.ItemsListSortOrder.StartPriceAscending, "Start Price Ascending" },
                { (int)library.models.Item.ItemsListSortOrder.StartPriceDescending, "Start Price Descending" },
                { (int)library.models.Item.ItemsListSortOrder.EstimatedPriceAscending, "Estimated Price Ascending" },
                { (int)library.models.Item.ItemsListSortOrder.EstimatedPriceDescending, "Estimated Price Descending" },
                { (int)library.models.Item.ItemsListSortOrder.BidAmountAscending, "Current Bid Amount Ascending)" },
                { (int)library.models.Item.ItemsListSortOrder.BidAmountDescending, "Current Bid Amount Descending" },
                { (int)library.models.Item.ItemsListSortOrder.TimeEndingAscending, "Ending Time Ascending" },
                { (int)library.models.Item.ItemsListSortOrder.TimeEndingDescending, "Ending Time Descending" }
            };
            foreach (var item in sortItems)
            {
                sortPicker.Picker.Items.Add(item.Value);
            }
            // Applies the same -1 fallback as Init, so the picker and sortOrder start on the same
            // order.
            sortPicker.Picker.SelectedItem = sortItems[library.logic.Settings.ItemSortOrder != -1 ? library.logic.Settings.ItemSortOrder : (int)library.models.Item.ItemsListSortOrder.LotAscending];
            stack.Children.Add(sortPicker);
            sortPicker.Picker.SelectedIndexChanged += (s, e) =>
            {
                // Reverse lookup from the shown text to its enum value; this relies on every label
                // in sortItems being distinct.
                sortOrder = (library.models.Item.ItemsListSortOrder)sortItems.FirstOrDefault(x => x.Value == (string)sortPicker.Picker.SelectedItem).Key;
            };

            // Cancel Button
            var buttonStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center
            };
            var cancelButton = new Button
            {
                Text = "Cancel",
                BackgroundColor = Color.FromHex(Constants.Color_LightGray),
                FontSize = (Device.RuntimePlatform == "iOS" ? 13 : 14),
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 100
            };
            cancelButton.Clicked += OnCloseButton_Tapped; ;
            buttonStack.Children.Add(cancelButton);


            // Submit Button
            var submitButton = new Button
            {
                Text = "Submit",
                BackgroundColor = Color.FromHex(Constants.Color_Green),
                TextColor = Color.White,
                FontSize = (Device.RuntimePlatform == "iOS" ? 13 : 14),
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 100
            };
            submitButton.Clicked += OnSubmitButton_Tapped; ;
            buttonStack.Children.Add(submitButton);

            // Add the button stack to the main stack
            stack.Children.Add(buttonStack);
        }

        /// <summary>
        /// Raises the cancel event without saving anything, so a changed sort order is not
        /// persisted.
        /// </summary>
        private void OnCloseButton_Tapped(object sender, EventArgs e)
        {
            SetFilters_Cancelled.Invoke(this, EventArgs.Empty);
        }

        private void OnSubmitButton_Tapped(object sender, EventArgs e)
        {
            submit();
        }

        /// <summary>
        /// Rebuilds the shared pages collection in place, so the picker bound to it updates without
        /// being rebound.
        /// </summary>
        private void ReloadPagesList()
        {
            pages.Clear();
            // Decimal division avoids integer truncation before rounding up: 51 items at 25 per
            // page gives 2.04, which rounds up to 3 pages.
            var num = Math.Ceiling((decimal)totalItems / itemsPerPage);
            // With zero items the count would be 0, so at least page "1" is always offered.
            num = num > 0 ? num : 1;
            for (int i = 0; i < num; i++)
            {
                pages.Add((i + 1).ToString());
            }
        }

        /// <summary>
        /// Shared by the Submit button, the Find Lot button and the Enter key in both entries.
        /// </summary>
        void submit()
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // Saved before the event is raised, so the next Init reads this order back from
            // Settings.
            library.logic.Settings.ItemSortOrder = (int)sortOrder;
            SetFilters_Submitted.Invoke(this, new ItemListFiltersData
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
    /// Event payload for SetFilters_Submitted; handlers receive it typed as EventArgs and must cast
    /// it. Both SearchQuery and Lot are always filled in, and either one may be empty.
    /// </summary>
    public class ItemListFiltersData : EventArgs
    {
        public int ItemsPerPage { get; set; }
        public int CurrentPage { get; set; }
        public library.models.Item.ItemsListSortOrder SortOrder { get; set; }
        public string SearchQuery { get; set; }
        public string Lot { get; set; }
    }
}
