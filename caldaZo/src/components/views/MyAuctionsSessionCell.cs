/*
 * Renders one auction session as a list cell, showing its title, image, date, session title and a
 * bidding status button, with four more buttons that open the bidder's items for that session. The
 * constructor stores the navigation object, then binds the labels, button and image to properties
 * of the cell's BindingContext, builds the layout and wires the click handlers in that order.
 * Every click handler reads the BindingContext as an AuctionSessionPublicMinimal and pushes a page
 * built from it, either MyItemsPage with a filter mode or SessionItemListPage. Exceptions during
 * setup or navigation are reported to App.GoogleAnalytics instead of reaching the caller.
 */
using System;

using Xamarin.Forms;
using caldaZo.components.elements;
using caldaZo.resources;
using caldaZo.library.models.pub;
using FFImageLoading.Forms;
using caldaZo.pages;

namespace caldaZo.components.views
{
	public class MyAuctionsSessionCell : ViewCell
	{
		/// <summary>
		/// The four filter buttons share one style, with font size 11 on iOS and 12 on other
		/// platforms, and differ only in text and the filter mode their handler passes.
		/// </summary>
		Button winningButton = new Button { Text = "Winning Items", FontSize = Device.RuntimePlatform == Device.iOS ? 11 : 12, FontFamily=Constants.FontFamily, BackgroundColor=Color.White, TextColor = Color.Black, HorizontalOptions = LayoutOptions.Center, WidthRequest=150, BorderColor=Color.Black, BorderWidth=1, CornerRadius=10 };
		Button losingButton = new Button { Text = "Losing Items", FontSize = Device.RuntimePlatform == Device.iOS ? 11 : 12, FontFamily=Constants.FontFamily, BackgroundColor=Color.White, TextColor = Color.Black, HorizontalOptions = LayoutOptions.Center, WidthRequest=150, BorderColor=Color.Black, BorderWidth=1, CornerRadius=10 };

		Button wonButton = new Button { Text = "Won Items", FontSize = Device.RuntimePlatform == Device.iOS ? 11 : 12, FontFamily=Constants.FontFamily, BackgroundColor=Color.White, TextColor = Color.Black, HorizontalOptions = LayoutOptions.Center, WidthRequest=150, BorderColor=Color.Black, BorderWidth=1, CornerRadius=10 };
		Button lostButton = new Button { Text = "Lost Items", FontSize = Device.RuntimePlatform == Device.iOS ? 11 : 12, FontFamily=Constants.FontFamily, BackgroundColor=Color.White, TextColor = Color.Black, HorizontalOptions = LayoutOptions.Center, WidthRequest=150, BorderColor=Color.Black, BorderWidth=1, CornerRadius=10 };

		Label auctionTitleLabel = new Label{ FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, FontFamily=Constants.FontFamily, WidthRequest=300};
		Label datetimeLabel = new Label{ FontSize = 13, HorizontalTextAlignment = TextAlignment.Start, TextColor=Color.LightGray, FontFamily=Constants.FontFamily, WidthRequest=150};

		Button biddingStatusButton = new Button{FontSize=12, CornerRadius=10, TextColor=Color.White, WidthRequest=150, HorizontalOptions=LayoutOptions.End, FontFamily=Constants.FontFamily};
		Label sessionLabel = new Label{ FontSize = 13, HorizontalTextAlignment = TextAlignment.Start, TextColor=Color.FromHex(Constants.Color_Blue), FontFamily=Constants.FontFamily, WidthRequest=150, HorizontalOptions=LayoutOptions.CenterAndExpand};

		/// <summary>
		/// Images load from the bound ImageUrl, are cached for 60 minutes, and a failed load is
		/// retried 3 times with a 500 ms delay between tries.
		/// </summary>
		CachedImage cachedImage = new CachedImage
		{
			WidthRequest=75,
			HeightRequest=75,
			CacheDuration = TimeSpan.FromMinutes(60),
			RetryCount = 3,
			RetryDelay=500,
		};

		/// <summary>
		/// Set once in init and used by every click handler to push the next page.
		/// </summary>
		INavigation navigation;

		public MyAuctionsSessionCell (INavigation navigation)
		{
			init (navigation);
		}

		/// <summary>
		/// The steps run in sequence inside one try, so if an earlier step throws, the later ones
		/// are skipped; for example, a failure in buildUIElements leaves View unset and no click
		/// handlers attached.
		/// </summary>
		void init(INavigation navigation)
		{
			try {
				this.navigation = navigation;
				configBindings();
				buildUIElements();
				configGestures();
			}
			catch(Exception e) {
				App.GoogleAnalytics.SendException(e);
			}
		}

		/// <summary>
		/// The property names are strings resolved against whatever BindingContext the list assigns
		/// to the cell, so they must match that object's property names to show any values.
		/// </summary>
		void configBindings()
		{
			auctionTitleLabel.SetBinding(Label.TextProperty, "AuctionTitle");
			biddingStatusButton.SetBinding(Button.TextProperty, "BiddingStatusLabel");
			biddingStatusButton.SetBinding(Button.BackgroundColorProperty, "BiddingStatusColor");
			datetimeLabel.SetBinding(Label.TextProperty, "BiddingDateTime");
			sessionLabel.SetBinding(Label.TextProperty, "SessionTitle");
			cachedImage.SetBinding(CachedImage.SourceProperty, "ImageUrl");
		}

		void buildUIElements()
		{
			// The cell stacks, top to bottom, the title, a row with the image and its details, two
			// rows of filter buttons and a separator.
			StackLayout viewCellContainer = new StackLayout {
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0, 5, 0, 5)
			};

			viewCellContainer.Children.Add(auctionTitleLabel);

			StackLayout infoLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Children = {
					new StackLayout {
						// The one-unit padding on a light gray background draws a thin border
						// around the image.
						Children = { cachedImage }, BackgroundColor = Color.LightGray, Padding = 1, VerticalOptions = LayoutOptions.Center
					},
					new StackLayout {
						Children = { datetimeLabel, sessionLabel, biddingStatusButton }, Margin = new Thickness(10, 0, 0,0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center
					}
				},
				HorizontalOptions = LayoutOptions.Center
			};

			viewCellContainer.Children.Add (infoLayout);

			viewCellContainer.Children.Add(
				new StackLayout {
					Orientation = StackOrientation.Horizontal,
					Children = { winningButton, losingButton }, HorizontalOptions = LayoutOptions.Center
				}
			);

			viewCellContainer.Children.Add(
				new StackLayout {
					Orientation = StackOrientation.Horizontal,
					Children = { wonButton, lostButton }, 
					HorizontalOptions = LayoutOptions.Center,
					Margin = new Thickness(0,0,0,10)
				}
			);

			viewCellContainer.Children.Add (new Separator (275, 10));
			// Assigning View is what makes this stack the visible content of the cell.
			View = viewCellContainer;
		}

		void configGestures()
		{
			winningButton.Clicked += async (object sender, EventArgs e) => {
				try{
					// With "as", a BindingContext of another type gives null, so reading SessionID
					// throws; the catch below reports it and no page is pushed.
					var auctionSession = BindingContext as AuctionSessionPublicMinimal;
					// Both the session ID and the bidder ID come from the bound object, so the
					// pushed page is limited to this bidder in this session.
					await navigation.PushAsync (new MyItemsPage (MyItemsPage.RegistrantFilterMode.WINNING, auctionSession.SessionID, auctionSession.BidderID));
				}
				catch(Exception ex) {
					App.GoogleAnalytics.SendException(ex);
				}
			};

			losingButton.Clicked += async (object sender, EventArgs e) => {
				try{
					var auctionSession = BindingContext as AuctionSessionPublicMinimal;
					await navigation.PushAsync(new MyItemsPage(MyItemsPage.RegistrantFilterMode.LOSING, auctionSession.SessionID, auctionSession.BidderID));
				}
				catch(Exception ex) {
					App.GoogleAnalytics.SendException(ex);
				}
			};

			wonButton.Clicked += async (object sender, EventArgs e) => {
				try{
					var auctionSession = BindingContext as AuctionSessionPublicMinimal;
					await navigation.PushAsync(new MyItemsPage(MyItemsPage.RegistrantFilterMode.WON, auctionSession.SessionID, auctionSession.BidderID));
				}
				catch(Exception ex) {
					App.GoogleAnalytics.SendException(ex);
				}
			};

			lostButton.Clicked += async (object sender, EventArgs e) => {
				try{
					var auctionSession = BindingContext as AuctionSessionPublicMinimal;
					await navigation.PushAsync(new MyItemsPage(MyItemsPage.RegistrantFilterMode.LOST, auctionSession.SessionID, auctionSession.BidderID));
				}
				catch(Exception ex) {
					App.GoogleAnalytics.SendException(ex);
				}
			};

			// Unlike the filter buttons, this one passes the whole session object to
			// SessionItemListPage rather than its IDs.
			biddingStatusButton.Clicked += async (s, ev) => {
				try {
					var auctionSession = BindingContext as AuctionSessionPublicMinimal;
					await navigation.PushAsync(new SessionItemListPage(auctionSession));
				}
				catch(Exception ex) {
					App.GoogleAnalytics.SendException(ex);
				}
			};
		}
	}
}
