/*
 * Extends WebView with a two-way bindable Url string that defaults to null. This class itself
 * never copies Url into Source.
 */
using Xamarin.Forms;

namespace caldaZo.Common.components.elements
{
    public class WebViewCustom : WebView
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(WebViewCustom), null, BindingMode.TwoWay);

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }
    }
}
