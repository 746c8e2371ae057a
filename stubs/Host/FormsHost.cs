// Stand-in for the Android platform of Xamarin.Forms (what Forms.Init and LoadApplication do in a
// phone's MainActivity): installs the platform services, marks each element as it joins the app
// as platform-enabled, tells pages when they appear and disappear, shows alerts (printed to the
// console and answered), and runs the main loop. Nothing renders.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace caldaZo.Stubs
{
    /// <summary>
    /// An alert the app showed, with the answer it was given.
    /// </summary>
    public class ShownAlert
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Accept { get; set; }
        public string Cancel { get; set; }
        /// <summary>
        /// "True" (accept) or "False" (cancel).
        /// </summary>
        public string Answer { get; set; }
    }

    /// <summary>
    /// The headless Forms host. The head calls <see cref="Init"/> before creating the app,
    /// <see cref="Attach"/> with the app, and then <see cref="RunMainLoop"/>; tests use
    /// <see cref="RunUntil"/> to process queued main-thread work.
    /// </summary>
    public static class FormsHost
    {
        private static readonly object subscriber = new object();
        private static readonly ConditionalWeakTable<Page, object> hooked = new ConditionalWeakTable<Page, object>();
        private static bool initialized;

        /// <summary>
        /// Answers for the next alerts (true: accept, false: cancel). Without one, an alert is
        /// answered with accept, or with cancel when it has only a cancel button.
        /// </summary>
        public static Queue<bool> NextAlertAnswer { get; } = new Queue<bool>();

        /// <summary>
        /// Every alert shown so far, oldest first.
        /// </summary>
        public static List<ShownAlert> Alerts { get; } = new List<ShownAlert>();

        /// <summary>
        /// Set when Xamarin.Forms asks the platform to quit; ends <see cref="RunMainLoop"/>.
        /// </summary>
        public static bool QuitRequested { get; set; }

        /// <summary>
        /// Installs the platform services and makes the calling thread the main thread (its
        /// SynchronizationContext posts onto the main loop). Call it before creating the app; a
        /// second call only makes its calling thread the main thread.
        /// </summary>
        public static void Init()
        {
            SynchronizationContext.SetSynchronizationContext(MainThreadQueue.Context);

            if (initialized)
            {
                return;
            }
            initialized = true;

            Device.PlatformServices = new HeadlessPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResourcesProvider>();

            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (sender, args) => showAlert(args));
        }

        /// <summary>
        /// Loads the app into the host, as LoadApplication does on a phone: marks every element of
        /// the app, and each one that joins later, as platform-enabled, and shows the main page
        /// (it appears on the main loop). The head sends the app's start itself.
        /// </summary>
        public static void Attach(Application app)
        {
            app.DescendantAdded += (sender, e) => enable(e.Element);
            app.DescendantRemoved += (sender, e) => disappear(e.Element as Page);
            app.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    disappear(app.MainPage);
                }
            };
            app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    showMainPage(app);
                }
            };

            showMainPage(app);
        }

        /// <summary>
        /// Processes main-thread work until <paramref name="condition"/> holds (checked after each
        /// round of work) or the timeout passes. Returns whether the condition held.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                MainThreadQueue.RunPending();
                if (condition())
                {
                    return true;
                }

                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                {
                    return false;
                }
                MainThreadQueue.WaitForWork(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
            }
        }

        /// <summary>
        /// The main loop: runs main-thread work as it arrives while <paramref name="keepRunning"/>
        /// returns true (checked at least every 50 ms) and the app has not asked to quit.
        /// </summary>
        public static void RunMainLoop(Func<bool> keepRunning)
        {
            SynchronizationContext.SetSynchronizationContext(MainThreadQueue.Context);
            while (!QuitRequested && keepRunning())
            {
                MainThreadQueue.RunPending();
                MainThreadQueue.WaitForWork(TimeSpan.FromMilliseconds(50));
            }
        }

        /// <summary>
        /// The main page does not arrive as a descendant of the app, so it and what it holds are
        /// enabled here.
        /// </summary>
        private static void showMainPage(Application app)
        {
            if (app.MainPage != null)
            {
                enable(app.MainPage);
                foreach (var element in app.MainPage.Descendants())
                {
                    enable(element);
                }
                appear(app.MainPage);
            }
        }

        private static void enable(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }

            if (element is Page page)
            {
                if (hooked.TryGetValue(page, out _))
                {
                    return;
                }
                hooked.Add(page, null);
            }

            if (element is NavigationPage navigation)
            {
                hookNavigation(navigation);
            }
            else if (element is FlyoutPage flyout)
            {
                hookFlyout(flyout);
            }
        }

        /// <summary>
        /// On a phone the navigation renderer shows the pushed page and hides the one under it.
        /// </summary>
        private static void hookNavigation(NavigationPage navigation)
        {
            navigation.Pushed += (sender, e) =>
            {
                var stack = navigation.Navigation.NavigationStack;
                if (stack.Count > 1)
                {
                    disappear(stack[stack.Count - 2]);
                }
                appear(e.Page);
            };
            navigation.Popped += (sender, e) =>
            {
                disappear(e.Page);
                appear(navigation.CurrentPage);
            };
            navigation.PoppedToRoot += (sender, e) =>
            {
                appear(navigation.CurrentPage);
            };
        }

        /// <summary>
        /// On a phone the flyout renderer shows the new detail page in place of the old one.
        /// </summary>
        private static void hookFlyout(FlyoutPage flyout)
        {
            Page oldDetail = flyout.Detail;
            flyout.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == nameof(FlyoutPage.Detail))
                {
                    oldDetail = flyout.Detail;
                }
            };
            flyout.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(FlyoutPage.Detail) && flyout.Detail != oldDetail)
                {
                    disappear(oldDetail);
                    appear(flyout.Detail);
                }
            };
        }

        /// <summary>
        /// Queues the page's appearing, as a phone does once the page is on screen: it appears
        /// if it is still shown when the main loop gets to it. A navigation page passes it on to
        /// its current page itself; a flyout page's menu and detail are on screen with it.
        /// </summary>
        private static void appear(Page page)
        {
            if (page != null)
            {
                MainThreadQueue.Enqueue(() =>
                {
                    if (isShown(page))
                    {
                        page.SendAppearing();
                    }
                });
                if (page is FlyoutPage flyout)
                {
                    appear(flyout.Flyout);
                    appear(flyout.Detail);
                }
            }
        }

        /// <summary>
        /// Whether the page is in the app and not under another page of a navigation stack.
        /// </summary>
        private static bool isShown(Page page)
        {
            Element child = page;
            for (var parent = page.Parent; parent != null; child = parent, parent = parent.Parent)
            {
                if (parent is NavigationPage navigation && navigation.CurrentPage != child)
                {
                    return false;
                }
                if (parent is Application)
                {
                    return true;
                }
            }
            return false;
        }

        private static void disappear(Page page)
        {
            page?.SendDisappearing();
            if (page is FlyoutPage flyout)
            {
                disappear(flyout.Flyout);
                disappear(flyout.Detail);
            }
        }

        private static void showAlert(AlertArguments args)
        {
            bool answer = NextAlertAnswer.Count > 0 ? NextAlertAnswer.Dequeue() : args.Accept != null;
            Alerts.Add(new ShownAlert
            {
                Title = args.Title,
                Message = args.Message,
                Accept = args.Accept,
                Cancel = args.Cancel,
                Answer = answer.ToString()
            });
            Console.WriteLine($"[alert] {args.Title}: {args.Message} [{args.Accept}|{args.Cancel}] -> {(answer ? args.Accept : args.Cancel)}");

            // The user answers after the dialog is on screen, so the answer comes back through
            // the main loop.
            MainThreadQueue.Enqueue(() => args.SetResult(answer));
        }
    }
}
