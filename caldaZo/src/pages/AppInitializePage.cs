/*
 * Asks the API whether the app version is accepted as soon as the page is constructed. If it is,
 * the page waits for App.MainPageDetail to exist and then navigates the main page to
 * SessionListPage. Otherwise it replaces its content with an ErrorView built for this page.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace caldaZo.pages
{
    public class AppInitializePage : components.views.ContentPageExtendedView
    {
        public AppInitializePage()
        {
            initialize();
        }

        private async Task initialize()
        {
            // Check Version            
            if (await library.logic.Api.CheckVersion())
            {
                // Polls every 100 ms until App.MainPageDetail is set, so navigation waits until
                // the main page has its detail.
                while (App.MainPageDetail == null)
                {
                    await Task.Delay(100);
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Task.Delay(500);
                }

                ((MainPage)Application.Current.MainPage).NavigateTo(typeof(SessionListPage));
            }
            else
            {
                Content = new components.views.ErrorView(this);
            }
        }
    }
}
