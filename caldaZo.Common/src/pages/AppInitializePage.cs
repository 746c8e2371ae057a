using caldaZo.Common.components.views;
using caldaZo.Common.library.logic;
using caldaZo.Common.library.models;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace caldaZo.Common.pages
{
    /// <summary>
    /// Startup page: checks that the server version is supported, then opens the session list.
    /// </summary>
    public class AppInitializePage : ContentPageExtendedView
    {
       public AppInitializePage()
        {
            // The returned task is not awaited, so the constructor returns at once and navigation
            // happens later.
            initialize();
        }

        private async Task initialize()
        {
            //before we do anything, check the api version
            if (!await Api.CheckVersion())
            {
                Content = new ErrorView(this);
                return;
            }


            //wait for the main page to initialize before we try to navigate to it
            while (App.MainPageDetail == null)
            {
                await Task.Delay(100);
            }

            // iOS gets an extra half-second before navigating.
            if (Device.RuntimePlatform == Device.iOS)
            { await Task.Delay(500);  }
            ((MainPage)Application.Current.MainPage).NavigateTo(typeof(SessionListPage));
        }
    }
}
