using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using caldaZo.AndroidApp;
using caldaZo.ApiServer;
using caldaZo.Common;
using caldaZo.Stubs;
using Microsoft.AspNetCore.Builder;
using Plugin.Settings;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace caldaZo.Tests
{
    /// <summary>
    /// Starts the API stand-in on a free port and the app through the head's start class, once for
    /// all tests, as a phone user would have it: one app, one server.
    /// </summary>
    public class AppFixture : IDisposable
    {
        public WebApplication Server { get; }
        public Store Store { get; }
        public App App { get; }
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "caldaZo.Tests." + Guid.NewGuid().ToString("N"));

        public AppFixture()
        {
            Directory.CreateDirectory(Folder);
            Server = ApiServerHost.Start("http://127.0.0.1:0");
            Store = ApiServerHost.StoreOf(Server);
            var settings = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
                .Replace(ApiServerHost.DefaultUrl, ApiServerHost.Address(Server));
            File.WriteAllText(Path.Combine(Folder, "appsettings.json"), settings);
            CrossSettings.FilePath = Path.Combine(Folder, "settings.json");

            App = MainActivity.Start(new string[0], Path.Combine(Folder, "appsettings.json"));
            Ui.WaitFor(() => Ui.Current<caldaZo.SessionListPage>() != null);
        }

        public void Dispose()
        {
            Server.StopAsync().Wait();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    /// <summary>
    /// What a test does as a user: waits on the main loop, finds the page shown and its views.
    /// Each test of the app begins with FormsHost.Init(), which makes its thread the main thread:
    /// the app's awaits then come back to the main loop, as on a phone, and not to the context
    /// that xunit runs the test under (which would wait for the app's endless async work).
    /// </summary>
    public static class Ui
    {
        public static MainPage Main => (MainPage)Application.Current.MainPage;

        /// <summary>The page on top of the flyout's detail stack.</summary>
        public static Page Top => Main.Detail is NavigationPage nav ? nav.CurrentPage : Main.Detail;

        public static T Current<T>() where T : Page => Top as T;

        /// <summary>Runs the main loop until the condition holds; fails the test after 15 s.</summary>
        public static void WaitFor(Func<bool> condition, string what = null)
        {
            Assert.True(FormsHost.RunUntil(condition, TimeSpan.FromSeconds(15)), "timed out waiting for " + (what ?? "the app"));
        }

        /// <summary>Runs the main loop for a moment, so what is queued settles.</summary>
        public static void Settle(int milliseconds = 300)
        {
            FormsHost.RunUntil(() => false, TimeSpan.FromMilliseconds(milliseconds));
        }

        /// <summary>Elements below the given one, the contents of list cells included.</summary>
        public static IEnumerable<Element> All(Element root)
        {
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                yield return child;
                foreach (var below in All(child)) yield return below;
            }
            if (root is ListView list)
            {
                foreach (Cell cell in ((ITemplatedItemsView<Cell>)list).TemplatedItems)
                {
                    yield return cell;
                    foreach (var below in All(cell)) yield return below;
                }
            }
        }

        public static IEnumerable<T> All<T>(Element root) => All(root).OfType<T>();

        /// <summary>Every text that a label, span, button or entry shows under the element.</summary>
        public static string Text(Element root) => string.Join("\n", All(root).Select(e => e switch
        {
            Label l => l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text,
            Button b => b.Text,
            Entry en => en.Text,
            _ => null
        }).Where(t => !string.IsNullOrEmpty(t)));

        public static Button Button(Element root, string text) => All<Button>(root).First(b => b.Text == text);

        public static string LastAlert => FormsHost.Alerts.Count == 0 ? null : FormsHost.Alerts[^1].Title + ": " + FormsHost.Alerts[^1].Message;
    }
}
