/*
 * Shows a centered generic error message with a Retry button that asks the owning page to run its
 * OnAppearing logic again through Retry.
 */
using System;
using caldaZo.Common.library.utility;
using caldaZo.Common.resources;
using Xamarin.Forms;

namespace caldaZo.Common.components.views
{
    public class ErrorView : StackLayout
    {
        public ErrorView(ContentPageExtendedView parent)
        {
            try
            {
                VerticalOptions = LayoutOptions.CenterAndExpand;
                HorizontalOptions = LayoutOptions.CenterAndExpand;

                Button button = new Button
                {
                    Text = "Retry"
                };
                // The handler holds a reference to parent, so retrying targets the page that
                // created this view.
                button.Clicked += (sender, e) => parent.Retry();

                // The message is built from spans: a bold generic error line, a smaller note, a
                // connectivity hint that is empty when Util.IsConnectedToInternet returns true,
                // and a trailing newline spacing it from the button. Connectivity is checked only
                // once, when the view is built, so the hint is not refreshed if the connection
                // changes later.
                Children.Add(new Label
                {
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span
                            {
                                Text = AppResources.GeneralUnknownErrorMessage,
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Color.Black
                            },
                            new Span
                            {
                                Text = "\nThis error has been logged and will be reviewed.",
                                FontSize = 12,
                                TextColor = Color.Black
                            },
                            new Span
                            {
                                Text = Util.IsConnectedToInternet() ? "" : "\n\nPlease ensure you are connected to the internet.",
                                TextColor = Color.Black
                            },
                            new Span
                            {
                                Text = "\n"
                            },
                        }
                    },
                    HorizontalTextAlignment = TextAlignment.Center
                });

                Children.Add(button);

                Margin = 10;
            }
            catch (Exception e)
            {
                // Construction failures are reported instead of thrown, which can leave the view
                // only partly filled.
                App.GoogleAnalytics.SendException(e);
            }
        }
    }
}
