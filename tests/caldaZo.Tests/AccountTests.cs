/*
 * Tests for signing in and out, password reset, registration, the account page and its change
 * pages, and subscription settings. Each test starts with FormsHost.Init, drives pages by setting
 * Entry text, Switch toggles and menu choices, then checks alert text, toast text in
 * MainActivity.Shown, the Settings values and the fixture's store. Every read or write of
 * app.Store is made under a lock on app.Store.Sync. Accounts a test changes or deletes come from
 * NewUser, so the seeded accounts stay as other tests expect them. Most tests end by signing out
 * or navigating back to the session list, so the next test starts from a known page.
 */
using System;
using System.Linq;
using System.Reflection;
using caldaZo.AndroidApp;
using caldaZo.ApiServer;
using caldaZo.Common;
using caldaZo.Common.components.elements;
using caldaZo.Common.library.logic;
using Location = caldaZo.Common.library.models.Location;
using caldaZo.Common.pages;
using caldaZo.Stubs;
using Xamarin.Forms;
using Xunit;

namespace caldaZo.Tests
{
    /// <summary>
    /// Sign in and out, forgot password, register, the account page and its change pages, and
    /// subscription settings, driven through the menu and the pages' own entries and buttons.
    /// </summary>
    [Collection("app")]
    public class AccountTests
    {
        /// <summary>
        /// Password of every account NewUser creates; tests sign in with it and type it into the
        /// Current Password and Old Password entries.
        /// </summary>
        const string Password = "Pass-Word1";
        /// <summary>
        /// Static, so the count carries across every test in the run; with the store kept in the
        /// shared fixture, this keeps each new username and email distinct.
        /// </summary>
        static int next;
        /// <summary>
        /// Injected by xUnit for the "app" collection, so every test class in that collection
        /// shares this one fixture and its store, and the tests run one after another.
        /// </summary>
        readonly AppFixture app;
        public AccountTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>A fresh account in the store (no bids), so a test may change or delete it.</summary>
        User NewUser()
        {
            // Taking the next ID and adding the user happen under one lock, so no other holder of
            // Sync sees the ID taken but the user missing.
            lock (app.Store.Sync)
            {
                var u = new User { RegistrantID = app.Store.NextRegistrantID(), Username = "tester" + ++next, Password = Password, Email = "tester" + next + "@example.com",
                    FName = "Test", LName = "Er", CellPhone = "416-555-0199", Address = "1 Bay Street", City = "Toronto", ProvinceLocationID = 11, CountryLocationID = 1, PostalCode = "M5J 2N8" };
                // Added straight to the store rather than through the register page, so a test
                // gets a signed-out account it may edit or delete without going through the UI.
                app.Store.Users.Add(u);
                return u;
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when no Entry has that placeholder, so a missing
        /// field fails the test at once.
        /// </summary>
        static Entry EntryOf(Element root, string placeholder) => Ui.All<Entry>(root).First(e => e.Placeholder == placeholder);

        /// <summary>Sets each entry (by placeholder) and taps the button; waits for the alert it shows and returns it.</summary>
        static string Alert(string button, params (string Placeholder, string Text)[] entries)
        {
            // Read once, so every entry and the button are looked up on the same page object.
            var page = Ui.Top;
            foreach (var (p, t) in entries) EntryOf(page, p).Text = t;
            // Counted before the tap, so an alert from an earlier step cannot end the wait: with 3
            // alerts recorded, the wait ends only when there are 4.
            int alerts = FormsHost.Alerts.Count;
            Tap(page, button);
            Ui.WaitFor(() => FormsHost.Alerts.Count > alerts, "an alert after " + button);
            return Ui.LastAlert;
        }

        /// <summary>Taps the button once it is enabled again (pages disable it while they work).</summary>
        static void Tap(Page page, string button)
        {
            // Tests reuse the same button for several attempts in a row, so each tap waits for the
            // button to be enabled again after the previous attempt.
            var b = Ui.Button(page, button);
            Ui.WaitFor(() => b.IsEnabled, button + " enabled");
            b.SendClicked();
        }

        /// <summary>
        /// Skip(from) ignores toasts shown before the action, so the same toast text from an
        /// earlier sign-in in the run cannot satisfy the wait.
        /// </summary>
        static void WaitForToast(int from, string toast) =>
            Ui.WaitFor(() => MainActivity.Shown.Skip(from).Contains("[toast] " + toast), toast);

        /// <summary>
        /// PushAsync's task is not awaited; the wait on the top page is what tells the caller the
        /// push has finished.
        /// </summary>
        static void Push(Page page)
        {
            Ui.Main.Detail.Navigation.PushAsync(page);
            Ui.WaitFor(() => Ui.Top == page);
        }

        void OpenAccountPage()
        {
            // Waits for a First Name entry as well as the page type, so the form's entries exist
            // before a test looks them up.
            Accounts.SelectMenu(typeof(AccountPage));
            Ui.WaitFor(() => Ui.Top is AccountPage && Ui.All<Entry>(Ui.Top).Any(e => e.Placeholder == "First Name"), "the account form");
        }

        /// <summary>
        /// Covers the menu and the stored settings on sign-in and on sign-out.
        /// </summary>
        [Fact]
        public void SignInShowsAccountMenuAndSignOutClearsIt()
        {
            FormsHost.Init();
            Accounts.SignIn("alice", "Alice-Pass1");
            Assert.Contains("Account", App.MasterPageAccountList.Select(i => i.LabelText));
            Assert.DoesNotContain(App.MasterPageAccountList, i => i.TargetType == typeof(RegisterPage));
            // The user ID comes back as the string "1"; the expired-token test relies on the same
            // ID in the store's token map.
            Assert.Equal(("alice", "1", "Alice-Pass1"), (Settings.LoginUsername, Settings.LoginID, Settings.LoginPassword));
            // The token kept in Settings must resolve in the fixture's store to the same user, so
            // it was issued by that server.
            lock (app.Store.Sync) Assert.Equal("alice", app.Store.UserForToken(Settings.AuthToken).Username);

            Accounts.SignOut();
            Assert.Contains(App.MasterPageAccountList, i => i.TargetType == typeof(RegisterPage));
            Assert.DoesNotContain(App.MasterPageAccountList, i => i.TargetType == typeof(AccountPage));
            // Sign-out clears the ID and transfer token but keeps the username, which the sign-in
            // form can offer again.
            Assert.Equal(("", "", "alice"), (Settings.LoginID, Settings.TransferToken, Settings.LoginUsernameStored));
        }

        [Fact]
        public void SignInChecksFieldsRefusesWrongPasswordAndForgetsPasswordWithoutRememberMe()
        {
            FormsHost.Init();
            Accounts.SelectMenu(typeof(SignInPage));
            Ui.WaitFor(() => Ui.Top is SignInPage);
            var page = Ui.Top;
            // Both blank fields are reported in one alert, their messages joined by a newline.
            Assert.Equal("Error: Email is required.\nPassword is required.", Alert("Sign in", ("Email", ""), ("Password", "")));
            Assert.Equal("Invalid: Invalid Username/Password.", Alert("Sign in", ("Email", "alice"), ("Password", "wrong-Pass1")));
            // A refused sign-in leaves no token behind.
            Assert.Equal("", Settings.AuthToken);

            Ui.All<Switch>(page).Single().IsToggled = false; // Remember Me off
            EntryOf(page, "Email").Text = "Bob@Example.com"; // the email signs in too
            EntryOf(page, "Password").Text = "Bob-Pass2";
            // Counted before the tap so WaitForToast looks only at toasts that come after it.
            int toasts = MainActivity.Shown.Count;
            Tap(page, "Sign in");
            WaitForToast(toasts, "Successfully Signed In!");
            // LoginUsername holds the account's username from the server, while
            // LoginUsernameStored keeps the text as typed; with Remember Me off the password is
            // not stored.
            Assert.Equal(("bob", "", "Bob@Example.com"), (Settings.LoginUsername, Settings.LoginPassword, Settings.LoginUsernameStored));
            Accounts.SignOut();
        }

        [Fact]
        public void ExpiredTokenSignsInAgainWithStoredCredentialsOrSignsOutWithoutThem()
        {
            FormsHost.Init();
            // 300 ms lets the token run out within the test; the finally block sets it back to 60
            // * 60 * 1000 = 3,600,000 ms so later tests get long-lived tokens.
            lock (app.Store.Sync) app.Store.TokenLifetimeMS = 300;
            try
            {
                Accounts.SignIn("alice", "Alice-Pass1");
                string first = Settings.AuthToken;
                // Waits until the store no longer resolves the first token, so the app's next
                // check meets an expired token.
                Ui.WaitFor(() => { lock (app.Store.Sync) return app.Store.UserForToken(first) == null; }, "the token to run out");
                Ui.Main.IsPresented = true; // opening the menu checks the sign-in
                Ui.WaitFor(() => Settings.AuthToken != first, "signing in again");
                // The store maps each token to a user ID; 1 is the ID this account got at sign-in.
                lock (app.Store.Sync) Assert.Equal(1, app.Store.Tokens[Settings.AuthToken]); // a new token of alice's
                Assert.Contains(App.MasterPageAccountList, i => i.TargetType == typeof(SignOutPage));
                Ui.Main.IsPresented = false;

                // With no stored password there is nothing to sign in again with, so the next
                // check must end signed out.
                Settings.LoginPassword = ""; // not remembered
                // The renewed token also lasts 300 ms; waiting for its local expiry makes sure the
                // next menu opening checks it.
                Ui.WaitFor(() => Settings.AuthTokenExpires < DateTime.UtcNow);
                Ui.Main.IsPresented = true;
                Ui.WaitFor(() => App.MasterPageAccountList.Any(i => i.TargetType == typeof(SignInPage)), "the signed-out menu");
            }
            finally
            {
                // Restores state even when an assertion fails: normal token lifetime, a closed
                // menu, no stored credentials, a rebuilt menu list and the session list on top.
                lock (app.Store.Sync) app.Store.TokenLifetimeMS = 60 * 60 * 1000;
                Ui.Main.IsPresented = false;
                Settings.ClearLoginCredentials();
                Ui.Main.UpdateMasterDetailList();
                Ui.Main.NavigateTo(typeof(caldaZo.SessionListPage));
            }
        }

        [Fact]
        public void ProviderSignInGoesThroughWebAuthenticatorAndTheTransferToken()
        {
            FormsHost.Init();
            Accounts.SelectMenu(typeof(SignInPage));
            Ui.WaitFor(() => Ui.Top is SignInPage);
            var page = (SignInPage)Ui.Top;
            // Counted before the provider image's tap command runs, so only the answer to this
            // attempt ends the wait.
            int alerts = FormsHost.Alerts.Count;
            var google = Ui.All<Image>(page).First(i => ((FileImageSource)i.Source).File == "social_google.png");
            ((TapGestureRecognizer)google.GestureRecognizers[0]).Command.Execute(null);
            Ui.WaitFor(() => FormsHost.Alerts.Count > alerts, "the sign-in service's answer");
            // No provider sign-in is reachable in this setting, so the attempt must end in an
            // error alert.
            Assert.StartsWith("Error: ", Ui.LastAlert); // no sign-in service on this machine

            // What the sign-in service hands back on success: a transfer token ("t") and the user ID ("u").
            var onAuthCompleted = typeof(SignInPage).GetMethod("OnAuthCompleted", BindingFlags.NonPublic | BindingFlags.Instance);
            // The handler is private, so it is called by reflection with the values a provider
            // hands back: transfer token first, then user ID.
            alerts = FormsHost.Alerts.Count;
            // A transfer token the store never issued must be refused.
            onAuthCompleted.Invoke(page, new object[] { "not-a-token", "2" });
            Ui.WaitFor(() => FormsHost.Alerts.Count > alerts);
            Assert.Equal("Login Failed: Failed to login. Please try again.", Ui.LastAlert);

            string transfer = Guid.NewGuid().ToString("N");
            // Registered under user ID 2, which the assertion below shows to be the bob account.
            lock (app.Store.Sync) app.Store.TransferTokens[transfer] = 2;
            int toasts = MainActivity.Shown.Count;
            onAuthCompleted.Invoke(page, new object[] { transfer, "2" });
            WaitForToast(toasts, "Successfully Signed In!");
            Assert.Equal("bob", Settings.LoginUsername);
            // The server removes a transfer token once it is used, so the same token cannot sign
            // in twice.
            lock (app.Store.Sync) Assert.False(app.Store.TransferTokens.ContainsKey(transfer)); // used once
            Ui.WaitFor(() => App.MasterPageAccountList.Any(i => i.TargetType == typeof(SignOutPage)));
            Accounts.SignOut();
        }

        [Fact]
        public void ForgotPasswordSendsTheReset()
        {
            FormsHost.Init();
            Accounts.SelectMenu(typeof(SignInPage));
            Ui.WaitFor(() => Ui.Top is SignInPage);
            var link = Ui.All<Label>(Ui.Top).First(l => l.Text == "Forgot Password");
            ((TapGestureRecognizer)link.GestureRecognizers[0]).Command.Execute(null);
            Ui.WaitFor(() => Ui.Top is ForgotPasswordPage);

            // The whole success message is compared, so any change to its wording fails this test.
            Assert.Equal("Success: Password reset email sent. Please follow the instructions in the email to reset your password.",
                Alert("Send Password Reset", ("Email", "bob@example.com")));
            // The store records each address it sent a reset to; the last entry must be the one
            // typed.
            lock (app.Store.Sync) Assert.Equal("bob@example.com", app.Store.PasswordResets.Last());
            Ui.Main.NavigateTo(typeof(caldaZo.SessionListPage));
        }

        [Fact]
        public void ForgotPasswordRefusesBlankUnknownAndDisabled()
        {
            FormsHost.Init();
            var user = NewUser();
            // Changed under the lock because the server reads the same user object.
            lock (app.Store.Sync) user.Disabled = true;
            Ui.Main.NavigateTo(typeof(ForgotPasswordPage));
            Ui.WaitFor(() => Ui.Top is ForgotPasswordPage);
            // Whitespace only counts as no address.
            Assert.Equal("Error: You must enter an email address", Alert("Send Password Reset", ("Email", "  ")));
            Assert.Equal("Error: The account associated with this email has been disabled. Please contact us if you think this is a mistake.",
                Alert("Send Password Reset", ("Email", user.Email)));
            // An unknown address must fail, whatever the message after the prefix.
            Assert.StartsWith("Error: ", Alert("Send Password Reset", ("Email", "nobody@example.com")));
            // No reset may be recorded for a disabled account.
            lock (app.Store.Sync) Assert.DoesNotContain(user.Email, app.Store.PasswordResets);
            Ui.Main.NavigateTo(typeof(caldaZo.SessionListPage));
        }

        /// <summary>
        /// Fills the five register entries in this order, then taps Create Account and returns the
        /// alert.
        /// </summary>
        static string Register(string name, string username, string email, string password, string confirm) =>
            Alert("Create Account", ("Full Name", name), ("Username", username), ("Email", email), ("Password", password), ("Confirm Password", confirm));

        void OpenRegisterPage()
        {
            Accounts.SelectMenu(typeof(RegisterPage));
            // Waits for the Username entry, so the form exists before Register sets it.
            Ui.WaitFor(() => Ui.Top is RegisterPage && Ui.All<Entry>(Ui.Top).Any(e => e.Placeholder == "Username"), "the register form");
        }

        [Fact]
        public void RegisterCreatesTheAccountAndSignsIn()
        {
            FormsHost.Init();
            OpenRegisterPage();
            // The full name is split into first and last names on the server side: "Carol Jones"
            // gives FName Carol and LName Jones.
            Assert.StartsWith("Congratulations: ", Register("Carol Jones", "carol.j", "carol@example.com", "Carol-Pass3", "Carol-Pass3"));
            lock (app.Store.Sync)
            {
                var carol = app.Store.FindUser("carol.j");
                Assert.Equal(("Carol", "Jones", "carol@example.com", "Carol-Pass3"), (carol.FName, carol.LName, carol.Email, carol.Password));
            }

            // After registering, the app opens the sign-in page with the new account filled in.
            Ui.WaitFor(() => Ui.Top is SignInPage);
            Assert.Equal("carol.j", EntryOf(Ui.Top, "Email").Text); // filled in from the form
            // Sign in is tapped without typing anything, so the form must already hold the new
            // password too.
            Tap(Ui.Top, "Sign in");
            Ui.WaitFor(() => Ui.Top is caldaZo.SessionListPage && Settings.LoginUsername == "carol.j", "signed in as the new account");
            Ui.WaitFor(() => App.MasterPageAccountList.Any(i => i.TargetType == typeof(SignOutPage)));
            Accounts.SignOut();

            // a full name of three words: the last is the surname
            OpenRegisterPage();
            Assert.StartsWith("Congratulations: ", Register("Mary Ann Lee", "mary.lee", "mary@example.com", "Mary-Pass6", "Mary-Pass6"));
            // "Mary Ann Lee" splits into FName "Mary Ann" and LName "Lee".
            lock (app.Store.Sync) Assert.Equal(("Mary Ann", "Lee"), (app.Store.FindUser("mary.lee").FName, app.Store.FindUser("mary.lee").LName));
            Ui.WaitFor(() => Ui.Top is SignInPage);
            Ui.Main.NavigateTo(typeof(caldaZo.SessionListPage));
        }

        [Fact]
        public void RegisterChecksItsFieldsAndTheServerRefusesBadOrTakenNames()
        {
            FormsHost.Init();
            OpenRegisterPage();
            // These three checks run on the page and come back together; the too-short username
            // "dan" is not reported yet, as only the server checks it.
            Assert.Equal("Error: Full Name must be 2 words separated by a space.\nEmail is required.\nPassword and Confirm Password do not match.",
                Register("Dan", "dan", "", "Dan-Pass4", "Dan-Pass5"));
            // From here every call passes the page's checks and is refused by the server: "dan"
            // has 3 characters, one fewer than the 4 required.
            Assert.Equal("Error: The username you entered is too short. It must 4 characters or more.", Register("Dan Brown", "dan", "dan@example.com", "Dan-Pass4", "Dan-Pass4"));
            Assert.StartsWith("Error: The username you entered is invalid.", Register("Dan Brown", "dan..b", "dan@example.com", "Dan-Pass4", "Dan-Pass4"));
            // "danpass44" is long enough and has digits, but has no uppercase letter.
            Assert.StartsWith("Error: The password you entered is not strong enough.", Register("Dan Brown", "danb", "dan@example.com", "danpass44", "danpass44"));
            // "Dp-4" has 4 characters, below the minimum of 8.
            Assert.Equal("Error: The password you entered is too short. It must 8 characters or more.", Register("Dan Brown", "danb", "dan@example.com", "Dp-4", "Dp-4"));
            // "Alice" clashes with the existing alice account, so usernames are compared without
            // regard to case; the email check below does the same.
            Assert.StartsWith("Error: An account already exists with the username you provided.", Register("Dan Brown", "Alice", "dan@example.com", "Dan-Pass4", "Dan-Pass4"));
            Assert.StartsWith("Error: An account already exists with the email you provided.", Register("Dan Brown", "danb", "ALICE@example.com", "Dan-Pass4", "Dan-Pass4"));
            Assert.StartsWith("Error: The email you entered is invalid.", Register("Dan Brown", "danb", "dan-at-example", "Dan-Pass4", "Dan-Pass4"));
            // None of the refused attempts may have created the account.
            lock (app.Store.Sync) Assert.Null(app.Store.FindUser("danb"));
            Ui.Main.NavigateTo(typeof(caldaZo.SessionListPage));
        }

        [Fact]
        public void AccountPageLoadsAndSavesTheProfileWithCountryAndState()
        {
            FormsHost.Init();
            var user = NewUser();
            Accounts.SignIn(user.Username, Password);
            OpenAccountPage();
            var page = Ui.Top;
            // The form is filled from the account NewUser created.
            Assert.Equal("Test", Ui.All<LabelEntry>(page).First(e => e.LabelText == "First Name").EntryText);
            var country = Ui.All<LabelPicker>(page).First(p => p.LabelText == "Billing Country").Picker;
            var state = Ui.All<LabelPicker>(page).First(p => p.LabelText == "Select a Province/State").Picker;
            Assert.Equal(("Canada", "Ontario"), (((Location)country.SelectedItem).Name, ((Location)state.SelectedItem).Name));

            // Choosing a country refills the state picker with that country's states; for United
            // States only two are offered.
            country.SelectedItem = country.ItemsSource.Cast<Location>().First(l => l.Name == "United States");
            Assert.Equal(new[] { "Michigan", "New York" }, state.ItemsSource.Cast<Location>().Select(l => l.Name));
            state.SelectedItem = state.ItemsSource.Cast<Location>().First(l => l.Name == "New York");
            Ui.All<LabelEntry>(page).First(e => e.LabelText == "Billing City").EntryText = "Albany";
            Ui.All<LabelEntry>(page).First(e => e.LabelText == "Company Name").EntryText = "Er & Sons";
            // Alert with no entries just taps the button.
            Assert.Equal("Success: Successfully Updated!", Alert("Update Profile"));
            // The new choices are saved as country ID 2 and state ID 21, along with the city and
            // company typed.
            lock (app.Store.Sync)
                Assert.Equal((2, 21, "Albany", "Er & Sons"), (user.CountryLocationID.Value, user.ProvinceLocationID.Value, user.City, user.CompanyName));
            // The page reloads after saving, and the new company name must show in it.
            Ui.WaitFor(() => Ui.Text(Ui.Top).Contains("Er & Sons"), "the reloaded profile");

            Ui.All<LabelEntry>(Ui.Top).First(e => e.LabelText == "First Name").EntryText = " ";
            Ui.All<LabelEntry>(Ui.Top).First(e => e.LabelText == "Billing Postal Code").EntryText = "";
            // Both blank fields are reported, each message ending with a newline, including the
            // last one.
            Assert.Equal("Invalid Field(s): First name required.\nBilling postal code required.\n", Alert("Update Profile"));
            // A refused update leaves the stored name as it was.
            lock (app.Store.Sync) Assert.Equal("Test", user.FName);
            Accounts.SignOut();
        }

        [Fact]
        public void ChangeEmailSavesTheNewEmailAndReportsRefusals()
        {
            FormsHost.Init();
            var user = NewUser();
            Accounts.SignIn(user.Username, Password);
            OpenAccountPage();
            Tap(Ui.Top, "Change Email");
            Ui.WaitFor(() => Ui.Top is ChangeEmailPage);
            const string button = "Change Email Address";
            // Both blank fields are reported in one alert; later attempts are refused by the
            // server, one rule each.
            Assert.Equal("Invalid Field(s): 'New Email Address' required.\n'Current Password' required.\n", Alert(button, ("New Email Address", ""), ("Current Password", "")));
            Assert.Equal("Error: Password is invalid", Alert(button, ("New Email Address", "new@example.com"), ("Current Password", "Wrong-Pass1")));
            Assert.Equal("Error: Invalid email address.", Alert(button, ("New Email Address", "new-at-example"), ("Current Password", Password)));
            Assert.Equal("Error: New Email is the same as your Current Email!", Alert(button, ("New Email Address", user.Email), ("Current Password", Password)));
            Assert.Equal("Error: Email address already used by another user.", Alert(button, ("New Email Address", "bob@example.com"), ("Current Password", Password)));

            int toasts = MainActivity.Shown.Count;
            // Built from the unique username, so no other account holds it; the Current Password
            // entry still holds the correct password from the last attempt.
            EntryOf(Ui.Top, "New Email Address").Text = "new" + user.Username + "@example.com";
            Tap(Ui.Top, button);
            WaitForToast(toasts, "Email Changed Successfully! Check your email for the confirmation email.");
            // A successful change returns to the account page.
            Ui.WaitFor(() => Ui.Top is AccountPage);
            lock (app.Store.Sync) Assert.Equal("new" + user.Username + "@example.com", user.Email);
            Accounts.SignOut();
        }

        [Fact]
        public void ChangePasswordSavesTheNewPasswordAndReportsRefusals()
        {
            FormsHost.Init();
            var user = NewUser();
            Accounts.SignIn(user.Username, Password);
            OpenAccountPage();
            Tap(Ui.Top, "Change Password");
            Ui.WaitFor(() => Ui.Top is ChangePasswordPage);
            const string button = "Save New Password";
            // Two page checks fail at once: a blank old password and a confirmation that differs
            // by one digit.
            Assert.Equal("Invalid Field(s): 'Old Password' required.\n'New Password' and 'Confirm New Password' must match.\n",
                Alert(button, ("Old Password", ""), ("New Password", "New-Pass9"), ("Confirm New Password", "New-Pass8")));
            Assert.Equal("Error: Invalid Old Password.", Alert(button, ("Old Password", "Wrong-Pass1"), ("New Password", "New-Pass9"), ("Confirm New Password", "New-Pass9")));
            // "Np-9" has 4 characters, below the 8 required.
            Assert.Equal("Error: New Password must be 8 characters or more.", Alert(button, ("Old Password", Password), ("New Password", "Np-9"), ("Confirm New Password", "Np-9")));
            // "newpass99" has digits and lowercase letters but no uppercase letter.
            Assert.Equal("Error: New Password must contain at least 1 number, 1 Uppercase letter, and 1 Lowercase letter",
                Alert(button, ("Old Password", Password), ("New Password", "newpass99"), ("Confirm New Password", "newpass99")));

            int toasts = MainActivity.Shown.Count;
            // The Old Password entry still holds the correct password from the previous attempt,
            // so only the new pair is set.
            EntryOf(Ui.Top, "New Password").Text = EntryOf(Ui.Top, "Confirm New Password").Text = "New-Pass9";
            Tap(Ui.Top, button);
            WaitForToast(toasts, "Successfully Changed Password!");
            lock (app.Store.Sync) Assert.Equal("New-Pass9", user.Password);
            // Signing in with the new password shows the server accepts it.
            Accounts.SignIn(user.Username, "New-Pass9");
            Accounts.SignOut();
        }

        [Fact]
        public void ChangeUsernameSavesTheNewUsernameAndReportsRefusals()
        {
            FormsHost.Init();
            var user = NewUser();
            Accounts.SignIn(user.Username, Password);
            OpenAccountPage();
            Push(new ChangeUsernamePage()); // nothing in the app opens it: pushed as the account page pushes its other change pages
            const string button = "Save New Username";
            Assert.Equal("Invalid Field(s): 'New Username' required.\n'Current Password' required.\n", Alert(button, ("New Username", ""), ("Current Password", "")));
            // The password is checked before anything else: this name is free, yet the wrong
            // password is what gets reported.
            Assert.Equal("Error: Incorrect Password.", Alert(button, ("New Username", "renamed" + next), ("Current Password", "Wrong-Pass1")));
            Assert.Equal("Error: New Username is same as your Current Username!", Alert(button, ("New Username", user.Username), ("Current Password", Password)));
            Assert.Equal("Error: Username already used by another user.", Alert(button, ("New Username", "Alice"), ("Current Password", Password)));
            // "a!b" is refused for holding a character other than a letter or a digit.
            Assert.Equal("Error: Username must be 3-20 characters, letter and numbers and not vulgar.", Alert(button, ("New Username", "a!b"), ("Current Password", Password)));

            int toasts = MainActivity.Shown.Count;
            // The same name as the attempt refused for its password, so it is still free; the
            // password entry still holds the correct one.
            string renamed = "renamed" + next;
            EntryOf(Ui.Top, "New Username").Text = renamed;
            Tap(Ui.Top, button);
            WaitForToast(toasts, "Successfully Changed Username!");
            Ui.WaitFor(() => Ui.Top is AccountPage);
            lock (app.Store.Sync) Assert.Equal(renamed, user.Username);
            Accounts.SignOut();
        }

        [Fact]
        public void VerifyCellPhoneChecksTheCodeTheServerSent()
        {
            FormsHost.Init();
            var user = NewUser();
            Accounts.SignIn(user.Username, Password);
            OpenAccountPage();
            Tap(Ui.Top, "Verify Cell Phone");
            Ui.WaitFor(() => Ui.Top is VerifyCellPhonePage);
            var page = Ui.Top;
            Assert.Equal("Error: Cell Phone Required.", Alert("Send Code", ("Your Cell Phone Number", "")));
            // A number this short fails when the server tries to send the code.
            Assert.StartsWith("Error: Failed to send the verification code", Alert("Send Code", ("Your Cell Phone Number", "555-01")));
            // The code entry's container stays hidden until a code has been sent.
            Assert.False(((View)EntryOf(page, "Verification Code").Parent).IsVisible);

            EntryOf(page, "Your Cell Phone Number").Text = "+1 416 555 0123";
            Tap(page, "Send Code");
            Ui.WaitFor(() => ((View)EntryOf(page, "Verification Code").Parent).IsVisible, "the code entry");
            string code;
            // The code is read from the store, as the server saved it on the user.
            lock (app.Store.Sync) code = user.CellPhoneCode;
            Assert.Equal("Error: Verification Code required", Alert("Verify Code", ("Verification Code", " ")));
            // Picks a code sure to differ: if the real code is 000000 the test sends 000001,
            // otherwise 000000.
            Assert.StartsWith("Error: Verification Code did not match.", Alert("Verify Code", ("Verification Code", code == "000000" ? "000001" : "000000")));

            EntryOf(page, "Verification Code").Text = code;
            Tap(page, "Verify Code");
            Ui.WaitFor(() => Ui.All<Label>(page).Any(l => l.Text == "Cell Phone Verified!" && l.IsVisible), "Cell Phone Verified!");
            // Verifying also saves the number in the form it was typed.
            lock (app.Store.Sync) Assert.Equal((true, "+1 416 555 0123"), (user.CellPhoneVerified, user.CellPhone));

            Tap(page, "Go Back");
            Ui.WaitFor(() => Ui.Top is AccountPage && Ui.Text(Ui.Top).Contains("Verified"), "the account page showing Verified");
            Accounts.SignOut();
        }

        [Fact]
        public void DeleteAccountRemovesItAfterVerification()
        {
            FormsHost.Init();
            var user = NewUser();
            Accounts.SignIn(user.Username, Password);
            OpenAccountPage();
            Tap(Ui.Top, "Delete Account");
            Ui.WaitFor(() => Ui.Top is DeleteAccountPage && Ui.All<Entry>(Ui.Top).Any(), "the delete form");
            const string text = "Confirm delete, please type: delete my account.";
            // The text with its trailing period is refused; "Delete My Account" below and "delete
            // my account" in the next test both pass, so letter case does not matter but the
            // period does.
            Assert.StartsWith("Invalid Field(s): Verification text does not match", Alert("Delete Account", (text, "delete my account.")));

            int toasts = MainActivity.Shown.Count;
            EntryOf(Ui.Top, text).Text = "Delete My Account";
            Tap(Ui.Top, "Delete Account");
            WaitForToast(toasts, "Successfully Deleted Account!");
            // Deleting signs the user out and returns to the session list with the signed-out
            // menu.
            Ui.WaitFor(() => Ui.Top is caldaZo.SessionListPage && App.MasterPageAccountList.Any(i => i.TargetType == typeof(SignInPage)), "the signed-out session list");
            lock (app.Store.Sync) Assert.Null(app.Store.FindUser(user.Username));

            Accounts.SelectMenu(typeof(SignInPage));
            Ui.WaitFor(() => Ui.Top is SignInPage);
            // The deleted account can no longer sign in.
            Assert.Equal("Invalid: Invalid Username/Password.", Alert("Sign in", ("Email", user.Username), ("Password", Password)));
            Ui.Main.NavigateTo(typeof(caldaZo.SessionListPage));
        }

        [Fact]
        public void DeleteAccountRefusesAStaleCodeAndAccountsWithBidsInProgress()
        {
            FormsHost.Init();
            Accounts.SignIn("alice", "Alice-Pass1");
            OpenAccountPage();
            Tap(Ui.Top, "Delete Account");
            Ui.WaitFor(() => Ui.Top is DeleteAccountPage && Ui.All<Entry>(Ui.Top).Any(), "the delete form");
            const string text = "Confirm delete, please type: delete my account.";
            // This seeded account has bids in progress, so the server refuses to delete it even
            // though the typed text passes.
            Assert.StartsWith("Error: Account cannot be deleted at this time", Alert("Delete Account", (text, "delete my account")));

            // Replacing the stored code means the one the page loaded no longer matches on the
            // server.
            lock (app.Store.Sync) app.Store.FindUser("alice").DeleteCode = "issued-again"; // the page's code no longer holds
            Assert.Equal("Error: Verification code not-valid/expired, please refresh and try again.", Alert("Delete Account", (text, "delete my account")));
            // Neither refusal may have removed the account.
            lock (app.Store.Sync) Assert.NotNull(app.Store.FindUser("alice"));
            Accounts.SignOut();
        }

        /// <summary>
        /// Finds the Switch whose parent layout also holds a Label with this text; the cast assumes
        /// that parent is a Layout&lt;View&gt;.
        /// </summary>
        static Switch SwitchOf(Page page, string label) =>
            Ui.All<Switch>(page).First(s => ((Layout<View>)s.Parent).Children.OfType<Label>().Any(l => l.Text == label));

        [Fact]
        public void SubscriptionSettingsLoadAndSave()
        {
            FormsHost.Init();
            var user = NewUser();
            Accounts.SignIn(user.Username, Password);
            Accounts.SelectMenu(typeof(SubscriptionSettingsPage));
            Ui.WaitFor(() => Ui.Top is SubscriptionSettingsPage && Ui.All<Switch>(Ui.Top).Any(), "the settings");
            var page = Ui.Top;
            // A new account starts with the newsletter off.
            Assert.False(SwitchOf(page, "Email me the Weekly Newsletter").IsToggled);
            SwitchOf(page, "Email me the Weekly Newsletter").IsToggled = true;
            SwitchOf(page, "Send me push notifications when my auctions go live").IsToggled = true;
            Assert.Equal("Success: Successfully Updated!", Alert("Save Settings"));
            // Only the two switches turned on change; mass email stays false.
            lock (app.Store.Sync)
                Assert.Equal((true, true, false), (user.Subscriptions.EnableNewsletter.Value, user.Subscriptions.EnableAuctionSessionPushNotificationReminder.Value, user.Subscriptions.EnableMassEmail.Value));

            Accounts.SelectMenu(typeof(SubscriptionSettingsPage));
            // Requires a new page object, so the settings shown are loaded again rather than left
            // on the old page.
            Ui.WaitFor(() => Ui.Top != page && Ui.Top is SubscriptionSettingsPage && Ui.All<Switch>(Ui.Top).Any(), "the settings again");
            Assert.True(SwitchOf(Ui.Top, "Email me the Weekly Newsletter").IsToggled);
            Accounts.SignOut();
        }

        [Fact]
        public void FirstSignInTurnsPushAlertsOnOnlyOnce()
        {
            FormsHost.Init();
            var first = NewUser();
            var second = NewUser();
            // Marks the next sign-in as the first one on this device.
            Settings.IsFirstLaunch = "yes";
            Accounts.SignIn(first.Username, Password);
            // The first sign-in uses up the flag, so the second sign-in below runs as a later one.
            Assert.Equal("no", Settings.IsFirstLaunch);
            Accounts.SignIn(second.Username, Password);
            lock (app.Store.Sync)
            {
                // The first account gets outbid and item alerts turned on, while the session
                // reminder stays unset; the second account gets none of this.
                Assert.Equal((true, true, null), (first.Subscriptions.EnableOutbidPushNotification, first.Subscriptions.EnableItemSubscriptionPushNotification, first.Subscriptions.EnableAuctionSessionPushNotificationReminder));
                Assert.Null(second.Subscriptions.EnableOutbidPushNotification);
            }
            Accounts.SelectMenu(typeof(SubscriptionSettingsPage));
            Ui.WaitFor(() => Ui.Top is SubscriptionSettingsPage && Ui.All<Switch>(Ui.Top).Any(), "the settings");
            // The page now shows the second, signed-in account, whose unset outbid setting shows
            // as off.
            Assert.False(SwitchOf(Ui.Top, "Send me push notifications when I am outbid").IsToggled);
            Accounts.SignOut();
        }
    }
}
