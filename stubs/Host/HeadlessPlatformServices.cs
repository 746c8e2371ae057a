// Stand-in for the Android platform of Xamarin.Forms (Xamarin.Forms.Platform.Android's
// AndroidPlatformServices, its ticker and its system resources): the services Xamarin.Forms asks
// the platform for, answered headless. Nothing renders; main-thread work goes to the main loop.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace caldaZo.Stubs
{
    /// <summary>
    /// The Forms host's IPlatformServices, set into Device.PlatformServices by FormsHost.Init.
    /// </summary>
    internal class HeadlessPlatformServices : IPlatformServices
    {
        private static readonly HttpClient httpClient = new HttpClient();

        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThreadQueue.Enqueue(action);
        }

        public Ticker CreateTicker()
        {
            return new MainLoopTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            using (var sha = SHA1.Create())
            {
                return toHex(sha.ComputeHash(Encoding.UTF8.GetBytes(input)));
            }
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return toHex(md5.ComputeHash(Encoding.UTF8.GetBytes(input)));
            }
        }

        /// <summary>
        /// Android's named font sizes, in device-independent units.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                default:
                    return 14;
            }
        }

        /// <summary>
        /// There is no platform palette here, so no name is known.
        /// </summary>
        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await httpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The app's own storage (Xamarin.Forms keeps its image cache there): caldaZo/IsolatedStorage
        /// in the user's local application data folder.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new FolderStorage(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "caldaZo", "IsolatedStorage"));
        }

        /// <summary>
        /// A phone hands the URI to the system; here it is written to the console.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine($"[open uri] {uri}");
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            MainThreadQueue.StartTimer(interval, callback);
        }

        public void QuitApplication()
        {
            FormsHost.QuitRequested = true;
        }

        /// <summary>
        /// Nothing is measured by a native view here, so every element measures as zero.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(Size.Zero);
        }

        private static string toHex(byte[] bytes)
        {
            var text = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                text.Append(b.ToString("x2"));
            }
            return text.ToString();
        }
    }

    /// <summary>
    /// Isolated storage kept in a folder; paths are relative to it.
    /// </summary>
    internal class FolderStorage : IIsolatedStorageFile
    {
        private readonly string root;

        public FolderStorage(string root)
        {
            this.root = root;
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Path.Combine(root, path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Path.Combine(root, path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Path.Combine(root, path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(root, path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return OpenFileAsync(path, mode, access, FileShare.Read);
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Path.Combine(root, path), mode, access, share));
        }
    }

    /// <summary>
    /// Animation ticker: while enabled, signals on the main loop about 60 times a second (-1 lets
    /// the ticker take the time from its own clock).
    /// </summary>
    internal class MainLoopTicker : Ticker
    {
        private Timer timer;

        protected override void EnableTimer()
        {
            timer = new Timer(_ => MainThreadQueue.Enqueue(() => SendSignals(-1)), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>
    /// The platform's system resources (on a phone, the device styles). None are defined here.
    /// </summary>
    internal class HeadlessSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
