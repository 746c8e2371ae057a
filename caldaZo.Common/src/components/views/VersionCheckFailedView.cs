/*
 * Builds the centered message shown when the app version check fails: a bold heading, then an
 * update notice that names the App Store on iOS and the Play Store on other platforms. Two more
 * paragraphs, about server trouble and about the connection, are added only when
 * Util.IsConnectedToInternet reports no connection; when it reports one, those spans get empty
 * text. The connection is checked once for each of those spans, and only while the view is being
 * built, so the text does not change afterwards.
 */
using caldaZo.Common.library.utility;
using Xamarin.Forms;

namespace caldaZo.Common.components.views
{
    public class VersionCheckFailedView : StackLayout
    {
        public VersionCheckFailedView()
        {
            VerticalOptions = LayoutOptions.CenterAndExpand;
            HorizontalOptions = LayoutOptions.CenterAndExpand;

            Children.Add(new Label()
            {
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        new Span() { Text = "App version check failed!", FontAttributes = FontAttributes.Bold, TextColor = Color.Black},
                        new Span() { Text = "\n\nYou are using an outdated version of the app that is no longer supported." +
                                            "\nPlease ensure you are updated to the latest version of the app using the " + (Device.RuntimePlatform == Device.iOS ? "App Store" : "Play Store") + ".", TextColor = Color.Black},
                        new Span() { Text = Util.IsConnectedToInternet() ? "" : "\n\nThis error may also be an issue with our servers. If you have verified that you are using the latest version, please try the app again later." , TextColor = Color.Black},
                        new Span() { Text = Util.IsConnectedToInternet() ? "" : "\n\nPlease ensure you are connected to the internet." , TextColor = Color.Black},
                        new Span() { Text = "\n"},
                    }
                },
                HorizontalTextAlignment = TextAlignment.Center
            });

            Margin = 10;
        }
    }
}
