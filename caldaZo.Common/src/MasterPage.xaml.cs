/*
 * Builds the flyout menu from three list views over the shared App menu lists. Each list sits
 * under a bold heading, below a logo, inside one scroll view. MainPage subscribes to the public
 * list view fields and replaces this page whenever the account list changes. Each time the menu
 * appears, it asks the root MainPage to bring the account rows in line with the login state.
 */
using Plugin.Share;
using Xamarin.Essentials;
using Xamarin.Forms;
using caldaZo.Common.pages;
using caldaZo.Common.pages.account;

namespace caldaZo.Common
{
    public partial class MasterPage : ContentPage
    {
        /// <summary>
        /// Public fields so MainPage can attach its ItemSelected handler to each list.
        /// </summary>
        public ListView GeneralListView;
        public ListView AccountListView;
        public ListView AboutListView;

        public MasterPage()
        {
            // Each list is sized to show all its rows (row height × count + 10), so the
            // surrounding ScrollView does the scrolling rather than the lists. Example: 3 rows
            // give 130.
            GeneralListView = new ListView { ItemTemplate = MasterListDataTemplate, ItemsSource = App.MasterPageAuctionList, SeparatorVisibility = SeparatorVisibility.None, VerticalOptions = LayoutOptions.Start, RowHeight = MasterPage.MenuRowHeight, HeightRequest = MasterPage.MenuRowHeight * App.MasterPageAuctionList.Count + 10 };
            AccountListView = new ListView { ItemTemplate = MasterListDataTemplate, ItemsSource = App.MasterPageAccountList, SeparatorVisibility = SeparatorVisibility.None, VerticalOptions = LayoutOptions.Start, RowHeight = MasterPage.MenuRowHeight, HeightRequest = MasterPage.MenuRowHeight * App.MasterPageAccountList.Count + 10 };
            AboutListView = new ListView { ItemTemplate = MasterListDataTemplate, ItemsSource = App.MasterPageAboutList, SeparatorVisibility = SeparatorVisibility.None, VerticalOptions = LayoutOptions.Start, RowHeight = MasterPage.MenuRowHeight, HeightRequest = MasterPage.MenuRowHeight * App.MasterPageAboutList.Count + 10 };

            InitializeComponent();
            IconImageSource = "hamburger.png";
            Title = "Menu";
            Padding = new Thickness(0, 5, 0, 0);

            Image image = new Image{ Source = "AppMenu.png", VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, HeightRequest = 110, Margin = new Thickness(10, 0, 0, 0) };
            // From top to bottom: logo, General, auction list, Account Settings, account list,
            // About, about list. On iOS it gets an extra 15 units of top margin.
            ScrollView scrollView = new ScrollView{ Content = new StackLayout{ Children = { image, new Label{Text = "General", FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14, Margin = new Thickness(10, 0), TextColor = Color.Black}, GeneralListView, new Label {Text = "Account Settings", FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14, Margin = new Thickness(10, 0), TextColor = Color.Black}, AccountListView, new Label {Text = "About", FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14, Margin = new Thickness(10, 0), TextColor = Color.Black}, AboutListView }}, Margin = Device.RuntimePlatform == "iOS" ? new Thickness(0, 15, 0, 0) : 0 };
            Content = scrollView;
        }

        /// <summary>
        /// Shared with MainPage, which uses it to resize the account list after changing it.
        /// Changing it alters both the row height and every computed list height.
        /// </summary>
        public static int MenuRowHeight = 40;

        /// <summary>
        /// One static template serves all three lists. Each row gets a new grid with a 30-unit icon
        /// column and a label filling the rest, bound to the item's IconSource, LabelText and
        /// FontSize.
        /// </summary>
        public static DataTemplate MasterListDataTemplate = new DataTemplate(() =>
        {
            Grid grid = new Grid { Padding = new Thickness(5, 10) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            Image image = new Image();
            image.SetBinding(Image.SourceProperty, "IconSource");
            Label label = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
            };
            label.SetBinding(Label.TextProperty, "LabelText");
            label.SetBinding(Label.FontSizeProperty, "FontSize");
            grid.Children.Add(image);
            // The label goes in column 1, row 0; the image stays in the default cell, column 0.
            grid.Children.Add(label, 1, 0);

            return new ViewCell { View = grid };
        });

        protected override void OnAppearing()
        {
            // The cast assumes the app's root page is a MainPage.
            base.OnAppearing();
            ((MainPage)Application.Current.MainPage).UpdateMasterDetailList();
        }
    }
}
