// Stand-in for Refractored.XamForms.PullToRefresh.PullToRefreshLayout (the PullToRefresh package,
// not served here): a layout around scrolling content that the user pulls down to refresh. On a
// phone its renderer shows the spinner while IsRefreshing and runs RefreshCommand on a pull;
// nothing renders here.
using System.Windows.Input;
using Xamarin.Forms;

namespace Refractored.XamForms.PullToRefresh
{
    public class PullToRefreshLayout : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(PullToRefreshLayout), false, BindingMode.TwoWay);

        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(PullToRefreshLayout), null);

        /// <summary>
        /// Whether the refresh spinner shows.
        /// </summary>
        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        /// <summary>
        /// Run when the user pulls the content down.
        /// </summary>
        public ICommand RefreshCommand
        {
            get { return (ICommand)GetValue(RefreshCommandProperty); }
            set { SetValue(RefreshCommandProperty, value); }
        }
    }
}
