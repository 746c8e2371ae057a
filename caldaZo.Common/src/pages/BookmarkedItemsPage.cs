/*
 * Shows the user's bookmarked items in a paged, pull-to-refresh grid, with two buttons that switch
 * between current and past bookmarks. Each appearance, refresh or toggle resets paging state and
 * calls initialize, which fetches a page from the bookmarks endpoint and then either builds the UI
 * the first time or merges the page into the existing collection. It then starts a half-second
 * countdown loop for timed items and, for current bookmarks only, a 20-second poll that updates
 * loaded items in place. Scrolling to the first or last shown item loads the neighbouring page,
 * and a shared isLoading flag makes overlapping loads wait briefly or give up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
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
	public class BookmarkedItemsPage : ContentPageExtendedView
	{
		private const int AUTO_REFRESH_INTERVAL_SECONDS = 20;

		private FlowListView itemFlowListView { get; set; }
		private ObservableCollection<ItemListerPublic> flvItems;

		private int page = 1;
		private readonly int perPage = 50;
		private int availableItemsCount;
		private bool isCurrent = true;

		/// <summary>
		/// Pages fetched since the last reset. loadData adds to it, and LoadMoreCommand skips these
		/// pages so none is appended twice.
		/// </summary>
		private readonly List<int> pagesLoaded = new List<int>();

		private readonly StackLayout mainStacklayout = new StackLayout();

		/// <summary>
		/// Each loop start cancels the previous source so only one countdown and one poll run at a
		/// time. OnDisappearing cancels both.
		/// </summary>
		private CancellationTokenSource countdownTokenSource;
		private CancellationTokenSource autoRefreshTokenSource;

		private readonly ErrorView errorView;

		private bool isRefreshing;
		private bool isLoading;

		/// <summary>
		/// The latest appearing item with a positive ItemID, passed with flvItems to
		/// Items.LoadItemsByIDData on each auto-refresh.
		/// </summary>
		private ItemListerPublic lastLoadedItem;

		private readonly Label noItemsFoundLabel = new Label {Text = "No Bookmarked Items Found", HorizontalTextAlignment = TextAlignment.Center, IsVisible = false};
		private readonly Button currentItemsButton = new Button {Text = "Current Items", FontSize = (Device.RuntimePlatform == "iOS") ? 11 : 12, FontFamily = Constants.FontFamily, BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.Center, WidthRequest = 175, BorderWidth = 1, CornerRadius = 10};
		private readonly Button pastItemsButton = new Button {Text = "Past Items", FontSize = (Device.RuntimePlatform == "iOS") ? 11 : 12, FontFamily = Constants.FontFamily, BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.Center, WidthRequest = 175, BorderWidth = 1, CornerRadius = 10};

		public BookmarkedItemsPage()
		{
			// isCurrent starts true, so the first title is always the current one.
			Title = isCurrent ? "Current Bookmarked Items" : "Past Bookmarked Items";
			BackgroundColor = Color.White;

			errorView = new ErrorView(this);

			Content = mainStacklayout;
		}

		private async Task initialize()
		{
			// Stops the running loops before loading, so they don't keep ticking or polling while
			// the list is replaced. The loops started at the end take over.
			if ((countdownTokenSource != null) && (!countdownTokenSource.IsCancellationRequested)) countdownTokenSource.Cancel();
			if ((autoRefreshTokenSource != null) && (!autoRefreshTokenSource.IsCancellationRequested)) autoRefreshTokenSource.Cancel();

			var result = await loadData();
			// Null means the request failed, returned a non-success status, threw, or another load
			// was still running after canExecute's wait. In that case no timers are started.
			if (result == null)
			{
				Content = errorView;
				return;
			}

			// The first successful load builds the list view. After that, callers have already run
			// reset, so flvItems is empty and updateList refills it.
			if (itemFlowListView == null)
				buildUIElements(result);
			else
			{
				updateList(result.bookmarkedItems);
				updateButtons();
			}

			// Neither loop is awaited, since each runs until its token is cancelled.
			startCountDownTimer(result);
			startAutoRefreshTimer(result);
		}

		private void updateButtons()
		{
			currentItemsButton.TextColor = isCurrent ? Color.FromHex(Constants.Color_Green) : Color.Black;
			currentItemsButton.BorderColor = isCurrent ? Color.FromHex(Constants.Color_Green) : Color.Black;

			pastItemsButton.TextColor = !isCurrent ? Color.FromHex(Constants.Color_Green) : Color.Black;
			pastItemsButton.BorderColor = !isCurrent ? Color.FromHex(Constants.Color_Green) : Color.Black;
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
					// Ignores pulls while a refresh is running. Setting the list's own
					// IsRefreshing to false stops its spinner.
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
					if (!isLoading)
					{
						if ((sender != null) && (((ItemListerPublic) sender).ItemID > 0))
							lastLoadedItem = (ItemListerPublic) sender;

						// Only the last or first item triggers paging. Forward example with
						// perPage 50 and 120 available: pages {1} gives page 1 → 2 (50 < 120), so
						// page 2 loads. With {1,2} it goes to 3 and loads page 3. With {1,2,3} it
						// stops at 3 because 150 < 120 is false, and nothing loads.
						if (((ItemListerPublic) sender).ItemID == flvItems[flvItems.Count - 1].ItemID)
						{
							while (pagesLoaded.Contains(page) && (page * perPage < availableItemsCount))
								page++;

							if (!pagesLoaded.Contains(page))
							{
								var result = await loadData();
								if (result != null)
								{
									foreach (var item in result.bookmarkedItems)
										flvItems.Add(item);
								}
								else
									await DisplayAlert("Error", "Something went wrong. Please try again.", AppResources.OkButtonText);
							}
						}
						else if ((((ItemListerPublic) sender).ItemID == flvItems[0].ItemID) && (page > 1))
						{
							// Walks back past loaded pages. Example: with pages {1,2} and page 2,
							// it goes to 0, so nothing loads and page returns to 1.
							while (pagesLoaded.Contains(page))
								page--;

							if (page > 0)
							{
								var result = await loadData();
								if (result != null)
								{
									// Inserts at the front in server order, then scrolls back to
									// the item that triggered the load so the view stays put.
									for (var i = 0; i < result.bookmarkedItems.Count; i++)
										flvItems.Insert(i, result.bookmarkedItems[i]);

									itemFlowListView.FlowScrollTo((ItemListerPublic) sender, ScrollToPosition.MakeVisible, false);
								}
							}
							else
								page = 1;
						}
					}
				});
			}
		}

		/// <summary>
		/// Polls up to three times at 200 ms (about 600 ms) for an in-flight load to finish, and
		/// reports false if it is still loading.
		/// </summary>
		private async Task<bool> canExecute()
		{
			if (isLoading)
			{
				var retryCount = 0;

				while (isLoading)
				{
					retryCount++;
					// 200 milliseconds
					await Task.Delay(200);
					if (retryCount >= 3) break;
				}

				if (isLoading) return false;
			}

			return true;
		}

		private async Task<List<ItemListerPublic>> loadItemsByIDData()
		{
			try
			{
				if (!await canExecute()) return null;

				isLoading = true;

				return await Items.LoadItemsByIDData(lastLoadedItem, flvItems);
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

		private async Task<BookmarkedItemsObj> loadData()
		{
			if (!await canExecute()) return null;

			isLoading = true;

			try
			{
				// page, perPage and isCurrent go in the query string. A C# bool formats as "True"
				// or "False".
				var response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Bookmarks_GetDetailedList + "?page=" + page + "&perPage=" + perPage + "&current=" + isCurrent, null);

				if (response.IsSuccessStatusCode)
				{
					var bookmarkedItems = JsonConvert.DeserializeObject<BookmarkedItemsObj>(await response.Content.ReadAsStringAsync());

					if ((bookmarkedItems.bookmarkedItems != null) && (bookmarkedItems.bookmarkedItems.Count > 0))
					{
						// Tags each item with the page it came from.
						foreach (var item in bookmarkedItems.bookmarkedItems)
							item.OnPage = page;
					}

					if (!pagesLoaded.Contains(page))
						pagesLoaded.Add(page);

					// The server's total count, which bounds forward paging in LoadMoreCommand.
					availableItemsCount = bookmarkedItems.availableItemsCount;

					return bookmarkedItems;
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

		private void buildUIElements(BookmarkedItemsObj bookmarkedItems)
		{
			try
			{
				// The grid binds to this collection, so later Add, Insert and Clear calls show up
				// in it directly.
				flvItems = new ObservableCollection<ItemListerPublic>(bookmarkedItems.bookmarkedItems);

				itemFlowListView = new FlowListView()
				{
					SeparatorVisibility = SeparatorVisibility.None,
					HasUnevenRows = true,
					FlowUseAbsoluteLayoutInternally = true,
					FlowColumnExpand = FlowColumnExpand.Proportional,
					FlowColumnTemplate = new DataTemplate(() => new ItemListCell(Navigation)),
					FlowItemsSource = flvItems,
					Margin = new Thickness(5),
					IsPullToRefreshEnabled = true,
					RefreshCommand = RefreshCommand,
					FlowItemAppearingCommand = LoadMoreCommand,
					IsRefreshing = IsRefreshing,
					FlowColumnMinWidth = 300
				};

				var buttonLayout = new StackLayout();

				// These handlers are attached only once, because buildUIElements runs only while
				// itemFlowListView is null.
				currentItemsButton.Clicked += async (sender, e) =>
				{
					isCurrent = true;

					Title = "Current Bookmarked Items";
					reset();
					await initialize();
				};

				pastItemsButton.Clicked += async (sender, e) =>
				{
					isCurrent = false;
					Title = "Past Bookmarked Items";
					reset();
					await initialize();
				};

				updateButtons();

				buttonLayout.Children.Add(new StackLayout
				{
					Children =
					{
						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							HorizontalOptions = LayoutOptions.Center,
							WidthRequest = 350,
							Children = {currentItemsButton, pastItemsButton},
							Margin = new Thickness(0, 20, 0, 10)
						},
						noItemsFoundLabel
					}
				});

				mainStacklayout.Children.Add(buttonLayout);
				mainStacklayout.Children.Add(itemFlowListView);

				// Shown only when the first page came back empty.
				noItemsFoundLabel.IsVisible = bookmarkedItems.bookmarkedItems.Count == 0;
			}
			catch (Exception e)
			{
				App.GoogleAnalytics.SendException(e);
				Content = errorView;
			}
		}

		private void updateList(List<ItemListerPublic> items)
		{
			// An empty collection gets every item appended. Otherwise existing items are updated
			// by ItemID in place, and items not already shown are ignored, so polling never adds
			// or removes rows.
			noItemsFoundLabel.IsVisible = items.Count == 0;

			if (flvItems.Count == 0)
			{
				foreach (var item in items)
					flvItems.Add(item);

				return;
			}

			foreach (var item in items)
			{
				var itemToUpdate = flvItems.FirstOrDefault(x => x.ItemID == item.ItemID);
				itemToUpdate?.Update(item);
			}
		}

		private async Task startCountDownTimer(BookmarkedItemsObj bookmarkedItems)
		{
			// With no items there is no loop. initialize has already cancelled the old one.
			if (bookmarkedItems.bookmarkedItems.Count == 0) return;

			if ((countdownTokenSource != null) && (!countdownTokenSource.IsCancellationRequested)) countdownTokenSource.Cancel();
			var tokenSource = new CancellationTokenSource();
			countdownTokenSource = tokenSource;
			// Each tick formats the remaining time and then subtracts 500 ms. Example: 1500 is
			// shown as 1500 and stored as 1000, so the text trails by one tick.
			var waitTimeMS = 500;

			while (!tokenSource.Token.IsCancellationRequested)
			{
				foreach (var item in flvItems)
				{
					if (item.IsCountDownTimerLabelVisible)
					{
						item.TimedItemMillisecondsRemainingFormatted = Util.GetTimeLeftText(item.TimedItemMillisecondsRemaining);
						item.TimedItemMillisecondsRemaining -= waitTimeMS;
					}
				}

				await Task.Delay(TimeSpan.FromMilliseconds(waitTimeMS), tokenSource.Token);
			}
		}

		private async Task startAutoRefreshTimer(BookmarkedItemsObj bookmarkedItems)
		{
			if (bookmarkedItems.bookmarkedItems.Count == 0) return;

			if ((autoRefreshTokenSource != null) && (!autoRefreshTokenSource.IsCancellationRequested)) autoRefreshTokenSource.Cancel();
			var tokenSource = new CancellationTokenSource();
			autoRefreshTokenSource = tokenSource;

			// Polling happens only for current bookmarks. The count check repeats the guard above.
			if (isCurrent && (bookmarkedItems.bookmarkedItems.Count > 0))
			{
				while (!tokenSource.Token.IsCancellationRequested)
				{
					// The loop waits before each poll, so the first refresh comes 20 seconds after
					// a load.
					await Task.Delay(TimeSpan.FromSeconds(AUTO_REFRESH_INTERVAL_SECONDS), tokenSource.Token);

					var items = await loadItemsByIDData();
					if (items != null) updateList(items);
				}
			}
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			// After an error, reset puts the layout back and clears paging before the retry.
			if (Content == errorView) reset();
			await initialize();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Stops both loops while the page is hidden. OnAppearing restarts them through
			// initialize.
			if ((countdownTokenSource != null) && (!countdownTokenSource.IsCancellationRequested)) countdownTokenSource.Cancel();
			if ((autoRefreshTokenSource != null) && (!autoRefreshTokenSource.IsCancellationRequested)) autoRefreshTokenSource.Cancel();
		}

		/// <summary>
		/// Returns to page 1 with an empty collection and no paging history. Every caller follows
		/// it with initialize.
		/// </summary>
		private void reset()
		{
			Content = mainStacklayout;

			availableItemsCount = 0;
			page = 1;
			pagesLoaded.Clear();
			flvItems?.Clear();
			lastLoadedItem = null;
		}
	}

	/// <summary>
	/// The response body deserialized by loadData: one page of items plus the total count across
	/// all pages.
	/// </summary>
	internal class BookmarkedItemsObj
	{
		public List<ItemListerPublic> bookmarkedItems { get; set; }
		public int availableItemsCount { get; set; }
	}
}
