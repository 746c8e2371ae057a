/*
 * Shows an orange banner with the start of upcoming maintenance, converted to the device's local
 * time zone. When App.MaintenanceMode is null, it stays an empty layout.
 */
using caldaZo.Common.library.models;
using System;
using Xamarin.Forms;

namespace caldaZo.Common.components.views
{
    public class MaintenanceBannerView : StackLayout
    {
        public MaintenanceBannerView()
        {
            // The check runs only once, in the constructor, so a banner built before maintenance
            // is set stays empty.
            if (App.MaintenanceMode != null)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand;
                // The f format gives the full date with a short time.
                Children.Add(new Label
                {
                    FormattedText = new FormattedString
                    {
                        Spans = {
                            new Span
                            {
                                Text = "Upcoming Maintenance: ",
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Color.Black
                            },
                            new Span
                            {
                                Text = $"{TimeZoneInfo.ConvertTime(App.MaintenanceMode.StartTime, TimeZoneInfo.Local):f}" ?? "",
                                TextColor = Color.Black
                            }
                        }
                    },
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Orange
                });
                Margin = new Thickness(0);
            }
        }
    }
}
