/*
 * Defines an empty page with no content and no behavior.
 */
using caldaZo.Common.resources;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
    public class SignOutPage : ContentPage
    {
        public SignOutPage()
        {
        }
    }
}
