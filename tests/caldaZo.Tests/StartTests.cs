/*
 * Checks the app's start: the menu and the first upcoming session, an unsupported version that
 * shows an error view until Retry succeeds, and the upcoming-maintenance banner. The version facts
 * change the shared store's Version settings and clear App.VersionChecked, so the next navigation
 * to the session list checks again. Each restores both in finally, so the shared fixture is left
 * as the other facts expect.
 */
using System.Linq;
using caldaZo.Common;
using caldaZo.Common.components.views;
using caldaZo.Common.pages;
using caldaZo.Stubs;
using Xamarin.Forms;
using Xunit;

namespace caldaZo.Tests
{
    /// <summary>
    /// The class shares AppFixture with the other "app" collection classes, and xUnit runs a
    /// collection's tests one at a time.
    /// </summary>
    [Collection("app")]
    public class StartTests
    {
        readonly AppFixture app;
        public StartTests(AppFixture app) { this.app = app; }

        [Fact]
        public void StartShowsMenuAndUpcomingSessions()
        {
            FormsHost.Init();
            Assert.Contains("Upcoming Auctions", App.MasterPageAuctionList.Select(i => i.LabelText));
            Assert.Contains(App.MasterPageAccountList, i => i.TargetType == typeof(SignInPage));
            string upcoming;
            // The first session that is not concluded is the one the list is expected to show.
            lock (app.Store.Sync) upcoming = app.Store.Sessions.First(s => !app.Store.IsConcluded(s)).Title;
            Ui.WaitFor(() => Ui.Text(Ui.Top).Contains(upcoming), upcoming);
        }

        [Fact]
        public void UnsupportedVersionShowsErrorViewUntilRetryIsSupported()
        {
            FormsHost.Init();
            // A minimum version of 99.0 fails the check, so the list page shows the error view.
            lock (app.Store.Sync) app.Store.Version.MinimumVersion = "99.0";
            try
            {
                App.VersionChecked = false; // as on a fresh start
                Ui.Main.NavigateTo(typeof(caldaZo.SessionListPage));
                Ui.WaitFor(() => Ui.Top is ContentPage p && p.Content is ErrorView, "the error view");

                // Lowering the minimum before Retry lets the repeated check pass.
                lock (app.Store.Sync) app.Store.Version.MinimumVersion = "2.0";
                Ui.Button(Ui.Top, "Retry").SendClicked();
                Ui.WaitFor(() => App.VersionChecked && !(((ContentPage)Ui.Top).Content is ErrorView), "the session list after Retry");
            }
            finally
            {
                lock (app.Store.Sync) app.Store.Version.MinimumVersion = "2.0";
                // VersionChecked is left true, as after a passed check.
                App.VersionChecked = true;
            }
        }

        [Fact]
        public void UpcomingMaintenanceShowsTheBanner()
        {
            FormsHost.Init();
            lock (app.Store.Sync) app.Store.Version.Maintenance.UpComming = true;
            try
            {
                App.VersionChecked = false; // as on a fresh start
                Ui.Main.NavigateTo(typeof(caldaZo.SessionListPage));
                Ui.WaitFor(() => App.MaintenanceMode.UpComming && Ui.Text(Ui.Top).Contains("Upcoming Maintenance: "), "the maintenance banner");
            }
            finally
            {
                lock (app.Store.Sync) app.Store.Version.Maintenance.UpComming = false;
                // Clearing VersionChecked and navigating again reruns the check with maintenance
                // off, so MaintenanceMode stops reporting upcoming maintenance for later facts.
                App.VersionChecked = false;
                Ui.Main.NavigateTo(typeof(caldaZo.SessionListPage));
                Ui.WaitFor(() => App.VersionChecked && !App.MaintenanceMode.UpComming, "the check without maintenance");
            }
        }
    }
}
