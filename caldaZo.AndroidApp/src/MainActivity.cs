// The head's start class. On a phone, MainActivity calls Forms.Init and LoadApplication(new App());
// here it installs the Forms host stand-in from stubs/, registers the head's own services, reads
// the head's settings file, starts the app (with the deep link from the command line) and runs
// the main loop until stdin closes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using caldaZo.Common;
using caldaZo.Common.components.interfaces;
using caldaZo.Common.library.models;
using caldaZo.Stubs;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace caldaZo.AndroidApp
{
    public class MainActivity
    {
        /// <summary>
        /// Toasts, opened browser links and analytics events, as the console shows them.
        /// </summary>
        public static readonly List<string> Shown = new List<string>();

        public static void Main(string[] args)
        {
            Start(args);
            bool stdinOpen = true;
            new Thread(() => { while (Console.In.ReadLine() != null) { } stdinOpen = false; }) { IsBackground = true }.Start();
            FormsHost.RunMainLoop(() => stdinOpen);
        }

        /// <summary>
        /// args: [sessionID] [itemID], the deep link. settingsFile: the head's settings file.
        /// </summary>
        public static App Start(string[] args, string settingsFile = null)
        {
            FormsHost.Init();
            DependencyService.Register<IMessage, Toast>();
            DependencyService.Register<INativeBrowserService, NativeBrowser>();
            DependencyService.Register<IFirebaseAnalytics, Analytics>();
            DependencyService.Register<IKeyboardHelper, KeyboardHelper>();

            App.ApplicationSetting = JsonConvert.DeserializeObject<AppSettings>(
                File.ReadAllText(settingsFile ?? Path.Combine(AppContext.BaseDirectory, "appsettings.json")));

            var app = new App(args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? int.Parse(args[1]) : 0);
            app.PageAppearing += (sender, page) =>
            {
                if (!(page is NavigationPage || page is FlyoutPage)) Console.WriteLine($"[page] {page.GetType().Name} {page.Title}");
            };
            FormsHost.Attach(app);
            app.SendStart();
            return app;
        }

        static void Show(string line)
        {
            Shown.Add(line);
            Console.WriteLine(line);
        }

        class Toast : IMessage
        {
            public void LongAlert(string message) => Show("[toast] " + message);
            public void ShortAlert(string message) => Show("[toast] " + message);
        }

        class NativeBrowser : INativeBrowserService
        {
            public void LaunchNativeEmbeddedBrowser(string url) => Show("[browser] " + url);
        }

        class Analytics : IFirebaseAnalytics
        {
            public void SendEvent(string eventId, IDictionary<string, string> parameters) =>
                Show("[analytics] " + eventId + (parameters == null ? "" : " " + JsonConvert.SerializeObject(parameters)));
            public void SendException(Exception exception) => Show("[analytics] exception " + exception.Message);
        }

        class KeyboardHelper : IKeyboardHelper
        {
            public void HideKeyboard() { }
        }
    }
}
