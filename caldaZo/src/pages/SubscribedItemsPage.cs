/*
 * Shows a paged, pull-to-refresh list of subscribed items from the subscriptions API, and loads
 * more pages when the first or last item scrolls into view. OnAppearing and RefreshCommand both go
 * through initialize. It loads the current page, builds the FlowListView on the first success or
 * merges into it later, then starts two loops: a half-second countdown for visible timers and a
 * 20-second refresh that updates items in place. Loaders set isLoading and wait on one another
 * through canExecute. OnDisappearing cancels both loops, and reset clears the paging state and the
 * list.
 */
using SubscribedItemsStructure;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using caldaZo.components.views;
using caldaZo.library.helpers;
using caldaZo.library.logic;
using caldaZo.library.models.pub;
using caldaZo.library.utility;
using caldaZo.resources;
using DLToolkit.Forms.Controls;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace caldaZo.pages
{
	public class SubscribedItemsPage : ContentPageExtendedView
	{
		#region fields

		/// <summary>
		/// Seconds that startAutoRefreshTimer waits between refresh requests.
		/// </summary>
		const int AUTO_REFRESH_INTERVAL_SECONDS = 20;

		ObservableCollection<ItemListerPublic> flvItems;
		/// <summary>
		/// One-based page number that the next loadData request asks for; LoadMoreCommand moves it
		/// forward or back.
		/// </summary>
		int page;
		int perPage;
		/// <summary>
		/// Set from the server's PaginationCount; page * perPage &lt; availableItemsCount decides
		/// whether another page exists.
		/// </summary>
		int availableItemsCount;
		/// <summary>
		/// Pages already fetched, so scrolling back over them does not request them again.
		/// </summary>
		List<int> pagesLoaded;

		StackLayout mainStacklayout;
		ErrorView errorView;
		CancellationTokenSource countdownTokenSource;
		CancellationTokenSource autoRefreshTokenSource;
		bool isRefreshing;
		bool isLoading;
		/// <summary>
		/// Most recent appearing item with a positive ItemID, passed to Items.LoadItemsByIDData by
		/// the auto refresh.
		/// </summary>
		ItemListerPublic lastLoadedItem;

		Label noItemsFoundLabel;

		#endregion

		#region properties

		FlowListView itemFlowListView { get; set; }

		#endregion

		#region constructors

		public SubscribedItemsPage()
		{
			page = 1;
			perPage = 50;
			pagesLoaded = new List<int>();
			mainStacklayout = new StackLayout();

			noItemsFoundLabel = new Label { Text = "No Subscribed Items Found", HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };

			Title = "Subscribed Items";
			BackgroundColor = Color.White;
			errorView = new ErrorView(this);

			Content = mainStacklayout;
		}

		#endregion

		#region methods

		async Task initialize()
		{
			// Cancels loops from an earlier call first, so repeated appearances or refreshes do
			// not stack timers.
			if (countdownTokenSource != null && !countdownTokenSource.IsCancellationRequested)
				countdownTokenSource.Cancel();
			if (autoRefreshTokenSource != null && !autoRefreshTokenSource.IsCancellationRequested)
				autoRefreshTokenSource.Cancel();

			var subscribedItems = await loadData();
			if (subscribedItems == null)
				Content = errorView;
			else
			{
				if (itemFlowListView == null)
					buildUIElements(subscribedItems);
				else
					updateList(subscribedItems.Items);
				// Neither loop is awaited: both keep running in the background until their token
				// is cancelled.
				startCountDownTimer(subscribedItems);
				startAutoRefreshTimer(subscribedItems);
			}
		}

		public bool IsRefreshing
		{
			get { return isRefreshing; }
			set
			{
				isRefreshing = value;
				OnPropertyChanged("IsRefreshing");
			}
		}
		public ICommand RefreshCommand
		{
			get
			{
				// The getter returns a new Command on each read; the isRefreshing check ignores
				// pulls made while a refresh is still running.
				return new Command(async () =>
				{
					if (isRefreshing)
						return;

					IsRefreshing = true;

					reset();

					await initialize();

					IsRefreshing = false;
					itemFlowListView.IsRefreshing = false;
				});
			}
		}

		public ICommand LoadMoreCommand
		{
			get
			{
				return new Command(async (sender) =>
				{
					if (isLoading)
						return;

					if (sender != null && ((ItemListerPublic)sender).ItemID > 0)
						lastLoadedItem = (ItemListerPublic)sender;

					// Scrolling down.
					if (((ItemListerPublic)sender).ItemID == flvItems[flvItems.Count - 1].ItemID)
					{
						// Page forward if a page is loaded and it is not the end of the page.
						while (pagesLoaded.Contains(page) && page * perPage < availableItemsCount)
							page += 1;

						// Load data and append 
						if (!pagesLoaded.Contains(page))
						{
							// Reached when the loop stops on an unloaded page. With perPage 50,
							// 120 available and pages {1, 2} loaded, page goes 2 → 3, stops
							// because 150 is not below 120, and page 3 is fetched.
							var data = await loadData();
							if (data != null)
							{
								foreach (var item in data.Items)
									flvItems.Add(item);
							} else
							{
								await DisplayAlert("Error", "Something went wrong. Please try again.", AppResources.OkButtonText);
							}
						}
					}
					// Scrolling up.
					else if (((ItemListerPublic)sender).ItemID == flvItems[0].ItemID && page > 1)
					{
						// Page down, only if the previous page wasn't already loaded and if we're not on the first page.
						while (pagesLoaded.Contains(page))
							page -= 1;

						// Stepping down past loaded pages can reach 0 when page 1 is already
						// loaded. In that case nothing is fetched and page returns to 1.
						if (page > 0)
						{
							var data = await loadData();
							if (data != null)
							{
								// Inserting at indices 0 to n−1 keeps the server's order above the
								// items already shown.
								for (var i = 0; i < data.Items.Count; i++)
									flvItems.Insert(i, data.Items[i]);
								// Scrolls back to the item that triggered the load, so the view
								// does not jump after rows are added above it.
								itemFlowListView.FlowScrollTo((ItemListerPublic)sender, ScrollToPosition.MakeVisible, false);
							}
						}
						else
							page = 1;
					}
				});
			}
		}

		/// <summary>
		/// Returns true at once when idle. Otherwise it polls three times at 200 ms (about 600 ms)
		/// and reports whether the other load has finished.
		/// </summary>
		async Task<bool> canExecute()
		{
			if (!isLoading)
				return true;

			var attempts = 0;
			while (isLoading && attempts < 3)
			{
				await Task.Delay(TimeSpan.FromMilliseconds(200));
				attempts++;
			}
			return (!isLoading);
		}

		/// <summary>
		/// Backs the auto refresh. Returns null when the loader stays busy or the call throws, and
		/// clears isLoading in every case.
		/// </summary>
		async Task<List<ItemListerPublic>> loadItemsByIDData()
		{
			try
			{
				List<ItemListerPublic> data = null;

				if (await canExecute())
				{
					isLoading = true;
					data = await Items.LoadItemsByIDData(lastLoadedItem, flvItems);
				}

				return data;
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
		/// Fetches the current page. It tags each item with OnPage, records the page in
		/// pagesLoaded, and takes the total from PaginationCount. Returns null when busy, on a
		/// non-success status or on an exception; callers treat null as an error.
		/// </summary>
		async Task<SubscribedItemsObj> loadData()
		{
			try
			{
				if (await canExecute() == false)
					return null;

				isLoading = true;

				var httpResponse = await Api.SendRequestAsync(HttpMethod.Get, $"{App.ApplicationSetting.AppEndpoints.CommonAPI}{Endpoints.Subscriptions_GetItemNotifications}?page={page.ToString()}&perPage={perPage.ToString()}");
				if (httpResponse.IsSuccessStatusCode)
				{
					var itemsData = JsonConvert.DeserializeObject<SubscribedItemsObj>(await httpResponse.Content.ReadAsStringAsync());
					foreach (var item in itemsData.Items)
					{
						item.OnPage = page;
					}

					if (!pagesLoaded.Contains(page))
						pagesLoaded.Add(page);
					availableItemsCount = itemsData.PaginationCount;

					return itemsData;
				}
				else
					return null;
			}
			catch (Exception ex)
			{
				App.GoogleAnalytics.SendException(ex);
				return null;
			} finally
			{
				isLoading = false;
			}
		}

		/// <summary>
		/// Runs on the first successful load only. It wires the refresh and load-more commands into
		/// the list, and any failure replaces the content with errorView.
		/// </summary>
		void buildUIElements(SubscribedItemsObj subscribedItems)
		{
			try
			{
				flvItems = new ObservableCollection<ItemListerPublic>(subscribedItems.Items);

				itemFlowListView = new FlowListView
				{
					SeparatorVisibility = SeparatorVisibility.None,
					HasUnevenRows = true,
					FlowUseAbsoluteLayoutInternally = true,
					FlowColumnExpand = FlowColumnExpand.Proportional,
                    FlowColumnTemplate = new DataTemplate(() => { return new ItemListCell(Navigation); }),
                    FlowItemsSource = flvItems,
					Margin = new Thickness(5),
					IsPullToRefreshEnabled = true,
					RefreshCommand = RefreshCommand,
					FlowItemAppearingCommand = LoadMoreCommand,
					IsRefreshing = IsRefreshing,
					FlowColumnMinWidth = 300
				};
				// The header holds the empty-list label, so the message shows inside the list
				// instead of replacing it.
				itemFlowListView.Header = new StackLayout
				{
					Children = { noItemsFoundLabel }
				};
                
				mainStacklayout.Children.Add(itemFlowListView);
				noItemsFoundLabel.IsVisible = subscribedItems.Items.Count == 0;
			}
			catch (Exception ex)
			{
				App.GoogleAnalytics.SendException(ex);
				Content = errorView;
			}
		}

		/// <summary>
		/// An empty collection gets every item appended. Otherwise only items whose ItemID is
		/// already shown are updated in place; new IDs are ignored, so the shown items keep their
		/// order and count.
		/// </summary>
		void updateList(List<ItemListerPublic> items)
		{
			noItemsFoundLabel.IsVisible = items.Count == 0;
			if (flvItems.Count == 0)
			{
				foreach (var item in items)
					flvItems.Add(item);
				return;
			}

			foreach (var item in items)
			{
				var existingItem = flvItems.FirstOrDefault(x => x.ItemID == item.ItemID);
				if (existingItem != null)
					existingItem.Update(item);
			}
		}

		async Task startCountDownTimer(SubscribedItemsObj subscribedItems)
		{
			if (subscribedItems.Items.Count > 0) // Only set countdown timer if there are items to updated.
			{
				// Every 500 ms it writes the formatted remaining time, then subtracts 500 ms from
				// it. The label therefore shows the value from before the tick.
				countdownTokenSource = new CancellationTokenSource();
				var interval = 500;
				while (!countdownTokenSource.Token.IsCancellationRequested)
				{
					foreach (var itemData in flvItems)
					{
						if (itemData.IsCountDownTimerLabelVisible)
						{
							itemData.TimedItemMillisecondsRemainingFormatted = Util.GetTimeLeftText(itemData.TimedItemMillisecondsRemaining);
							itemData.TimedItemMillisecondsRemaining = itemData.TimedItemMillisecondsRemaining - 500;
						}
					}
					// Cancelling the token makes this delay throw, which ends the loop.
					await Task.Delay(TimeSpan.FromMilliseconds(interval), countdownTokenSource.Token);
				}
			}
		}

		async Task startAutoRefreshTimer(SubscribedItemsObj subscribedItems)
		{
			if (subscribedItems.Items.Count > 0) // Only set auto refresh timer if there are items to update.
			{
				autoRefreshTokenSource = new CancellationTokenSource();
				while (!autoRefreshTokenSource.Token.IsCancellationRequested)
				{
					await Task.Delay(TimeSpan.FromSeconds(AUTO_REFRESH_INTERVAL_SECONDS), autoRefreshTokenSource.Token);

					// A null result, from a busy loader or a failed request, skips this round and
					// leaves the list unchanged.
					var items = await loadItemsByIDData();
					if (items != null)
						updateList(items);
				}
			}
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();
			// If the last attempt showed the error view, reset puts the list back and clears
			// paging before loading again.
			if (Content == errorView)
				reset();
			await initialize();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Stops both loops so they do not poll or tick while the page is hidden.
			if (countdownTokenSource != null && !countdownTokenSource.IsCancellationRequested)
				countdownTokenSource.Cancel();
			if (autoRefreshTokenSource != null && !autoRefreshTokenSource.IsCancellationRequested)
				autoRefreshTokenSource.Cancel();
		}

		void reset()
		{
			// Clears paging and list state so the next initialize starts again from page 1.
			// flvItems is null until the list is first built, hence the null-conditional call.
			this.Content = mainStacklayout;
			page = 1;
			pagesLoaded.Clear();
			flvItems?.Clear();
			lastLoadedItem = null;
			availableItemsCount = 0;
		}

		#endregion
	}
}
