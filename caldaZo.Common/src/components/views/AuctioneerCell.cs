/*
 * Builds a list cell showing an auctioneer's image beside three one-line text fields, each bound
 * to a property path on the cell's BindingContext. Everything is built in the constructor and
 * placed in a two-column grid, and any exception is reported through App.GoogleAnalytics, leaving
 * the cell without a View.
 */
using System;
using Xamarin.Forms;

namespace caldaZo.Common.components.views
{
    public class AuctioneerCell : Xamarin.Forms.ViewCell
    {
        public AuctioneerCell()
        {
            try
            {
                // Both columns size to their content; row 0 is star-sized and holds nothing in
                // column 1, while rows 1 to 3 size to the labels placed in them.
                Grid grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = GridLength.Auto},
                        new ColumnDefinition {Width = GridLength.Auto}
                    },
                    RowDefinitions = 
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    Padding = new Thickness(5,5,5,10)
                };

                Image img = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 90,
                    HeightRequest = 110,
                    HorizontalOptions = LayoutOptions.End
                };

                img.SetBinding(Image.SourceProperty, new Binding("AuctioneerImageUrl"));

                // Tail truncation with a fixed 20-unit height keeps each field to a single line,
                // so a long name or description ends in an ellipsis instead of growing the row.
                Label nameLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation, HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold, HeightRequest = 20, MinimumHeightRequest = 20 };
                Label locationLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation, HorizontalOptions = LayoutOptions.Start, TextColor = Color.LightGray, FontSize = 12, HeightRequest = 20, MinimumHeightRequest = 20 };
                Label descriptionLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation, HorizontalOptions = LayoutOptions.Start, FontSize = 12, HeightRequest = 20, MinimumHeightRequest = 20 };

                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                locationLabel.SetBinding(Label.TextProperty, new Binding("Location"));
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));

                // Children.Add takes column then row: the image goes to column 0, row 0, and the
                // labels to column 1, rows 1, 2 and 3.
                grid.Children.Add(img, 0, 0);
                grid.Children.Add(nameLabel, 1, 1);
                grid.Children.Add(locationLabel, 1, 2);
                grid.Children.Add(descriptionLabel, 1, 3);

                // The span lets the image extend down alongside all the label rows instead of
                // sitting in row 0 only.
                Grid.SetRowSpan(img, 6);

                View = grid;
            }
            catch(Exception exception)
            {
                App.GoogleAnalytics.SendException(exception);
            }
        }
    }
}
