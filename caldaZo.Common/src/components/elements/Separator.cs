using Xamarin.Forms;

namespace caldaZo.Common.components.elements
{
    /// <summary>
    /// Title: Separator
    /// Initial Settings:
    /// var separator = new Separator(width: 50, verticalMargin: 30)
    /// </summary>
    public class Separator : BoxView
    {

        /// <summary>
        /// Defaults give a 50-wide line with 30 above and below.
        /// </summary>
        public Separator(int width = 50, int verticalMargin = 30)
        {
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.Center;
            HeightRequest = 1;
            WidthRequest = width;
            Color = Color.LightGray;
            // Thickness(0, v) sets only top and bottom; horizontal margin stays 0.
            Margin = new Thickness(0, verticalMargin);
        }
    }
}
