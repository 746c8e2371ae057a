/*
 * Builds a filter form for auction session lists, loading the available filter options from the
 * common API and returning the user's choices through events. A caller runs Init with the current
 * paging and filter state; Init stores that state, loads the facet lists, and builds the pickers
 * only if the load succeeds. Each facet list gets an "All" entry with value zero at the front, and
 * the saved IDs preselect matching entries or fall back to it. Submit turns the picker selections
 * back into a SessionListFiltersData, mapping "All" to null IDs, and raises SetFilters_Submitted;
 * Cancel raises SetFilters_Cancelled.
 */
using System;
using System.Collections.Generic;
using caldaZo.Common.library.models;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using caldaZo.Common.resources;
using caldaZo.Common.library.logic;
using Newtonsoft.Json;
using caldaZo.Common.components.elements;
using caldaZo.Common.pages;
using System.Net.Http;
using System.Collections.ObjectModel;

namespace caldaZo.Common.components.views
{
	public class SessionFiltersView : ContentPageExtendedView
	{
		/// <summary>
		/// Fixed choices offered by the items-per-page picker; Init's perPage parameter shadows
		/// this field and does not change it.
		/// </summary>
		List<int> perPage = new List<int> { 10, 25, 50, 100 };
		private int totalItems = 0;
		int itemsPerPage = 25;
		int currentPage = 1;
		private ObservableCollection<string> pages = new ObservableCollection<string>();
		private bool isCurrent = true;
		private bool isLoading = false;
		/// <summary>
		/// Saved filter IDs, where null means no filter; they are used only to preselect picker
		/// entries and are not sent with the load request.
		/// </summary>
		private int? auctioneerID = null;
		private int? categoryID = null;
		private int? countryID = null;
		private int? auctionSessionTypeID = null;
		private string city = null;
		/// <summary>
		/// Holds the last successfully loaded facet lists; the pickers take their items directly
		/// from these lists.
		/// </summary>
		private SessionFiltersResult filtersResult;

		#region UI Elements
		StackLayout stack = new StackLayout { BackgroundColor = Color.White };
		LabelPicker perPagePicker = new LabelPicker { PickerTitle = "Items Per Page", LabelText = "Items Per Page" };
		LabelPicker pagesPicker = new LabelPicker { PickerTitle = "Goto Page", LabelText = "Goto Page" };
		LabelPicker auctioneerPicker = new LabelPicker { PickerTitle = "Auctioneer", LabelText = "Auctioneer" };
		LabelPicker categoryPicker = new LabelPicker { PickerTitle = "Category", LabelText = "Category" };
		LabelPicker countryPicker = new LabelPicker { PickerTitle = "Country", LabelText = "Country" };
		LabelPicker auctionSessionTypePicker = new LabelPicker { PickerTitle = "AuctionSessionType", LabelText = "AuctionSessionType" };
		#endregion

		#region Public Events
		public event EventHandler SetFilters_Cancelled;
		public event EventHandler SetFilters_Submitted;
		#endregion


		public SessionFiltersView()
		{
			// The stack stays empty until buildUIElements fills it after a successful load.
			Content = new ScrollView { Content = stack };
			Title = "Filter Sessions";
		}

		#region Public Functions
		/// <summary>
		/// initialize parameters
		/// </summary>
		/// <param name="page"></param>
		/// <param name="perPage"></param>
		/// <param name="isCurrent"></param>
		/// <param name="totalItems"></param>
		/// <param name="auctioneerID"></param>
		/// <param name="categoryID"></param>
		/// <param name="countryID"></param>
		/// <param name="auctionSessionTypeID"></param>
		/// <param name="city"></param>
		/// <returns></returns>
		public async Task<bool> Init(int page, int perPage, int totalItems, bool isCurrent, int? auctioneerID, int? categoryID, int? countryID, int? auctionSessionTypeID, string city)
		{
			// set member vars to sending vars
			currentPage = page;
			// The parameter shadows the field here, so the requested page size goes into
			// itemsPerPage and the option list is left as it is.
			itemsPerPage = perPage;
			this.isCurrent = isCurrent;
			this.totalItems = totalItems;
			this.auctioneerID = auctioneerID;
			this.categoryID = categoryID;
			this.countryID = countryID;
			this.auctionSessionTypeID = auctionSessionTypeID;
			this.city = city;
			bool success = await loadData();
			// The pickers are built only from a completed load, so a failed or skipped load leaves
			// the existing UI untouched and Init reports false.
			if (success && filtersResult != null) {
				buildUIElements();
				return true;
			}
			return false;
		}

		#endregion

		#region Private Functions
		/// <summary>
		/// wait briefly for a running load to finish
		/// </summary>
		/// <returns></returns>
		private async Task<bool> canExecute()
		{
			if (isLoading) {
				// Polls at most three times at 200 ms, roughly 600 ms in all, and stops early once
				// the running load clears the flag.
				for (int tsc = 0; isLoading && tsc < 3; tsc++) {
					await Task.Delay(TimeSpan.FromMilliseconds(200));
				}
				if (isLoading) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// load the data from the api
		/// </summary>
		/// <returns></returns>
		private async Task<bool> loadData()
		{
			// False means another load was still running after the wait, and no request is sent.
			bool success = await canExecute();
			if (success) {
				// Set before the first await so that an overlapping call sees it; the finally
				// block clears it on success, on a failed status and on an exception.
				isLoading = true;

				try {
					// Only the isCurrent and city values are sent, as "ic" and "ci", so the facet
					// lists returned depend on those two values alone.
					HttpResponseMessage response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Session_GetFilters, new Dictionary<string, object> {
						{ "ic", isCurrent},
						{ "ci", city }
					});

					// A non-success status skips parsing; the finally block still runs and the
					// method falls through to return false.
					if (response.IsSuccessStatusCode) {
						string content = await response.Content.ReadAsStringAsync();
						filtersResult = JsonConvert.DeserializeObject<SessionFiltersResult>(content);
						// Index 0 of each list becomes the "All" entry with Value 0;
						// buildUIElements falls back to index 0 and submit turns Value 0 into a
						// null ID. The currency list gets no such entry and is not shown.
						filtersResult.AuctioneerResults.Insert(0, new CloudSearchNumericFacetDetail { Count = 0, Name = "All", Value =  0});
						filtersResult.CategoryResults.Insert(0, new CloudSearchNumericFacetDetail { Count = 0, Name = "All", Value = 0});
						filtersResult.CountryLocationResults.Insert(0, new CloudSearchNumericFacetDetail { Count = 0, Name = "All", Value = 0});
						filtersResult.SessionTypeResults.Insert(0, new CloudSearchNumericFacetDetail { Count = 0, Name = "All", Value = 0});
						return true;
					}

				} catch (Exception ex){
					// Any exception thrown while sending, reading, parsing or inserting is
					// reported to analytics and the load counts as failed.
					App.GoogleAnalytics.SendException(ex);
					return false;
				} finally {
					isLoading = false;
				}
			}
			return false;
		}

		/// <summary>
		/// build UI Elements
		/// </summary>
		private void buildUIElements()
		{
			// raise appearing
			OnAppearing();

			// clear main layout
			stack.Children.Clear();

			// labels
			Label labelInstruction = new Label { Text = "Select filters", FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, Margin = new Thickness(0, 10)};
			stack.Children.Add(labelInstruction);

			// picker for items per page
			perPagePicker.PickerItemsSource = perPage;
			// The boxed int matches a list entry by value, so 25 selects the existing 25 entry.
			perPagePicker.Picker.SelectedItem = itemsPerPage;
			stack.Children.Add(perPagePicker);

			// picker for current page
			ReloadPagesList();
			pagesPicker.PickerItemsSource = pages;
			// Page entries are strings, so the selection uses the string form. A currentPage
			// beyond the count falls back to the first page.
			pagesPicker.Picker.SelectedItem = currentPage.ToString();
			if (pagesPicker.Picker.SelectedItem == null) {
				pagesPicker.Picker.SelectedIndex = 0;
			}
			stack.Children.Add(pagesPicker);

			// event handler for when the items per page is changed
			perPagePicker.Picker.SelectedIndexChanged += (s, e) => {
				ReloadPagesList();
				pagesPicker.Picker.SelectedIndex = 0;
			};

			// picker for auctioneers
			auctioneerPicker.PickerItemsSource = filtersResult.AuctioneerResults;
			// Each facet entry is shown through its NameCount property.
			auctioneerPicker.Picker.ItemDisplayBinding = new Binding("NameCount");
			// The lifted comparison is false for a null ID, so null, 0 or an ID missing from the
			// returned list all select "All"; for example, ID 7 with no entry of Value 7 selects
			// index 0.
			if (auctioneerID > 0 && filtersResult.AuctioneerResults.Find(x => x.Value == auctioneerID) != null)
			{
				auctioneerPicker.Picker.SelectedItem = filtersResult.AuctioneerResults.Find(x => x.Value == auctioneerID);
			}
			else{
				auctioneerPicker.Picker.SelectedItem = filtersResult.AuctioneerResults[0];
			}
			stack.Children.Add(auctioneerPicker);

			// category picker
			categoryPicker.PickerItemsSource = filtersResult.CategoryResults;
			categoryPicker.Picker.ItemDisplayBinding = new Binding("NameCount");
			// Same preselection rule as the auctioneer picker.
			if (categoryID > 0 && filtersResult.CategoryResults.Find(x => x.Value == categoryID) != null) {
				categoryPicker.Picker.SelectedItem = filtersResult.CategoryResults.Find(x => x.Value == categoryID);
			} else {
				categoryPicker.Picker.SelectedItem = filtersResult.CategoryResults[0];
			}
			stack.Children.Add(categoryPicker);

			// country picker
			countryPicker.PickerItemsSource = filtersResult.CountryLocationResults;
			countryPicker.Picker.ItemDisplayBinding = new Binding("NameCount");
			// Same preselection rule as the auctioneer picker.
			if (countryID > 0 && filtersResult.CountryLocationResults.Find(x => x.Value == countryID) != null) {
				countryPicker.Picker.SelectedItem = filtersResult.CountryLocationResults.Find(x => x.Value == countryID);
			} else {
				countryPicker.Picker.SelectedItem = filtersResult.CountryLocationResults[0];
			}
			stack.Children.Add(countryPicker);

			// auctionsessiontype picker
			auctionSessionTypePicker.PickerItemsSource = filtersResult.SessionTypeResults;
			auctionSessionTypePicker.Picker.ItemDisplayBinding = new Binding("NameCount");
			// Same preselection rule as the auctioneer picker.
			if (auctionSessionTypeID > 0 && filtersResult.SessionTypeResults.Find(x => x.Value == auctionSessionTypeID) != null) {
				auctionSessionTypePicker.Picker.SelectedItem = filtersResult.SessionTypeResults.Find(x => x.Value == auctionSessionTypeID);
			} else {
				auctionSessionTypePicker.Picker.SelectedItem = filtersResult.SessionTypeResults[0];
			}
			stack.Children.Add(auctionSessionTypePicker);

			// stack for buttons
			StackLayout buttonStack = new StackLayout { Orientation = StackOrientation.Horizontal, WidthRequest = 200, HorizontalOptions = LayoutOptions.Center };

			// close button
			Button buttonClose = new Button {
				Text = "Cancel",
				BackgroundColor = Color.FromHex(Constants.Color_LightGray),
				FontSize =  Device.RuntimePlatform == Device.iOS ? 13 : 14,
				HorizontalOptions = LayoutOptions.Start,
				WidthRequest = 100,
			};
			buttonClose.Clicked += OnCloseButton_Tapped;
			buttonStack.Children.Add(buttonClose);

			// submit button
			Button buttonSubmit = new Button {
				Text = "Submit",
				BackgroundColor = Color.FromHex(Constants.Color_Green),
				TextColor = Color.White,
				FontSize =  Device.RuntimePlatform == Device.iOS ? 13 : 14,
				HorizontalOptions = LayoutOptions.End,
				WidthRequest = 100
			};
			buttonSubmit.Clicked += OnSubmitButton_Tapped;
			buttonStack.Children.Add(buttonSubmit);

			// build layout for UI
			stack.Children.Add(buttonStack);
		}

		/// <summary>
		/// handle the close button event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnCloseButton_Tapped(object sender, EventArgs e)
		{
			// Cancel carries no data, and the caller keeps its previous filters.
			SetFilters_Cancelled.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// handle the submit button event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSubmitButton_Tapped(object sender, EventArgs e)
		{
			submit();
		}

		/// <summary>
		/// reload the Pages list when the items per page is changed
		/// </summary>
		private void ReloadPagesList()
		{
			pages.Clear();
			// Rounds up so that a partial last page counts; for example, 237 items at 25 per page
			// gives 9.48, which becomes 10 pages, "1" to "10".
			var numberOfPages = Math.Ceiling((decimal)totalItems / Convert.ToInt32(perPagePicker.Picker.SelectedItem.ToString()));
			// With zero items the count is 0, so one page is still offered.
			numberOfPages = numberOfPages > 0 ? numberOfPages : 1;
			for (int i = 0; i < numberOfPages; i++) {
				pages.Add((i + 1).ToString());
			}
		}

		/// <summary>
		/// submit the filter changes
		/// </summary>
		private void submit()
		{
			// The per-page items are ints and the page items are strings; ToString followed by
			// Convert reads both as int.
			SessionListFiltersData data = new SessionListFiltersData {
				ItemsPerPage = Convert.ToInt32(perPagePicker.Picker.SelectedItem.ToString()),
				CurrentPage = Convert.ToInt32(pagesPicker.Picker.SelectedItem.ToString()),
			};

			// A null selection makes the ?. expression null, which compares as false, so the "All"
			// entry and no selection both give a null ID.
			if (((CloudSearchNumericFacetDetail)auctioneerPicker.Picker.SelectedItem)?.Value > 0)
			{
				data.AuctioneerID = ((CloudSearchNumericFacetDetail)auctioneerPicker.Picker.SelectedItem).Value;
			}
			else {
				data.AuctioneerID = null;
			}

			if (((CloudSearchNumericFacetDetail)categoryPicker.Picker.SelectedItem)?.Value > 0) {
				data.CategoryID = ((CloudSearchNumericFacetDetail)categoryPicker.Picker.SelectedItem).Value;
			} else {
				data.CategoryID = null;
			}

			if (((CloudSearchNumericFacetDetail)countryPicker.Picker.SelectedItem)?.Value > 0) {
				data.CountryID = ((CloudSearchNumericFacetDetail)countryPicker.Picker.SelectedItem).Value;
			} else {
				data.CountryID = null;
			}

			if (((CloudSearchNumericFacetDetail)auctionSessionTypePicker.Picker.SelectedItem)?.Value > 0) {
				data.AuctionSessionTypeID = ((CloudSearchNumericFacetDetail)auctionSessionTypePicker.Picker.SelectedItem).Value;
			} else {
				data.AuctionSessionTypeID = null;
			}

			// Subscribers receive the filter data as the EventArgs argument and must cast it to
			// SessionListFiltersData.
			SetFilters_Submitted.Invoke(this, data);
		}
		#endregion
	}

	#region Additional Classes
	/// <summary>
	/// Carries the submitted choices; a null ID means no filter on that field.
	/// </summary>
	public class SessionListFiltersData: EventArgs
	{
		public int ItemsPerPage { get; set; }
		public int CurrentPage { get; set; }
		public int? AuctioneerID { get; set; }
		public int? CategoryID { get; set; }
		public int? CountryID { get; set; }
		public int? AuctionSessionTypeID { get; set; }
	}

	/// <summary>
	/// Deserialization target for the filters response; CurrencyResults is parsed but not used by
	/// this view.
	/// </summary>
	internal class SessionFiltersResult
	{
		public List<CloudSearchNumericFacetDetail> AuctioneerResults { get; set; }
		public List<CloudSearchNumericFacetDetail> CategoryResults { get; set; }
		public List<CloudSearchNumericFacetDetail> CountryLocationResults { get; set; }
		public List<CloudSearchStringFacetDetail> CurrencyResults { get; set; }
		public List<CloudSearchNumericFacetDetail> SessionTypeResults { get; set; }
	}
	#endregion
}
