/*
 * Fills the center of the screen with a maintenance notice, its local start time, the message from
 * App.MaintenanceMode and a Close button that ends the app.
 */
using caldaZo.Common.library.models;
using caldaZo.Common.resources;
using System;
using Xamarin.Forms;

namespace caldaZo.Common.components.views
{
    public class MaintenanceView : StackLayout
    {
        private Button closeButton = new Button
        {
            Text = "Close",
            BackgroundColor = Color.FromHex(Constants.Color_LightGray),
            FontSize = Device.RuntimePlatform == "iOS" ? 13 : 14,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            WidthRequest = 200
        };

        /// <summary>
        /// App.MaintenanceMode is read here without a null check, so it has to be set before this
        /// view is created.
        /// </summary>
        public MaintenanceView()
        {
            VerticalOptions = LayoutOptions.CenterAndExpand;
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            // The spans hold a bold heading, then the start time in local time with the f pattern
            // (full date, short time) between blank lines, then the message, then a trailing
            // newline.
            Children.Add(new Label
            {
                FormattedText = new FormattedString
                {
                    Spans = {
                            new Span
                            {
                                Text = "Maintenance Mode!",
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Color.Black
                            },
                            new Span
                            {
                                Text = $"\n\n Starts on: {TimeZoneInfo.ConvertTime(App.MaintenanceMode.StartTime, TimeZoneInfo.Local):f}\n\n",
                                TextColor = Color.Black
                            },
                            new Span
                            {
                                Text = App.MaintenanceMode.Message,
                                TextColor = Color.Black
                            },
                            new Span
                            {
                                Text = "\n",
                            }
                        }
                },
                HorizontalTextAlignment = TextAlignment.Center
            });
            // A single number converts to an equal margin of 10 on all four sides.
            Margin = 10;
            closeButton.Clicked += CloseButton_Clicked;
            Children.Add(closeButton);
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            // Killing the current process closes the whole app at once; nothing runs after this
            // line, and the user has to relaunch it.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
    }
}
