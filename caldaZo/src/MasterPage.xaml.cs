/*
 * Builds the side menu: a logo above three titled lists, General, Account Settings and About,
 * inside one scroll view. Each list shows a shared list kept on App, using one row template bound
 * to MasterPageItem's LabelText, IconSource and FontSize. Lists are sized to fit every row so the
 * outer scroll view scrolls them together. MainPage attaches its selection handler to these lists
 * and replaces the whole page when the account list changes.
 */
using caldaZo.components.services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace caldaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : ContentPage
    {
        /// <summary>
        /// Public so MainPage can attach ItemSelected handlers and resize the account list.
        /// </summary>
        public ListView GeneralListView;
        public ListView AccountListView;
        public ListView AboutListView;

        /// <summary>
        /// Shared with MainPage, which uses it to recompute the account list's height.
        /// </summary>
        public static int MenuRowHeight = 40;

        /// <summary>
        /// Each row is a two-column grid: a fixed 30-unit icon column and a label filling the rest;
        /// the icon, added without a position, lands in column 0.
        /// </summary>
        public static DataTemplate MasterListDataTemplate = new DataTemplate(() =>
        {
            Grid grid = new Grid { Padding = new Thickness(5, 10) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Image icon = new Image();
            icon.SetBinding(Image.SourceProperty, "IconSource");

            Label label = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black
            };
            label.SetBinding(Label.TextProperty, "LabelText");
            label.SetBinding(Label.FontSizeProperty, "FontSize");

            grid.Children.Add(icon);
            grid.Children.Add(label, 1, 0);

            return new ViewCell { View = grid };
        });

        public MasterPage()
        {
            // HeightRequest is rows × 40 + 10, so three items give 130. It is set once here; only
            // the account list's height is later recomputed by MainPage.
            GeneralListView = new ListView
            {
                ItemTemplate = MasterListDataTemplate,
                ItemsSource = App.MasterPageAuctionList,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.Start,
                RowHeight = MenuRowHeight,
                HeightRequest = MenuRowHeight * App.MasterPageAuctionList.Count + 10
            };

            AccountListView = new ListView
            {
                ItemTemplate = MasterListDataTemplate,
                ItemsSource = App.MasterPageAccountList,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.Start,
                RowHeight = MenuRowHeight,
                HeightRequest = MenuRowHeight * App.MasterPageAccountList.Count + 10
            };

            AboutListView = new ListView
            {
                ItemTemplate = MasterListDataTemplate,
                ItemsSource = App.MasterPageAboutList,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.Start,
                RowHeight = MenuRowHeight,
                HeightRequest = MenuRowHeight * App.MasterPageAboutList.Count + 10
            };

            InitializeComponent();

            // The hamburger icon and title are what the menu toggle shows.
            this.IconImageSource = "hamburger.png";
            this.Title = "Menu";
            Padding = new Thickness(0, 5, 0, 0);
            Image image = new Image
            {
                Source = "menuLogo.png",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 110,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // iOS gets a 15-unit top margin; other platforms get none.
            ScrollView scrollView = new ScrollView
            {
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 15, 0, 0) : new Thickness(0),
                Content = new StackLayout
                {
                    Children =
                    {
                        image,
                        new Label {Text = "General", FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, Margin = new Thickness(10,0), TextColor = Color.Black},
                        GeneralListView,
                        new Label {Text = "Account Settings", FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, Margin = new Thickness(10,0), TextColor = Color.Black},
                        AccountListView,
                        new Label {Text = "About", FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14, Margin = new Thickness(10,0), TextColor = Color.Black},
                        AboutListView
                    }
                }
            };
            Content = scrollView;
        }

        protected override void OnAppearing()
        {
            // Each time the menu appears it asks MainPage to refresh the account section, which
            // may replace this page with a new one.
            base.OnAppearing();
            ((MainPage)Application.Current.MainPage).UpdateMasterDetailList();
        }
    }


    /// <summary>
    /// One menu row. When TargetType is set it picks the page to open; when it is null, IsWebLink
    /// makes the row open the branded website.
    /// </summary>
    public class MasterPageItem
    {
        public string LabelText { get; set; }

        public string IconSource { get; set; }

        /// <summary>
        /// Defaults to 14; rows built in MainPage use 13 on iOS.
        /// </summary>
        public int FontSize { get; set; } = 14;

        public System.Type TargetType { get; set; }

        /// <summary>
        /// Copied into App.IsCurrent when a session list row is chosen.
        /// </summary>
        public bool IsCurrent { get; set; }

        public bool IsWebLink { get; set; }
    }
}
