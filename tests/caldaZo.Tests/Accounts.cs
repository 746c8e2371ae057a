using System.Linq;
using caldaZo.AndroidApp;
using caldaZo.Common;
using caldaZo.Common.library.logic;
using caldaZo.Common.pages;
using caldaZo.Stubs;
using Xamarin.Forms;
using Xunit;

namespace caldaZo.Tests
{
    /// <summary>
    /// Signing in and out as a user does: through the menu's entries and the sign-in form.
    /// </summary>
    public static class Accounts
    {
        /// <summary>Picks a menu entry of the Account Settings list, as a tap on it does.</summary>
        public static void SelectMenu(System.Type target)
        {
            var item = App.MasterPageAccountList.First(i => i.TargetType == target);
            App.MasterPage.AccountListView.SelectedItem = item;
        }

        /// <summary>
        /// Menu Sign In, fills in the form (remember me on), taps Sign in and waits until the
        /// page has closed with the "Successfully Signed In!" toast. Signs out first when signed in.
        /// </summary>
        public static void SignIn(string user, string password)
        {
            if (App.MasterPageAccountList.Any(i => i.TargetType == typeof(SignOutPage))) SignOut();
            SelectMenu(typeof(SignInPage));
            Ui.WaitFor(() => Ui.Top is SignInPage, "the sign-in page");
            var page = Ui.Top;
            Ui.All<Entry>(page).First(e => e.Placeholder == "Email").Text = user;
            Ui.All<Entry>(page).First(e => e.Placeholder == "Password").Text = password;
            int toasts = MainActivity.Shown.Count, alerts = FormsHost.Alerts.Count;
            Ui.Button(page, "Sign in").SendClicked();
            Ui.WaitFor(() => FormsHost.Alerts.Count > alerts || (Ui.Top != page && MainActivity.Shown.Skip(toasts).Contains("[toast] Successfully Signed In!")), "signing in as " + user);
            Assert.True(FormsHost.Alerts.Count == alerts, "sign-in refused: " + Ui.LastAlert);
            Ui.WaitFor(() => App.MasterPageAccountList.Any(i => i.TargetType == typeof(SignOutPage)), "the signed-in menu");
        }

        /// <summary>Menu Sign Out; waits until the signed-out menu and a fresh session list show.</summary>
        public static void SignOut()
        {
            SelectMenu(typeof(SignOutPage));
            Ui.WaitFor(() => string.IsNullOrEmpty(Settings.AuthToken)
                && App.MasterPageAccountList.Any(i => i.TargetType == typeof(SignInPage))
                && Ui.Top is caldaZo.SessionListPage, "signing out");
        }
    }
}
