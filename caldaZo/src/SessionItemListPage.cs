/*
 * Shows one auction session's items in a multi-column flow list, fetched page by page from the
 * common API, under a header with bidding status, session info and collapsible details.
 * OnAppearing and pull-to-refresh both call initialize. It cancels the running timers and calls
 * loadData, which first runs any pending lot lookup (findByLot may move page and set focusItemID).
 * It then builds the UI on the first success or updates the header and list in place. Items
 * appearing at either end of the list drive LoadMoreCommand, which fetches the next or previous
 * page not yet in pagesLoaded. The shared isLoading flag, polled by canExecute, makes loaders skip
 * their call while another is busy. reset clears paging state before a fresh load, and two
 * background loops started after each load tick timed-item countdowns and periodically merge
 * refreshed item data.
 */
using Plugin.FirebasePushNotification;
using Plugin.Share;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using caldaZo.components.elements;
using caldaZo.components.interfaces;
using caldaZo.components.views;
using caldaZo.library.logic;
using caldaZo.library.models;
using caldaZo.library.models.Item;
using caldaZo.library.models.BiddingState;
using caldaZo.library.models.pub;
using caldaZo.library.utility;
using caldaZo.pages;
using caldaZo.resources;

using DLToolkit.Forms.Controls;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Refractored.XamForms.PullToRefresh;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace caldaZo
{
	public class SessionItemListPage : ContentPageExtendedView
   	{
      	/// <summary>
      	/// Seconds between polls in startAutoRefreshTimer, which only loops for timed bidding that
      	/// is neither switched to live nor concluded.
      	/// </summary>
      	const int AUTO_REFRESH_INTERVAL_SECONDS = 20;

		/// <summary>
		/// Created by buildUIElements on the first successful load; initialize tests it for null to
		/// choose between building the UI and updating the existing one.
		/// </summary>
		private FlowListView itemFlowListView = null;
		/// <summary>
		/// Bound as FlowItemsSource, so adds and inserts show up in the list directly; updateList
		/// merges refreshed data into existing entries by ItemID instead of replacing them.
		/// </summary>
		private ObservableCollection<ItemListerPublic> flvItems = new ObservableCollection<ItemListerPublic>();
		/// <summary>
		/// 1-based page number sent as "p". LoadMoreCommand moves it forward or back, a lot lookup
		/// or the filters page sets it, and reset puts it back to 1.
		/// </summary>
		private int page = 1;
		/// <summary>
		/// Page size sent as "ps"; replaced by the filters page value on submit.
		/// </summary>
		private int perPage = 25;
		/// <summary>
		/// Total item count reported by the server for the listing or search. With 60 items and
		/// perPage 25, LoadMoreCommand can advance to page 3 but stops there because 3 * 25 = 75 is
		/// not below 60.
		/// </summary>
		private int availableItemsCount = 0;

		/// <summary>
		/// Item ID that initialize scrolls to, set by a successful lot lookup; only values above
		/// zero are acted on.
		/// </summary>
		private int focusItemID = -1;

		/// <summary>
		/// A non-blank searchQuery switches loadData into search mode. lotQuery is consumed once by
		/// findByLot and then cleared.
		/// </summary>
		private string searchQuery = "";
		private string lotQuery = "";

		/// <summary>
		/// Pages fetched since the last reset. loadData records a page after a successful listing
		/// call, and LoadMoreCommand uses the list to step past pages already shown.
		/// </summary>
		private List<int> pagesLoaded = new List<int>();

		RelativeLayout mainRelativeLayout = new RelativeLayout();
		StackLayout mainStacklayout = new StackLayout();

		/// <summary>
		/// Shown as Content when a load or UI build fails; OnAppearing checks for it to decide
		/// whether to reset first.
		/// </summary>
		ErrorView errorView;
		ItemFiltersView filtersPage = new ItemFiltersView();
		/// <summary>
		/// Each timer loop gets a fresh source when it starts; initialize and OnDisappearing cancel
		/// them, which ends the loops at their next delay.
		/// </summary>
		CancellationTokenSource countdownTokenSource;
		CancellationTokenSource autoRefreshTokenSource;

		/// <summary>
		/// Backing field for IsRefreshing.
		/// </summary>
		bool isRefreshing = false;
		/// <summary>
		/// Shared busy flag for loadData, findByLot and loadItemsByIDData; canExecute waits on it
		/// before any of them sends a request.
		/// </summary>
		bool isLoading = false;

		/// <summary>
		/// Floating round button that opens the filters page; placed near the bottom-right corner
		/// in buildUIElements and disabled while initialize runs.
		/// </summary>
		private ImageButton showFiltersButton = new ImageButton
		{
			BackgroundColor = Color.ForestGreen,
			Source = "filters",
			CornerRadius = 30,
			Padding = 15
		};

		/// <summary>
		/// The two buttons and two labels here form the header's status area. All start hidden, and
		/// updateTopSection decides which are shown and with what text and colour.
		/// </summary>
		private Button topButton = new Button
		{
			WidthRequest = 250,
			HorizontalOptions = LayoutOptions.Center,
			FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
			Margin = new Thickness(0, 5, 0, 0),
			CornerRadius = 10,
			IsVisible = false
		};

		private Button top2Button = new Button
		{
			WidthRequest = 250,
			HorizontalOptions = LayoutOptions.Center,
			FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
			Margin = new Thickness(0, 5, 0, 0),
			CornerRadius = 10,
			IsVisible = false
		};

		private Label topLabel = new Label
		{
			HorizontalTextAlignment = TextAlignment.Center,
			Margin = new Thickness(0, 0, 0, 5),
			FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
			IsVisible = false
		};

		private Label top2Label = new Label
		{
			HorizontalTextAlignment = TextAlignment.Center,
			Margin = new Thickness(0, 0, 0, 5),
			FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
			IsVisible = false
		};

		/// <summary>
		/// Only attached to the header when the list view is in use; initialize shows it when a
		/// refresh returns no items.
		/// </summary>
		private Label noResults = new Label
		{
			Text = "No Results Found",
			HorizontalOptions = LayoutOptions.Center,
			HorizontalTextAlignment = TextAlignment.Center,
			VerticalOptions = LayoutOptions.CenterAndExpand,
			VerticalTextAlignment = TextAlignment.Center,
			FontSize = 18,
			Margin = new Thickness(0, 50),
			IsVisible = false
		};

		/// <summary>
		/// Last size handled by OnSizeAllocated, so repeated calls with an unchanged size do
		/// nothing.
		/// </summary>
		double screenWidth = 0;
		double screenHeight = 0;

		/// <summary>
		/// Last item with a positive ID reported by LoadMoreCommand. It restores the scroll
		/// position on resize and is passed to the auto-refresh lookup.
		/// </summary>
		ItemListerPublic lastLoadedItem = null;
      	/// <summary>
      	/// When set, initialize scrolls to it in preference to focusItemID; reset clears it.
      	/// </summary>
      	public ItemListerPublic LastSelectedItem = null;

		AuctionSessionPublicMinimal Session { get; set; }

		/// <summary>
		/// Refreshed on every updateTopSection call so the topButton handler, built once, reads the
		/// current approval status.
		/// </summary>
		SessionDetails latestSessionDetails = null;

		/// <summary>
		/// The session's BiddingState must be the name of a BiddingStateType member, since
		/// Enum.Parse below throws for any other text.
		/// </summary>
		public SessionItemListPage(AuctionSessionPublicMinimal session)
		{
			Session = session;
			Title = Session.SessionTitle;
			// The toolbar item opens the side menu by setting IsPresented on the application's
			// MainPage, so MainPage must be that type.
			ToolbarItems.Add(new ToolbarItem("Menu", "", () => { ((MainPage)Xamarin.Forms.Application.Current.MainPage).IsPresented = true; }));
			errorView = new ErrorView(this);

			BackgroundColor = Color.White;
			Content = mainRelativeLayout;

			// Only an unset sort order (-1) is overwritten, so a timed session defaults to sorting
			// by bid count while a chosen order is kept.
			if(Settings.ItemSortOrder == -1 && (BiddingStateType)Enum.Parse(typeof(BiddingStateType), session.BiddingState) == BiddingStateType.TimedBidding)
				Settings.ItemSortOrder = (int)ItemsListSortOrder.SortByBidCount;
		}

		async Task initialize()
		{
			// Disable the button until it is loaded.
			showFiltersButton.IsEnabled = false;

			// Kill any existing timers.
			if(countdownTokenSource != null && !countdownTokenSource.IsCancellationRequested)
				countdownTokenSource.Cancel();
			// Both loops are stopped before loading so the old loops stop at their next delay and
			// do not keep running next to the new ones started below.
			if(autoRefreshTokenSource != null && !autoRefreshTokenSource.IsCancellationRequested)
				autoRefreshTokenSource.Cancel();

			// loadData returns null on an exception, an unsuccessful response, or when canExecute
			// gave up waiting.
			var result = await loadData();

			if(result == null)
			{
				// The error view replaces the page; the next OnAppearing sees it and calls reset
				// before trying again.
				Content = errorView;
				return;
			}

			// The first successful load builds the whole page; later loads refresh the header and
			// merge items into the existing list.
			if(itemFlowListView == null)
			{
				buildUIElements(result);
			}
			else
			{
				updateTopSection(result);
				updateList(result.items);

				// A session first shown without items moves its header onto the list once items arrive.
				if(itemFlowListView.Parent == null && result.items.Count > 0 && mainStacklayout.Children.FirstOrDefault() is ScrollView emptyScrollView && emptyScrollView.Content is StackLayout emptyStack && emptyStack.Children.FirstOrDefault() is StackLayout headerStackLayout)
				{
					// The header is taken out of the empty-state scroll view before being put into
					// the list header, so it never belongs to two layouts at once.
					emptyStack.Children.Remove(headerStackLayout);
					mainStacklayout.Children.Clear();
					itemFlowListView.Header = new StackLayout() { HorizontalOptions = LayoutOptions.Center, WidthRequest = Xamarin.Forms.Application.Current.MainPage.Width, Children = { headerStackLayout } };
					mainStacklayout.Children.Add(itemFlowListView);
					headerStackLayout.Children.Add(noResults);
				}

				// Effective only once noResults has been added to the list header, which both
				// layout paths do when items exist.
				noResults.IsVisible = result.items.Count == 0;
			}

			// Neither task is awaited, so each loop runs in the background until its token source
			// is cancelled while initialize carries on.
			startCountDownTimer(result);
			startAutoRefreshTimer(result);

			// Complete the loading process.
			showFiltersButton.IsEnabled = true;

			// Scroll priority: a remembered selection first, otherwise the item found by a lot
			// lookup on the page just loaded.
			if(LastSelectedItem != null)
			{
				itemFlowListView.FlowScrollTo(LastSelectedItem, ScrollToPosition.MakeVisible, false);
			}
			else if(focusItemID > 0)
			{
				var focusItem = result.items.Find(x => x.ItemID == focusItemID);
				itemFlowListView.FlowScrollTo(focusItem, ScrollToPosition.MakeVisible, false);
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			// Only iOS continues past the check below; on other platforms the method ends after
			// the base call.
			base.OnSizeAllocated(width, height);

			// PATCH - The iOS platform calls this even when nothing has changed which causes a whole bunch of extra calls we don't need.
			if(Device.RuntimePlatform != Device.iOS)
				return;

			// Both orientations scroll back to lastLoadedItem, so the position the user reached
			// survives a rotation or resize.
			if(screenWidth != width || screenHeight != height)
			{
				screenWidth = width;
				screenHeight = height;

				if(width > height)
				{
					if(lastLoadedItem != null)
						itemFlowListView.FlowScrollTo(lastLoadedItem, ScrollToPosition.MakeVisible, false);
				}
				else
				{
					if(lastLoadedItem != null)
						itemFlowListView.FlowScrollTo(lastLoadedItem, ScrollToPosition.MakeVisible, false);
				}
			}
		}

		/// <summary>
		/// Returns whether is refreshing action is active
		/// </summary>
		/// <value>true if is refreshing.</value>
		public bool IsRefreshing
		{
			get { return isRefreshing; }
			set
			{
				isRefreshing = value;
				// Raises the change notification so bindings on IsRefreshing update.
				OnPropertyChanged("IsRefreshing");
			}
		}

		/// <summary>
		/// Gets the refresh command.
		/// </summary>
		/// <value>The refresh command.</value>
		public ICommand RefreshCommand
		{
			get
			{
				// A new Command is made on each read; buildUIElements reads it once when it
				// creates the list view.
				return new Command(async () =>
				{
					// Ignores a pull while a refresh is still running.
					if(IsRefreshing)
						return;

					IsRefreshing = true;

					// reset clears the collection and paging first, so initialize reloads page 1
					// and updateList adds every item rather than merging.
					reset();

					await initialize();

					IsRefreshing = false;
					// The list's own IsRefreshing was copied once at build time and is not bound,
					// so its spinner has to be stopped here directly.
					itemFlowListView.IsRefreshing = false;
				});
			}
		}

		public ICommand LoadMoreCommand
		{
			get
			{
				// Runs as FlowItemAppearingCommand, so sender is the item that just came into
				// view.
				return new Command(async (sender) =>
				{
					if(isLoading)
						return;

					// Last item so we remember the last item actually seen.
					if(sender != null && ((ItemListerPublic)sender).ItemID > 0)
						lastLoadedItem = (ItemListerPublic)sender;

					// If we're getting near the bottom then we need to load the next page, so load it.
					if(((ItemListerPublic)sender).ItemID == flvItems[flvItems.Count - 1].ItemID)
					{
						// Walks past pages already loaded while more items exist. With pages {1,
						// 2} loaded, page 1, 80 items and perPage 25: 25 < 80 gives page 2, and 50
						// < 80 gives page 3. Page 3 is not loaded, so it is fetched.
						while(pagesLoaded.Contains(page) && (page * perPage) < availableItemsCount)
							page++;

						if(!pagesLoaded.Contains(page))
						{
							// loadData records the page in pagesLoaded and stamps each item with
							// OnPage; the new items are appended after the existing ones.
							var newData = await loadData();

							if(newData == null)
								return;

							foreach(var item in newData.items)
							{
								flvItems.Add(item);
							}
						}
					}
					// Load the previous page of results if we're at the top.
					else if(((ItemListerPublic)sender).ItemID == flvItems[0].ItemID && page > 1)
					{
						// Steps down past loaded pages and may reach 0. After a lot lookup loads
						// only page 3, reaching the top moves page to 2, which is then fetched.
						while(pagesLoaded.Contains(page))
							page--;

						if(page > 0)
						{
			                var newData = await loadData();

							if(newData == null)
								return;

							for(int i = 0; i < newData.items.Count; i++)
							{
								// Inserting at indices 0, 1, 2 and so on puts the earlier page
								// ahead of the current items in its own order.
								flvItems.Insert(i, newData.items[i]);
							}

							// Scrolls back to the item that triggered the load so the prepended
							// rows do not push it out of view.
							itemFlowListView.FlowScrollTo((ItemListerPublic)sender, ScrollToPosition.MakeVisible, false);
						}
						else
						{
							// Page 0 means every lower page is already loaded, so page goes back
							// to 1.
							page = 1;
						}
					}
				});
			}
		}

		private async Task<bool> canExecute()
		{
			// We cant select items because the default page does a select. To avoid errors we wait half a second for it to finish.
			int count = 0;
			// Polls at most 3 times at 200 ms, so a caller waits about 600 ms at most before being
			// told to skip its request.
			while(isLoading && count < 3)
			{
				await Task.Delay(TimeSpan.FromMilliseconds(200));
				count++;
			}

			if(isLoading)
				return false;

			return true;
		}

		/// <summary>
		/// Used by the auto-refresh loop; returns null when canExecute gives up or the lookup
		/// throws, and the loop then skips that tick.
		/// </summary>
		private async Task<List<ItemListerPublic>> loadItemsByIDData()
		{
			List<ItemListerPublic> obj = null;

			try
			{
				if(await canExecute())
				{
					isLoading = true;
					obj = await Items.LoadItemsByIDData(lastLoadedItem, flvItems);
				}
			}
			catch(Exception ex)
			{
				App.GoogleAnalytics.SendException(ex);
				return null;
			}
			finally
			{
				isLoading = false;
			}

			return obj;
		}

		private async Task findByLot()
		{
			// Does nothing without a lot query. On success it sets page and focusItemID, so the
			// loadData call that follows fetches the page holding that lot.
			if(!string.IsNullOrWhiteSpace(lotQuery))
			{
				if(!await canExecute())
					return;

				isLoading = true;

				try
				{
					HttpResponseMessage response = null;

					HttpMethod method = HttpMethod.Get;
					string url = App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Items_FindByLot;

					Dictionary<string, object> parameters = new Dictionary<string, object>();
					// Sends the session ID, page size, lot text and sort order under the API's
					// short keys.
					parameters.Add("aus", Session.SessionID);
					parameters.Add("ps", perPage);
					parameters.Add("lot", lotQuery);
					parameters.Add("so", (ItemsListSortOrder)Settings.ItemSortOrder);

					response = await Api.SendRequestAsync(method, url, parameters);

					if(response.IsSuccessStatusCode)
					{
						var resultJSON = await response.Content.ReadAsStringAsync();
	
						var result = JsonConvert.DeserializeObject<ItemFindLotResult>(resultJSON);

						if(result != null && result.ItemID > 0)
						{
							page = result.PageNumber;
							focusItemID = result.ItemID;

							// Returning here skips the not-found alert; the finally block still
							// clears isLoading and lotQuery.
							return;
						}
					}

					// Reached on an unsuccessful response or when the result has no positive
					// ItemID.
					await DisplayAlert("Not Found", "No item found with the lot: " + lotQuery, "Okay");
				}
				catch(Exception ex)
				{
					App.GoogleAnalytics.SendException(ex);

					await DisplayAlert(AppResources.ErrorMessageTitle, AppResources.GeneralUnknownErrorMessage, AppResources.OkButtonText);
				}
				finally
				{
					isLoading = false;
					// Cleared on every path, so a lot lookup runs once per filter submission.
					lotQuery = "";
				}
			}
		}

		private async Task<SessionDetails> loadData()
		{
			SessionDetails obj = null;

			try
			{
				// The lot lookup runs first because it can change the page this method requests.
				await findByLot();

				// We cant select items because the default page does a select. To avoid errors we wait half a second for it to finish.
				if(await canExecute())
				{
					isLoading = true;

					HttpResponseMessage response = null;

					HttpMethod method = HttpMethod.Get;
					string url = App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Auctions_GetSessionItemList.Replace("{{auctionID}}", Session.AuctionID.ToString());

					Dictionary<string, object> parameters = new Dictionary<string, object>();
					parameters.Add("sessionId", Session.SessionID);
					parameters.Add("p", string.IsNullOrWhiteSpace(searchQuery) ? page : 1); // When in search mode we always want to reset back to the beginning.
					// In search mode this listing call asks for a single item of page 1; it mainly
					// supplies the session and auction details, and its items are replaced by the
					// search results below.
					parameters.Add("ps", string.IsNullOrWhiteSpace(searchQuery) ? perPage : 1); // When in search mode we always want to reset back to the beginning.
					parameters.Add("so", (ItemsListSortOrder)Settings.ItemSortOrder);

					response = await Api.SendRequestAsync(method, url, parameters);

					if(response.IsSuccessStatusCode)
					{
						var resultJSON = await response.Content.ReadAsStringAsync();

						obj = JsonConvert.DeserializeObject<SessionDetails>(resultJSON);

						// Cache the page. If we've gotten to here it means it was available.
						if(!pagesLoaded.Contains(page))
							pagesLoaded.Add(page);

						// Search mode sends a second request with the query and the current page,
						// and copies its items and totalItems into the listing result.
						if(!string.IsNullOrWhiteSpace(searchQuery))
						{
							App.GoogleAnalytics.SendEvent("SessionItemList - Items Searched", new Dictionary<string, string>() { { "Query Text", searchQuery }, { "SessionID", Session.SessionID.ToString() } });

							url = App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.CloudSearch_Items;

							parameters = new Dictionary<string, object>();
							parameters.Add("asi", Session.SessionID);
							parameters.Add("p", page);
							parameters.Add("ps", perPage);
							parameters.Add("so", (ItemsListSortOrder)Settings.ItemSortOrder);
							parameters.Add("q", searchQuery);

							response = await Api.SendRequestAsync(method, url, parameters);

							// If this second request fails, the method falls through to the final
							// return null even though the listing call succeeded.
							if(response.IsSuccessStatusCode)
							{
								resultJSON = await response.Content.ReadAsStringAsync();

								var result = JsonConvert.DeserializeObject<SessionDetails>(resultJSON);

								obj.items = result.items;
								obj.availableItemsCount = result.totalItems;

								foreach(var item in obj.items)
								{
									// OnPage records which page each item came from, and every
									// item gets the auction's approval status copied onto it.
									item.OnPage = page;
									item.BidderApprovalStatus = obj.auction.BidderApprovalStatus; // For performance!
								}

								availableItemsCount = result.totalItems;

								return obj;
							}
						}
						// Regular listing mode.
						else
						{
							foreach(var item in obj.items)
							{
								item.OnPage = page;
								item.BidderApprovalStatus = obj.auction.BidderApprovalStatus; // For performance!
							}

							// The server's total drives how far LoadMoreCommand may page forward.
							availableItemsCount = obj.availableItemsCount;

							return obj;
						}
					}
				}
			}
			catch(Exception ex)
			{
				App.GoogleAnalytics.SendException(ex);

				return null;
			}
			finally
			{
				isLoading = false;
			}

			// Reached when canExecute gave up or the listing request was unsuccessful.
			return null;
		}

		private void updateTopSection(SessionDetails auctionSessionDetails)
		{
			// Stored for the topButton handler, which was created during the first build.
			latestSessionDetails = auctionSessionDetails;

			// Hide everything
			topButton.IsVisible = false;
			// Everything is hidden first so no control stays visible from a state the session has
			// since left.
			top2Button.IsVisible = false;
			topLabel.IsVisible = false;
			top2Label.IsVisible = false;

			// Reset some settings that were modified for specific message types.
			top2Label.Margin = new Thickness(0, 0, 0, 5);

			// Build the relevent buttons / labels.
			switch(auctionSessionDetails.auction.BiddingState)
			{
				// Live bidding: approved bidders get the join button, denied or card-blocked
				// bidders get a red notice, and any other status, null included, gets the approval
				// button.
				case BiddingStateType.LiveBidding:
				case BiddingStateType.LiveBiddingOnly:

					if(auctionSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.Approved)
					{
						topButton.Text = "Join the live auction";
						topButton.BackgroundColor = Color.FromHex(Constants.Color_Green);
						topButton.TextColor = Color.White;
						topButton.IsVisible = true;
					}
					else if(auctionSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.Denied || auctionSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.CreditCardBlackListed)
					{
						topLabel.Text = "Approval Denied. The auctioneer of this auction has denied your request to participate in this auction!";
						topLabel.TextColor = Color.FromHex(Constants.Color_Red);
						topLabel.IsVisible = true;
					}
					else
					{
						top2Button.Text = "Get Approved to Bid!";
						top2Button.BackgroundColor = Color.FromHex(Constants.Color_Green);
						top2Button.TextColor = Color.White;
						top2Button.IsVisible = true;
					}

					break;
				case BiddingStateType.TimedBidding:
				case BiddingStateType.SilentBidding:
				case BiddingStateType.PreLiveBidding:
				case BiddingStateType.PreLiveBiddingOnly:

					// Pre-live, timed and silent bidding: no status offers approval, approved
					// shows two green lines, denied or card-blocked shows the red notice, and any
					// other status shows the pending message.
					if(auctionSessionDetails.auction.BidderApprovalStatus == null)
					{
						top2Button.Text = "Get Approved to Bid!";
						top2Button.BackgroundColor = Color.FromHex(Constants.Color_Green);
						top2Button.TextColor = Color.White;
						top2Button.IsVisible = true;
					}
					else if(auctionSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.Approved)
					{
						topLabel.Text = "You're Approved!";
						topLabel.TextColor = Color.FromHex(Constants.Color_Green);
						topLabel.IsVisible = true;

						top2Label.Text = "You are approved to bid in the auction.";
						top2Label.IsVisible = true;
						top2Label.Margin = new Thickness(0, -3, 0, -3);
					}
					else if(auctionSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.Denied || auctionSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.CreditCardBlackListed)
					{
						topLabel.Text = "Approval Denied. The auctioneer of this auction has denied your request to participate in this auction!";
						topLabel.TextColor = Color.FromHex(Constants.Color_Red);
						topLabel.IsVisible = true;
					}
					else
					{
						topLabel.Text = "Approval Pending. You already submitted your info but you need to wait for the auctioneer to approve you before you can participate in the auction.";
						topLabel.TextColor = Color.FromHex(Constants.Color_Green);
						topLabel.IsVisible = true;
					}

					break;
				case BiddingStateType.Finished:

					// "Auction Concluded" only appears when there is no other next session; a
					// distinct next session leaves the header empty.
					if(auctionSessionDetails.auction.NextSessionID == null || auctionSessionDetails.auction.NextSessionID == 0 || auctionSessionDetails.auction.NextSessionID == auctionSessionDetails.auction.SessionID)
					{
						topLabel.Text = "Auction Concluded";
						topLabel.TextColor = Color.FromHex(Constants.Color_Red);
						topLabel.IsVisible = true;
					}

					break;
				case BiddingStateType.BiddingLocked:
					topLabel.Text = "Bidding Currently Locked! Absentee bidding has been disabled while an associated live auction is in progress.";
					topLabel.TextColor = Color.FromHex(Constants.Color_Red);
					topLabel.IsVisible = true;

					break;
				case BiddingStateType.NoBidding:
				default:

					// We had to add exceptions for specific auctioneers because their bidding can still be done via their website.
					if(auctionSessionDetails.auction.AuctioneerID == 1201 || auctionSessionDetails.auction.AuctioneerID == 1593 || auctionSessionDetails.auction.AuctioneerID == 1793 || auctionSessionDetails.auction.AuctioneerID == 1801 || auctionSessionDetails.auction.AuctioneerID == 1629 || auctionSessionDetails.auction.AuctioneerID == 1882 || auctionSessionDetails.auction.AuctioneerID == 1982 || auctionSessionDetails.auction.AuctioneerID == 2001 || auctionSessionDetails.auction.AuctioneerID == 1021)
					{
						if(auctionSessionDetails.auction.SessionDate > DateTime.Now && auctionSessionDetails.auction.AuctioneerWebsite != null && auctionSessionDetails.auction.AuctioneerWebsite.Length > 0)
						{
							var webSite = (auctionSessionDetails.auction.AuctioneerWebsite.StartsWith("http://") || auctionSessionDetails.auction.AuctioneerWebsite.StartsWith("https://") ? "" : "http://") + auctionSessionDetails.auction.AuctioneerWebsite;

							topLabel.Text = "Bidding Available on Auctioneer's Website. " + webSite;
							topLabel.TextColor = Color.FromHex(Constants.Color_Red);
							topLabel.IsVisible = true;
						}
						else
						{
							topLabel.Text = "No Online Bidding. This auction doesn't have online bidding.";
							topLabel.TextColor = Color.FromHex(Constants.Color_Red);
							topLabel.IsVisible = true;
						}
					}
					else
					{
						topLabel.Text = "No Online Bidding. This auction doesn't have online bidding.";
						topLabel.TextColor = Color.FromHex(Constants.Color_Red);
						topLabel.IsVisible = true;
					}

					break;
			}
		}

		private void buildUIElements(SessionDetails auctionSessionDetails)
		{
			// Runs once per page instance. Any exception sends it to the error view, and the list
			// stays unbuilt until a later initialize succeeds.
			try
			{
				// Setup the listview.
				itemFlowListView = new FlowListView() {
					SeparatorVisibility = SeparatorVisibility.None, // Important! Spacing can get wonky with this on.
					HasUnevenRows = true,
					FlowUseAbsoluteLayoutInternally = true,
					FlowColumnExpand = FlowColumnExpand.Proportional,
					FlowColumnTemplate = new DataTemplate(() => { return new ItemListCell(Navigation, this); }),
					FlowItemsSource = flvItems,
					IsPullToRefreshEnabled = true,
					RefreshCommand = RefreshCommand,
					IsRefreshing = IsRefreshing,
					FlowItemAppearingCommand = LoadMoreCommand,
					FlowColumnMinWidth = 300
				};

				// Add the data from the first call.
				updateList(auctionSessionDetails.items);

				// -------------------
				// Setup the List Header. NOTE: FYI - You'd think you could set the item.HorizontalOptions = LayoutOptions.Center and it'd work. It does not. Setting the stackLayout to center makes it work.
				// -------------------

				var headerStackLayout = new StackLayout() { HorizontalOptions = LayoutOptions.Center };

				// Top interactive content area.
				updateTopSection(auctionSessionDetails);

				// The handlers capture the details passed to this first build, except the approval
				// status, which is read from the latest load.
				topButton.Clicked += async (sender, e) => {
					// Users who are not logged in go to sign-in instead of any bidding action.
					if(await Settings.IsLoggedIn())
					{
						if(latestSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.Denied)
						{
							await Navigation.PushAsync(new ShowMessagePage("Approval Denied", "You have been denied from bidding in this auction.", "The auctioneer has looked over your details and has decided to deny you from participating in this particular auction.\n\nNote that this denial is only for this specific auction, your ability to bid in other auctions isn't impacted.\n\nFor more information on the approval process for this auction and / or the reason you have been denied please contact the auctioneer directly."));
						}
						else if(latestSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.Pending)
						{
							await Navigation.PushAsync(new ShowMessagePage("Approval Pending", "Your approval to bid in this auction is currently pending.", "The auctioneer knows you want to bid, but they want to check your details first.\n\nAfter the auctioneer checks your submitted information they will either approve or deny your request to bid in this auction."
								+ "You will be sent an email to notify you when you have been approved(or denied).\n\nThank you for your patience. ", auctionSessionDetails.auction.SessionID));
						}
						else if(latestSessionDetails.auction.BidderApprovalStatus == BidderPublic.ApprovalStatusType.CreditCardBlackListed)
						{
							await Navigation.PushAsync(new ShowMessagePage("Approval Denied", "You have been denied from bidding in this auction.", "The credit card that was used at signup has been used by a different user that was blocked by this auctioneer. If you think this is a mistake, please contact the support staff by calling 1-800-555-0100 and we will investigate and resolve this issue.\n\nThe ability and decision to approve or deny a bidder is soley up to the auctioneer.\n\nNote that this denial is only for this specific auctioneer. Your ability to bid in other auctions from other auctioneers isn't impacted."));
						}
						else
						{
							// Approved bidders, and any status not matched above, launch live
							// bidding. The re-auth runs before the redirect URL is filled from
							// Settings with the login ID, transfer token, session ID and URL
							// roots.
							App.GoogleAnalytics.SendEvent("SessionItemList - Launched Live Bidding", new Dictionary<string, string>() { { "Username", Settings.LoginUsername }, { "SessionID", auctionSessionDetails.auction.SessionID.ToString() } });

							await Api.LoginOrReAuth();

							// If we can use a "mobile app" specific setup then we send them to the "Auto redirect".
							if(CrossShare.IsSupported)
							{
								await CrossShare.Current.OpenBrowser(Endpoints.Url_LoginAndRedirectLiveBidding.Replace("{{registrantID}}", Settings.LoginID).Replace("{{token}}", Settings.TransferToken).Replace("{{sessionID}}", auctionSessionDetails.auction.SessionID.ToString()).Replace("{{UrlRoot}}", Settings.UrlRoot).Replace("{{UrlRootClean}}", Util.CleanUrl(Settings.UrlRoot)), null);
							}
							else
							{
								string url = Endpoints.Url_LoginAndRedirectLiveBidding.Replace("{{registrantID}}", Settings.LoginID).Replace("{{token}}", Settings.TransferToken).Replace("{{sessionID}}", auctionSessionDetails.auction.SessionID.ToString()).Replace("{{UrlRoot}}", Settings.UrlRoot).Replace("{{UrlRootClean}}", Util.CleanUrl(Settings.UrlRoot));
								App.WebViewService.LaunchNativeEmbeddedBrowser(url);
							}
						}
					}
					else
					{
						await Navigation.PushAsync(new SignInPage(null, null));
					}
				};

				top2Button.Clicked += async (sender, e) => {
					if(await Settings.IsLoggedIn())
					{
						// Uses the auction ID captured at the first build.
						await Navigation.PushAsync(new GetApprovedPage(auctionSessionDetails.auction.AuctionID));
					}
					else
					{
						await Navigation.PushAsync(new SignInPage(null, null));
					}
				};

				headerStackLayout.Children.Add(topButton);
				headerStackLayout.Children.Add(top2Button);
				headerStackLayout.Children.Add(topLabel);
				headerStackLayout.Children.Add(top2Label);

				// Auction general info.
				headerStackLayout.Children.Add(new Label()
				{
					Text = auctionSessionDetails.auction.SessionTitle,
					HorizontalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					FontFamily = Constants.FontFamily,
					FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
				});

				// Builds the full month name and two-digit day, then the suffix from
				// Util.GetDaySuffix, then the hour without a leading zero and the AM/PM
				// designator, then the time zone name.
				headerStackLayout.Children.Add(new Label() {
					Text = auctionSessionDetails.auction.SessionDateLocal.ToString("MMMM dd") + Util.GetDaySuffix(auctionSessionDetails.auction.SessionDateLocal.Day) + auctionSessionDetails.auction.SessionDateLocal.ToString(", htt ") + auctionSessionDetails.auction.TimeZoneName,
					HorizontalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					FontFamily = Constants.FontFamily,
					FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
				});

				headerStackLayout.Children.Add(new Label() {
					Text = auctionSessionDetails.auction.AuctioneerName + " - " + auctionSessionDetails.auction.Province + ", " + auctionSessionDetails.auction.Country,
					HorizontalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					FontFamily = Constants.FontFamily,
					FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14
				});

				// Contact Auctioneer button.
				Button contactAuctioneerButton = new Button
				{
					Text = "Contact Auctioneer",
					BackgroundColor = Color.FromHex(Constants.Color_Blue),
					TextColor = Color.White,
					HorizontalOptions = LayoutOptions.Center,
					IsVisible = false,
					CornerRadius = 10,
					WidthRequest = 200
				};

				// Only visible while the auctioneer tab of the details panel is selected.
				contactAuctioneerButton.Clicked += async (sender, e) => await Navigation.PushAsync(new ContactAuctioneerPage(auctionSessionDetails.auction.AuctioneerName, auctionSessionDetails.auction.AuctioneerID, auctionSessionDetails.auction.AuctionID, auctionSessionDetails.auction.SessionID, null));

				// Details area.
				Label detailsTitleLabel = new Label() { Text = "General Details", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, FontFamily = Constants.FontFamily, Margin = new Thickness(30, 0), FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, FontAttributes = FontAttributes.Bold };
				Label detailsTextLabel = new Label() { Text = auctionSessionDetails.auction.PreviewDetails + "\n\n" + auctionSessionDetails.auction.OtherDetails, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, FontFamily = Constants.FontFamily, Margin = new Thickness(30, 0), FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14 };

				var detailsImage1 = new Image { Source = "eye_black.png", WidthRequest = 36, HeightRequest = 36 };
				var detailsImage2 = new Image { Source = "payship_icon.png", WidthRequest = 36, HeightRequest = 36 };
				var detailsImage3 = new Image { Source = "dollar_sign.png", WidthRequest = 36, HeightRequest = 36 };
				var detailsImage4 = new Image { Source = "dollar_sign.png", WidthRequest = 36, HeightRequest = 36 };
				var detailsImage5 = new Image { Source = "ic_info_outline.png", WidthRequest = 36, HeightRequest = 36 };
				var detailsImage6 = new Image { Source = "contact_icon.png", WidthRequest = 36, HeightRequest = 36 };

				// Hidden until the Details header is tapped; the icon row switches which text the
				// title and body labels show.
				StackLayout innerDetailsStack = new StackLayout
				{
					IsVisible = false,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Fill,
					Children =
					{
						new StackLayout {
							Orientation = StackOrientation.Horizontal,
							HorizontalOptions = LayoutOptions.Center,
							Children =
							{
								new StackLayout { Children = { detailsImage1 }, BackgroundColor = Color.LightGray, Padding = 1, HorizontalOptions = LayoutOptions.Center},
								new StackLayout { Children = { detailsImage2 }, BackgroundColor = Color.LightGray, Padding = 1, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(15, 0, 0, 0) },
								new StackLayout { Children = { detailsImage3 }, BackgroundColor = Color.LightGray, Padding = 1, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(15, 0, 0, 0) },
								new StackLayout { Children = { new StackLayout { Children = { detailsImage4 }, BackgroundColor = Color.White, Padding = 1, HorizontalOptions = LayoutOptions.Center } }, BackgroundColor = Color.LightGray, Padding = 1, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(15, 0, 0, 0) },
								new StackLayout { Children = { new StackLayout { Children = { detailsImage5 }, BackgroundColor = Color.White, Padding = 1, HorizontalOptions = LayoutOptions.Center } }, BackgroundColor = Color.LightGray, Padding = 1, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(15, 0, 0, 0) },
								new StackLayout { Children = { detailsImage6 }, BackgroundColor = Color.LightGray, Padding = 1, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(15, 0, 0, 0) }
							},
						},
						detailsTitleLabel,
						detailsTextLabel,
						contactAuctioneerButton,
						new Separator(300, 10)
					}
				};
				
				Image detailsArrow = new Image { Source = "arrow_down_grey.png", HeightRequest = 15 };

				headerStackLayout.Children.Add(new StackLayout {
					Children =
					{
						new Label { Text = "Details", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, FontFamily = Constants.FontFamily, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14 },
						detailsArrow,
						new Separator(100, 0)
					},
					HorizontalOptions = LayoutOptions.Center,
					GestureRecognizers =
					{
						new TapGestureRecognizer
						{
							Command = new Command(() => {
								innerDetailsStack.IsVisible = !innerDetailsStack.IsVisible;
								// Toggles the panel and swaps the arrow to match its new state.
								detailsArrow.Source = innerDetailsStack.IsVisible ? "arrow_up_grey.png" : "arrow_down_grey";
							})
						}
					}
				});

				headerStackLayout.Children.Add(innerDetailsStack);

				// Tap gestures
				detailsImage1.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(() => {
						detailsTitleLabel.Text = "General Details";
						detailsTextLabel.Text = auctionSessionDetails.auction.PreviewDetails + "\n\n" + auctionSessionDetails.auction.OtherDetails;
						contactAuctioneerButton.IsVisible = false;
					})
				});

				detailsImage2.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(() => {
						detailsTitleLabel.Text = "Shipping Details";
						detailsTextLabel.Text = auctionSessionDetails.auction.ShippingDetails;
						contactAuctioneerButton.IsVisible = false;
					})
				});

				detailsImage3.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(() => {
						detailsTitleLabel.Text = "Payment Details";
						detailsTextLabel.Text = auctionSessionDetails.auction.PaymentDetails;
						contactAuctioneerButton.IsVisible = false;
					})
				});

				detailsImage4.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(() => {
						detailsTitleLabel.Text = "Tax / Fee Details";
						detailsTextLabel.Text = auctionSessionDetails.auction.TaxDetails;
						contactAuctioneerButton.IsVisible = false;
					})
				});

				detailsImage5.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(() => {
						detailsTitleLabel.Text = "Terms and Conditions";
						detailsTextLabel.Text = auctionSessionDetails.auction.Terms;
						contactAuctioneerButton.IsVisible = false;
					})
				});

				detailsImage6.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(() => {
						detailsTitleLabel.Text = "Auctioneer Details";
						detailsTextLabel.Text = auctionSessionDetails.auction.AuctioneerName;
						contactAuctioneerButton.IsVisible = true;
					})
				});

				// If there aren't any items then we need to have a different layout (or the refreshing won't work).
				if(auctionSessionDetails.items.Count > 0)
				{
					// The header width is fixed to the main page width at build time.
					itemFlowListView.Header = new StackLayout() { HorizontalOptions = LayoutOptions.Center, WidthRequest = Xamarin.Forms.Application.Current.MainPage.Width, Children = { headerStackLayout } };

					mainStacklayout.Children.Add(itemFlowListView);

					headerStackLayout.Children.Add(noResults);
				}
				else
				{
					// Without items the header sits in a scroll view with a placeholder;
					// initialize moves it into the list once a later load returns items.
					mainStacklayout.Children.Add(new ScrollView
					{
						Content = new StackLayout
						{
							Children =
							{
								headerStackLayout,
								new Label { Text = "Items Coming Soon!", HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = 18, Margin = new Thickness(0, 50) }
							}
						}
					});
				}

				// The stack fills the relative layout, and the filters button is layered over it
				// below.
				mainRelativeLayout.Children.Add(mainStacklayout, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));

				// -------------------

				// Setup the filter page and button.
				// Hook up the event handlers.
				filtersPage.SetFilters_Cancelled += HandleFiltersClosed;
				filtersPage.SetFilters_Submitted += HandleFiltersSubmittedAsync;

				// NOTE: FAB's aren't possible natively so we fake it by using an absolute layout over a stacklayout.
				showFiltersButton.Clicked += async (sender, e) => {
					// Disabled during the push so repeated taps cannot push the filters page
					// twice; Init gives it the current paging and search state.
					showFiltersButton.IsEnabled = false;

					filtersPage.Init(page, perPage, availableItemsCount, searchQuery);

					await Navigation.PushAsync(filtersPage);

					showFiltersButton.IsEnabled = true;
				};

				// Keeps the button 70 units in from the right and bottom edges as the layout
				// resizes.
				mainRelativeLayout.Children.Add(showFiltersButton, Constraint.RelativeToParent(layout => { return layout.Width - 70; }), Constraint.RelativeToParent(layout => { return layout.Height - 70; }));
			}
			catch(Exception ex) {
				App.GoogleAnalytics.SendException(ex);

				Content = errorView;
			}
		}

		private void updateList(List<ItemListerPublic> items)
		{
			// If the src list is empty then we can simply add everything over.
			if(flvItems.Count == 0)
			{
				foreach(var item in items)
				{
					flvItems.Add(item);
				}
			}
			else // Otherwise we need to find and replace the existing items.
			{
				foreach(var item in items)
				{
					// Find it
					var foundItem = flvItems.FirstOrDefault(x => x.ItemID == item.ItemID);

					// Replace it
					if(foundItem != null)
						foundItem.Update(item);
				}
			}
		}

		// --------------------------------------
		// Timers & Monitors
		// --------------------------------------

		private async Task startCountDownTimer(SessionDetails auctionSessionDetails)
		{
			// No loop or token source is created for an empty session, so the previously cancelled
			// source stays in place.
			if(auctionSessionDetails.items.Count > 0)
			{
				countdownTokenSource = new CancellationTokenSource();

				if(auctionSessionDetails.auction.BiddingState == BiddingStateType.TimedBidding && !auctionSessionDetails.auction.Concluded)
				{
					// Each 500 ms tick shows the current remaining time, then subtracts 500. An
					// item at 1500 ms shows that value, and the next tick shows 1000.
					int interval = 500;

					while(true)
					{
						foreach(var item in flvItems)
						{
							if(item.IsCountDownTimerLabelVisible)
							{
								item.TimedItemMillisecondsRemainingFormatted = Util.GetTimeLeftText(item.TimedItemMillisecondsRemaining);
								item.TimedItemMillisecondsRemaining = item.TimedItemMillisecondsRemaining - interval;
							}
						}

						// Cancelling the token ends this delay with a TaskCanceledException, which
						// nothing here catches, so the loop ends with it.
						await Task.Delay(TimeSpan.FromMilliseconds(interval), countdownTokenSource.Token);

						if(countdownTokenSource.Token.IsCancellationRequested)
							break;
					}
				}
			}
		}

		private async Task startAutoRefreshTimer(SessionDetails auctionSessionDetails)
		{
			if(auctionSessionDetails.items.Count > 0)
			{
				// The loop waits a full interval before its first fetch, because initialize has
				// just loaded fresh data.
				autoRefreshTokenSource = new CancellationTokenSource();

				if(auctionSessionDetails.items.Count > 0 && auctionSessionDetails.auction.BiddingState == BiddingStateType.TimedBidding && !auctionSessionDetails.auction.LiveSwitch && !auctionSessionDetails.auction.Concluded)
				{
					while(true)
					{
						await Task.Delay(TimeSpan.FromSeconds(AUTO_REFRESH_INTERVAL_SECONDS), autoRefreshTokenSource.Token);

						// A null result, from a busy loader or a failed lookup, skips this tick;
						// otherwise the data is merged, so only items already listed change.
						var newData = await loadItemsByIDData();

						if(newData != null)
						{
							updateList(newData);
						}

						if(autoRefreshTokenSource.Token.IsCancellationRequested)
							break;
					}
				}
			}
		}

		// --------------------------------------
		// Page events
		// --------------------------------------

		/// <summary>
		/// Handles the filters closed.
		/// </summary>
		async void HandleFiltersClosed(object sender, EventArgs e)
		{
			// Returns from the filters page without changing any state.
			await Navigation.PopAsync();
		}

		async void HandleFiltersSubmittedAsync(object sender, EventArgs e)
		{
			// reset runs before the new values are applied. Popping back to this page raises
			// OnAppearing, whose initialize then loads with them.
			reset();

			// The filters page is expected to send ItemListFiltersData; any other EventArgs type
			// makes this cast throw.
			var itemListFiltersData = (ItemListFiltersData)e;

			page = itemListFiltersData.CurrentPage;
			perPage = itemListFiltersData.ItemsPerPage;
			searchQuery = itemListFiltersData.SearchQuery;
			lotQuery = itemListFiltersData.Lot;

			await Navigation.PopAsync();
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// If on display was just modified or if content got switched back from error screen.
			// This also helps when going from another page back to this using the ios default back button.
			if(this.Content == errorView) 
			{
				reset();
			}

			await initialize();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// So they aren't consuming resources while not in use.
			if(countdownTokenSource != null && !countdownTokenSource.IsCancellationRequested)
				countdownTokenSource.Cancel();
			// The loops stop at their next delay; OnAppearing's initialize starts them again.
			if(autoRefreshTokenSource != null && !autoRefreshTokenSource.IsCancellationRequested)
				autoRefreshTokenSource.Cancel();
		}
		#region Helpers

		private void reset()
		{
			// Reset the display
			Content = mainRelativeLayout;

			// Clear out the data Collection.
			lastLoadedItem = null;
			page = 1;
			availableItemsCount = 0;
			pagesLoaded.Clear();
			// Clearing the bound collection also empties the list on screen before the next load
			// refills it.
			flvItems?.Clear();
			LastSelectedItem = null;
		}

		#endregion
	}
}
