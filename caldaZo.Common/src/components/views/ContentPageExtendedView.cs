/*
 * Exposes a public Retry that re-runs the page's OnAppearing logic.
 */
using Xamarin.Forms;

namespace caldaZo.Common.components.views
{
    public class ContentPageExtendedView : ContentPage
    {
        public void Retry()
        {
            OnAppearing();
        }
    }
}
