/*
 * Defines a Xamarin.Forms content page whose constructor sets no content.
 */
using caldaZo.classes;
using Xamarin.Forms;

namespace caldaZo.pages
{
    public class SignOutPage : ContentPage
    {
        public SignOutPage() {
            
        }


       
    }


}
